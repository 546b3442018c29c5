/*
 * A page that shows the videos on one device and manages them. It can refresh, clear all, delete
 * one, and add files, each of which is transcoded and then uploaded in turn. In choose mode the
 * user can instead tick videos for a play list. Every device request uses a new SocketWorker whose
 * results all land in socketWorkerCallBack. Buttons are disabled before a request and re-enabled
 * after its result, and UI changes are queued to the page dispatcher. Adding files drives a loop:
 * checkLessFile takes one queued file, transcodes it, transCodeCallBack uploads it, and the upload
 * result calls checkLessFile again until the queue is empty.
 */
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Video.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Video : Page
    {
        /// <summary>
        /// The caller sets this before the page loads. Page_Loaded and btn_back_Click read it to
        /// switch between managing videos and picking them.
        /// </summary>
        public bool isChooseVideo = false;
        /// <summary>
        /// True when the group play-list pages opened this page.
        /// </summary>
        public readonly bool fromUnion;
        /// <summary>
        /// The device every request targets. Its positionX also carries the row index of a pending
        /// delete to the callback.
        /// </summary>
        private SsdpDevice selectedDevice = null;

        /// <summary>
        /// Bound to FilelistBox and changed only through dispatcher callbacks.
        /// </summary>
        private ObservableCollection<PlayListItem> videoList = new ObservableCollection<PlayListItem>();

        /// <summary>
        /// The upload queue. checkLessFile takes files from the end, so selecting A, B and C
        /// uploads C first.
        /// </summary>
        private List<string> needSendFiles;

        public Page_Video(bool fromUnion)
        {
            InitializeComponent();
            this.FilelistBox.ItemsSource = videoList;
            this.fromUnion = fromUnion;
            // The group pages work on the group's master unit; otherwise Page_Play.instance must
            // exist before this page is built. The refresh starts right away.
            selectedDevice = fromUnion ? Page_Union.page_union.getCurrentUnionData().masterDevice : Page_Play.instance.selectedDevice;
            btn_ListRefresh_Click(null, null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (isChooseVideo)
            {
                this.btn_confirm.Visibility = Visibility.Visible;
                this.checkBoxAll.Visibility = Visibility.Visible;
                this.checkBoxAll.IsChecked = false;
                // Every row is cleared when choose mode opens, so ticks from an earlier visit do
                // not carry over.
                checkAll_UnChecked(null, null);
            }
            else
            {
                this.btn_confirm.Visibility = Visibility.Hidden;
                this.checkBoxAll.Visibility = Visibility.Hidden;
            }
        }

        private void btn_ListRefresh_Click(object sender, RoutedEventArgs e)
        {
            disableOther();
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            // The reply arrives in socketWorkerCallBack with the command rList.
            worker.readVideoList(selectedDevice);
        }

        /// <summary>
        /// Every request from this page reports here. UI work goes through BeginInvoke so this
        /// handler can run on whichever thread the worker uses.
        /// </summary>
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.result)
            {
                if (backObj.command == Commands.rList)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        if (backObj.others != null)
                        {
                            // The list is rebuilt rather than merged, and index is renumbered from
                            // 0. findItemIndex relies on this numbering for the button Tags.
                            this.videoList.Clear();
                            List<PlayListItem> playList = backObj.others as List<PlayListItem>;
                            for (int i = 0; i < playList.Count; i++)
                            {
                                playList[i].index = i;
                                this.videoList.Add(playList[i]);
                            }
                        }
                    }));
                }
                else if (backObj.command == Commands.clear)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.videoList.Clear();
                    }));
                }
                else if (backObj.command == Commands.delete)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // This removes the row whose position btn_ItemDelete_Click stored in
                        // positionX before sending the request.
                        this.videoList.RemoveAt(selectedDevice.positionX);
                    }));
                }

                else if (backObj.command == Commands.sendVideo)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The bar goes back to 0 ahead of the next queued file.
                        this.uploadProgress.Value = 0;
                    }));
                    // Each finished upload starts the next queued file; the buttons come back
                    // only when the queue is empty.
                    checkLessFile();
                    return;
                }

            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Any failed request, whatever its command, shows the same generic message.
                    MessageBoxX.Message(this.FindResource("dl_operation_failed").ToString(), null);
                }));
            }
            // Runs after every result, success or failure, but a finished upload.
            enableOther();
        }

        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            toListInfo();
        }

        /// <summary>
        /// The page returns to the group or the single-device play list info page, chosen by
        /// fromUnion.
        /// </summary>
        private void toListInfo()
        {
            if (fromUnion)
            {
                PageFactory.getInstance().backToUnionPlayListInfo();
            }
            else
            {
                PageFactory.getInstance().toPlayListsInfo();
            }
        }

        private void btn_ListClear_Click(object sender, RoutedEventArgs e)
        {
            string message = (string)this.FindResource("dl_confirm_clear");
            // Confirm blocks until the user answers. Nothing is sent on cancel, and the buttons
            // stay enabled.
            if (MessageBoxX.Confirm(message, null))
            {
                disableOther();
                SocketWorker worker = new SocketWorker();
                worker.socket_Complete += socketWorkerCallBack;
                worker.clearAllVideo(selectedDevice);
            }
        }

        /// <summary>
        /// Only uploads use this worker, because only they need progress reports.
        /// </summary>
        private SocketWorker newProgressSocketWorker()
        {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            worker.progress_Change += socketWorkerProgress;
            return worker;
        }

        private void socketWorkerProgress(BackObj backObj)
        {
            // Only sendVideo progress moves the bar, so software uploads show none. Upload
            // progress p fills 20 to 100 as p * 80 / 100 + 20, in integer math. For example, 50
            // gives 60.
            if (backObj.progress >= 0 && backObj.progress <= 100 && backObj.command == Commands.sendVideo)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.uploadProgress.Value = backObj.progress * 80 / 100 + 20;
                }));
            }
        }

        private void btn_ListAdd_Click(object sender, RoutedEventArgs e)
        {
            UploadManage manage = new UploadManage();
            string[] files = manage.chooseManyFile();
            // A null result means no files were picked, and nothing changes.
            if (files == null)
            {
                return;
            }
            disableOther();
            // The queue is reused, and each new selection replaces what was left in it.
            if (needSendFiles == null)
            {
                needSendFiles = new List<string>();
            }
            else
            {
                needSendFiles.Clear();
            }
            string fileName = null;
            foreach (string path in files)
            {
                fileName = System.IO.Path.GetFileName(path);
                // An update file is sent directly with sendSoftware and no transcoding. The method
                // then returns, so the rest of the selection is not queued. Its result reaches
                // socketWorkerCallBack and falls through to enableOther.
                if (FileCheckUtil.isUpdateFile(fileName))
                {
                    SocketWorker worker = newProgressSocketWorker();
                    UploadObject uploadObject = new UploadObject(new string[] { path }, Commands.sendSoftware);
                    worker.sendFile(uploadObject, selectedDevice);
                    return;
                }
                else if (FileCheckUtil.isSupportFile(fileName))
                {
                    // The check is strictly greater, so a file of exactly 2147483648 bytes is
                    // still accepted.
                    if (new FileInfo(path).Length > 2147483648) //2G
                    {
                        MessageBoxX.Message((string)this.FindResource("dl_file_name") + fileName + (string)this.FindResource("dl_bigger_2G_tip"), null);
                    }
                    else
                    {
                        bool isDuplicate = false;
                        foreach (PlayListItem item in this.videoList)
                        {
                            // A file is a duplicate when a listed name equals its base name plus
                            // ".mp4". For example, clip.mov clashes with clip.mp4. The comparison
                            // is case-sensitive, and duplicates within the selection itself are
                            // not checked.
                            if (item.name.Equals(System.IO.Path.GetFileNameWithoutExtension(path) + ".mp4"))
                            {
                                MessageBoxX.Message((string)this.FindResource("dl_file_name_duplicate") + fileName, null);
                                isDuplicate = true;
                                break;
                            }
                        }
                        if (!isDuplicate)
                        {
                            needSendFiles.Add(path);
                        }
                    }
                }
            }
            // If no file qualified, checkLessFile goes straight to the success label and a
            // refresh.
            checkLessFile();
        }

        private void checkLessFile()
        {
            // needSendFiles must already exist, which btn_ListAdd_Click guarantees before an
            // upload can start.
            if (needSendFiles.Count > 0)
            {
                String filePathTemp = needSendFiles[needSendFiles.Count - 1];
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.progressLabel.Content = filePathTemp;
                }));
                needSendFiles.RemoveAt(needSendFiles.Count - 1);
                // The bit rate and resolution for transcoding come from DeviceInfo, looked up by
                // the device name.
                DeviceInfo deviceInfo = DeviceInfo.getDeviceInfo(selectedDevice.name);
                TranscodeManage transcode = new TranscodeManage();
                transcode.complete_Transcode += transCodeCallBack;
                transcode.progress_Transcode += transCodeProgress;
                // The outcome arrives in transCodeCallBack, and progress arrives in
                // transCodeProgress.
                transcode.transCode(new TransObj(filePathTemp, deviceInfo.bitRate, deviceInfo.resolution));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.progressLabel.Content = this.FindResource("dl_add_file_success");
                    // A refresh pulls the device's new list so that the uploaded videos appear.
                    btn_ListRefresh_Click(null, null);
                }));
                enableOther();
            }
        }

        private void transCodeProgress(int progress)
        {
            if (progress > 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Transcoding fills the first 20 percent as progress * 20 / 100. For example,
                    // 50 gives 10, and reports of 0 or less are ignored.
                    this.uploadProgress.Value = progress * 20 / 100;
                }));
            }
        }

        void transCodeCallBack(string filePath, bool result)
        {
            if (result)
            {
                // This uploads the path returned by the transcoder, not the originally selected
                // path. The upload's result continues the queue in socketWorkerCallBack.
                SocketWorker worker = newProgressSocketWorker();
                UploadObject uploadObject = new UploadObject(new string[] { filePath }, Commands.sendVideo);
                worker.sendFile(uploadObject, selectedDevice);
            }
            else
            {
                // A failed transcode drops that file with a message and moves on to the next one.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessageBoxX.Message(this.FindResource("dl_transcode_failed").ToString(), null);
                }));
                checkLessFile();
            }
        }

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the row's index value, which findItemIndex turns into its current
            // position. A missing row gives -1 and stops here.
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= this.videoList.Count)
            {
                return;
            }
            string message = (string)this.FindResource("dl_confirm_delete") + " " + this.videoList[index].name + "?";
            if (MessageBoxX.Confirm(message, null))
            {
                disableOther();
                SocketWorker worker = new SocketWorker();
                worker.socket_Complete += socketWorkerCallBack;
                // The position travels on the shared device object, and the delete callback
                // removes the row at this same positionX.
                this.selectedDevice.positionX = index;
                worker.deleteRealVideo(selectedDevice);
            }
        }

        /// <summary>
        /// Returns the rows whose isShowing flag is set, in list order, or an empty list if none
        /// are set.
        /// </summary>
        public List<PlayListItem> getCheckedItems()
        {
            List<PlayListItem> checkedItems = new List<PlayListItem>();
            foreach (PlayListItem item in this.videoList)
            {
                if (item.isShowing)
                {
                    checkedItems.Add(item);
                }
            }
            return checkedItems;
        }

        private void checkBoxItem_Checked(object sender, RoutedEventArgs e)
        {
            // This uses the same Tag-to-position lookup as delete. An unknown Tag is ignored.
            int index = findItemIndex((int)(sender as CheckBox).Tag);
            if (index < 0 || index >= this.videoList.Count)
            {
                return;
            }
            this.videoList[index].isShowing = true;
        }

        private void checkBoxItem_Unchecked(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as CheckBox).Tag);
            if (index < 0 || index >= this.videoList.Count)
            {
                return;
            }
            this.videoList[index].isShowing = false;
        }

        public void checkAll_UnChecked(object sender, RoutedEventArgs e)
        {
            foreach (PlayListItem item in this.videoList)
            {
                item.isShowing = false;
            }
        }
        private void checkAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (PlayListItem item in this.videoList)
            {
                item.isShowing = true;
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            // In choose mode, going back clears every tick first, so nothing stays selected.
            if (isChooseVideo)
            {
                checkAll_UnChecked(null, null);
                toListInfo();
            }
            else if (fromUnion)
            {
                PageFactory.getInstance().toUnionPlayList();
            }
            else
            {
                PageFactory.getInstance().toPlayLists();
            }
        }

        /// <summary>
        /// Queued with BeginInvoke so that worker callbacks can call it. It re-enables all five
        /// controls together.
        /// </summary>
        private void enableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.btn_ListRefresh.IsEnabled = true;
                this.btn_ListAdd.IsEnabled = true;
                this.btn_ListClear.IsEnabled = true;
                this.btn_back.IsEnabled = true;
                this.btn_confirm.IsEnabled = true;
            }));
        }
        /// <summary>
        /// The same five controls as enableOther, so each pair of calls restores exactly what was
        /// disabled.
        /// </summary>
        private void disableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.btn_ListRefresh.IsEnabled = false;
                this.btn_ListAdd.IsEnabled = false;
                this.btn_ListClear.IsEnabled = false;
                this.btn_back.IsEnabled = false;
                this.btn_confirm.IsEnabled = false;
            }));
        }
        /// <summary>
        /// A linear search for the row whose index field matches. It returns -1 when no row does.
        /// </summary>
        private int findItemIndex(int index)
        {
            for (int i = 0; i < this.videoList.Count; i++)
            {
                if (this.videoList[i].index == index)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
