/*
 * Downloads a file of known length from a connected socket into a deviceVideo folder next to the
 * application. Each instance is bound to one file name. write first checks for a complete local
 * copy, then streams the bytes into the file, raising download_Progress with a percentage. It
 * returns 0 when a matching file already exists, 1 when all bytes arrived, and -1 when the peer
 * closed early or an error occurred. In both failure cases the partial file is deleted.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Controls;

namespace CALVATO.lib
{
    class SaveSyncVideo
    {
        private static string stFilePath = AppDomain.CurrentDomain.BaseDirectory + "deviceVideo\\";
        private string filePath;
        private string fileName;//文件名不带路径
        private FileStream fileStream;

        public delegate void Delegate_Download_Progress(string fileName, int progress);
        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event Delegate_Download_Progress download_Progress = emptyFunction;
        private static void emptyFunction(string fileName, int progress) { }

        public SaveSyncVideo(string fileName)
        {
            // Creates the folder if it is missing; an existing folder is left as it is.
            Directory.CreateDirectory(stFilePath);
            this.filePath = stFilePath + fileName;

            this.fileName = fileName;
        }

        //本地视频文件是否已存在
        static public bool videoExist(string fileName)
        {
            return File.Exists(stFilePath + fileName);
        }

        static public string getPath(string fileName)
        {
            return stFilePath + fileName;
        }

        /// <summary>
        /// A file counts only if its size equals total. A file of another size is deleted so that
        /// write starts over.
        /// </summary>
        public bool videoExist(int total)
        {
            if (File.Exists(this.filePath))
            {
                if (File.ReadAllBytes(filePath).Length == total)
                {
                    return true;
                }
                File.Delete(this.filePath);
            }
            return false;
        }

        private void clear()
        {
            FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);//清空txt文件

            fileStream.Close();
        }

        public int write(Socket socket, int total)
        {
            if (this.videoExist(total))
            {
                return 0;
            }

            download_Progress(this.fileName, 0);

            //不存在文件，创建该文件
            File.Create(this.filePath).Close();

            byte[] datas = new byte[1024 * 32];
            int dataCount = 0;
            int recv;
            try
            {
                // Reuses a stream left in the field; every exit path below closes it and sets it
                // back to null.
                if (fileStream == null) { fileStream = new FileStream(this.filePath, FileMode.OpenOrCreate, FileAccess.Write); }
                while (dataCount < total)
                {
                    // No more than remains is taken, so what the peer sends after the file stays
                    // in the stream.
                    recv = socket.Receive(datas, Math.Min(datas.Length, total - dataCount), SocketFlags.None);
                    // Zero bytes means the peer closed before total bytes arrived.
                    if (recv == 0)
                    {
                        fileStream.Close();
                        fileStream = null;
                        File.Delete(this.filePath);
                        return -1;
                    }
                    dataCount += recv;

                    fileStream.Write(datas, 0, recv);

                    // Progress is clamped to 100.
                    int percent = (int)((double)dataCount / total * 100.0);
                    this.download_Progress(fileName, percent > 100 ? 100 : percent);
                }

                fileStream.Flush();
                fileStream.Close();
                fileStream = null;

                return 1;
            }
            catch
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                File.Delete(this.filePath);
                return -1;
            }
        }
    }
}
