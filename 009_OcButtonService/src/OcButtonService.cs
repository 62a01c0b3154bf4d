/*
 * Runs as a Windows service that turns motherboard overclock-button notifications into tuning
 * calls on a separate engine service. OnStart watches the engine. If the engine is running, it
 * builds the engine modules and the button manager, enables the Eco/Turbo buttons and syncs the
 * quick-boost level to the current button mode. Otherwise a 5-second timer asks the engine to
 * start, and the engine's Running event does the same setup later. Each button handler first
 * checks that the engine is installed and running and its module exists, then changes the CPU
 * multiplier, base clock or quick-boost level, logging any exception. The engine's Stopped event
 * frees the modules and stops this service.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Diagnostics;

namespace OcButtonService
{
    public partial class OcButtonService : ServiceBase
    {
        /// <summary>
        /// Watches the engine service and raises Running/Stopped. It is created in OnStart and set
        /// to null in OnStop, and every button handler reads it to decide whether the engine can be
        /// used.
        /// </summary>
        private Gigabyte.Engine.Utilities.EasyTuneEngineServiceAsynchronizeManagement m_easyTuneEngineMgr = null;
        /// <summary>
        /// Module that reads and writes the CPU multiplier and base clock. It exists only after
        /// InitEngineObjects ran while the engine was running, and FreeEngineObjects disposes it
        /// and sets it back to null.
        /// </summary>
        private Gigabyte.Engine.EasyTune.Overclock.OverclockBasicControlModule m_overclockBasicControlMgr = null;
        /// <summary>
        /// Quick-boost module behind the Eco, Turbo and Normal buttons and the mode sync. It has
        /// the same create/free lifetime as the multiplier module.
        /// </summary>
        private Gigabyte.Engine.EasyTune.Overclock.QuickBoostControlModule m_quickBoostControlMgr = null;

        /// <summary>
        /// Makes InitAllObjects run one caller at a time, since it can be reached from OnStart and
        /// from the engine's Running event.
        /// </summary>
        private object m_initAllObjectsLock = null;
        private object m_overclockLock = null;

        /// <summary>
        /// The event source is registered under this log by the constructor if it does not exist
        /// yet.
        /// </summary>
        private const string STR_SOURCE_NAME = "OcButtonSource";
        private const string STR_LOG_NAME = "OcButtonLog";
        /// <summary>
        /// Button manager that raises the button events. The null checks at the top of both init
        /// methods keep it from being created twice.
        /// </summary>
        private Gigabyte.WmiAcpi.Overclock.OverclockButtons m_overclockButtonsMgr = null;

        public OcButtonService()
        {
            // InitializeComponent sets ServiceName and creates an eventLog1 instance, which the
            // lines below replace with a new one bound to this service's own source and log.
            this.InitializeComponent();

            // We handle the auto log on our own.
            this.AutoLog = false;

            // Notify to receive OnStop() event when shutting downing/restarting OS.
            this.CanShutdown = true;

            // Not support pause/continue functions.
            this.CanPauseAndContinue = false;

            // Without this flag the Service Control Manager does not deliver power events, and
            // OnPowerEvent would never re-enable the buttons after resume.
            this.CanHandlePowerEvent = true;

            this.eventLog1 = new System.Diagnostics.EventLog();
            // The source is created only on the first run; later runs find it and go straight to
            // setting Source and Log, which must match the registered pair.
            if(!System.Diagnostics.EventLog.SourceExists(STR_SOURCE_NAME))
            {
                System.Diagnostics.EventLog.CreateEventSource(STR_SOURCE_NAME, STR_LOG_NAME);
            }
            this.eventLog1.Source = STR_SOURCE_NAME;
            this.eventLog1.Log = STR_LOG_NAME;
        }

        /// <summary>
        /// Start runs in two phases. The first creates the engine watcher and subscribes to its
        /// events; a missing engine or any exception there stops the service and returns. The
        /// second either initialises everything now or schedules an engine start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            bool bException = false;
            try
            {
                // Create object for initialize all objects one by one.
                if(m_initAllObjectsLock == null)
                {
                    m_initAllObjectsLock = new Object();
                }

                // Create object for management AsynchronizeManagement thread.
                m_easyTuneEngineMgr = new Gigabyte.Engine.Utilities.EasyTuneEngineServiceAsynchronizeManagement();

                // Check if EasyTune Engine Service is installed.
                if(!m_easyTuneEngineMgr.IsInstall())
                {
                    // A missing engine is treated like a failure, so the finally block below
                    // requests a stop.
                    bException = true;
                    return;
                }

                // Register event for monitor the easytune engine service start/stop event.
                m_easyTuneEngineMgr.Running += new EventHandler(this.EasyTuneEngineService_Running);
                m_easyTuneEngineMgr.Stopped += new EventHandler(this.EasyTuneEngineService_Stopped);

                // No exception found.
                bException = false;
            }
            catch(Exception exc)
            {
                bException = true;
                this.eventLog1.WriteEntry(exc.ToString());
            }
            finally
            {
                if(bException)
                {
                    // Stop only asks the Service Control Manager to stop the service; the explicit
                    // return after the finally keeps phase two from running anyway.
                    this.Stop();
                }
            }

            if(bException)
            {
                return;
            }

            try
            {
                // Check if EasyTune Engine Service has been running.
                if (m_easyTuneEngineMgr.Status == ServiceControllerStatus.Running)
                {
                    // The order matters: SetupSmartBoost4EcoTurboButton returns false without
                    // doing anything unless InitAllObjects has already created the button manager
                    // and quick-boost module.
                    InitAllObjects();
                    SetupSmartBoost4EcoTurboButton();
                }
                else
                {
                    // The Elapsed handler stops this timer on its first tick, so it fires once
                    // after 5000 ms. Setup then happens in EasyTuneEngineService_Running when the
                    // engine reports it is running.
                    System.Timers.Timer timer = new System.Timers.Timer(5000.0);
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(this.StartEngineTimer_Elapsed);
                    timer.Start();
                }

                // No exception found.
                bException = false;
            }
            catch(Exception exc)
            {
                bException = true;
                this.eventLog1.WriteEntry(exc.ToString());
            }
            finally
            {
                if(bException)
                {
                    this.Stop();
                }
            }
        }

        protected override void OnStop()
        {
            // Dispose the OverclockButtons.
            if(m_overclockButtonsMgr != null)
            {
                // Releases the button manager before the engine modules are freed below.
                m_overclockButtonsMgr.Dispose();
            }

            // Free the engine modules and stop following the engine service; OnStart creates
            // both again.
            this.FreeEngineObjects();
            if(m_easyTuneEngineMgr != null)
            {
                // Removal works with a new delegate instance because delegates compare equal when
                // their target and method match.
                m_easyTuneEngineMgr.Running -= new EventHandler(this.EasyTuneEngineService_Running);
                m_easyTuneEngineMgr.Stopped -= new EventHandler(this.EasyTuneEngineService_Stopped);
                m_easyTuneEngineMgr = null;
            }
        }

        // When implemented in a derived class, executes when the Service Control
        // Manager (SCM) passes a device event to the service.
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Only suspend and resume are acted on; every status, handled or not, is still passed
            // to the base implementation for the return value.
            switch(powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    this.HandleSuspendOnPowerEvent(false);
                    break;

                case PowerBroadcastStatus.ResumeSuspend:
                    this.HandleSuspendOnPowerEvent(true);
                    break;
            }

            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Under the lock, this creates the engine modules, then the vendor-specific button
        /// manager, then enables Eco/Turbo. Exceptions are rethrown: OnStart's caller path stops
        /// the service, and the Running handler logs them and stops.
        /// </summary>
        private void InitAllObjects()
        {
            if (m_initAllObjectsLock == null)
            {
                m_initAllObjectsLock = new Object();
            }

            // Initialize the EcoTurbo buttons.
            try
            {
                lock (m_initAllObjectsLock)
                {
                    // The engine modules come first. Button init throws NotSupportedException on
                    // boards without button support, which skips EnableButton and reaches the
                    // caller.
                    this.InitEngineObjects();
                    this.InitButtonObjects();
                    
                    // Enable EcoTurbo buttons.
                    this.EnableButton(true);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// On resume this re-enables the buttons and re-applies the quick-boost level for the
        /// current button mode; on suspend it does nothing. Exceptions are logged rather than
        /// rethrown, so OnPowerEvent still reaches the base call.
        /// </summary>
        private void HandleSuspendOnPowerEvent(bool bResumeSuspend)
        {
            try
            {
                if(bResumeSuspend)
                {
                    // Enable EcoTurbo buttons.
                    this.EnableButton(true);

                    this.SetupSmartBoost4EcoTurboButton();
                }
            }
            catch(Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
                return;
            }
        }

        /// <summary>
        /// The init path is chosen from the processor vendor. For any other vendor the button
        /// manager stays null, which makes EnableButton and SetupSmartBoost4EcoTurboButton return
        /// early.
        /// </summary>
        private void InitButtonObjects()
        {
            Gigabyte.Processor.ProcessorVendors eVendor = Gigabyte.Processor.ProcessorVendors.Intel;
            uint nFamily = 0;
            try
            {
                Gigabyte.Processor.ProcessorInterpretor.GetManuature(out eVendor, out nFamily);
                switch(eVendor)
                {
                    case Gigabyte.Processor.ProcessorVendors.Intel:
                        this.InitButtonObject4WmiAcpi();
                        break;
                    case Gigabyte.Processor.ProcessorVendors.Amd:
                        this.InitAmdButtonObject4WmiAcpi();
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Intel path: subscribes all seven button events. The field is assigned before the support
        /// checks, so if they throw it stays set and a later call returns at the null check.
        /// </summary>
        private void InitButtonObject4WmiAcpi()
        {
            if(m_overclockButtonsMgr != null)
            {
                return;
            }

            try
            {
                m_overclockButtonsMgr = new Gigabyte.WmiAcpi.Overclock.OverclockButtons();
                if (!m_overclockButtonsMgr.IsSupport)
                {
                    throw new NotSupportedException();
                }

                // An AslVersion of 0 skips the capability test. Above 0, a capability of 0 means
                // the board raises no button events.
                if(m_overclockButtonsMgr.AslVersion > 0)
                {
                    if(m_overclockButtonsMgr.Capability == 0)
                    {
                        // Not support OverclockButton event.
                        throw new NotSupportedException();
                    }
                }

                m_overclockButtonsMgr.TestNotified += new EventHandler(OverclockButtons_TestNotified);
                m_overclockButtonsMgr.OCPanelNotified += new EventHandler(OverclockButtons_OCPanelNotified);
                m_overclockButtonsMgr.RatioClick += new Gigabyte.WmiAcpi.OverclockButtonClickEventHandler(OverclockButtons_RatioClick);
                m_overclockButtonsMgr.BaseClockClick += new Gigabyte.WmiAcpi.OverclockButtonClickEventHandler(OverclockButtons_BaseClockClick);
                m_overclockButtonsMgr.EcoButtonClick += new EventHandler(OverclockButtons_EcoButtonClick);
                m_overclockButtonsMgr.TurboButtonClick += new EventHandler(OverclockButtons_TurboButtonClick);
                m_overclockButtonsMgr.NormalButtonClick += new EventHandler(OverclockButtons_NormalButtonClick);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// AMD path: the same support checks, but only the Eco, Turbo and Normal buttons are
        /// subscribed; ratio, base-clock and notification events are left unhooked.
        /// </summary>
        private void InitAmdButtonObject4WmiAcpi()
        {
            if(m_overclockButtonsMgr != null)
            {
                return;
            }

            m_overclockButtonsMgr = new Gigabyte.WmiAcpi.Overclock.OverclockButtons();
            if (!m_overclockButtonsMgr.IsSupport)
            {
                throw new NotSupportedException();
            }

            if (m_overclockButtonsMgr.AslVersion > 0)
            {
                if (m_overclockButtonsMgr.Capability == 0)
                {
                    // Not support OverclockButton event.
                    throw new NotSupportedException();
                }
            }

            m_overclockButtonsMgr.EcoButtonClick += new EventHandler(OverclockButtons_EcoButtonClick);
            m_overclockButtonsMgr.TurboButtonClick += new EventHandler(OverclockButtons_TurboButtonClick);
            m_overclockButtonsMgr.NormalButtonClick += new EventHandler(OverclockButtons_NormalButtonClick);
        }

        // Cannot call this function while InitializeService has not been called.
        private void EnableButton(bool bEnable)
        {
            // With no button manager or an unsupported board, the call returns silently instead of
            // failing.
            if (m_overclockButtonsMgr == null)
            {
                return;
            }

            // Check board suppert this feature or not.
            if (!m_overclockButtonsMgr.IsSupport)
            {
                return;
            }

            try
            {
                m_overclockButtonsMgr.EnableEcoTurbo(bEnable);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only when a quick-boost level was applied. It needs the button manager,
        /// board support, capability bit 0x10, a supported quick-boost module and a known button
        /// mode; otherwise it returns false. Callers ignore the result.
        /// </summary>
        private bool SetupSmartBoost4EcoTurboButton()
        {
            bool bRet = false;
            Gigabyte.WmiAcpi.EcoTurboModes eMode = Gigabyte.WmiAcpi.EcoTurboModes.Normal;
            Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels eLevel = Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Unknown;

            if(m_overclockButtonsMgr == null)
            {
                return bRet;
            }

            if (!m_overclockButtonsMgr.IsSupport)
            {
                return bRet;
            }

            // Bit 0x10 marks the Eco/Turbo mode feature. For example, capability 0x13 passes (0x13
            // & 0x10 = 0x10), while 0x0F fails.
            if((m_overclockButtonsMgr.Capability & 0x10) == 0x00)
            {
                return bRet;
            }

            try
            {
                if(m_quickBoostControlMgr == null)
                {
                    return bRet;
                }

                if(m_quickBoostControlMgr.IsSupported == false)
                {
                    return bRet;
                }

                // Get EcoTurbo button mode.
                m_overclockButtonsMgr.GetEcoTurboMode(out eMode);
                // The button mode maps one-to-one to a quick-boost level; any other mode leaves
                // the level Unknown, which returns false below.
                switch(eMode)
                {
                    case Gigabyte.WmiAcpi.EcoTurboModes.Normal:
                        eLevel = Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode;
                        break;
                    case Gigabyte.WmiAcpi.EcoTurboModes.Eco:
                        eLevel = Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.ECO_Mode;
                        break;
                    case Gigabyte.WmiAcpi.EcoTurboModes.Turbo:
                        eLevel = Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Turbo_Mode;
                        break;
                    default:
                        eLevel = Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Unknown;
                        break;
                }

                if(eLevel == Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Unknown)
                {
                    return bRet;
                }

                // RealTimeOverclock decides whether the level takes effect immediately or only
                // after the PC restarts.
                if(m_quickBoostControlMgr.RealTimeOverclock)
                {
                    // Overclocking will be applied on real time.
                    m_quickBoostControlMgr.SetLevel_RealTime(eLevel);
                }
                else
                {
                    // Applying overclocking seeting need to restart PC.
                    m_quickBoostControlMgr.SetLevel(eLevel);
                }

                bRet = true;
            }
            catch(Exception exc)
            {
                // Failures are logged and reported as false, so power-resume and startup paths
                // keep going.
                this.eventLog1.WriteEntry(exc.ToString());
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Test and OC-panel notifications are only written to the event log.
        /// </summary>
        private void OverclockButtons_TestNotified(Object sender, EventArgs e)
        {
            this.eventLog1.WriteEntry("OverclockButtons_TestNotified enter");
        }

        private void OverclockButtons_OCPanelNotified(Object sender, EventArgs e)
        {
            this.eventLog1.WriteEntry("OverclockButtons_OCPanelNotified enter");
        }

        /// <summary>
        /// Moves the CPU multiplier one step up or down, clamped to the module's range. For
        /// example, with current 42 and maximum 42, increase gives 43, which is clamped to 42; with
        /// current 40 it gives 41.
        /// </summary>
        private void OverclockButtons_RatioClick(Object sender, Gigabyte.WmiAcpi.OverclockButtonClickEventArgs e)
        {
            // These four guards are repeated in each tuning handler. If the watcher is missing,
            // the engine is not installed or not running, or the module is null, the click is
            // ignored.
            if (m_easyTuneEngineMgr == null)
            {
                return;
            }

            if (!m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            if (m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            if (m_overclockBasicControlMgr == null)
            {
                return;
            }

            bool bApply = false;
            uint nCurMultiplier = 0;
            uint nSetMultiplier = 0;
            Gigabyte.EasyTune.Common.TuningValueRange rangeMultiplier = new Gigabyte.EasyTune.Common.TuningValueRange();

            try
            {
                // Get processor multiplier.
                m_overclockBasicControlMgr.GetProcessorRatio(out nCurMultiplier, out rangeMultiplier);

                // Increse/decrese the processor multiplier one by one.
                if(e.IncreaseValue)
                {
                    nSetMultiplier = nCurMultiplier + 1;
                    if (nSetMultiplier > rangeMultiplier.MaximumValue)
                    {
                        nSetMultiplier = rangeMultiplier.MaximumValue;
                    }
                }
                else
                {
                    // Decrease is clamped at BaseValue. For example, current 36 with base 36 gives
                    // 35, which is raised back to 36.
                    nSetMultiplier = nCurMultiplier - 1;
                    if(nSetMultiplier < rangeMultiplier.BaseValue)
                    {
                        nSetMultiplier = rangeMultiplier.BaseValue;
                    }
                }

                // The write goes through the engine module, and any exception is logged without
                // stopping the service.
                m_overclockBasicControlMgr.SetProcessorRatio(nSetMultiplier, out bApply);
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
            }
        }

        /// <summary>
        /// Adjusts the CPU base clock. Raw values are divided by the first range's Precision, moved
        /// by 1 when the gear button is held or by 0.1 otherwise, clamped between the range bounds
        /// and rounded to two decimals before writing.
        /// </summary>
        private void OverclockButtons_BaseClockClick(Object sender, Gigabyte.WmiAcpi.OverclockButtonClickEventArgs e)
        {
            if (m_easyTuneEngineMgr == null)
            {
                return;
            }

            if (!m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            if (m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            if(m_overclockBasicControlMgr == null)
            {
                return;
            }

            // Check if ICC setting is writable.
            if(m_overclockBasicControlMgr.IsIccReadOnly)
            {
                // When the clock setting is read-only, the click is ignored.
                return;
            }

            bool bApply = false;

            float valueLowerBound = 0F;
            float valueUpperBound = 0F;
            float valueCurrent = 0F;
            float valuePreSet = 0F;
            float valueSet = 0F;
            float valueGearStep = 0F;
            
            try
            {
                Gigabyte.EasyTune.Common.TuningConfigData data;
                m_overclockBasicControlMgr.GetProcessorBaseClock(out data);
                // Missing data or an empty range list ends the handler without a write, since
                // index 0 is read below.
                if(data == null)
                {
                    return;
                }

                // Set up the gear step value.
                valueGearStep = e.GearPressed ? 1 : 0.1F;
                

                // Convert the base value, maximum value, and sent value.
                if(data.ValueRanges.Count == 0)
                {
                    return;
                }
                // A converted value of 0 is treated as unusable and ends the handler. For example,
                // a raw 10000 with Precision 100 becomes 100.
                valueCurrent = Gigabyte.Maths.BasicMath.Division(data.CurrentValue, data.ValueRanges[0].Precision);
                if(valueCurrent == 0)
                {
                    return;
                }
                valueLowerBound = Gigabyte.Maths.BasicMath.Division(data.ValueRanges[0].BaseValue, data.ValueRanges[0].Precision);
                if (valueLowerBound == 0)
                {
                    return;
                }
                valueUpperBound = Gigabyte.Maths.BasicMath.Division(data.ValueRanges[0].MaximumValue, data.ValueRanges[0].Precision);
                if (valueUpperBound == 0)
                {
                    return;
                }

                // Equal bounds leave nothing to adjust, so nothing is written.
                if(valueLowerBound == valueUpperBound)
                {
                    return;
                }

                // Increase the BCLK value.
                if(e.IncreaseValue)
                {
                    // For example, current 100 plus a 0.1 step gives 100.1; if the upper bound is
                    // 100.05 the value is clamped to 100.05.
                    valuePreSet = valueCurrent + valueGearStep;
                    if(valuePreSet > valueUpperBound)
                    {
                        valuePreSet = valueUpperBound;
                    }
                }
                else
                {
                    valuePreSet = valueCurrent - valueGearStep;
                    if(valuePreSet < valueLowerBound)
                    {
                        valuePreSet = valueLowerBound;
                    }
                }
                // Rounding removes float noise: 100.1f widened to double is about 100.0999985, and
                // rounding to two places gives 100.1 again.
                valueSet = Convert.ToSingle(Math.Round(valuePreSet, 2, MidpointRounding.AwayFromZero));

                m_overclockBasicControlMgr.SetProcessorBaseClock(valueSet, out bApply);
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
            }
        }

        /// <summary>
        /// Applies the Eco quick-boost level, either live or after a restart depending on
        /// RealTimeOverclock.
        /// </summary>
        private void OverclockButtons_EcoButtonClick(Object sender, EventArgs e)
        {
            if (m_easyTuneEngineMgr == null)
            {
                return;
            }

            if (!m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            if (m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            if (m_quickBoostControlMgr == null)
            {
                return;
            }

            try
            {
                if (m_quickBoostControlMgr.RealTimeOverclock)
                {
                    // Overclocking will be applied on real tmie.
                    m_quickBoostControlMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.ECO_Mode);
                }
                else
                {
                    // Applying overclocking seeting need to restart PC.
                    m_quickBoostControlMgr.SetLevel(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.ECO_Mode);
                }
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
            }
        }

        /// <summary>
        /// Applies Turbo only when its estimated CPU frequency is above Normal's. For example,
        /// Normal 3.6 and Turbo 3.6 fall back to Normal_Mode and return.
        /// </summary>
        private void OverclockButtons_TurboButtonClick(Object sender, EventArgs e)
        {
            if (m_easyTuneEngineMgr == null)
            {
                return;
            }

            if (!m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            if (m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            if (m_quickBoostControlMgr == null)
            {
                return;
            }

            try
            {

                float fValueTurbo = 0;
                float fValueNormal = 0;

                m_quickBoostControlMgr.GetCpuFrequencyEstermation(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode, out fValueNormal);
                m_quickBoostControlMgr.GetCpuFrequencyEstermation(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Turbo_Mode, out fValueTurbo);
                // Both estimates are read before the choice, so a board where Turbo gains nothing
                // gets Normal instead.
                if (fValueTurbo <= fValueNormal)
                {

                    if (m_quickBoostControlMgr.RealTimeOverclock)
                    {
                        m_quickBoostControlMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode);
                    }
                    else
                    {
                        m_quickBoostControlMgr.SetLevel(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode);
                    }
                    return;
                }

                if (m_quickBoostControlMgr.RealTimeOverclock)
                {
                    //Overclocking will be applied on real tmie.
                    m_quickBoostControlMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Turbo_Mode);
                }
                else
                {
                    // Applying overclocking seeting need to restart PC.
                    m_quickBoostControlMgr.SetLevel(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Turbo_Mode);
                }
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
            }
        }

        /// <summary>
        /// Applies the Normal quick-boost level, either live or after a restart depending on
        /// RealTimeOverclock.
        /// </summary>
        private void OverclockButtons_NormalButtonClick(Object sender, EventArgs e)
        {
            if (m_easyTuneEngineMgr == null)
            {
                return;
            }

            if (!m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            if (m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            if (m_quickBoostControlMgr == null)
            {
                return;
            }

            try
            {
                if (m_quickBoostControlMgr.RealTimeOverclock)
                {
                    // Overclocking will be applied on real tmie.
                    m_quickBoostControlMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode);
                }
                else
                {
                    // Applying overclocking seeting need to restart PC.
                    m_quickBoostControlMgr.SetLevel(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Normal_Mode);
                }
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
            }
        }

        /// <summary>
        /// Creates the engine modules once, only while the engine is installed and running.
        /// Otherwise it returns silently and leaves them null, so the button handlers ignore
        /// clicks.
        /// </summary>
        private void InitEngineObjects()
        {
            if (this.m_easyTuneEngineMgr == null)
            {
                return;
            }

            // Check if EasyTune Engine was installed.
            if (!this.m_easyTuneEngineMgr.IsInstall())
            {
                return;
            }

            // Check if EasyTune Engine services is running.
            if (this.m_easyTuneEngineMgr.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            try
            {
                // Create overclock module.
                if (this.m_overclockBasicControlMgr == null)
                {
                    this.m_overclockBasicControlMgr = new Gigabyte.Engine.EasyTune.Overclock.OverclockBasicControlModule();
                }

                // Create cpu quick boost module.
                if (this.m_quickBoostControlMgr == null)
                {
                    this.m_quickBoostControlMgr = new Gigabyte.Engine.EasyTune.Overclock.QuickBoostControlModule();
                }

                // Create object for locking overclock module to making all functions are synchronized.
                if (m_overclockLock == null)
                {
                    m_overclockLock = new object();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Disposes and clears both modules so that the next InitEngineObjects, after the engine
        /// runs again, creates fresh ones.
        /// </summary>
        private void FreeEngineObjects()
        {
            if (this.m_overclockBasicControlMgr != null)
            {
                this.m_overclockBasicControlMgr.Dispose();
                this.m_overclockBasicControlMgr = null;
            }

            if (this.m_quickBoostControlMgr != null)
            {
                this.m_quickBoostControlMgr.Dispose();
                this.m_quickBoostControlMgr = null;
            }
        }

        /// <summary>
        /// Runs the same setup as OnStart does when the engine is already running. Any failure is
        /// logged and stops this service.
        /// </summary>
        private void EasyTuneEngineService_Running(Object sender, EventArgs e)
        {
            try
            {
                this.InitAllObjects();

                this.SetupSmartBoost4EcoTurboButton();
            }
            catch(Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString());
                this.Stop();
            }
        }

        /// <summary>
        /// Ties this service's lifetime to the engine: when the engine stops, the modules are
        /// released and this service stops too.
        /// </summary>
        private void EasyTuneEngineService_Stopped(Object sender, EventArgs e)
        {
            this.FreeEngineObjects();
            this.Stop();
        }

        /// <summary>
        /// Asks the engine to start, logging any failure as an Error entry without stopping this
        /// service.
        /// </summary>
        private void HandleThread4StartEasyTuneEngine()
        {
            try
            {
                if (this.m_easyTuneEngineMgr != null)
                {
                    this.m_easyTuneEngineMgr.Start();
                }
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Timer callback scheduled by OnStart. The sender must be the timer itself; it is stopped
        /// first so the start request is made only once.
        /// </summary>
        private void StartEngineTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer timer = null;
            timer = sender as System.Timers.Timer;
            if (timer == null)
            {
                return;
            }

            timer.Stop();

            try
            {
                if (this.m_easyTuneEngineMgr != null)
                {
                    // Success is not awaited here; the engine's Running event later triggers
                    // InitAllObjects. A failure is logged as an Error, and the service keeps
                    // running with the buttons inactive.
                    this.m_easyTuneEngineMgr.Start();
                }
            }
            catch (Exception exc)
            {
                this.eventLog1.WriteEntry(exc.ToString(), EventLogEntryType.Error);
            }
        }
    }
}
