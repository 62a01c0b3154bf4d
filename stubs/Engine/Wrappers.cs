// Stand-in for the outside hardware-engine library: the device objects that 005 publishes over
// IPC, holding the device state in memory, and the board data it reads. Not the real library.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock.QuickBoost;

namespace Gigabyte.EasyTune.Remoting
{
  /// <summary>Published objects live as long as the process that publishes them.</summary>
  public abstract class RemotingWrapper : MarshalByRefObject
  {
    public override object InitializeLifetimeService() { return null; }
  }
}

namespace Gigabyte.EasyTune.Remoting.Overclock
{
  /// <summary>Processor ratio 8..50 (default 36) and base clock 90.00..120.00 MHz (default 100.00), in hundredths.</summary>
  public class OverclockBasicControlWrapper : RemotingWrapper
  {
    public const uint DefaultRatio = 36, MinimumRatio = 8, MaximumRatio = 50;
    public const uint DefaultBaseClock = 10000, MinimumBaseClock = 9000, MaximumBaseClock = 12000, BaseClockPrecision = 100;

    private uint m_ratio = DefaultRatio;
    private uint m_baseClock = DefaultBaseClock;

    public bool IsIccReadOnly { get { return false; } }

    public void GetProcessorRatio(out uint ratio, out TuningValueRange range)
    {
      ratio = m_ratio;
      range = new TuningValueRange { BaseValue = MinimumRatio, MaximumValue = MaximumRatio, Precision = 1 };
    }

    public void SetProcessorRatio(uint ratio, out bool bApply)
    {
      bApply = ratio >= MinimumRatio && ratio <= MaximumRatio;
      if (!bApply) { return; }
      m_ratio = ratio;
      Console.WriteLine("Processor ratio: {0}", ratio);
    }

    public void GetProcessorBaseClock(out TuningConfigData data)
    {
      data = new TuningConfigData { CurrentValue = m_baseClock, DefaultValue = DefaultBaseClock };
      data.ValueRanges.Add(new TuningValueRange { BaseValue = MinimumBaseClock, MaximumValue = MaximumBaseClock, Precision = BaseClockPrecision });
    }

    public void SetProcessorBaseClock(float megahertz, out bool bApply)
    {
      uint value = (uint)Math.Round(megahertz * BaseClockPrecision);
      bApply = value >= MinimumBaseClock && value <= MaximumBaseClock;
      if (!bApply) { return; }
      m_baseClock = value;
      Console.WriteLine("Processor base clock: {0:0.00} MHz", megahertz);
    }

    public void Clear()
    {
      m_ratio = DefaultRatio;
      m_baseClock = DefaultBaseClock;
    }

    /// <summary>The state is in memory only: there is no device to read again.</summary>
    public void Refresh() { }
  }

  public class OverclockAdvancedControlWrapper : RemotingWrapper
  {
    public void Clear() { }
    public void Refresh() { }
  }

  public class PowerProtectionControlWrapper : RemotingWrapper
  {
    public void Clear() { }
    public void Refresh() { }
  }

  public class MemoryTimingControlWrapper : RemotingWrapper { }

  /// <summary>
  /// The boost level. Applied in real time, ECO_Mode sets the lowest ratio, Normal_Mode the
  /// default one and Turbo_Mode the highest; other levels keep the ratio. ENGINE_REALTIME=0
  /// stands for a board without real-time overclocking.
  /// </summary>
  public class QuickBoostControlWrapper : RemotingWrapper, IQuickBoostControlWrapper
  {
    private readonly OverclockBasicControlWrapper m_basic;
    private QuickBoostLevels m_level = QuickBoostLevels.Normal_Mode;

    public QuickBoostControlWrapper() { }

    public QuickBoostControlWrapper(OverclockBasicControlWrapper basic, OverclockAdvancedControlWrapper advanced)
    {
      m_basic = basic;
    }

    public bool IsSupported { get { return m_basic != null; } }
    public bool RealTimeOverclock { get { return m_basic != null && Environment.GetEnvironmentVariable("ENGINE_REALTIME") != "0"; } }
    public QuickBoostLevels CurrentLevel { get { return m_level; } }

    public event QuickBoostLevelChangedEventHandler LevelChanged;

    public void SetLevel(QuickBoostLevels level)
    {
      m_level = level;
      Console.WriteLine("QuickBoost level: {0}", level);
      QuickBoostLevelChangedEventHandler handler = this.LevelChanged;
      if (handler != null) { handler(this, new QuickBoostLevelChangedEventArgs(level)); }
    }

    public void SetLevel_RealTime(QuickBoostLevels level)
    {
      bool bApply;
      uint ratio = this.RatioOf(level);
      if (m_basic != null && ratio != 0) { m_basic.SetProcessorRatio(ratio, out bApply); }
      this.SetLevel(level);
    }

    public void GetCpuFrequencyEstermation(QuickBoostLevels level, out float megahertz)
    {
      megahertz = 0F;
      if (m_basic == null) { return; }
      uint ratio;
      TuningValueRange range;
      TuningConfigData baseClock;
      m_basic.GetProcessorRatio(out ratio, out range);
      m_basic.GetProcessorBaseClock(out baseClock);
      if (this.RatioOf(level) != 0) { ratio = this.RatioOf(level); }
      megahertz = ratio * Maths.BasicMath.Division(baseClock.CurrentValue, baseClock.ValueRanges[0].Precision);
    }

