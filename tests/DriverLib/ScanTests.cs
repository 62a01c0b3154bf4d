/*
 * Runs Update_Lib.Get_Update_List with its device list read from the text file named by
 * BDR_INFO_FILE. Scan waits for the Search_Success_Fun callback and returns the full paths of the
 * three XML files the library writes under XML_file_path. The tests vary whether the download
 * server holds each package or answers at all, and which installed versions the registry lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Tests.HTTP_LIB;
using Xunit;

namespace Tests.DriverLib
{
    /// <summary>
    /// Update_Lib.Get_Update_List through the BDR_info stand-in and the stand-in download server.
    /// </summary>
    public class ScanTests
    {
        // Status|Desp|Tip|Path|ExeFile|CurrentVer|InstalledVer|DriverNum|DriverItem (see stubs/native/BDR_info.c)
        const string Devices =
            "1|Chipset Driver|Chipset driver|Chipset|Setup.exe|10.1.2|10.1.1|100|1\n" +
            "1|LAN Driver|Network driver|LAN|Setup.exe|10.2.0|9.0.0|101|2\n" +
            "1|Audio Driver|Audio driver|Audio|Setup.exe|6.0.9|6.0.9|102|3\n" +
            "1|Card Reader|Reader driver|Reader|Setup.exe|1.1|1.0|103|4\n" +
            "2|EasyTune|Tuning utility|||1.0|0|0|1005\n" +
            "3|Cloud Backup|Backup utility|Util|Setup.exe|2.0.1|0|378|4\n";

        public static string[] Scan(out int count)
        {
            string dir = Sandbox.NewFolder();
            File.WriteAllText(Path.Combine(dir, "devices.txt"), Devices);
            Environment.SetEnvironmentVariable("BDR_INFO_FILE", Path.Combine(dir, "devices.txt"));
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                var done = new ManualResetEvent(false);
                // n starts at -2 so an unset count stands apart from any value the callback
                // passes. The event lets the test wait up to a minute for that callback.
                int n = -2;
                var lib = new Driver_Lib.Update_Lib();
                lib.Search_Success_Fun += sel => { n = sel; done.Set(); };
                lib.Get_Update_List(true);
                Assert.True(done.WaitOne(60000));
                count = n;
                // The file names are appended to XML_file_path by plain concatenation. They are
                // resolved with GetFullPath while the sandbox folder is still current, so a
                // relative path points into it.
                return new[] { "Update.xml", "APUpdate.xml", "Util.xml" }.Select(f => Path.GetFullPath(lib.XML_file_path + f)).ToArray();
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        static string[] Listed(string xml)
        {
            return XDocument.Load(xml).Root.Elements().Select(e => (string)e.Attribute("Desp")).ToArray();
        }

        [Fact]
        public void ScanListsNewerDriversTheServerHolds()
        {
            int count;
            string[] files;
            string root;
            using (var server = new StandInServer())
            {
                files = Scan(out count);
                root = server.Root;
            }

            // The count is 6, one for each row of Devices, both here and with no server.
            Assert.Equal(6, count);
            // LAN 10.2.0 is newer than 9.0.0 (compared by number, not as text); audio is not newer
            // than installed; the card reader's package is not on the server.
            Assert.Equal(new[] { "Chipset Driver", "LAN Driver" }, Listed(files[0]));
            var lan = XDocument.Load(files[0]).Root.Elements().ElementAt(1);
            Assert.Equal("1", (string)lan.Attribute("ind"));
            // The address is built from the row's Path, DriverNum, CurrentVer and upper-cased
            // ExeFile: LAN, 101, 10.2.0 and Setup.exe give LAN/101_10.2.0_SETUP.EXE.
            Assert.EndsWith("/FileList/Swhttp/DriverUpd/LAN/101_10.2.0_SETUP.EXE", (string)lan.Attribute("Web_Address"));
            // FSize_byte must equal the length of the file the server holds, since the device row
            // carries no size.
            Assert.Equal(new FileInfo(Path.Combine(root, "FileList/Swhttp/DriverUpd/LAN/101_10.2.0_SETUP.EXE")).Length.ToString(),
                (string)lan.Attribute("FSize_byte"));

            var ap = XDocument.Load(files[1]).Root.Elements().Single();
            Assert.Equal("5", (string)ap.Attribute("num"));
            var util = XDocument.Load(files[2]).Root.Elements().Single();
            Assert.Equal("1", (string)util.Attribute("Install"));
        }

        [Fact]
        public void ScanWithServerStoppedListsNoDriver()
        {
            // tHttp points at a port that was just free and has been released, so no server
            // answers there.
            StandInServer.SetServer("http://127.0.0.1:" + StandInServer.FreePort() + "/FileList/Swhttp/LiveUpdate4/");
            int count;
            string[] files = Scan(out count);

            Assert.Equal(6, count);
            // With no server, neither drivers nor utilities are listed, though all rows are still
            // counted.
            Assert.Empty(Listed(files[0]));
            Assert.Empty(Listed(files[2]));
        }

        [Fact]
        public void InstalledVersionsInRegistryDecide()
        {
            // Installed versions are written under DownloadCenter\Sub, keyed by description, and
            // the test expects them to take the place of the device file's InstalledVer.
            Sandbox.UseRegistry();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DownloadCenter\Sub"))
            {
                key.SetValue("Chipset Driver", "10.1.2");
                key.SetValue("LAN Driver", "10.1.0");
                key.SetValue("Audio Driver", "6.0.9");
            }
            try
            {
                int count;
                string[] files;
                using (new StandInServer())
                    files = Scan(out count);

                var lan = XDocument.Load(files[0]).Root.Elements().Single();
                Assert.Equal("LAN Driver", (string)lan.Attribute("Desp"));
                // Chipset 10.1.2 now equals its current version and audio stays equal, so only LAN
                // is listed. Its I_Ver is 10.1.0 from the registry, not 9.0.0.
                Assert.Equal("10.1.0", (string)lan.Attribute("I_Ver"));
            }
            finally
            {
                // The key is removed so later scans see only the device file's installed versions.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DownloadCenter");
            }
        }
    }
}
