using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.SetupETEng
{
    /// <summary>Runs SetupETEng.exe in a folder laid out as its build lays it, with the installer stand-ins under files\.</summary>
    public class SetupETEngTests
    {
        static string[] Run(string command)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string folder = Sandbox.NewFolder();
            foreach (string file in Directory.GetFiles(bin, "System.*.dll")) { File.Copy(file, Path.Combine(folder, Path.GetFileName(file))); }
            File.Copy(Path.Combine(bin, "SetupETEng.exe"), Path.Combine(folder, "SetupETEng.exe"));
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            foreach (string name in new[] { "UpdPack.exe", "Setup.exe" })
            {
                // Mono maps '\\' to '/' when it writes, so the names that hold a backslash are made by cp.
                File.Copy(Path.Combine(bin, "Installer.exe"), Path.Combine(folder, "files", name));
                Process.Start("cp", string.Format("\"{0}\" \"{1}/files\\{2}\"", Path.Combine(bin, "Installer.exe"), folder, name)).WaitForExit();
            }
            var start = new ProcessStartInfo("timeout", "60 " + command) { WorkingDirectory = folder, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
            }
            string log = Path.Combine(folder, "installers.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void SilentModeRunsBothInstallersInTurn()
        {
            string[] calls = Run("mono SetupETEng.exe -s");
            Assert.Equal(2, calls.Length);
            Assert.EndsWith("UpdPack.exe ", calls[0]);
            Assert.EndsWith(@"Setup.exe [/W] [-s] [-f2c:\app.log] [-f1files\setup.iss]", calls[1]);
        }

        [Fact]
        public void WindowModeRunsBothInstallersAndCloses()
        {
            string[] calls = Run("xvfb-run -a mono SetupETEng.exe");
            Assert.Equal(2, calls.Length);
            Assert.EndsWith("UpdPack.exe ", calls[0]);
            Assert.EndsWith("Setup.exe ", calls[1]);
        }
    }
}
