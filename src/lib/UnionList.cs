/*
 * Saves and loads a list of union layouts in unionList.txt in the application base directory.
 * write emits a header line per entry (name, row, column, isTop and an optional master device
 * name) followed by that entry's device lines. read reverses this, consuming row device lines
 * after each header, splitting each line on '#' and each piece on ',' to build SsdpDevice objects.
 * A missing file or any parse error yields null.
 */
using CALVATO.mode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CALVATO.lib
{
    class UnionList
    {
        String stFilePath = String.Concat(AppDomain.CurrentDomain.BaseDirectory, "unionList.txt");

        public UnionList()
        {
        }

        /// <summary>
        /// Truncates to zero length instead of deleting, so the file keeps existing.
        /// </summary>
        private void clear()
        {
            FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);
            fileStream.Close();
        }

        /// <summary>
        /// The file is emptied first and the writer then opens it in append mode, so writing
        /// effectively starts from empty. Errors are swallowed, and the caller is not told.
        /// </summary>
        public void write(List<UnionData> unionDatas)
        {
            if (!File.Exists(stFilePath))
            {
                File.Create(stFilePath).Close();
            }
            else
            {
                clear();
            }
            try
            {
                StreamWriter writer = new StreamWriter(stFilePath, true, Encoding.UTF8);
                foreach (var item in unionDatas)
                {
                    // read parses isTop with Convert.ToInt32, so its text must be an integer for
                    // the file to load back.
                    writer.Write(item.name + "," + item.row.ToString() + "," + item.column.ToString()+","+item.isTop.ToString());
                    // The master name is written only when present, and read detects it by the
                    // line having five or more fields.
                    if (item.masterDevice != null && !string.IsNullOrEmpty(item.masterDevice.name))
                    {
                        writer.Write("," + item.masterDevice.name);
                    }
                    writer.WriteLine();
                    List<string> devices = item.getDeviceStr();
                    for (int i = 0; i < devices.Count; i++)
                    {
                        writer.Write(devices[i]);
                        writer.WriteLine();
                    }
                }
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the file is missing or any line fails to parse, and an empty list for
        /// an empty file.
        /// </summary>
        public List<UnionData> read()
        {
            List<UnionData> unionDatas = new List<UnionData>();
            if (!File.Exists(stFilePath))
            {
                return null;
            }

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(stFilePath, Encoding.UTF8);
                int lineNum = 0;
                int deviceNum = 0;
                string line;
                // The 1000-line cap is checked only before each header, so the last entry's device
                // lines can run past it.
                while ((line = reader.ReadLine()) != null && lineNum < 1000)//1000行
                {
                    UnionData unionData = new UnionData();
                    string[] strs = line.Split(',');
                    unionData.name = strs[0];
                    unionData.row = Convert.ToInt32(strs[1]);
                    unionData.column = Convert.ToInt32(strs[2]);
                    unionData.isTop = Convert.ToInt32(strs[3]);
                    if (strs.Length >= 5)
                    {
                        // The master device is rebuilt from its name alone, with an empty second
                        // value.
                        unionData.masterDevice = new SsdpDevice(strs[4],"");
                    }
                    lineNum++;
                    deviceNum = 0;

                    List<SsdpDevice> devices = new List<SsdpDevice>();
                    // Reads row device lines for this entry. The check comes after reading, so
                    // even with row 0 one line is consumed as a device line.
                    while ((line = reader.ReadLine()) != null)
                    {
                        strs = line.Split('#');
                        for (int i = 0; i < strs.Length; i++)
                        {
                            // Each piece needs at least two comma fields, or the indexing throws
                            // and the whole read returns null.
                            string[] ss = strs[i].Split(',');
                            SsdpDevice device = new SsdpDevice(ss[0], ss[1]);
                            devices.Add(device);
                        }
                        lineNum++;
                        deviceNum++;
                        if (deviceNum >= unionData.row)
                        {
                            break;
                        }
                    }
                    unionData.devices = devices;
                    unionDatas.Add(unionData);
                }
                reader.Close();
            }
            catch
            {
                reader?.Close();
                return null;
            }
            return unionDatas;
        }
    }
}
