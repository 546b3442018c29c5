/*
 * Drives a WPF settings page for one networked device: it reads the device's configuration, fills
 * the page's sliders, switches and panels from it, and sends each user change back as a socket
 * command. Every request gets a fresh SocketWorker. Replies land in socketWorkerCallBack, which
 * branches on the reply's command and updates controls through the Dispatcher; Bluetooth list
 * replies go to their own handler instead. Loading runs in a chain: pick the device, read the main
 * configuration, then the mask configuration, then the Bluetooth list. Command arguments travel in
 * the shared selectedDevice object's positionX and other fields, and the last configuration read
 * is kept for the hotspot and 4G checks.
 */
using CALVATO.lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CALVATO.mode;
using CALVATO.component;
using System.Windows.Controls.Primitives;
using CALVATO.lib.worker;
using System.Text.RegularExpressions;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Config.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Config : Page
    {
        /// <summary>
        /// The device every command targets. Its positionX and other fields double as argument
        /// slots, so each handler writes them just before the worker call that needs them.
        /// </summary>
        private SsdpDevice selectedDevice = null;
        /// <summary>
        /// Read in Page_Loaded. True builds the device from Page_ConnectDevice.deviceInfo and hides
        /// the back button; false reuses Page_Union_Look.selectedDevice and shows the back button.
        /// </summary>
        public bool fromMainWindow = true;
        /// <summary>
        /// Last main configuration stored by readConfigComplete. It stays null until the first
        /// successful read, and the hotspot and 4G click handlers read its hotspot value.
        /// </summary>
        Configs result = null;
        //显示灯光参数
        long flagShowLightTime = 0;
        /// <summary>
        /// Number of clicks in that burst; six within five seconds reveal the light panel.
        /// </summary>
        int flagShowLightCount = 0;
        /// <summary>
        /// Optional panels start hidden. Later code reveals them when the device reports the
        /// matching feature or when the user opens them.
        /// </summary>
        public Page_Config()
        {
            InitializeComponent();

            maskPanel.Visibility = Visibility.Collapsed;
            lightPanel.Visibility = Visibility.Collapsed;
            collapseBtn.Visibility = Visibility.Collapsed;
            blueToothPanel.Visibility = Visibility.Collapsed;
            volumePanel.Visibility = Visibility.Collapsed;
            speedPanel.Visibility = Visibility.Collapsed;
            remotePanel.Visibility = Visibility.Collapsed;
            safePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses where the device comes from, shows its name, then starts the configuration read
        /// as if refresh had been pressed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (fromMainWindow)
            {
                back_btn.Visibility = Visibility.Collapsed;
                // Builds a new SsdpDevice from the connection page's stored wifi name and IP. It
                // copies the TCP-search flag, which readConfigComplete later uses for the version
                // suffix.
                selectedDevice = new SsdpDevice(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip);
                selectedDevice.isSupportTcpSearch = Page_ConnectDevice.deviceInfo.isSupportTcpSearch;
            }
            else
            {
                back_btn.Visibility = Visibility.Visible;
                // SsdpDevice can be assigned null, so it is a reference type, and this shares the
                // same object with the union view. Argument fields written on this page are
                // therefore visible there too.
                selectedDevice = Page_Union_Look.selectedDevice;
            }
            //展示设备名称
            deviceNameLabel.Content = selectedDevice.name.Replace("_", "__");
            //加载设备配置
            btn_ListRefresh_Click(null, null);
        }

        /// <summary>
        /// Keeps the button disabled until the read chain ends. socketWorkerCallBack enables it
        /// again after the mask read succeeds, or after a configuration or mask read fails.
        /// </summary>
        private void btn_ListRefresh_Click(object sender, RoutedEventArgs e)
        {
            btn_ListRefresh.IsEnabled = false;
            readConfig();
        }

        /// <summary>
        /// Starts the load chain: a successful Commands.rConfig reply leads on to the mask read and
        /// the Bluetooth list.
        /// </summary>
        private void readConfig()
        {
            getSocketWorker().readConfig(selectedDevice);
        }

        private void readMaskConfig()
        {
            getSocketWorker().readMaskConfig(selectedDevice);
        }

        /// <summary>
        /// Creates a new worker for every request, each wired to socketWorkerCallBack. Replies are
        /// therefore told apart only by their command.
        /// </summary>
        private SocketWorker getSocketWorker()
        {
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(socketWorkerCallBack);
            return socketWorker;
        }

        /// <summary>
        /// Routes each reply by its command. For most toggles the click handler only sends the
        /// opposite of the current Tag and leaves the button alone. The success branch here then
        /// flips Tag and redraws the button, so the UI changes only after the device confirms.
        /// </summary>
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.result)
            {
                if (backObj.command.Equals(Commands.rConfig))
                {
                    //阅读配置完成
                    readConfigComplete((Configs)backObj.others);
                    //读取遮罩参数
                    readMaskConfig();
                    //读取蓝牙列表
                    // Socket callbacks can arrive off the UI thread, so every control read or
                    // change is marshalled through the Dispatcher.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The Bluetooth list is requested here only while the show-mask button is
                        // visible. The rMask branch below also requests it after the mask read.
                        if (Visibility.Visible.Equals(this.showMaskBtn.Visibility))
                        {
                            btn_ListRefresh.IsEnabled = true;
                            readBlueToothList();
                        }
                    }));
                }
                else if (backObj.command.Equals(Commands.rMask))
                {
                    //读取遮罩完成
                    readMaskConfigComplete((Configs)backObj.others);
                    // The mask read is the last step of the load chain, so refresh becomes usable
                    // again here.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_ListRefresh.IsEnabled = true;
                    }));
                    //读取蓝牙列表
                    readBlueToothList();
                }
                else if (backObj.command.Equals(Commands.onTime))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A confirmed open-timer command marks the timer as on and hides the save
                        // button, because the shown times now match what was sent.
                        btn_TimerOpen.Tag = 1;
                        btn_SaveTimer.Visibility = Visibility.Hidden;
                        setSwitchBtnUI(btn_TimerOpen, 1);
                    }));
                }
                else if (backObj.command.Equals(Commands.offTime))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A confirmed close-timer command marks the timer as off, which also keeps
                        // textBox_TextChanged from showing the save button.
                        btn_TimerOpen.Tag = 0;
                        btn_SaveTimer.Visibility = Visibility.Hidden;
                        setSwitchBtnUI(btn_TimerOpen, 0);
                    }));
                }
                else if (backObj.command.Equals(Commands.bluetooth))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Flips Tag to the state the click handler sent. For example, Tag 0 sent
                        // 1, so success sets Tag to 1 and shows the open image.
                        blueToothSwitch.Tag = (Convert.ToInt16(blueToothSwitch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(blueToothSwitch, Convert.ToInt16(blueToothSwitch.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.autoStart))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Uses the same confirm-then-flip rule as the Bluetooth switch.
                        autoPlayBtn.Tag = (Convert.ToInt16(autoPlayBtn.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(autoPlayBtn, Convert.ToInt16(autoPlayBtn.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.breath))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // For breath and remote, the displayed image is the inverse of Tag, the
                        // same way readConfigComplete draws them.
                        breathSwitch.Tag = (Convert.ToInt16(breathSwitch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(breathSwitch, (Convert.ToInt16(breathSwitch.Tag) == 1) ? 0 : 1);
                    }));
                }
                else if (backObj.command.Equals(Commands.setRemote))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        remoteSwitch.Tag = (Convert.ToInt16(remoteSwitch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(remoteSwitch, (Convert.ToInt16(remoteSwitch.Tag) == 1) ? 0 : 1);
                    }));
                }
                else if (backObj.command.Equals(Commands.setSafe))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The safe, hotspot, 4G and coverIsWhite switches draw Tag directly,
                        // unlike breath and remote.
                        safeSwitch.Tag = (Convert.ToInt16(safeSwitch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(safeSwitch, Convert.ToInt16(safeSwitch.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.setHotspot))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        hotspotSwitch.Tag = (Convert.ToInt16(hotspotSwitch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(hotspotSwitch, Convert.ToInt16(hotspotSwitch.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.set4G))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        g4Switch.Tag = (Convert.ToInt16(g4Switch.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(g4Switch, Convert.ToInt16(g4Switch.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.white))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        coverIsWhite.Tag = (Convert.ToInt16(coverIsWhite.Tag) == 1) ? 0 : 1;
                        setSwitchBtnUI(coverIsWhite, Convert.ToInt16(coverIsWhite.Tag));
                    }));
                }
                else if (backObj.command.Equals(Commands.connWlan))
                {
                    // Reports a successful network switch in a message box rather than through
                    // App.ShowSuccess.
                    MessageBoxX.Message((String)FindResource("dl_ap2stp_success"));
                }
                else if (backObj.command.Equals(Commands.setServer))
                {
                    // A successful server choice triggers the switch to station mode with the same
                    // device object. That object carries the ssid and password text written by
                    // setWiFi2Sta_Click.
                    getSocketWorker().toSta(selectedDevice);
                }
                else if (backObj.command.Equals(Commands.onWifi) ||
                    backObj.command.Equals(Commands.connBluetooth) ||
                    backObj.command.Equals(Commands.mask) ||
                    backObj.command.Equals(Commands.setPlayGap) ||
                    backObj.command.Equals(Commands.setRotateSpeed) ||
                    backObj.command.Equals(Commands.modifyConnectPwd) ||
                    backObj.command.Equals(Commands.resetConnectPwd))
                {
                    //显示操作成功
                    App.ShowSuccess((String)FindResource("dl_set_success"));
                }
            }
            else
            {
                // A failed light command gets its own message and returns early, skipping the
                // generic connection error below.
                if (backObj.command.Equals(Commands.light))
                {
                    MessageBoxX.Message((String)FindResource("dl_set_light_error"));
                    return;
                }
                // Both branches show the same error. This one also enables refresh again so a
                // failed read can be retried.
                if (backObj.command.Equals(Commands.rConfig) || backObj.command.Equals(Commands.rMask))
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_ListRefresh.IsEnabled = true;
                    }));
                    App.ShowError((String)FindResource("dl_conn_fail_tip"));
                }
                else
                {
                    App.ShowError((String)FindResource("dl_conn_fail_tip"));
                }
            }
        }

        /// <summary>
        /// Stores the configuration for the later hotspot and 4G checks, then fills the page on the
        /// UI thread. A null result is ignored, and the previously stored result stays.
        /// </summary>
        private void readConfigComplete(Configs result)
        {
            if (result == null)
            {
                return;
            }
            this.result = result;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //亮度
                if (result.light >= 0 && result.light <= 15)
                {
                    // A brightness outside 0 to 15 leaves the slider where it was. Volume below
                    // uses the same rule with 0 to 10.
                    slider_ScreenLight.Value = result.light;
                }
                //音量
                if (result.volume >= 0 && result.volume <= 10)
                {
                    sliderVolume.Value = result.volume;
                }
                //角度调整
                myGauge.CurrentValue = result.angle;
                angleNum.Content = result.angle.ToString();
                //显示定时器
                btn_TimerOpen.Tag = result.isTime;
                // isTime of 1 draws the open image; any other value draws the closed one.
                setSwitchBtnUI(btn_TimerOpen, result.isTime);
                // Times are read as HH:mm:ss, so indices 2 and 5 are the separators and are
                // skipped. For example, 07:30:05 fills the six boxes with 0, 7, 3, 0, 0, 5. A null
                // or shorter value leaves the boxes unchanged.
                if (result.openTime != null && result.openTime.Length >= 8)
                {
                    text_OpenHour1.Text = result.openTime[0].ToString();
                    text_OpenHour0.Text = result.openTime[1].ToString();
                    text_OpenMin1.Text = result.openTime[3].ToString();
                    text_OpenMin0.Text = result.openTime[4].ToString();
                    text_OpenSec1.Text = result.openTime[6].ToString();
                    text_OpenSec0.Text = result.openTime[7].ToString();
                }
                if (result.closeTime != null && result.closeTime.Length >= 8)
                {
                    text_CloseHour1.Text = result.closeTime[0].ToString();
                    text_CloseHour0.Text = result.closeTime[1].ToString();
                    text_CloseMin1.Text = result.closeTime[3].ToString();
                    text_CloseMin0.Text = result.closeTime[4].ToString();
                    text_CloseSec1.Text = result.closeTime[6].ToString();
                    text_CloseSec0.Text = result.closeTime[7].ToString();
                }
                // Setting the boxes' Text above also raises textBox_TextChanged, which can show
                // the save button. Hiding it only after the boxes are filled keeps it hidden until
                // the user edits a time.
                btn_SaveTimer.Visibility = Visibility.Collapsed;
                //蓝牙开关
                blueToothSwitch.Tag = result.blueTooth;
                setSwitchBtnUI(blueToothSwitch, result.blueTooth);
                breathSwitch.Tag = result.breath;
                setSwitchBtnUI(breathSwitch, (result.breath == 0) ? 1 : 0);
                //快速打开
                autoPlayBtn.Tag = result.autoPlay;
                setSwitchBtnUI(autoPlayBtn, result.autoPlay);
                // Both network-mode panels follow the same hasCloudFunction flag.
                switchToStaPanel.Visibility = (result.hasCloudFunction) ? Visibility.Visible : Visibility.Collapsed;
                // The storage line below divides sdVolume by 1048576 (1024 × 1024) to show
                // megabytes; for example, 3145728 shows as 3M.
                switchToApPanel.Visibility = (result.hasCloudFunction) ? Visibility.Visible : Visibility.Collapsed;
                //设备存储剩余空间
                deviceOpacity.Content = FindResource("dl_sd_remain").ToString() + ": " + Convert.ToString(result.sdVolume / 1048576) + "M";
                //设备固件版本
                string deviceNameLow = this.selectedDevice.name.ToLower();
                // The model codes are matched anywhere in the lower-cased device name, so a name
                // containing 65H also matches 65h.
                bool isTry = false;
                if (deviceNameLow.Contains("30s") || deviceNameLow.Contains("50s") || deviceNameLow.Contains("50z") || deviceNameLow.Contains("65h") || deviceNameLow.Contains("65x"))
                {
                    isTry = true;
                }
                // The -N suffix is added only when the device supports TCP search and its name
                // matches one of those codes.
                if (this.selectedDevice.isSupportTcpSearch && isTry)
                {
                    deviceVersionC.Content = FindResource("dl_version_c")?.ToString() + ": " + result.coreVersion + " -N";
                }
                else
                {
                    deviceVersionC.Content = FindResource("dl_version_c")?.ToString() + ": " + result.coreVersion;
                }
                deviceVersionB.Content = FindResource("dl_version_b").ToString() + ": " + result.baseVersion;
                // An empty or null FPGA version hides its label completely instead of showing an
                // empty value.
                if (string.IsNullOrEmpty(result.fpgaVersion))
                {
                    deviceVersionF.Visibility = Visibility.Collapsed;
                }
                else
                {
                    deviceVersionF.Content = FindResource("dl_version_f").ToString() + ": " + result.fpgaVersion;
                    deviceVersionF.Visibility = Visibility.Visible;
                }
                //WiFi选项面板
                if (result.deviceVersion >= DeviceVersion.hasSwitchNetwork && MainWindow.application_Value.isEvroBex)
                {
                    // The server picker needs a device version at or above
                    // DeviceVersion.hasSwitchNetwork and the application's isEvroBex flag.
                    // setWiFi2Sta_Click checks this panel's visibility to choose between
                    // setService and toSta.
                    servicePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    servicePanel.Visibility = Visibility.Collapsed;
                }

                // A value of -1 from the device means the feature is absent, so its panel is
                // hidden. The same rule applies to mqttType, rotateSpeed, remote and master below.
                if (result.playGap > -1)
                {
                    restartPanel.Visibility = Visibility.Visible;
                    gapPanel.Visibility = Visibility.Visible;
                    // The device value is used directly as the list index, so a value of 2 selects
                    // the third interval entry.
                    gapSel.SelectedIndex = result.playGap;
                }
                else
                {
                    restartPanel.Visibility = Visibility.Collapsed;
                    gapPanel.Visibility = Visibility.Collapsed;
                }

                if (result.mqttType > -1)
                {
                    String connect = FindResource("dl_server_conn").ToString();
                    if (MainWindow.application_Value.isEvroBex)
                    {
                        // Values other than 0, 1 or 2 match no case and leave mqService.Content as
                        // it was. serviceSel still takes the value as its index.
                        switch (result.mqttType)
                        {
                            case 0:
                                mqService.Content = connect + ": cloud.example";
                                break;
                            case 1:
                                mqService.Content = connect + ": cloud-sg.example";
                                break;
                            case 2:
                                mqService.Content = connect + ": cloud-eu.example";
                                break;
                        }
                    }
                    else
                    {
                        // In other builds, the raw mqttType number is shown after the label.
                        mqService.Content = connect + ": " + result.mqttType.ToString();
                    }
                    mqService.Visibility = Visibility.Visible;
                    serviceSel.SelectedIndex = result.mqttType;
                }
                else
                {
                    mqService.Visibility = Visibility.Collapsed;
                }

                if (result.rotateSpeed > -1)
                {
                    // rotateSpeed is used directly as the speed list index, just as playGap is for
                    // intervals.
                    speedSel.SelectedIndex = result.rotateSpeed;
                    speedPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    speedPanel.Visibility = Visibility.Collapsed;
                }

                if (result.remote > -1)
                {
                    remoteSwitch.Tag = result.remote;
                    setSwitchBtnUI(remoteSwitch, (result.remote == 0) ? 1 : 0);
                    remotePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    remotePanel.Visibility = Visibility.Collapsed;
                }

                // The safe panel appears when the device reports safe as 0 or 1; -1 hides it.
                if (result.safe > -1)
                {
                    safeSwitch.Tag = result.safe;
                    setSwitchBtnUI(safeSwitch, result.safe);
                    safePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    safePanel.Visibility = Visibility.Collapsed;
                }

                // Splits the name on underscores to read its second segment as a model code. For
                // example, XY_160_A yields 160, which shows the network panel. A name without an
                // underscore has only one segment and relies on the 4G check alone.
                String[] wifis = selectedDevice.name.Split('_');
                if (selectedDevice.name.Contains("4G") || (wifis.Length > 1 && (wifis[1].ToLower().Equals("130") || wifis[1].ToLower().Equals("160") || wifis[1].ToLower().Equals("190") || wifis[1].ToLower().Equals("20493m"))))
                {
                    // Both network switches draw Tag directly; hotspot_name shows the full device
                    // name.
                    hotspotSwitch.Tag = result.hotspot;
                    setSwitchBtnUI(hotspotSwitch, result.hotspot);
                    g4Switch.Tag = result.g4;
                    setSwitchBtnUI(g4Switch, result.g4);
                    hotspot_name.Content = selectedDevice.name;
                    this.networkSwitchPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.networkSwitchPanel.Visibility = Visibility.Collapsed;
                }

                //主从
                if (result.master > -1)
                {
                    // A master value of 1 reads as master; any other non-negative value reads as
                    // slave.
                    this.deviceMaster.Content = FindResource("dl_now_status").ToString() + ": " + (result.master == 1 ? FindResource("dl_master").ToString() : FindResource("dl_slave").ToString());
                    this.deviceMaster.Visibility = Visibility.Visible;
                }
                else
                {
                    this.deviceMaster.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Fills the mask controls on the UI thread. Unlike readConfigComplete, it does not keep
        /// the result; a null result is ignored.
        /// </summary>
        private void readMaskConfigComplete(Configs result)
        {
            if (result == null)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //XY轴
                movePictureX.Value = result.moveX;
                // The movement values are shown as received; the mouse-up handlers add 128 when
                // sending.
                movePictureY.Value = result.moveY;
                //遮罩模式
                coverModal.SelectedIndex = result.maskType;
                //反色
                coverIsWhite.Tag = result.isWhite;
                setSwitchBtnUI(coverIsWhite, result.isWhite);
                //上下左右遮罩
                maskLong.Value = result.radius;
                // maskLong shows radius and maskShort shows coverLong. maskLong_PreviewMouseUp and
                // maskShort_PreviewMouseUp send them back under Commands.maskLong and
                // Commands.maskShort.
                maskShort.Value = result.coverLong;
                // Angles above 1536 are shown as negatives so the slider (-512..512) can hold
                // them: a device value of 2000 appears as -48. angle1_PreviewMouseUp reverses this
                // by adding 2048 back.
                angle1.Value = result.angle1 > 1536 ? result.angle1 - 2048 : result.angle1;
                distance1.Value = result.distance1;
                // The other three angles have fixed offsets of 512, 1024 and 1536, one per edge,
                // and are shown with the offset removed. For example, a device angle2 of 600 shows
                // as 88, and angle2_PreviewMouseUp adds 512 back.
                angle2.Value = result.angle2 - 512;
                distance2.Value = result.distance2;
                angle3.Value = result.angle3 - 1024;
                distance3.Value = result.distance3;
                angle4.Value = result.angle4 - 1536;
                distance4.Value = result.distance4;
            }));
        }

        /// <summary>
        /// Sends the address stored in the chosen item's ToolTip, not its visible name. Nothing is
        /// sent when no item is selected.
        /// </summary>
        private void setBlueTooth_Click(object sender, RoutedEventArgs e)
        {
            if (blueToothSel.SelectedIndex >= 0)
            {
                selectedDevice.other = ((ComboBoxItem)blueToothSel.SelectedItem).ToolTip.ToString();
                getSocketWorker().connBlueTooth(selectedDevice);
            }
        }

        /// <summary>
        /// Uses its own callback, so the list reply does not pass through socketWorkerCallBack.
        /// </summary>
        private void readBlueToothList()
        {
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += new SocketWorker.Delegate_Socket_Complete(readBlueToothComplete);
            socketWorker.readBlueTooths(selectedDevice);
        }

        private void modifyPassword_Click(object sender, RoutedEventArgs e)
        {
            String password = this.modifyPassword.Text;
            // Only an eight-character password goes out, and only after confirmation; anything
            // else shows the format message. collect_password_changed uses the same test to enable
            // the button.
            if (!"".Equals(password) && password.Length == 8)
            {
                if (MessageBoxX.Confirm(FindResource("dl_change_password_confirm").ToString()))
                {
                    selectedDevice.other = password;
                    getSocketWorker().modifyConnectPassword(selectedDevice);
                }
            }
            else
            {
                MessageBoxX.Message((String)FindResource("dl_psd"));
            }
        }

        private void resetPassword_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation before resetting; a success is reported through the shared
            // success branch.
            if (MessageBoxX.Confirm(FindResource("dl_reset_confirm").ToString()))
            {
                getSocketWorker().resetConnectPwd(selectedDevice);
            }
        }

        private void readBlueToothComplete(BackObj backObj)
        {
            if (backObj.result)
            {
                // On success, the Bluetooth and volume panels are shown even if the list turns out
                // empty.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    blueToothPanel.Visibility = Visibility.Visible;
                    volumePanel.Visibility = Visibility.Visible;
                    List<BtInfo> btInfos = (List<BtInfo>)backObj.others;
                    // A null or empty list keeps the previous items and selection. Otherwise the
                    // list is rebuilt and its first entry selected.
                    if (btInfos != null && btInfos.Count > 0)
                    {
                        blueToothSel.Items.Clear();
                        foreach (BtInfo btInfo in btInfos)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Content = btInfo.name;
                            // The address is kept in ToolTip so setBlueTooth_Click can send it.
                            comboBoxItem.ToolTip = btInfo.address;
                            comboBoxItem.Height = 25;
                            comboBoxItem.Padding = new Thickness(10, 0, 0, 0);
                            comboBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
                            comboBoxItem.BorderThickness = new Thickness(1);
                            blueToothSel.Items.Add(comboBoxItem);
                        }
                        blueToothSel.SelectedIndex = 0;
                    }
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Without a readable list, the volume panel is hidden along with the Bluetooth
                    // panel.
                    blueToothPanel.Visibility = Visibility.Collapsed;
                    volumePanel.Visibility = Visibility.Collapsed;
                }));
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toUnionLook();
        }

        private void slider_ScreenLight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Convert.ToUInt16 rounds the slider's double to the nearest whole number, with ties
            // going to even. It throws OverflowException for results outside 0 to 65535.
            selectedDevice.positionX = Convert.ToUInt16(slider_ScreenLight.Value);
            getSocketWorker().setLight(selectedDevice);
        }

        private void sliderVolume_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            selectedDevice.positionX = Convert.ToUInt16(sliderVolume.Value);
            // Volume reaches the device through the same positionX slot as brightness.
            getSocketWorker().setVolume(selectedDevice);
        }

        private void angleAdd(object sender, RoutedEventArgs e)
        {
            //旋转角度
            if (myGauge.CurrentValue >= 359)
            {
                myGauge.CurrentValue = 0;
            }
            else
            {
                myGauge.CurrentValue = myGauge.CurrentValue + 1;
            }
            // The label and the gauge are updated before sending, so they show the new angle even
            // if the command later fails.
            angleNum.Content = myGauge.CurrentValue.ToString();
            selectedDevice.positionX = Convert.ToUInt16(myGauge.CurrentValue);
            getSocketWorker().setAngle(selectedDevice);
        }

        private void angleReduce(object sender, RoutedEventArgs e)
        {
            if (myGauge.CurrentValue <= 0)
            {
                // Stepping down from 0 wraps to 359, mirroring angleAdd.
                myGauge.CurrentValue = 359;
            }
            else
            {
                myGauge.CurrentValue = myGauge.CurrentValue - 1;
            }
            angleNum.Content = myGauge.CurrentValue.ToString();
            selectedDevice.positionX = Convert.ToUInt16(myGauge.CurrentValue);
            getSocketWorker().setAngle(selectedDevice);
        }

        private void myGauge_MouseDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            // Works in the gauge's own coordinates. The center and the top-middle point fix the
            // zero direction for the angle measurement.
            double X = myGauge.ActualWidth / 2;
            double Y = myGauge.ActualHeight / 2;

            Point centerPoint = new Point(X, Y);
            Point topPoint = new Point(X, 0);
            Point clickPoint = e.GetPosition(myGauge);
            double angle = Math.Floor(Util.Angle(centerPoint, topPoint, clickPoint));
            // Clicks left of the center are mirrored to 360 minus the measured value; for example,
            // a measured 90 becomes 270.
            if (clickPoint.X < X)
            {
                angle = 360 - angle;
            }
            // A result of 360 folds to 0, keeping the angle in the same 0 to 359 range as the step
            // buttons.
            angle = (angle >= 360) ? 0 : angle;
            myGauge.CurrentValue = angle;
            angleNum.Content = angle.ToString();
            selectedDevice.positionX = Convert.ToUInt16(angle);
            getSocketWorker().setAngle(selectedDevice);
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input containing a non-digit. Setting Handled stops that text from being
            // inserted.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole content on focus, so the next typed character replaces it.
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                //获取焦点
                textBox.Focus();
                //设置全选
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the mouse-down stops the click from placing the caret and undoing the
            // select-all.
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                //获取焦点
                textBox.Focus();
                //设置全选
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // After every text change, focus moves to the next control, so digits can be typed
            // straight through the boxes that use this handler.
            UIElement element = Keyboard.FocusedElement as UIElement;
            if (element != null)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // btn_TimerOpen is checked for null because this handler can run while the page's
                // controls are still being created. With the timer on, the save button appears so
                // the edited times can be sent.
                if (this.btn_TimerOpen != null && Convert.ToInt16(this.btn_TimerOpen.Tag) == 1)
                {
                    btn_SaveTimer.Visibility = Visibility.Visible;
                }
            }
        }

        private void btn_TimerOpen_Click(object sender, RoutedEventArgs e)
        {
            // With the timer on, a click sends closeTime. Otherwise it sends the current box times
            // through setTime. In both cases Tag changes only in the success reply.
            if (Convert.ToInt16(btn_TimerOpen.Tag) == 1)
            {
                getSocketWorker().closeTime(selectedDevice);
            }
            else
            {
                setTime(null, null);
            }
        }

        private void setTime(object sender, RoutedEventArgs e)
        {
            // Rebuilds HH:mm:ss from the six boxes; for example, boxes 0, 7, 3, 0, 0, 5 give
            // 07:30:05.
            String onTime = text_OpenHour1.Text + text_OpenHour0.Text + ":" + text_OpenMin1.Text + text_OpenMin0.Text + ":" + text_OpenSec1.Text + text_OpenSec0.Text;
            String offTime = text_CloseHour1.Text + text_CloseHour0.Text + ":" + text_CloseMin1.Text + text_CloseMin0.Text + ":" + text_CloseSec1.Text + text_CloseSec0.Text;
            DateTime _onTime;
            DateTime _offTime;
            // Both strings must parse, or nothing is sent; 25:00:00 fails, for example.
            if (!DateTime.TryParse(onTime, out _onTime) || !DateTime.TryParse(offTime, out _offTime))
            {
                MessageBoxX.Message((String)FindResource("dl_time_format_invalid"));
                return;
            }
            // Rewriting with HH:mm:ss pads single digits. If the first hour box is empty, 7:30:05
            // is sent as 07:30:05.
            onTime = _onTime.ToString("HH:mm:ss");
            offTime = _offTime.ToString("HH:mm:ss");
            // Both times go in one value: opening time, a comma, then closing time.
            selectedDevice.other = onTime + "," + offTime;
            getSocketWorker().openTime(selectedDevice);
        }

        private void blueToothSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Sends the opposite of the current Tag and leaves Tag alone; socketWorkerCallBack
            // flips it once the device confirms.
            int setTag = (Convert.ToInt16(blueToothSwitch.Tag) == 1) ? 0 : 1;
            selectedDevice.positionX = Convert.ToUInt16(setTag);
            getSocketWorker().setBluetooth(selectedDevice);
        }

        private void autoPlay_Click(object sender, RoutedEventArgs e)
        {
            // Auto-play uses the same send-the-opposite rule.
            int setTag = (Convert.ToInt16(autoPlayBtn.Tag) == 1) ? 0 : 1;
            selectedDevice.positionX = Convert.ToUInt16(setTag);
            getSocketWorker().setAutoPlay(selectedDevice);
        }

        private void breathSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Breath sends the opposite of Tag like the others, even though its image is drawn
            // inverted.
            int setTag = (Convert.ToInt16(breathSwitch.Tag) == 1) ? 0 : 1;
            selectedDevice.positionX = Convert.ToUInt16(setTag);
            getSocketWorker().setBreath(selectedDevice);
        }

        private void remoteSwitch_Click(object sender, RoutedEventArgs e)
        {
            int setTag = (Convert.ToInt16(remoteSwitch.Tag) == 1) ? 0 : 1;
            selectedDevice.positionX = Convert.ToUInt16(setTag);
            getSocketWorker().setRemote(selectedDevice);
        }

        private void safeSwitch_Click(object sender, RoutedEventArgs e)
        {
            int setTag = (Convert.ToInt16(safeSwitch.Tag) == 1) ? 0 : 1;
            selectedDevice.positionX = Convert.ToUInt16(setTag);
            getSocketWorker().setSafe(selectedDevice);
        }

        private void hotspotSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Turning the hotspot off always asks first. Turning it on asks only when the last
            // read hotspot value was 2; otherwise it is sent straight away.
            int selectTag = (Convert.ToInt16(hotspotSwitch.Tag) == 1) ? 0 : 1;
            if (selectTag == 0)
            {
                if (MessageBoxX.Confirm(FindResource("dl_close_hot_spot_confirm").ToString()))
                {
                    selectedDevice.positionX = Convert.ToUInt16(selectTag);
                    getSocketWorker().setHotspot(selectedDevice);
                }
            }
            else
            {
                if (result.hotspot == 2)
                {
                    if (MessageBoxX.Confirm(FindResource("dl_open_hot_spot_confirm_app").ToString()))
                    {
                        selectedDevice.positionX = Convert.ToUInt16(selectTag);
                        getSocketWorker().setHotspot(selectedDevice);
                    }
                }
                else
                {
                    selectedDevice.positionX = Convert.ToUInt16(selectTag);
                    getSocketWorker().setHotspot(selectedDevice);
                }
            }
        }

        private void g4Switch_Click(object sender, RoutedEventArgs e)
        {
            // Turning 4G on is sent at once. Turning it off is allowed only when the last read
            // hotspot value is 2, and then only after confirmation; otherwise a message refuses
            // it.
            int selectTag = (Convert.ToInt16(g4Switch.Tag) == 1) ? 0 : 1;
            if (selectTag == 1)
            {
                selectedDevice.positionX = Convert.ToUInt16(selectTag);
                getSocketWorker().set4G(selectedDevice);
            }
            else
            {
                if (result.hotspot == 2)
                {
                    if (MessageBoxX.Confirm(FindResource("dl_close_4g_confirm").ToString()))
                    {
                        selectedDevice.positionX = Convert.ToUInt16(selectTag);
                        getSocketWorker().set4G(selectedDevice);
                    }
                }
                else
                {
                    MessageBoxX.Message((String)FindResource("dl_forbidden_close_4g"));
                }
            }
        }

        private void wifis_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilds the network list from wifi.EnumerateAvailableNetwork() each time the
            // drop-down opens. Clearing the items first also drops any earlier selection.
            wifiNameSel.Items.Clear();
            Wifi wifi = new Wifi();
            List<string> wifiItems = wifi.EnumerateAvailableNetwork();
            foreach (String item in wifiItems)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = item;
                comboBoxItem.Height = 25;
                comboBoxItem.Padding = new Thickness(10, 0, 0, 0);
                comboBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
                comboBoxItem.BorderThickness = new Thickness(1);
                wifiNameSel.Items.Add(comboBoxItem);
            }
        }

        private void wifi_changed(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = (ComboBoxItem)(wifiNameSel.SelectedItem);
            // No selection counts as an empty name. The station button is enabled only when both
            // name and password are non-empty.
            String ssid = selectedItem == null ? "" : selectedItem.Content.ToString();
            String password = this.wifiPassword.Text;
            if (!"".Equals(ssid) && !"".Equals(password))
            {
                setWiFi2Sta.IsEnabled = true;
            }
            else
            {
                setWiFi2Sta.IsEnabled = false;
            }
        }

        private void wifi_password_changed(object sender, TextChangedEventArgs e)
        {
            // Password edits rerun the same name-and-password check.
            wifi_changed(null, null);
        }

        private void collect_password_changed(object sender, TextChangedEventArgs e)
        {
            String passWord = this.modifyPassword.Text;
            // Enables the modify button under the same eight-character rule that
            // modifyPassword_Click enforces.
            if (!"".Equals(passWord) && passWord.Length == 8)
            {
                modifyBtn.IsEnabled = true;
            }
            else
            {
                modifyBtn.IsEnabled = false;
            }
        }

        private void password_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allows only digits, dots and minus signs; any other input is blocked.
            Regex re = new Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void setWiFi2Sta_Click(object sender, RoutedEventArgs e)
        {
            String ssid = wifiNameSel.SelectionBoxItem.ToString();
            String password = this.wifiPassword.Text;
            String message;
            // On Android devices the space check is skipped and a different confirmation text is
            // used. Otherwise a space in the name or password is refused, because the two values
            // are sent joined by one space.
            if (Page_ConnectDevice.isAndroidDevice())
            {
                message = FindResource("dl_confirm_wifi_psd").ToString();
            }
            else
            {
                if (ssid.Contains(" ") || password.Contains(" "))
                {
                    MessageBoxX.Message((String)FindResource("dl_wifi_psd_nospace"));
                    return;
                }
                message = FindResource("dl_ap2sta_tip").ToString();
            }
            if (MessageBoxX.Confirm(message))
            {
                // With the server picker showing, the chosen server index goes out through
                // setService. The station switch then follows from socketWorkerCallBack after a
                // successful Commands.setServer reply. Without the picker, toSta is sent directly.
                if (Visibility.Visible.Equals(servicePanel.Visibility))
                {
                    selectedDevice.positionX = serviceSel.SelectedIndex;
                    selectedDevice.other = ssid + " " + password;
                    getSocketWorker().setService(selectedDevice);
                }
                else
                {
                    selectedDevice.other = ssid + " " + password;
                    getSocketWorker().toSta(selectedDevice);
                }
            }
        }

        private void setWiFi2AP_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation before switching the device to AP mode.
            if (MessageBoxX.Confirm((String)FindResource("dl_confirm_operate")))
            {
                getSocketWorker().toAp(selectedDevice);
            }
        }

        private void movePictureX_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Shifts the slider range -128..127 to 0..255, as Y is sent. Example: 0 sends 128.
            getSocketWorker().normalSet(selectedDevice, Commands.moveX, Convert.ToUInt16(this.movePictureX.Value + 128));
        }

        private void movePictureY_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Y uses the same +128 shift as X, so slider -128 sends 0 and 127 sends 255.
            getSocketWorker().normalSet(selectedDevice, Commands.moveY, Convert.ToUInt16(this.movePictureY.Value + 128));
        }

        private void maskChanged_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, so no command goes out.
            int maskType = coverModal.SelectedIndex;
            if (maskType < 0)
            {
                return;
            }
            getSocketWorker().normalSet(selectedDevice, Commands.mask, Convert.ToUInt16(maskType));
        }

        private void coverIsWhite_Click(object sender, RoutedEventArgs e)
        {
            int setTag = (Convert.ToInt16(coverIsWhite.Tag) == 1) ? 0 : 1;
            // The reply's Commands.white branch flips Tag on success, as with the other switches.
            getSocketWorker().normalSet(selectedDevice, Commands.white, Convert.ToUInt16(setTag));
        }

        private void maskLong_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The mask sizes and distances are sent unshifted, rounded to whole numbers.
            getSocketWorker().normalSet(selectedDevice, Commands.maskLong, Convert.ToUInt16(this.maskLong.Value));
        }

        private void maskShort_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.maskShort, Convert.ToUInt16(this.maskShort.Value));
        }

        private void angle1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            double value = this.angle1.Value;
            if (this.angle1.Value < 0)
            {
                // Reverses the wrap done in readMaskConfigComplete: -48 becomes 2000. Non-negative
                // values are sent as they are.
                value = 2048 + value;
            }
            getSocketWorker().normalSet(selectedDevice, Commands.maskRightAngle, Convert.ToUInt16(value));
        }

        private void distance1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.maskRightDistance, Convert.ToUInt16(this.distance1.Value));
        }

        private void angle2_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Adds back the 512 offset removed in readMaskConfigComplete; for example, slider 88
            // sends 600.
            getSocketWorker().normalSet(selectedDevice, Commands.maskTopAngle, Convert.ToUInt16(this.angle2.Value + 512));
        }

        private void distance2_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.maskTopDistance, Convert.ToUInt16(this.distance2.Value));
        }

        private void angle3_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Adds back the 1024 offset, so slider 0 sends 1024.
            getSocketWorker().normalSet(selectedDevice, Commands.maskLeftAngle, Convert.ToUInt16(this.angle3.Value + 1024));
        }

        private void distance3_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.maskLeftDistance, Convert.ToUInt16(this.distance3.Value));
        }

        private void angle4_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Adds back the 1536 offset; for example, slider -100 sends 1436.
            getSocketWorker().normalSet(selectedDevice, Commands.maskBottomAngle, Convert.ToUInt16(this.angle4.Value + 1536));
        }

        private void distance4_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.maskBottomDistance, Convert.ToUInt16(this.distance4.Value));
        }

        private void normalRadio_Click(object sender, RoutedEventArgs e)
        {
            // The normal option sends mode 0 and allRadio_Click sends mode 1.
            getSocketWorker().normalSet(selectedDevice, Commands.setMode, Convert.ToUInt16(0));
        }

        private void allRadio_Click(object sender, RoutedEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.setMode, Convert.ToUInt16(1));
        }

        private void redCurrent_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The colour current and test sliders send their values unshifted, each under its own
            // command.
            getSocketWorker().normalSet(selectedDevice, Commands.red, Convert.ToUInt16(this.redCurrent.Value));
        }

        private void greenCurrent_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.green, Convert.ToUInt16(this.greenCurrent.Value));
        }

        private void blueCurrent_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.blue, Convert.ToUInt16(this.blueCurrent.Value));
        }

        private void redBrightness_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.redTest, Convert.ToUInt16(this.redBrightness.Value));
        }

        private void greenBrightness_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.greenTest, Convert.ToUInt16(this.greenBrightness.Value));
        }

        private void blueBrightness_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            getSocketWorker().normalSet(selectedDevice, Commands.blueTest, Convert.ToUInt16(this.blueBrightness.Value));
        }

        private void btn_show_maskPanel_Click(object sender, RoutedEventArgs e)
        {
            // Marks the event handled so it does not bubble further. It then rereads the mask
            // values, so the panel opens with the device's current settings.
            e.Handled = true;
            readMaskConfig();
            maskPanel.Visibility = Visibility.Visible;
            showMaskBtn.Visibility = Visibility.Collapsed;
            collapseBtn.Visibility = Visibility.Visible;
        }

        private void setSwitchBtnUI(Button button, int isOpen)
        {
            // Only 1 shows the open image; 0 and every other value show the closed one.
            if (isOpen == 1)
            {
                button.Background = (ImageBrush)FindResource("btn_timer_Open.png");
            }
            else
            {
                button.Background = (ImageBrush)FindResource("btn_timer_Close.png");
            }
        }

        private void showLightPanel(object sender, MouseButtonEventArgs e)
        {
            // Counts rapid clicks. The first click of a burst records the time. Once more than
            // 50,000,000 file-time ticks (five seconds) have passed, the count resets to 0, and
            // the next click starts a new burst.
            if (flagShowLightCount == 0)
            {
                flagShowLightTime = DateTime.Now.ToFileTime();
            }
            flagShowLightCount++;
            if (DateTime.Now.ToFileTime() - flagShowLightTime > 50000000)
            {
                flagShowLightCount = 0;
            }
            // The sixth click inside the window shows the light panel; btn_Collapsed_Click hides
            // it again.
            if (flagShowLightCount >= 6)
            {
                flagShowLightCount = 0;
                lightPanel.Visibility = Visibility.Visible;
            }
        }

        private void btn_Collapsed_Click(object sender, RoutedEventArgs e)
        {
            // Collapses both the mask and light panels and restores the show-mask button.
            maskPanel.Visibility = Visibility.Collapsed;
            lightPanel.Visibility = Visibility.Collapsed;
            showMaskBtn.Visibility = Visibility.Visible;
            collapseBtn.Visibility = Visibility.Collapsed;
        }

        private void restartDevice_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation before restarting the device.
            if (MessageBoxX.Confirm((String)FindResource("dl_confirm_restart")))
            {
                getSocketWorker().restart(selectedDevice);
            }
        }

        private void setGapTime_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxX.Confirm((String)FindResource("dl_confirm_gap")))
            {
                // The chosen list index itself is the value sent as the play interval.
                selectedDevice.positionX = gapSel.SelectedIndex;
                getSocketWorker().switchPlayGap(selectedDevice);
            }
        }

        private void setRotateSpeed_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxX.Confirm((String)FindResource("dl_confirm_set_speed")))
            {
                // The chosen list index itself is the value sent as the rotate speed.
                selectedDevice.positionX = speedSel.SelectedIndex;
                getSocketWorker().switchRotateSpeed(selectedDevice);
            }
        }
    }
}
