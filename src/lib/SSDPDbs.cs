/*
 * Persists discovered devices to ssdp.txt next to the application, one "name,ip,flag" line each,
 * and reads them back into SsdpDevice objects. write empties or creates the file and writes every
 * device again. An empty list leaves the file alone, and any write error is ignored. read returns
 * whatever it parsed before a failure, so a bad line ends reading instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CALVATO.lib
{
    /// <summary>
    /// 保存搜索到的ssdp设备，下次启动程序时可以爱先显示出来
    /// </summary>
    class SSDPDbs
    {
        private String stFilePath = AppDomain.CurrentDomain.BaseDirectory + "ssdp.txt";

        void clear()
        {
            FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);//清空txt文件

            fileStream.Close();
        }

        public void write(List<SsdpDevice> devices)
        {
            if (devices.Count <= 0)
            {
                return;
            }

            if (!File.Exists(stFilePath))
            {
                //不存在文件，创建该文件
                File.Create(stFilePath).Close();
            }
            else
            {
                //存在则清除该文件记录
                clear();
            }
            try
            {
                // Encoding.UTF8 writes a byte order mark; the StreamReader in read skips it.
                StreamWriter stwrite = new StreamWriter(stFilePath, true, Encoding.UTF8);
                foreach (SsdpDevice device in devices)
                {
                    stwrite.Write(device.name + "," + device.ip + "," + device.isSupportTcpSearch.ToString());
                    stwrite.WriteLine();
                }
                stwrite.Flush();
                stwrite.Close();
            }
            catch
            {
                
            }
           
        }

        public List<SsdpDevice> read()
        {
            List<SsdpDevice> devices = new List<SsdpDevice>();
            if (!File.Exists(stFilePath))
            {
                return devices;
            }
            StreamReader objReader = null;
            try
            {
                objReader = new StreamReader(stFilePath, Encoding.UTF8);
                string sLine = "";
                int num = 0;//读取历史记录最多读取1000行 数据量大会卡
                // At most 1000 lines are read. Lines with fewer than two fields are skipped but
                // still counted.
                while ((sLine = objReader.ReadLine()) != null && num < 1000)
                {
                    string[] str = sLine.Split(',');
                    if (str.Length >= 2)
                    {
                        // Example: "a,b,c,True" gives name "a,b", ip "c" and flag true.
                        if (str.Length > 2)
                        {
                            // The ip and the flag are the last two fields, so a name may hold commas.
                            SsdpDevice device = new SsdpDevice(string.Join(",", str, 0, str.Length - 2), str[str.Length - 2]);
                            // bool.Parse throws on any text other than true or false. That ends
                            // the loop through the catch, which keeps the devices read so far.
                            device.isSupportTcpSearch = bool.Parse(str[str.Length - 1]);
                            devices.Add(device);
                        }
                        else
                        {
                            // Two-field lines carry no flag, so isSupportTcpSearch keeps whatever
                            // the constructor sets.
                            devices.Add(new SsdpDevice(str[0], str[1]));
                        }
                    }
                    num++;
                }
                objReader.Close();
            }
            catch
            {
                objReader?.Close();
            }
            return devices;
        }
    }
}
