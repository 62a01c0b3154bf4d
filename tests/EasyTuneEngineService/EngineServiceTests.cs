using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock.QuickBoost;
using Gigabyte.EasyTune.Remoting.Overclock;
using Xunit;
using Service = global::EasyTuneEngineService.EasyTuneEngineService;

namespace Tests.EasyTuneEngineService
{
    /// <summary>One engine service for the test run: its objects keep their IPC addresses for the life of the process.</summary>
    public sealed class EngineService : IDisposable
    {
        public readonly Service Service = new Service();

        public EngineService()
        {
            Sandbox.UseRegistry();
            // ENGINE_CPU sets the processor the service sees. It is set before OnStart, and the
            // hardware test restores it after changing it.
            Environment.SetEnvironmentVariable("ENGINE_CPU", "Intel 0x906EA");
            Sandbox.Call(typeof(Service), Service, "OnStart", (object)new string[0]);
        }

        public T Remote<T>(string uri)
        {
            // Activator.GetObject only builds a proxy; nothing connects until the first call on
            // it.
            return (T)Activator.GetObject(typeof(T), "ipc://NorranoEngine/" + uri);
        }

        public object Field(object target, string name)
        {
            // Reads a private instance field by name. A field that is not found makes GetField
            // return null, and the GetValue call then throws.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public uint Ratio()
        {
            uint ratio;
            TuningValueRange range;
            ((OverclockBasicControlWrapper)Field(Service, "m_overclockBasicMgr")).GetProcessorRatio(out ratio, out range);
            return ratio;
        }

        public void Dispose()
        {
            Sandbox.Call(typeof(Service), Service, "OnStop");
        }
    }

    [CollectionDefinition("Engine service")]
    public class EngineServiceCollection : ICollectionFixture<EngineService> { }

    [Collection("Engine service")]
    public class EngineServiceTests
    {
        readonly EngineService engine;

        public EngineServiceTests(EngineService engine) { this.engine = engine; }

        [Fact]
        public void AClientReachesTheServicesOwnWrappers()
        {
            bool applied;
            // The ratio is read back from the service's own m_overclockBasicMgr, so the test fails
            // if the proxy reached some other object.
            engine.Remote<OverclockBasicControlWrapper>("EasyTune/OverclockBasic").SetProcessorRatio(40, out applied);
            Assert.Equal(40u, engine.Ratio());
        }

        [Fact]
        public void EcoLevelLightsTheEcoLed()
        {
            // The LED change is seen only as console text, so the console writer is swapped for a
            // StringWriter and put back in finally.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                engine.Remote<QuickBoostControlWrapper>("EasyTune/QuickBoost").SetLevel(QuickBoostLevels.ECO_Mode);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("OC button LED: Eco", output.ToString());
        }

        [Fact]
        public void BoardLevelIsPassedToTheGraphicsCard()
        {
            engine.Remote<QuickBoostControlWrapper>("EasyTune/QuickBoost").SetLevel(QuickBoostLevels.EcoMode100);
            // The graphics sync object sits two private fields deep: m_smartBoostOperator, then
            // its m_graphicsSyncMgr.
            var graphics = (QuickBoostGraphicsSynchronization)engine.Field(engine.Field(engine.Service, "m_smartBoostOperator"), "m_graphicsSyncMgr");
            QuickBoostGraphicsLevels level;
            graphics.Read(out level);
            Assert.Equal(QuickBoostGraphicsLevels.Silent, level);
        }

        [Fact]
        public void ANewProcessorIsFlaggedForEasyTuneOnly()
        {
            // HardwareAid is deleted and refreshed once with the first processor id. The second
            // refresh, with a different id, is the one whose flags are checked.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Gigabyte\HardwareAid", false);
            Sandbox.Call(typeof(Service), engine.Service, "RefreshHardwareVerificationInfo");
            Environment.SetEnvironmentVariable("ENGINE_CPU", "Intel 0x906EB");
            try
            {
                Sandbox.Call(typeof(Service), engine.Service, "RefreshHardwareVerificationInfo");
            }
            finally
            {
                // The id is restored even on failure, because later tests share the fixture.
                Environment.SetEnvironmentVariable("ENGINE_CPU", "Intel 0x906EA");
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Gigabyte\HardwareAid"))
            {
                Assert.Equal(1, key.GetValue("EasyTune"));
                Assert.Equal(0, key.GetValue("ThermalConsole"));
            }
        }
    }
}
