/*
 * Runs as a Windows service that publishes a set of hardware-control wrapper objects to local
 * clients over a .NET Remoting IPC channel, and keeps a stored processor and motherboard record
 * current. On start it reports a pending state, removes an old SPD dump file, refreshes a data
 * file and the verification record, and registers the IPC channel. Only if that registration
 * succeeds does it create and marshal the wrappers on parallel tasks, blocking until they finish,
 * and then it reports that it is running. The wrapper fields and m_ipcServer are the shared state:
 * every Init…Module method does nothing once its field is set and fails while the channel is null,
 * and some objects need others created first. A QuickBoost level change refreshes the overclock
 * and power wrappers and sets the overclock button LED, and a resume from suspend launches two
 * helper programs. Stopping the service unregisters the channel and ends the graphics-card helper
 * process if one was started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;

using EasyTuneEngineService.Operations;

using Gigabyte.Diagnostics;
using Gigabyte.Processor;
using Gigabyte.SystemManagement;

using Gigabyte.WmiAcpi;
using Gigabyte.WmiAcpi.Overclock;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock.QuickBoost;
using Gigabyte.EasyTune.Remoting.Overclock;
using Gigabyte.EnvironmentControl.Remoting.Mainboard;
using Gigabyte.EnvironmentControl.Remoting.CoolingDevice;
using Gigabyte.EnvironmentControl.Remoting.HardwareMonitor;
using Gigabyte.EnvironmentControl.Remoting.PowerManagementProtocol;

using Gigabyte.EasyTune;
using Gigabyte.EasyTune.EasyFunctions;

namespace EasyTuneEngineService
{
  /// <summary>
  /// Service host whose lifetime callbacks (OnStart, OnStop, OnPowerEvent) drive all of the work.
  /// The remoted wrappers it creates live as long as the service process, and clients reach them
  /// through STR_IPC_PORT_NAME combined with one of the URI constants below.
  /// </summary>
  public class EasyTuneEngineService :
    ServiceBase
  {
    /// <summary>
    /// Port name of the local IPC channel, which is carried by a named pipe. Clients must use
    /// exactly this name, and each object URI below is appended to it to address one particular
    /// wrapper.
    /// </summary>
    private const string STR_IPC_PORT_NAME = "NorranoEngine";

    /// <summary>
    /// Object URIs passed to RemotingServices.Marshal. Each must be unique within the channel, and
    /// changing one cuts off any client that connects by the old path.
    /// </summary>
    private const string STR_OBJECT_URI_OVERCLOCK_ADVANCED = "EasyTune/OverclockAdvanced";
    private const string STR_OBJECT_URI_OVERCLOCK_BASIC = "EasyTune/OverclockBasic";
    private const string STR_OBJECT_URI_QUICKBOOST = "EasyTune/QuickBoost";
    private const string STR_OBJECT_URI_MEMORYTIMING = "EasyTune/MemoryTiming";
    private const string STR_OBJECT_URI_POWER_PROTECTION = "EasyTune/PowerProtection";

    /// <summary>
    /// URIs for the environment-control and mainboard wrappers, published by the Init methods in
    /// the environment and mainboard regions further down.
    /// </summary>
    private const string STR_OBJECT_URI_SYSTEM_INFO = "EnvironmentControl/SystemInfo";
    private const string STR_OBJECT_URI_FAN_CONTROL = "EnvironmentControl/FanControl";
    private const string STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL = "EnvironmentControl/SmartGuardianFanControl";
    private const string STR_OBJECT_URI_FAN_SWITCH_CONTROL = "EnvironmentControl/FanSwitchControl";
    private const string STR_OBJECT_URI_SMART_FAN_EMBEDDED_CONTROL_SWITCH = "EnvironmentControl/SmartFanEmbeddedControlSwitch";
    private const string STR_OBJECT_URI_HARDWARE_MONITOR = "EnvironmentControl/HardwareMonitor";
    private const string STR_OBJECT_URI_SYSTEMALERT_STREAM = "EnvironmentControl/SystemAlertDataConfigStream";
    private const string STR_OBJECT_URI_MOTHERBOARD_VERIFICATION = "EnvironmentControl/MotherboardVerification";
    private const string STR_OBJECT_URI_POWER_SUPPLY_MANAGEMENT = "EnvironmentControl/PowerSupplyManagement";

    /// <summary>
    /// Source name stamped on every entry this service writes. The constructor registers it against
    /// the log named by STR_EVENT_SOURCE_LOGNAME when it is not registered yet.
    /// </summary>
    private const string STR_EVENT_SOURCE = "EasyTune Engine Service";
    private const string STR_EVENT_SOURCE_LOGNAME = "NorranoEngine";

    /// <summary>
    /// Native call that ReportStatus uses to push a state directly to the service control manager.
    /// SetLastError = true keeps the Win32 error code retrievable after a false return.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
    static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

    /// <summary>
    /// Mirrors the native service state codes, so the numeric values must stay exactly as they are
    /// for SetServiceStatus to interpret them.
    /// </summary>
    internal enum ServiceState : uint
    {
      SERVICE_STOPPED = 0x00000001,
      SERVICE_START_PENDING = 0x00000002,
      SERVICE_STOP_PENDING = 0x00000003,
      SERVICE_RUNNING = 0x00000004,
      SERVICE_CONTINUE_PENDING = 0x00000005,
      SERVICE_PAUSE_PENDING = 0x00000006,
      SERVICE_PAUSED = 0x00000007,
    }

    /// <summary>
    /// Sequential layout matches the native SERVICE_STATUS record of seven 32-bit fields in this
    /// exact order. Reordering or retyping a field would misalign what the service control manager
    /// reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ServiceStatus
    {
      public uint dwServiceType;
      public ServiceState dwCurrentState;
      public uint dwControlsAccepted;
      public uint dwWin32ExitCode;
      public uint dwServiceSpecificExitCode;
      public uint dwCheckPoint;
      public uint dwWaitHint;
    };

    /// <summary>
    /// Remoting channel shared by all wrappers. It is null until RegisterIPCServer succeeds and
    /// becomes null again after UnregisterIPCServer, and each Init…Module method refuses to publish
    /// while it is null.
    /// </summary>
    IpcChannel m_ipcServer = null;

    /// <summary>
    /// Published wrappers. Each stays null until its Init method creates it, and a non-null value
    /// makes later Init calls return true without building a second instance.
    /// </summary>
    OverclockAdvancedControlWrapper m_overclockAdvancedMgr = null;
    OverclockBasicControlWrapper m_overclockBasicMgr = null;
    QuickBoostControlWrapper m_quickBoostMgr = null;
    MemoryTimingControlWrapper m_memoryTimingMgr = null;
    PowerProtectionControlWrapper m_powerProtectionMgr = null;

    SystemInfoControlWrapper m_systemInfoMgr = null;
    FanControlWrapper m_fanManager = null;
    SmartGuardianFanControlWrapper m_smartGuardianFanManager = null;
    FanSwitchControlWrapper m_fanSwitchMgr = null;
    SmartFanEmbeddedControlSwitchWrapper m_smartFanEmbeddedControlSwitch = null;
    HardwareMonitorControlWrapper m_hardwareMonitorMgr = null;
    PowerSupplyManagementWrapper m_powerSupplyMgr = null;

    /// <summary>
    /// Built in the start-up continuation from m_quickBoostMgr, so it exists only when QuickBoost
    /// initialisation produced a wrapper.
    /// </summary>
    SmartBoostOperation m_smartBoostOperator = null;
    SmartFanOperation m_smartFanOperator = null;

    /// <summary>
    /// Created lazily the first time a QuickBoost level change is handled, then reused for every
    /// later LED update.
    /// </summary>
    OverclockButtons m_overclockButtonLedMgr = null;
    /// <summary>
    /// Process manager for the graphics-card helper. FreeGraphicsCardEngine acts only when this
    /// field is non-null.
    /// </summary>
    AppProcess m_graphicsCardEngineProcMgr = null;

    private System.ComponentModel.IContainer components = null;
    private System.Diagnostics.EventLog easyTuneEngineServiceEventLog;

    /// <summary>
    /// Prepares the event log before any callback can write to it. Setting CanHandlePowerEvent is
    /// what makes the control manager deliver OnPowerEvent.
    /// </summary>
    public EasyTuneEngineService() : base()
    {
      this.InitializeComponent();

      this.CanHandlePowerEvent = true;

      string _logName = string.Empty;
      // The suffixed name is compared with the log that the port-name source currently maps to.
      // Example: if that source belongs to a log named as the port name plus "Log", that log is
      // deleted. Deleting a log also removes the sources registered under it, so the check below
      // can register STR_EVENT_SOURCE afresh.
      string _comboLogName = string.Format("{0}Log", EasyTuneEngineService.STR_EVENT_SOURCE_LOGNAME);

      _logName = EventLog.LogNameFromSourceName(EasyTuneEngineService.STR_EVENT_SOURCE_LOGNAME, ".");
      // Case-sensitive comparison. Any other log name leaves the existing logs untouched, and so
      // does the empty result returned for an unregistered source.
      if (string.Compare(_logName, _comboLogName) == 0)
      {
        EventLog.Delete(_logName);
      }

      // This instance replaces the one built in InitializeComponent, and it is the one that every
      // later WriteEntry call uses.
      this.easyTuneEngineServiceEventLog = new System.Diagnostics.EventLog();

      // The check is needed because CreateEventSource throws when the source is already
      // registered, which would otherwise break every restart after the first.
      if (!EventLog.SourceExists(EasyTuneEngineService.STR_EVENT_SOURCE))
      {
        EventLog.CreateEventSource(EasyTuneEngineService.STR_EVENT_SOURCE, EasyTuneEngineService.STR_EVENT_SOURCE_LOGNAME);
      }

      // Both Source and Log are set, so entries go to the log named by STR_EVENT_SOURCE_LOGNAME
      // under the service's own source name.
      this.easyTuneEngineServiceEventLog.Source = EasyTuneEngineService.STR_EVENT_SOURCE;
      this.easyTuneEngineServiceEventLog.Log = EasyTuneEngineService.STR_EVENT_SOURCE_LOGNAME;
    }

    /// <summary>
    /// Reports the given state to the service control manager.
    /// </summary>
    /// <param name="dwCurrentState"></param>
    /// <param name="dwWin32ExitCode"></param>
    /// <param name="dwWaitHint"></param>
    private void ReportStatus(ServiceState dwCurrentState, uint dwWin32ExitCode, uint dwWaitHint)
    {
      // Fields not set here (service type, accepted controls, checkpoint) stay zero. The wait hint
      // tells the control manager how many milliseconds to allow before the next report, and it is
      // 15000 in both calls in this class.
      ServiceStatus serviceStatus;
      serviceStatus = new ServiceStatus();
      serviceStatus.dwCurrentState = dwCurrentState;
      serviceStatus.dwWin32ExitCode = dwWin32ExitCode;
      serviceStatus.dwWaitHint = dwWaitHint;

      // ServiceHandle is the handle that ServiceBase holds for this service from the control
      // manager.
      EasyTuneEngineService.SetServiceStatus(ServiceHandle, ref serviceStatus);
    }

    /// <summary>
    /// Runs synchronously on the start request. Everything here, including the blocking module
    /// publication, therefore finishes before SERVICE_RUNNING is reported.
    /// </summary>
    protected override void OnStart(string[] args)
    {
      Stopwatch _watch = Stopwatch.StartNew();
      string _dbgTxt = string.Empty;
      Stopwatch _watchIn = null;
      string _dbgTxtIn = string.Empty;

      // Reported first so the control manager allows up to 15 seconds while the slower steps below
      // run.
      this.ReportStatus(ServiceState.SERVICE_START_PENDING, 0, 15000);
      // Deletes a leftover SPD_Dump.XML, when the dump tool is present, before the data refresh
      // that follows.
      this.HandleThread4SpdDump();

      #region SPD profiles
      // A failure in the data-file update or the verification refresh is logged as an error but
      // does not stop the start sequence. If the first step throws, the second is skipped.
      try
      {
        _watchIn = Stopwatch.StartNew();
        _watchIn.Restart();
        EasyTableControl _profileControl = new EasyTableControl();
        _profileControl.UpdateSmiDataFile();
        _watchIn.Stop();
        _dbgTxtIn = string.Format("UpdateSmiDataFile() - {0}ms\n", _watchIn.ElapsedMilliseconds);
        this.easyTuneEngineServiceEventLog.WriteEntry(_dbgTxtIn);

        _watchIn.Restart();
        // Compares the current processor and motherboard with the stored record and sets change
        // flags for the components that read it.
        this.RefreshHardwareVerificationInfo();
        _watchIn.Stop();
        _dbgTxtIn = string.Format("RefreshHardwareVerificationInfo() - {0}ms\n", _watchIn.ElapsedMilliseconds);
        this.easyTuneEngineServiceEventLog.WriteEntry(_dbgTxtIn);
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Error);
      }
      #endregion

      // Modules are published only after the channel registers, since without it every Init…Module
      // method would return false anyway.
      if (this.RegisterIPCServer())
      {
        this.HandleAsyncOnStartEx6();
      }

      // Reached even when channel registration failed. In that case the service still reports
      // running, but nothing is published.
      this.ReportStatus(ServiceState.SERVICE_RUNNING, 0, 15000);

      _watch.Stop();
      // Total start time in milliseconds, written as an information entry.
      _dbgTxt = string.Format("OnStart - {0}ms\n", _watch.ElapsedMilliseconds);
      this.easyTuneEngineServiceEventLog.WriteEntry(_dbgTxt);
    }

    /// <summary>
    /// Unregisters the channel before ending the helper process. After this m_ipcServer is null, so
    /// no further module can be published.
    /// </summary>
    protected override void OnStop()
    {
      this.easyTuneEngineServiceEventLog.WriteEntry("In OnStop");

      #region 2. Unregister all remoting components of engine to IPC server
      // Once the channel is unregistered, clients can no longer reach the published wrappers
      // through it.
      this.UnregisterIPCServer();
      #endregion

      #region 2. Free Graphics Card Engine
      this.FreeGraphicsCardEngine();
      #endregion
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="powerStatus"></param>
    /// <returns></returns>
    protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
      // Only suspend and resume are handled here. Suspend passes false, which
      // HandleSuspendOnPowerEvent ignores because both of its branches require true, and other
      // statuses go straight to the base handler.
      switch (powerStatus)
      {
        case PowerBroadcastStatus.Suspend:
          {
            this.HandleSuspendOnPowerEvent(false);
          }
          break;
        case PowerBroadcastStatus.ResumeSuspend:
          {
            this.HandleSuspendOnPowerEvent(true);
          }
          break;
      }
      // Returns the base handler's result for every status, handled or not.
      return base.OnPowerEvent(powerStatus);
    }

    private void HandleAsyncOnStartEx5()
    {
      if (this.m_ipcServer == null)
      {
        return;
      }

      bool bSuccess = false;
      Stopwatch initWatch = Stopwatch.StartNew();

      List<Task> tasks = new List<Task>();
      string dbgTxtEA = string.Empty;
      string dbgTxtEB = string.Empty;
      string dbgTxtSA = string.Empty;

      string dbgTxtEAM = string.Empty;
      string dbgTxtSAM = string.Empty;

      string dbgTxtResult = string.Empty;

      Task taskA = null;
      Task taskB = null;
      Task taskC = null;
      try
      {
        taskA = Task.Factory.StartNew(() =>
        {
          Stopwatch _initWatch = Stopwatch.StartNew();
          Stopwatch _initInWatch = Stopwatch.StartNew();

          bSuccess = this.InitOverlockAdvancedModule();
          if (!bSuccess)
          {
            dbgTxtEA += "Failed to initial variables Overclock Advanced module\n";
          }

          _initInWatch.Stop();
          dbgTxtEAM += string.Format("  InitOverlockAdvancedModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitOverlockBasicModule();
          if (!bSuccess)
          {
            dbgTxtEA += "Failed to initial variables Overclock Basic module\n";
          }

          _initInWatch.Stop();
          dbgTxtEAM += string.Format("  InitOverlockBasicModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitQuickBoostModuleEx();
          if (!bSuccess)
          {
            dbgTxtEA += "Failed to initial variables QuickBoost module\n";
          }

          _initInWatch.Stop();
          dbgTxtEAM += string.Format("  InitQuickBoostModuleEx - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initWatch.Stop();
          dbgTxtEA += string.Format("EasyTune TaskA: {0}ms\n", _initWatch.ElapsedMilliseconds);
          dbgTxtEA += dbgTxtEAM;
        });

        tasks.Add(taskA);
        taskB = Task.Factory.StartNew(() =>
        {
          Stopwatch _initWatch = Stopwatch.StartNew();

          bSuccess = this.InitMemoryTimingModule();
          if (!bSuccess)
          {
            dbgTxtEB += "Failed to initial variables MemoryTiming module\n";
          }
          bSuccess = this.InitPowerProtectionModule();
          if (!bSuccess)
          {
            dbgTxtEB += "Failed to initial variables PowerProtection module\n";
          }

          _initWatch.Stop();
          dbgTxtEB += string.Format("EasyTune TaskB: {0}ms\n", _initWatch.ElapsedMilliseconds);
        });

        tasks.Add(taskB);
        taskC = Task.Factory.StartNew(() =>
        {
          Stopwatch _initWatch = Stopwatch.StartNew();

          Stopwatch _initInWatch = Stopwatch.StartNew();

          bSuccess = this.InitSystemInfoModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables SystemInfo module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitSystemInfoModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitFanControlModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables Fan module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitFanControlModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitSmartGuardianFanControlModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables Smart Fan module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitSmartGuardianFanControlModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitFanSwitchControlModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables FanSwitch module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitFanSwitchControlModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitSmartFanEmbeddedControlSwitchModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables FanSwitch module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitSmartFanEmbeddedControlSwitchModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitHardwareMonitorModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables HardwareMonitor module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitHardwareMonitorModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitPowerSupplyManagementModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables PowerSupplyManagement module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitPowerSupplyManagementModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initWatch.Stop();
          dbgTxtSA += string.Format("SIV TaskA: {0}ms\n", _initWatch.ElapsedMilliseconds);
          dbgTxtSA += dbgTxtSAM;
        });

        tasks.Add(taskC);

        Task.Factory.ContinueWhenAll(tasks.ToArray(), result =>
        {
          initWatch.Stop();
          dbgTxtResult = string.Format("{0}{1}{2}EasyTuneEngineService.HandleAsyncOnStartEx5 = {3}ms", dbgTxtEA, dbgTxtEB, dbgTxtSA, initWatch.Elapsed.TotalMilliseconds);

          this.easyTuneEngineServiceEventLog.WriteEntry(dbgTxtResult);

          this.InitSmartBoostSyncOperation();
          this.InitSmartFanSyncOperation();
        }).Wait();
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
      }
    }

    /// <summary>
    /// Prepares the two fan-switch modules on the calling thread before the parallel start-up. The
    /// decision whether to publish the overclock and memory modules reads the fan switch wrapper's
    /// health, so that wrapper must exist first.
    /// </summary>
    private void HandleAsyncOnStartEx6()
    {
      bool isInitializeSwitchControl = false;
      bool bInitialize4EasyTuneObjects = true;

      // Must run before CheckInitialize4EasyTuneObjects, which returns true (publish everything)
      // while m_fanSwitchMgr is null.
      isInitializeSwitchControl = this.InitFanSwitchControlModule();
      if (isInitializeSwitchControl)
      {
        // Consulted only when the fan switch wrapper was published. Otherwise
        // bInitialize4EasyTuneObjects keeps its initial true.
        bInitialize4EasyTuneObjects = this.CheckInitialize4EasyTuneObjects();
      }

      // Published here rather than inside the overload's task C, which leaves out both switch
      // modules.
      this.InitSmartFanEmbeddedControlSwitchModule();

      HandleAsyncOnStartEx6(bInitialize4EasyTuneObjects);
    }

    /// <summary>
    /// Publishes the remaining modules on up to three parallel tasks. It blocks until all of them
    /// finish and the dependent QuickBoost operation has been set up.
    /// </summary>
    private void HandleAsyncOnStartEx6(bool bInitialize4EasyTuneObjects)
    {
      // Without a channel nothing can be published, so the method returns before any task starts.
      if (this.m_ipcServer == null)
      {
        return;
      }

      Stopwatch initWatch = Stopwatch.StartNew();

      // Holds only the tasks actually started. ContinueWhenAll therefore waits on three tasks when
      // the overclock group is enabled and on one task otherwise.
      List<Task> tasks = new List<Task>();
      // Each task appends only to its own text buffers, and the continuation reads them after
      // every task has ended, so no buffer is written by two threads at once.
      string dbgTxtEA = string.Empty;
      string dbgTxtEB = string.Empty;
      string dbgTxtSA = string.Empty;

      string dbgTxtEAM = string.Empty;
      string dbgTxtSAM = string.Empty;

      string dbgTxtResult = string.Empty;

      Task taskA = null;
      Task taskB = null;
      Task taskC = null;
      try
      {
        // False only when CheckInitialize4EasyTuneObjects found an unknown processor vendor
        // together with a healthy fan switch. Tasks A and B are then skipped entirely, and their
        // log texts stay empty.
        if (bInitialize4EasyTuneObjects)
        {
          // The overclock modules run one after another inside one task because
          // InitQuickBoostModuleEx receives the basic and advanced wrappers and must find them
          // already assigned.
          taskA = Task.Factory.StartNew(() =>
          {
            Stopwatch _initWatch = Stopwatch.StartNew();
            Stopwatch _initInWatch = Stopwatch.StartNew();

            // A failed module only adds a line to the log text, and the task goes on to the next
            // module.
            bool bSuccess = this.InitOverlockAdvancedModule();
            if (!bSuccess)
            {
              dbgTxtEA += "Failed to initial variables Overclock Advanced module\n";
            }

            _initInWatch.Stop();
            dbgTxtEAM += string.Format("  InitOverlockAdvancedModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

            _initInWatch.Restart();
            bSuccess = this.InitOverlockBasicModule();
            if (!bSuccess)
            {
              dbgTxtEA += "Failed to initial variables Overclock Basic module\n";
            }

            _initInWatch.Stop();
            dbgTxtEAM += string.Format("  InitOverlockBasicModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

            _initInWatch.Restart();
            // Receives m_overclockBasicMgr and m_overclockAdvancedMgr as set just above. If one of
            // them failed to initialise, its field may be null at this point.
            bSuccess = this.InitQuickBoostModuleEx();
            if (!bSuccess)
            {
              dbgTxtEA += "Failed to initial variables QuickBoost module\n";
            }

            _initInWatch.Stop();
            dbgTxtEAM += string.Format("  InitQuickBoostModuleEx - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

            _initWatch.Stop();
            dbgTxtEA += string.Format("EasyTune TaskA: {0}ms\n", _initWatch.ElapsedMilliseconds);
            dbgTxtEA += dbgTxtEAM;
          });

          tasks.Add(taskA);

          // Memory timing and power protection do not depend on task A, so they run alongside it.
          taskB = Task.Factory.StartNew(() =>
          {
            Stopwatch _initWatch = Stopwatch.StartNew();

            bool bSuccess = this.InitMemoryTimingModule();
            if (!bSuccess)
            {
              dbgTxtEB += "Failed to initial variables MemoryTiming module\n";
            }
            bSuccess = this.InitPowerProtectionModule();
            if (!bSuccess)
            {
              dbgTxtEB += "Failed to initial variables PowerProtection module\n";
            }

            _initWatch.Stop();
            dbgTxtEB += string.Format("EasyTune TaskB: {0}ms\n", _initWatch.ElapsedMilliseconds);
          });

          tasks.Add(taskB);
        }

        // Publishes the system information, fan, hardware monitor and power supply modules. This
        // task runs whatever the overclock decision was.
        taskC = Task.Factory.StartNew(() =>
        {
          Stopwatch _initWatch = Stopwatch.StartNew();
          Stopwatch _initInWatch = Stopwatch.StartNew();

          bool bSuccess = this.InitSystemInfoModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables SystemInfo module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitSystemInfoModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitFanControlModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables Fan module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitFanControlModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitSmartGuardianFanControlModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables Smart Fan module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitSmartGuardianFanControlModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitHardwareMonitorModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables HardwareMonitor module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitHardwareMonitorModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);

          _initInWatch.Restart();
          bSuccess = this.InitPowerSupplyManagementModule();
          if (!bSuccess)
          {
            dbgTxtSA += "Failed to initial variables PowerSupplyManagement module\n";
          }

          _initInWatch.Stop();
          dbgTxtSAM += string.Format("  InitHardwareMonitorModule - spend {0}ms\n", _initInWatch.ElapsedMilliseconds);


          _initWatch.Stop();
          dbgTxtSA += string.Format("SIV TaskA: {0}ms\n", _initWatch.ElapsedMilliseconds);
          dbgTxtSA += dbgTxtSAM;
        });

        tasks.Add(taskC);

        // The continuation starts only after every listed task has ended.
        // InitSmartBoostSyncOperation therefore sees the m_quickBoostMgr left by task A, or null
        // when task A was skipped or failed, in which case it creates nothing. Wait blocks OnStart
        // until the continuation itself is done.
        Task.Factory.ContinueWhenAll(tasks.ToArray(), result =>
        {
          initWatch.Stop();
          // Concatenates the task texts in A, B, C order, followed by the overall elapsed
          // milliseconds. A skipped task contributes an empty string.
          dbgTxtResult = string.Format("{0}{1}{2}EasyTuneEngineService.HandleAsyncOnStartEx6 = {3}ms", dbgTxtEA, dbgTxtEB, dbgTxtSA, initWatch.Elapsed.TotalMilliseconds);

          this.easyTuneEngineServiceEventLog.WriteEntry(dbgTxtResult);

          this.InitSmartBoostSyncOperation();
          this.InitSmartFanSyncOperation();
        }).Wait();
      }
      catch (Exception _ex)
      {
        // Exceptions from starting or waiting on the tasks are logged as warnings. Module failures
        // themselves are caught inside each Init method and only show up as text lines.
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
      }
    }

    /// <summary>
    /// Decides whether the overclock, memory and power protection modules are published. Example:
    /// vendor Unknown with HealthNumber equal to the Success code gives false, while a known
    /// vendor, any other health value, a null m_fanSwitchMgr or an exception gives true.
    /// </summary>
    private bool CheckInitialize4EasyTuneObjects()
    {
      bool isInitialize = true;

      ProcessorVendors _processorVendorTag = 0;
      uint _processorSignature = 0;

      if (this.m_fanSwitchMgr == null)
      {
        return isInitialize;
      }

      try
      {
        // Only the vendor tag is used, and the signature output is discarded.
        ProcessorInterpretor.GetProcessorManufacturerByPreparation(out _processorVendorTag, out _processorSignature);

        if (_processorVendorTag == ProcessorVendors.Unknown && this.m_fanSwitchMgr.HealthNumber == (uint)FanSwitchControl.OperationResults.Success)
        {
          isInitialize = false;
        }
      }
      catch
      {
        isInitialize = true;
      }

      return isInitialize;
    }

    /// <summary>
    /// On resume it starts two helper programs from the x86 Program Files tree; with false it does
    /// nothing. The launches sit in separate try blocks, so an exception in the first still lets
    /// the second run.
    /// </summary>
    private void HandleSuspendOnPowerEvent(bool bResumeSuspend)
    {
      string _programFilesDirPath = string.Empty;
      string _appPath = string.Empty;

      try
      {
        if (bResumeSuspend)
        {
          this.RetrieveProgramFilesx86(out _programFilesDirPath);
          // An empty or blank folder path returns from the whole method, so the second launch is
          // skipped as well.
          if (string.IsNullOrEmpty(_programFilesDirPath) || string.IsNullOrWhiteSpace(_programFilesDirPath)) { return; }

          _appPath = Path.Combine(_programFilesDirPath, "GIGABYTE", "EasyTune", "etocfile.exe");
          AppProcess _procMgr = new AppProcess(_appPath);
          if (_procMgr.Exists)
          {
            _procMgr.Arguments = "--ResumeSuspend";
            _procMgr.Start(true);
          }
        }
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
      }

      try
      {
        if (bResumeSuspend)
        {
          this.RetrieveProgramFilesx86(out _programFilesDirPath);
          if (string.IsNullOrEmpty(_programFilesDirPath) || string.IsNullOrWhiteSpace(_programFilesDirPath)) { return; }

          _appPath = Path.Combine(_programFilesDirPath, "GIGABYTE", "SIV", "thermald.exe");
          AppProcess _procMgr = new AppProcess(_appPath);
          // Unlike the first helper, this one is started only when its file exists and no process
          // of it is already running, so repeated resumes do not stack instances.
          if (!_procMgr.Exists) { return; }
          if (_procMgr.IsProcessExist()) { return; }
          _procMgr.Start(true);
        }
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
      }
    }

    private void ClearData4OverclockObjects()
    {
      if (this.m_overclockAdvancedMgr != null)
      {
        this.m_overclockAdvancedMgr.Clear();
      }

      if (this.m_overclockBasicMgr != null)
      {
        this.m_overclockBasicMgr.Clear();
      }

      if (this.m_powerProtectionMgr != null)
      {
        this.m_powerProtectionMgr.Clear();
      }
    }

    /// <summary>
    /// GetFolderPath returns the ordinary Program Files folder on a 32-bit system, and an empty
    /// string when the folder does not exist, which both callers treat as a reason to stop.
    /// </summary>
    private void RetrieveProgramFilesx86(out string pPath)
    {
      pPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    }

    #region Overclock Modules
    /// <summary>
    /// Creates and publishes the advanced overclock wrapper once. It returns true when the wrapper
    /// already exists, and false while no channel is registered or when construction or marshalling
    /// throws. Every Init…Module method below follows this same pattern.
    /// </summary>
    private bool InitOverlockAdvancedModule()
    {
      bool isValid = false;

      if (this.m_overclockAdvancedMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_overclockAdvancedMgr = new OverclockAdvancedControlWrapper();

        // Marshal publishes this existing instance under the URI on the registered channel, so all
        // clients share the one object rather than getting a new one per call.
        ObjRef objRef = RemotingServices.Marshal(this.m_overclockAdvancedMgr, EasyTuneEngineService.STR_OBJECT_URI_OVERCLOCK_ADVANCED);

        Console.WriteLine("An instance of OverclockAdvancedControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    private bool InitOverlockBasicModule()
    {
      bool isValid = false;

      if (this.m_overclockBasicMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_overclockBasicMgr = new OverclockBasicControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_overclockBasicMgr, EasyTuneEngineService.STR_OBJECT_URI_OVERCLOCK_BASIC);

        Console.WriteLine("An instance of OverclockBasicControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    private bool InitQuickBoostModule()
    {
      bool isValid = false;

      if (this.m_quickBoostMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(QuickBoostControlWrapper),
                                                           EasyTuneEngineService.STR_OBJECT_URI_QUICKBOOST,
                                                           WellKnownObjectMode.Singleton);

        this.m_quickBoostMgr = new QuickBoostControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_quickBoostMgr, EasyTuneEngineService.STR_OBJECT_URI_QUICKBOOST);

        Console.WriteLine("An instance of QuickBoostControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;

        this.m_quickBoostMgr.LevelChanged += new QuickBoostLevelChangedEventHandler(this.QuickBoostControl_LevelChanged);
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// Start-up variant that builds the QuickBoost wrapper around the basic and advanced overclock
    /// wrappers. It therefore has to run after InitOverlockBasicModule and
    /// InitOverlockAdvancedModule.
    /// </summary>
    private bool InitQuickBoostModuleEx()
    {
      bool isValid = false;

      if (this.m_quickBoostMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_quickBoostMgr = new QuickBoostControlWrapper(this.m_overclockBasicMgr, this.m_overclockAdvancedMgr);

        ObjRef objRef = RemotingServices.Marshal(this.m_quickBoostMgr, EasyTuneEngineService.STR_OBJECT_URI_QUICKBOOST);

        Console.WriteLine("An instance of QuickBoostControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;

        // Subscribed only after publishing succeeded. From then on, each level change the wrapper
        // raises triggers the refresh and LED work in QuickBoostControl_LevelChanged.
        this.m_quickBoostMgr.LevelChanged += new QuickBoostLevelChangedEventHandler(this.QuickBoostControl_LevelChanged);
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    private void FreeQuickBoostModule()
    {
      if (this.m_quickBoostMgr == null)
      {
        return;
      }

      this.m_quickBoostMgr.LevelChanged -= new QuickBoostLevelChangedEventHandler(this.QuickBoostControl_LevelChanged);
    }

    /// <summary>
    /// Published from task B next to power protection, and it needs no other wrapper.
    /// </summary>
    private bool InitMemoryTimingModule()
    {
      bool isValid = false;

      if (this.m_memoryTimingMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_memoryTimingMgr = new MemoryTimingControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_memoryTimingMgr, EasyTuneEngineService.STR_OBJECT_URI_MEMORYTIMING);

        Console.WriteLine("An instance of MemoryTimingControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// The wrapper created here is the one refreshed on every QuickBoost level change, when it
    /// exists.
    /// </summary>
    private bool InitPowerProtectionModule()
    {
      bool isValid = false;

      if (this.m_powerProtectionMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_powerProtectionMgr = new PowerProtectionControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_powerProtectionMgr, EasyTuneEngineService.STR_OBJECT_URI_POWER_PROTECTION);

        Console.WriteLine("An instance of PowerProtectionControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }
    #endregion

    #region Environment control modules
    /// <summary>
    /// Published from task C of the start-up, after the system information module.
    /// </summary>
    private bool InitFanControlModule()
    {
      bool isValid = false;

      if (this.m_fanManager != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_fanManager = new FanControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_fanManager, EasyTuneEngineService.STR_OBJECT_URI_FAN_CONTROL);

        Console.WriteLine("An instance of FanControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    private bool InitSmartGuardianFanControlModule()
    {
      bool isValid = false;

      if (this.m_smartGuardianFanManager != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_smartGuardianFanManager = new SmartGuardianFanControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_smartGuardianFanManager, EasyTuneEngineService.STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL);

        Console.WriteLine("An instance of SmartGuardianFanControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// Called on the start thread before the parallel tasks. The wrapper it stores supplies the
    /// HealthNumber read by CheckInitialize4EasyTuneObjects.
    /// </summary>
    private bool InitFanSwitchControlModule()
    {
      bool isValid = false;

      if (this.m_fanSwitchMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_fanSwitchMgr = new FanSwitchControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_fanSwitchMgr, EasyTuneEngineService.STR_OBJECT_URI_FAN_SWITCH_CONTROL);

        Console.WriteLine("An instance of FanSwitchControlWrapper type is published at {0}.",
                          objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// Also published on the start thread, after the fan switch check, instead of from task C.
    /// </summary>
    private bool InitSmartFanEmbeddedControlSwitchModule()
    {
      bool isValid = false;

      if (this.m_smartFanEmbeddedControlSwitch != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_smartFanEmbeddedControlSwitch = new SmartFanEmbeddedControlSwitchWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_smartFanEmbeddedControlSwitch,
                                                   EasyTuneEngineService.STR_OBJECT_URI_SMART_FAN_EMBEDDED_CONTROL_SWITCH);

        Console.WriteLine("An instance of SmartFanEmbeddedControlSwitchWrapper type is published at {0}.",
                              objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// Published from task C after the smart guardian fan module. Its timing is logged separately
    /// like the others.
    /// </summary>
    private bool InitHardwareMonitorModule()
    {
      bool isValid = false;

      if (this.m_hardwareMonitorMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_hardwareMonitorMgr = new HardwareMonitorControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_hardwareMonitorMgr,
                                                   EasyTuneEngineService.STR_OBJECT_URI_HARDWARE_MONITOR);

        Console.WriteLine("An instance of HardwareMonitorControlWrapper type is published at {0}.",
                              objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }
    #endregion

    #region Mainboard/Power supply modules
    /// <summary>
    /// First module of task C. A failure here does not stop the fan and monitor modules that
    /// follow.
    /// </summary>
    private bool InitSystemInfoModule()
    {
      bool isValid = false;

      if (this.m_systemInfoMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_systemInfoMgr = new SystemInfoControlWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_systemInfoMgr,
                                                   EasyTuneEngineService.STR_OBJECT_URI_SYSTEM_INFO);

        Console.WriteLine("An instance of SystemInfoControlWrapper type is published at {0}.",
                              objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// Last module of task C. Its field is set before marshalling, like the other wrappers.
    /// </summary>
    private bool InitPowerSupplyManagementModule()
    {
      bool isValid = false;

      if (this.m_powerSupplyMgr != null)
      {
        isValid = true;
        return isValid;
      }

      if (this.m_ipcServer == null)
      {
        return isValid;
      }

      try
      {
        this.m_powerSupplyMgr = new PowerSupplyManagementWrapper();

        ObjRef objRef = RemotingServices.Marshal(this.m_powerSupplyMgr,
                                                   EasyTuneEngineService.STR_OBJECT_URI_POWER_SUPPLY_MANAGEMENT);

        Console.WriteLine("An instance of SystemInfoControlWrapper type is published at {0}.",
                              objRef.URI);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }
    #endregion

    #region Support components
    /// <summary>
    /// Wraps m_quickBoostMgr in a SmartBoostOperation. It must run after InitQuickBoostModuleEx,
    /// which is why start-up calls it from the continuation, and it returns false without creating
    /// anything when the QuickBoost wrapper is null.
    /// </summary>
    private bool InitSmartBoostSyncOperation()
    {
      bool isValid = false;

      if (this.m_quickBoostMgr == null)
      {
        return isValid;
      }

      try
      {
        this.m_smartBoostOperator = new SmartBoostOperation(this.m_quickBoostMgr);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }

    private bool InitSmartFanSyncOperation()
    {
      bool isValid = false;

      if (this.m_fanManager == null)
      {
        return isValid;
      }

      return isValid;
    }

    private bool InitGraphicsCardEngine()
    {
      bool isValid = false;

      if (this.m_graphicsCardEngineProcMgr != null)
      {
        isValid = true;
        return isValid;
      }

      try
      {
        this.m_graphicsCardEngineProcMgr = new AppProcess("GraphicsCardEngine.exe");
        if (!this.m_graphicsCardEngineProcMgr.Exists) { return isValid; }
        this.m_graphicsCardEngineProcMgr.Start(true);

        isValid = true;
      }
      catch
      {
        isValid = false;
      }

      return isValid;
    }
    #endregion

    /// <summary>
    /// Kills the helper process only when a process manager was created. With a null field, OnStop
    /// has nothing to end here.
    /// </summary>
    private void FreeGraphicsCardEngine()
    {
      if (this.m_graphicsCardEngineProcMgr == null) { return; }
      this.m_graphicsCardEngineProcMgr.Kill();
    }

    /// <summary>
    /// Event handler attached in InitQuickBoostModuleEx. It runs on whichever thread raises the
    /// event and holds that thread until the parallel work in AsynQuickBoostControl_LevelChanged
    /// completes.
    /// </summary>
    private void QuickBoostControl_LevelChanged(object sender, QuickBoostLevelChangedEventArgs e)
    {
      this.AsynQuickBoostControl_LevelChanged(sender, e);
    }

    private void SyncQuickBoostControlLevelChanged(object sender, QuickBoostLevelChangedEventArgs e)
    {
      bool isSuccess = false;

      #region Handle SmartBoos+ service when each of options is changed
      try
      {
        if (this.m_overclockAdvancedMgr != null)
        {
          this.m_overclockAdvancedMgr.Refresh();
        }

        if (this.m_powerProtectionMgr != null)
        {
          this.m_powerProtectionMgr.Refresh();
        }

        isSuccess = true;
      }
      catch { isSuccess = false; }

      if (!isSuccess) { return; }
      #endregion

      #region Set OC button led
      try
      {
        if (this.m_overclockButtonLedMgr == null)
        {
          this.m_overclockButtonLedMgr = new OverclockButtons();
        }

        if (!this.m_overclockButtonLedMgr.IsSupport) { return; }
        if ((this.m_overclockButtonLedMgr.Capability & (uint)OverclockButtons.SystemPerformanceModeSupportFeatures.Eco) == 0 &&
            (this.m_overclockButtonLedMgr.Capability & (uint)OverclockButtons.SystemPerformanceModeSupportFeatures.TURBO) == 0) { return; }

        EcoTurboModes _ecoTurboModes = EcoTurboModes.BalanceOrTrunOff;

        switch (e.NewLevel)
        {
          case QuickBoostLevels.Eco:
            {
              _ecoTurboModes = EcoTurboModes.Eco;
              break;
            }
          case QuickBoostLevels.Turbo:
            {
              _ecoTurboModes = EcoTurboModes.Turbo;
              break;
            }
          default:
            {
              _ecoTurboModes = EcoTurboModes.BalanceOrTrunOff;
              break;
            }
        }

        this.m_overclockButtonLedMgr.TurnOnLedButton(_ecoTurboModes);
      }
      catch { }
      #endregion
    }

    /// <summary>
    /// Runs four independent jobs in parallel: it refreshes the advanced, power protection and
    /// basic wrappers, and sets the button LED from e.NewLevel. Each job catches and logs its own
    /// exception as a warning, so one failure does not stop the others.
    /// </summary>
    private void AsynQuickBoostControl_LevelChanged(object sender, QuickBoostLevelChangedEventArgs e)
    {
      Stopwatch _initWatch = Stopwatch.StartNew();

      List<Task> _tasks = new List<Task>();

      Task _task1 = Task.Factory.StartNew(() =>
      {
        try
        {
          if (this.m_overclockAdvancedMgr != null)
          {
            this.m_overclockAdvancedMgr.Refresh();
          }
        }
        catch (Exception _ex)
        {
          this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
        }
      });
      _tasks.Add(_task1);

      Task _task2 = Task.Factory.StartNew(() =>
      {
        try
        {
          if (this.m_powerProtectionMgr != null)
          {
            this.m_powerProtectionMgr.Refresh();
          }
        }
        catch (Exception _ex)
        {
          this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
        }
      });
      _tasks.Add(_task2);

      Task _task3 = Task.Factory.StartNew(() =>
      {
        try
        {
          if (this.m_overclockBasicMgr != null)
          {
            this.m_overclockBasicMgr.Refresh();
          }
        }
        catch (Exception _ex)
        {
          this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
        }
      });
      _tasks.Add(_task3);

      Task _task4 = Task.Factory.StartNew(() =>
      {
        try
        {
          // Created on first use inside the task, then kept for later level changes.
          if (this.m_overclockButtonLedMgr == null)
          {
            this.m_overclockButtonLedMgr = new OverclockButtons();
          }

          // Stops here when the board reports no button support, or when Capability has neither
          // the Eco bit nor the TURBO bit. One of the two bits is enough: a Capability with only
          // Eco set passes, and a Turbo level still maps to EcoTurboModes.Turbo.
          if (!this.m_overclockButtonLedMgr.IsSupport) { return; }
          if ((this.m_overclockButtonLedMgr.Capability & (uint)OverclockButtons.SystemPerformanceModeSupportFeatures.Eco) == 0 &&
              (this.m_overclockButtonLedMgr.Capability & (uint)OverclockButtons.SystemPerformanceModeSupportFeatures.TURBO) == 0) { return; }

          EcoTurboModes _ecoTurboModes = EcoTurboModes.BalanceOrTrunOff;

          // Eco and Turbo map to their own modes, and every other level sets BalanceOrTrunOff.
          switch (e.NewLevel)
          {
            case QuickBoostLevels.Eco:
              {
                _ecoTurboModes = EcoTurboModes.Eco;
                break;
              }
            case QuickBoostLevels.Turbo:
              {
                _ecoTurboModes = EcoTurboModes.Turbo;
                break;
              }
            default:
              {
                _ecoTurboModes = EcoTurboModes.BalanceOrTrunOff;
                break;
              }
          }

          this.m_overclockButtonLedMgr.TurnOnLedButton(_ecoTurboModes);
        }
        catch (Exception _ex)
        {
          this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Warning);
        }
      });
      _tasks.Add(_task4);

      // Wait keeps the event handler from returning until all four jobs end. The elapsed time goes
      // to the debug console, not to the event log.
      Task.Factory.ContinueWhenAll(_tasks.ToArray(), result =>
      {
        _initWatch.Stop();
        Gigabyte.Diagnostics.DebugConsole.WriteLine(string.Format("ContinueWhenAll = {0} ms",
          _initWatch.Elapsed.TotalMilliseconds), EventLogEntryType.Information);
      }).Wait();
    }

    #region Mainboard verification
    /// <summary>
    /// Keeps a stored record of processor vendor, signature, BIOS version, model and default CPU
    /// ratios, and sets per-component change flags. With no record yet, it creates one and clears
    /// both flags. A different model rewrites the motherboard data and sets both flags. Otherwise
    /// any change in signature, BIOS, model or ratios rewrites the record and sets only the first
    /// key's flag, and no change writes nothing.
    /// </summary>
    private void RefreshHardwareVerificationInfo()
    {
      uint _processorSignature = 0;
      string _processorVendor = string.Empty;

      this.RetriveProcessorSignatureEx(out _processorVendor, out _processorSignature);

      // No record is created or compared when the vendor is empty or the signature is zero. A
      // vendor of Unknown is a non-empty name and goes on.
      if (string.IsNullOrEmpty(_processorVendor)) { return; }
      if (string.IsNullOrWhiteSpace(_processorVendor)) { return; }
      if (_processorSignature == 0x00) { return; }

      List<uint> _processorDefaultRatioList = new List<uint>();
      // Filled only for the intel and amd vendor names. For any other vendor the list stays empty,
      // and the overloads without ratios are used below.
      this.RetrieveProcessorDefaultRatio(_processorVendor, ref _processorDefaultRatioList);

      Gigabyte.ComputerSystemHardware.Mainboard.Motherboard _motherboard = new Gigabyte.ComputerSystemHardware.Mainboard.Motherboard();

      HardwareAid _hardwareAid = new HardwareAid();
      // When no stored record exists, one is created and both flags are written as false, since
      // there is nothing to compare against yet.
      if (!_hardwareAid.IsExist())
      {
        if (_processorDefaultRatioList.Count > 0)
        {
          _hardwareAid.Create(_processorVendor, _processorSignature, _motherboard.BiosVersion, _motherboard.Model, _processorDefaultRatioList.ToArray());
        }
        else
        {
          _hardwareAid.Create(_processorVendor, _processorSignature, _motherboard.BiosVersion, _motherboard.Model);
        }

        _hardwareAid.WriteDifferent("EasyTune", false);
        _hardwareAid.WriteDifferent("ThermalConsole", false);

        return;
      }

      // A model change is handled before the finer comparison and flags both keys. The processor
      // data is not rewritten in this branch.
      if (_hardwareAid.IsModelDifferent(_motherboard.Model))
      {
        _hardwareAid.WriteMotherboard(_motherboard.BiosVersion, _motherboard.Model);

        _hardwareAid.WriteDifferent("EasyTune", true);
        _hardwareAid.WriteDifferent("ThermalConsole", true);

        return;
      }

      #region Is processor default ratio changed?
      // When ratios are present, a difference in them also counts as a change. Both branches mark
      // only the first key and leave the second flag as it was.
      if (_processorDefaultRatioList.Count > 0)
      {
        if (_hardwareAid.IsDifferent(_processorSignature, _motherboard.BiosVersion, _motherboard.Model, _processorDefaultRatioList.ToArray()))
        {
          _hardwareAid.Write(_processorVendor, _processorSignature, _motherboard.BiosVersion, _motherboard.Model, _processorDefaultRatioList.ToArray());
          _hardwareAid.WriteDifferent("EasyTune", true);
        }
      }
      else if (_hardwareAid.IsDifferent(_processorSignature, _motherboard.BiosVersion, _motherboard.Model))
      {
        _hardwareAid.Write(_processorVendor, _processorSignature, _motherboard.BiosVersion, _motherboard.Model);
        _hardwareAid.WriteDifferent("EasyTune", true);
      }
      #endregion
    }

    [Obsolete("This method is obsolete.", true)]
    private void RetriveProcessorSignature(out string pProcessorVendor, out uint pProcessorSignature)
    {
      pProcessorVendor = string.Empty;
      pProcessorSignature = 0;

      try
      {
        Gigabyte.ComputerSystemHardware.Processor.GenericCPU _processor = new Gigabyte.ComputerSystemHardware.Processor.GenericCPU();
        pProcessorVendor = _processor.Vendor.ToString();
        pProcessorSignature = _processor.ProcessorSignature;
      }
      catch
      {
        pProcessorVendor = string.Empty;
        pProcessorSignature = 0;
      }
    }

    /// <summary>
    /// Returns the vendor as its enum member name together with the processor signature. On any
    /// exception both outputs fall back to empty and zero, which RefreshHardwareVerificationInfo
    /// treats as no data.
    /// </summary>
    private void RetriveProcessorSignatureEx(out string pProcessorVendor, out uint pProcessorSignature)
    {
      ProcessorVendors _processorVendorTag = ProcessorVendors.Unknown;

      pProcessorVendor = string.Empty;
      pProcessorSignature = 0;

      try
      {
        ProcessorInterpretor.GetManuature(out _processorVendorTag, out pProcessorSignature);

        pProcessorVendor = _processorVendorTag.ToString();
      }
      catch
      {
        pProcessorVendor = string.Empty;
        pProcessorSignature = 0;
      }
    }

    /// <summary>
    /// Dispatches on the vendor name with case ignored, so a name of Intel matches intel. The list
    /// is cleared first so new results never mix with earlier contents.
    /// </summary>
    private void RetrieveProcessorDefaultRatio(string processorVendor, ref List<uint> pProcessorDefaultRatioList)
    {
      if (string.IsNullOrEmpty(processorVendor)) { return; }
      if (string.IsNullOrWhiteSpace(processorVendor)) { return; }

      if (pProcessorDefaultRatioList.Count > 0) { pProcessorDefaultRatioList.Clear(); }

      if (string.Compare(processorVendor, "intel", true) == 0)
      {
        this.RetrieveProcessorDefaultRatio4Intel(ref pProcessorDefaultRatioList);
      }
      else if (string.Compare(processorVendor, "amd", true) == 0)
      {
        this.RetrieveProcessorDefaultRatio4Amd(ref pProcessorDefaultRatioList);
      }
    }

    /// <summary>
    /// Collects the default value of every CpuRatio entry in the advanced setup table. An empty
    /// table leaves the list empty.
    /// </summary>
    private void RetrieveProcessorDefaultRatio4Intel(ref List<uint> pProcessorDefaultRatioList)
    {
      if (pProcessorDefaultRatioList.Count > 0) { pProcessorDefaultRatioList.Clear(); }

      try
      {
        EasySetupTable _easySetupTable = new EasySetupTable();

        List<TuningConfigData> _configDataList = new List<TuningConfigData>();

        _easySetupTable.GetData(EasySetupControlTypes.OverclockAdvanced_AS, ref _configDataList);
        if (_configDataList.Count == 0) { return; }

        foreach (TuningConfigData _config in _configDataList)
        {
          if (_config.Type == TuningConfigDataType.CpuRatio) { pProcessorDefaultRatioList.Add(_config.DefaultValue); }
        }
      }
      catch
      {
        // Any exception discards the entries already added, so callers get either the full list or
        // an empty one.
        if (pProcessorDefaultRatioList.Count > 0) { pProcessorDefaultRatioList.Clear(); }
      }
    }

    /// <summary>
    /// Reads the basic table first and then the advanced one, appending CpuRatio defaults from both
    /// in that order. Example: two ratios in the basic table and one in the advanced table give a
    /// three-element list with the basic ones first.
    /// </summary>
    private void RetrieveProcessorDefaultRatio4Amd(ref List<uint> pProcessorDefaultRatioList)
    {
      if (pProcessorDefaultRatioList.Count > 0) { pProcessorDefaultRatioList.Clear(); }

      try
      {
        EasySetupTable _easySetupTable = new EasySetupTable();

        List<TuningConfigData> _configDataList = new List<TuningConfigData>();

        _easySetupTable.GetData(EasySetupControlTypes.OverclockBasic_AS, ref _configDataList);
        if (_configDataList.Count > 0)
        {
          foreach (TuningConfigData _config in _configDataList)
          {
            if (_config.Type == TuningConfigDataType.CpuRatio) { pProcessorDefaultRatioList.Add(_config.DefaultValue); }
          }
        }

        // Emptied between the reads so that the loop below sees only the advanced table's entries,
        // whether GetData appends or replaces.
        if (_configDataList.Count > 0) { _configDataList.Clear(); }

        _easySetupTable.GetData(EasySetupControlTypes.OverclockAdvanced_AS, ref _configDataList);
        if (_configDataList.Count > 0)
        {
          foreach (TuningConfigData _config in _configDataList)
          {
            if (_config.Type == TuningConfigDataType.CpuRatio) { pProcessorDefaultRatioList.Add(_config.DefaultValue); }
          }
        }
      }
      catch
      {
        if (pProcessorDefaultRatioList.Count > 0) { pProcessorDefaultRatioList.Clear(); }
      }
    }
    #endregion

    /// <summary>
    /// Creates and registers the single IPC channel that every wrapper is published on. When any
    /// step throws it logs an error and returns false, and the Init…Module methods then cannot
    /// publish.
    /// </summary>
    private bool RegisterIPCServer()
    {
      bool isValid = false;

      try
      {
        #region Preparing channel properties
        BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
        serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

        // A client sink provider is passed as well, so the channel can also make outgoing calls
        // with the binary formatter.
        BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();

        IDictionary properties = new Dictionary<string, string>();
        // The Administrators group is looked up by its well-known SID and translated to an account
        // name, so authorizedGroup matches the local group name whatever the system language.
        SecurityIdentifier account = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        NTAccount nt = account.Translate(typeof(NTAccount)) as NTAccount;
        properties.Add("authorizedGroup", nt.Value);
        // portName fixes the pipe name that clients connect to, and it must equal the name they
        // use.
        properties.Add("portName", EasyTuneEngineService.STR_IPC_PORT_NAME);
        properties.Add("exclusiveAddressUse", "false");
        properties.Add("name", "ipc");
        #endregion

        #region IPC channel creation
        this.m_ipcServer = new IpcChannel(properties, clientSinkProvider, serverSinkProvider);
        ChannelServices.RegisterChannel(this.m_ipcServer, false);
        #endregion

        isValid = true;
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString(), EventLogEntryType.Error);
        isValid = false;
      }

      return isValid;
    }

    /// <summary>
    /// A second call does nothing, because the field is cleared after the first.
    /// </summary>
    private void UnregisterIPCServer()
    {
      if (this.m_ipcServer != null)
      {
        ChannelServices.UnregisterChannel(m_ipcServer);
        this.m_ipcServer = null;
      }
    }

    /// <summary>
    /// Runs synchronously on the start thread. When the dump tool is present, it deletes
    /// SPD_Dump.XML from the working directory, and any exception is logged as an information entry
    /// while start continues.
    /// </summary>
    private void HandleThread4SpdDump()
    {
      AppProcess _spdDumpProcMgr = null;
      string _workingDirPath = string.Empty;
      string _spdDumpPath = string.Empty;

      try
      {
        _spdDumpProcMgr = new AppProcess("spddump.exe");

        if (!_spdDumpProcMgr.Exists) { return; }

        _workingDirPath = WorkingDirectory.GetCurrentDirectory(true);
        _spdDumpPath = Path.Combine(_workingDirPath, "SPD_Dump.XML");
        if (File.Exists(_spdDumpPath)) { File.Delete(_spdDumpPath); }
      }
      catch (Exception _ex)
      {
        this.easyTuneEngineServiceEventLog.WriteEntry(_ex.ToString());
      }
    }

    /// <summary>
    /// Standard designer disposal: it releases the component container when disposing, then lets
    /// ServiceBase release its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets ServiceName, which must match the name the service is installed under. The event log
    /// built here is replaced in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.easyTuneEngineServiceEventLog = new System.Diagnostics.EventLog();
      ((System.ComponentModel.ISupportInitialize)(this.easyTuneEngineServiceEventLog)).BeginInit();
      this.ServiceName = "EasyTuneEngineService";
      ((System.ComponentModel.ISupportInitialize)(this.easyTuneEngineServiceEventLog)).EndInit();
    }
  }
}
