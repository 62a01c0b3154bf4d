/*
 * Runs the button service beside the shared engine fixture. Clicks are lines appended to the file
 * named by ENGINE_BUTTONS, and the test polls the engine's wrappers until the click shows. xUnit
 * builds a new instance for each test, so a service is started and stopped per test, while the
 * engine's state carries over between tests.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock.QuickBoost;
using Gigabyte.EasyTune.Remoting.Overclock;
using Tests.EasyTuneEngineService;
using Xunit;
using Service = global::OcButtonService.OcButtonService;

namespace Tests.OcButtonService
{
    /// <summary>The button service runs beside the engine service; clicks are lines appended to its input file.</summary>
    [Collection("Engine service")]
    public class OcButtonServiceTests : IDisposable
    {
        readonly EngineService engine;
        readonly string buttons = Path.Combine(Sandbox.NewFolder(), "OcButtons.txt");
        readonly Service service;

        public OcButtonServiceTests(EngineService engine)
        {
            this.engine = engine;
            // The variable is set before OnStart so the new service instance works on this test's
            // own file.
            Environment.SetEnvironmentVariable("ENGINE_BUTTONS", buttons);
            service = new Service();
            Sandbox.Call(typeof(Service), service, "OnStart", (object)new string[0]);
        }

        public void Dispose()
        {
            Sandbox.Call(typeof(Service), service, "OnStop");
        }

        QuickBoostControlWrapper QuickBoost { get { return (QuickBoostControlWrapper)engine.Field(engine.Service, "m_quickBoostMgr"); } }

        uint BaseClock()
        {
            TuningConfigData data;
            ((OverclockBasicControlWrapper)engine.Field(engine.Service, "m_overclockBasicMgr")).GetProcessorBaseClock(out data);
            return data.CurrentValue;
        }

        void Press(string line, Func<bool> done)
        {
            File.AppendAllText(buttons, line + "\n");
            // Press polls up to 50 times, 100 ms apart, about five seconds. It returns without
            // failing, so the assertions after each press are what catch a click that never took
            // effect.
            for (int i = 0; i < 50 && !done(); i++) { Thread.Sleep(100); }
        }

        [Fact]
        public void ClicksChangeTheEngineState()
        {
            Assert.Equal(QuickBoostLevels.Normal_Mode, QuickBoost.CurrentLevel);
            Press("eco", () => QuickBoost.CurrentLevel == QuickBoostLevels.ECO_Mode);
            Assert.Equal(QuickBoostLevels.ECO_Mode, QuickBoost.CurrentLevel);
            // After eco the ratio is at MinimumRatio, and ratio+ is expected to raise it by
            // exactly one.
            Assert.Equal(OverclockBasicControlWrapper.MinimumRatio, engine.Ratio());
            Press("ratio+", () => engine.Ratio() != OverclockBasicControlWrapper.MinimumRatio);
            Assert.Equal(OverclockBasicControlWrapper.MinimumRatio + 1, engine.Ratio());
            uint baseClock = BaseClock();
            Press("bclk- gear", () => BaseClock() != baseClock);
            // bclk- gear is expected to lower CurrentValue by 100.
            Assert.Equal(baseClock - 100, BaseClock());
        }

        [Fact]
        public void TurboWithoutRealTimeOverclockSetsTheLevel()
        {
            // The level is reset first because earlier tests in the collection may have left it
            // elsewhere.
            QuickBoost.SetLevel(QuickBoostLevels.Normal_Mode);
            uint ratio = engine.Ratio();
            // ENGINE_REALTIME set to 0 turns real-time overclock off for this press. Turbo should
            // then change the level but leave the ratio alone, and the variable is cleared again
            // in finally.
            Environment.SetEnvironmentVariable("ENGINE_REALTIME", "0");
            try
            {
                Press("turbo", () => QuickBoost.CurrentLevel == QuickBoostLevels.Turbo_Mode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ENGINE_REALTIME", null);
            }
            Assert.Equal(QuickBoostLevels.Turbo_Mode, QuickBoost.CurrentLevel);
            Assert.Equal(ratio, engine.Ratio());
        }

        [Fact]
        public void ResumeAppliesTheSwitch()
        {
            var board = (Gigabyte.WmiAcpi.Overclock.OverclockButtons)engine.Field(service, "m_overclockButtonsMgr");
            Gigabyte.WmiAcpi.EcoTurboModes mode = Gigabyte.WmiAcpi.EcoTurboModes.Normal;
            Press("switch turbo", () => { board.GetEcoTurboMode(out mode); return mode == Gigabyte.WmiAcpi.EcoTurboModes.Turbo; });
            // The switch press moves only the board's mode. After the resume event, the engine's
            // level is expected to follow it to Turbo.
            Sandbox.Call(typeof(Service), service, "OnPowerEvent", PowerBroadcastStatus.ResumeSuspend);
            Assert.Equal(QuickBoostLevels.Turbo_Mode, QuickBoost.CurrentLevel);
        }
    }
}
