/*
 * Shows the playlists stored on the selected device and lets the user refresh, activate, delete,
 * open or add them. Each device request uses a new SocketWorker whose completion event runs
 * socketWorkerCallBack, which branches on the reply's command and queues UI changes through the
 * Dispatcher. A refresh first reads the list of lists and then asks which list is in use; only
 * that second reply, or a failure of either step, re-enables the refresh button. Row buttons carry
 * the item's stored index as Tag, and findItemIndex maps that back to the row's current position.
 */
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Play_Lists.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Play_Lists : Page
    {
        /// <summary>
        /// Bound to listsListBox; each item's index field is assigned when a refresh loads the list
        /// and is not renumbered when rows are removed.
        /// </summary>
        private ObservableCollection<PlayListItem> dataList = new ObservableCollection<PlayListItem>();
        /// <summary>
        /// Taken from Page_Play at construction; its positionX field is set before several requests
        /// and read again when their replies arrive.
        /// </summary>
        private SsdpDevice selectedDevice;
        /// <summary>
        /// Set by the detail button and read by the info page through getSelectedListIndex and
        /// getSelectedListName.
        /// </summary>
        private int selectedListIndex;

        public int getSelectedListIndex()
        {
            return selectedListIndex;
        }

        public ObservableCollection<PlayListItem> getDataList()
        {
            return dataList;
        }

        public string getSelectedListName()
        {
            // An out-of-range position yields an empty string, for example position 0 while no
            // list has been loaded.
            try
            {
                return dataList[selectedListIndex].name;
            }
            catch
            {
                return "";
            }
        }

        public Page_Play_Lists()
        {
            InitializeComponent();
            this.listsListBox.ItemsSource = dataList;
            this.selectedDevice = Page_Play.instance.selectedDevice;
            // Starts the first load at once; the handler does not use its sender or event
            // arguments.
            this.btn_ListRefresh_Click(null, null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void btn_ListRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh stays disabled until the rIndex reply or a failed rList or rIndex reply
            // re-enables it.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.btn_ListRefresh.IsEnabled = false;
            }));

            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            worker.readListList(selectedDevice);
        }


        private void socketWorkerCallBack(BackObj backObj)
        {
            // Every UI change below is queued through the Dispatcher, so this callback can run on
            // any thread.
            if (backObj.result)
            {
                if (backObj.command == Commands.rList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        if (backObj.others != null)
                        {
                            this.dataList.Clear();
                            List<PlayListItem> list = backObj.others as List<PlayListItem>;
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Numbers items 0..n-1 in reply order; these values become the row
                                // buttons' Tags.
                                list[i].index = i;
                                this.dataList.Add(list[i]);
                            }
                            // The second refresh step starts only after the list is filled, so the
                            // rIndex reply can mark a row that exists.
                            readUsingListIndex();
                        }
                    }));
                }
                else if (backObj.command == Commands.setUsingList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        foreach (PlayListItem obj in this.dataList)
                        {
                            obj.isShowing = false;
                        }
                        // positionX holds the row last set before a request; when it lies beyond
                        // the current list, no row is marked.
                        if (selectedDevice.positionX < this.dataList.Count)
                        {
                            this.dataList[selectedDevice.positionX].isShowing = true;
                        }
                    }));
                }
                else if (backObj.command == Commands.dIndexList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        try
                        {
                            // A local file with the list's name under the application directory is
                            // deleted as well, but only when its resolved full path stays inside
                            // that directory; a name such as ..\x.txt resolves outside and is
                            // skipped.
                            string baseDir = System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                            // The trailing separator keeps a sibling folder such as ...\app2\ from
                            // passing the prefix test for ...\app.
                            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                            {
                                baseDir += System.IO.Path.DirectorySeparatorChar;
                            }
                            string target = System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + this.dataList[deletingRow].name);
                            if (target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            {
                                System.IO.File.Delete(target);
                            }
                        }
                        catch { }

                        // The row is removed after the file step, because the name is read from
                        // the row at that same position, the one confirmed for deletion.
                        if (deletingRow < this.dataList.Count)
                        {
                            this.dataList.RemoveAt(deletingRow);
                        }
                    }));
                }
                else if (backObj.command == Commands.rIndex)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // The reply carries the position of the list in use; the range check
                        // leaves -1 or a value past the end unmarked.
                        int index = Convert.ToInt16(backObj.others);
                        if (index < this.dataList.Count && index >= 0 && this.dataList.Count > 0)
                        {
                            this.dataList[index].isShowing = true;
                        }
                        this.btn_ListRefresh.IsEnabled = true;
                    }));
                }
            }
            else
            {
                // Failed refresh steps only re-enable the button, with no message; any other
                // failed command shows the generic failure message.
                if (backObj.command == Commands.rIndex || backObj.command == Commands.rList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        this.btn_ListRefresh.IsEnabled = true;
                    }));
                    return;
                }

                MessageBoxX.Message(this.FindResource("dl_operation_failed").ToString(), null);
            }
        }


        private void readUsingListIndex()
        {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            worker.readUsingListIndex(selectedDevice);
        }

        private void btn_use_Click(object sender, RoutedEventArgs e)
        {
            // A Tag whose row is no longer present gives -1, and nothing is sent.
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0) 
                return;

            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            // positionX travels to the worker inside selectedDevice and is read again by the
            // setUsingList reply to choose which row to mark.
            selectedDevice.positionX = index;
            worker.setListUse(selectedDevice);
        }

        /// <summary>
        /// The row whose deletion waits for the device's reply; positionX may change meanwhile.
        /// </summary>
        private int deletingRow;

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);

            // Returns for missing rows and also for position 0, so the first row cannot be deleted
            // from this page.
            if (index <= 0)
                return;

            if (MessageBoxX.Confirm((string)this.FindResource("dl_confirm_delete") + " " + dataList[index].name + "?", null))
            {
                // 删除播放列表
                SocketWorker worker = new SocketWorker();
                worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
                selectedDevice.positionX = index;
                deletingRow = index;
                worker.deleteIndexList(selectedDevice);
            }

        }

        private void btn_add_list_Click(object sender, RoutedEventArgs e)
        {
            // isEdit is static and read by the info page's constructor, so it must be set before
            // navigating.
            Page_Play_Lists_Info.isEdit = false;
            // At most 20 lists; the # in the resource text is replaced with that number.
            if (dataList.Count >= 20)
            {
                MessageBoxX.Message(this.FindResource("dl_list_limit_tip").ToString().Replace("#", 20.ToString()), null);
                return;
            }
            PageFactory.getInstance().toPlayListsInfo();
        }

        private void btn_detail_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0) return;

            // Stored before navigating because the info page reads it in its constructor and in
            // Page_Loaded.
            selectedListIndex = index;
            Page_Play_Lists_Info.isEdit = true;
            PageFactory.getInstance().toPlayListsInfo();
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().clearVideo();
            PageFactory.getInstance().clearPlayLists();
            PageFactory.getInstance().toPlay();
        }

        private void btn_navto_video_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toVideo(false);
        }


        /// <summary>
        /// Maps a stored index to a current position: after rows with index 0,1,2,3 lose position
        /// 1, index 3 sits at position 2; -1 means the row is gone.
        /// </summary>
        private int findItemIndex(int index)
        {
            for (int i = 0; i < this.dataList.Count; i++)
            {
                if (this.dataList[i].index == index)
                {
                    return i;
                }
            }
            return -1;
        }

    }
}
