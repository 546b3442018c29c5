/*
 * Finds devices on the local network with two passes that run at once and fill one result list. A
 * TCP pass queues a thread-pool probe to port 8005 for every other host sharing the first three
 * octets of each local IPv4 address, and records a name from each reply. An SSDP pass multicasts
 * an M-SEARCH from a thread bound to port 1901, collects replies for five seconds, then parses
 * them. Each finished probe, and the end of the SSDP pass, goes through checkDeviceSearchEnd,
 * which reports progress and restarts a one-second idle timer. The end event fires when all probes
 * have reported and SSDP has stopped, or when the idle timer runs down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace CALVATO.lib
{
    class SSDPDiscover
    {
        #region Constants
        /// <summary>
        /// Standard SSDP multicast port that the M-SEARCH is sent to.
        /// </summary>
        private const int multicastPort = 1900;
        /// <summary>
        /// Local port the SSDP socket binds, so unicast replies arrive here.
        /// </summary>
        private const int unicastPort = 1901;
        /// <summary>
        /// Port each TCP probe connects to.
        /// </summary>
        private const int tcpPort = 8005;
        /// <summary>
        /// Milliseconds the SSDP pass keeps listening after its last send.
        /// </summary>
        private const int searchTimeOut = 5000;
        #endregion
        #region Private Field

        /// <summary>
        /// Standard SSDP multicast group, joined and used as the send target.
        /// </summary>
        private readonly IPAddress multicastAddress = IPAddress.Parse("239.255.255.250");
        public event Delegate_DeviceFindOver delegateDeviceFindOver;
        public event Delegate_DeviceFindProgress delegateDeviceFindProgress;
        //ip地址
        private List<string> ipList = new List<string>();
        private DispatcherTimer searchTimer;
        /// <summary>
        /// Seconds left on searchTimer; startSearchTimer sets it to maxSearchTime per local
        /// address.
        /// </summary>
        private int currentSearchTime = maxSearchTime;
        private const int maxSearchTime = 130;

        /// <summary>
        /// Finished TCP probes; the pass is done at 255 per local address.
        /// </summary>
        private int tcpConnectTryCount;
        private bool tcpSearchOver;
        /// <summary>
        /// Keeps the receive loop running, and while true it holds back the end event.
        /// </summary>
        private bool isSsdpRun;
        /// <summary>
        /// Idle seconds allowed before the search is declared over; every report puts it back to
        /// 20.
        /// </summary>
        private int maxWaitTime = 20;
        #endregion

        #region Constants
        private const string messageHeader = "M-SEARCH * HTTP/1.1";
        private const string messageHost = "HOST: 239.255.255.250:1900";
        private const string messageMan = "MAN: \"ssdp:discover\"";
        private const string messageMx = "MX: 5";
        private const string messageSt = "ST: ssdp:evrobex_client";
        #endregion
        #region Private Field
        /// <summary>
        /// The format puts CRLF after each header line plus one more, so the request ends with the
        /// blank line that closes an HTTP-style header block.
        /// </summary>
        private readonly byte[] broadcastMessage =
            Encoding.UTF8.GetBytes(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{0}",
                "\r\n",
                messageHeader,
                messageHost,
                messageMan,
                messageMx,
                messageSt
                ));
        #endregion
        #region Public Method
        /// <summary>
        /// Shared result list, keyed by each device's ip field: the probed address for TCP finds,
        /// the LOCATION value for SSDP finds. Writers lock on it.
        /// </summary>
        public List<SsdpDevice> resultDeviceList = new List<SsdpDevice>();
        #endregion
        #region Private Field
        //成功返回的信息
        private List<string> sourceDatas = new List<string>();
        #endregion
        #region Public Method
        /// <summary>
        ///     搜索客户端设备
        /// </summary>
        public void startDeviceSearch()
        {
            resultDeviceList.Clear();
            tcpConnectTryCount = 0;
            tcpSearchOver = false;
            maxWaitTime = 20;
            // The TCP pass fills ipList before returning, and checkDeviceSearchEnd divides by
            // ipList.Count, so it must run before any probe or the SSDP pass can report.
            startTcpSearch();
            startSsdpSearch();
            // Only the handler is attached here; the timer itself starts on the first report.
            checkDeviceSearchEndTimer.Tick += checkDeviceSearchEndTick;
        }

        //开始搜索定时器
        private void startSearchTimer()
        {
            // With two local addresses, 130 * 2 gives a 260-second countdown.
            currentSearchTime = maxSearchTime * ipList.Count;
            searchTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 1) };
            searchTimer.Tick += disTimer_Tick;
            searchTimer.Start();
        }

        private void disTimer_Tick(object sender, EventArgs e)
        {
            // Counting from 20, the 20th tick brings the value to 0 and the 21st fires the end, so
            // the event comes about 21 seconds after start.
            if (currentSearchTime == 0)
            {
                searchTimer.Stop();
                delegateDeviceFindOver();
            }
            currentSearchTime--;
        }

        #region Private Method
        /// <summary>
        ///     搜索SSDP客户端设备
        /// </summary>
        private void startSsdpSearch()
        {
            // Runs on its own thread because it sleeps for over five seconds.
            new Thread(() =>
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    // Replies come back to this fixed port. If another process holds it, Bind
                    // throws, and the catch closes the socket and ends the SSDP pass silently.
                    socket.Bind(new IPEndPoint(IPAddress.Any, unicastPort));
                    // Joins the multicast group on any interface so group traffic reaches this
                    // socket as well.
                    socket.SetSocketOption(SocketOptionLevel.IP,
                          SocketOptionName.AddMembership,
                          new MulticastOption(multicastAddress, IPAddress.Any));

                    // The flag is set before the receiver starts, so its loop does not exit at
                    // once.
                    var receiveResponseThread = new Thread(() => GetSocketResponse(socket));
                    isSsdpRun = true;
                    receiveResponseThread.Start();
                    //开始发送搜索请求
                    for (int i = 0; i < 3; i++)
                    {
                        // Three sends, 200 ms apart, in case a datagram is lost.
                        socket.SendTo(broadcastMessage, 0, broadcastMessage.Length, SocketFlags.None,
                            new IPEndPoint(multicastAddress, multicastPort));
                        //每200毫秒发送一次搜索请求，总计搜索5000毫秒
                        Thread.Sleep(200);
                    }
                    
                    Thread.Sleep(searchTimeOut);
                    // Closing the socket makes the receiver's next socket call throw, which ends
                    // its loop together with the cleared flag.
                    socket.Close();
                    isSsdpRun = false;
                    //解析返回值，然后填充结果列表
                    foreach (var str in sourceDatas)
                    {
                        parseStr(str);
                    }

                    // false: the SSDP pass does not count as a probe, but it can still trigger the
                    // end if every probe has already reported.
                    checkDeviceSearchEnd(false);
                }
                catch (Exception)
                {
                    // On failure no end check is made from here; the end then comes from the
                    // probes or the idle timer.
                    socket.Close();
                    isSsdpRun = false;
                }
            }).Start();
        }

        //网络分析
        public void GetSocketResponse(Socket socket)
        {
            try
            {
                // Drops responses left from an earlier search.
                sourceDatas.Clear();

                while (isSsdpRun)
                {
                    // Polls Available instead of blocking in ReceiveFrom, so the loop can see
                    // isSsdpRun turn false.
                    if (socket.Available > 0)
                    {
                        // 65536 bytes holds the largest possible UDP datagram.
                        var response = new byte[65536];
                        EndPoint device = new IPEndPoint(IPAddress.Any, multicastPort);
                        int length = socket.ReceiveFrom(response, ref device);
                        string str = Encoding.UTF8.GetString(response, 0, length);
                        if (!string.IsNullOrEmpty(str))
                        {
                            sourceDatas.Add(str.Trim());
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     通过TCP方式进行隐式搜索
        /// </summary>
        private void startTcpSearch()
        {
            //只要内网不是局域网络默认就存在多个网络，比如说：VMware，以太网，还有WIFI。因此总计IP数量不止一个
            ThreadPool.SetMinThreads(200, 150);
            // Each probe blocks in Connect, so the pool is given many threads up front instead of
            // slowly adding them.
            ThreadPool.SetMaxThreads(300, 200);

            ipList.Clear();
            var addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (var ipAddress in addressList)
            {
                // Keeps IPv4 addresses only.
                if (ipAddress.AddressFamily.ToString() == "InterNetwork")
                {
                    var ipString = ipAddress.ToString();
                    if (!alreadyAddIp(ipString))
                    {
                        ipList.Add(ipString);
                    }
                }
            }


            // Stops an address listed twice by DNS from being scanned twice.
            bool alreadyAddIp(string ip)
            {
                try
                {
                    if (ipList.Where((result) => result == ip).Count() > 0)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (ipList.Count > 0)
            {
                for (var i = 0; i < ipList.Count; i++)
                {
                    var ipx = ipList[i];
                    var index = ipx.LastIndexOf('.');
                    var curTail = int.Parse(ipx.Substring(index + 1));
                    var ipHead = ipx.Substring(0, index);
                    for (var lastIp = 0; lastIp < 256; lastIp++)
                    {
                        if (lastIp != curTail)
                        {
                            var ip = ipHead + "." + lastIp;
                            ThreadPool.UnsafeQueueUserWorkItem(tryConnectDevice, ip);
                        }
                    }

                    Console.WriteLine(curTail);
                }
            }
        }

        private void tryConnectDevice(object state)
        {
            var ip = (string)state;
            var tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var remoteEndPoint = new IPEndPoint(IPAddress.Parse(ip), tcpPort);
            try
            {
                // Blocks until connected or failed; a failure goes to the outer catch.
                tcpSocket.Connect(remoteEndPoint);
                //开始发送搜索请求
                var messageStr = "0x0535a4110000";
                var msg = ParseHex(messageStr);
                tcpSocket.Send(msg);
                var buffer = new byte[1024 * 1020];
                try
                {
                    var length = tcpSocket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                    // The device name is read from the reply after its first four bytes, with NUL
                    // padding trimmed.
                    var message = Encoding.UTF8.GetString(buffer, 4, length).TrimEnd('\0');
                    lock (resultDeviceList)
                    {
                        // An existing entry for this address is replaced by one flagged as
                        // TCP-found instead of adding a duplicate.
                        if (alreadyPushDevice(ip))
                        {
                            updateSupportTcpSearch(ip);
                        }
                        else
                        {
                            var device = new SsdpDevice(message, ip) { isSupportTcpSearch = true };
                            resultDeviceList.Add(device);
                        }
                    }

                    tcpSocket.Close();
                    // Every outcome, success or failure, reports exactly once, so the count can
                    // reach its total.
                    checkDeviceSearchEnd();
                }
                catch (Exception)
                {
                    tcpSocket.Close();
                    checkDeviceSearchEnd();
                }

            }
            catch (Exception)
            {
                tcpSocket.Close();
                checkDeviceSearchEnd();
            }
        }


        private static object lockme = new object();
        //定义一个计时器，最多等待20秒。如果没有设备返回数据，即认为设备搜索结束
        DispatcherTimer checkDeviceSearchEndTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 1) };
        //检查设备搜索是否结束
        private void checkDeviceSearchEndTick(object sender, EventArgs e)
        {
            // Once at zero the handler detaches itself and stops the timer, so the event is not
            // raised again by this path.
            if (maxWaitTime == 0)
            {
                checkDeviceSearchEndTimer.Tick -= checkDeviceSearchEndTick;
                checkDeviceSearchEndTimer.Stop();//结束
                delegateDeviceFindOver();
            }
            maxWaitTime--;
        }


        /// <summary>
        /// With two local addresses there are 510 probes; after 51, progress is 51 * 100.0 / 510 =
        /// 10.
        /// </summary>
        private void checkDeviceSearchEnd(bool isTcpProbe = true)
        {
            // Runs on many thread-pool threads and on the SSDP thread, so the counter, wait time
            // and timer are changed only under this lock. Only a TCP probe counts.
            lock (lockme)
            {
                //重置设备搜索最长等待时间
                maxWaitTime = 20;
                checkDeviceSearchEndTimer.Stop();
                checkDeviceSearchEndTimer.Start();

                //tcp扫描显示设备搜索进度
                if (isTcpProbe)
                {
                    tcpConnectTryCount++;
                }
                // 255 probes are queued per local address, one for each host octet except its own.
                if (tcpConnectTryCount >= (255 * ipList.Count))
                {
                    tcpSearchOver = true;
                }

                var progress = (int)(tcpConnectTryCount * 100.0 / (255 * ipList.Count));
                delegateDeviceFindProgress(progress);


                // Ends only when SSDP has stopped and every probe has reported; otherwise the idle
                // timer decides.
                if (!isSsdpRun && tcpSearchOver)
                {
                    checkDeviceSearchEndTimer.Tick -= checkDeviceSearchEndTick;
                    checkDeviceSearchEndTimer.Stop();
                    delegateDeviceFindOver();
                }
            }
        }

        //将string转换成byte数组
        private byte[] ParseHex(string hex)
        {
            // A leading "0x" is skipped. The even-length check covers the whole string; the
            // two-character prefix does not change parity.
            int offset = hex.StartsWith("0x") ? 2 : 0;
            if ((hex.Length % 2) != 0)
            {
                throw new ArgumentException("Invalid length: " + hex.Length);
            }
            // "0xA1" gives offset 2 and one byte: (10 << 4) | 1 = 161.
            byte[] ret = new byte[(hex.Length - offset) / 2];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (byte)((ParseNybble(hex[offset]) << 4)
                                | ParseNybble(hex[offset + 1]));
                offset += 2;
            }
            return ret;
        }

        /// <summary>
        /// Maps one hex digit to 0 to 15, either case: 'c' gives 'c' - 'a' + 10 = 12. Any other
        /// character throws.
        /// </summary>
        private int ParseNybble(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            throw new ArgumentException("Invalid hex digit: " + c);
        }



        /// <summary>
        /// Linear scan by ip; callers hold the lock on resultDeviceList.
        /// </summary>
        private bool alreadyPushDevice(string ip)
        {
            try
            {
                if (resultDeviceList.Where((result) => result.ip == ip).Count() > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the first match is replaced. The new entry keeps the old name, is flagged TCP-found
        /// and goes to the end of the list.
        /// </summary>
        private void updateSupportTcpSearch(string ip)
        {
            SsdpDevice found = null;
            foreach (var device in resultDeviceList)
            {
                if (device.ip == ip)
                {
                    found = device;
                    break;
                }
            }

            if (found != null)
            {
                var device = new SsdpDevice(found.name, ip);
                device.isSupportTcpSearch = true;
                resultDeviceList.Remove(found);
                resultDeviceList.Add(device);
            }
        }

        //解析返回值，填充结果列表
        private void parseStr(string str)
        {
            // Only success replies are parsed; anything else is dropped.
            if (str.StartsWith("HTTP/1.1 200 OK"))
            {
                var sr = new StringReader(str);
                var lines = new List<string>();
                while (true)
                {
                    var line = sr.ReadLine();
                    if (line == null) break;
                    if (line == "") continue;

                    lines.Add(line);
                }

                try
                {
                    // Replace strips the header name, so any space after the colon stays in the
                    // value. If a header is missing, First throws and the empty catch skips the
                    // reply.
                    var location = lines.Where((lin) => lin.StartsWith("LOCATION:")).First().Replace("LOCATION:", "");
                    var server = lines.Where((lin) => lin.StartsWith("SERVER:")).First().Replace("SERVER:", "");
                    var searchTarget = lines.Where((lin) => lin.StartsWith("ST:")).First();
                    // Compared against the whole line with no space after the colon, so a line
                    // reading "ST: ssdp:evrobex_client" does not match.
                    if ("ST:ssdp:evrobex_client".Equals(searchTarget))
                    {
                        lock (resultDeviceList)
                        {
                            // The LOCATION value is both the duplicate key and the ip given to
                            // SsdpDevice.
                            if (!alreadyPushDevice(location))
                            {
                                resultDeviceList.Add(new SsdpDevice(server, location));
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }
        #endregion

        #endregion
    }
}