    private uint RatioOf(QuickBoostLevels level)
    {
      switch (level)
      {
        case QuickBoostLevels.ECO_Mode: return OverclockBasicControlWrapper.MinimumRatio;
        case QuickBoostLevels.Normal_Mode: return OverclockBasicControlWrapper.DefaultRatio;
        case QuickBoostLevels.Turbo_Mode: return OverclockBasicControlWrapper.MaximumRatio;
        default: return 0;
      }
    }
  }
}

namespace Gigabyte.EnvironmentControl.Remoting.Mainboard
{
  public class SystemInfoControlWrapper : EasyTune.Remoting.RemotingWrapper { }
}

namespace Gigabyte.EnvironmentControl.Remoting.CoolingDevice
{
  public class FanSwitchControl
  {
    public enum OperationResults : uint { Success }
  }

  public class FanSwitchControlWrapper : EasyTune.Remoting.RemotingWrapper
  {
    public uint HealthNumber { get { return (uint)FanSwitchControl.OperationResults.Success; } }
  }

  public class FanControlWrapper : EasyTune.Remoting.RemotingWrapper { }
  public class SmartGuardianFanControlWrapper : EasyTune.Remoting.RemotingWrapper { }
  public class SmartFanEmbeddedControlSwitchWrapper : EasyTune.Remoting.RemotingWrapper { }
}

namespace Gigabyte.EnvironmentControl.Remoting.HardwareMonitor
{
  public class HardwareMonitorControlWrapper : EasyTune.Remoting.RemotingWrapper { }
}

namespace Gigabyte.EnvironmentControl.Remoting.PowerManagementProtocol
{
  public class PowerSupplyManagementWrapper : EasyTune.Remoting.RemotingWrapper { }
}

namespace Gigabyte.ComputerSystemHardware.Mainboard
{
  /// <summary>The board's BIOS version and model, as Linux reports them under /sys/class/dmi/id.</summary>
  public class Motherboard
  {
    public string BiosVersion { get { return Read("bios_version"); } }
    public string Model { get { return Read("board_name"); } }

    private static string Read(string name)
    {
      string path = "/sys/class/dmi/id/" + name;
      return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
    }
  }
}

namespace Gigabyte.ComputerSystemHardware.Processor
{
  public class GenericCPU
  {
    public GenericCPU()
    {
      Gigabyte.Processor.ProcessorVendors vendor;
      uint signature;
      Gigabyte.Processor.ProcessorInterpretor.GetManuature(out vendor, out signature);
      this.Vendor = vendor;
      this.ProcessorSignature = signature;
    }

    public Gigabyte.Processor.ProcessorVendors Vendor { get; private set; }
    public uint ProcessorSignature { get; private set; }
  }
}

namespace Gigabyte.EasyTune
{
  public class EasyTableControl
  {
    /// <summary>There is no memory SPD data on this machine to write out.</summary>
    public void UpdateSmiDataFile() { }
  }
}

namespace Gigabyte.EasyTune.EasyFunctions
{
  public enum EasySetupControlTypes { OverclockBasic_AS, OverclockAdvanced_AS }

  public class EasySetupTable
  {
    /// <summary>The easy-setup table holds the processor ratio at its default.</summary>
    public void GetData(EasySetupControlTypes type, ref System.Collections.Generic.List<TuningConfigData> configs)
    {
      configs.Add(new TuningConfigData { Type = TuningConfigDataType.CpuRatio, DefaultValue = Remoting.Overclock.OverclockBasicControlWrapper.DefaultRatio });
    }
  }

  /// <summary>The last seen processor and board, and per-application "hardware changed" flags, in the registry (SUBKEY).</summary>
  public class HardwareAid
  {
    private const string SUBKEY = @"SOFTWARE\Gigabyte\HardwareAid";

    private static RegistryKey Open() { return Registry.LocalMachine.CreateSubKey(SUBKEY); }

    public bool IsExist()
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SUBKEY)) { return key != null && key.GetValue("Signature") != null; }
    }

    public void Create(string vendor, uint signature, string biosVersion, string model, params uint[] ratios)
    {
      this.Write(vendor, signature, biosVersion, model, ratios);
    }

    public void Write(string vendor, uint signature, string biosVersion, string model, params uint[] ratios)
    {
      using (RegistryKey key = Open())
      {
        key.SetValue("Vendor", vendor);
        key.SetValue("Signature", signature.ToString());
        key.SetValue("Ratios", string.Join(",", ratios));
      }
      this.WriteMotherboard(biosVersion, model);
    }

    public void WriteMotherboard(string biosVersion, string model)
    {
      using (RegistryKey key = Open())
      {
        key.SetValue("BiosVersion", biosVersion);
        key.SetValue("Model", model);
      }
    }

    public void WriteDifferent(string application, bool bDifferent)
    {
      using (RegistryKey key = Open()) { key.SetValue(application, bDifferent ? 1 : 0, RegistryValueKind.DWord); }
    }

    public bool IsModelDifferent(string model)
    {
      using (RegistryKey key = Open()) { return (string)key.GetValue("Model", string.Empty) != model; }
    }

    public bool IsDifferent(uint signature, string biosVersion, string model, params uint[] ratios)
    {
      using (RegistryKey key = Open())
      {
        return (string)key.GetValue("Signature", string.Empty) != signature.ToString()
            || (string)key.GetValue("BiosVersion", string.Empty) != biosVersion
            || (string)key.GetValue("Model", string.Empty) != model
            || (string)key.GetValue("Ratios", string.Empty) != string.Join(",", ratios);
      }
    }
  }
}
