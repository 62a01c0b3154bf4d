using System.IO;
using System.Threading;
using Xunit;

namespace Tests.PreRun
{
    public class ShellRunTests
    {
        [Fact]
        public void ShellRunStartsTheProgram()
        {
            string dir = Sandbox.NewFolder();
            string script = Path.Combine(dir, "run.sh");
            File.WriteAllText(script, "#!/bin/sh\ntouch \"$1\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            string mark = Path.Combine(dir, "started");

            var program = typeof(global::PreRun.LogFile).Assembly.GetType("PreRun.Program");
            Assert.Equal(0, Sandbox.Call(program, null, "ShellRun", script, mark, true));
            Assert.True(File.Exists(mark));
        }
    }
}
