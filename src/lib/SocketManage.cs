/*
 * Opens TCP connections to a device, keeping one socket per instance and replacing it on each
 * connect. The public connect methods pick a port and whether a password handshake is needed, then
 * call syncConnect. syncConnect retries failed attempts and, when asked, runs checkPassword over
 * the new socket. checkPassword takes a password from a per-instance cache, from the file shared
 * through the static Password, or from a prompt. It sends the password and treats the one-byte
 * reply as accept or reject, saving or deleting stored entries to match. ReadMonitor sends a fixed
 * status request on the open socket and reports the reply in dialogs.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Windows;


namespace CALVATO.lib
{
    class SocketManage
    {

        private Socket socket;
        public Socket getSocket()
        {
            return socket;
        }


        /// <summary>
        /// Set by checkPassword for a typed password the device accepted, or by getPassword before
        /// it tests one; used again only for the same wifiName.
        /// </summary>
        private string currentWifi = "";//临时记录上次连接时成功的wifi和密码，防止每次连接相同wifi都弹窗询问一次密码
        private string currentPsd = "";
        private string currentIp="";

        /// <summary>
        /// Static, so one setting applies to the port 8000 and port 8003 connections of every
        /// instance.
        /// </summary>
        public static bool needPassword = false;
        /// <summary>
        /// Shared by all instances; its list loads from the file on first use.
        /// </summary>
        private static Password passwordSaved = new Password();

        public delegate void Delegate_Complete_Connect(bool connected);


        public bool syncConnectCommand(string wifiName, string ip)
        {
          // Whether a password handshake runs follows needPassword; up to three connect attempts
          // are made.
          return syncConnect(wifiName, ip, 8000, needPassword,3);
        }

        public bool syncConnectFile(string wifiName, string ip)
        {
            // Port 8002 is tried first without a password. Port 8003, with the needPassword
            // setting, is tried only if all three attempts on 8002 fail.
            return syncConnect(wifiName, ip, 8002, false,3) || syncConnect(wifiName, ip, 8003, needPassword,3);
        }

        public bool syncConnectReadFile(string wifiName, string ip)
        {
            if (!syncConnect(wifiName, ip, 8006, false))
            {
                return false;
            }
            return true;
        }

        public bool syncConnectErrorCheck(string wifiName, string ip)
        {
            return syncConnect(wifiName, ip, 8005, false);
        }


        /**连接指定wifi*/
        private bool syncConnect(string wifiName, string ip, int port, bool needPsd, int retryCount =3)
        {
            
            // Each failed attempt recurses with retryCount one lower, so the default of 3 gives
            // three attempts, and 0 ends with false.
            if (retryCount == 0)
            {
                return false;
            }

            // A missing address shows a dialog and fails at once, without retrying.
            if (string.IsNullOrEmpty(ip))
            {
                MessageBoxX.Message("Error: Do not have IP", null);
                return false;
            }

            try
            {
                if (socket != null)
                {
                    // Any earlier socket is closed first, so only the newest connection stays
                    // usable through getSocket.
                    socket.Close();
                }
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (port == 8002 || port == 8003)
                {
                    // Ports 8002 and 8003 get send and receive timeouts of 180000 ms, which is
                    // three minutes; other ports get 3000 ms.
                    socket.ReceiveTimeout = 3000 * 60;
                    socket.SendTimeout = 3000 * 60;
                }
                else
                {
                    socket.ReceiveTimeout = 3000;
                    socket.SendTimeout = 3000;
                }
                // Waits at most 3000 ms for the connect. If it has not completed by then,
                // Connected stays false and the check below retries.
                socket.BeginConnect(ip, port, null, null).AsyncWaitHandle.WaitOne(3000, true);
            }
            catch
            {
                return syncConnect(wifiName, ip, port, needPsd, retryCount - 1);
            }

            if (!socket.Connected)
            {
                return syncConnect(wifiName, ip, port, needPsd, retryCount - 1);
            }

            // With needPsd, a connected socket still fails when the handshake rejects; this path
            // does not retry.
            if (socket.Connected && needPsd && !checkPassword(wifiName))
            {
                return false;
            }

            return true;
        }

        /**检查是否需要输入密码，并提示密码输入正确与否 需求显示(您连接1M_65S设备，请输入密码)*/
        private bool checkPassword(string wifiName)
        {
            string password;
            // A cached password is used only for the same wifiName, and switching names clears the
            // cache. A password read from the file is never cached, so it is looked up again next
            // time.
            if (currentWifi.Equals(wifiName) && !string.IsNullOrEmpty(currentPsd))
            {
                password = currentPsd;
            }
            else
            {
                currentWifi = wifiName;
                currentPsd = "";
                password = passwordSaved.getPassword(wifiName);
            }
            // toWrite marks a password typed just now, which is saved only after the device
            // accepts it. Stored passwords are instead deleted from the file when they are
            // rejected.
            bool toWrite = false;
            if (string.IsNullOrEmpty(password))
            {
                password = MessageBoxX.Prompt(MainWindow.mainWindow.FindResource("dl_connect_device") + ": " + wifiName + ", " + MainWindow.mainWindow.FindResource("dl_psd"));
                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
                toWrite = true;
            }
            // Only eight-character passwords are sent; any other length is refused without
            // contacting the device.
            if (password.Length != 8)
            {
                MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_psd_wrong"));
                if (!toWrite)
                {
                    passwordSaved.delete(wifiName + "," + password);
                }
                return false;
            }
            // The password goes out as UTF-8, and exactly one reply byte is read. A send or
            // receive failure returns false without a dialog.
            byte[] buffer_snd = Encoding.UTF8.GetBytes(password);
            byte[] buffer_rcv = new byte[1];
            try
            {
                socket.Send(buffer_snd, buffer_snd.Length, SocketFlags.None);
                socket.Receive(buffer_rcv, buffer_rcv.Length, SocketFlags.None);
            }
            catch
            {
                return false;
            }
            // Any first byte other than 49 counts as a rejection; the socket is then closed and
            // the cache cleared.
            if (buffer_rcv[0] != 49)
            {
                MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_psd_wrong"));
                socket.Close();
                currentPsd = "";
                if (!toWrite)
                {
                    passwordSaved.delete(wifiName + "," + password);
                }
                return false;
            }
            else if (toWrite && !string.IsNullOrEmpty(wifiName))
            {
                // An accepted typed password is cached and appended to the file; entries that came
                // from the file are left alone.
                currentPsd = password;
                passwordSaved.write(wifiName + "," + password);
            }

            return true;
        }

        /// <summary>
        /// For a password that has not been saved yet, it is checked by a full connect on 8000
        /// before saving. That connect runs checkPassword with the typed value, which is cached as
        /// the current Wi-Fi's password for it.
        /// </summary>
        public string getPassword(String wifiName, String ip = "")
        {
            // A saved password is returned as it is, without contacting the device.
            var password = passwordSaved.getPassword(wifiName);
            if (string.IsNullOrEmpty(password))
            {
                password = MessageBoxX.Prompt(MainWindow.mainWindow.FindResource("dl_connect_device") + ": " + wifiName + ", " + MainWindow.mainWindow.FindResource("dl_psd"));
                if (string.IsNullOrEmpty(password))
                {
                    MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_psd_wrong"));
                    return "";
                }
                if (password.Length != 8)
                {
                    MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_psd_wrong"));
                    return "";
                }
                currentWifi = wifiName;
                currentPsd = password;
                // With the default empty ip, this call fails with the missing-address dialog, so
                // nothing is saved and "" is returned.
                if (syncConnect(wifiName, ip, 8000, true))
                {
                    socket.Close();
                    passwordSaved.write(wifiName + "," + password);
                }
                else
                {
                    return "";
                }
            }
            return password;
        }

        /// <summary>
        /// Needs a socket already opened by a connect call. Once the exchange has been attempted,
        /// the socket is closed.
        /// </summary>
        public bool ReadMonitor()
        {
            if (socket == null)
            {
                return false;
            }
            // A fixed six-byte request. The reply is read only when its first three bytes equal
            // request bytes 1 to 3.
            byte[] buffer_snd = new byte[6];
            byte[] buffer_rcv = new byte[5];
            buffer_snd[0] = 0x05;
            buffer_snd[1] = 0x35;
            buffer_snd[2] = 0xA4;
            buffer_snd[3] = 0x10;
            buffer_snd[4] = 0x00;
            buffer_snd[5] = 0x00;

            try
            {
                socket.Send(buffer_snd, buffer_snd.Length, SocketFlags.None);
                socket.Receive(buffer_rcv, buffer_rcv.Length, SocketFlags.None);
            }
            catch
            {
                // A send or receive failure, including a timeout, shows the closed-device message
                // and returns false.
                MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_device_closed"));
                socket.Close();
                return false;
            }

            // Byte 3 is checked before byte 4, so when both are set only the first message shows.
            // A reply with any other header shows nothing, yet the method still returns true.
            if (buffer_rcv[0] == 0x35 && buffer_rcv[1] == 0xA4 && buffer_rcv[2] == 0x10)
            {
                if (buffer_rcv[3] == 0x01)
                {
                    MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_sdcard_unmount"));
                }
                else if (buffer_rcv[4] == 0x01)
                {
                    MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_calvato_not_run"));
                }
                else
                {
                    MessageBoxX.Message((string)MainWindow.mainWindow.FindResource("dl_device_ok"));
                }
            }
            socket.Close();
            return true;
        }
    }
}
