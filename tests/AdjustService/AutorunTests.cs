/*
 * Checks the service's autorun step. With the autorun DWORD set to 1, one run of
 * AutoRunTimer_Handler writes the PreRun field of AdjustService.Program into the machine RunOnce
 * key under the name PreRun. With 0, it writes nothing there.
 */
using Microsoft.Win32;
using Xunit;

namespace Tests.AdjustService
{
    public class AutorunTests
    {
        const string RunOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        static object Tick(int autorun)
        {
            Sandbox.UseRegistry();
            // RunOnce is deleted and recreated empty so that a PreRun value left by the other test
            // cannot satisfy, or spoil, this run's check.
            Registry.LocalMachine.DeleteSubKeyTree(RunOnce, false);
            Registry.LocalMachine.CreateSubKey(RunOnce).Close();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GIGABYTE\AppCenter"))
                key.SetValue("autorun", autorun, RegistryValueKind.DWord);
            typeof(global::AdjustService.Service1).Assembly.GetType("AdjustService.Program").GetField("PreRun").SetValue(null, @"C:\Svc\PreRun.exe");
            var service = new global::AdjustService.Service1();
            Sandbox.Call(typeof(global::AdjustService.Service1), service, "AutoRunTimer_Handler", null, null);
            using (var key = Registry.LocalMachine.OpenSubKey(RunOnce))
                return key.GetValue("PreRun");
        }

        [Fact]
        public void AutorunWritesThePreRunEntry()
        {
            Assert.Equal(@"C:\Svc\PreRun.exe", Tick(1));
        }

        [Fact]
        public void AutorunOffWritesNothing()
        {
            Assert.Null(Tick(0));
        }
    }
}
