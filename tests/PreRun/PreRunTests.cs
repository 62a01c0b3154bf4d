using System.IO;
using System.Threading;
using Xunit;

namespace Tests.PreRun
{
    public class PreRunTests
    {
        [Fact]
        public void PreRunStartsRunUpdAndRecordsIt()
        {
            string folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Sandbox.NewFolder());
            try
            {
                // On Linux the program's folder comes out empty, so its files are those of the current folder.
                File.WriteAllText("RunUpd.exe", "#!/bin/sh\ntouch started\n");
                System.Diagnostics.Process.Start("chmod", "+x RunUpd.exe").WaitForExit();
                Sandbox.Call(typeof(global::PreRun.LogFile).Assembly.GetType("PreRun.Program"), null, "Main");
                for (int i = 0; i < 50 && !File.Exists("started"); i++) Thread.Sleep(100);
                Assert.True(File.Exists("started"));
                Assert.Equal(new[] { "[Setting]", "PreRun=1" }, File.ReadAllLines("setting.ini"));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }
    }
}
