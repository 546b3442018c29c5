/*
 * Holds shared application state and the bindable item type for a file list, and runs a timed
 * background job for a waiting dialog. Application_Value keeps list contents, a playlist path
 * beside the executable, and connection and switch flags in one object. FileItemNotify raises
 * PropertyChanged from every setter so bound views refresh. LongTimeTask sleeps two seconds on a
 * new thread, then reports completion through the dialog it was given.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;


namespace CALVATO
{
    public class Application_Value
    {
        public int originIndex = -1;
        /// <summary>
        /// ObservableCollection raises notifications on add and remove, so bound views follow the
        /// list itself; changes to an item's own properties reach the view through FileItemNotify
        /// instead.
        /// </summary>
        public ObservableCollection<FileItemNotify> data_FileList = new ObservableCollection<FileItemNotify>();
        /// <summary>
        /// Built once when the object is created, from the application's base directory rather than
        /// the current working directory.
        /// </summary>
        public string stFilePath = AppDomain.CurrentDomain.BaseDirectory + "playlist.txt";
        public FileItemNotify addItem;
        public bool MainWindow_IsConnected = false;
        public bool MainWindow_IsSwitchOn = false;
        public string[] openTime;
        public string[] closeTime;
        public string txtSDvolume;
        public bool isEvroBex;
        public bool isSyletiaLab;
    }
    public class FileItemNotify : INotifyPropertyChanged
    {
        private string _fileName;
        private string _fileSize;
        private string _fileCount;
        private ImageSource _fileIcon;
        private string _fileTime;
        private bool _isShowing;
        private bool _isPause;
        private bool _isEditingItem;
        private bool _isDeleteingItem;

        /// <summary>
        /// Setters raise this even when the new value equals the old one, so subscribers can see
        /// repeated notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string fileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                // The string passed must match the property name exactly, or bindings to this
                // property will not refresh.
                NotifyPropertyChanged("fileName");
            }
        }

        public string fileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                NotifyPropertyChanged("fileSize");
            }
        }

        public string fileCount
        {
            get { return _fileCount; }
            set
            {
                _fileCount = value;
                NotifyPropertyChanged("fileCount");
            }
        }

        public ImageSource fileIcon
        {
            get { return _fileIcon; }
            set
            {
                _fileIcon = value;
                NotifyPropertyChanged("fileIcon");
            }
        }

        public string fileTime
        {
            get { return _fileTime; }
            set
            {
                _fileTime = value;
                NotifyPropertyChanged("fileTime");
            }
        }

        public bool isEditingItem
        {
            get { return _isEditingItem; }
            set
            {
                _isEditingItem = value;
                NotifyPropertyChanged("isEditingItem");
            }
        }

        public bool isDeleteingItem
        {
            get { return _isDeleteingItem; }
            set
            {
                _isDeleteingItem = value;
                NotifyPropertyChanged("isDeleteingItem");
            }
        }

        public bool isShowing
        {
            get { return _isShowing;}
            set{_isShowing = value;NotifyPropertyChanged("isShowing");}
        }

        public bool isPause
        {
            get { return _isPause; }
            set { _isPause = value; NotifyPropertyChanged("isPause"); }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            // Skips raising when nothing has subscribed, so there is no call through a null
            // delegate.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    class LongTimeTask : ILongTimeTask
    {
        private System.Threading.Thread m_threadWorking = null;
        private WaitingDlg m_dlgWaiting = null;

        public void Start(WaitingDlg dlg)
        {
            // Stored before the thread starts so that Working finds the dialog set.
            m_dlgWaiting = dlg;
            // New threads are foreground by default, so the process stays alive until Working
            // returns.
            m_threadWorking = new System.Threading.Thread(Working);
            m_threadWorking.Start();
        }

        private void Working()
        {
            System.Threading.Thread.Sleep(2 * 1000);
            // Called on the worker thread, not the thread that called Start, with a null argument.
            m_dlgWaiting.TaskEnd(null);
        }
    }

}
