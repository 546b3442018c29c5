/*
 * Shows the group's play lists as read from its master device, and lets the user set one as
 * showing, delete one, open one for editing or start a new one. A refresh sends a list read
 * through SocketWorker. The reply fills dataList with every list and unionDataList with the lists
 * whose names carry the group prefix, then asks for the index in use. That second reply marks the
 * showing entry and re-enables the refresh button. Every request reports to socketWorkerCallBack,
 * which branches on the command and queues its changes to collections and controls onto the UI
 * thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System.Windows;
using System.Windows.Controls;
using CALVATO.view;

namespace CALVATO.module {
    /// <summary>
    /// 拼接设备播放列表
    /// </summary>
    public partial class Page_Union_Play_List : Page {
        /// <summary>
        /// Names that begin with this mark a list as a group list; the Info page prepends it when
        /// it builds a new list's file name.
        /// </summary>
        public static string Union_Play_List_Prefix = "Union_";
        /// <summary>
        /// Master device of the current group; every request on this page goes to it, and positionX
        /// carries the row that a request acts on.
        /// </summary>
        private SsdpDevice selectedDevice;
        /// <summary>
        /// Every list read from the device, in device order; each item's index is its position at
        /// load time, and findItemIndex matches button Tags against it.
        /// </summary>
        private ObservableCollection<PlayListItem> dataList = new ObservableCollection<PlayListItem>();
        /// <summary>
        /// The subset of dataList whose names start with the prefix; it holds the same item
        /// objects, so a flag set through one collection shows in the other, and it is what the
        /// list box displays.
        /// </summary>
        private ObservableCollection<PlayListItem> unionDataList = new ObservableCollection<PlayListItem>();
        private UnionData unionData;
        /// <summary>
        /// Row of the list opened by the detail button, which the Info page reads through
        /// getSelectedListIndex; it starts at 0.
        /// </summary>
        private int selectedListIndex = 0;
        public Page_Union_Play_List() {
            InitializeComponent();
            listsListBox.ItemsSource = unionDataList;
            // The group must already be chosen on the group page, since the master device is taken
            // from it here.
            unionData = Page_Union.page_union.getCurrentUnionData();
            //默认为首台设备
            selectedDevice = unionData.masterDevice;
            //刷新列表
            btn_ListRefresh_Click(null, null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// 以下为跨页访问接口
        /// </summary>
        public int getSelectedListIndex() {
            return selectedListIndex;
        }

        public ObservableCollection<PlayListItem> getDataList() {
            return dataList;
        }

        public string getSelectedListName() {
            try {
                // An out-of-range selectedListIndex, such as 0 on an empty list, throws here, and
                // the catch yields an empty name.
                return dataList[selectedListIndex].name;
            }
            catch {
                return "";
            }
        }

        /// <summary>
        /// 1、请求播放列表数据
        /// </summary>
        public void btn_ListRefresh_Click(object sender, RoutedEventArgs e) {
            // Disabling the button blocks a second refresh until the rIndex reply, or a failed
            // rList or rIndex reply, turns it back on.
            Dispatcher.BeginInvoke(new Action(delegate () {
                btn_ListRefresh.IsEnabled = false;
            }));
            // A new worker is made for each request, and each is wired to the same callback.
            var worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
            worker.readListList(selectedDevice);
        }

        private void socketWorkerCallBack(BackObj backObj) {
            if(backObj.result) {
                if(backObj.command == Commands.rList) {//列表读取
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        if(backObj.others != null) {
                            // Both collections are rebuilt from scratch, so lists no longer on the
                            // device drop out.
                            dataList.Clear();
                            this.unionDataList.Clear();
                            var lists = backObj.others as List<PlayListItem>;
                            for(int i = 0; i < lists.Count; i++) {
                                PlayListItem item = lists[i];
                                // Stamping the position lets findItemIndex locate the row after
                                // deletions shift positions; e.g. after row 2 of five is deleted,
                                // the item stamped 3 sits at position 2.
                                item.index = i;
                                if(item.name.StartsWith(Union_Play_List_Prefix))
                                    this.unionDataList.Add(item);//UnionDataList
                                dataList.Add(item);//Setting use DataList
                            }
                            // The index in use is asked for only after the lists are in place,
                            // since its reply indexes into dataList.
                            this.readUsingListIndex();
                        }
                    }));
                }
                else if(backObj.command == Commands.setUsingList) {
                    this.Dispatcher.BeginInvoke(new Action(delegate () {
                        foreach(var item in dataList) {
                            item.isShowing = false;
                        }
                        // positionX still holds the row that btn_use_Click sent, so the new
                        // showing list is marked locally without a re-read; a position at or past
                        // Count is skipped.
                        if(this.selectedDevice.positionX < this.dataList.Count) {
                            this.dataList[this.selectedDevice.positionX].isShowing = true;
                        }
                    }));
                }
                else if(backObj.command == Commands.dIndexList) {
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        //删除本地副本
                        try {
                            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                            // The local copy is looked for under the program's folder by the
                            // list's name; GetFullPath resolves any relative parts of the name
                            // before the containment check.
                            string localPath = System.IO.Path.GetFullPath(baseDir + dataList[this.deletingRow].name);
                            if(isInsideFolder(baseDir, localPath))
                                System.IO.File.Delete(localPath);
                        } catch { }
                        //删除服务器端列表
                        if(this.deletingRow < this.dataList.Count) {
                            // Removing from unionDataList first, while the row still exists in
                            // dataList, lets the same object be found in both; Remove does nothing
                            // for a list without the prefix.
                            this.unionDataList.Remove(this.dataList[this.deletingRow]);
                            this.dataList.RemoveAt(this.deletingRow);
                        }
                    }));
                }
                else if(backObj.command == Commands.rIndex) {
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        // The reply's value is the index of the device's showing list; a value
                        // outside 0..Count-1 leaves every flag as it was.
                        int index = Convert.ToInt16(backObj.others);
                        //只有进入单列表展示状态，设备上播放列表索引才有效
                        //设置为展示状态
                        if(index < this.dataList.Count && index >= 0 && this.dataList.Count > 0) {
                            //清空多选列表中的展示状态
                            foreach(var item in this.unionDataList) {
                                // Only group entries are cleared here; flags on other dataList
                                // rows are left as they are.
                                item.isShowing = false;
                            }
                            this.dataList[index].isShowing = true;
                            //遍历下发列表，将列表展示状态与拼接列表中相同的设为展示状态
                            foreach(var item in this.dataList) {
                                // Group entries are matched to dataList entries by name, and each
                                // match copies the dataList item's flag onto the group entry.
                                foreach(var unionItem in this.unionDataList) {
                                    if(item.name.Equals(unionItem.name))
                                        unionItem.isShowing = item.isShowing;
                                }
                            }
                        }
                        // The refresh cycle ends here whatever the reply's value.
                        btn_ListRefresh.IsEnabled = true;
                    }));
                }
            }
            else {
                // A failed read only re-enables refresh; any other failed command shows an
                // operation-failed message.
                if(backObj.command == Commands.rIndex || backObj.command == Commands.rList) {
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        btn_ListRefresh.IsEnabled = true;
                    }));
                }
                else
                    Dispatcher.BeginInvoke(new Action(delegate () {
                        MessageBoxX.Message(this.FindResource("dl_operation_failed").ToString());
                    }));
            }
        }

        /// <summary>
        /// 读取当前索引
        /// </summary>
        private void readUsingListIndex() {
            var worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
            worker.readUsingListIndex(this.selectedDevice);
        }

        private void btn_use_Click(object sender, RoutedEventArgs e) {
            // The button's Tag holds the item's stamped index, mapped here to its current row; -1
            // means the item is gone.
            int index = findItemIndex((int)(sender as Button).Tag);
            if(index < 0)
                return;
            var worker = new SocketWorker();
            worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
            // The row travels to the device in positionX, and the setUsingList reply reads it back
            // to mark the showing row.
            this.selectedDevice.positionX = index;
            worker.setListUse(this.selectedDevice);
        }

        /// <summary>
        /// The row whose deletion waits for the device's reply; positionX may change meanwhile.
        /// </summary>
        private int deletingRow;

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e) {
            //不可删除空列表Default0
            int index = findItemIndex((int)(sender as Button).Tag);
            // Both position 0 and an unfound item return here.
            if(index <= 0)
                return;
            if(MessageBoxX.Confirm(this.FindResource("dl_confirm_delete") as string + " " + dataList[index].name + "?")) {
                var worker = new SocketWorker();
                worker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(this.socketWorkerCallBack);
                this.selectedDevice.positionX = index;
                this.deletingRow = index;
                worker.deleteIndexList(this.selectedDevice);
            }

        }

        #region 页面切换

        private void btn_add_list_Click(object sender, RoutedEventArgs e) {
            // In create mode the Info page shows a name box and checks the new name against the
            // group lists passed below.
            Page_Union_Play_List_Info.isEdit = false;
            // At most 20 lists in all: lists without the prefix use slots first and group lists
            // get the rest. E.g. 8 lists with 3 group ones leave 20 - 5 = 15 group slots, so
            // adding goes ahead; with 15 group and 5 other lists, 15 >= 15, and the tip is shown
            // with # replaced by 15.
            if(this.unionDataList.Count >= (20 - (dataList.Count - this.unionDataList.Count))) {
                MessageBoxX.Message(this.FindResource("dl_list_limit_tip").ToString()
                    .Replace("#", (20 - (dataList.Count - this.unionDataList.Count)).ToString()));
                return;
            }
            //将规避过外部app产生的列表传递下去，避免新建列表删除
            PageFactory.getInstance().toUnionPlayListInfo().SetDeviceUnionPlayList(this.unionDataList);
        }

        private void btn_detail_Click(object sender, RoutedEventArgs e) {
            int index = findItemIndex((int)(sender as Button).Tag);
            if(index < 0)
                return;
            // Stored before navigating, because the Info page fetches the list at this row.
            selectedListIndex = index;
            // The Info page's constructor and Loaded handler both branch on this static flag.
            Page_Union_Play_List_Info.isEdit = true;
            PageFactory.getInstance().toUnionPlayListInfo();
        }

        private void btn_back_Click(object sender, RoutedEventArgs e) {
            // The cached file page is dropped so the next group's visit builds it for its master.
            PageFactory.getInstance().clearVideo();
            PageFactory.getInstance().toUnionLook();
        }

        private void btn_navto_video_Click(object sender, RoutedEventArgs e) {
            //移动到视频页面，存在选中的文件
            PageFactory.getInstance().toVideo(false, true);
        }

        #endregion

        #region 工具类

        /// <summary>
        /// Maps a stamped index to the row currently holding it by linear search; returns -1 if no
        /// row has it.
        /// </summary>
        private int findItemIndex(int index) {
            for(int i = 0; i < dataList.Count; i++) {
                if(dataList[i].index == index)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares against the base path with a separator appended, so a sibling folder sharing
        /// the prefix does not count as inside: with base C:\app, C:\app2\x fails and C:\app\x
        /// passes; letter case is ignored.
        /// </summary>
        private static bool isInsideFolder(string baseDir, string fullPath) {
            string fullBase = System.IO.Path.GetFullPath(baseDir);
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            if(!fullBase.EndsWith(separator))
                fullBase += separator;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
