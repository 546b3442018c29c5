/*
 * Checks SaveSyncVideo.write over a real loopback TCP connection. The constructor opens a listener
 * on a free port, connects local to it and accepts the other end as peer. Bytes sent on peer
 * therefore arrive on local, which is the socket write reads from. The file saved under the test
 * name is deleted before and after each test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CALVATO.lib;
using Xunit;

namespace Client.Tests
{
    public class SyncDownloadTests : IDisposable
    {
        private const string name = "sync_test.mp4";
        /// <summary>
        /// Port 0 lets the system pick a free port; LocalEndpoint then reports the port chosen.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private Socket peer;
        private Socket local;

        public SyncDownloadTests()
        {
            File.Delete(SaveSyncVideo.getPath(name));
            listener.Start();
            local = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // With a five-second receive timeout, a read on local that gets no data throws after
            // that time instead of blocking forever.
            local.ReceiveTimeout = 5000;
            local.Connect((IPEndPoint)listener.LocalEndpoint);
            peer = listener.AcceptSocket();
        }

        public void Dispose()
        {
            local.Close();
            peer.Close();
            listener.Stop();
            File.Delete(SaveSyncVideo.getPath(name));
        }

        [Fact]
        public void Write_StoresWhatThePeerSends()
        {
            byte[] video = new byte[100000];
            // Seed 7 makes every run send the same 100000 bytes.
            new Random(7).NextBytes(video);
            peer.Send(video);

            // write is expected to return 1 when it stored the file and 0 when a complete copy
            // already exists, as the second call shows.
            Assert.Equal(1, new SaveSyncVideo(name).write(local, video.Length));
            Assert.True(SaveSyncVideo.videoExist(name));
            Assert.Equal(video, File.ReadAllBytes(SaveSyncVideo.getPath(name)));
            // A complete copy is not fetched again.
            Assert.Equal(0, new SaveSyncVideo(name).write(local, video.Length));
        }

        [Fact]
        public void Write_LeavesWhatFollowsTheFileInTheStream()
        {
            peer.Send(new byte[] { 1, 2, 3, 4, 5, 6 });
            // The pause lets all six bytes reach local before write starts, so write could read
            // past the four it was asked for. The test checks that it does not, by reading the
            // remaining 5 and 6 afterwards.
            System.Threading.Thread.Sleep(200);

            Assert.Equal(1, new SaveSyncVideo(name).write(local, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(SaveSyncVideo.getPath(name)));
            byte[] rest = new byte[2];
            Assert.Equal(2, local.Receive(rest));
            Assert.Equal(new byte[] { 5, 6 }, rest);
        }

        [Fact]
        public void Write_DropsThePartialFileWhenThePeerCloses()
        {
            peer.Send(new byte[10]);
            // Shutting down peer's send side makes local see the end of the stream after 10 of the
            // promised 1000 bytes. write must then return -1 and leave no file.
            peer.Shutdown(SocketShutdown.Send);

            Assert.Equal(-1, new SaveSyncVideo(name).write(local, 1000));
            Assert.False(SaveSyncVideo.videoExist(name));
        }
    }
}
