/*
 * Runs EngineInit's Main with no engine service in place and checks that it leaves no RunOnce
 * value named for the engine service.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Tests.EngineInit
{
    public class EngineInitTests
    {
        [Fact]
        public void WithoutTheEngineServiceNothingIsWritten()
        {
            Sandbox.UseRegistry();
            const string RunOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            // Any value left from an earlier run is deleted first, so the null check reflects this
            // run alone.
            Registry.LocalMachine.CreateSubKey(RunOnce).DeleteValue("EasyTuneEngineService", false);
            string folder = Environment.CurrentDirectory;
            try
            {
                Type program = typeof(global::EngineInit.EasyTuneEngineServiceControl).Assembly.GetType("EngineInit.Program");
                Sandbox.Call(program, null, "Main", (object)new string[0]);
            }
            finally
            {
                // The current folder is shared by later code, so it is restored whatever Main did
                // to it.
                Environment.CurrentDirectory = folder;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RunOnce))
            {
                Assert.Null(key.GetValue("EasyTuneEngineService"));
            }
        }
    }
}
