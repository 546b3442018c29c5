/*
 * Mirrors a video playlist held on a connected device and plays the local copies in step with it.
 * The page switches a sync mode on the device, reads the device's list, and downloads the videos
 * missing locally. Each command goes out through a fresh SocketWorker, and its reply arrives in
 * socketWorkerCallBack, which reaches the UI through the Dispatcher. Playback position is shared
 * through currentPlaying and currentTimes, and selectedDevice.positionX carries each command's
 * argument. An optional timer sends start and stop to the device at chosen minutes of the day.
 */
using CALVATO.control;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace CALVATO.module
{
    /// <summary>
    /// page_sync_video.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Sync_Video : Page
    {
        /// <summary>
        /// Built from the connected device's info in Page_Loaded. Its positionX is overwritten
        /// before each command: 1 or 0 for the sync-mode switch, or a video index for playIndex.
        /// </summary>
        public SsdpDevice selectedDevice;
        /// <summary>
        /// Bound to FilelistBox. readListComplete rebuilds it in the device's order and sets each
        /// item's index to its position.
        /// </summary>
        public ObservableCollection<PlayListItem> videoList = new ObservableCollection<PlayListItem>();

        //正在执行的下标
        private int currentPlaying = 0;
        //记录还未同步的视频下标
        private List<int> notExistIndex = new List<int>();
        //当前播放次数小于等于0则播放下一首
        private int currentTimes = 1;
        /// <summary>
        /// Ticks on the UI thread. Only switchTime_Click starts or stops it.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Also read by the start reply, which restarts both sides at the first video when the
        /// timer is on.
        /// </summary>
        private Boolean isOpenTime = false;

        /// <summary>
        /// MediaEnded is hooked once here, so every end of a video flows into media_MediaEnded. The
        /// list and the time panel stay hidden until sync is turned on or the timer is switched on.
        /// </summary>
        public Page_Sync_Video()
        {
            this.InitializeComponent();
            mediaPlayer.MediaEnded += new RoutedEventHandler(media_MediaEnded);
            syncList.Visibility = Visibility.Hidden;
            timePanel.Visibility = Visibility.Hidden;
            FilelistBox.ItemsSource = videoList;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // On an Android device the not-supported panel replaces the main panel. The fields
            // below are still set up.
            if (Page_ConnectDevice.isAndroidDevice())
            {
                notSupportPanel.Visibility = Visibility.Visible;
                mainPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                mainPanel.Visibility = Visibility.Visible;
                notSupportPanel.Visibility = Visibility.Hidden;
            }
            // The start/stop button mirrors the running state held by the play page.
            btn_StartStop.IsRunning = PageFactory.getInstance().getPage_Play().isRunning;

            selectedDevice = new SsdpDevice(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip);

            // WPF Label content treats a single underscore as an access-key marker, so each
            // underscore is doubled to show it literally.
            deviceNameLabel.Content = selectedDevice.name.Replace("_", "__");
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page turns the sync mode off on the device. The reply then hides the
            // list and stops the player.
            btn_close_sync_Click(null, null);
        }

        private void btn_open_sync_Click(object sender, RoutedEventArgs e)
        {
            // The reply handler checks positionX == 1 to choose its branch. It reads the field
            // when the reply arrives, not the value that was sent.
            selectedDevice.positionX = 1;
            newSocketWorker().set3VideoModel(selectedDevice);
        }

        private void btn_close_sync_Click(object sender, RoutedEventArgs e)
        {
            selectedDevice.positionX = 0;
            newSocketWorker().set3VideoModel(selectedDevice);
        }

        private void btn_ListRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Stays disabled until readListComplete runs or the refresh fails. This keeps a second
            // read from starting while one is pending.
            btn_ListRefresh.IsEnabled = false;
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            socketWorker.readList(selectedDevice);
        }

        /// <summary>
        /// Runs on the worker's side for every command reply. UI work goes through
        /// Dispatcher.BeginInvoke. A successful reply is matched on its command, and a failure
        /// shows the connection error.
        /// </summary>
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.result)
            {
                if (backObj.command == Commands.set3Model)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (selectedDevice.positionX == 1)
                        {
                            syncList.Visibility = Visibility.Visible;
                            btn_ListRefresh_Click(null, null);
                        }
                        else
                        {
                            syncList.Visibility = Visibility.Hidden;
                            mediaPlayer.Stop();
                        }
                    }));
                }
                else if (backObj.command == Commands.start)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_StartStop.changed(true, true);
                        //补偿定时关计算的误差
                         if (isOpenTime && videoList.Count != 0)
                         {
                                currentPlaying = 0;

                                // currentPlaying was just reset, so setVideo loads the first local
                                // file. positionX 0 then asks the device for that same index.
                                setVideo();
                                SocketWorker socketWorker = newSocketWorker();
                            selectedDevice.positionX = 0;
                            socketWorker.playIndex(selectedDevice);
                         }
                     })
                        );
                }
                else if (backObj.command == Commands.stop)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        mediaPlayer.Pause();
                        btn_StartStop.changed(true, false);
                    }));
                }
                else if (backObj.command == Commands.pause)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_PlaySwitch.changed(true, true);
                        mediaPlayer.Pause();
                    }));
                }
                else if (backObj.command == Commands.unPause)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_PlaySwitch.changed(true, false);
                        mediaPlayer.Play();
                    }));
                }

                else if (backObj.command == Commands.playIndex)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Sleeps on the UI thread for the delay picked in delayTimes before
                        // unpausing the device. For example, index 2 waits 1500 ms. Local playback
                        // starts only when the unPause reply calls mediaPlayer.Play.
                        Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
                        setPlayingVideoUi();
                        SocketWorker socketWorker = newSocketWorker();
                        socketWorker.unpause(selectedDevice);
                    }));
                }
                else if (backObj.command == Commands.rList)
                {
                    // readListComplete makes its own Dispatcher hop.
                    readListComplete(backObj.others, backObj.result);
                }
            }
            else
            {
                if (backObj.command == Commands.rList)
                {
                    // A failed list read re-enables the refresh button so the user can retry.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_ListRefresh.IsEnabled = true;
                    }));
                }
                // Any failed command, not only a list refresh, shows the connection error, through
                // the Dispatcher since this runs on the worker's thread.
                this.Dispatcher.BeginInvoke(new Action(() => App.ShowError(FindResource("dl_conn_fail_tip").ToString())));
            }
        }

        /// <summary>
        /// Clears every item's isShowing and then marks the current one. An out-of-range
        /// currentPlaying leaves nothing marked.
        /// </summary>
        private void setPlayingVideoUi()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (PlayListItem item in videoList)
                {
                    item.isShowing = false;
                }
                if (currentPlaying >= 0 && currentPlaying < videoList.Count)
                {
                    videoList[currentPlaying].isShowing = true;
                }
            }));
        }

        /// <summary>
        /// Rebuilds videoList and notExistIndex from the device's list and checks each name against
        /// the local store. For example, if the device returns three videos and only the second is
        /// missing locally, notExistIndex becomes [1]. The missing videos are then downloaded.
        /// </summary>
        private void readListComplete(object data, bool success)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (data != null)
                {
                    videoList.Clear();
                    notExistIndex.Clear();
                    List<PlayListItem> list = data as List<PlayListItem>;
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].index = i;
                        if (SaveSyncVideo.videoExist(list[i].name))
                        {
                            list[i].exist = true;
                        }
                        else
                        {
                            notExistIndex.Add(i);
                        }
                        videoList.Add(list[i]);
                    }
                    // The download starts only after the whole list is added, so every queued
                    // index is valid in videoList.
                    syncVideo();
                }
                // Re-enabled even when no data came back.
                btn_ListRefresh.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Does nothing when every video is already present. The worker receives the whole queue of
        /// indices at once.
        /// </summary>
        private void syncVideo()
        {
            if (notExistIndex.Count > 0)
            {
                SocketWorker socketWorker = new SocketWorker();
                socketWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(syncVideoCallBack);
                socketWorker.progress_Change += new SocketWorker.Delegate_Progress_Change(syncVideoProgress);
                socketWorker.asyncFileFromDevice(selectedDevice, notExistIndex);
            }
        }

        /// <summary>
        /// Treats the front of notExistIndex as the file that just finished. It records the outcome
        /// on that item and drops it, so the next progress reports go to the following index. This
        /// relies on one completion per file, in queue order.
        /// </summary>
        private void syncVideoCallBack(BackObj backObj)
        {
            if (notExistIndex.Count > 0)
            {
                videoList[notExistIndex[0]].progress = 0;
                videoList[notExistIndex[0]].exist = backObj.result;
                notExistIndex.RemoveAt(0);
            }
        }

        /// <summary>
        /// Progress always belongs to the file at the front of the queue.
        /// </summary>
        private void syncVideoProgress(BackObj backObj)
        {
            if (notExistIndex.Count > 0)
            {
                videoList[notExistIndex[0]].progress = backObj.progress;
            }
        }

        /// <summary>
        /// Each end of a video uses up one play. For example, with times 2 the first end leaves
        /// currentTimes at 1 and the same index is replayed. The second end reaches 0, and
        /// media_PrepareNext moves on. Either way the device is told to play currentPlaying.
        /// </summary>
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                mediaPlayer.Stop();
                currentTimes--;
            }
            catch { }

            media_PrepareNext();
            SocketWorker socketWorker = newSocketWorker();
            selectedDevice.positionX = currentPlaying;
            socketWorker.playIndex(selectedDevice);
        }

        /// <summary>
        /// 0.5s, 1s, 1.5s, 2秒, 2.5秒, 3秒, 手动调整
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int getDelayTime(int index)
        {
            // Maps the delayTimes selection to milliseconds. Index 6, the manual setting, gives 0.
            // Any other index, including -1 when nothing is selected, falls back to 500.
            switch (index)
            {
                case 0:
                    return 500;
                case 1:
                    return 1000;
                case 2:
                    return 1500;
                case 3:
                    return 2000;
                case 4:
                    return 2500;
                case 5:
                    return 3000;
                case 6:
                    return 0;
                default:
                    return 500;
            }
        }

        private void media_PrepareNext(Boolean nextClick = false)
        {
            // In C#, | binds tighter than &&. The test therefore reads "list not empty and (plays
            // used up or next pressed)".
            if (videoList.Count != 0 && currentTimes <= 0 | nextClick)
            {
                currentPlaying++;
                // Wraps past the end. For example, with 3 videos and currentPlaying 2, the index
                // becomes 3 % 3 = 0.
                currentPlaying = currentPlaying % videoList.Count;
                setVideo();
            }
        }

        private void setVideo()
        {
            try
            {
                // Pauses first so the old source stops before the new one loads. An out-of-range
                // index falls back to the first video.
                mediaPlayer.Pause();
                if (currentPlaying < 0 || currentPlaying >= videoList.Count)
                {
                    currentPlaying = 0;
                }
                String path = SaveSyncVideo.getPath(videoList[currentPlaying].name);
                // Resets the play count from the item, so each video repeats its own times value.
                currentTimes = videoList[currentPlaying].times;
                mediaPlayer.Source = new Uri(path);
            }
            catch { }
        }

        private void btn_ChangeRun(object sender, RoutedEventArgs e)
        {
            SocketWorker socketWorker = newSocketWorker();
            // The button passes its requested state as a Boolean in OriginalSource. The button's
            // display changes only in the reply handler.
            if ((Boolean)e.OriginalSource)
            {
                socketWorker.start(selectedDevice);
            }
            else
            {
                socketWorker.stop(selectedDevice);
            }
        }

        private void btn_ChangePlay(object sender, RoutedEventArgs e)
        {
            // The control passes a PlayType in OriginalSource. Track changes update the local
            // player first and then tell the device the same index.
            switch ((PlayType)e.OriginalSource)
            {
                case PlayType.LAST:
                    if (videoList.Count != 0)
                    {
                        // Stepping back from index 0 gives -1, which wraps to the last video.
                        int index = currentPlaying - 1;
                        if (index < 0 || index >= videoList.Count)
                        {
                            index = videoList.Count - 1;
                        }
                        currentPlaying = index;
                        setVideo();
                        SocketWorker socketWorker = newSocketWorker();
                        selectedDevice.positionX = index;
                        socketWorker.playIndex(selectedDevice);
                    }
                    break;

                case PlayType.PAUSE:
                    // The local player pauses only when the device's pause reply arrives.
                    newSocketWorker().pause(selectedDevice);
                    break;

                case PlayType.UNPAUSE:
                    newSocketWorker().unpause(selectedDevice);
                    break;

                case PlayType.NEXT:
                    if (videoList.Count != 0)
                    {
                        // nextClick advances even if plays of the current video remain.
                        media_PrepareNext(true);
                        SocketWorker socketWorker = newSocketWorker();
                        selectedDevice.positionX = currentPlaying;
                        socketWorker.playIndex(selectedDevice);
                    }
                    break;

                default:
                    break;
            }
        }

        private void FilelistBox_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PlayListItem playListItem = (sender as Selector).SelectedItem as PlayListItem;
            if (playListItem == null)
            {
                return;
            }
            // The item's stored index is range-checked because the list may have been rebuilt
            // since it was set.
            int index = playListItem.index;
            if (index < 0 || index >= videoList.Count)
            {
                return;
            }
            currentPlaying = index;
            setVideo();

            SocketWorker socketWorker = newSocketWorker();
            selectedDevice.positionX = index;
            socketWorker.playIndex(selectedDevice);
        }

        private SocketWorker newSocketWorker()
        {
            // Each command gets its own worker. All replies go to socketWorkerCallBack, which
            // tells them apart by command.
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            return socketWorker;
        }

        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the item's list index. Only the local file is deleted, and the item stays
            // in the list marked as missing. A later refresh finds it missing and queues it for
            // download again.
            int index = (int)(sender as Button).Tag;
            // The player holds the file it has loaded, so it lets go of it first.
            if (index == currentPlaying)
            {
                mediaPlayer.Close();
            }
            System.IO.File.Delete(SaveSyncVideo.getPath(videoList[index].name));
            videoList[index].exist = false;
        }

        private void switchTime_Click(object sender, RoutedEventArgs e)
        {
            if (isOpenTime)
            {
                isOpenTime = false;
                timePanel.Visibility = Visibility.Hidden;
                dispatcherTimer.Stop();
            }
            else
            {
                isOpenTime = true;
                timePanel.Visibility = Visibility.Visible;
                // Removing the handler before adding it keeps exactly one subscription across
                // repeated switch-ons.
                dispatcherTimer.Tick -= dispatcherTimer_Tick;
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                // Times are compared at minute precision and acted on once per minute; the timer
                // ticks every 30 seconds, so a late tick skips no minute.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 30);
                dispatcherTimer.Start();
            }
            switchTimeBtn.changed(false, false);
        }

        /// <summary>
        /// The "HH:mm" minute last handled. It ensures each minute fires at most once, even though
        /// two ticks fall inside it.
        /// </summary>
        private String lastTickTime;

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (isOpenTime)
            {
                String now = DateTime.Now.ToString("HH:mm");
                // For example, with open set to 08:00, a tick at 08:00:10 sends start and the tick
                // at 08:00:40 returns here.
                if (now.Equals(lastTickTime))
                {
                    return;
                }
                lastTickTime = now;
                String open, close;
                try
                {
                    open = DateTime.Parse(OpenTime.Value).ToString("HH:mm");
                    close = DateTime.Parse(CloseTime.Value).ToString("HH:mm");
                }
                catch
                {
                    // A time the control holds as text it cannot parse fires nothing.
                    return;
                }
                // If open and close are the same minute, only start is sent because of the
                // else-if.
                if (now.Equals(open))
                {
                    newSocketWorker().start(selectedDevice);
                }
                else if (now.Equals(close))
                {
                    newSocketWorker().stop(selectedDevice);
                }
            }
        }
    }
}
