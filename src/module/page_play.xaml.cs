/*
 * Shows and edits the play list of one networked player device and controls its playback. Every
 * device request goes through a fresh SocketWorker whose reply lands in socketWorkerCallBack,
 * which branches on the command; UI work is posted through Dispatcher.BeginInvoke. Loading runs a
 * chain: readList, then readListComplete, then readConfig, then afterGotConfig, which marks the
 * playing row and the run state. Adding videos pops queued paths in checkLessFile, transcodes
 * each, uploads it, and on upload success returns to checkLessFile until the queue is empty.
 * Reorders and repeat-count edits stay local until saved. Commands read their target row from
 * selectedDevice.positionX.
 */
using CALVATO.control;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALVATO.module
{
    /// <summary>
    /// page_play.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Play : Page
    {
        /// <summary>
        /// Signature of playListChangedCallback; it receives the device's name.
        /// </summary>
        public delegate void PlayListChanged(string deviceName);


        /// <summary>
        /// Raised with the device name once the device confirms a delete, a clear, a play list
        /// upload or a video upload.
        /// </summary>
        public event PlayListChanged playListChangedCallback;
        /// <summary>
        /// Besides naming the target, its positionX carries the row argument for playIndex and
        /// deleteVideo, so it must be set just before those calls.
        /// </summary>
        public SsdpDevice selectedDevice;
        /// <summary>
        /// True picks the device from the connect page and hides the back button; false picks the
        /// one selected on the union look page.
        /// </summary>
        public bool fromMainWindow = true;
        /// <summary>
        /// Set from the config status and flipped on each confirmed start or stop; it is not
        /// re-read from those replies.
        /// </summary>
        public bool isRunning;
        
        /// <summary>
        /// Row the device reports as playing; -1 means none. Set from config, on playIndex success
        /// and reset by clear.
        /// </summary>
        private int currentPlaying = -1;
        /// <summary>
        /// Bound to FilelistBox on load, so edits here show in the list.
        /// </summary>
        public ObservableCollection<PlayListItem> videoList = new ObservableCollection<PlayListItem>();
        /// <summary>
        /// Files waiting to be transcoded and uploaded, used as a stack: checkLessFile takes the
        /// last entry first.
        /// </summary>
        private List<string> needSendFiles;
        /// <summary>
        /// Holds the most recently constructed page.
        /// </summary>
        public static Page_Play instance;

        /// <summary>
        /// Time of a pending first click for double-click detection; zero means no click is
        /// pending. It starts at construction time, not zero.
        /// </summary>
        private TimeSpan firstClickTime = DateTime.Now.TimeOfDay;

        public Page_Play()
        {
            // The multi-list button stays collapsed until a config read reports a list index in
            // range.
            InitializeComponent();
            instance = this;
            this.btn_ListMulti.Visibility = Visibility.Collapsed;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SsdpDevice device;
            if (fromMainWindow)
            {
                this.back_btn.Visibility = Visibility.Collapsed;
                // Built from the connect page's stored wifi name and IP address.
                device = new SsdpDevice(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip);
            }
            else
            {
                this.back_btn.Visibility = Visibility.Visible;
                device = Page_Union_Look.selectedDevice;
            }
            // Without a device nothing is bound or requested.
            if (device == null)
            {
                return;
            }
            this.selectedDevice = device;
            // WPF labels treat a single underscore as an access key marker, so each is doubled to
            // display literally.
            this.deviceNameLabel.Content = this.selectedDevice.name.Replace("_", "__");
            this.FilelistBox.ItemsSource = this.videoList;
            if (!fromMainWindow)
            {
                // On a device that is not opened from the main window, start and stop are hidden
                // when that device is the union's masterDevice.
                if(Page_Union.page_union.getCurrentUnionData().masterDevice!=null && selectedDevice.name.Equals(Page_Union.page_union.getCurrentUnionData().masterDevice.name))
                this.btn_StartStop.Visibility = Visibility.Hidden;
            }
            // Starts the load chain: list, then config.
            this.btn_ListRefresh_Click(null, null);
        }

        private void readConfig()
        {
            // Its rConfig reply reaches afterGotConfig through socketWorkerCallBack.
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            worker.readConfig(this.selectedDevice);
        }

        private void btn_ListRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh, add and clear stay disabled until the reply arrives; readListComplete or
            // the failure branch re-enables them.
            disableOther();
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            worker.readList(this.selectedDevice);
        }

        /// <summary>
        /// Replaces videoList with the device's list and then asks for the config, which marks the
        /// playing row and run state.
        /// </summary>
        private void readListComplete(object data, bool success)
        {
            enableOther();
            if (success)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    // The list now matches the device, so there is nothing to save.
                    this.btn_ListSave.IsEnabled = false;
                    if (data != null)
                    {
                        this.videoList.Clear();
                        List<PlayListItem> list = data as List<PlayListItem>;
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Each item's index is set to its position on the device;
                            // findItemIndex and double-click playback rely on it, and reordering
                            // leaves it unchanged until a save.
                            list[i].index = i;
                            // Uses the previous currentPlaying; afterGotConfig corrects the mark
                            // after readConfig.
                            if (this.currentPlaying == i)
                            {
                                list[i].isShowing = true;
                            }
                            this.videoList.Add(list[i]);
                        }
                    }
                    this.uploadProgress.Value = 0.0;
                    readConfig();
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.uploadProgress.Value = 0.0;
                    this.progressLabel.Content = FindResource("dl_not_connected") + "";
                }));
            }
        }
    

        /// <summary>
        /// Worker whose replies go to socketWorkerCallBack; one is made per request.
        /// </summary>
        private SocketWorker newSocketWorker()
        {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            return worker;
        }

        /// <summary>
        /// Also reports upload progress, used for file sends.
        /// </summary>
        private SocketWorker newProgressSocketWorker()
        {
            SocketWorker worker = new SocketWorker();
            worker.socket_Complete += socketWorkerCallBack;
            worker.progress_Change += socketWorkerProgress;
            return worker;
        }

        /// <summary>
        /// Updates the progress bar for uploads; values outside 0 to 100 are ignored.
        /// </summary>
        private void socketWorkerProgress(BackObj backObj)
        {
            if (backObj.progress < 0 || backObj.progress > 100)
            {
                return;
            }
            if (backObj.command ==  Commands.sendVideo)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    // Transcoding fills the first 20 percent of the bar, so video upload maps into
                    // 20 to 100: progress 50 shows 50*80/100+20 = 60.
                    this.uploadProgress.Value = (backObj.progress * 80 / 100) + 20;
                }));
            }
            else if(backObj.command == Commands.sendPlayList || backObj.command == Commands.sendSoftware)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    // Play list and software uploads have no transcoding step and use the whole
                    // bar.
                    this.uploadProgress.Value = backObj.progress;
                }));
            }
            
        }

        /// <summary>
        /// Handles every device reply by command. On success it updates UI and state or starts the
        /// next step; on any failure it re-enables the list buttons and shows a connection error.
        /// </summary>
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.result)
            {
                if (backObj.command == Commands.start || backObj.command == Commands.stop)
                {
                    // Flipped rather than read, so it stays correct only if the value from the
                    // config was.
                    this.isRunning = !this.isRunning;
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.btn_StartStop.changed(true, this.isRunning);
                    }));
                }
                else if (backObj.command == Commands.pause || backObj.command == Commands.unPause)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.btn_PlaySwitch.changed(false, false);
                    }));
                }
                else if (backObj.command == Commands.playIndex)
                {
                    // positionX still holds the row requested in btn_ChangePlay,
                    // btn_play_index_Click or the double click, unless another command changed it
                    // meanwhile.
                    this.currentPlaying = this.selectedDevice.positionX;
                    this.setPlayingVideoUi();
                }
                else if (backObj.command == Commands.delete)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        // This removes the row confirmed for deletion when the reply arrives, even
                        // if another command has changed positionX meanwhile.
                        this.videoList.RemoveAt(this.deletingRow);
                    }));
                }
                else if (backObj.command == Commands.clear)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.currentPlaying = -1;
                        this.videoList.Clear();
                    }));
                    // Called outside the posted action; both run on the dispatcher in the order
                    // posted.
                    enableOther();
                }
                else if (backObj.command == Commands.sendPlayList)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.uploadProgress.Value = 0.0;
                        this.progressLabel.Content = FindResource("dl_update_list_success") + "";
                        // The device now holds the list in this order, so each item's index, sent
                        // to play it, is its position again.
                        for (int i = 0; i < this.videoList.Count; i++)
                        {
                            this.videoList[i].index = i;
                        }
                        this.FilelistBox.Items.Refresh();
                    }));
                    enableOther();
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MessageBoxX.Message(this.FindResource("dl_save_success").ToString(),null);
                    }));
                }
                else if (backObj.command == Commands.sendSoftware)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.uploadProgress.Value = 0.0;
                        this.progressLabel.Content = FindResource("dl_update_success") + "";
                        MessageBoxX.Message(FindResource("dl_update_success") + "", null);
                    }));
                    enableOther();
                }
                else if (backObj.command == Commands.sendVideo)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.uploadProgress.Value = 0.0;
                    }));
                    // Continues with the next queued file, or finishes the batch with a refresh
                    // when none remain.
                    this.checkLessFile();
                }
                else if (backObj.command == Commands.rList) 
                {
                    // Here success is always true, since this branch runs only when backObj.result
                    // is true.
                    readListComplete(backObj.others, backObj.result);
                }
                else if (backObj.command == Commands.rConfig)
                {
                    afterGotConfig(backObj.others);
                }else if (backObj.command == Commands.rIndex)
                {
                    // The reply carries the name of the list the device is using; the edited list
                    // is written under that name and sent as a play list.
                    string key = backObj.others.ToString();
                    if (!string.IsNullOrEmpty(key))
                    {
                        string path = new UploadManage().writeToListFile(this.videoList, key, "");
                        SocketWorker worker = newSocketWorker();
                        UploadObject uploadObject = new UploadObject(new string[] { path }, Commands.sendPlayList);
                        worker.sendFile(uploadObject, this.selectedDevice);
                    }
                }
                // Runs after the branch above for these four commands.
                if (backObj.command == Commands.delete || backObj.command == Commands.clear
                    || backObj.command == Commands.sendPlayList || backObj.command == Commands.sendVideo)
                {
                    // Tells the group page that this unit's play list changed.
                    playListChangedCallback?.Invoke(this.selectedDevice.name);
                }
            }
            else
            {
                enableOther();
                this.Dispatcher.BeginInvoke(new Action(() => {
                    App.ShowError(FindResource("dl_conn_fail_tip")+"");
                }));
            }
        }

        /// <summary>
        /// Applies the device's config. Any exception, including a reply that is not a Configs, is
        /// swallowed, leaving the UI as it was.
        /// </summary>
        private void afterGotConfig(object data)
        {
            try
            {
                Configs configs = (Configs)data;
                this.currentPlaying = configs.playIndex;
                setPlayingVideoUi();
                // Status 1 counts as running; any other value as stopped.
                isRunning = configs.status == 1;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.btn_StartStop.IsRunning = this.isRunning;
                    // A current list index from 0 to 99 shows the multi-list button, which also
                    // makes a save first ask the device for the list name.
                    if (configs.currListIndex > -1 && configs.currListIndex < 100)
                    {
                        this.btn_ListMulti.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btn_ListMulti.Visibility = Visibility.Collapsed;
                    }
                    // A pause value of -1 leaves the play switch unchanged.
                    if (configs.pause > -1)
                    {
                        this.btn_PlaySwitch.changed(true, configs.pause == 4);
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The start/stop control passes the requested state as a bool in OriginalSource: true
        /// sends start, false sends stop. isRunning changes only when the reply confirms.
        /// </summary>
        private void btn_ChangeRun(object sender, RoutedEventArgs e)
        {
            this.btn_StartStop.changed(false, false);
            SocketWorker worker = newSocketWorker();
            if ((bool)e.OriginalSource)
            {
                worker.start(this.selectedDevice);
            }
            else
            {
                worker.stop(this.selectedDevice);
            }
        }

        private void btn_ChangePlay(object sender, RoutedEventArgs e)
        {
            // OriginalSource carries the PlayType chosen on the play switch control.
            switch ((PlayType)e.OriginalSource)
            {
                case PlayType.LAST:
                    if (this.videoList.Count > 0)
                    {
                        // Previous wraps to the last row: with 5 rows, currentPlaying 0 or -1
                        // gives 4, and an out-of-range value such as 7 gives 6, which is also
                        // replaced by 4.
                        int index = this.currentPlaying;
                        index--;
                        if (index < 0 || index > this.videoList.Count - 1)
                        {
                            index = this.videoList.Count - 1;
                        }
                        // currentPlaying is not changed here; it follows positionX when the
                        // playIndex reply arrives.
                        this.selectedDevice.positionX = index;
                        this.newSocketWorker().playIndex(this.selectedDevice);
                    }
                    return;
                case PlayType.PAUSE:
                    this.newSocketWorker().pause(this.selectedDevice);
                    return;
                case PlayType.UNPAUSE:
                    this.newSocketWorker().unpause(this.selectedDevice);
                    return;
                case PlayType.NEXT:
                    if (this.videoList.Count > 0)
                    {
                        // Next wraps to the first row: with 5 rows, currentPlaying 4 gives 5,
                        // replaced by 0; -1 gives 0.
                        int index2 = this.currentPlaying;
                        index2++;
                        if (index2 < 0 || index2 > this.videoList.Count - 1)
                        {
                            index2 = 0;
                        }
                        this.selectedDevice.positionX = index2;
                        this.newSocketWorker().playIndex(this.selectedDevice);
                        return;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Checks a multi-file selection and queues the videos for transcoding and upload. An
        /// update file is sent at once and ends the handling. An unsupported name or a name clash
        /// with the device list abandons the whole selection, queued files included.
        /// </summary>
        private void btn_ListAdd_Click(object sender, RoutedEventArgs e)
        {
            string[] filePaths = new UploadManage().chooseManyFile();
            if (filePaths == null || filePaths.Length == 0)
            {
                return;
            }
            if (this.needSendFiles == null)
            {
                this.needSendFiles = new List<string>();
            }
            else
            {
                this.needSendFiles.Clear();
            }
            foreach (string filePath in filePaths)
            {
                string fileName = System.IO.Path.GetFileName(filePath);
                // The software upload uses the progress worker, leaves the list buttons enabled
                // and drops the other chosen files.
                if (FileCheckUtil.isUpdateFile(fileName))
                {
                    this.Dispatcher.BeginInvoke(new Action(()=>
                    {
                        this.progressLabel.Content = filePath;
                    }));
                    SocketWorker worker = newProgressSocketWorker();
                    UploadObject uploadObject = new UploadObject(new string[] { filePath }, Commands.sendSoftware);
                    worker.sendFile(uploadObject, this.selectedDevice);
                    return;
                }
                if (!FileCheckUtil.isSupportFile(fileName))
                {
                    MessageBoxX.Message(this.FindResource("dl_invalid_file") + fileName, null);
                    return;
                }
                // 2147483648 bytes is 2 GiB; larger files get a message and are skipped, but the
                // rest of the selection continues.
                if (new System.IO.FileInfo(filePath).Length > 2147483648L)
                {
                    MessageBoxX.Message(this.FindResource("dl_file_name") + fileName + this.FindResource("dl_bigger_2G_tip"), null);
                }
                else
                {
                    foreach (PlayListItem item in this.videoList)
                    {
                        // Device items are compared as .mp4 names, so clip.avi clashes with an
                        // existing clip.mp4. Files within the same selection are not compared with
                        // each other.
                        if (item.name.Equals(System.IO.Path.GetFileNameWithoutExtension(filePath) + ".mp4"))
                        {
                            MessageBoxX.Message(this.FindResource("dl_file_name_duplicate") + fileName, null);
                            return;
                        }
                    }
                    this.needSendFiles.Add(filePath);
                }
            }
            if (this.needSendFiles.Count <= 0)
            {
                return;
            }
            // Buttons stay disabled through the whole batch; the closing refresh re-enables them.
            disableOther();
            this.checkLessFile();
        }

        /// <summary>
        /// Processes one queued file per call: it removes the last path, reads the device's bitrate
        /// and resolution, and starts transcoding. transCodeCallBack and the sendVideo reply call
        /// back here, so the queue drains one file at a time. An empty queue ends the batch with a
        /// success label and a list refresh.
        /// </summary>
        private void checkLessFile()
        {
            if (this.needSendFiles.Count > 0)
            {
                string filePathTemp = this.needSendFiles[this.needSendFiles.Count - 1];
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.progressLabel.Content = filePathTemp;
                }));
                this.needSendFiles.RemoveAt(this.needSendFiles.Count - 1);
                DeviceInfo deviceInfo = DeviceInfo.getDeviceInfo(this.selectedDevice.name);
                TranscodeManage transcode = new TranscodeManage();
                transcode.complete_Transcode += transCodeCallBack;
                transcode.progress_Transcode += transCodeProgress;
                transcode.transCode(new TransObj(filePathTemp, deviceInfo.bitRate, deviceInfo.resolution));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.progressLabel.Content = this.FindResource("dl_add_file_success")+"";
                    this.btn_ListRefresh_Click(null, null);
                }));
            }
        }

        /// <summary>
        /// Transcoding fills 0 to 20 on the bar: 55 gives 55*20/100 = 11. A value of 0 is ignored.
        /// </summary>
        private void transCodeProgress(int progress)
        {
            if (progress > 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.uploadProgress.Value = progress * 20 / 100;
                }));
                
            }
        }

        /// <summary>
        /// On success uploads the file path reported by the transcoder as a video. On failure that
        /// file is skipped and the next queued file starts, with no message.
        /// </summary>
        private void transCodeCallBack(string filePath, bool result)
        {
            if (result)
            {
                SocketWorker worker = newProgressSocketWorker();
                UploadObject uploadObject = new UploadObject(new string[] { filePath }, Commands.sendVideo);
                worker.sendFile(uploadObject, this.selectedDevice);
            }
            else
            {
                this.checkLessFile();
            }
        }

        private void btn_ListClear_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxX.Confirm(this.FindResource("dl_confirm_clear")+"", null))
            {
                // The list is emptied locally only when the clear reply arrives.
                newSocketWorker().clearAll(this.selectedDevice);
            }
        }

        private void btn_play_index_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is matched against each item's index, and the matching row's
            // current position becomes positionX.
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= videoList.Count)
            {
                return;
            }
            SocketWorker worker = newSocketWorker();
            this.selectedDevice.positionX = index;
            worker.playIndex(this.selectedDevice);
        }

        /// <summary>
        /// Moves a row up one place locally; the first row cannot move. The device keeps its order
        /// until the list is saved.
        /// </summary>
        private void btn_ItemUp_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            // FilelistBox shows videoList, so its count matches.
            int max = this.FilelistBox.Items.Count;
            if (index <= 0 || index >= max)
            {
                return;
            }
            PlayListItem playListItem = this.videoList[index];
            this.videoList.RemoveAt(index);
            this.videoList.Insert(index - 1, playListItem);
            this.FilelistBox.Items.Refresh();
            this.FilelistBox.SelectedIndex = index - 1;
            this.btn_ListSave.IsEnabled = true;
        }

        private void btn_ItemDown_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            int max = this.FilelistBox.Items.Count;
            // The last row (max - 1) cannot move down.
            if (index < 0 || index >= max - 1)
            {
                return;
            }
            PlayListItem playListItem = this.videoList[index];
            this.videoList.RemoveAt(index);
            this.videoList.Insert(index + 1, playListItem);
            this.FilelistBox.Items.Refresh();
            this.FilelistBox.SelectedIndex = index + 1;
            this.btn_ListSave.IsEnabled = true;
        }

        /// <summary>
        /// Lowers an item's repeat count by one, stopping at -1: 0 becomes -1 and then stays.
        /// </summary>
        private void btn_ItemCountDown_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= videoList.Count)
            {
                return;
            }
            if (this.videoList[index].times > -1)
            {
                this.videoList[index].times--;
                this.btn_ListSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Has no upper bound.
        /// </summary>
        private void btn_ItemCountUp_Click(object sender, RoutedEventArgs e)
        {
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= videoList.Count)
            {
                return;
            }
            this.videoList[index].times++;
            this.btn_ListSave.IsEnabled = true;
        }

        /// <summary>
        /// Sends the local order and counts to the device. If the multi-list button is visible, the
        /// device is first asked which list it is using, and the rIndex reply writes and sends
        /// under that name; otherwise the list goes out as playlist.txt.
        /// </summary>
        private void btn_list_save_Click(object sender, RoutedEventArgs e)
        {
            disableOther();
            this.btn_ListSave.IsEnabled = false;
            if (this.btn_ListMulti.Visibility == Visibility.Visible)
            {
                this.newSocketWorker().readUsingListName(this.selectedDevice);
            }
            else
            {
               string path = new UploadManage().writeToListFile(this.videoList,"playlist.txt","");
                UploadObject uploadObject = new UploadObject(new string[] { path }, Commands.sendPlayList);
                this.newSocketWorker().sendFile(uploadObject, this.selectedDevice);
            }
        }

        /// <summary>
        /// The row whose deletion waits for the device's reply; positionX may change meanwhile.
        /// </summary>
        private int deletingRow;

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // The item is removed from videoList only after the device confirms the delete.
            int index = findItemIndex((int)(sender as Button).Tag);
            if (index < 0 || index >= videoList.Count)
            {
                return;
            }
            if (MessageBoxX.Confirm(FindResource("dl_confirm_delete") + " " + this.videoList[index].name+"?", null))
            {
                SocketWorker worker = newSocketWorker();
                this.selectedDevice.positionX = index;
                this.deletingRow = index;
                worker.deleteVideo(this.selectedDevice);
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toUnionLook();
        }

        /// <summary>
        /// Returns the first row whose item index equals the given value, or -1 if there is none.
        /// Indices are unique after a list read or save.
        /// </summary>
        private int findItemIndex(int index)
        {
            for (int i = 0; i < videoList.Count; i++)
            {
                if (videoList[i].index == index)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears every playing mark and sets it on the row at position currentPlaying. A value
        /// outside the list marks nothing.
        /// </summary>
        private void setPlayingVideoUi()
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                foreach (PlayListItem item in this.videoList)
                {
                    item.isShowing = false;
                }
                if (this.currentPlaying >= 0 && this.currentPlaying < this.videoList.Count)
                {
                    this.videoList[this.currentPlaying].isShowing = true;
                }
            }));
        }

        /// <summary>
        /// Starts a row drag, and plays the row on a second click within 300 ms of the first.
        /// Clicks on buttons inside the row do not start a drag.
        /// </summary>
        private void listBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem && !(e.Source is Button))
            {
                ListBoxItem listBoxItem = sender as ListBoxItem;
                // DoDragDrop blocks until the drag ends, so the row is selected afterwards.
                DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.Move);
                listBoxItem.IsSelected = true;
            }
            if (this.firstClickTime != new TimeSpan(0L))
            {
                TimeSpan now = DateTime.Now.TimeOfDay;
                // An identical timestamp is not treated as a second click.
                if (now != this.firstClickTime && now - this.firstClickTime < TimeSpan.FromMilliseconds(300.0))
                {
                    PlayListItem playListItem = (PlayListItem)(sender as ListBoxItem).DataContext;
                    if (playListItem == null)
                    {
                        return;
                    }
                    // This uses the item's stored index, its position on the device: a reorder
                    // changes it only once the list is saved.
                    int index = playListItem.index;
                    if (index < 0 || index >= videoList.Count)
                    {
                        return;
                    }
                    SocketWorker worker = newSocketWorker();
                    this.selectedDevice.positionX = index;
                    worker.playIndex(this.selectedDevice);
                }
                // Any second click, fast or slow, clears the pending click, so the next click
                // starts a new pair.
                this.firstClickTime = new TimeSpan(0L);
            }
            else
            {
                this.firstClickTime = DateTime.Now.TimeOfDay;
            }
            // Lets the event keep routing to the row and its controls.
            e.Handled = false;
        }

        /// <summary>
        /// Moves the dragged item to the place of the row it was dropped on, then enables save.
        /// Moving down, it inserts after the target and then removes the original: dragging A onto
        /// C in A B C D gives A B C A D, then B C A D.
        /// </summary>
        private void listBoxItem_Drop(object sender, DragEventArgs e)
        {
            PlayListItem other = e.Data.GetData(typeof(PlayListItem)) as PlayListItem;
            PlayListItem target = ((ListBoxItem)(sender)).DataContext as PlayListItem;

            int index1 = this.FilelistBox.Items.IndexOf(other);
            int index2 = this.FilelistBox.Items.IndexOf(target);
            if (index1 == index2)
            {
                return;
            }
            if (index1 < index2)
            {
                this.videoList.Insert(index2 + 1, other);
                this.videoList.RemoveAt(index1);
            }
            else
            {
                // Moving up, the insert shifts the original one place later: dragging D (3) onto B
                // (1) gives A D B C D, and removing row 4 leaves A D B C.
                int shiftedIndex = index1 + 1;
                if (this.videoList.Count + 1 > shiftedIndex)
                {
                    this.videoList.Insert(index2, other);
                    this.videoList.RemoveAt(shiftedIndex);
                }
            }
            this.FilelistBox.Items.Refresh();
            this.btn_ListSave.IsEnabled = true;
        }

        /// <summary>
        /// Re-enables refresh, add and clear after a device operation ends or fails.
        /// </summary>
        private void enableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.btn_ListRefresh.IsEnabled = true;
                this.btn_ListAdd.IsEnabled = true;
                this.btn_ListClear.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Blocks refresh, add and clear while a list operation waits for the device.
        /// </summary>
        private void disableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.btn_ListRefresh.IsEnabled = false;
                this.btn_ListAdd.IsEnabled = false;
                this.btn_ListClear.IsEnabled = false;
            }));
        }

        private void btn_multi_list_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toPlayLists();
        }
    }
}
