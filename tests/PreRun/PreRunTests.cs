using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests.PreRun
{
    public class PreRunTests
    {
        // Runs PreRun in a temp folder, with RunUpd.exe there as a script that leaves a mark or with
        // no RunUpd.exe; returns the folder.
        static string Run(bool withRunUpd)
        {
            string folder = Directory.GetCurrentDirectory(), dir = Sandbox.NewFolder();
            Directory.SetCurrentDirectory(dir);
            try
            {
                // On Linux the program's folder comes out empty, so its files are those of the current folder.
                if (withRunUpd)
                {
                    File.WriteAllText("RunUpd.exe", "#!/bin/sh\ntouch started\n");
                    System.Diagnostics.Process.Start("chmod", "+x RunUpd.exe").WaitForExit();
                }
                try
                {
                    Sandbox.Call(typeof(global::PreRun.LogFile).Assembly.GetType("PreRun.Program"), null, "Main");
                }
                catch (TargetInvocationException) when (!withRunUpd)
                {
                    // The failed start leaves Main with its exception.
                }
                for (int i = 0; i < 50 && withRunUpd && !File.Exists("started"); i++) Thread.Sleep(100);
                return dir;
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        [Fact]
        public void PreRunStartsRunUpdAndRecordsIt()
        {
            string dir = Run(true);
            Assert.True(File.Exists(Path.Combine(dir, "started")));
            Assert.Equal(new[] { "[Setting]", "PreRun=1" }, File.ReadAllLines(Path.Combine(dir, "setting.ini")));
        }

        [Fact]
        public void WithoutRunUpdNoFlagIsWritten()
        {
            Assert.False(File.Exists(Path.Combine(Run(false), "setting.ini")));
        }
    }
}
