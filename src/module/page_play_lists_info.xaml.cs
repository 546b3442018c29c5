/*
 * Edits an existing playlist's entries or builds a new one, then uploads the result to the
 * selected device as a list file. The static isEdit flag, set by the lists page before navigating
 * here, decides whether the constructor loads the chosen list with readIndexList and whether
 * Page_Loaded shows the name as fixed text or as an edit box. Each load also appends entries
 * checked on the video page. Saving validates the name, writes the entries to a file and sends it;
 * buttons stay disabled until the reply, and success refreshes the lists page and returns to it.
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
    /// Page_Play_Lists_Info.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Play_Lists_Info : Page
    {
        /// <summary>
        /// Static, so its value carries over between page instances; it must be set before this
        /// page is constructed.
        /// </summary>
        public static bool isEdit = false;

        /// <summary>
        /// Entries shown in FilelistBox; each item's index field is its Tag identity, assigned on
        /// load or append and kept through moves and deletions.
        /// </summary>
        private ObservableCollection<PlayListItem> dataList = new ObservableCollection<PlayListItem>();
        private SsdpDevice selectedDevice;

        public Page_Play_Lists_Info()
        {
            InitializeComponent();
            FilelistBox.ItemsSource = dataList;
            selectedDevice = Page_Play.instance.selectedDevice;
            if (isEdit)
            {
                // In create mode the list starts empty until entries come back from the video
                // page.
                getListInfo();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (isEdit)
            {
                this.listNameEdit.Visibility = Visibility.Collapsed;
                this.listNameView.Visibility = Visibility.Visible;
                // The name comes from the lists page's selected position, or an empty string if
                // that position is out of range.
                this.listNameView.Content = PageFactory.getInstance().getPlayLists().getSelectedListName();
                this.pageTitle.Content = this.FindResource("dl_edit_list").ToString();
            }
            else
            {
                this.listNameView.Visibility = Visibility.Collapsed;
                this.listNameEdit.Visibility = Visibility.Visible;
                this.pageTitle.Content = this.FindResource("dl_create_list").ToString();
            }

            // Runs on every load, so returning from the video page appends the entries checked
            // there.
            addItemFromVideoPage();
        }

        // 从文件选择页面回来，继续添加文件
        private void addItemFromVideoPage()
        {
            Page_Video videoPage = PageFactory.getInstance().getVideoPage();
            if (videoPage != null)
            {
                List<PlayListItem> checkedList = videoPage.getCheckedItems();
                foreach (PlayListItem item in checkedList)
                {
                    // Entries are added as clone() results; the video page's checks are cleared
                    // next so the same selection is not appended again on a later load.
                    this.dataList.Add(item.clone());
                }
                videoPage.checkAll_UnChecked(null, null);

                // Renumbers every entry 0..n-1 by position, so Tags stay unique; entries at index
                // 2,0,1 plus one appended become 0,1,2,3.
                for (int i = 0; i < this.dataList.Count; i++)
                {
                    this.dataList[i].index = i;
                }
            }
        }

        private void socketWorkerCallBack(BackObj backObj)
        {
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
                                list[i].index = i;
                                this.dataList.Add(list[i]);
                            }
                        }
                    }));
                }
                else if (backObj.command == Commands.sendPlayList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // Waits 1500 ms on the dispatcher thread before re-enabling buttons,
                        // refreshing the lists page and leaving.
                        System.Threading.Thread.Sleep(1500);
                        enableOther();
                        PageFactory.getInstance().getPlayLists().btn_ListRefresh_Click(null, null);
                        this.btn_back_Click(null, null);
                    }));
                }
            }
            else
            {
                // A failed upload restores the buttons first; every failure, including a failed
                // rList, then shows the generic message.
                if (backObj.command == Commands.sendPlayList)
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        enableOther();
                    }));
                }
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    MessageBoxX.Message(this.FindResource("dl_operation_failed").ToString(), null);
                }));
            }
        }

        private void getListInfo()
        {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            // The lists page's selected position names the list to read and is stored in positionX
            // before the request.
            selectedDevice.positionX = PageFactory.getInstance().getPlayLists().getSelectedListIndex();
            worker.readIndexList(selectedDevice);
        }

        private void btn_list_save_Click(object sender, RoutedEventArgs e)
        {
            string listName;
            if (isEdit)
            {
                // In edit mode the existing name is reused without the empty, special-character or
                // duplicate checks.
                listName = this.listNameView.Content.ToString();
            }
            else
            {
                listName = listNameEdit.Text.Trim();
                if (string.IsNullOrEmpty(listName))
                {
                    MessageBoxX.Message(this.FindResource("dl_empty_name_tip").ToString(), null);
                    return;
                }

                else if (FileCheckUtil.hasSpecialChar(listName))
                {
                    MessageBoxX.Message(listName + " " + (string)this.FindResource("dl_spec_chars_tip"), null);
                    return;
                }

                // For example "My List" becomes "My_List.txt"; the duplicate test then compares
                // this final name, case-sensitively, with the lists page's names.
                listName = listName.Replace(" ", "_") + ".txt";

                foreach (PlayListItem item in PageFactory.getInstance().getPlayLists().getDataList())
                {
                    if (item.name.Equals(listName))
                    {
                        MessageBoxX.Message((string)this.FindResource("dl_file_name_duplicate"), null);
                        return;
                    }
                }
            }

            // Buttons stay disabled until the sendPlayList reply, success or failure, calls
            // enableOther.
            disableOther();

            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            // The returned string is sent as the only file of an upload tagged sendPlayList, whose
            // reply is handled in socketWorkerCallBack.
            string listFile = new UploadManage().writeToListFile(this.dataList, listName, "");
            UploadObject uploadObject = new UploadObject(new string[] { listFile }, Commands.sendPlayList);
            worker.sendFile(uploadObject, selectedDevice);
        }

        private void btn_ListClear_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxX.Confirm((string)this.FindResource("dl_clear_list_tip"), null))
            {
                this.dataList.Clear();
            }
        }

        private void btn_ItemUp_Click(object sender, RoutedEventArgs e)
        {
            int src_pos = findItemIndex((int)(sender as Button).Tag);
            int max = FilelistBox.Items.Count;
            // Returns for the first row and for missing rows (-1).
            if (src_pos <= 0 || src_pos >= max)
            {
                return;
            }
            PlayListItem info = this.dataList[src_pos];
            this.dataList.RemoveAt(src_pos);
            this.dataList.Insert(src_pos - 1, info);

            // The list is redrawn and the selection follows the moved entry; index fields are left
            // unchanged, so Tags still find it.
            FilelistBox.Items.Refresh();
            FilelistBox.SelectedIndex = src_pos - 1;
            btn_ListSave.IsEnabled = true;
        }


        private void btn_ItemDown_Click(object sender, RoutedEventArgs e)
        {
            int src_pos = findItemIndex((int)(sender as Button).Tag);
            int max = FilelistBox.Items.Count;
            // With 3 rows, max - 1 is 2, so the last row and missing rows return here.
            if (src_pos < 0 || src_pos >= max - 1)
            {
                return;
            }
            PlayListItem info = this.dataList[src_pos];
            this.dataList.RemoveAt(src_pos);
            this.dataList.Insert(src_pos + 1, info);

            FilelistBox.Items.Refresh();
            FilelistBox.SelectedIndex = src_pos + 1;
            btn_ListSave.IsEnabled = true;
        }


        private void btn_ItemCountDown_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= this.dataList.Count)
            {
                return;
            }

            // times can go down to -1 and no further: 0 becomes -1, after which the test fails.
            if (this.dataList[index].times > -1)
            {
                this.dataList[index].times--;
                btn_ListSave.IsEnabled = true;
            }
        }

        private void btn_ItemCountUp_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= this.dataList.Count)
            {
                return;
            }

            // This handler sets no upper limit on times.
            this.dataList[index].times++;
            btn_ListSave.IsEnabled = true;
        }

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= this.dataList.Count)
            {
                return;
            }

            // Removes without confirmation and without renumbering; the remaining Tags still
            // resolve through findItemIndex.
            this.dataList.RemoveAt(index);
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().clearPlayListsInfo();
            PageFactory.getInstance().toPlayLists();
        }

        private void btn_ListAdd_Click(object sender, RoutedEventArgs e)
        {
            // Opens the video page with true; files checked there come back through
            // addItemFromVideoPage when this page loads again.
            PageFactory.getInstance().toVideo(true);
        }


        /// <summary>
        /// 发送文件结束后恢复操作
        /// </summary>        
        private void enableOther()
        {
            // Queued through the Dispatcher, so it can be called from the reply handler or from
            // any other thread.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.btn_ListAdd.IsEnabled = true;
                this.btn_ListClear.IsEnabled = true;
                this.btn_back.IsEnabled = true;
                this.btn_ListSave.IsEnabled = true;
            }));
        }

        /// <summary>
        /// 发送文件时禁止操作，以免引起歧义
        /// </summary>        
        private void disableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.btn_ListAdd.IsEnabled = false;
                this.btn_ListClear.IsEnabled = false;
                this.btn_back.IsEnabled = false;
                this.btn_ListSave.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Maps a Tag to a current position: entries with index 0,1,2, after position 2 moves up,
        /// are ordered 0,2,1, so Tag 1 gives position 2.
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
