/*
 * Launches SetupETEng.exe from a fresh copy of its build output and reads back installers.log,
 * expected to hold one line per installer call ending in its file name and arguments. Run copies
 * the folder, runs the command under a 60-second timeout, then polls for the log. Silent mode must
 * pass setup options to the second installer; window mode under a virtual X display passes none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests.SetupETEng
{
    /// <summary>Runs SetupETEng.exe in a copy of its build output, with the installer stand-ins the build lays under files\.</summary>
    public class SetupETEngTests
    {
        static string[] Run(string command, [CallerFilePath] string source = "")
        {
            // This file is tests/SetupETEng/SetupETEngTests.cs in the repository.
            string output = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "007_SetupETEng", "bin", "Debug", "net48"));
            string folder = Sandbox.NewFolder();
            // Copying "output/." with -a brings every entry, hidden ones too, with their
            // permissions, so each test starts from untouched build output.
            Process.Start("cp", string.Format("-a \"{0}/.\" \"{1}\"", output, folder)).WaitForExit();
            var start = new ProcessStartInfo("timeout", "60 " + command) { WorkingDirectory = folder, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
            }
            // The window starts the main installer without waiting for it.
            string log = Path.Combine(folder, "installers.log");
            // Up to 50 polls of 100 ms, so about five seconds for both lines to appear.
            for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllLines(log).Length == 2); i++) System.Threading.Thread.Sleep(100);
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
