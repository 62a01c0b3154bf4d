/*
 * Checks how RunUpd chooses between installing an update pack and starting ApCent. Run builds a
 * temp folder holding two shell scripts that only leave a mark file, a verInfo.ini describing the
 * pack, and an installed Version in Mono's registry. It then points RunUpd's private static paths
 * at that folder and calls Main. Each test compares which mark appeared and the registry Version
 * afterwards.
 */
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests.RunUpd
{
    public class RunUpdTests
    {
        // Runs RunUpd with an update pack of this version and size claim (or this PackSize line) in a temp folder,
        // with ApCent.exe and UpdPack.exe as scripts that leave a mark; returns the mark left and the registry Version.
        static string[] Run(string packVersion, int sizeOffset, string packSizeLine = null)
        {
            string folder = Directory.GetCurrentDirectory(), dir = Sandbox.NewFolder();
            Directory.SetCurrentDirectory(dir);
            try
            {
                Directory.CreateDirectory("AppCenter");
                File.WriteAllText("ApCent.exe", "#!/bin/sh\ntouch " + dir + "/ApCent\n");
                File.WriteAllText("AppCenter/UpdPack.exe", "#!/bin/sh\ntouch " + dir + "/UpdPack\n");
                System.Diagnostics.Process.Start("chmod", "+x ApCent.exe AppCenter/UpdPack.exe").WaitForExit();
                // PackSize is the script's real length plus sizeOffset, so a 40-byte script with
                // offset 1 gives PackSize=41; a non-null packSizeLine replaces the whole line.
                File.WriteAllText("AppCenter/verInfo.ini", "[Info]\nVer=" + packVersion + "\n" + (packSizeLine
                    ?? "PackSize=" + (new FileInfo("AppCenter/UpdPack.exe").Length + sizeOffset) + "\n"));
                // Calling into Sandbox runs its static constructor, which sets the registry folder
                // before this first registry write.
                Sandbox.UseRegistry();
                // The installed version that the pack's Ver is compared against.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Gigabyte\AppCenter", "Version", "B24.0115.1");

                var program = System.Type.GetType("RunUpd.Program, RunUpd");
                program.GetField("tempFolder", Flags).SetValue(null, dir + "/");
                program.GetField("verInfo", Flags).SetValue(null, dir + "/AppCenter\\verInfo.ini");
                try
                {
                    Sandbox.Call(program, null, "Main");
                }
                finally
                {
                    // Main keeps its single-instance mutex; let it go, or the next run exits the process.
                    var mutex = (Mutex)program.GetField("mutex", Flags).GetValue(null);
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                // Waits at most 50 × 100 ms = 5 s and stops at whichever mark shows up first,
                // since each script runs as a separate process.
                for (int i = 0; i < 50 && !File.Exists("ApCent") && !File.Exists("UpdPack"); i++) Thread.Sleep(100);
                return new[] { File.Exists("ApCent") ? "ApCent" : File.Exists("UpdPack") ? "UpdPack" : "none",
                    (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Gigabyte\AppCenter", "Version", null) };
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

        [Fact]
        public void NewerPackIsStartedAndItsVersionKept()
        {
            // A pack that matches its size claim and is newer starts UpdPack, and the registry
            // Version becomes the pack's Ver.
            Assert.Equal(new[] { "UpdPack", "B24.0301.2" }, Run("B24.0301.2", 0));
        }

        [Theory]
        [InlineData(1, null)]
        [InlineData(0, "")] // no PackSize
        [InlineData(0, "PackSize=0\n")]
        public void PackOfTheWrongSizeStartsApCentInstead(int sizeOffset, string packSizeLine)
        {
            Assert.Equal(new[] { "ApCent", "B24.0115.1" }, Run("B24.0301.2", sizeOffset, packSizeLine));
        }

        [Theory]
        [InlineData("B24.0115.1")]
        [InlineData("B23.1231.5")] // an older build date with a higher minor
        public void PackThatIsNotNewerStartsApCentInstead(string packVersion)
        {
            Assert.Equal(new[] { "ApCent", "B24.0115.1" }, Run(packVersion, 0));
        }
    }
}
