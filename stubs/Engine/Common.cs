// Stand-in for the outside hardware-engine library: its plain helpers (processor, processes,
// registry, data types) as 005, 006 and 009 call them. Not the real library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Gigabyte.Diagnostics
{
  public static class DebugConsole
  {
    public static void WriteLine(string text, EventLogEntryType type)
    {
      Console.WriteLine("[{0}] {1}", type, text);
    }
  }
}

namespace Gigabyte.Maths
{
  public static class BasicMath
  {
    public static float Division(uint dividend, uint divisor)
    {
      return divisor == 0 ? 0F : (float)dividend / divisor;
    }
  }
}

namespace Gigabyte.Processor
{
  public enum ProcessorVendors { Unknown, Intel, Amd }

  /// <summary>
  /// Reads the vendor and CPUID signature from the ENGINE_CPU variable ("Intel 0x906EA"), else
  /// from /proc/cpuinfo.
  /// </summary>
  public static class ProcessorInterpretor
  {
    public static void GetManuature(out ProcessorVendors vendor, out uint signature)
    {
      string text = Environment.GetEnvironmentVariable("ENGINE_CPU");
      vendor = ProcessorVendors.Unknown;
      signature = 0;
      if (text != null)
      {
        string[] parts = text.Split(' ');
        Enum.TryParse(parts[0], true, out vendor);
        if (parts.Length > 1) { signature = Convert.ToUInt32(parts[1], 16); }
        return;
      }
      if (!File.Exists("/proc/cpuinfo")) { return; }
      var info = new Dictionary<string, string>();
      foreach (string line in File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim().Length > 0))
      {
        int colon = line.IndexOf(':');
        if (colon > 0) { info[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim(); }
      }
      string id;
      info.TryGetValue("vendor_id", out id);
      vendor = id == "GenuineIntel" ? ProcessorVendors.Intel : id == "AuthenticAMD" ? ProcessorVendors.Amd : ProcessorVendors.Unknown;
      uint family, model, stepping;
      if (!info.ContainsKey("cpu family") || !uint.TryParse(info["cpu family"], out family)) { return; }
      uint.TryParse(info.ContainsKey("model") ? info["model"] : "0", out model);
      uint.TryParse(info.ContainsKey("stepping") ? info["stepping"] : "0", out stepping);
      uint baseFamily = Math.Min(family, 0xFu);
      signature = ((family - baseFamily) << 20) | ((model >> 4) << 16) | (baseFamily << 8) | ((model & 0xF) << 4) | (stepping & 0xF);
    }

    public static void GetProcessorManufacturerByPreparation(out ProcessorVendors vendor, out uint signature)
    {
      GetManuature(out vendor, out signature);
    }
  }
}

namespace Gigabyte.SystemManagement
{
  public class WorkingDirectory
  {
    public WorkingDirectory(bool bChange2ExeDirectory)
    {
      if (bChange2ExeDirectory) { this.Change2ExeDirectory(); }
    }

    public string ExeDirectory { get { return WorkingDirectory.GetCurrentDirectory(true); } }

    public void Change2ExeDirectory()
    {
      Environment.CurrentDirectory = this.ExeDirectory;
    }

    public static string GetCurrentDirectory(bool bExeDirectory)
    {
      return bExeDirectory ? AppDomain.CurrentDomain.BaseDirectory : Environment.CurrentDirectory;
    }
  }

  public class AppProcess
  {
    private string m_path;
    private Process m_process;

    public AppProcess() { }

    public AppProcess(string path) { this.Initialize(path); }

    public string Arguments { get; set; }

    /// <summary>A bare file name stands for a file in the exe folder.</summary>
    public void Initialize(string path)
    {
      m_path = Path.IsPathRooted(path) ? path : Path.Combine(WorkingDirectory.GetCurrentDirectory(true), path);
    }

    public bool Exists { get { return File.Exists(m_path); } }

    /// <summary>Starts the program without waiting for it; bHide hides its window.</summary>
    public bool Start(bool bHide)
    {
      var info = new ProcessStartInfo(m_path, this.Arguments ?? string.Empty);
      info.UseShellExecute = false;
      info.CreateNoWindow = bHide;
      m_process = Process.Start(info);
      return m_process != null;
    }

    public bool IsProcessExist()
    {
      return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_path)).Length > 0;
    }

    public void Kill()
    {
      if (m_process != null && !m_process.HasExited) { m_process.Kill(); }
    }
  }

  /// <summary>Writes a value under the machine's RunOnce key.</summary>
  public class AppRunOnce
  {
    public void Write(string valueName, string path)
    {
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"))
      {
        key.SetValue(valueName, path);
      }
    }
  }
}

namespace Gigabyte.WinRegistry
{
  public class RegistryKeyHandle
  {
    private static RegistryKey Open(RegistryHive hive, string subkey, bool writable)
    {
      return RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(subkey, writable);
    }

