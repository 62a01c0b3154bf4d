/*
 * Wraps a set of overclocking and hardware-monitoring control modules behind a small API of
 * numeric codes and table-filling methods. The constructor waits for the backing Windows service,
 * then builds the modules in a fixed order and caches system info, base clock, memory ratio, CPU
 * ratio range and voltage configs in fields. Sensor readings flow through GetFunction: code 888
 * takes a fresh snapshot and splits it by sensor type, and later codes read that snapshot.
 * Set_Fre_Table_EFI and Set_Table_EFI copy cached configs into caller tables, and the positions in
 * those tables are what Set_Memory and Set_Vol later take back as indexes. Quick-boost level
 * changes reach subscribers of OBLV_Change_Fun as the same numbers Set_QBLV accepts.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gigabyte.EnvironmentControl.Common.Mainboard;
using Gigabyte.EnvironmentControl.Common.HardwareMonitor;
using Gigabyte.EasyTune.Common;
using Gigabyte.EasyTune.Common.Overclock;
using Gigabyte.EasyTune.Common.Overclock.Memory;
using Gigabyte.EasyTune.Common.Profiles;
using Gigabyte.Engine.EasyTune.Overclock;
using Gigabyte.Engine.EnvironmentControl.HardwareMonitor;
using Gigabyte.Engine.EnvironmentControl.CoolingDevice;
using Gigabyte.Engine.EnvironmentControl.Mainboard;
using Gigabyte.Engine.Utilities;

namespace HW_OBJ
{
    /// <summary>
    /// Every public member assumes the constructor has run; when Support_Flag is false, some module
    /// fields may still be null, and calls then throw or return false.
    /// </summary>
    class Service_New_Tune
    {
        private const string STR_MESSAGEBOX_TITLE = "Easy Tune";
        /// <summary>
        /// Manager whose IsInstall, ServiceName and Status decide whether initialization goes
        /// ahead.
        /// </summary>
        private EasyTuneEngineServiceAsynchronizeManagement m_easyTuneEngineMgr;
        private SystemInfoControlModule m_systemInfoMgr;
        private HardwareMonitorControlModule m_hardwareMonitorMgr;
        private FanControlModule m_fanMgr;
        private SystemAlertDataConfigStreamModule m_systemAlertDataConfigMgr;
        private OverclockAdvancedControlModule m_overclockMgr;
        private OverclockBasicControlModule m_overclockBasicMgr;
        private QuickBoostControlModule m_quickBoostMgr;
        private MemoryTimingControlModule m_memoryTimingMgr;
        private TuningConfigDataConverter m_tcdConverter;
        private MemoryTimingConfigDataConverter m_memTimingConverter;
        private PowerProtectionControlModule m_powerProtectionMgr;
        /// <summary>
        /// Base clock config, read once in InitGroup4Processor; it stays null if the basic module
        /// is missing or unsupported, and Set_Fre_Table_EFI then returns false.
        /// </summary>
        private TuningConfigData m_bclkConfig;
        /// <summary>
        /// Control form of m_bclkConfig, built by the tuning converter.
        /// </summary>
        private ControlConfigData m_ctrlBclkConfig;
        /// <summary>
        /// Memory ratio config; its control form m_ctrlMemConfig holds the selectable parameters
        /// and the CurrentIndex that Set_Memory changes.
        /// </summary>
        private TuningConfigData m_memoryConfig;
        private ControlConfigData m_ctrlMemConfig;
        /// <summary>
        /// Scratch pair emptied and refilled by PrepareData4Group on each Set_Vol, so it only ever
        /// holds the last group fetched.
        /// </summary>
        private List<TuningConfigData> m_deviceControlConfigs;
        private ControlConfigDataCollection m_ctrlDeviceControlConfigs;
        private List<TuningConfigData> m_powerProtectionConfigs;
        private ControlConfigDataCollection m_ctrlPowerProtectionConfigs;
        private List<MemoryTimingConfigData> m_memoryTimingConfigs;
        private ControlMemoryTimingConfigDataCollection m_ctrlMemoryTimingConfigs;

        /// <summary>
        /// Current CPU ratio written by GetProcessorRatio; it stays 0 when processor initialization
        /// returns early.
        /// </summary>
        private uint ratio;

        /// <summary>
        /// Snapshot replaced by GetFunction(888); the next four collections hold its items split by
        /// sensor type and are empty until 888 has been called.
        /// </summary>
        private HardwareMonitoredDataCollection hwmDatas = new HardwareMonitoredDataCollection();
        private HardwareMonitoredDataCollection fanProbes = new HardwareMonitoredDataCollection();
        private HardwareMonitoredDataCollection tmpProbes = new HardwareMonitoredDataCollection();
        private HardwareMonitoredDataCollection volProbes = new HardwareMonitoredDataCollection();
        private HardwareMonitoredDataCollection freqProbes = new HardwareMonitoredDataCollection();
        /// <summary>
        /// Voltage configs read once at the end of InitObjects; Set_Table_EFI positions and
        /// Get_Vol_index both index into this list.
        /// </summary>
        public  List<TuningConfigData> m_voltageConfigs;

        /// <summary>
        /// Every selectable CPU ratio from the range base to its maximum; empty if processor
        /// initialization returned early.
        /// </summary>
        private ObservableCollection<uint> ratios = new ObservableCollection<uint>();

        public ProcessorInfo PS_info;
        public MotherboardInfo MB_info;
        public MemoryInfoCollection Ms_Coll;
        /// <summary>
        /// Result of InitObjects; false means the service was missing or a step threw past its own
        /// catch.
        /// </summary>
        public bool Support_Flag;
        /// <summary>
        /// Filled only by GetFunction(1), from the frequency readings taken by the last
        /// GetFunction(888).
        /// </summary>
        public string CPU_Fre;
        public string CPU_FSP;
        public string CPU_Ratio;
        /// <summary>
        /// Base clock current value divided by its precision, set by Set_Fre_Table_EFI.
        /// </summary>
        public Int32 G_BCLK_value;
        //delegate declaration

        public delegate void OBLV_Change_delegate(int QBLV);
        /// <summary>
        /// Raised with the level number from Return_QBLV whenever the quick-boost module reports a
        /// level change.
        /// </summary>
        public event OBLV_Change_delegate OBLV_Change_Fun;

        /// <summary>
        /// Can block up to five minutes while the service starts and can show message boxes;
        /// InitObjects catches exceptions, so construction itself does not throw.
        /// </summary>
        public Service_New_Tune()
        {
            Support_Flag = InitObjects();
        }

        /// <summary>
        /// Dispatches on X: 888 refreshes the sensor snapshot, 1 copies three frequency readings
        /// into public fields, 998, 999 and 1000 return thermal, fan and voltage readings as text,
        /// and any other code returns an empty string. Codes other than 888 read the stored
        /// snapshot, so they return old or empty results until 888 has run.
        /// </summary>
        public string GetFunction(int X, string s_sTRING)
        {
            string SENDS = "";
            System.Globalization.CultureInfo MyCulture;
            switch (X)
            {
                case 1:
                    // Readings with DeviceUUID 256, 257 and 258 go to CPU_Fre, CPU_FSP and
                    // CPU_Ratio; other ids are ignored, a missing id leaves its field unchanged,
                    // and the returned string is empty.
                    foreach (HardwareMonitoredData item in freqProbes)
                    {
                        switch (item.DeviceUUID)
                        {
                            case 256:
                                CPU_Fre = item.Value.ToString();
                                break;
                            case 257:
                                CPU_FSP = item.Value.ToString();
                                break;
                            case 258:
                                CPU_Ratio = item.Value.ToString();
                                break;
                        }
                    }
                     break;
                case 888:
                    // If the fetch below throws, the exception reaches the caller and all five
                    // collections are left empty rather than holding the previous snapshot.
                    hwmDatas.Clear();
                    fanProbes.Clear();
                    tmpProbes.Clear();
                    volProbes.Clear();
                    freqProbes.Clear();

                    hwmDatas = new HardwareMonitoredDataCollection();
                    m_hardwareMonitorMgr.GetCurrentMonitoredData(ref hwmDatas);
                    // Each reading lands in at most one list by its Type; readings of any other
                    // type stay only in hwmDatas.
                    foreach (HardwareMonitoredData item in hwmDatas)
                    {
                        if (item.Type == SensorTypes.FAN)
                        {
                            fanProbes.Add(item);
                        }
                        if (item.Type == SensorTypes.THERMAL)
                        {
                            tmpProbes.Add(item);
                        }
                        if (item.Type == SensorTypes.VOLTAGE)
                        {
                            volProbes.Add(item);
                        }
                        if (item.Type == SensorTypes.FREQUENCY)
                        {
                            freqProbes.Add(item);
                        }
                    }
                    break;
                case 998:
                    foreach (HardwareMonitoredData item in tmpProbes)
                    {
                        // Each reading adds Title:Value: with a trailing colon, so two probes
                        // titled CPU at 45 and System at 30 give CPU:45:System:30:, with values
                        // formatted in the current culture.
                        SENDS += String.Format("{0}:{1}:", item.Title, item.Value);
                    }
                    break;
                case 999:
                    foreach (HardwareMonitoredData item in fanProbes)
                    {
                        SENDS += String.Format("{0}:{1}:", item.Title, item.Value);
                    }
                    break;
                case 1000:
                    // Voltages use en-US formatting, so 1.2 is written with a period even where
                    // the current culture uses a comma, keeping the colon-separated text
                    // consistent.
                    MyCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    foreach (HardwareMonitoredData item in volProbes)
                    {
                        SENDS += String.Format(MyCulture, "{0}:{1}:", item.Title, item.Value);
                    }
                    break;
            }
            return SENDS;
        }




        /// <summary>
        /// Creates each module in dependency order and reports success. Failures inside
        /// Ini_Tune_Info, InitGroup4MemoryTiming, InitGroup4HardwareMonitor and the processor
        /// module constructor are caught in those methods, so true does not mean every module
        /// exists.
        /// </summary>
        private bool InitObjects()
        {
            try
            {
                if (m_easyTuneEngineMgr == null)
                {
                    m_easyTuneEngineMgr = new EasyTuneEngineServiceAsynchronizeManagement();

                }

                // A missing service shows a message and returns false before any module is
                // created, leaving every module field null.
                if (!m_easyTuneEngineMgr.IsInstall())
                {
                    MessageBox.Show("Service not install");
                    return false;
                }

                // WaitForStatus throws a timeout exception after five minutes if the service never
                // reaches Running; the catch below turns that into a message and false.
                ServiceController sc = new ServiceController(m_easyTuneEngineMgr.ServiceName);
                TimeSpan timespan = new TimeSpan(0, 5, 0);
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, timespan);
                }
                // Only the handle is released here; the status check below goes through the
                // manager instead.
                sc.Close();


                if (m_easyTuneEngineMgr.Status == ServiceControllerStatus.Running)
                {
                    // Order matters: Ini_Tune_Info creates the converters used by
                    // InitGroup4Processor and InitGroup4MemoryTiming, and
                    // InitGroup4OverclockInterface and Ini_Tune_Info create the module and list
                    // that the GetData call below needs.
                    Ini_System_Info();
                    InitGroup4HardwareMonitor();

                    Ini_Tune_Info();
                    InitGroup4Processor();
                    InitGroup4QuickBoots();
                    InitGroup4OverclockInterface();
                    InitGroup4MemoryTiming();
                    InitGroup4PowerProtection();

                    // Voltage configs are read only here; Set_Table_EFI and Get_Vol_index keep
                    // using this snapshot for the object's lifetime.
                    m_overclockMgr.GetData(OverClockControlTypes.Voltage, ref m_voltageConfigs);
                    return true;
                }
                else
                {
                    MessageBox.Show("Wait Service start fail");
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ini Service fail:" + ex.Message);
                return false;
            }
        }

        private void EasyTuneEngineService_Running(object sender, EventArgs e)
        {
        }

        private void EasyTuneEngineService_Stopped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The catch rethrows unchanged, so a failing constructor ends InitObjects through its
        /// catch and makes it return false.
        /// </summary>
        private void InitGroup4PowerProtection()
        {
            try
            {
                if (m_powerProtectionMgr == null)
                {
                    m_powerProtectionMgr = new PowerProtectionControlModule();
                }
            }
            catch
            {
                throw;
            }

        }


        /// <summary>
        /// Creates the two converters and the voltage list only when null; an exception is only
        /// shown in a message box, so InitObjects continues.
        /// </summary>
        private void Ini_Tune_Info()
        {
            try
            {
                if (m_tcdConverter == null)
                {
                    m_tcdConverter = new TuningConfigDataConverter();
                }

                if (m_memTimingConverter == null)
                {
                    m_memTimingConverter = new MemoryTimingConfigDataConverter();
                }

                if (m_voltageConfigs == null)
                {
                    m_voltageConfigs = new List<TuningConfigData>();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void m_memoryTimingMgr_Changed(object sender, EventArgs e)
        {
            string.Format("The MemoryTimingControlModule configurations has been changed.");
        }

        /// <summary>
        /// The module and its Changed subscription are created only on first call, so repeated
        /// calls do not attach the handler twice. The control collection is cleared before
        /// GetConfig so old and new entries never mix, and conversion is skipped when no config
        /// comes back.
        /// </summary>
        private void InitGroup4MemoryTiming()
        {
            try
            {
                if (m_memoryTimingMgr == null)
                {
                    m_memoryTimingMgr = new MemoryTimingControlModule();
                    m_memoryTimingMgr.Changed += new EventHandler(m_memoryTimingMgr_Changed);

                }

                if (m_memoryTimingConfigs == null)
                {
                    m_memoryTimingConfigs = new List<MemoryTimingConfigData>();
                }
                if (m_ctrlMemoryTimingConfigs == null)
                {
                    m_ctrlMemoryTimingConfigs = new ControlMemoryTimingConfigDataCollection();
                }

                if (m_ctrlMemoryTimingConfigs.Count > 0)
                {
                    m_ctrlMemoryTimingConfigs.Clear();
                }

                m_memoryTimingMgr.GetConfig(ref m_memoryTimingConfigs);
                if (m_memoryTimingConfigs.Count > 0)
                {
                    m_memTimingConverter.ToControlConfigData(ref m_memoryTimingConfigs, ref m_ctrlMemoryTimingConfigs);
                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text and does not rethrow, so InitObjects continues.
                MessageBox.Show(ex.ToString());
            }

        }

        private void m_overclockMgr_Changed(object sender, EventArgs e)
        {
            string.Format("The OverclockAdvancedControlModule configurations has been changed.");
        }

        /// <summary>
        /// No try block here, so a failing constructor propagates to InitObjects and makes it
        /// return false.
        /// </summary>
        private void InitGroup4OverclockInterface()
        {


            if (m_overclockMgr == null)
            {
                m_overclockMgr = new OverclockAdvancedControlModule();
                m_overclockMgr.Changed += new EventHandler(m_overclockMgr_Changed);
            }
        }

        #region QuickBoost

        /// <summary>
        /// On first creation, hooks LevelChanged and sets the module's ProfileDirectory to the one
        /// reported by a new profile manager.
        /// </summary>
        private void InitGroup4QuickBoots()
        {
            if (m_quickBoostMgr == null)
            {
                m_quickBoostMgr = new QuickBoostControlModule();
                m_quickBoostMgr.LevelChanged += new Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventHandler(m_quickBoostMgr_LevelChanged);
                OverclockProfileManager OPM = new OverclockProfileManager();
    
                m_quickBoostMgr.ProfileDirectory = OPM.ProfileDirectory;
            }

            if (m_quickBoostMgr != null)
            {
                if (!m_quickBoostMgr.IsSupported)
                {
                }
            }
        }

        private void m_quickBoostMgr_LevelChanged(Object sender,Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventArgs e)
        {
            // Copying the event to a local before the null check keeps a subscriber removed
            // between check and call from causing a null reference; subscribers get the mapped
            // level number, not the event args.
            OBLV_Change_delegate handler = OBLV_Change_Fun;
            if (handler != null)
            {
                handler(Return_QBLV());
            }
        }

        #endregion

        #region Processor

        /// <summary>
        /// Reads base clock, CPU ratio and memory ratio once. If the module constructor throws or
        /// the module is unsupported, it returns early and m_bclkConfig, m_memoryConfig, ratio and
        /// ratios keep their defaults.
        /// </summary>
        private void InitGroup4Processor()
        {
            if (m_overclockBasicMgr == null)
            {
                try
                {
                    m_overclockBasicMgr = new OverclockBasicControlModule();
                }
                catch (Exception)
                {
                }
            }

            if (m_overclockBasicMgr == null)
            {
                return;
            }

            if (!m_overclockBasicMgr.IsSupported)
            {
                return;
            }

            // The conversion below needs m_tcdConverter, which Ini_Tune_Info creates earlier in
            // InitObjects.
            m_overclockBasicMgr.GetProcessorBaseClock(ref m_bclkConfig);

            if (m_bclkConfig != null)
            {
                m_ctrlBclkConfig = new ControlConfigData();
                m_tcdConverter.ToControlConfigData(ref m_bclkConfig, ref m_ctrlBclkConfig);

            }
          
            TuningValueRange ratioRange = new TuningValueRange();

            m_overclockBasicMgr.GetProcessorRatio(ref ratio, ref ratioRange);

            this.ratios.Clear();
            // Base 8, maximum 50 and increment 1 give the 43 values 8 through 50; an increment of
            // 0 never advances i.
            for (uint i = ratioRange.BaseValue; i <= ratioRange.MaximumValue; i += ratioRange.Increment)
            {
                ratios.Add(i);
            }

            m_overclockBasicMgr.GetMemoryRatio(ref m_memoryConfig);
            if (m_memoryConfig != null)
            {
                m_ctrlMemConfig = new ControlConfigData();
                m_tcdConverter.ToControlConfigData(ref m_memoryConfig, ref m_ctrlMemConfig);
            }
        }

        private void m_overclockBasicMgr_VoltageConfigChanged(List<SaveTunningConfigData> newVoltageConfigs)
        {
            string.Format("newVoltageConfigs.Count = {0}", newVoltageConfigs.Count);
        }

        private void m_overclockBasicMgr_MemoryRatioChanged(SaveTunningConfigData newMemoryConfigData)
        {
            string.Format("newMemoryConfigData.CurrentValue = {0}", newMemoryConfigData.CurrentValue);
        }

        private void m_overclockBasicMgr_ProcessorBaseClockChanged(float newClockFrequency)
        {
            string.Format("newClockFrequency = {0}", newClockFrequency);
        }

        private void m_overclockBasicMgr_ProcessorRatioChanged(uint newCpuRatio)
        {
            string.Format("newCpuRatio = {0}", newCpuRatio);
        }

        private void m_overclockBasicMgr_ProcessorUncoreRatioChanged(uint newCpuRatio)
        {
            string.Format("newCpuRatio = {0}", newCpuRatio);
        }

        #endregion

        #region Hardware Monitor 

        /// <summary>
        /// Returns once the module exists, so it is created and initialized at most once;
        /// GetFunction(888) depends on this module.
        /// </summary>
        private void InitGroup4HardwareMonitor()
        {
            if (m_hardwareMonitorMgr != null)
            {
                return;
            }

            try
            {
                m_hardwareMonitorMgr = new HardwareMonitorControlModule();
                m_hardwareMonitorMgr.Initialize(HardwareMonitorSourceTypes.Normal);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
 
        #endregion

        #region System Info

        /// <summary>
        /// Allocates fresh info objects on each call before filling them; the catch rethrows, so a
        /// failure reaches InitObjects' catch and makes it return false.
        /// </summary>
        private void Ini_System_Info()
        {
            try
            {
                if (m_systemInfoMgr == null)
                {
                    m_systemInfoMgr = new SystemInfoControlModule();

                }

                PS_info = new ProcessorInfo();
                MB_info = new MotherboardInfo();
                Ms_Coll = new MemoryInfoCollection();


                m_systemInfoMgr.GetProcessorInfo(ref PS_info);
                m_systemInfoMgr.GetMotherboardInfo(ref MB_info);
                m_systemInfoMgr.GetMemoryInfos(ref Ms_Coll);  
            }
            catch
            {
                throw;
            }
        }


        #endregion

     

        /// <summary>
        /// Maps the module level to an external number: Profile1 to 4, Profile2 to 1, Profile3 to
        /// 2, Profile4 to 3, Profile5 to 5, any other level to 4. Set_QBLV uses the inverse
        /// mapping, so values round-trip. Requires m_quickBoostMgr to have been created.
        /// </summary>
        public int Return_QBLV()
        {
            
            int Return_Value = 0;
         
            
            switch (m_quickBoostMgr.CurrentLevel)
            {
                case Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile1:
                    Return_Value = 4;
                    break;
                case Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile2:
                    Return_Value = 1;
                    break;
                case Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile3:
                    Return_Value = 2;
                    break;
                case Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile4:
                    Return_Value = 3;
                    break;
                case Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile5:
                    Return_Value = 5;
                    break;
                default:
                    Return_Value = 4;
                    break;
            }
            return Return_Value;
        }

        /// <summary>
        /// Parses Org_str as a float in the current culture, multiplies by Par and truncates toward
        /// zero: 2400 with Par 1 gives 2400, 1.5 with Par 10 gives 15. Parse failure returns -1,
        /// which cannot be told apart from a real result of -1.
        /// </summary>
        private Int32 Conv_Value(string Org_str, Int32 Par)
        {

            Int32  Return_Value = -1;
            float Parsed_Value;

            if (float.TryParse(Org_str, out Parsed_Value))
            {
                Return_Value = ((Int32)(Parsed_Value * Par));
                    
            }
            return Return_Value;
        }

      

        /// <summary>
        /// Fills the caller's table in order: BCLK at 0, System DRAM at 1 when a memory config
        /// exists, then CPU Ratio at the next slot, 1 or 2. Any exception, such as a null
        /// m_bclkConfig or an array that is too short, returns false, possibly after earlier
        /// entries were written.
        /// </summary>
        public bool Set_Fre_Table_EFI(ref HWmonitorObj.Fre_Class[] Fre_Table)
        {
            Int32 Step_Value = -1;


            Int32 j_index = 0;

            try
            {

                j_index = 0;
                //Fre Part
                Fre_Table[j_index].Fre_Attr = 1;
                Fre_Table[j_index].Fre_Name = "BCLK";
                Fre_Table[j_index].Current_Value = (Int32)(m_bclkConfig.CurrentValue);
                // An editable clock spans the first range's base to the last range's maximum; a
                // fixed one gets min and max equal to its current value so it cannot move.
                if (m_bclkConfig.IsEditable)
                {
                    Fre_Table[j_index].Max_Value = (Int32)(m_bclkConfig.ValueRanges.Last().MaximumValue);

                    Fre_Table[j_index].Min_Value = (Int32)(m_bclkConfig.ValueRanges.First().BaseValue);
                }
                else
                {
                    Fre_Table[j_index].Max_Value = (Int32)(m_bclkConfig.CurrentValue);

                    Fre_Table[j_index].Min_Value = (Int32)(m_bclkConfig.CurrentValue);
                }
                Fre_Table[j_index].Vol_Precision = (Int32)(m_bclkConfig.ValueRanges.First().Precision);
                Fre_Table[j_index].Step_Level = (Int32)(m_bclkConfig.ValueRanges.First().Increment);
                Fre_Table[j_index].Fre_Desp = "MHZ";

                // Integer division gives whole units: current 10000 with precision 100 gives 100;
                // a precision of 0 throws and the method returns false.
                G_BCLK_value = Fre_Table[j_index].Current_Value / Fre_Table[j_index].Vol_Precision;

                if (m_memoryConfig != null)
                {
                    // Rebuilds the control form, replacing the one from InitGroup4Processor, so a
                    // CurrentIndex set earlier by Set_Memory is dropped.
                    m_ctrlMemConfig = new ControlConfigData();
                    m_tcdConverter.ToControlConfigData(ref m_memoryConfig, ref m_ctrlMemConfig);

                    j_index++;
                    Fre_Table[j_index].Fre_Attr = 2;
                    Fre_Table[j_index].Fre_Name = "System DRAM";
                    Fre_Table[j_index].Current_Value = (Int32)(m_memoryConfig.CurrentValue);

                    // One step entry per selectable parameter; an entry's position is the index
                    // Set_Memory later takes.
                    Fre_Table[j_index].Step_Value_Table = new HWmonitorObj.Step_Table_Class[m_ctrlMemConfig.Parameters.Count];
                    for (Int32 len = 0; len < Fre_Table[j_index].Step_Value_Table.Length; len++)
                    {
                        Fre_Table[j_index].Step_Value_Table[len].Index = len;

                        // Each parameter's text is scaled by the first range's precision; a
                        // parameter reading 2400 with precision 1 gives 2400.
                        Step_Value = Conv_Value(m_ctrlMemConfig.Parameters[len].ToString(), ((Int32)m_memoryConfig.ValueRanges.First().Precision));

                        if (Step_Value != -1)
                        {
                            Fre_Table[j_index].Step_Value_Table[len].Index_Value = Step_Value;
                        }
                        else
                        {
                            // An unparseable parameter repeats the previous entry's value; if the
                            // first one fails, len - 1 is -1 and the resulting exception returns
                            // false.
                            Fre_Table[j_index].Step_Value_Table[len].Index_Value = Fre_Table[j_index].Step_Value_Table[len - 1].Index_Value;

                        }
                    }

                    // Min and max are the first and last step entries; precision and step level
                    // are 1 because the table already holds actual values and moves one entry at a
                    // time.
                    Fre_Table[j_index].Min_Value = Fre_Table[j_index].Step_Value_Table[0].Index_Value;
                    Fre_Table[j_index].Max_Value = Fre_Table[j_index].Step_Value_Table[Fre_Table[j_index].Step_Value_Table.Length - 1].Index_Value;
                    Fre_Table[j_index].Vol_Precision = 1;
                    Fre_Table[j_index].Step_Level = 1;
                    Fre_Table[j_index].Fre_Desp = "MHZ";
                }

                j_index++;
                Fre_Table[j_index].Fre_Attr = 1;
                Fre_Table[j_index].Fre_Name = "CPU Ratio";


                Fre_Table[j_index].Current_Value = (Int32)(ratio);
                // Without a ratio list, min and max lock to the current ratio, which is 0 when
                // processor initialization returned early.
                if (ratios.Count > 0)
                {
                    Fre_Table[j_index].Max_Value = (Int32)(ratios.Last());
                    Fre_Table[j_index].Min_Value = (Int32)(ratios.First());
                }
                else
                {
                    Fre_Table[j_index].Max_Value = (Int32)(ratio);
                    Fre_Table[j_index].Min_Value = (Int32)(ratio);
                
                }



                Fre_Table[j_index].Vol_Precision = 1;
                Fre_Table[j_index].Step_Level = 1;

                Fre_Table[j_index].Fre_Desp = "";

                return true;
            }
            catch (Exception )
            {

                return false;
            }
        }

        /// <summary>
        /// Sizes the table to the voltage snapshot and fills one device per config at the same
        /// position, so position i is what Set_Vol takes back as Vol_Index_Num. Configs that are
        /// auto options or signed get only an empty Device_Name. Returns the full count including
        /// those blank entries; nothing here is caught.
        /// </summary>
        public int Set_Table_EFI(ref HWmonitorObj.EVDT_Class EVDT_Table)
        {
            EVDT_Table.Length = m_voltageConfigs.Count;
            EVDT_Table.Vol_Device_Num = EVDT_Table.Length;
            EVDT_Table.Vol_Device_Array = new HWmonitorObj.Vol_Device_Class[EVDT_Table.Length];
            for (Int32 i = 0; i < EVDT_Table.Vol_Device_Num; i++)
            {
                if (m_voltageConfigs[i].IsAutoOption == false && m_voltageConfigs[i].IsSignSymbol == false)
                {
                    EVDT_Table.Vol_Device_Array[i].Device_Name = m_voltageConfigs[i].Title;
                    EVDT_Table.Vol_Device_Array[i].Device_Attr = m_voltageConfigs[i].ApplicationId;
                    // Attr_Index and Current_Index both hold the config position i, not a step
                    // index.
                    EVDT_Table.Vol_Device_Array[i].Attr_Index = i;
                    EVDT_Table.Vol_Device_Array[i].Vol_Def = (Int32)m_voltageConfigs[i].DefaultValue;
                    EVDT_Table.Vol_Device_Array[i].Vol_Current = (Int32)m_voltageConfigs[i].CurrentValue;
                    EVDT_Table.Vol_Device_Array[i].Current_Index = i;
                    EVDT_Table.Vol_Device_Array[i].Vol_Device_length = EVDT_Table.Vol_Device_Array[i].Res_DWOR = EVDT_Table.Vol_Device_Array[i].Res_DWOR2 = 0;

                    // One step entry per value range of the config, copied in range order.
                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Num = m_voltageConfigs[i].ValueRanges.Count;

                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Array = new HWmonitorObj.Vol_Step_Table[EVDT_Table.Vol_Device_Array[i].Vol_Step_Num];

                    for (Int32 j = 0; j < EVDT_Table.Vol_Device_Array[i].Vol_Step_Num; j++)
                    {
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Precision = (Int32)m_voltageConfigs[i].ValueRanges[j].Precision;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Low = (Int32)m_voltageConfigs[i].ValueRanges[j].BaseValue;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Step = (Int32)m_voltageConfigs[i].ValueRanges[j].Increment;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Max = (Int32)m_voltageConfigs[i].ValueRanges[j].MaximumValue;
                                             
                        // Overwritten on each pass, so the device-level precision ends as the last
                        // range's precision; a config with no ranges leaves it unset.
                        EVDT_Table.Vol_Device_Array[i].Vol_Precision = (Int32)EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Precision;
                    }

                }
                else
                {
                    EVDT_Table.Vol_Device_Array[i].Device_Name = "";

                }

           }
              

            return EVDT_Table.Length;
        }

        /// <summary>
        /// Inverse of Return_QBLV: 4 to Profile1, 1 to Profile2, 2 to Profile3, 3 to Profile4, 5 to
        /// Profile5, any other value to Profile1. Does nothing when the module is unsupported.
        /// </summary>
        public void Set_QBLV(int LV)
        {
            if (m_quickBoostMgr.IsSupported)
            {
                switch (LV)
                {
                    case 4:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile1);
                        break;
                    case 1:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile2);
                        break;
                    case 2:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile3);
                        break;
                    case 3:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile4);
                        break;
                    case 5:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile5);
                        break;
                    default:
                        m_quickBoostMgr.SetLevel_RealTime(Gigabyte.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevels.Profile1);
                        break;
                }
            }

        }

        /// <summary>
        /// Returns the flag the module writes; any exception, including a null module after a
        /// failed processor initialization, yields false.
        /// </summary>
        public bool Set_Bclk(float Value)
        {
            bool blReturn = false;

            try
            {
                m_overclockBasicMgr.SetProcessorBaseClock(Value, ref blReturn);
            }
            catch (Exception )
            {
                
                           
            }
            return blReturn;

        }

        /// <summary>
        /// Same pattern as Set_Bclk: the module's flag on success, false on any exception.
        /// </summary>
        public bool Set_Ratio(uint Value)
        {
            bool blReturn = false;

            try
            {
                m_overclockBasicMgr.SetProcessorRatio(Value, ref blReturn);
            }
            catch (Exception )
            {

                
            }
            return blReturn;
        }

        /// <summary>
        /// Index is a position in m_ctrlMemConfig's parameter list, in the same order as the System
        /// DRAM step table. The CurrentIndex change on the shared control config persists; only the
        /// first converted result's four fields are sent. Returns false when conversion yields
        /// nothing or anything throws, such as a null m_ctrlMemConfig.
        /// </summary>
        public bool Set_Memory(int Index)
        {
            List<TuningConfigData> deviceConfigs = new List<TuningConfigData>();
            ControlConfigDataCollection ctrlDeviceConfigs = new ControlConfigDataCollection();
            List<SaveTunningConfigData> memoryRatioConfigs = new List<SaveTunningConfigData>();
            SaveTunningConfigData memoryRatioConfig;
            bool blReturn = false;

            try
            {

                deviceConfigs.Add(m_memoryConfig);
                m_ctrlMemConfig.CurrentIndex = Index;

                ctrlDeviceConfigs.Add(m_ctrlMemConfig);
                m_tcdConverter.ToSaveTunningConfigData(ref deviceConfigs, ref ctrlDeviceConfigs, ref memoryRatioConfigs);

                if (memoryRatioConfigs.Count == 0)
                {
                    return false;
                }


                memoryRatioConfig = new SaveTunningConfigData
                {
                    ApplicationId = memoryRatioConfigs[0].ApplicationId,
                    CurrentValue = memoryRatioConfigs[0].CurrentValue,
                    IsEditable = memoryRatioConfigs[0].IsEditable,
                    Type = memoryRatioConfigs[0].Type
                };

                m_overclockBasicMgr.SetMemoryRatio(memoryRatioConfig, ref blReturn);
            }
            catch (Exception )
            {

                
            }

                return blReturn;
        }

        /// <summary>
        /// Walks the step values of each range of config Vol_Index_Num in order and returns the
        /// position of the first step at or above Set_Vol_Value, so targets round up. With one
        /// range 800 to 820 step 5 and target 812, steps 800, 805 and 810 fall short and index 3,
        /// value 815, is returned. A target above every step returns the step count, 5 here; a
        /// target at or below 800 returns 0.
        /// </summary>
        private int Get_Vol_index(int Vol_Index_Num, int Set_Vol_Value)
        {
 
            Int32 Range_Index = 0;
            Int32 Return_Value = 0;
            uint Step_Vol = 0;

            for(Range_Index=0;Range_Index < m_voltageConfigs[Vol_Index_Num].ValueRanges.Count ; Range_Index ++)
            {
                    Step_Vol =  m_voltageConfigs[Vol_Index_Num].ValueRanges[Range_Index].BaseValue;

                    while (Step_Vol <= m_voltageConfigs[Vol_Index_Num].ValueRanges[Range_Index].MaximumValue)
                    {
                        // The maximum counts as a step; reaching it ends this range and counting
                        // carries on from the next range's base.
                        if (Step_Vol == m_voltageConfigs[Vol_Index_Num].ValueRanges[Range_Index].MaximumValue)
                        {
                            if (Step_Vol >= Set_Vol_Value)
                            {

                                return Return_Value;
                            }
                            Return_Value++;
                            break;
                        }
                        else
                        {
                            if (Step_Vol >= Set_Vol_Value)
                            {
                                return Return_Value;
                            }
                            Return_Value++; 
                            // If Increment does not divide the range exactly, Step_Vol jumps past
                            // MaximumValue and the loop ends without counting the maximum as a
                            // step. An Increment of 0 would loop forever.
                            Step_Vol = Step_Vol + m_voltageConfigs[Vol_Index_Num].ValueRanges[Range_Index].Increment;
                            if (Step_Vol >= Set_Vol_Value)
                            {

                                return Return_Value;
                            }

                            
                        }
                }
            }
            
            return Return_Value;
            
        }


        /// <summary>
        /// Refetches the voltage group, sets the chosen entry's CurrentIndex from Get_Vol_index,
        /// and sends the converted group through SetData. The index is computed from the init
        /// snapshot m_voltageConfigs but applied to the freshly fetched list, so both must share
        /// order and ranges. An out-of-range Vol_Index_Num throws inside the try and returns false.
        /// </summary>
        public bool Set_Vol(int Vol_Index_Num, int Set_Vol_Value)
        {
            List<SaveTunningConfigData> saveConfigs = new List<SaveTunningConfigData>();
            OverClockControlTypes targetType = OverClockControlTypes.Voltage;
            bool blReturn = false;
            
            PrepareData4Group(targetType);
            if (m_voltageConfigs.Count == 0)
            {

                //機板無支援
                return blReturn;
            }
            if (m_ctrlDeviceControlConfigs == null || m_ctrlDeviceControlConfigs.Count == 0)
            {
                return blReturn;
            }


            try
            {



                m_ctrlDeviceControlConfigs[Vol_Index_Num].CurrentIndex = Get_Vol_index(Vol_Index_Num, Set_Vol_Value);

              

                // The whole group list is passed to the converter, and its output is sent in one
                // SetData call below.
                m_tcdConverter.ToSaveTunningConfigData(ref m_deviceControlConfigs, ref m_ctrlDeviceControlConfigs, ref saveConfigs);


                if (saveConfigs.Count == 0)
                {
                    return false;
                }

                m_overclockMgr.SetData(targetType, ref saveConfigs, ref blReturn);


                return blReturn;
            
            }
            catch (Exception )
            {
                return blReturn;
            }
        }


        /// <summary>
        /// Empties and refills the shared pair m_deviceControlConfigs and
        /// m_ctrlDeviceControlConfigs for targetType, creating them on first use; clearing before
        /// GetData keeps old entries from mixing in. When nothing is returned, the control
        /// collection stays empty, which Set_Vol treats as failure.
        /// </summary>
        private void PrepareData4Group(OverClockControlTypes targetType)
        {
            if (m_deviceControlConfigs == null)
            {
                m_deviceControlConfigs = new List<TuningConfigData>();
            }

            if (m_deviceControlConfigs.Count > 0)
            {
                m_deviceControlConfigs.Clear();
            }
            if (m_ctrlDeviceControlConfigs == null)
            {
                m_ctrlDeviceControlConfigs = new ControlConfigDataCollection();
            }

            if (m_ctrlDeviceControlConfigs.Count > 0)
            {
                m_ctrlDeviceControlConfigs.Clear();
            }

            m_overclockMgr.GetData(targetType, ref m_deviceControlConfigs);
            if (m_deviceControlConfigs.Count > 0)
            {
                m_tcdConverter.ToControlConfigData(ref m_deviceControlConfigs, ref m_ctrlDeviceControlConfigs);

            }

        }


    }
}
