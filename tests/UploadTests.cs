/*
 * Checks the name rules of FileCheckUtil and the list file that UploadManage writes for a play
 * list, using fixed names and a throwaway folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using CALVATO.lib;
using CALVATO.mode;
using Xunit;

namespace Client.Tests
{
    public class UploadTests
    {
        [Fact]
        public void FileCheckUtil_AcceptsVideosAndPicturesOnly()
        {
            // The upper-case MP4 is accepted, so the extension check is expected to ignore case.
            // An empty name is refused.
            Assert.True(FileCheckUtil.isSupportFile("holiday.MP4"));
            Assert.True(FileCheckUtil.isSupportFile("logo.jpeg"));
            Assert.False(FileCheckUtil.isSupportFile("notes.txt"));
            Assert.False(FileCheckUtil.isSupportFile(""));
        }

        [Fact]
        public void FileCheckUtil_TellsUpdateFilesAndSpecialCharacters()
        {
            // A name with no extension, such as XT_calvato_v2, counts as an update file, and so
            // does one ending in .apk.
            Assert.True(FileCheckUtil.isUpdateFile("XT_calvato_v2"));
            Assert.True(FileCheckUtil.isUpdateFile("firmware.apk"));
            Assert.False(FileCheckUtil.isUpdateFile("holiday.mp4"));
            // Brackets and commas count as special characters; underscores and spaces do not.
            Assert.True(FileCheckUtil.hasSpecialChar("list(1)"));
            Assert.True(FileCheckUtil.hasSpecialChar("a,b"));
            Assert.False(FileCheckUtil.hasSpecialChar("Union_hall 1"));
        }

        [Fact]
        public void WriteToListFile_WritesALinePerItem()
        {
            // A fresh GUID keeps each run in its own folder. The trailing separator matters
            // because the expected path is the folder and list.txt joined as plain text.
            string folder = Path.Combine(Path.GetTempPath(), "listfile" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            ObservableCollection<PlayListItem> items = new ObservableCollection<PlayListItem> {
                new PlayListItem { name = "a.mp4", size = "1024", times = 3 },
                new PlayListItem { name = "b.mp4", size = "2048", times = 1, id = 5 },
            };
            try
            {
                string file = new UploadManage().writeToListFile(items, "list.txt", folder);
                Assert.Equal(folder + "list.txt", file);
                // Each line holds name, size, times and id, joined by commas and ending in a
                // comma. The item whose id is not set gets an empty id field.
                Assert.Equal(new[] { "a.mp4,1024,3,", "b.mp4,2048,1,5," }, File.ReadAllLines(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