    public bool IsSubkeyExist(RegistryHive hive, string subkey)
    {
      using (RegistryKey key = Open(hive, subkey, false)) { return key != null; }
    }

    public bool IsValueNameExist(RegistryHive hive, string subkey, string valueName)
    {
      using (RegistryKey key = Open(hive, subkey, false)) { return key != null && key.GetValue(valueName) != null; }
    }

    public void ReadDwordValue(RegistryHive hive, string subkey, string valueName, out uint value)
    {
      using (RegistryKey key = Open(hive, subkey, false)) { value = (uint)(int)key.GetValue(valueName); }
    }

    public void WriteDwordValue(RegistryHive hive, string subkey, string valueName, uint value)
    {
      using (RegistryKey key = Open(hive, subkey, true)) { key.SetValue(valueName, (int)value, RegistryValueKind.DWord); }
    }

    public void CreateSubKey(RegistryHive hive, string subkey)
    {
      RegistryKey.OpenBaseKey(hive, RegistryView.Default).CreateSubKey(subkey).Dispose();
    }
  }

  public static class RegistryServiceKeyPath
  {
    public static void Get(string serviceName, out string subkey)
    {
      subkey = @"SYSTEM\CurrentControlSet\Services\" + serviceName;
    }
  }

  public static class RegistryGigabyteKeyPath
  {
    public static void Get(string productName, bool bPreferences, out string rootSubkey, out string preferencesSubkey)
    {
      rootSubkey = @"SOFTWARE\Gigabyte\" + productName;
      preferencesSubkey = bPreferences ? rootSubkey + @"\Preferences" : rootSubkey;
    }
  }
}

namespace Gigabyte.EasyTune.Common
{
  public enum TuningConfigDataType { Unknown, CpuRatio }

  [Serializable]
  public class TuningValueRange
  {
    public uint BaseValue { get; set; }
    public uint MaximumValue { get; set; }
    public uint Precision { get; set; }
  }

  [Serializable]
  public class TuningConfigData
  {
    public TuningConfigDataType Type { get; set; }
    public uint CurrentValue { get; set; }
    public uint DefaultValue { get; set; }
    public List<TuningValueRange> ValueRanges { get; set; } = new List<TuningValueRange>();
  }
}

namespace Gigabyte.EasyTune.Common.Overclock.QuickBoost
{
  /// <summary>Disable is 0, the "no change" value; Eco and Turbo name the same levels as ECO_Mode and Turbo_Mode.</summary>
  public enum QuickBoostLevels
  {
    Unknown = -1, Disable = 0, EcoModeBX, EcoMode100, EcoMode133, EcoMode166, EcoMode200,
    Normal_Mode, ECO_Mode, Turbo_Mode, Eco = ECO_Mode, Turbo = Turbo_Mode
  }

  public class QuickBoostLevelChangedEventArgs : EventArgs
  {
    public QuickBoostLevelChangedEventArgs(QuickBoostLevels newLevel) { this.NewLevel = newLevel; }
    public QuickBoostLevels NewLevel { get; private set; }
  }

  public delegate void QuickBoostLevelChangedEventHandler(object sender, QuickBoostLevelChangedEventArgs e);

  public interface IQuickBoostControlWrapper
  {
    bool IsSupported { get; }
    bool RealTimeOverclock { get; }
    QuickBoostLevels CurrentLevel { get; }
    event QuickBoostLevelChangedEventHandler LevelChanged;
    void SetLevel(QuickBoostLevels level);
    void SetLevel_RealTime(QuickBoostLevels level);
  }

  public enum QuickBoostGraphicsLevels { Undefined, Eco, Silent, Normal }

  /// <summary>The graphics card's boost level, in memory; no graphics tool here changes it, so LevelChanged is not raised.</summary>
  public class QuickBoostGraphicsSynchronization : IDisposable
  {
    private QuickBoostGraphicsLevels m_level = QuickBoostGraphicsLevels.Undefined;

#pragma warning disable 67
    public event EventHandler LevelChanged;
#pragma warning restore 67

    public void Read(out QuickBoostGraphicsLevels level) { level = m_level; }

    public void Write(QuickBoostGraphicsLevels level)
    {
      m_level = level;
      Console.WriteLine("Graphics card boost level: {0}", level);
    }

    public void Dispose() { }
  }
}

namespace Gigabyte.EnvironmentControl.Common.CoolingDevice.Fan
{
  public enum SmartFanLevels { Undefined }

  public interface IFanControlWrapper
  {
    bool IsSupported { get; }
  }

  /// <summary>The graphics card's fan level; no graphics tool here changes it.</summary>
  public class SmartFanGraphicsSynchronization : IDisposable
  {
#pragma warning disable 67
    public event EventHandler LevelChanged;
#pragma warning restore 67

    public void Read(out SmartFanLevels level) { level = SmartFanLevels.Undefined; }

    public void Dispose() { }
  }
}
