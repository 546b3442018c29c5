/*
 * Keeps "wifiName,password" lines in password.txt beside the application, mirrored in an in-memory
 * list. The list loads lazily: write, delete and getPassword call read only while the list is
 * empty. write appends a line to both the list and the file. delete rewrites the whole file from
 * the list, and getPassword looks up an entry by Wi-Fi name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace CALVATO.lib
{
    class Password
    {
        private string stFilePath = AppDomain.CurrentDomain.BaseDirectory + "password.txt";
        private List<string> passwordList = new List<string>();

        /// <summary>
        /// Creates an empty file if none exists, so later reads and appends find it.
        /// </summary>
        public Password()
        {
            if (!File.Exists(stFilePath))
            {
                //不存在文件，创建该文件
                File.Create(stFilePath).Close();
            }
        }

        public void write(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            // Loads the list before adding, so the new line is not the only entry in memory; the
            // file itself is appended to, not rewritten.
            if (passwordList.Count <= 0)
            {
                read();
            }
            passwordList.Add(password);
            UTF8Encoding encode = new UTF8Encoding(false);
            StreamWriter stwrite = new StreamWriter(stFilePath, true, encode);
            stwrite.Write(password);
            stwrite.WriteLine();
            stwrite.Flush();
            stwrite.Close();
        }

        private void read()
        {
            if (File.Exists(stFilePath))
            {
                StreamReader objReader = new StreamReader(stFilePath, Encoding.UTF8);
                string sLine = "";
                int num = 0;//读取历史记录最多读取1000行 数据量大会卡
                // Stops after 1000 lines. Further lines are not loaded, and a later delete
                // rewrites the file without them.
                while ((sLine = objReader.ReadLine()) != null && num < 1000)
                {
                    passwordList.Add(sLine);
                    num++;
                }
                objReader.Close();
            }
        }

        private void clear()
        {
            FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);//清空txt文件

            fileStream.Close();
        }

        /// <summary>
        /// Removes only the first matching entry, then rewrites the file from the list, which is
        /// loaded first if it was not yet.
        /// </summary>
        public void delete(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return;
            }
            if (passwordList.Count <= 0)
            {
                read();
            }
            passwordList.Remove(password);
            // Creating or truncating the file and then appending the list rewrites it to match
            // memory.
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

            UTF8Encoding encode = new UTF8Encoding(false);
            StreamWriter stwrite = new StreamWriter(stFilePath, true, encode);

            foreach (string s in passwordList)
            {
                stwrite.Write(s);
                stwrite.WriteLine();
            }
            stwrite.Flush();
            stwrite.Close();
        }

        /// <summary>
        /// Finds the first line that contains wifiName anywhere and returns its second
        /// comma-separated field. For example, "1M_65S,abcdefgh" gives "abcdefgh". Because matching
        /// is by substring, a shorter name can match a longer name's line. Returns "" when nothing
        /// matches or the name is empty.
        /// </summary>
        public string getPassword(string wifiName)
        {
            if (string.IsNullOrEmpty(wifiName))
            {
                return "";
            }
            if (passwordList.Count <= 0)
            {
                read();
            }
            for (int i = 0; i < passwordList.Count; i++)
            {
                string psd = passwordList[i];
                if (psd != null && psd.Contains(wifiName))
                {
                    return psd.Split(',')[1];
                }
            }
            return "";
        }
    }
}
