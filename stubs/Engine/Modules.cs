// Stand-in for the outside hardware-engine library: the client side that 009 uses. It reaches
// the objects that 005 publishes on the IPC port "NorranoEngine". Not the real library.
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock.QuickBoost;
using Gigabyte.EasyTune.Remoting.Overclock;
using Gigabyte.EnvironmentControl.Remoting.CoolingDevice;

namespace Gigabyte.Engine
{
  internal static class EngineChannel
  {
    private static readonly object s_lock = new object();

    /// <summary>A proxy to the object 005 publishes at the given URI.</summary>
    public static T Connect<T>(string objectUri)
    {
      lock (s_lock)
      {
        if (ChannelServices.GetChannel("ipc client") == null)
        {
          ChannelServices.RegisterChannel(new IpcClientChannel("ipc client", new BinaryClientFormatterSinkProvider()), false);
        }
      }
      return (T)Activator.GetObject(typeof(T), "ipc://NorranoEngine/" + objectUri);
    }
  }
}

namespace Gigabyte.Engine.Utilities
{
  /// <summary>
  /// Follows the engine service through its IPC port (Mono has no service control manager):
  /// Running and Stopped are raised when a check each second sees the port answer or stop
  /// answering. Installed means answering, or a key under HKLM\SYSTEM\CurrentControlSet\Services;
  /// Start runs that key's ImagePath with mono-service.
  /// </summary>
  public class EasyTuneEngineServiceAsynchronizeManagement
  {
    private readonly Timer m_timer;
    private ServiceControllerStatus m_status;

    public EasyTuneEngineServiceAsynchronizeManagement()
    {
      this.ServiceName = "EasyTuneEngineService";
      m_status = this.Status;
      m_timer = new Timer(this.Check, null, 1000, 1000);
    }

    public string ServiceName { get; private set; }

    public event EventHandler Running;
    public event EventHandler Stopped;

    public ServiceControllerStatus Status
    {
      get
      {
        try
        {
          uint health = EngineChannel.Connect<FanSwitchControlWrapper>("EnvironmentControl/FanSwitchControl").HealthNumber;
          return ServiceControllerStatus.Running;
        }
        catch
        {
          return ServiceControllerStatus.Stopped;
        }
      }
    }

    public bool IsInstall()
    {
      return this.Status == ServiceControllerStatus.Running || this.ImagePath() != null;
    }

    public void Start()
    {
      string imagePath = this.ImagePath();
      if (imagePath == null || this.Status == ServiceControllerStatus.Running) { return; }
      Process.Start("mono-service", "\"" + imagePath + "\"");
    }

    private string ImagePath()
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + this.ServiceName))
      {
        return key == null ? null : (string)key.GetValue("ImagePath", string.Empty);
      }
    }

    private void Check(object state)
    {
      ServiceControllerStatus status = this.Status;
      if (status == m_status) { return; }
      m_status = status;
      EventHandler handler = status == ServiceControllerStatus.Running ? this.Running : this.Stopped;
      if (handler != null) { handler(this, EventArgs.Empty); }
    }
  }
}

namespace Gigabyte.Engine.EasyTune.Overclock
{
  public class OverclockBasicControlModule : IDisposable
  {
    private readonly OverclockBasicControlWrapper m_wrapper = EngineChannel.Connect<OverclockBasicControlWrapper>("EasyTune/OverclockBasic");

    public bool IsIccReadOnly { get { return m_wrapper.IsIccReadOnly; } }

    public void GetProcessorRatio(out uint ratio, out TuningValueRange range) { m_wrapper.GetProcessorRatio(out ratio, out range); }
    public void SetProcessorRatio(uint ratio, out bool bApply) { m_wrapper.SetProcessorRatio(ratio, out bApply); }
    public void GetProcessorBaseClock(out TuningConfigData data) { m_wrapper.GetProcessorBaseClock(out data); }
    public void SetProcessorBaseClock(float megahertz, out bool bApply) { m_wrapper.SetProcessorBaseClock(megahertz, out bApply); }

    public void Dispose() { }
  }

  public class QuickBoostControlModule : IDisposable
  {
    private readonly QuickBoostControlWrapper m_wrapper = EngineChannel.Connect<QuickBoostControlWrapper>("EasyTune/QuickBoost");

    public bool IsSupported { get { return m_wrapper.IsSupported; } }
    public bool RealTimeOverclock { get { return m_wrapper.RealTimeOverclock; } }

    public void SetLevel(QuickBoostLevels level) { m_wrapper.SetLevel(level); }
    public void SetLevel_RealTime(QuickBoostLevels level) { m_wrapper.SetLevel_RealTime(level); }
    public void GetCpuFrequencyEstermation(QuickBoostLevels level, out float megahertz) { m_wrapper.GetCpuFrequencyEstermation(level, out megahertz); }

    public void Dispose() { }
  }
}
