/*
 * Checks the service's clock correction against two listeners on this machine. A TCP one answers
 * any request with an empty HTTP 200 reply. A UDP one on port 123 sends one 48-byte NTP reply set
 * an hour ahead of now. The result is whatever the handler wrote to SetLocalTime.txt in a fresh
 * current folder, or null if it wrote nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace Tests.AdjustService
{
    public class ClockTests
    {
        // One clock tick, the NTP server's reply starting with this byte; returns what SetLocalTime.txt got, or null.
        static string Tick(byte header, out DateTime server)
        {
            // This machine answers for the web probe and, one hour ahead, for the NTP server.
            var web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            // NTP uses UDP port 123, so the port is fixed rather than picked free, and the test
            // needs it unused on loopback.
            var ntp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123));
            // An hour ahead gives a server time plainly different from the local clock. The caller
            // gets that time back through server to build the text it expects.
            DateTime ahead = server = DateTime.UtcNow.AddHours(1);
            Task.Run(() =>
            {
                using (var client = web.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            Task.Run(() =>
            {
                var peer = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = ntp.Receive(ref peer), reply = new byte[48];
                reply[0] = header;
                reply[1] = 1;    // stratum
                // Bytes 40 to 47 of the request, the client's transmit timestamp, are echoed into
                // the originate field at offset 24, as an NTP server does.
                Array.Copy(request, 40, reply, 24, 8);
                // Whole seconds since 1900 are cast to uint and reversed from the machine's
                // little-endian order into NTP's network order. They land in the timestamp at
                // offset 32, with the fraction bytes left zero.
                byte[] seconds = BitConverter.GetBytes((uint)(ahead - new DateTime(1900, 1, 1)).TotalSeconds);
                Array.Reverse(seconds);
                Array.Copy(seconds, 0, reply, 32, 4);
                ntp.Send(reply, 48, peer);
            });

            Sandbox.UseRegistry();
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Gigabyte\AppCenter"))
            {
                key.SetValue("TimeCorrection", 1, RegistryValueKind.DWord);
                key.SetValue("http://www.contoso.example", "http://localhost:" + ((IPEndPoint)web.LocalEndpoint).Port);
                key.SetValue("pool.ntp.org", "localhost");
            }
            string folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Sandbox.NewFolder());
            try
            {
                Sandbox.Call(typeof(global::AdjustService.Service1), new global::AdjustService.Service1(), "TimeCorrectionTimer_Handler", null, null);
                return File.Exists("SetLocalTime.txt") ? File.ReadAllText("SetLocalTime.txt").Trim() : null;
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
                web.Stop();
                ntp.Close();
            }
        }

        [Fact]
        public void ClockThatIsOffIsSetFromTheTimeServer()
        {
            DateTime server;
            string set = Tick(0x24, out server); // version 4, server
            Assert.Equal(server.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), set);
        }

        [Fact]
        public void ReplyThatIsNotFromAServerSetsNoClock()
        {
            DateTime server;
            Assert.Null(Tick(0x23, out server)); // version 4, client mode
        }
    }
}
