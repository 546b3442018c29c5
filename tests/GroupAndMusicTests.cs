/*
 * Round-trip tests for two file-backed lists: device groups saved by UnionList, and music clips
 * with an open-time window saved by MusicList. Each test writes through one instance and reads
 * through a fresh one, so values can only come back from the files in the app's base directory.
 * The constructor and Dispose both delete those files, so every test starts and ends without them.
 * Two tests write raw text to pin down how malformed or older lines are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CALVATO;
using CALVATO.lib;
using CALVATO.mode;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Device groups (unionList.txt) and the serial-port music list (comMusicList.txt).
    /// </summary>
    public class GroupAndMusicTests : IDisposable
    {
        /// <summary>
        /// These must be the files the list classes use, or the deletes and raw writes below would
        /// not touch their saved state.
        /// </summary>
        private readonly string unionFile = AppDomain.CurrentDomain.BaseDirectory + "unionList.txt";
        private readonly string musicFile = AppDomain.CurrentDomain.BaseDirectory + "comMusicList.txt";

        public GroupAndMusicTests()
        {
            // Deleting here removes files left by an earlier run; File.Delete does not throw when
            // a file is absent.
            Dispose();
        }

        public void Dispose()
        {
            File.Delete(unionFile);
            File.Delete(musicFile);
        }

        [Fact]
        public void UnionList_GivesBackTheGroupWritten()
        {
            List<SsdpDevice> devices = new List<SsdpDevice> {
                new SsdpDevice("D1", "127.0.0.2"), new SsdpDevice("D2", "127.0.0.3"),
                new SsdpDevice("D3", "127.0.0.4"), new SsdpDevice("D4", "127.0.0.5"),
                new SsdpDevice("D5", "127.0.0.6"), new SsdpDevice("D6", "127.0.0.7"),
            };
            // Six devices check that every entry survives, not just the first; the master is
            // devices[0], so its name is checked separately after the read.
            new UnionList().write(new List<UnionData> { new UnionData("Hall", 2, 3, 1, devices, devices[0]) });

            List<UnionData> groups = new UnionList().read();
            Assert.Single(groups);
            UnionData group = groups[0];
            Assert.Equal("Hall", group.name);
            Assert.Equal(2, group.row);
            Assert.Equal(3, group.column);
            Assert.Equal(1, group.isTop);
            Assert.Equal("D1", group.masterDevice.name);
            Assert.Equal(6, group.devices.Count);
            Assert.Equal("D6", group.devices[5].name);
            Assert.Equal("127.0.0.7", group.devices[5].ip);
        }

        [Fact]
        public void UnionList_AnEmptyListWrittenClearsTheSavedGroups()
        {
            List<SsdpDevice> devices = new List<SsdpDevice> { new SsdpDevice("D1", "127.0.0.2") };
            new UnionList().write(new List<UnionData> { new UnionData("Hall", 1, 1, 0, devices, devices[0]) });
            // This second write must replace the file rather than append to it, or the Hall group
            // would still be read back.
            new UnionList().write(new List<UnionData>());

            Assert.Empty(new UnionList().read());
        }

        [Fact]
        public void UnionList_AMalformedDeviceLineFailsTheWholeRead()
        {
            // The header Hall,1,2,0 is valid, but the device entry D2 has no address, and that one
            // bad entry makes read return null rather than a partial list.
            File.WriteAllText(unionFile, "Hall,1,2,0\nD1,127.0.0.2#D2\n");
            Assert.Null(new UnionList().read());
        }

        [Fact]
        public void MusicList_GivesBackTheClipsAndTheTimes()
        {
            MusicList saved = new MusicList();
            saved.setTime(true, "08:30:00", "22:15:00");
            saved.write(new List<Music> { new Music(1, "first.mp3", 3, 2, false), new Music(2, "second.mp3", 7, 1, true) });

            // A new instance shows that the times came from the file, not from setTime on saved.
            MusicList read = new MusicList();
            List<Music> clips = read.read();
            Assert.Equal(2, clips.Count);
            Assert.Equal("first.mp3", clips[0].Path);
            Assert.Equal(3, clips[0].ToIndex);
            Assert.Equal(2, clips[0].Times);
            Assert.False(clips[0].Loop);
            Assert.True(clips[1].Loop);
            Assert.True(read.isOpenTime);
            Assert.Equal("08:30:00", read.startTime);
            Assert.Equal("22:15:00", read.stopTime);
        }

        [Fact]
        public void MusicList_AnOlderLineWithoutTheLoopFlagLoops()
        {
            // The four fields map to index 1, path old.mp3, ToIndex 4 and Times 1; the missing
            // fifth field is read as Loop true.
            File.WriteAllText(musicFile, "1,old.mp3,4,1\n");
            List<Music> clips = new MusicList().read();
            Assert.Single(clips);
            Assert.True(clips[0].Loop);
            Assert.Equal(4, clips[0].ToIndex);
        }
    }
}
