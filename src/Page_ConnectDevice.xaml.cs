/*
 * Lets the user reach a device in one of three ways and then opens either a command connection or
 * an error-check connection. The three ways are the Wi-Fi network the PC has joined, a device list
 * from an SSDP search or its saved cache, or a typed IP with a chosen version. Which panel is
 * visible decides the path: prepareInfo reads that panel and rebuilds the static deviceInfo, which
 * Page_Live also reads. Search callbacks from SSDPDiscover arrive off the UI thread and go through
 * the Dispatcher before the list and its cache are refreshed. The UI language is switched by
 * replacing one merged resource dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.module;

namespace CALVATO
{
    /// <summary>
    /// Page_ConnectDevice.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ConnectDevice : Page {
        /// <summary>
        /// Static, so the state set here after a successful connection outlives this page instance
        /// and can be read by other code.
        /// </summary>
        public static bool connected= false;
        /// <summary>
        /// Set true only when the error-check path connects and reads the monitor, and reset to
        /// false at the start of each normal connect.
        /// </summary>
        public static bool isErrorCheck = false;
        /// <summary>
        /// Holds the device target that prepareInfo rebuilds. Page_Live reads its wifi, ip and
        /// resolution. Until prepareInfo replaces it, the default built here is used.
        /// </summary>
        public static DeviceInfo deviceInfo = new DeviceInfo("192.168.2.1","512");

        private SSDPDiscover ssdpDiscover;
        private SSDPDbs ssdpDbs;

        /// <summary>
        /// Allowed language tags. Both the constructor and loadLanguage fall back to "en-us" for
        /// any tag not in this set, so a resource file is only requested for one of these names.
        /// </summary>
        public HashSet<string> LANG = new HashSet<string> { "zh-cn", "en-us", "ko-re", "jp-es", "arabic", "german", "russian", "french", "portuguese", "spanish", "zh-tw" };
        private List<SsdpDevice> devices = new List<SsdpDevice>();

        public Page_ConnectDevice() {
            this.InitializeComponent();
            //界面初化
            apPanel.Visibility = Visibility.Hidden;
            staPanel.Visibility = Visibility.Hidden;
            manualPanel.Visibility = Visibility.Hidden;
            backBtn.Visibility = Visibility.Hidden;
            waitCircle.Visibility = Visibility.Hidden;
            searchProgress.Visibility = Visibility.Hidden;
            ipConnBtns.Visibility = Visibility.Hidden;
            modelHelpPanel.Visibility= Visibility.Hidden;

            // The discover object is created and its two callbacks are attached once here, so
            // every later search started with wifiSearch_Click reports to this page.
            ssdpDiscover = new SSDPDiscover();
            ssdpDiscover.delegateDeviceFindOver += searchDevicesEnd;
            ssdpDiscover.delegateDeviceFindProgress += deviceFindProgress;

            //加载语言包
            if (!LANG.Contains(MainWindow.settings.language)) {
                MainWindow.settings.language = "en-us";
            }
            loadLanguage(MainWindow.settings.language);

            //选中当前配置的语言
            foreach (ComboBoxItem e in language.Items) {
                if (e.Tag.ToString().Equals(MainWindow.settings.language)) {
                    language.SelectedItem = e;
                    return;
                }
            }
        }
    
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        
        }

        /// <summary>
        /// True when the device's wifi name contains any of the three given substrings; otherwise
        /// false.
        /// </summary>
        public static bool isAndroidDevice()
        {
            if (deviceInfo.wifi.Contains("60H")|| deviceInfo.wifi.Contains("78H")|| deviceInfo.wifi.Contains("100H")) {
                return true;
            }
            return false;
        }

        private void prepareInfo()
        {
            if (apPanel.Visibility == Visibility.Visible) {
                deviceInfo = DeviceInfo.getDeviceInfo(getConnectedWifiSSID());
                SocketManage.needPassword = false;
            }else if (manualPanel.Visibility == Visibility.Visible) {
                string ip = this.ipTextBox.Text.Trim() ;
                deviceInfo = DeviceInfo.getDeviceInfo(ip + "_" + (this.versionComboBox.SelectedItem as ComboBoxItem).Content?.ToString());
                deviceInfo.ip = ip;
                SocketManage.needPassword = true;
            }
            else if (staPanel.Visibility == Visibility.Visible) {
                // WifiList items are built from devices in the same order by drawComboBox, so the
                // selected index maps straight to an entry in devices.
                int si = WifiList.SelectedIndex;
                if(si < 0) {
                    return;
                }
                if (si >= devices.Count) {
                    return;
                }
                SsdpDevice ssdpDevice = devices[si];
            
                deviceInfo = DeviceInfo.getDeviceInfo(ssdpDevice.name);
                deviceInfo.ip = ssdpDevice.ip;
                deviceInfo.isSupportTcpSearch = ssdpDevice.isSupportTcpSearch;
                SocketManage.needPassword = true;
            }
        }

        private void btn_ConnectDevice_Connect_Click(object sender, RoutedEventArgs e){
            isErrorCheck= false;
            // The worker only posts its body back to the Dispatcher, so prepareInfo reads controls
            // and the synchronous connect both run on the UI thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(connectDeviceHandler));
        }

        private void connectDeviceHandler(object obj)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.prepareInfo();
                SocketManage socketManage = new SocketManage();
                if (socketManage.syncConnectCommand(deviceInfo.wifi, deviceInfo.ip)) {
                    connected = true;
                    // On success the main window's list view is opened directly; on failure only a
                    // localized message is shown and connected stays unchanged.
                    MainWindow.mainWindow.btn_ShowList_Click(null, null);
                }
                else {
                    MessageBoxX.Message((string)this.FindResource("dl_conn_fail_tip"));
                }
            }));
        }

        private void btn_error_Connect_Click(object sender, RoutedEventArgs e) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(errorCheckConnDevice));
        }
        private void errorCheckConnDevice(object obj) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.prepareInfo();
                // Set after prepareInfo, which may have set it to true, so the error-check
                // connection never asks for a password.
                SocketManage.needPassword = false;
                SocketManage socketManage = new SocketManage();
                if (socketManage.syncConnectErrorCheck(deviceInfo.wifi, deviceInfo.ip)) {
                    // Only when the monitor read succeeds are the flags set and the upload page
                    // opened. A connect that succeeds but fails here shows no message.
                    if (socketManage.ReadMonitor()) {
                        isErrorCheck = true;
                        connected = true;
                        PageFactory.getInstance().toMonitorUpload();
                    }
                }
                else {
                    MessageBoxX.Message((string)this.FindResource("dl_device_closed"));
                }
            }));
        }

        //搜索WIFI设备
        private void wifiSearch_Click(object sender, RoutedEventArgs e){
            wifiSearch.Visibility = Visibility.Hidden;
            waitCircle.Visibility = Visibility.Visible;
            searchProgress.Visibility = Visibility.Visible;

            // Progress and completion arrive through deviceFindProgress and searchDevicesEnd; the
            // label starts at 0% and the button stays hidden until the search ends.
            ssdpDiscover.startDeviceSearch();
            searchProgress.Content = "0%";
        }


        /// <summary>
        /// Called from the search worker, so the label update is posted to the UI thread.
        /// </summary>
        private void deviceFindProgress(int progress) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                searchProgress.Content = progress.ToString()+"%";
            }));
        }

        //查找结束后，更新界面列表
        public void searchDevicesEnd() {
            this.Dispatcher.BeginInvoke(new Action(() => {
                if (ssdpDiscover.resultDeviceList.Count >=  0) {
                    ssdpDiscover.resultDeviceList.Sort((SsdpDevice a, SsdpDevice b) => {
                        return a.name.CompareTo(b.name);
                    });
                    //更新界面列表
                    this.drawComboBox(ssdpDiscover.resultDeviceList);
                    //保存数据库
                    ssdpDbs.write(ssdpDiscover.resultDeviceList);
                }

                wifiSearch.Visibility = Visibility.Visible;
                waitCircle.Visibility = Visibility.Hidden;
                searchProgress.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// 绘制wifi list 
        /// </summary>
        /// <param name="deviceList"></param>
        private void drawComboBox(List<SsdpDevice> deviceList) {
            if (deviceList.Count < 0) {
                return;
            }
            this.devices = deviceList;
            WifiList.Items.Clear();
            foreach (var item in devices) {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = item.name;
                comboBoxItem.ToolTip = item.ip;
                comboBoxItem.Height = 25;
                comboBoxItem.Padding = new Thickness(10, 0, 0, 0);
                comboBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
                comboBoxItem.BorderThickness = new Thickness(1);
                this.WifiList.Items.Add(comboBoxItem);
            }
            WifiList.SelectedIndex = 0;
        }

        #region 手动连接操作
        //获取当前连接的设备wifi名称
        private string getConnectedWifiSSID() {
            try {
                // Parses the text printed by netsh: it finds the first "SSID", moves to the next
                // ":", and keeps the rest of that line. For "SSID : Name\r\n" the slice after ":"
                // is ": Name\r\n", and Substring(2, …) followed by Trim gives "Name".
                var output = Wifi.netsh(@"wlan show interfaces");
                //提取: SSID                   : CALVATO-D512X512
                int at = output.IndexOf("SSID");
                if (at < 0) {
                    return "";
                }
                //SSID                   : CALVATO-D512X512
                string des = output.Substring(at);
                des = des.Substring(des.IndexOf(":"));
                // The name runs from two characters after the ":" to the end of the line. Without a
                // line break an ArgumentOutOfRangeException lands in the catch below, which
                // returns "".
                des = des.Substring(2, des.IndexOf("\n") - 2).Trim();
                return des;
            }
            catch (Exception) {
                // Any failure, including netsh errors or unexpected text, yields an empty SSID
                // rather than an exception.
                return "";
            }
        }
        #endregion

        #region 语言加载
        private void LangList_SelectionChanged(object sender, SelectionChangedEventArgs e){
            // The chosen Tag is stored in settings first; loadLanguage may still replace it with
            // "en-us" if the tag is not in LANG.
            MainWindow.settings.language = ((ComboBoxItem)language.SelectedItem).Tag.ToString();
            loadLanguage(MainWindow.settings.language);
        }

        private void loadLanguage(string lan){
            if (!LANG.Contains(lan)) {
                lan = "en-us";
                MainWindow.settings.language = lan;
            }
            // The file is loaded as an application pack resource under /lang/, named by the tag,
            // for example "zh-cn" becomes /lang/zh-cn.xaml.
            this.LoadLanguageFile("pack://application:,,,/lang/"+ lan+".xaml");
        }

        private void LoadLanguageFile(string languagefileName){
            // Overwrites slot 3 of the merged dictionaries, so at least four must already be
            // present. Every FindResource message text on these pages comes from whichever file is
            // loaded here.
            Application.Current.Resources.MergedDictionaries[3] = new ResourceDictionary() {
                Source = new Uri(languagefileName, UriKind.RelativeOrAbsolute)};
        }
        #endregion

        #region 界面切换
        //返回上个页面
        private void pageBackBtn_Click(object sender, RoutedEventArgs e) {
            // Hides every sub-panel, including manual and help, so the back button returns to the
            // chooser from any of them.
            staPanel.Visibility = Visibility.Hidden;
            apPanel.Visibility = Visibility.Hidden;
            manualPanel.Visibility = Visibility.Hidden;
            backBtn.Visibility = Visibility.Hidden;
            modelHelpPanel.Visibility = Visibility.Hidden;
            choosePanel.Visibility = Visibility.Visible;
        }

        private void toApPanel(object sender, MouseButtonEventArgs e) {
            choosePanel.Visibility = Visibility.Hidden;
            apPanel.Visibility = Visibility.Visible;
            backBtn.Visibility = Visibility.Visible;
        }
        private void toStaPanel(object sender, MouseButtonEventArgs e) {
            choosePanel.Visibility = Visibility.Hidden;
            staPanel.Visibility = Visibility.Visible;
            backBtn.Visibility = Visibility.Visible;
            // The saved device list is loaded only when no devices are held yet, so a finished
            // search is not overwritten by the cache. ssdpDbs is created here on first use.
            if (devices.Count <= 0) {
                if (this.ssdpDbs == null) {
                    this.ssdpDbs = new SSDPDbs();
                }
                this.drawComboBox(ssdpDbs.read());
            }
        }
        /// <summary>
        /// Entered from the STA panel rather than the chooser, so it hides staPanel.
        /// </summary>
        private void toManualPanel(object sender, RoutedEventArgs e) {
            staPanel.Visibility = Visibility.Hidden;
            manualPanel.Visibility = Visibility.Visible;
            backBtn.Visibility = Visibility.Visible;
        }

        private void toHelpPanel(object sender, MouseButtonEventArgs e) {
            choosePanel.Visibility = Visibility.Hidden;
            modelHelpPanel.Visibility = Visibility.Visible;
            backBtn.Visibility = Visibility.Visible;
        }
        #endregion


        //文本框中输入的IP地址判断和执行
        private void ipTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            //判断输入的文本框是否IP地址    
            Regex regex = new Regex(@"^((25[0-5]|2[0-4]\d|[1]{1}\d{1}\d{1}|[1-9]{1}\d{1}|\d{1})($|(?!\.$)\.)){4}$");
            string text = this.ipTextBox.Text.Trim();
            if (!"".Equals(text) && regex.IsMatch(text)) {
                // The connect buttons appear only while the text is a valid IPv4 address, so
                // prepareInfo's manual path only sees a well-formed IP.
                ipConnBtns.Visibility = Visibility.Visible;
            }
            else {
                ipConnBtns.Visibility = Visibility.Hidden;
            }
        }

    }
}
