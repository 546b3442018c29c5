/*
 * Checks that Password and SSDPDbs keep their data in password.txt and ssdp.txt in the program's
 * base directory, by writing through one instance and reading through a fresh one. xUnit builds a
 * new instance for each test and calls Dispose after it, and the constructor also calls Dispose.
 * As a result each test starts and ends with neither file present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CALVATO.lib;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Passwords and found devices, both kept in files beside the program.
    /// </summary>
    public class DeviceMemoryTests : IDisposable
    {
        private readonly string passwordFile = AppDomain.CurrentDomain.BaseDirectory + "password.txt";
        private readonly string ssdpFile = AppDomain.CurrentDomain.BaseDirectory + "ssdp.txt";

        public DeviceMemoryTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so cleanup works whether or not
            // a test created the files.
            File.Delete(passwordFile);
            File.Delete(ssdpFile);
        }

        [Fact]
        public void Password_IsRememberedAcrossInstancesUntilDeleted()
        {
            new Password().write("CALVATO_65S_0042,12345678");
            Assert.Equal("12345678", new Password().getPassword("CALVATO_65S_0042"));

            Password saved = new Password();
            // saved looks the name up before deleting, so delete runs on an instance that has
            // already read the file.
            saved.getPassword("CALVATO_65S_0042");
            saved.delete("CALVATO_65S_0042,12345678");
            Assert.Equal("", new Password().getPassword("CALVATO_65S_0042"));
        }

        [Fact]
        public void Password_AWriteBeforeAnyLookupKeepsTheSavedOnes()
        {
            new Password().write("CALVATO_65S_0001,11111111");
            Password password = new Password();
            // password writes before it has looked anything up. The test expects the entry saved
            // by the earlier instance to survive this write.
            password.write("CALVATO_65S_0002,22222222");
            Assert.Equal("11111111", password.getPassword("CALVATO_65S_0001"));

            Password other = new Password();
            // other deletes without any lookup first. A fresh instance must still find the first
            // entry.
            other.delete("CALVATO_65S_0002,22222222");
            Assert.Equal("11111111", new Password().getPassword("CALVATO_65S_0001"));
        }

        [Fact]
        public void SsdpDbs_GivesBackTheDevicesWritten()
        {
            // Only the first device sets isSupportTcpSearch. The second keeps its default, which
            // reading must give back as false.
            new SSDPDbs().write(new List<SsdpDevice> {
                new SsdpDevice("CALVATO_65S_1", "127.0.0.2") { isSupportTcpSearch = true },
                new SsdpDevice("CALVATO_65S_2", "127.0.0.3"),
            });

            List<SsdpDevice> devices = new SSDPDbs().read();
            Assert.Equal(2, devices.Count);
            Assert.Equal("CALVATO_65S_1", devices[0].name);
            Assert.Equal("127.0.0.2", devices[0].ip);
            Assert.True(devices[0].isSupportTcpSearch);
            Assert.False(devices[1].isSupportTcpSearch);
        }

        [Fact]
        public void SsdpDbs_KeepsTheOldFileOnEmptyWriteAndStopsAtABadLine()
        {
            // Line A has no third field, line B has a third field that is neither True nor False,
            // and line C has a valid one.
            File.WriteAllText(ssdpFile, "A,127.0.0.2\nB,127.0.0.3,maybe\nC,127.0.0.4,True\n");
            // An empty list is expected to leave the file unchanged. Reading then stops at the
            // line holding maybe, so only A comes back, with the flag false because its line has
            // none.
            new SSDPDbs().write(new List<SsdpDevice>());

            List<SsdpDevice> devices = new SSDPDbs().read();
            Assert.Single(devices);
            Assert.Equal("A", devices[0].name);
            Assert.False(devices[0].isSupportTcpSearch);
        }
    }
}
