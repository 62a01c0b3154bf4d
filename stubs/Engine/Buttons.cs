// Stand-in for the outside hardware-engine library: the board's overclock buttons, switch and
// LED. A run presses buttons by appending lines to a text file (see README). Not the real library.
using System;
using System.IO;
using System.Threading;

namespace Gigabyte.WmiAcpi
{
  public enum EcoTurboModes { Normal, BalanceOrTrunOff = Normal, Eco, Turbo }

  public class OverclockButtonClickEventArgs : EventArgs
  {
    public bool IncreaseValue { get; set; }
    public bool GearPressed { get; set; }
  }

  public delegate void OverclockButtonClickEventHandler(object sender, OverclockButtonClickEventArgs e);
}

namespace Gigabyte.WmiAcpi.Overclock
{
  /// <summary>
  /// Once enabled, reads the lines appended to the file named by ENGINE_BUTTONS (default
  /// OcButtons.txt in the working folder): "eco", "turbo", "normal", "ratio+", "ratio-",
  /// "bclk+", "bclk-" (add " gear" for the gear step), "switch eco|turbo|normal", "test", "ocpanel".
  /// </summary>
  public class OverclockButtons : IDisposable
  {
    [Flags]
    public enum SystemPerformanceModeSupportFeatures : uint { Eco = 0x01, TURBO = 0x02, Switch = 0x10 }

    private Timer m_timer;
    private long m_offset;
    private EcoTurboModes m_mode = EcoTurboModes.Normal;
    private readonly string m_path = Environment.GetEnvironmentVariable("ENGINE_BUTTONS") ?? "OcButtons.txt";

    public bool IsSupport { get { return true; } }
    public uint AslVersion { get { return 1; } }
    public uint Capability { get { return (uint)(SystemPerformanceModeSupportFeatures.Eco | SystemPerformanceModeSupportFeatures.TURBO | SystemPerformanceModeSupportFeatures.Switch); } }

    public event EventHandler TestNotified, OCPanelNotified, EcoButtonClick, TurboButtonClick, NormalButtonClick;
    public event OverclockButtonClickEventHandler RatioClick, BaseClockClick;

    public void EnableEcoTurbo(bool bEnable)
    {
      if (!bEnable) { this.Dispose(); return; }
      if (m_timer != null) { return; }
      m_offset = File.Exists(m_path) ? new FileInfo(m_path).Length : 0;
      m_timer = new Timer(this.ReadInput, null, 200, 200);
    }

    public void GetEcoTurboMode(out EcoTurboModes mode) { mode = m_mode; }

    public void TurnOnLedButton(EcoTurboModes mode)
    {
      Console.WriteLine("OC button LED: {0}", mode);
    }

    public void Dispose()
    {
      if (m_timer != null) { m_timer.Dispose(); m_timer = null; }
    }

    private void ReadInput(object state)
    {
      if (!Monitor.TryEnter(this)) { return; }
      try
      {
        if (!File.Exists(m_path)) { return; }
        using (var stream = new FileStream(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          stream.Seek(m_offset, SeekOrigin.Begin);
          var reader = new StreamReader(stream);
          string text = reader.ReadToEnd();
          int end = text.LastIndexOf('\n') + 1;
          m_offset += reader.CurrentEncoding.GetByteCount(text.Substring(0, end));
          foreach (string line in text.Substring(0, end).Split('\n')) { this.Press(line.Trim().ToLowerInvariant()); }
        }
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    private void Press(string line)
    {
      string[] words = line.Split(' ');
      var click = new OverclockButtonClickEventArgs { IncreaseValue = words[0].EndsWith("+"), GearPressed = line.EndsWith(" gear") };
      switch (words[0])
      {
        case "eco": Raise(this.EcoButtonClick); break;
        case "turbo": Raise(this.TurboButtonClick); break;
        case "normal": Raise(this.NormalButtonClick); break;
        case "test": Raise(this.TestNotified); break;
        case "ocpanel": Raise(this.OCPanelNotified); break;
        case "ratio+": case "ratio-": if (this.RatioClick != null) { this.RatioClick(this, click); } break;
        case "bclk+": case "bclk-": if (this.BaseClockClick != null) { this.BaseClockClick(this, click); } break;
        case "switch":
          if (words.Length > 1) { Enum.TryParse(words[1], true, out m_mode); }
          break;
      }
    }

    private void Raise(EventHandler handler)
    {
      if (handler != null) { handler(this, EventArgs.Empty); }
    }
  }
}
