/*
 * Streams a chosen screen region to the connected device after a password gate. checkAndInit opens
 * a control socket on port 8004, asks the device over a command connection for the address the
 * stream must go to, and picks a free local port. startLive then launches an external splitter
 * process with the region, that address, the port and a resolution code, and sends the device a
 * start frame on the control socket. A background thread listens on the same socket and relaunches
 * the stream when the device sends a restart code. stopLive closes the socket, which also ends
 * that thread, and kills the process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CALVATO.component;
using CALVATO.lib;
using CALVATO.lib.worker;

namespace CALVATO{

    /// <summary>
    /// Page_Live.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Live : Page{
        /// <summary>
        /// One Process object is reused for every launch; stopRtsp kills the running one before
        /// startRtspLive starts it again.
        /// </summary>
        private Process rtspProcess = new Process();
		/// <summary>
		/// Filled by getServiceIp from the device's reply. It feeds both the helper's numeric
		/// address argument and bytes 4–7 of the start frame.
		/// </summary>
		private byte[] rtspIP = new byte[4];

		/// <summary>
		/// Starting value for the port search; getAvailablePort replaces it with the first free
		/// port at or above it.
		/// </summary>
		private int port = 8553;

        private ScreenSelect screenSelect;

        public delegate void FormReturned();//定义个函数类型
        public Thread threadReconn;

        private Socket socketRtsp;

        /// <summary>
        /// Compared with the encrypted form of what the user types, and the settings store the
        /// encrypted value, so the plain text is never kept.
        /// </summary>
        private string RIGHT_PSSWORD = Util.EncryptPassword("LIVE_PASSWORD_PLACEHOLDER");

        public Page_Live()
        {
            this.InitializeComponent();
            btn_test_live.IsEnabled = true;
            btn_select_screen.IsEnabled = false;
            btn_start_live.IsEnabled = false;
            btn_stop_live.IsEnabled = false;
            this.passwordGrid.Visibility= Visibility.Hidden;
            screenSelect = new ScreenSelect();
            screenSelect.formScreenSelectReturnedEvent += FormScreenSelectReturnedHandler;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string toPassword = MainWindow.settings.password;//默认值为空
            
            // An empty stored password shows the prompt. A stored value that matches opens the
            // live controls without asking again.
            this.showLivePage(toPassword);
        }

        private void showLivePage(string pass)
        {
            if ("".Equals(pass)) {
                this.passwordGrid.Visibility=Visibility.Visible;
                this.liveGrid.Visibility=Visibility.Hidden;
            }
            else {
                // Only a matching value is written to the settings, so a wrong entry never
                // replaces a good stored one.
                if (RIGHT_PSSWORD.Equals(pass)){
                    MainWindow.settings.password = pass;
                    this.passwordGrid.Visibility = Visibility.Hidden;
                    this.liveGrid.Visibility = Visibility.Visible;
                }
                else{
                    this.pswErrorLabel.Visibility = Visibility.Visible;
                    this.liveGrid.Visibility = Visibility.Hidden;
                    this.passwordGrid.Visibility = Visibility.Visible;
                }
            }
        }

        private void confirmPassword(object sender, RoutedEventArgs e)
        {
            string password = this.password.Password;
            this.showLivePage(Util.EncryptPassword(password));
        }

        private void checkAndInit(object sender, RoutedEventArgs e)
        {
            if (!this.connectDeviceRtsp()){//检测是否和TV机器连接上
                return;
            }
            // This must succeed before rtspIP is filled. Start later uses rtspIP both for the
            // helper's arguments and for the device command.
            if (!this.getServiceIp()) {//通知TV机器要连接它维护的TCP服务, 获取TCP服务IP
                socketRtsp.Close();
                return;
            }
            btn_test_live.IsEnabled = false;
            btn_select_screen.IsEnabled = true;
            // Runs after both device steps succeed, so the port is chosen fresh each time the test
            // passes.
            this.getAvailablePort(port);//获取端口
        }

        private void selectScreen(object sender, RoutedEventArgs e) {
            screenSelect.Show();
            screenSelect.Focus();
            // Both buttons stay disabled until the selector raises its returned event, so
            // streaming cannot start before a region is chosen.
            this.btn_select_screen.IsEnabled = false;
            this.btn_start_live.IsEnabled = false;
        }

        private void FormScreenSelectReturnedHandler(){
            this.btn_select_screen.IsEnabled = true;
            this.btn_start_live.IsEnabled = true;
        }

        private void startLive(object sender, RoutedEventArgs e) {
            this.startReconnThread();//断线重连幻线程, 因为偶会断线接收不到消息所以设置这个线程循环重连
            this.startRtspLive();//开始投屏
        }

        private void startRtspLive()
        {
            this.stopRtsp();//确保先关闭原来投屏
            //转换
            int[] iip = new int[4];
            // Builds one int from the four bytes with rtspIP[0] as the lowest byte. For bytes
            // {1,2,3,4} this gives 4<<24 + 3<<16 + 2<<8 + 1 = 67305985.
            iip[0] = this.rtspIP[3] << 24;
            iip[1] = this.rtspIP[2] << 16;
            iip[2] = this.rtspIP[1] << 8;
            iip[3] = this.rtspIP[0];
            int ipNumber = iip[0] + iip[1] + iip[2] + iip[3];
            // Converts the selected rectangle by the screen DPI relative to 96. At 144 DPI the
            // scale is 1.5, so an X of 300 becomes 200.
            float scale = Graphics.FromHwnd(IntPtr.Zero).DpiX / 96f;
            int x = (int)(ScreenSelect.rectSelected.X / scale);
            int y = (int)(ScreenSelect.rectSelected.Y / scale);
            int cx = (int)(ScreenSelect.rectSelected.Width / scale);
            int cy = (int)(ScreenSelect.rectSelected.Height / scale);

            //服务器启动的进程
            this.rtspProcess.StartInfo.FileName = System.Windows.Forms.Application.StartupPath.Trim() + "//rtsp//LinXSplit.exe";
            // Argument order is x, y, widthxheight, the address number, port and resolution code,
            // for example "0 0 800x600 67305985 8553 0".
            this.rtspProcess.StartInfo.Arguments = Convert.ToString(x) + " " + Convert.ToString(y) + " " + Convert.ToString(cx) + "x" + Convert.ToString(cy) + " " + Convert.ToString(ipNumber) + " " + Convert.ToString(this.port) + " " + this.getResolution();
            this.rtspProcess.StartInfo.CreateNoWindow = true;
            this.rtspProcess.StartInfo.UseShellExecute = false;
            try{
                this.rtspProcess.Start();
                // The device is told to start only after the helper process has started. If Start
                // throws, the device gets no frame.
                this.toldDeviceStartRtsp();
            }
            catch {
                MessageBoxX.Message((string)this.FindResource("dl_start_live_fail"));
            }
        }

        private void toldDeviceStartRtsp()
        {
            //通知POV机器开始投屏
            byte[] sendbyte = new byte[10];
            //开始帧
            sendbyte[0] = 0x09;
            sendbyte[1] = 0x35;
            sendbyte[2] = 0xa4;
            sendbyte[3] = 0x10;
            sendbyte[4] = this.rtspIP[0];
            sendbyte[5] = this.rtspIP[1];
            sendbyte[6] = this.rtspIP[2];
            sendbyte[7] = this.rtspIP[3];
            // The port goes out high byte first: 8553 gives 33 (8553/256) and 105 (8553%256).
            sendbyte[8] = (byte)(this.port / 256);
            sendbyte[9] = (byte)(this.port % 256);

            try
            {
                this.socketRtsp.Send(sendbyte, sendbyte.Length, SocketFlags.None);
                // Start is disabled and Stop enabled only after the frame was sent, so a failed
                // send leaves the buttons as they were.
                btn_start_live.IsEnabled = false;
                btn_stop_live.IsEnabled = true;
                MessageBoxX.Message((string)this.FindResource("dl_start_live_success"));
            }
            catch{
                MessageBoxX.Message((string)this.FindResource("dl_start_live_fail"));
            }
        }

        private void startReconnThread()
        {
            // A new thread is created only when there is none or the old one has ended, so a
            // second Start press while it is running reuses the live thread.
            if (threadReconn == null || !threadReconn.IsAlive) {
                threadReconn = new Thread(new ThreadStart(this.threadReconnFun));
            }
            // A Thread object can be started only once. stopLive sets this field to null, and a
            // thread that ended with its connection is replaced, so the next Start creates a new
            // thread.
            if (!threadReconn.IsAlive) {
                threadReconn.Start();
            }
        }

        private void threadReconnFun(){
            //用于设备断线重连的线程, 嵌入式设备接收消息容易出错

            byte[] recvbytes = new byte[4];
            // Reads four-byte codes from the control socket. One code relaunches the stream,
            // another shows a disconnect message, and any other value is ignored.
            while (true)   // 接受探测连接应答数据
            {
                try{
                    // A dropped or closed connection ends the thread, so a stale code is never
                    // acted on again.
                    if (this.socketRtsp.Receive(recvbytes, recvbytes.Length, SocketFlags.None) == 0)
                    {
                        return;
                    }
                }
                catch{
                    return;
                }

                if (recvbytes[0] == 0x01 && recvbytes[1] == 0x23 && recvbytes[2] == 0x45 && recvbytes[3] == 0x67)
                {
                    // This runs on the reconnect thread, while startRtspLive and its callees touch
                    // the page's buttons and resources, so it goes through the Dispatcher.
                    this.Dispatcher.Invoke(startRtspLive);
                }
                else if (recvbytes[0] == 0x00 && recvbytes[1] == 0x00 && recvbytes[2] == 0x00 && recvbytes[3] == 0x01)
                {
                    //提示用户断开
                    this.Dispatcher.Invoke(() => MessageBoxX.Message((string)this.FindResource("dl_conn_live_fail")));
                }
            }
        }

        public void stopLive(object sender, RoutedEventArgs e) {
            try
            {
                // Shutting the socket makes the blocked Receive in threadReconnFun fail or return
                // 0, which ends that thread even if Abort below fails.
                socketRtsp.Shutdown(SocketShutdown.Both);
                socketRtsp.Close();
            }
            catch
            {

            }
            //检测是否开启的断线重连线程, 如果是则关闭它
            try
            {
                // Errors are swallowed here and above, so the process stop and button reset below
                // always run.
                threadReconn.Abort();
                threadReconn = null;
            }
            catch
            {

            }
            this.stopRtsp();
            // Returns the buttons to the initial state, so checkAndInit must run again before
            // another stream.
            btn_test_live.IsEnabled = true;
            btn_select_screen.IsEnabled = false;
            btn_start_live.IsEnabled = false;
            btn_stop_live.IsEnabled = false;
        }

        public void stopRtsp() {
            try
            {
				//服务器启动的进程是否终止
                if (!rtspProcess.HasExited)
                {
                    // If the process was never started, HasExited throws and the catch also skips
                    // the playIndex call below.
                    rtspProcess.Kill();
                }
                SocketWorker calvatoWorker = new SocketWorker();
                // After the stream stops, the connected device is sent a playIndex command with
                // the address from Page_ConnectDevice.
                calvatoWorker.playIndex(new SsdpDevice(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip));
            }
            catch
            {

            }
        }

        private void passwordChanged(object sender, RoutedEventArgs e)
        {
            pswErrorLabel.Visibility = Visibility.Collapsed;
        }

        //========================
        private bool connectDeviceRtsp()
        {
            //创建连接socket
            socketRtsp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            string wifiIp = Page_ConnectDevice.deviceInfo.ip;
            // Waits up to 4000 ms for the connect; a timeout is detected by the Connected check,
            // not by an exception.
            socketRtsp.BeginConnect(wifiIp, 8004, null, null).AsyncWaitHandle.WaitOne(4000, true);
            if (!socketRtsp.Connected)
            {
                socketRtsp.Close();
                MessageBoxX.Message((string)this.FindResource("dl_conn_fail_tip"));
                return false;
            }

            return true;
        }

        //通知TV机器要连接它维护的TCP服务, 获取TCP服务IP
        private bool getServiceIp()
        {
            // Sends a fixed six-byte request over a fresh command connection and reads a
            // seven-byte reply. Reply bytes 3–6 become rtspIP in order.
            byte[] buffers = new byte[6];
            byte[] recvbytes = new byte[7];
            buffers[0] = 0x05;
            buffers[1] = 0x35;
            buffers[2] = 0xa4;
            buffers[3] = 0x13;
            buffers[4] = 0x00;
            buffers[5] = 0x00;

            SocketManage sm = new SocketManage();
            // Needs the command connection to the same device chosen on the connect page, so that
            // page must have run prepareInfo first.
            if (!sm.syncConnectCommand(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip))
            {
                MessageBoxX.Message((string)this.FindResource("dl_conn_first"));
                return false;
            }

            try
            {
                //发送数据
                sm.getSocket().Send(buffers, buffers.Length, SocketFlags.None);

                //接受返回数据
                sm.getSocket().Receive(recvbytes, recvbytes.Length, SocketFlags.None);

                //最后关闭
                sm.getSocket().Close();
            }
            catch
            {
                // A send or receive failure returns false and leaves rtspIP unchanged.
                MessageBoxX.Message((string)this.FindResource("dl_conn_fail_tip"));
                return false;
            }
            rtspIP[0] = recvbytes[3];
            rtspIP[1] = recvbytes[4];
            rtspIP[2] = recvbytes[5];
            rtspIP[3] = recvbytes[6];
            return true;
        }

        private void getAvailablePort(int startPort)
        {
            //查找可用TCP端口号
            int a = startPort;
            // Steps up by one while a TCP listener holds the port; with 8553 and 8554 busy the
            // result is 8555.
            while (isPortUsed(a))
            {
                a += 1;
            }

            port = a;
        }

        public bool isPortUsed(int port)
        {
            bool occupation = false;//false 表示没有占用, true 表示占用
            IPGlobalProperties ipGP = IPGlobalProperties.GetIPGlobalProperties();
            // Only active TCP listeners are checked, so a port used by other kinds of sockets
            // counts as free.
            IPEndPoint[] iPEndPoints = ipGP.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in iPEndPoints) {
                if (endPoint.Port == port) {
                    occupation = true;
                    break;
                }
            }
            return occupation;
        }

        /// <summary>
        /// Maps the device resolution to the helper's code: 512x512 gives 0, 768x768 gives 1,
        /// 1024x1024 gives 2 and 720x720 gives 3. Any other value also gives 0.
        /// </summary>
        private string getResolution() {
            string val = Page_ConnectDevice.deviceInfo.resolution;
            if ("512x512".Equals(val)) {
                return "0";
            }
            else if ("768x768".Equals(val)) {
                return "1";
            }
            else if ("1024x1024".Equals(val)) {
                return "2";
            }
            else if ("720x720".Equals(val)) {
                return "3";
            }
            return "0";
        }
    }
}
