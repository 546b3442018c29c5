/*
 * Builds and edits one group play list and sends it to every device of the group. In edit mode the
 * constructor reads the chosen list's entries from the master device into deviceDataList, and each
 * load appends the video page's checked files. Up, down, count and delete buttons change that
 * collection in place and find rows through each item's stamped index. Saving writes the entries
 * to a file under the UnionPlayList folder and sends it to each device of the grid, with one
 * progress bar per device that the socket callback fills or turns red. The static isEdit, set by
 * the list page, chooses between creating and editing.
 */
using CALVATO.control;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using CALVATO.view;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CALVATO.module {
    /// <summary>
    /// Page_Union_Play_List_Info.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Union_Play_List_Info : Page {
        /// <summary>
        /// Shared across instances; the list page sets it before navigating here, and both the
        /// constructor and Page_Loaded branch on it.
        /// </summary>
        public static bool isEdit = false;
        //展示中的列表
        private ObservableCollection<PlayListItem> deviceDataList = new ObservableCollection<PlayListItem>();
        //the group lists a new list's name is checked against
        private ObservableCollection<PlayListItem> deviceUnionPlayList = new ObservableCollection<PlayListItem>();
        //本地待选列表
        private ObservableCollection<PlayListItem> localUnionDataList = new ObservableCollection<PlayListItem>();
        /// <summary>
        /// Master device of the group; list reads go to it, while saving sends to every device in
        /// the grid.
        /// </summary>
        SsdpDevice selectedDevice;
        UnionData unionData;

        public Page_Union_Play_List_Info() {
            InitializeComponent();
            FilelistBox.ItemsSource = deviceDataList;
            // The current group supplies both the master device and the grid used when saving.
            unionData = Page_Union.page_union.getCurrentUnionData();
            //首台设备操作
            selectedDevice = unionData.masterDevice;
            //读取本地列表
            ReadLocalUnionPlayList();
            if(isEdit) {
                // Fetches the chosen list's entries from the master device; the reply arrives at
                // socketWorkerCallBack.
                getListInfo();
            }
        }

        /// <summary>
        /// Takes the caller's collection of group lists, against which a new list's name is
        /// checked; the files shown, edited and saved stay in deviceDataList.
        /// </summary>
        public void SetDeviceUnionPlayList(ObservableCollection<PlayListItem> dataList) {
            // The collection is kept by reference, so the names checked at save time are the list
            // page's current group lists.
            deviceUnionPlayList = dataList;
        }

        /// <summary>
        /// Folder under the program's directory where list files are written on save and read at
        /// construction.
        /// </summary>
        string unionPlayListBasePath= AppDomain.CurrentDomain.BaseDirectory + "/UnionPlayList/";
        private void ReadLocalUnionPlayList() {
            if(System.IO.Directory.Exists(unionPlayListBasePath)) {
                var filePaths = System.IO.Directory.EnumerateFiles(unionPlayListBasePath);
                foreach(var item in filePaths) {
                    // EnumerateFiles returns paths that start with the folder string it was given,
                    // so cutting that length leaves the file name.
                    var fileName = item.Substring(unionPlayListBasePath.Length);
                    var listItem = new PlayListItem() { name = fileName };
                    localUnionDataList.Add(listItem);
                }
            } else {
                // A missing folder is created, and the local list stays empty.
                System.IO.Directory.CreateDirectory(unionPlayListBasePath);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            if(isEdit) {
                this.listNameEdit.Visibility = Visibility.Hidden;
                this.listNameView.Visibility = Visibility.Visible;
                // The name comes from the list page's selected row; an out-of-range row shows an
                // empty name, and saving then reuses whatever this label holds.
                this.listNameView.Content = PageFactory.getInstance().getUnionPlayList().getSelectedListName();
                this.pageTitle.Content = this.FindResource("dl_edit_list").ToString();
            }
            else {
                this.listNameView.Visibility = Visibility.Hidden;
                this.listNameEdit.Visibility = Visibility.Visible;
                this.pageTitle.Content = this.FindResource("dl_create_list").ToString();
            }
            // Runs on every load, so files checked on the video page since the last load are added
            // to the list.
            addItemFromVideoPage();
        }

        private void ShowLoading() {
            this.loading.Visibility = Visibility.Visible;
            this.topMenu.Visibility = Visibility.Hidden;
            this.FilelistBox.Visibility = Visibility.Hidden;
        }

        private void HideLoading() {
            this.loading.Visibility = Visibility.Hidden;
            this.topMenu.Visibility = Visibility.Visible;
            this.FilelistBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 从视频添加列表，并重置视频列表
        /// </summary>
        private void addItemFromVideoPage() {
            Page_Video videoPage = PageFactory.getInstance().getVideoPage();
            if(videoPage != null) {
                var videoItems = videoPage.getCheckedItems();
                foreach(var item in videoItems) {
                    // New items go after any entries already present; every entry is renumbered
                    // below.
                    deviceDataList.Add(item.clone());
                }
                videoPage.checkAll_UnChecked(null, null);
                // Renumbering keeps each index equal to its row, which the button Tags rely on;
                // e.g. rows stamped 0 and 2 after a delete, plus one new item, become 0, 1, 2.
                for(int i = 0; i < deviceDataList.Count; i++) {
                    deviceDataList[i].index = i;
                }
            }
        }

        private void socketWorkerCallBack(BackObj backObj) {
            if(backObj.result) {
                if(backObj.command == Commands.rList) {//列表读取
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        if(backObj.others != null) {
                            // Clearing first means the device's entries replace whatever
                            // deviceDataList held, including items already appended on load.
                            deviceDataList.Clear();
                            var list = backObj.others as List<PlayListItem>;
                            for(int i = 0; i < list.Count; i++) {
                                PlayListItem item = list[i];
                                // Stamping positions lets findItemIndex map button Tags to rows.
                                item.index = i;
                                deviceDataList.Add(item);
                            }
                        }
                    }));
                }
                else if(backObj.command == Commands.sendPlayList) {
                    // Progress bars are keyed by device name, as drawn in btn_list_save_Click; a
                    // finished send fills the bar to 100.
                    string key = backObj.deviceName;
                    ProgressBarUtil.SetProgressBar(progressPanel, key, 100);
                }
            } else {
                if(backObj.command == Commands.sendPlayList) {
                    string key = backObj.deviceName;
                    // A failed send turns that device's bar red, and the bar's retry action can
                    // send the file again.
                    ProgressBarUtil.SetRedProgressBar(progressPanel, key, "");
                }
                else
                    MessageBoxX.Message(this.FindResource("dl_operation_failed").ToString());
            }
        }

        /// <summary>
        /// 列表信息读取
        /// </summary>
        private void getListInfo() {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            // The list page's selected row, passed in positionX, tells the device which list to
            // return.
            selectedDevice.positionX = PageFactory.getInstance().getUnionPlayList().getSelectedListIndex();
            worker.readIndexList(selectedDevice);
        }

        /// <summary>
        /// 创建或修改列表
        /// </summary>
        private void btn_list_save_Click(object sender, RoutedEventArgs e) {
            string serverFileName;
            // Editing reuses the shown name unchanged; only a new name gets the prefix, the checks
            // and the extension.
            if(isEdit)
                serverFileName = listNameView.Content.ToString();
            else {//Create.检查文件名合法性
                // E.g. the typed text " My List " becomes Union_My List here and Union_My_List.txt
                // after the replace below.
                serverFileName = Page_Union_Play_List.Union_Play_List_Prefix + listNameEdit.Text.Trim();
                // The empty check looks at the typed text, since the built name always carries the
                // prefix.
                if(string.IsNullOrEmpty(listNameEdit.Text.Trim())) {
                    MessageBoxX.Message(this.FindResource("dl_empty_name_tip").ToString());
                    return;
                }
                if(FileCheckUtil.hasSpecialChar(serverFileName)) {
                    MessageBoxX.Message(serverFileName + " " + this.FindResource("dl_spec_chars_tip"));
                    return;
                }
                //替换特殊字符
                serverFileName = serverFileName.Replace(" ", "_") + ".txt";
                //查重
                foreach(var item in deviceUnionPlayList) {
                    // Exact, case-sensitive match against the group list names handed over by
                    // SetDeviceUnionPlayList.
                    if(item.name.Equals(serverFileName)) {
                        MessageBoxX.Message(this.FindResource("dl_file_name_duplicate") as string);
                        return;
                    }
                }
            }
            //写入本地文件
            string listFile = new UploadManage().writeToListFile(deviceDataList, serverFileName, unionPlayListBasePath);
            //上传列表文件
            ProgressBarUtil.ClearAllProgress(progressPanel);
            ProgressBarUtil.DrawClearBtn(progressPanel);
            //列表发送到拼接屏幕
            for(int row = 1; row <= unionData.row; row++) {
                for(int column = 1; column <= unionData.column; column++) {
                    // E.g. in a grid with 3 columns, row 2 column 1 gives (2-1)*3+1-1 = 3.
                    int index = (row - 1) * unionData.column + column - 1;
                    SsdpDevice device = unionData.devices[index];
                    string key = device.name;
                    // key, device and sendData are declared inside the loop, so each retry lambda
                    // captures its own device's values.
                    UploadObject sendData = new UploadObject(new string[] { listFile }, Commands.sendPlayList);
                    // The action given to the bar resets the bar to 50 and sends the same file to
                    // this device again.
                    ProgressBarUtil.DrawProgressBar(progressPanel, key, device.name + "_上传播放列表", () => {
                        ProgressBarUtil.SetProgressBar(progressPanel, key, 50);
                        var retryWorker = new SocketWorker();
                        retryWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
                        retryWorker.sendFile(sendData, device);
                    });
                    // Half full marks a send in progress; the callback then sets 100 or red.
                    ProgressBarUtil.SetProgressBar(progressPanel, key, 50);
                    var worker = new SocketWorker();
                    worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
                    worker.sendFile(sendData, device);
                }
            }
        }

        private void btn_ListClear_Click(object sender, RoutedEventArgs e) {
            // Clearing only empties the local collection; devices get nothing until a save.
            if(MessageBoxX.Confirm(this.FindResource("dl_clear_list_tip") as string))
                deviceDataList.Clear();
        }

        private void btn_ItemUp_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            int count = FilelistBox.Items.Count;
            // The first row cannot move up; count is taken from the list box, which displays
            // deviceDataList.
            if(index <= 0 || index >= count)
                return;
            // Removing and then inserting one row earlier swaps the item with its upper neighbour;
            // e.g. row 2 moves to 1 and the selection follows it.
            PlayListItem temp = deviceDataList[index];
            deviceDataList.RemoveAt(index);
            deviceDataList.Insert(index - 1, temp);
            FilelistBox.Items.Refresh();
            FilelistBox.SelectedIndex = index - 1;
            btn_ListSave.IsEnabled = true;
        }

        private void btn_ItemDown_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            int count = FilelistBox.Items.Count;
            // The last row, at count - 1, cannot move down.
            if(index < 0 || index >= (count - 1))
                return;
            PlayListItem temp = deviceDataList[index];
            deviceDataList.RemoveAt(index);
            deviceDataList.Insert(index + 1, temp);
            FilelistBox.Items.Refresh();
            FilelistBox.SelectedIndex = index + 1;
            btn_ListSave.IsEnabled = true;
        }

        private void btn_ItemCountDown_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            if(index < 0 || index >= deviceDataList.Count)
                return;
            // Counts stop at -1: a value of 0 drops to -1, and -1 stays unchanged.
            if(deviceDataList[index].times > -1) {
                deviceDataList[index].times--;
                btn_ListSave.IsEnabled = true;
            }
        }

        private void btn_ItemCountUp_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            if(index < 0 || index >= deviceDataList.Count)
                return;
            deviceDataList[index].times++;
            btn_ListSave.IsEnabled = true;
        }

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            if(index < 0 || index >= deviceDataList.Count)
                return;
            // Removing does not renumber, so the remaining items keep their stamped index and
            // their Tags still find them.
            deviceDataList.RemoveAt(index);
        }

        #region 页面切换

        private void btn_back_Click(object sender, RoutedEventArgs e) {
            PageFactory.getInstance().toUnionPlayList();
        }

        private void btn_ListAdd_Click(object sender, RoutedEventArgs e) {
            // Items checked on the video page come back through addItemFromVideoPage when this
            // page loads.
            PageFactory.getInstance().toVideo(true, true);
        }

        #endregion

        #region 工具方法

        /// <summary>
        /// Turns the editing buttons back on; the change is queued through the Dispatcher, like the
        /// UI updates in the callbacks.
        /// </summary>
        private void enableOther() {
            Dispatcher.BeginInvoke(new Action(delegate () {
                btn_ListAdd.IsEnabled = true;
                btn_ListClear.IsEnabled = true;
                btn_back.IsEnabled = true;
                btn_ListSave.IsEnabled = true;
            }));
        }

        private void disableOther() {
            Dispatcher.BeginInvoke(new Action(delegate () {
                btn_ListAdd.IsEnabled = false;
                btn_ListClear.IsEnabled = false;
                btn_back.IsEnabled = false;
                btn_ListSave.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Linear search from a stamped index to its current row; returns -1 when no row matches.
        /// </summary>
        private int findItemIndex(int index) {
            for(int i = 0; i < deviceDataList.Count; i++) {
                if(deviceDataList[i].index == index)
                    return i;
            }
            return -1;
        }

        #endregion

    }
}
