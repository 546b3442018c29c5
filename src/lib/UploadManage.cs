/*
 * Shows Windows Forms dialogs for picking one file, several files or a folder, and writes playlist
 * files. Dialog titles and messages come from the main window's resources. Each picker returns
 * null when the user cancels.
 */
using CALVATO.mode;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows;

namespace CALVATO.lib
{
    class UploadManage
    {
        public string chooseOneFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            // FilterIndex 1 selects the first filter, "All", so any file can be picked by default.
            fileDialog.Filter = @"所有-All(*.*)|*.*|视频文件(*.MP4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv;*.webm)|*.MP4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv;*.webm"
                + "|图片文件(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
            fileDialog.FilterIndex = 1;
            fileDialog.RestoreDirectory = true;
            fileDialog.Title = (string)MainWindow.mainWindow.FindResource("dl_add_file");
            fileDialog.Multiselect = false;

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return fileDialog.FileName;
            }
            return null;
        }

        public string[] chooseManyFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = @"所有-All(*.*)|*.*|视频-Videos(*.MP4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv;*.webm)|*.MP4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv;*.webm"
                + "|图片-Images(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
            fileDialog.FilterIndex = 1;
            fileDialog.RestoreDirectory = true;
            fileDialog.Title = (string)MainWindow.mainWindow.FindResource("dl_add_file");
            fileDialog.Multiselect = true;

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // More than 100 files shows a message and returns null, just as a cancel does.
                if (fileDialog.FileNames.Length > 100)
                {
                    MessageBoxX.Message(MainWindow.mainWindow.FindResource("dl_too_many_files").ToString(), null);
                    return null;
                }
                return fileDialog.FileNames;
            }
            return null;
        }

        public string chooseFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Opens at the TransCoded folder, where transcode output is written.
            dialog.SelectedPath = AppDomain.CurrentDomain.BaseDirectory + "TransCoded";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.SelectedPath.Trim();
            }
            return null;
        }

        /// <summary>
        /// Overwrites the file and writes UTF-8 without a byte-order mark, one line per item;
        /// returns the full file path.
        /// </summary>
        public string writeToListFile(ObservableCollection<PlayListItem> videoList, string fileName = "playlist.txt"
            ,string basePath = "")
        {
            if (string.IsNullOrEmpty(basePath))
            {
                basePath = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            // The parts are joined without a separator, so "C:\out" plus "playlist.txt" gives
            // "C:\outplaylist.txt"; basePath should end with a separator.
            string playlistFile = basePath + fileName;
            StreamWriter writer = new StreamWriter(playlistFile, false, new UTF8Encoding(false));
            foreach (var item in videoList)
            {
                // Every line ends in a comma, for example "clip.mp4,1024,3," or, with an id above
                // -2, "clip.mp4,1024,3,5,".
                string content = item.name + "," + item.size + "," + item.times.ToString()+ ",";
                if (item.id > -2)
                {
                    content += item.id.ToString() + ",";
                }
                writer.Write(content);
                writer.WriteLine();
            }
            writer.Flush();
            writer.Close();
            return playlistFile;
        }

    }

    /// <summary>
    /// Pairs a set of paths with a one-byte command; nothing in this class interprets the command.
    /// </summary>
    public class UploadObject
    {
        public string[] paths;
        public byte command;

        public UploadObject(string[] paths, byte command)
        {
            this.paths = paths;
            this.command = command;
        }

    }
}
