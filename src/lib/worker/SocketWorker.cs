/*
 * Sends commands to a networked device over TCP and reports every outcome through events. Each
 * public method stores the target SsdpDevice in a shared field and queues a thread-pool handler.
 * That handler opens a new SocketManage connection, writes a request frame, reads the reply and
 * raises socket_Complete; long transfers also raise progress_Change. Most requests use the
 * six-byte frame built by sendCommand: a length byte, the fixed pair 0x35 0xA4, a command byte and
 * a big-endian 16-bit value, acknowledged by a three-byte echo of the pair and the command.
 * Handlers read the device, socketManage and fs fields when they run, not when they are queued.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using CALVATO.mode;
using Newtonsoft.Json;

namespace CALVATO.lib.worker
{
    /// <summary>
    /// 发送socket
    /// </summary>
    class SocketWorker
    {

        public delegate void Delegate_Progress_Change(BackObj backObj);
        /// <summary>
        /// Starting each event with emptyFunction attached lets the handlers raise it without a
        /// null check, even when nobody has subscribed.
        /// </summary>
        public event Delegate_Progress_Change progress_Change = new Delegate_Progress_Change(emptyFunction);
        public delegate void Delegate_Socket_Complete(BackObj backObj);
        /// <summary>
        /// Every handler ends by raising this once with its final BackObj, whether it succeeded or
        /// failed. The one exception is asyncFileHandler, which raises it once per downloaded file.
        /// </summary>
        public event Delegate_Socket_Complete socket_Complete = new Delegate_Socket_Complete(emptyFunction);

        /// <summary>
        /// Chunk size for uploads: sendFileContent sends at most this many bytes per Send. A
        /// 10,000-byte file goes out as 4096, 4096 and then 1808 bytes.
        /// </summary>
        private const int sendDataPerLength = 1024 * 4;
        /// <summary>
        /// Kept as a field so that the catch in sendFileThreadHandler can close the stream opened
        /// inside sendFileContent if the upload stops part way.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// moveX, moveY and angle are overwritten by setUnionMaskCallback from a successful rMask
        /// result.
        /// </summary>
        private double moveX = 0;
        private double moveY = 0;
        private int angle = 0;

        /// <summary>
        /// No-op default handler for both events.
        /// </summary>
        static void emptyFunction(BackObj backObj) { }

        /// <summary>
        /// Replaced with a fresh instance by every handler. The shared helpers sendCommand,
        /// socketFailed and socketSuccess act on whatever instance the field holds when they run.
        /// </summary>
        SocketManage socketManage;
        /// <summary>
        /// Set by every public entry method before queuing, and read by the queued handler when it
        /// runs.
        /// </summary>
        SsdpDevice device;

        #region
        /// 发送Json
        public void sendJson(SsdpDevice device, String json)
        {
            // The JSON text travels to the handler as the thread-pool state object, while the
            // device goes through the shared field.
            this.device = device;
            ThreadPool.QueueUserWorkItem(sendJsonThreadHandler, json);
        }
        
        /// <summary>
        /// Queues the same handler as sendJson, so the request frame and the reply handling are
        /// identical for both methods.
        /// </summary>
        public void readJson(SsdpDevice device, String json)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(sendJsonThreadHandler, json);
        }

        /// <summary>
        /// The request frame is 0x05, 0x35, 0xA4, Commands.useJson, a two-byte payload length and
        /// the UTF-8 payload. The reply is a three-byte echo, then a two-byte length, then the
        /// reply text read in chunks until that many bytes have arrived. Successful and failed
        /// replies are both reported with a true result flag; only the payload (text or null)
        /// differs.
        /// </summary>
        private void sendJsonThreadHandler(object data)
        {
            string json = (string)data;

            socketManage = new SocketManage();
            // If the connect fails, the report uses the name-first BackObj overload with false,
            // and nothing is sent.
            if (socketManage.syncConnectCommand(device.name, device.ip))
            {
                byte[] stringbyte = Encoding.UTF8.GetBytes(json);
                // Six header bytes followed by the payload. A 300-byte payload makes a 306-byte
                // frame.
                byte[] sendbyte = new byte[stringbyte.Length + 6];
                // This first byte is the constant 0x05 whatever the payload size. The text frames
                // built further down put the total length minus one here instead.
                sendbyte[0] = 0x05;
                sendbyte[1] = 0x35;
                sendbyte[2] = 0xA4;
                sendbyte[3] = Commands.useJson;
                // On a little-endian host, GetBytes(300) gives 2C 01 00 00. Writing index 1 and
                // then index 0 sends 01 2C, high byte first. Only the low 16 bits of the length
                // are sent.
                byte[] lengthByte = BitConverter.GetBytes(stringbyte.Length);
                sendbyte[4] = lengthByte[1];
                sendbyte[5] = lengthByte[0];
                Array.Copy(stringbyte, 0, sendbyte, 6, stringbyte.Length);

                try
                {
                    socketManage.getSocket().Send(sendbyte, sendbyte.Length, SocketFlags.None);

                    byte[] head = new byte[3];
                    // The device must first echo 0x35 0xA4 and the same command byte. Any other
                    // header skips reading the body and falls through to the null result below.
                    socketManage.getSocket().Receive(head, head.Length, SocketFlags.None);
                    if (head[0] == 0x35 && head[1] == 0xA4 && head[2] == Commands.useJson)
                    {
                        try
                        {
                            head = new byte[2];
                            socketManage.getSocket().Receive(head, head.Length, SocketFlags.None);
                            // The reply length is read low byte first, the opposite order to the
                            // request. Bytes 2C 01 give (0x01 << 8) + 0x2C = 300.
                            int replyLength = (head[1] << 8) + head[0];

                            byte[] receiveBuffer = new byte[1024];

                            int length = 0;

                            int count = 0;

                            StringBuilder sb = new StringBuilder();
                            // A stateful Decoder carries a partial UTF-8 sequence from one chunk
                            // to the next. This keeps a multi-byte character split across two
                            // Receive calls from turning into replacement characters.
                            Decoder decoder = Encoding.UTF8.GetDecoder();
                            // count is measured in bytes, not characters, so it can be compared
                            // directly with the announced replyLength.
                            while (count < replyLength)
                            {
                                length = socketManage.getSocket().Receive(receiveBuffer, receiveBuffer.Length, SocketFlags.None);
                                // A Receive of 0 means the peer closed the connection. Breaking
                                // out leaves count short, so the exact-match test fails and the
                                // null result is reported.
                                if (length == 0)
                                {
                                    break;
                                }
                                char[] chars = new char[decoder.GetCharCount(receiveBuffer, 0, length)];
                                decoder.GetChars(receiveBuffer, 0, length, chars, 0);
                                sb.Append(chars);
                                count += length;
                            }

                            // Only an exact byte match counts as a full reply. If more bytes
                            // arrive than were announced, the code also falls through to the null
                            // result.
                            if (count == replyLength)
                            {
                                socket_Complete(new BackObj(device.command, true, sb.ToString()));
                                socketManage.getSocket().Close();
                                return;
                            }
                        }
                        catch (Exception )
                        {
                            // Any exception while reading the body still reports true, with a null
                            // payload. A listener can recognise this failure only by the missing
                            // text.
                            socket_Complete(new BackObj(device.command, true, null));
                            socketManage.getSocket().Close();
                            return;
                        }

                    }
                    // Reached when the echo header does not match or the byte count differs from
                    // the announced length.
                    socket_Complete(new BackObj(device.command, true, null));
                    socketManage.getSocket().Close();
                }
                catch (Exception)
                {
                    socket_Complete(new BackObj(device.command, true, null));
                    socketManage.getSocket().Close();
                }
            }
            else
            {
                // Connect failure reports through the name-first overload with false.
                socket_Complete(new BackObj(  device.name, device.command, false));
            }
          
        }
        #endregion

        #region
        /// 读取蓝牙列表
        public void readBlueTooths(SsdpDevice device)
        {
            this.device = device;
            // No state object is passed; the handler takes everything it needs from the device
            // field.
            ThreadPool.QueueUserWorkItem(readBlueToothsThreadHandler);
        }

        public void connBlueTooth(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(connBlueToothThreadHandler);
        }

        /// <summary>
        /// Asks the device to connect to a Bluetooth target given as text in device.other. The
        /// frame is [total length - 1][0x35][0xA4][command][payload length][UTF-8 payload]. If
        /// other is "abc", the frame is 8 bytes, byte 0 is 7 and byte 4 is 3.
        /// </summary>
        private void connBlueToothThreadHandler(object data)
        {
            socketManage = new SocketManage();
            // On connect failure the socket held by SocketManage is closed and false is reported
            // before anything is sent.
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.connBluetooth, false));
                return;
            }


            byte[] otherByte = Encoding.UTF8.GetBytes(device.other);

            byte[] sendByte = new byte[otherByte.Length + 5];
            byte[] receiveByte = new byte[3];

            // Both length bytes are cast to byte, which keeps only the low 8 bits. A 300-byte
            // payload would be announced as 44.
            sendByte[0] = (byte)(sendByte.Length - 1);
            sendByte[1] = 0x35;
            sendByte[2] = 0xA4;
            sendByte[3] = Commands.connBluetooth;
            sendByte[4] = (byte)otherByte.Length;
            Array.Copy(otherByte, 0, sendByte, 5, otherByte.Length);

            try
            {
                socketManage.getSocket().Send(sendByte, sendByte.Length, SocketFlags.None);
                // A single three-byte reply is expected. Send and receive errors are handled
                // together by the catch below.
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
            }
            catch
            {
                socketManage.getSocket().Close();

                socket_Complete(new BackObj(Commands.connBluetooth, false));
                return;
            }
            // Success requires the echo to repeat the fixed pair and this same command byte. Any
            // other three bytes, including the zeros left when nothing arrives, count as failure.
            if (receiveByte[0] == 0x35 && receiveByte[1] == 0xA4 && receiveByte[2] == Commands.connBluetooth)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.connBluetooth, true));
                return;
            }
           
            socketManage.getSocket().Close();
            socket_Complete(new BackObj(Commands.connBluetooth, false));
        }

        public void modifyConnectPassword(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(modifyConnectPasswordThreadHandler);
        }

        /// <summary>
        /// Same frame layout and echo check as connBlueToothThreadHandler. Only the command byte
        /// differs, and the new value is taken from device.other.
        /// </summary>
        private void modifyConnectPasswordThreadHandler(object data)
        {
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.modifyConnectPwd, false));
                return;
            }


            byte[] otherByte = Encoding.UTF8.GetBytes(device.other);

            byte[] sendByte = new byte[otherByte.Length + 5];
            byte[] receiveByte = new byte[3];

            // As in the Bluetooth frame, the first byte is the frame length minus one and the
            // payload length is truncated to a single byte.
            sendByte[0] = (byte)(sendByte.Length - 1);
            sendByte[1] = 0x35;
            sendByte[2] = 0xA4;
            sendByte[3] = Commands.modifyConnectPwd;
            sendByte[4] = (byte)otherByte.Length;
            Array.Copy(otherByte, 0, sendByte, 5, otherByte.Length);

            try
            {
                socketManage.getSocket().Send(sendByte, sendByte.Length, SocketFlags.None);
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
            }
            catch
            {
                socketManage.getSocket().Close();

                socket_Complete(new BackObj(Commands.modifyConnectPwd, false));
                return;
            }
            if (receiveByte[0] == 0x35 && receiveByte[1] == 0xA4 && receiveByte[2] == Commands.modifyConnectPwd)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.modifyConnectPwd, true));
                return;
            }

            socketManage.getSocket().Close();
            socket_Complete(new BackObj(Commands.modifyConnectPwd, false));
        }

        /// 读取蓝牙列表（线程处理程序）
        private void readBlueToothsThreadHandler(object data)
        {
            // Reads the Bluetooth list in three steps. First the rBluetooths command is sent
            // through sendCommand and echoed. Then a 4-byte big-endian length arrives. Finally
            // that many bytes of JSON are read and deserialized into a List<BtInfo>.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rBluetooths, false));
                return;
            }
            // sendCommand sends a value of 0 here and waits for the three-byte echo before the
            // length is read.
            if (!sendCommand(Commands.rBluetooths))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rBluetooths, false));
                return;
            }

            byte[] receiveByte = new byte[4];
            try
            {
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                // Big-endian: the bytes 00 00 01 2C give 300. A first byte of 0x80 or more makes
                // the int negative, which the check below handles the same way as zero.
                int dataLength = (receiveByte[0] << 24) + (receiveByte[1] << 16) + (receiveByte[2] << 8) + receiveByte[3];

                // A zero or negative length is reported as success with no list attached.
                if (dataLength <= 0)
                {
                    socketManage.getSocket().Close();
                    socket_Complete(new BackObj(Commands.rBluetooths, true));
                    return;
                }

                receiveByte = new byte[dataLength];
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);

                // A deserialization error lands in the catch and is reported as false.
                List<BtInfo> blueTooths = JsonConvert.DeserializeObject<List<BtInfo>>(Encoding.UTF8.GetString(receiveByte));

                socketManage.getSocket().Close();

                socket_Complete(new BackObj(Commands.rBluetooths, true, blueTooths));
            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rBluetooths, false));
            }
        }
        #endregion

        #region
        /// 重启
        public void restart(SsdpDevice device)
        {
            this.device = device;
            // restart, resetConnectPwd and the other Command-based entries all go through
            // singleNormalThreadHandler. That handler sends one sendCommand frame and treats the
            // echo as success.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.restart));
        }

        /// 重置连接密码
        public void resetConnectPwd(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.resetConnectPwd));
        }

        /// 切换播放间隔
        public void switchPlayGap(SsdpDevice device)
        {
            this.device = device;
            // Convert.ToUInt16 throws an OverflowException on the calling thread if positionX is
            // outside 0 to 65535. In that case nothing is queued. The same holds for every entry
            // below that converts positionX.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setPlayGap, Convert.ToUInt16(device.positionX)));
        }
        
        /// 调整方向
        public void switchRotateSpeed(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setRotateSpeed, Convert.ToUInt16(device.positionX)));
        }

        /// 删除指定的播放列表
        public void deleteIndexList(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.dIndexList, Convert.ToUInt16(device.positionX)));
        }

        /// 设置播放列表
        public void setListUse(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setUsingList, Convert.ToUInt16(device.positionX)));
        }

        /// 读取当前播放列表索引
        public void readUsingListIndex(SsdpDevice device)
        {
            this.device = device;
            // The value 0x0200 selects a numeric reply in readUsingIndexHandler. It is boxed as
            // Int16 and converted back to ushort there.
            ThreadPool.QueueUserWorkItem(readUsingIndexHandler, Convert.ToInt16(0x0200));
        }

        /// 读取当前播放列表名
        public void readUsingListName(SsdpDevice device)
        {
            this.device = device;
            // The value 0x0300 makes readUsingIndexHandler read a text name whose length comes in
            // the first reply.
            ThreadPool.QueueUserWorkItem(readUsingIndexHandler, Convert.ToInt16(0x0300));
        }

        /// <summary>
        /// Sends rIndex with the selector value and reads a two-byte big-endian number. For
        /// selector 0x0200 (or 0) that number is the result. For 0x0300 it is the byte length of a
        /// UTF-8 name that is read next. Every exit closes the socket and sets deviceName on the
        /// report when a device is present.
        /// </summary>
        private void readUsingIndexHandler(object data)
        {
            ushort index = Convert.ToUInt16(data);
          
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name,device.ip))
            {
                socketManage.getSocket().Close();

               BackObj backObj = new BackObj(Commands.rIndex, false);
                // deviceName is copied onto each report so listeners can tell which device
                // answered.
                if (device!=null)
                {
                    backObj.deviceName = device.name;
                }
                socket_Complete(backObj);
                return;
            }
            if (!sendCommand(Commands.rIndex, index))
            {
                socketManage.getSocket().Close();

                BackObj backObj = new BackObj(Commands.rIndex, false);
                if (device != null)
                {
                    backObj.deviceName = device.name;
                }
                socket_Complete(backObj);
                return;
            }

            byte[] receiveByte = new byte[2];
            try
            {
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                // Big-endian: the bytes 00 05 give 5.
                int value = receiveByte[1] + (receiveByte[0] << 8);

                // Selector 0 is treated like 0x0200 and returns the number itself.
                if (index == 0x0200||index==0)
                {
                    socketManage.getSocket().Close();
                    BackObj backObj = new BackObj(Commands.rIndex, true, value);
                    if (device != null)
                    {
                        backObj.deviceName = device.name;
                    }
                    socket_Complete(backObj);
                }
                else if (index == 0x0300)
                {
                    // The number read first is used as the byte count of the name. A value of 5
                    // reads exactly 5 more bytes.
                    receiveByte = new byte[value];
                    socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);

                    string result = Encoding.UTF8.GetString(receiveByte);

                    socketManage.getSocket().Close();
                    BackObj backObj = new BackObj(Commands.rIndex, true, result);
                    if (device != null)
                    {
                        backObj.deviceName = device.name;
                    }
                    socket_Complete(backObj);
                }
                else
                {
                    // Any other selector gets false, even though the device echoed the command.
                    socketManage.getSocket().Close();
                    BackObj backObj = new BackObj(Commands.rIndex, false);
                    if (device != null)
                    {
                        backObj.deviceName = device.name;
                    }
                    socket_Complete(backObj);
                }
              
            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                BackObj backObj = new BackObj(Commands.rIndex, false);
                if (device != null)
                {
                    backObj.deviceName = device.name;
                }
                socket_Complete(backObj);
            }
        }

        #endregion
        #region
        /// 发送文件
        public void sendFile(UploadObject data, SsdpDevice device)
        {
            this.device = device;
            // The UploadObject travels as state. Only its first path is uploaded by
            // sendFileThreadHandler.
            ThreadPool.QueueUserWorkItem(sendFileThreadHandler, data);
        }
        #endregion

        #region
        /// 设置双遮罩
        public void setUnionMask(SsdpDevice device)
        {
            this.device = device;
            // Queues the combined-mask computation directly, using whatever moveX and moveY values
            // the device and its neighbours already hold.
            ThreadPool.QueueUserWorkItem(setMaskThreadHandler);
        }

        /// 设置反映式
        public void openReversible(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(openReversibleThreadHandler);
        }

        /// <summary>
        /// Handles one socket_Complete result. On a successful rMask it copies moveX, moveY and
        /// angle from the attached Configs into the fields. It then detaches itself and queues
        /// setMaskThreadHandler, which runs whatever the result was.
        /// </summary>
        private void setUnionMaskCallback(BackObj backObj)
        {
            if (backObj.result&&backObj.command==Commands.rMask)
            {
                // others carries the Configs built by readMaskConfigThreadHandler.
                Configs config = (Configs)backObj.others;

                moveX = config.moveX;
                moveY = config.moveY;
                angle = config.angle;

            }

            // Detaching before queuing means later socket_Complete results, including the one the
            // mask handler raises next, no longer reach this method.
            socket_Complete -= setUnionMaskCallback;

            ThreadPool.QueueUserWorkItem(setMaskThreadHandler);
        }

        /// 打开双遮罩
        public void openUnionMask(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(openMaskThreadHandler);
        }

        /// 重置配置
        public void reset(SsdpDevice device)
        {
            this.device = device;
            // The queued handler sends the mask command with value 0 but reports
            // Commands.resetConfig.
            ThreadPool.QueueUserWorkItem(resetConfigThreadHandler);
        }
        #endregion

        #region
        /// 清空文件
        public void clearAll(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.clear));
        }

        /// 清空视频
        public void clearAllVideo(SsdpDevice device)
        {
            this.device = device;
            // Value 0x0100 + positionX puts 1 in the high byte and the index in the low byte.
            // positionX 3 gives 0x0103, sent as 01 03. clearAll sends the same command through the
            // plain Command constructor.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.clear, Convert.ToUInt16(0x0100 + device.positionX)));
        }

        /// 删除单视频
        public void deleteVideo(SsdpDevice device)
        {
            this.device = device;

            // This single-video delete sends positionX alone, with high byte 0. deleteRealVideo
            // below sets the high byte to 1.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.delete, Convert.ToUInt16(device.positionX)));
        }

        /// 删除实体视频
        public void deleteRealVideo(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.delete, Convert.ToUInt16(0x0100 + device.positionX)));
        }
        #endregion
        #region
        /// 图标白平衡
        public void setWhite(SsdpDevice device)
        {
            this.device = device;
            // setWhite sends 1 and setNotWhite sends 0 with the same command byte.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.white, Convert.ToUInt16(1)));
        }

        /// 取消白平衡
        public void setNotWhite(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.white, Convert.ToUInt16(0)));
        }

        /// 播放
        public void playIndex(SsdpDevice device)
        {
            this.device = device;
            // In this entry and the setters below, positionX carries the 16-bit value for the
            // command, whatever that value means for the command.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.playIndex, Convert.ToUInt16(device.positionX)));
        }

        /// 亮度设置
        public void setLight(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.light, Convert.ToUInt16(device.positionX)));
        }

        /// 音量设置
        public void setVolume(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.volume, Convert.ToUInt16(device.positionX)));
        }

        /// 角度设置
        public void setAngle(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.angle, Convert.ToUInt16(device.positionX)));
        }

        /// 蓝牙设置
        public void setBluetooth(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.bluetooth, Convert.ToUInt16(device.positionX)));
        }

        /// 上电播放设置
        public void setAutoPlay(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.autoStart, Convert.ToUInt16(device.positionX)));
        }

        /// 呼吸设置
        public void setBreath(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.breath, Convert.ToUInt16(device.positionX)));
        }


        /// 远程云
        public void setRemote(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setRemote, Convert.ToUInt16(device.positionX)));
        }

        /// 马达润和
        public void setSafe(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setSafe, Convert.ToUInt16(device.positionX)));
        }

        /// 设置4G云
        public void setHotspot(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setHotspot, Convert.ToUInt16(device.positionX)));
        }

        /// 设置4G网络
        public void set4G(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.set4G, Convert.ToUInt16(device.positionX)));
        }


        /// 设置云服务
        public void setService(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.setServer, Convert.ToUInt16(device.positionX)));
        }

        /// 设置3d 视频模型
        public void set3VideoModel(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.set3Model, Convert.ToUInt16(device.positionX)));
        }

        /// <summary>
        /// General form of the setters above: any command byte and value go through the same
        /// one-frame, echo-checked path.
        /// </summary>
        public void normalSet(SsdpDevice device,byte command,ushort value)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(command, value));
        }

        #endregion

        #region

        /// 切换到AP
        public void toAp(SsdpDevice device)
        {
            this.device = device;
            // Switching to AP mode is a bare onWifi command. Switching back to STA needs the SSID
            // and password frame built by connWifiThreadHandler.
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.onWifi));
        }

        /// 切换到STA
        public void toSta(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(connWifiThreadHandler);
        }

        /// 设置时间
        public void openTime(SsdpDevice device)
        {
            this.device = device;
            // The queued handler takes the open and close times from device.other as "open,close"
            // and sends the current local time with them.
            ThreadPool.QueueUserWorkItem(setTimeThreadHandler);
        }

        /// 关闭时间
        public void closeTime(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.offTime));
        }

        /// 开启
        public void start(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.start));
        }

        /// 停止
        public void stop(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.stop));
        }

        /// 暂停
        public void pause(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.pause));
        }

        /// 取消暂停
        public void unpause(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(singleNormalThreadHandler, new Command(Commands.unPause));
        }
        #endregion
        #region 同步从灯柱读取
        /// 读取播放列表
        public void readList(SsdpDevice device)
        {
            this.device = device;
            // Value 0 leaves 0 in the high byte. receiveFileListCallBack takes the list type from
            // that byte when it chooses a parser.
            ThreadPool.QueueUserWorkItem(readListThreadHandler, 0);
        }
        /// 读取指定播放列表
        public void readIndexList(SsdpDevice device)
        {
            this.device = device;
            // High byte is the list type and low byte is positionX truncated to a byte. positionX
            // 2 with type t gives (t << 8) + 2. Convert.ToInt16 throws if the result exceeds
            // 32767.
            ThreadPool.QueueUserWorkItem(readListThreadHandler, Convert.ToInt16((ListTypes.indexList << 8) + (byte)device.positionX));
        }

        /// 读取播放列表的播放列表
        public void readListList(SsdpDevice device)
        {
            this.device = device;
            // Type in the high byte and 0 in the low byte. The same pattern is used for the video
            // list below.
            ThreadPool.QueueUserWorkItem(readListThreadHandler, Convert.ToInt16(ListTypes.listList << 8));
        }

        /// 读取视频列表
        public void readVideoList(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(readListThreadHandler, Convert.ToInt16(ListTypes.videoList << 8));
        }


        #endregion

        #region
        /// 读取配置
        public void readConfig(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(readConfigThreadHandler);
        }

        /// 读取遮罩配置
        public void readMaskConfig(SsdpDevice device)
        {
            this.device = device;
            ThreadPool.QueueUserWorkItem(readMaskConfigThreadHandler);
        }


        /// 连接无线
        private void connWifiThreadHandler(object data)
        {
            // Connects the device to a wireless network. device.other must contain a space: the
            // first token is sent as the SSID and the second as the password, and anything after a
            // further space is not sent.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.connWlan, false));
                return;
            }
            string[] strs = device.other.Split(' ');
            byte[] ssidByte = Encoding.UTF8.GetBytes(strs[0]);
            byte[] pwdByte = Encoding.UTF8.GetBytes(strs[1]);

            // Frame layout: [total - 1][0x35][0xA4][command][SSID length][password
            // length][SSID][password]. For "home pass123" the frame is 6 + 4 + 7 = 17 bytes, so
            // byte 0 is 16.
            byte[] sendByte = new byte[ssidByte.Length + pwdByte.Length + 6];
            byte[] receiveByte = new byte[3];

            sendByte[0] = (byte)(sendByte.Length - 1);
            sendByte[1] = 0x35;
            sendByte[2] = 0xA4;
            sendByte[3] = Commands.connWlan;
            sendByte[4] = (byte)ssidByte.Length;
            sendByte[5] = (byte)pwdByte.Length;
            Array.Copy(ssidByte, 0, sendByte, 6, ssidByte.Length);
            // The password starts right after the SSID, at offset 6 plus the SSID length.
            Array.Copy(pwdByte, 0, sendByte, 6 + ssidByte.Length, pwdByte.Length);

            try
            {
                socketManage.getSocket().Send(sendByte, sendByte.Length, SocketFlags.None);
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
            }
            catch
            {
                socketManage.getSocket().Close();

                socket_Complete(new BackObj(Commands.connWlan, false));
                return;
            }
            // As with the other text frames, only the exact three-byte echo counts as success.
            if (receiveByte[0] == 0x35 && receiveByte[1] == 0xA4 && receiveByte[2] == Commands.connWlan)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.connWlan, true));
                return;
            }
          
            socketManage.getSocket().Close();
            socket_Complete(new BackObj(Commands.connWlan, false));
        }

        /// 设置时间
        private void setTimeThreadHandler(object data)
        {
            // Sends the current time together with open and close times in one frame. Layout:
            // [total - 1][0x35][0xA4][command][now length][open length][close length], followed by
            // the three ASCII strings in that order.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.onTime, false));
                return;
            }
            // The fixed format always produces 19 characters, so nowLength is 19.
            string nowStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            byte nowLength = (byte)nowStr.Length;
            Console.WriteLine("当前时间:" + nowStr);


            // device.other must hold "open,close". Without a comma, strs[1] throws before anything
            // is sent.
            string[] strs = device.other.Split(',');

            string openStr = strs[0];
            string closeStr = strs[1];
            // Lengths are counted in characters and the bytes come from Encoding.ASCII. For ASCII
            // text each character is one byte, so the counts match the copied bytes.
            byte  openLength = (byte)openStr.Length;
            byte closeLength = (byte)closeStr.Length;

            // With 8-character open and close strings, the buffer is 19 + 8 + 8 + 7 = 42 bytes and
            // byte 0 is 41.
            byte[] sendByte = new byte[nowLength + openLength + closeLength + 7];
            byte[] receiveByte = new byte[3];

            sendByte[0] = (byte)(nowLength + openLength + closeLength + 6);
            sendByte[1] = 0x35;
            sendByte[2] = 0xA4;
            sendByte[3] = Commands.onTime;

            sendByte[4] = nowLength;
            sendByte[5] = openLength;
            sendByte[6] = closeLength;
            Array.Copy(Encoding.ASCII.GetBytes(nowStr), 0, sendByte, 7, nowLength);
            Array.Copy(Encoding.ASCII.GetBytes(openStr), 0, sendByte, 7 + nowLength, openLength);
            Array.Copy(Encoding.ASCII.GetBytes(closeStr), 0, sendByte, 7 + nowLength + openLength, closeLength);

            try
            {
                socketManage.getSocket().Send(sendByte, sendByte.Length, SocketFlags.None);
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
            }
            catch
            {
                socketManage.getSocket().Close();

                socket_Complete(new BackObj(Commands.onTime, false));
                return;
            }
            if (receiveByte[0] == 0x35 && receiveByte[1] == 0xA4 && receiveByte[2] == Commands.onTime)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.onTime, true));
                return;
            }
           
            socketManage.getSocket().Close();
            socket_Complete(new BackObj(Commands.onTime, false));
        }

        /// 读取遮罩配置
        private void readMaskConfigThreadHandler(object data)
        {
            // Reads the mask configuration. After the rMask echo, one length byte arrives, then at
            // least 23 bytes of fields. Each field is decoded big-endian where it spans two bytes
            // and forced into a fixed range, with a fallback default when it is out of range.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rMask, false));
                return;
            }
            if (!sendCommand(Commands.rMask))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rMask, false));
                return;
            }

            Configs maskConfig = new Configs();
            try
            {
                byte[] lengthByte = new byte[1];
                socketManage.getSocket().Receive(lengthByte, lengthByte.Length, SocketFlags.None);
                int length = lengthByte[0];

                // A block shorter than 23 bytes is reported as success with no Configs attached.
                // The announced bytes are not read.
                if (length < 23)
                {
                    socketManage.getSocket().Close();
                    socket_Complete(new BackObj(Commands.rMask, true));
                    return;
                }
                byte[] receiveByte = new byte[length];
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                // Each move byte is stored minus 128. A raw 128 gives 0, a raw 0 gives -128 and a
                // raw 255 gives 127.
                maskConfig.moveX = receiveByte[0] < 0 || receiveByte[0] > 255 ? 0 : receiveByte[0] - 128;
                maskConfig.moveY = receiveByte[1] < 0 || receiveByte[1] > 255 ? 0 : receiveByte[1] - 128;

                // Mask type must be 0 to 3, otherwise 0. Any nonzero white byte becomes 1.
                maskConfig.maskType = (receiveByte[2] >= 0 && receiveByte[2] <= 3) ? receiveByte[2] : 0;
                maskConfig.isWhite = receiveByte[3] == 0 ? 0 : 1;

                int tempValue = (receiveByte[4] << 8) + receiveByte[5];
                // Radius 0x01 0x2C = 300 is kept. A value above 360 becomes 0.
                maskConfig.radius = tempValue < 0 || tempValue > 360 ? 0 : tempValue;

                maskConfig.coverLong = (receiveByte[6] >= 0 && receiveByte[6] <= 255) ? receiveByte[6] : 0;

                tempValue = (receiveByte[7] << 8) + receiveByte[8];
                // angle1 is kept only in 0 to 512 or 1536 to 2047. A value of 1800 is kept, while
                // 1000 becomes 0.
                maskConfig.angle1 = tempValue > 2047 || (tempValue > 512 && tempValue < 1536) ? 0 : tempValue;

                tempValue = (receiveByte[9] << 8) + receiveByte[10];
                // Each of the four distances must lie in 360 to 1023, otherwise it falls back to
                // 360.
                maskConfig.distance1 = tempValue < 360 || tempValue > 1023 ? 360 : tempValue;

                tempValue = (receiveByte[11] << 8) + receiveByte[12];
                // angle2 is kept in 0 to 1024, otherwise 0.
                maskConfig.angle2 = tempValue < 0 || tempValue > 1024 ? 0 : tempValue;

                tempValue = (receiveByte[13] << 8) + receiveByte[14];
                maskConfig.distance2 = tempValue < 360 || tempValue > 1023 ? 360 : tempValue;

                tempValue = (receiveByte[15] << 8) + receiveByte[16];
                // angle3 is kept in 512 to 1536, otherwise 512. angle4 below is kept in 1024 to
                // 2047, otherwise 1024.
                maskConfig.angle3 = tempValue < 512 || tempValue > 1536 ? 512 : tempValue;

                tempValue = (receiveByte[17] << 8) + receiveByte[18];
                maskConfig.distance3 = tempValue < 360 || tempValue > 1023 ? 360 : tempValue;

                tempValue = (receiveByte[19] << 8) + receiveByte[20];
                maskConfig.angle4 = tempValue < 1024 || tempValue > 2047 ? 1024 : tempValue;

                tempValue = (receiveByte[21] << 8) + receiveByte[22];
                maskConfig.distance4 = tempValue < 360 || tempValue > 1023 ? 360 : tempValue;

                socketManage.getSocket().Close();

                BackObj backObj = new BackObj(Commands.rMask, true, maskConfig);
                if (device != null)
                {
                    backObj.deviceName = device.name;
                }
                socket_Complete(backObj);
            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rMask, false));
            }
        }

        /// 读取配置
        private void readConfigThreadHandler(object data)
        {
            // Reads the main configuration in up to three steps. First comes a fixed 33-byte
            // block, then 6 core bytes. If byte 1 of the first block is at least 10, an extension
            // of (that value - 6) bytes follows. Any exception still reports true with whatever
            // had been filled into config up to that point.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name,device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rConfig, false));
                return;
            }
            if (!sendCommand(Commands.rConfig))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rConfig, false));
                return;
            }

            Configs config = new Configs();
            byte[] receiveByte = new byte[33];
            try
            {
                // Fixed block layout: [0] status, [1] length of the variable part, [2] brightness,
                // [3..4] play index, [6] timer flag, [7..14] a 64-bit big-endian volume, [15]
                // open-time length, [16] close-time length, and from [17] the open and close
                // strings.
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);

                config.status = receiveByte[0];
                config.light = Convert.ToDouble(receiveByte[2]);

                int tempIndex = (receiveByte[3] << 8) + receiveByte[4];
                // A play index of 1000 or more becomes -1. The bytes 03 E8 give 1000 and so -1,
                // while 00 07 give 7.
                tempIndex = tempIndex >= 1000 ? -1 : tempIndex;
                config.playIndex = tempIndex;

                config.isTime = receiveByte[6];

                byte[] totalvolumeByte = new byte[8];
                Array.Copy(receiveByte, 7, totalvolumeByte, 0, 8);
                // Reversing the 8 bytes turns big-endian wire order into the little-endian order
                // BitConverter expects on a little-endian host.
                Array.Reverse(totalvolumeByte);
                config.sdVolume = BitConverter.ToUInt64(totalvolumeByte, 0);

                // Both time strings must be at least 5 characters long. They must also fit in
                // bytes 17 to 32; two 8-character strings fill that space exactly.
                if (receiveByte[15] >= 5 && receiveByte[16] >= 5)
                {
                    try
                    {
                        byte[] openByte = new byte[receiveByte[15]];
                        Array.Copy(receiveByte, 17, openByte, 0, receiveByte[15]);
                        // The device text is parsed and reformatted as HH:mm:ss. If a string
                        // overruns the block or fails to parse, the empty catch leaves both times
                        // unset.
                        config.openTime = DateTime.Parse(Encoding.ASCII.GetString(openByte)).ToString("HH:mm:ss").ToCharArray();

                        byte[] closeByte = new byte[receiveByte[16]];
                        Array.Copy(receiveByte, 17+receiveByte[15], closeByte, 0, receiveByte[16]);
                        config.closeTime = DateTime.Parse(Encoding.ASCII.GetString(closeByte)).ToString("HH:mm:ss").ToCharArray();
                    }
                    catch
                    {
                    }
                   
                }

                int valueLength = receiveByte[1];
                // Any variable-part length above 1 sets hasCloudFunction.
                config.hasCloudFunction = valueLength > 1;




                byte[] coreBytes = new byte[6];
                // The 6 core bytes are always read, even when the variable-part length is smaller
                // than 6.
                socketManage.getSocket().Receive(coreBytes, coreBytes.Length, SocketFlags.None);
                // The angle is big-endian: the bytes 01 2C give 300.
                config.angle = (coreBytes[0] << 8) + coreBytes[1];
                config.volume = coreBytes[2];
                config.breath = coreBytes[3];
                config.blueTooth = coreBytes[4];
                config.autoPlay = coreBytes[5];


                // The variable-part length includes the 6 core bytes. A value of 25 reads 19 more
                // bytes, which is enough for every optional field down to g4.
                if (valueLength >= 10)
                {
                     coreBytes = new byte[valueLength - 6];
                    socketManage.getSocket().Receive(coreBytes, coreBytes.Length, SocketFlags.None);
                    config.baseVersion = coreBytes[0].ToString() + "." + coreBytes[1].ToString();
                    config.coreVersion = coreBytes[2].ToString() + "." + coreBytes[3].ToString();
                    // deviceVersion is taken from the same byte as the second part of coreVersion.
                    config.deviceVersion = coreBytes[3];

                    // Each optional field is read only if the extension is long enough to hold it.
                    // Fields past the end keep their Configs defaults.
                    if (coreBytes.Length >= 6)
                    {
                        config.fpgaVersion = coreBytes[4].ToString() + "." + coreBytes[5].ToString();
                    }
                    if (coreBytes.Length >= 7)
                    {
                        config.mqttType = coreBytes[6];
                    }


                    if (coreBytes.Length >= 8)
                    {
                        config.playGap = coreBytes[7];
                    }
                    if (coreBytes.Length >= 9)
                    {
                        config.currListIndex = coreBytes[8];
                    }

                    if (coreBytes.Length >= 11)
                    {
                        config.rotateSpeed = coreBytes[9];
                        config.remote = coreBytes[10];
                    }

                    if (coreBytes.Length >= 12)
                    {
                        // safe keeps 0 or 1. Any larger byte becomes -1.
                        config.safe = coreBytes[11] <= 1 ? coreBytes[11] : -1;
                    }
                    if (coreBytes.Length >= 13)
                    {
                        config.pause = coreBytes[12];
                    }
                    if (coreBytes.Length >= 15)
                    {
                        // Resolution is a big-endian 16-bit value: the bytes 04 00 give 1024.
                        config.resolution = (coreBytes[13] << 8) + coreBytes[14];
                    }
                    if (coreBytes.Length >= 16)
                    {
                        config.master = coreBytes[15];
                    }
                    if (coreBytes.Length >= 17)
                    {
                        config.ads = coreBytes[16];
                    }
                    if (coreBytes.Length >= 18)
                    {
                        config.hotspot = coreBytes[17];
                    }
                    if (coreBytes.Length >= 19)
                    {
                        config.g4 = coreBytes[18];
                    }
                }




               

                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rConfig, true, config));
            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                // Failure part way through still reports true, with the partially filled config.
                socket_Complete(new BackObj(Commands.rConfig, true, config));
            }

        }

        /// 读取列表
        private void readListThreadHandler(object data)
        {
            // Requests a list whose type sits in the high byte of the value, then reads a 4-byte
            // big-endian size. A positive size hands over to an asynchronous receive chain in
            // receiveFileListCallBack, and this thread returns while the data is still arriving.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectCommand(device.name, device.ip))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rList, false));
                return;
            }
            if (!sendCommand(Commands.rList, Convert.ToUInt16(data)))
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rList, false));
                return;
            }

            byte[] receiveByte = new byte[4];
            try
            {
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                // The bytes 00 00 2E E0 give 12000.
                int dataLength = receiveByte[3] + (receiveByte[2] << 8) + (receiveByte[1] << 16) + (receiveByte[0] << 24);
                if (dataLength > 0)
                {
                    ReceiveObj receiveObj = new ReceiveObj();
                    receiveObj.totalSize = dataLength;
                    // Index 1 of the little-endian bytes is the high byte. 0x0302 becomes 02 03,
                    // so the type is 3.
                    receiveObj.type = BitConverter.GetBytes(Convert.ToUInt16(data))[1];
                    // The ReceiveObj carries the buffer, decoder, text builder and byte counts
                    // from one callback to the next.
                    socketManage.getSocket().BeginReceive(receiveObj.buffer, 0, receiveObj.buffer.Length, SocketFlags.None, receiveFileListCallBack, receiveObj);

                }
                else
                {
                    socketManage.getSocket().Close();

                    
                    // A size of zero or less is reported as success with an empty list.
                    BackObj backObj = new BackObj(Commands.rList, true, new List<PlayListItem>());
                    if (device != null)
                    {
                        backObj.deviceName = device.name;
                    }
                    socket_Complete(backObj);
                }
            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rList, false));
            }
        }

        /// <summary>
        /// Runs once for each completed receive. It decodes the chunk, adds it to the running byte
        /// count and reports the percentage. It re-arms itself until the announced total has
        /// arrived, then parses the text into PlayListItems according to the list type.
        /// </summary>
        private void receiveFileListCallBack(IAsyncResult ar)
        {
            try
            {
                ReceiveObj receiveObj = (ReceiveObj)ar.AsyncState;
                // EndReceive returns 0 when the peer has closed the connection, which is handled
                // as failure below.
                int length = socketManage.getSocket().EndReceive(ar);

                receiveObj.received += length;
                if (length > 0)
                {

                    char[] result = new char[receiveObj.decoder.GetCharCount(receiveObj.buffer, 0, length)];
                    receiveObj.decoder.GetChars(receiveObj.buffer, 0, length, result, 0);
                    receiveObj.result.Append(result);

                    // The long multiply avoids int overflow on large lists. 3000 of 12000 bytes
                    // reports 25.
                    progress_Change(new BackObj(Commands.rList, (int)(receiveObj.received * 100L / receiveObj.totalSize)));


                }
                else
                {
                    socketManage.getSocket().Close();
                    socket_Complete(new BackObj(Commands.rList, false));
                    return;
                }
                // received can exceed totalSize if the device sends extra bytes. That also ends
                // the loop.
                if (receiveObj.totalSize > receiveObj.received)
                {

                    socketManage.getSocket().BeginReceive(receiveObj.buffer, 0, receiveObj.buffer.Length, SocketFlags.None, receiveFileListCallBack, receiveObj);
                }
                else
                {
                    List<PlayListItem> resultList = null;
                    // Play and index lists use the comma format, and video and list-of-lists use
                    // the semicolon format. Any other type is reported as success with a null
                    // list.
                    if (receiveObj.type == ListTypes.playList || receiveObj.type == ListTypes.indexList)
                    {
                        resultList = parsePlayList(receiveObj.result.ToString());
                    }
                    else if (receiveObj.type == ListTypes.videoList || receiveObj.type == ListTypes.listList)
                    {
                        resultList = parseVideoList(receiveObj.result.ToString());
                    }

                    socketManage.getSocket().Close();
                    
                    BackObj backObj = new BackObj(Commands.rList, true, resultList);
                    if (device != null)
                    {
                        backObj.deviceName = device.name;
                    }
                    socket_Complete(backObj);
                }

            }
            catch (Exception)
            {
                socketManage.getSocket().Close();
                socket_Complete(new BackObj(Commands.rList, false));
            }

        }

        /// <summary>
        /// Splits on '\r' and '\n' separately and drops empty entries, so CRLF and LF text both
        /// work and blank lines vanish. Each line is "name;size" with the size optional.
        /// "a.mp4;1024\r\nb.mp4" gives two items, the second without a size.
        /// </summary>
        private List<PlayListItem> parseVideoList(String listStr)
        {
            string[] strs = listStr.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            List<PlayListItem> itemList = new List<PlayListItem>();

            foreach (string s in strs)
            {
                string[] values = s.Split(';');
                PlayListItem item = new PlayListItem();
                item.name = values[0];

                if (values.Length >= 2)
                {
                    item.size = values[1];
                }

                // Video entries always get times set to 1 and are not marked as showing.
                item.times = 1;
                item.isShowing = false;
                itemList.Add(item);
            }


            return itemList;
        }

        /// <summary>
        /// Each line is "name,size,times[,id,...]". Lines with fewer than 3 fields are skipped.
        /// </summary>
        private List<PlayListItem> parsePlayList(String listStr)
        {
            string[] strs = listStr.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            List<PlayListItem> itemList = new List<PlayListItem>();

            foreach (string s in strs)
            {
                string[] values = s.Split(',');
                if (values.Length >= 3)
                {
                    PlayListItem item = new PlayListItem();
                    item.name = values[0];
                    item.size = values[1];
                    try
                    {
                        item.times = Convert.ToInt32(values[2]);
                        // The id is read only when there are at least 5 fields. "v.mp4,2048,3,7,x"
                        // sets id 7, but "v.mp4,2048,3,7" does not.
                        if (values.Length >= 5)
                        {
                            item.id = Convert.ToInt32(values[3]);
                        }

                    }
                    catch { }
                    item.isShowing = false;
                    itemList.Add(item);
                }

            }


            return itemList;
        }

        #endregion
        #region 
       

       

        /// 单条命令
        private void singleNormalThreadHandler(object data)
        {
            // Because && stops early, a failed connect never sends anything. Both outcomes close
            // the socket through socketSuccess or socketFailed.
            Command command = (Command)data;
            socketManage = new SocketManage();
            if (socketManage.syncConnectCommand(device.name, device.ip) && sendCommand(command.command , command.data))
            {
                socketSuccess(command.command);
            }
            else
            {
                socketFailed(command.command);
            }
        }


        /// 重置配置
        private void resetConfigThreadHandler(object data)
        {
            socketManage = new SocketManage();
            // The command actually sent is mask 0. The report carries resetConfig so listeners
            // match it to the reset call.
            if (socketManage.syncConnectCommand(device.name, device.ip) && sendCommand(Commands.mask, Convert.ToUInt16(0)))
            {
                socketSuccess(Commands.resetConfig);
            }
            else
            {
                socketFailed(Commands.resetConfig);
            }
        }

        
        /// 设置老的遮罩
        private void setOldMaskThreadHandler(object data)
        {
            // Builds a grid-based mask. A top device gets mask mode 1 plus short and long values.
            // Any other device gets mode 2 plus four side angles and distances. A side with a grid
            // neighbour gets baseDistance and a side without one gets 1023.
            socketManage = new SocketManage();
            if (socketManage.syncConnectCommand(device.name, device.ip))
            {
                // Diameter 720 gives (int)(360 * 1.414) + 1 = 509 + 1 = 510.
                int baseDistance = (int)((DeviceInfo.getDeviceInfo(device.name).diameter / 2) * 1.414) + 1;

                int longValue = 333;
                int shortValue = 30;
                if (device.name.Contains("78H"))
                {
                    baseDistance = 700;
                    longValue = 350;
                    shortValue = 50;
                }


                // The device's wifi string must have at least three '_' segments, and the third
                // must be at least 5 characters long. Otherwise Split or Substring throws.
                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65X") && DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[2].Substring(0, 5).Contains("5002"))
                {
                    if (device.isTop)
                    {
                        longValue = 325;
                    }
                    else
                    {
                        longValue = 333;
                    }
                    shortValue = 50;
                }

                if (device.isTop)
                {
                    if (sendCommand(Commands.mask, Convert.ToUInt16(1))
                        && sendCommand(Commands.maskShort,Convert.ToUInt16(shortValue))
                    && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }
                }
                else
                {
                    int rightdistance = 1023, topdistance = 1023, leftdistance = 1023, bottomdistance = 1023;
                    // positionX is compared with row and positionY with column. At positionX 1 and
                    // positionY 1 in a 2 x 2 grid, right and bottom get baseDistance, while top
                    // and left stay 1023.
                    if (device.positionY < device.column)
                    {
                        rightdistance = baseDistance;
                    }
                    if (device.positionX > 1)
                    {
                        topdistance = baseDistance;
                    }
                    if (device.positionY > 1)
                    {
                        leftdistance = baseDistance;
                    }
                    if (device.positionX < device.row)
                    {
                        bottomdistance = baseDistance;
                    }
                    // The commands go out one after another, each waiting for its echo. The first
                    // failure stops the chain and leads to socketFailed. Angles are fixed at 0,
                    // 0x0200, 0x0400 and 0x0600.
                    if (sendCommand(Commands.mask,Convert.ToUInt16(2)) &&
                        sendCommand(Commands.maskShort, Convert.ToUInt16(shortValue))
                    && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue))
                    && sendCommand(Commands.maskRightAngle, Convert.ToUInt16(0))
                    && sendCommand(Commands.maskRightDistance, Convert.ToUInt16(rightdistance))
                    && sendCommand(Commands.maskTopAngle, 0x0200)
                    && sendCommand(Commands.maskTopDistance, Convert.ToUInt16(topdistance))
                    && sendCommand(Commands.maskLeftAngle, 0x0400)
                    && sendCommand(Commands.maskLeftDistance, Convert.ToUInt16(leftdistance))
                    && sendCommand(Commands.maskBottomAngle, 0x0600)
                    && sendCommand(Commands.maskBottomDistance, Convert.ToUInt16(bottomdistance)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }
                }

            }

            socketFailed(Commands.configMasks);
        }

        /// 打开反映式遮罩
        private void openReversibleThreadHandler(object data)
        {
            // Sends the same command sequence as the grid mask, but every side distance stays 1023
            // and only short and long depend on the model.
            socketManage = new SocketManage();
            if (socketManage.syncConnectCommand(device.name, device.ip))
            {
                int longValue = 313;
                int shortValue = 50;
                if (device.name.Contains("78H"))
                {
                    longValue = 350;
                    shortValue = 50;
                }

                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65X") && DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[2].Substring(0, 5).Contains("5002"))
                {
                    if (device.isTop)
                    {
                        longValue = 325;
                    }
                    else
                    {
                        longValue = 333;
                    }
                    shortValue = 50;
                }
                // This check runs after the 65X rule. A wifi string that matches both ends with
                // the 65Q values.
                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65Q"))
                {
                    if (device.isTop)
                    {
                        longValue = 330;
                    }
                    else
                    {
                        longValue = 333;
                    }
                    shortValue = 50;

                }

                if (device.isTop)
                {
                    if (sendCommand(Commands.mask, Convert.ToUInt16(1))
                        && sendCommand(Commands.maskShort, Convert.ToUInt16(shortValue))
                    && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }
                }
                else
                {
                    int rightdistance = 1023, topdistance = 1023, leftdistance = 1023, bottomdistance = 1023;
                    
                    if (sendCommand(Commands.mask, Convert.ToUInt16(2)) &&
                        sendCommand(Commands.maskShort, Convert.ToUInt16(shortValue))
                    && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue))
                    && sendCommand(Commands.maskRightAngle, Convert.ToUInt16(0))
                    && sendCommand(Commands.maskRightDistance, Convert.ToUInt16(rightdistance))
                    && sendCommand(Commands.maskTopAngle, Convert.ToUInt16(0x0200))
                    && sendCommand(Commands.maskTopDistance, Convert.ToUInt16(topdistance))
                    && sendCommand(Commands.maskLeftAngle, Convert.ToUInt16(0x0400))
                    && sendCommand(Commands.maskLeftDistance, Convert.ToUInt16(leftdistance))
                    && sendCommand(Commands.maskBottomAngle, Convert.ToUInt16(0x0600))
                    && sendCommand(Commands.maskBottomDistance, Convert.ToUInt16(bottomdistance)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }
                }

            }

            socketFailed(Commands.configMasks);
        }

        /// 设置组合遮罩
        private void setMaskThreadHandler(object data)
        {
            
            // Computes and sends a combined mask for a non-top device from the moveX and moveY
            // offsets of this device and each neighbour. The model picks realAngle, showDiameter
            // and maxRadius. For each side with a neighbour, the gap adjusts baseDistance and the
            // cross-axis offset sets an angle around that side's base value (1024 left, 2048 or 0
            // right, 512 top, 1536 bottom).
            socketManage = new SocketManage();
            bool scaleDistances = false;
            double realAngle = 463;
            int showDiameter = 1024;
            double maxRadius = 650;
            // Model checks run in order and the first match wins. 65X and 65Q are the only models
            // that scale distances back down by realRatio.
            if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65X")|| DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65Q"))
            {
                realAngle = 463;
                showDiameter = 1024;
                maxRadius = 650;
                scaleDistances = true;
            }
            else if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("60H"))
            {
                realAngle = 414;
                showDiameter = 720;
                maxRadius = 580;
            }
            else if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("78H"))
            {
                realAngle = 552;
                showDiameter = 960;
                maxRadius = 780;
            }
            else  if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65H"))
            {
                realAngle = 463;
                showDiameter = 720;
                maxRadius = 650;
            }
            else if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("50X"))
            {
                realAngle = 330;
                showDiameter = 720;
                maxRadius = 460;
            }
            else
            {
                // An unmatched model keeps the 65X numbers but does not scale distances.
                scaleDistances = false;
            }

            if (socketManage.syncConnectCommand(device.name, device.ip))
            {
                // 65X: (463 / 650) * 1024 = 729. 60H: 414 / 580 * 720 = 513. 78H: 552 / 780 * 960
                // = 679. 65H: 512. 50X: 516.
                int baseDistance = (int)((realAngle/maxRadius) * showDiameter);
                // Gives 1.4222 when showDiameter is 1024, 1.3333 when it is 960, and 1 when it is
                // 720.
                double realRatio = (showDiameter * 1.0f) / 720;

                int longValue = 313;
                int shortValue = 50;
                if (device.name.Contains("78H"))
                {
                    longValue = 350;
                    shortValue = 50;
                }

                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65X") && DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[2].Substring(0, 5).Contains("5002"))
                {
                    if (device.isTop)
                    {
                        longValue = 325;
                    }
                    else
                    {
                        longValue = 333;
                    }
                    shortValue = 50;
                }
                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[1].Contains("65Q"))
                {
                    if (device.isTop)
                    {
                        longValue = 330;
                    }
                    else
                    {
                        longValue = 333;
                    }
                    shortValue = 50;

                }

                int maskMode = device.isTop ? 1 : 2;

                // This rule is checked last and does not depend on the model. Any third wifi
                // segment containing "5002" overrides the earlier values with long 300 and short
                // 90.
                if (DeviceInfo.getDeviceInfo(device.name).wifi.Split('_')[2].Substring(0, 5).Contains("5002"))
                {
                    longValue = 300;
                    shortValue = 90;
                }

                if (device.isTop)
                {
                    if (sendCommand(Commands.mask, Convert.ToUInt16(maskMode))
                        && sendCommand(Commands.maskShort, Convert.ToUInt16(shortValue))
                    && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }
                }
                else
                {
                    // Sides without a neighbour keep distance 1023 and angle 0.
                    int rightdistance = 1023, topdistance = 1023, leftdistance = 1023, bottomdistance = 1023;

                    int rightangle = 0, topangle = 0, leftangle = 0, bottomAngle = 0;






                    if (device.leftDevice != null)
                    {

                        SsdpDevice leftdevice = device.leftDevice;

                        double xx1 = leftdevice.moveX;
                        double yy1 = leftdevice.moveY;
                        double xx2 = device.moveX;
                        double yy2 = device.moveY;
                        

                        // Left distance is baseDistance minus (xx1 - xx2) * realRatio when the
                        // neighbour's moveX is at least 0 and this device's is at most 0. Every
                        // other case adds |xx1 - xx2| * realRatio. With 65X values, xx1 = 10 and
                        // xx2 = -5 give 729 - 21 = 708; xx1 = -10 and xx2 = -5 give 729 + 7 = 736.
                        if (xx2 <= 0)
                        {
                            if (xx1 >= 0)
                            {
                                double ax1 = Math.Abs(xx1) + Math.Abs(xx2);
                                leftdistance = baseDistance - (int)((ax1) * realRatio);
                            }
                            else
                            {
                                double absX1 = Math.Abs(xx2);
                                double absX2 = Math.Abs(xx1);
                                if (absX2 > absX1)
                                {
                                    double x2 = absX2 - absX1;
                                    leftdistance = (int)(x2 * realRatio) + baseDistance;
                                }
                                else
                                {
                                    double x1 = absX1 - absX2;
                                    leftdistance = (int)(x1 * realRatio) + baseDistance;
                                }
                            }
                        }
                        else
                        {
                            if (xx1 >= 0)
                            {
                                if (xx1 > xx2)
                                {
                                    double x2 = xx1 - xx2;
                                    leftdistance = (int)(x2 * realRatio) + baseDistance;
                                }
                                else
                                {
                                    double x1 = xx2 - xx1;
                                    leftdistance = (int)(x1 * realRatio) + baseDistance;
                                }
                            }
                            else
                            {
                                double xAbs1 = Math.Abs(xx1);

                                double x1 = xx2 + xAbs1;
                                leftdistance = (int)(x1 * realRatio) + baseDistance;
                            }
                        }




                        // All branches reduce to 1024 plus the converted atan of (yy1 - yy2) *
                        // realRatio / leftdistance. With ratio 1, leftdistance 513 and a
                        // difference of 20, atan gives 2.23 degrees, then 12 units, so the angle
                        // is 1036.
                        if (yy2 <= 0)
                        {
                            if (yy1 >= 0)
                            {
                                double yAbs1 = Math.Abs(yy1);

                                double ata2 = Math.Atan(((yAbs1 + Math.Abs(yy2)) * realRatio) / (leftdistance));
                                // Radians divided by pi times 180 give degrees, and multiplying by
                                // 5.688889 makes 90 degrees equal 512 units. The (int) cast
                                // truncates toward zero.
                                leftangle = 1024 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(yy2);
                                double yAbs2 = Math.Abs(yy1);
                                if (yAbs2 > yAbs1)
                                {
                                    double y2 = yAbs2 - yAbs1;

                                    double ata2 = Math.Atan((y2 * realRatio) / (leftdistance));
                                    leftangle = 1024 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yAbs1 - yAbs2;
                                    double ata1 = Math.Atan((y1 * realRatio) / (leftdistance));
                                    leftangle = 1024 + (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                        }
                        else
                        {
                            if (yy1 >= 0)
                            {
                                if (yy1 > yy2)
                                {
                                    double y2 = yy1 - yy2;
                                    double ata2 = Math.Atan((y2 * realRatio) / (leftdistance));
                                    leftangle = 1024 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yy2 - yy1;
                                    double ata1 = Math.Atan((y1 * realRatio) / (leftdistance));
                                    leftangle = 1024 - (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(yy1);

                                double ata2 = Math.Atan(((yAbs1 + yy2) * realRatio) / (leftdistance));
                                leftangle = 1024 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                        }


                        // The angle is computed from the unscaled distance first. Scaling then
                        // divides the distance, for example 708 / 1.4222 = 497.
                        if( scaleDistances)
                        {
                            leftdistance =(int)( leftdistance / realRatio);
                        }
                    }


                    if (device.rightDevice != null)
                    {


                        SsdpDevice rightDevice = device.rightDevice;

                        double xx1 = rightDevice.moveX;
                        double yy1 = rightDevice.moveY;
                        double xx2 = device.moveX;
                        double yy2 = device.moveY;

                        // Every branch here reduces to baseDistance + (xx1 - xx2) * realRatio,
                        // with truncation applied to the magnitude. A neighbour at 10 and this
                        // device at -5 give 729 + 21 = 750 with 65X values.
                        if (xx2 <= 0)
                        {
                            if (xx1 >= 0)
                            {
                                double ax1 = Math.Abs(xx1) + Math.Abs(xx2);
                                rightdistance = (int)((ax1) * realRatio) + baseDistance;
                            }
                            else
                            {

                                double absX1 = Math.Abs(xx2);
                                double absX2 = Math.Abs(xx1);
                                if (absX2 > absX1)
                                {
                                    double x2 = absX2 - absX1;
                                    rightdistance = baseDistance - (int)(x2 * realRatio);
                                }
                                else
                                {
                                    double x1 = absX1 - absX2;
                                    rightdistance = (int)(x1 * realRatio) + baseDistance;
                                }
                            }
                        }
                        else
                        {
                            if (xx1 >= 0)
                            {
                                if (xx1 > xx2)
                                {
                                    double x2 = Math.Abs(xx1) -Math.Abs(xx2);
                                    rightdistance =(int)( x2* realRatio)+baseDistance;
                                }
                                else
                                {
                                    double x1 = Math.Abs(xx2)- Math.Abs(xx1);
                                    rightdistance = baseDistance - (int)(x1*realRatio);
                                }
                            }
                            else
                            {
                                double xAbs1 = Math.Abs(xx1);
                                double xAbs2 = Math.Abs(xx2);

                                double x1 = xAbs1 + xAbs2;
                                rightdistance = baseDistance -(int)( x1* realRatio);
                            }
                        }




                        // If the neighbour's moveY is larger, the angle is 2048 minus the
                        // converted atan. If it is smaller, the angle is the converted atan
                        // counted up from 0. Equal offsets give 2048 or 0 depending on the branch.
                        if (yy2 <= 0)
                        {
                            if (yy1 >= 0)
                            {
                                double yAbs1 = Math.Abs(yy1);
                                double yAbs2 = Math.Abs(yy2);

                                double ata2 = Math.Atan(((yAbs1+ yAbs2)* realRatio) / (rightdistance));
                                rightangle =2048- (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(yy2);
                                double yAbs2 = Math.Abs(yy1);
                                if (yAbs2 > yAbs1)
                                {
                                    double y2 = yAbs2 - yAbs1;

                                    double ata2 = Math.Atan((y2 * realRatio) / (rightdistance));
                                    rightangle = (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yAbs1 - yAbs2;
                                    double ata1 = Math.Atan((y1 * realRatio) / (rightdistance));
                                    rightangle = 2048 - (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                        }
                        else
                        {
                            if (yy1 >= 0)
                            {
                                if (yy1 > yy2)
                                {
                                    double y2 = yy1 - yy2;
                                    double ata2 = Math.Atan((y2 * realRatio) / (rightdistance));
                                    rightangle = 2048 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yy2 - yy1;
                                    double ata1 = Math.Atan((y1 * realRatio) / (rightdistance));
                                    rightangle = (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(yy1);
                                double yAbs2 = Math.Abs(yy2);

                                double ata2 = Math.Atan(((yAbs1 + yAbs2) * realRatio) / (rightdistance));
                                rightangle = (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                        }


                        if (scaleDistances)
                        {
                            rightdistance = (int)(rightdistance / realRatio);
                        }
                    }


                    if (device.topDevice != null)
                    {
                        

                        SsdpDevice topdevice = device.topDevice;

                        double xx1 = topdevice.moveX;
                        double yy1 = topdevice.moveY;
                        double xx2 = device.moveX;
                        double yy2 = device.moveY;

                        // Every branch reduces to baseDistance - (yy1 - yy2) * realRatio, so a top
                        // neighbour with a larger moveY shortens the distance.
                        if (yy2 <= 0)
                        {
                            if (yy1 >= 0)
                            {
                                double xAbs1 = Math.Abs(yy1) +Math.Abs(yy2);
                                topdistance =baseDistance- (int)((xAbs1) * realRatio);
                            }
                            else
                            {
                                double absX1 = Math.Abs(yy2);
                                double absX2 = Math.Abs(yy1);
                                if (absX2 > absX1)
                                {
                                    double x2 = absX2 - absX1;
                                    topdistance =baseDistance + (int)(x2 * realRatio);
                                }
                                else
                                {
                                    double x1 = absX1 - absX2;
                                    topdistance =baseDistance- (int)(x1 * realRatio);
                                }
                            }
                        }
                        else
                        {
                            if (yy1 >= 0)
                            {
                                if (yy1 > yy2)
                                {
                                    double x2 = Math.Abs(yy1) - Math.Abs(yy2);
                                    topdistance = baseDistance - (int)(x2 * realRatio) ;
                                }
                                else
                                {
                                    double x1 = Math.Abs(yy2) - Math.Abs(yy1);
                                    topdistance =baseDistance+ (int)(x1 * realRatio);
                                }
                            }
                            else
                            {
                                double xAbs1 = Math.Abs(yy1);
                                double xAbs2 = Math.Abs(yy2);

                                double x1 = xAbs1 + xAbs2;
                                topdistance =baseDistance+( int)(x1 * realRatio) ;
                            }
                        }




                        // Every branch reduces to 512 minus the converted atan of (xx1 - xx2) *
                        // realRatio / topdistance. A neighbour further right lowers the angle
                        // below 512.
                        if (xx2 <= 0)
                        {
                            if (xx1 >= 0)
                            {
                                double yAbs1 = Math.Abs(xx1);
                               

                                double ata2 = Math.Atan(((yAbs1 + Math.Abs(xx2))* realRatio) / (topdistance));
                                topangle = 512 -(int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(xx2);
                                double yAbs2 = Math.Abs(xx1);
                                if (yAbs2 > yAbs1)
                                {
                                    double y2 = yAbs2 - yAbs1;

                                    double ata2 = Math.Atan((y2 * realRatio) / (topdistance));
                                    topangle = 512 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yAbs1 - yAbs2;
                                    double ata1 = Math.Atan((y1 * realRatio) / (topdistance));
                                    topangle = 512 - (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                        }
                        else
                        {
                            if (xx1 >= 0)
                            {
                                if (xx1 > xx2)
                                {
                                    double y2 = xx1 - xx2;
                                    double ata2 = Math.Atan((y2 * realRatio) / (topdistance));
                                    topangle = 512 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = xx2 - xx1;
                                    double ata1 = Math.Atan((y1 * realRatio) / (topdistance));
                                    topangle = 512+ (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(xx2);
                                double yAbs2 = Math.Abs(xx1);

                                double ata2 = Math.Atan(((yAbs1 + yAbs2) * realRatio) / (topdistance));
                                topangle = 512 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                        }


                        if (scaleDistances)
                        {
                            topdistance = (int)(topdistance / realRatio);
                        }
                    }


                    if (device.bottomDevice != null)
                    {

                        SsdpDevice bottomDevice = device.bottomDevice;

                        double xx1 = bottomDevice.moveX;
                        double yy1 = bottomDevice.moveY;
                        double xx2 = device.moveX;
                        double yy2 = device.moveY;

                        // Every branch reduces to baseDistance + (yy1 - yy2) * realRatio, the
                        // mirror image of the top side.
                        if (yy2 <= 0)
                        {
                            if (yy1 >= 0)
                            {
                                double xAbs1 = Math.Abs(yy1) +Math.Abs(yy2);
                                bottomdistance = baseDistance + (int)((xAbs1) * realRatio);
                            }
                            else
                            {
                                double absX1 = Math.Abs(yy2);
                                double absX2 = Math.Abs(yy1);
                                if (absX2 > absX1)
                                {
                                    double x2 = absX2 - absX1;
                                    bottomdistance = baseDistance - (int)(x2 * realRatio);
                                }
                                else
                                {
                                    double x1 = absX1 - absX2;
                                    bottomdistance = baseDistance + (int)(x1 * realRatio);
                                }
                            }
                        }
                        else
                        {
                            if (yy1 >= 0)
                            {
                                if (yy1 > yy2)
                                {
                                    double x2 = Math.Abs(yy1) - Math.Abs(yy2);
                                    bottomdistance =baseDistance+ (int)(x2 * realRatio);
                                }
                                else
                                {
                                    double x1 = Math.Abs(yy2) - Math.Abs(yy1);
                                    bottomdistance = baseDistance - (int)(x1 * realRatio);
                                }
                            }
                            else
                            {
                                double xAbs1 = Math.Abs(yy1);
                                double xAbs2 = Math.Abs(yy2);

                                double x1 = xAbs1 + xAbs2;
                                bottomdistance =baseDistance- (int)(x1 * realRatio);
                            }
                        }




                        // Every branch reduces to 1536 plus the converted atan of (xx1 - xx2) *
                        // realRatio / bottomdistance.
                        if (xx2 <= 0)
                        {
                            if (xx1 >= 0)
                            {
                                double yAbs1 = Math.Abs(xx1);
                                

                                double ata2 = Math.Atan(((yAbs1 + Math.Abs(xx2)) * realRatio) / (bottomdistance));
                                bottomAngle = 1536 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(xx2);
                                double yAbs2 = Math.Abs(xx1);
                                if (yAbs2 > yAbs1)
                                {
                                    double y2 = yAbs2 - yAbs1;

                                    double ata2 = Math.Atan((y2 * realRatio) / (bottomdistance));
                                    bottomAngle = 1536 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = yAbs1 - yAbs2;
                                    double ata1 = Math.Atan((y1 * realRatio) / (bottomdistance));
                                    bottomAngle = 1536 + (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                        }
                        else
                        {
                            if (xx1 >= 0)
                            {
                                if (xx1 > xx2)
                                {
                                    double y2 = xx1 - xx2;
                                    double ata2 = Math.Atan((y2 * realRatio) / (bottomdistance));
                                    bottomAngle = 1536 + (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                                }
                                else
                                {
                                    double y1 = xx2 - xx1;
                                    double ata1 = Math.Atan((y1 * realRatio) / (bottomdistance));
                                    bottomAngle = 1536 - (int)((ata1 / Math.PI) * 180 * 5.688889026641846);
                                }
                            }
                            else
                            {
                                double yAbs1 = Math.Abs(xx2);
                                double yAbs2 = Math.Abs(xx1);

                                double ata2 = Math.Atan(((yAbs1 + yAbs2) * realRatio) / (bottomdistance));
                                bottomAngle = 1536 - (int)((ata2 / Math.PI) * 180 * 5.688889026641846);
                            }
                        }


                        if (scaleDistances)
                        {
                            bottomdistance = (int)(bottomdistance / realRatio);
                        }
                    }





                    // The order is fixed: mode, short, long, then angle and distance for the
                    // right, top, left and bottom sides. Each command waits for its echo, and the
                    // first failure skips the rest and reports configMasks as failed.
                    if (sendCommand(Commands.mask, Convert.ToUInt16(maskMode)) &&
                        sendCommand(Commands.maskShort, Convert.ToUInt16(shortValue))
                     && sendCommand(Commands.maskLong, Convert.ToUInt16(longValue))
                    && sendCommand(Commands.maskRightAngle, Convert.ToUInt16(rightangle))
                    && sendCommand(Commands.maskRightDistance, Convert.ToUInt16(rightdistance))
                    && sendCommand(Commands.maskTopAngle, Convert.ToUInt16(topangle))
                    && sendCommand(Commands.maskTopDistance, Convert.ToUInt16(topdistance))
                    && sendCommand(Commands.maskLeftAngle, Convert.ToUInt16(leftangle))
                    && sendCommand(Commands.maskLeftDistance, Convert.ToUInt16(leftdistance))
                    && sendCommand(Commands.maskBottomAngle, Convert.ToUInt16(bottomAngle))
                    && sendCommand(Commands.maskBottomDistance, Convert.ToUInt16(bottomdistance)))
                    {
                        socketSuccess(Commands.configMasks);
                        return;
                    }

                }



            }

            socketFailed(Commands.configMasks);
        }


        /// 打开遮罩
        private void openMaskThreadHandler(object data)
        {


            // Only switches the mask mode on, with 1 for a top device and 2 otherwise, without
            // sending any geometry.
            socketManage = new SocketManage();
            if (socketManage.syncConnectCommand(device.name, device.ip))
            {
                int maskMode = device.isTop ? 1 : 2;
                if (sendCommand(Commands.mask, Convert.ToUInt16(maskMode)))
                {
                    socketSuccess(Commands.configMasks);
                    return;
                }
            }
            socketFailed(Commands.configMasks);
        }

        /// <summary>
        /// Sends [5][0x35][0xA4][order][value high][value low] and returns true only if the reply
        /// is 0x35 0xA4 followed by the same order byte. A value of 300 goes out as 01 2C.
        /// Exceptions return false, and the socket is left open for the caller to close.
        /// </summary>
        private bool sendCommand(byte order, ushort data = 0)
        {
            byte[] sendByte = new byte[6];
            // The reply buffer starts as zeros. If the peer closes the connection without
            // answering, those zeros fail the echo check and the method returns false.
            byte[] receiveByte = new byte[3];
            byte[] dataArray = new byte[2];

            sendByte[0] = 5;
            sendByte[1] = 0x35;
            sendByte[2] = 0xA4;
            sendByte[3] = order;

            dataArray = BitConverter.GetBytes(data);

            sendByte[4] = dataArray[1];
            sendByte[5] = dataArray[0];

            try
            {
                socketManage.getSocket().Send(sendByte, sendByte.Length, SocketFlags.None);
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
            }
            catch (Exception)
            {
                return false;
            }

            if (receiveByte[0] == 0x35 && receiveByte[1] == 0xA4 && receiveByte[2] == order)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region
        /// 发送文件
        private void sendFileThreadHandler(object data)
        {
            // Uploads the first path of the UploadObject. The connect mode depends on
            // Page_ConnectDevice.isErrorCheck. After a single leading byte of 1, the steps are
            // header, content, and an optional result byte, in that order. Any failed step throws
            // into the shared catch, which closes the file stream and reports failure.
            UploadObject sendData = (UploadObject)data;
            socketManage = new SocketManage();

            if (Page_ConnectDevice.isErrorCheck)
            {
                if (!socketManage.syncConnectErrorCheck(device.name, device.ip))
                {
                    socketFailed(sendData.command);
                    return;
                }
            }
            else
            {
                if (!socketManage.syncConnectFile(device.name, device.ip))
                {
                    socketFailed(sendData.command);
                    return;
                }
            }


            // A progress value of 1 signals that the connection is up before any data has been
            // sent.
            progress_Change(new BackObj(device.name, sendData.command, 1));


            String sendfile = sendData.paths[0];

            // A missing file is reported as failed before anything is written to the socket.
            if (!File.Exists(sendfile))
            {
                socketFailed(sendData.command);
                return;
            }

            try
            {
                byte[] typeByte = new byte[1];
                typeByte[0] = 1;
                // The leading byte is 1, matching the fileCount of 1 that sendFileContent passes
                // when it reconnects.
                socketManage.getSocket().Send(typeByte, 1, SocketFlags.None);

                FileInfo sendfileinfo = new FileInfo(sendfile);
                if (!sendFileFrontInfo(sendfileinfo))
                {
                    throw new Exception("发送文件大小失败");
                }
                if (!sendFileContent(sendData, sendfileinfo.Name))
                {
                    throw new Exception("发送文件内容失败");
                }

                if (!checkSendFileResult(sendData.command))
                {
                    throw new Exception("检查结果失败");
                }
            }
            catch (Exception)
            {
                // The stream may still be open if sendFileContent threw part way through.
                if (fs != null)
                {
                    fs.Close();
                }
                socketFailed(sendData.command);
                return;
            }
            socketSuccess(sendData.command);
        }

        /// 发送文件前置信息
        private bool sendFileFrontInfo(FileInfo sendfileinfo)
        {
            // Header layout: [8-byte big-endian total][8-byte big-endian name length][UTF-8 name].
            // The total counts the 16 header bytes, the name and the file contents. A 5-byte name
            // and a 1000-byte file give a 21-byte header announcing 1021.
            byte[] fileNameBytes = Encoding.UTF8.GetBytes(sendfileinfo.Name);

            byte[] sendbyte = new byte[16 + fileNameBytes.Length];

            byte[] totalLength = BitConverter.GetBytes(Convert.ToUInt64(16 + fileNameBytes.Length + sendfileinfo.Length));
            // BitConverter yields little-endian bytes on a little-endian host, so they are
            // reversed to send the value high byte first.
            Array.Reverse(totalLength);
            Array.Copy(totalLength, 0, sendbyte, 0, 8);

            byte[] fileNameLen = BitConverter.GetBytes(Convert.ToUInt64(fileNameBytes.Length));
            Array.Reverse(fileNameLen);
            Array.Copy(fileNameLen, 0, sendbyte, 8, 8);

            Array.Copy(fileNameBytes, 0, sendbyte, 16, fileNameBytes.Length);

            try
            {
                socketManage.getSocket().Send(sendbyte, sendbyte.Length, SocketFlags.None);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// 发送文件内容
        private bool sendFileContent(UploadObject sendData, String fileName)
        {
            //打开文件
            fs = new FileStream(sendData.paths[0], FileMode.Open, FileAccess.Read);
            // Reads the file in chunks of up to sendDataPerLength bytes and sends each one. After
            // every chunk it reports progress.
            long total = fs.Length;
            long remain = total;

            long currentProgress = 0;

            int offset = 0;
            byte[] sendbuff = null;
            // The last chunk buffer is sized to what remains: 10,000 bytes go out as 4096, 4096
            // and 1808.
            while (remain > 0)
            {
                if (remain < sendDataPerLength)
                {
                    sendbuff = new byte[remain];
                    offset = fs.Read(sendbuff, 0, Convert.ToInt32(remain));
                }
                else
                {
                    sendbuff = new byte[sendDataPerLength];
                    offset = fs.Read(sendbuff, 0, sendDataPerLength);
                }
                currentProgress += offset;
                remain -= offset;


                try
                {
                    socketManage.getSocket().Send(sendbuff, sendbuff.Length, SocketFlags.None);
                }
                catch
                {
                    // If a Send throws, the code reconnects and re-announces the file by name. The
                    // device then answers with the number of bytes it already holds. Reading
                    // resumes from that offset, and a count of 0 or less aborts the upload.
                    reconnectToSendErrorFile(1, fileName);

                    byte[] receiveByte = new byte[4];
                    socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                    // This count is little-endian, unlike the other lengths. The bytes 00 10 00 00
                    // give 4096, so the file is re-read from 4096 and remain becomes total - 4096.
                    currentProgress = (receiveByte[3] << 24) + (receiveByte[2] << 16) + (receiveByte[1] << 8) + (receiveByte[0]);

                    if (currentProgress <= 0)
                    {
                        throw new Exception();
                    }
                    fs.Flush();
                    fs.Seek(currentProgress, SeekOrigin.Begin);
                    remain = total - currentProgress;

                }

                // The subtraction caps this progress value at 99. The final 100 comes only from
                // socketSuccess. 4096 of 10,000 bytes reports 39.
                progress_Change(new BackObj(device.name, sendData.command, (int)(currentProgress * 100 / total) - 1));
            }
            fs.Flush();
            fs.Close();


            return true;
        }

        /// 检查文件发送结果
        private bool checkSendFileResult(byte command)
        {
            // Only video uploads wait for a result byte, which must be 1. Every other command is
            // treated as a success once the content has been sent.
            if (command == Commands.sendVideo)
            {
                byte[] receiveByte = new byte[1];
                socketManage.getSocket().Receive(receiveByte, receiveByte.Length, SocketFlags.None);
                if (receiveByte[0] != 1)
                {
                    return false;
                }
            }
           

            return true;
        }


        /// 文件发送错误，重新连接
        private void  reconnectToSendErrorFile(int fileCount, String fileName)
        {
            // Closes the broken socket and reconnects in file mode, whatever isErrorCheck says. If
            // the reconnect fails it throws, and that exception passes up through sendFileContent
            // to the upload's catch.
            socketManage.getSocket().Close();
            if (!socketManage.syncConnectFile(device.name, device.ip))
            {
                throw new Exception();
            }

            byte[] fileNameBytes = Encoding.UTF8.GetBytes(fileName);

            // Layout: [fileCount with 0x80 set][8-byte big-endian name length][UTF-8 name]. A
            // fileCount of 1 becomes 0x81.
            byte[] sendBytes = new byte[8 + 1 + fileNameBytes.Length];

            sendBytes[0] = (byte)(fileCount | 0x80);
            // 文件名长度
            byte[] totalLength = BitConverter.GetBytes(Convert.ToUInt64(fileNameBytes.Length));
            Array.Reverse(totalLength);
            Array.Copy(totalLength, 0, sendBytes, 1, 8);
            // 文件名
            Array.Copy(fileNameBytes, 0, sendBytes, 9, fileNameBytes.Length);



            socketManage.getSocket().Send(sendBytes, sendBytes.Length, SocketFlags.None);
        }
        #endregion

        #region
        public void asyncFileFromDevice(SsdpDevice device, List<int> indexArray )
        {
            this.device = device;
            // The list of file indexes is passed as state to asyncFileHandler.
            ThreadPool.QueueUserWorkItem(asyncFileHandler, indexArray);
        }
        /// 同步文件主处理函数
        private void asyncFileHandler(object data)
        {

            // Downloads the requested files in order over one read-file connection. It sends the
            // index list, then for each file reads a length, a name and the content. After each
            // file it answers with one byte: 0 on failure, which ends the loop, or the file count
            // on success. socket_Complete is raised once per file.
            socketManage = new SocketManage();
            if (!socketManage.syncConnectReadFile(device.name, device.ip))
            {
                // Connection failure reports a BackObj that carries only result false.
                BackObj backObj = new BackObj();
                backObj.result = false;
                socket_Complete(backObj);
                return;
            }



            try
            {
                List<int> indexArray = (List<int>)data;
                int count = indexArray.Count;
                byte[] indexByte = new byte[count + 1];
                // The count and each index are cast to a single byte. The indexes [5, 9] are sent
                // as 02 05 09, and a count above 255 would wrap.
                indexByte[0] = (byte)count;
                for (int i = 0; i < count; i++)
                {
                    indexByte[i + 1] = (byte)indexArray[i];
                }

                socketManage.getSocket().Send(indexByte, indexByte.Length, SocketFlags.None);


                for (int i = 0; i < count; i++)
                {
                    /// 获取数据长度
                    byte[] lengthByte = new byte[4];
                    socketManage.getSocket().Receive(lengthByte, lengthByte.Length, SocketFlags.None);
                    // Each length field is 4 bytes big-endian: the bytes 00 00 03 FC give 1020.
                    int length = lengthByte[3] + (lengthByte[2] << 8) + (lengthByte[1] << 16) + (lengthByte[0] << 24);

                    /// 获取文件名长度
                  lengthByte = new byte[4];
                    socketManage.getSocket().Receive(lengthByte, lengthByte.Length, SocketFlags.None);
                    int fileNameLength = lengthByte[3] + (lengthByte[2] << 8) + (lengthByte[1] << 16) + (lengthByte[0] << 24);

                    ///获取文件名
                    lengthByte = new byte[fileNameLength];
                    socketManage.getSocket().Receive(lengthByte, lengthByte.Length, SocketFlags.None);
                    // Path.GetFileName keeps only the last path segment, so "dir/x.mp4" becomes
                    // "x.mp4".
                    string fileName = Path.GetFileName(Encoding.UTF8.GetString(lengthByte));

                    // An empty name, ".", or ".." is rejected with a zero byte, and the remaining
                    // files are not read.
                    if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                    {
                        socketManage.getSocket().Send(new byte[1], 1, SocketFlags.None);

                        BackObj failObj = new BackObj();
                        failObj.result = false;
                        socket_Complete(failObj);

                        return;
                    }

                    // The total length includes the two 4-byte fields and the name. A length of
                    // 1020 with a 12-byte name leaves 1000 content bytes.
                    int tempLength = length - 8 - fileNameLength;


                    SaveSyncVideo saveSyncVideo = new SaveSyncVideo(fileName);
                    saveSyncVideo.download_Progress += downloadProgress;

                    // A negative result means the write failed. A non-negative result is passed on
                    // to listeners as others.
                    int result = saveSyncVideo.write(socketManage.getSocket(), tempLength);



                    if (result < 0)
                    {
                        socketManage.getSocket().Send(new byte[1], 1, SocketFlags.None);

                        BackObj backObj = new BackObj();
                        backObj.result = false;
                        socket_Complete(backObj);

                        return;
                    }
                    else
                    {
                        // The acknowledgement byte is the requested count, not the position of
                        // this file in the list.
                        socketManage.getSocket().Send(new byte[] { (byte)count }, 1, SocketFlags.None);

                        
                        BackObj backObj = new BackObj();
                        // On download results, deviceName carries the saved file name rather than
                        // a device name.
                        backObj.deviceName = fileName;
                        backObj.result = true;
                        backObj.others = result;
                        socket_Complete(backObj);
                    }
                }
            }
            catch (Exception )
            {
                BackObj backObj = new BackObj();
                backObj.result = false;
                socket_Complete(backObj);
            }

           
            // The socket is closed only after the loop ends or an exception occurs. The early
            // returns above leave it open.
            socketManage.getSocket().Close();
        }
        private void downloadProgress( string  fileName,int progress)
        {
            // Forwards SaveSyncVideo progress to the progress event, using the overload that takes
            // the percentage and the file name.
            progress_Change(new BackObj(progress,fileName));
        }
        #endregion

        #region
        /// socket 错误
        private void socketFailed(int command)
        {
            // Every failed handler that goes through here reports the device name, the command and
            // false after closing the socket.
            socketManage.getSocket().Close();

            socket_Complete(new BackObj(device.name, command, false));
        }

        /// socket 成功
        private void socketSuccess(int command)
        {
            socketManage.getSocket().Close();
            
            // Progress reaches 100 before completion is raised, so listeners see the finished bar
            // before the result.
            progress_Change(new BackObj(device.name, command, 100));
            socket_Complete(new BackObj(device.name, command, true));
        }

        #endregion
    }
}
