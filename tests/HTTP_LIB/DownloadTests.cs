/*
 * Checks how HTTP_DL_LIB reports a finished download through its second callback: status 3 when
 * the server lacks the file, and status 2 after a cancel.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Dl = HTTP_LIB.HTTP_DL_LIB;

namespace Tests.HTTP_LIB
{
    public class DownloadTests
    {
        [Fact]
        public void MissingFileCompletesAsFailedAndLeavesNoFile()
        {
            using (new StandInServer())
            {
                var done = new AutoResetEvent(false);
                var result = new Dl.DL_Status_str();
                var http = new Dl(s => { }, s => { result = s; done.Set(); });
                // The folder is given with a trailing slash, and the test looks for the file at
                // that folder plus the name.
                string dir = Sandbox.NewFolder() + "/";

                http.DL_File("EasyTune", "nothing.ini", dir);

                Assert.True(done.WaitOne(20000));
                Assert.Equal(3, result.DL_Status);
                Assert.False(File.Exists(dir + "nothing.ini"));

                // size starts at 5 so the assertion shows that the header request set it to 0 for
                // a missing file rather than leaving it alone.
                int size = 5;
                string name = "";
                Dl.Get_File_Header_VIA_HTTP(http.Get_DL_Server_Addr() + "nothing.ini", ref size, ref name);
                Assert.Equal(0, size);
            }
        }

        [Fact]
        public void CancelledDownloadCompletesWithStatus2()
        {
            // A server that takes the connection and never answers keeps the download running.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var done = new AutoResetEvent(false);
                var result = new Dl.DL_Status_str();
                var http = new Dl(s => { }, s => { result = s; done.Set(); });

                http.DL_File("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/big.exe", Sandbox.NewFolder());
                // Accepting the connection first makes sure the download is under way before it is
                // cancelled.
                silent.AcceptTcpClient();
                http.CancelAsyncDL();

                Assert.True(done.WaitOne(20000));
                Assert.Equal(2, result.DL_Status);
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
