/*
 * Saves and loads a music list, plus one timer setting, in comMusicList.txt next to the
 * application. write empties or creates the file, writes one line per entry from its toString, and
 * ends with a line "isOpenTime,startTime,stopTime". read tells lines apart by their number of
 * comma-separated fields. Four or five fields make a Music entry, three fields restore the timer
 * fields on this object, and any other count is skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CALVATO.lib
{
    class MusicList
    {
        public bool isOpenTime = false;
        public string startTime = "00:00:00";
        public string stopTime = "00:00:00";
        private String stFilePath = AppDomain.CurrentDomain.BaseDirectory + "comMusicList.txt";

        private void clear()
        {
            FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);//清空txt文件

            fileStream.Close();
        }

        /// <summary>
        /// Updates memory only; the values reach the file at the next write.
        /// </summary>
        public void setTime(bool isOpen, string startTime, string stopTime)
        {
            isOpenTime = isOpen;
            this.startTime = startTime;
            this.stopTime = stopTime;
        }

        public void write(List<Music> musicList)
        {
            // An empty list leaves the file unchanged, so a timer change made on its own is not
            // saved.
            if (musicList.Count == 0)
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


            UTF8Encoding encode = new UTF8Encoding(false);
            // Appending after the file was emptied amounts to a full rewrite; the encoder writes
            // no byte order mark.
            StreamWriter stwrite = new StreamWriter(stFilePath, true, encode);
            for (int i = 0; i < musicList.Count; i++)
            {
                stwrite.Write(musicList[i].toString());
                stwrite.WriteLine();
            }
            stwrite.Write(isOpenTime.ToString() + "," + startTime + "," + stopTime);
            stwrite.WriteLine();
            stwrite.Flush();
            stwrite.Close();
        }

        public List<Music> read()
        {
            List<Music> musicList = new List<Music>();
            if (File.Exists(stFilePath))
            {
                StreamReader objReader = new StreamReader(stFilePath, Encoding.UTF8);
                string sLine = "";
                int num = 0;//读取历史记录最多读取1000行 数据量大会卡
                // At most 1000 lines are read. A non-numeric field makes Convert throw out of
                // read, since nothing here catches it.
                while ((sLine = objReader.ReadLine()) != null && num < 1000)
                {
                    string[] str = sLine.Split(',');
                    if (str.Length == 4)
                    {
                        // Four-field lines pass true as the last Music argument.
                        musicList.Add(new Music(Convert.ToInt32(str[0]), str[1], Convert.ToInt32(str[2]), Convert.ToInt32(str[3]),true));
                    }
                    else if (str.Length == 5)
                    {
                        musicList.Add(new Music(Convert.ToInt32(str[0]), str[1], Convert.ToInt32(str[2]), Convert.ToInt32(str[3]),Convert.ToBoolean(str[4])));
                    }
                    else if (str.Length == 3)
                    {
                        isOpenTime = Convert.ToBoolean(str[0]);
                        startTime = str[1];
                        stopTime = str[2];
                    }

                    num++;
                }
                objReader.Close();
            }
            return musicList;
        }
    }
}
