/*
 * Builds the list of driver and application updates for this machine and then downloads and
 * installs the ones a user picks. The constructor fixes Cur_Dir, creates the HTTP download object
 * and runs the helper-update executables. Ini_Drv_Obj hosts two hidden ActiveX controls and fills
 * Drv_list_array and Ap_list_array. For each driver it compares the web version with an installed
 * version found in the registry or the device list. Create_XML writes Update.xml, Util.xml and
 * APUpdate.xml. Scan_XML then reads a selection file and runs Scarch_Upd_path and Install_Drv for
 * each chosen entry, reporting progress through Send_msg_obj.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using FTPLib;
using System.IO;
using Microsoft.Win32;
using HTTP_LIB;
using System.Runtime.InteropServices;
namespace UPD
{
    /// <summary>
    /// Holds all scan results as shared mutable state: Drv_list_array, Ap_list_array, Ret_Msg,
    /// Lang_desp and the Ftp_Path/Loc_Path pair. Methods rely on one another to have filled these
    /// fields first, so the call order matters.
    /// </summary>
    public class Driver
    {
        /// <summary>
        /// Scanning control that supplies driver and AP rows by column index. Ini_Drv_Obj adds it
        /// to the form hidden at 1x1 before any Scan or GetDriver call.
        /// </summary>
        public AxDRIVERCDHTMLLib.AxDriverCDHtml AX_OBJ = new AxDRIVERCDHTMLLib.AxDriverCDHtml();
        /// <summary>
        /// Filled only by emun_device and read by Get_installed_ver_pci. If emun_device has not run
        /// before Get_Drv_info, the device-list fallback finds nothing and returns "".
        /// </summary>
        public List<SetupAPI.Device_info_str> Emun_Device_info = new List<SetupAPI.Device_info_str>();
        /// <summary>
        /// Version-check control. IniCheckVer must run with the scanner's OsType before
        /// CheckDriverVer or CheckState is called for any row.
        /// </summary>
        public AxCHECKVERLib.AxCheckVer Check_Obj = new AxCHECKVERLib.AxCheckVer();
        /// <summary>
        /// Remote folder for the next download, with backslashes turned into slashes.
        /// Scarch_Upd_path sets it and Dl_File reads it, so a download must follow the path setup
        /// for the same entry.
        /// </summary>
        string Ftp_Path = "";
        /// <summary>
        /// Local target folder paired with Ftp_Path. It is overwritten by Scarch_Upd_path and by
        /// Get_Dl_File_Size_OLD.
        /// </summary>
        string Loc_Path = "";
        /// <summary>
        /// Server address used only by the FTP-based _OLD methods. Scan_XML copies its argument
        /// here.
        /// </summary>
        public string Ser_Addr = "";
        /// <summary>
        /// Folder of the running assembly, always ending in a backslash once the constructor
        /// succeeds, so callers append file names directly.
        /// </summary>
        public string Cur_Dir = "";
        /// <summary>
        /// One application row. Only rows with Enabled equal to 1 are written to APUpdate.xml.
        /// </summary>
        public struct AP_emun
        {
            public string AP_name;
            public int Num;
            public int Enabled;
        }
        /// <summary>
        /// Last reported transfer state. Dl_status is set to 1 while downloading, 2 when installing
        /// starts, 3 when Install_Drv ends and 5 when the download callback reports DL_OK.
        /// </summary>
        public struct Re_info_str
        {
            public int Dl_status;
            public int DL_Per;
            public string Dl_name;
            public string Speed;
        }
        /// <summary>
        /// One scanned driver. Fields _0 to _13 come from GetDriver columns 0 to 13 and Num from
        /// column 15. The remaining fields are computed in Get_Drv_info, Get_Dl_File_Size and
        /// Scarch_Upd_path.
        /// </summary>
        public struct Driver_emun
        {
            public int Num;
            public string _0_Db_str;
            public string _1_Driver_desp;			//Display name
            public string _2_Driver_Path;			//Path
            public string _3_Driver_Exe_File;		//exe file name
            public string _4_Driver_Item;			//Item
            public string _5_Driver_State;			//State
            public string _6_Driver_Ver;			//Version
            public string _7_RunFlag;				//RunFlag
            public string _8_Option;				//Option
            public string _9_Run;					//Run
            public string _10_Current_Ver;			//CurrentVer
            public string _11_DevID_11;				//__11DevID
            public string _12_SubID;				//SubID
            public string _13_Tip;					//Tip
            public int _14_Check_Ver;				//CheckDriverVer
            public int _15_Check_State;             //CheckState
            public bool _16_Need_install;			//need install
            public string _17_Installed_Ver;		//Installed Ver
            public bool DL_OK;
            public long File_Size;
        }	
        /// <summary>
        /// Number-to-text table from the last language file loaded. Every Get_Lang_Desp call
        /// replaces the whole list.
        /// </summary>
        public List<Lang_Str> Lang_desp = new List<Lang_Str>();
        public struct Lang_Str
        {
            public int Num;
            public string Desp;
        }
        /// <summary>
        /// Every Driver element read by the last Scan_XML call, whether or not it was marked for
        /// install.
        /// </summary>
        public List<XML_Run_drv> Upd_Drv_List = new List<XML_Run_drv>();
        public struct XML_Run_drv
        {
            public int num;
            public int Install;
        }
        string OCX_Dest_path = "";
        /// <summary>
        /// Carries progress text whose leading code tells the receiver the event: "1," download
        /// start, "4, " progress, "5," failure, "3," install start and "2,0" install end.
        /// </summary>
        public Mail_Slot.Send_mail Send_msg_obj = new Mail_Slot.Send_mail();
        System.Windows.Forms.Form O_Form;
        public bool Scan_Flag =false;
        public Re_info_str Ret_Msg;
        public AP_emun[] Ap_list_array;
        /// <summary>
        /// Language codes; each Driver element in Update.xml and Util.xml gets one Lang child per
        /// code, so 19 per driver, and each child reloads a language file through Fix_str.
        /// </summary>
        string[] Langs = new string[] {"ara", "chs", "cht", "eng", "fra", "ger", "ind", "ita", "jap",
                                       "kor", "per", "pol", "por", "rus", "spa", "swe", "tha", "tur", "vie" };
        public int IXTELIO_FLag=0;
        public Driver_emun[] Drv_list_array;
        /// <summary>
        /// HTTP downloader whose progress and completion callbacks are bound to DL_UI_Callback and
        /// DL_UI_Completed_Callback in the constructor.
        /// </summary>
        HTTP_LIB.HTTP_DL_LIB DL_Obj;
        /// <summary>
        /// Rows parsed by Get_URL from the file named in Get_XUCD_Info, cleared on each successful
        /// read.
        /// </summary>
        public List<Http_Check_Str> Http_Check_array = new List<Http_Check_Str>();
        public struct Http_Check_Str
        {
            public string Http_Url;
            public string AP_name;
            public string Target_File_name;
            public string Size;
        }
        /// <summary>
        /// Cur_Dir is cut after the last backslash, so "C:\App\UPD.exe" becomes "C:\App\". Reg_Ocx
        /// then blocks until its child processes exit. Any exception is swallowed, which leaves
        /// later fields at their defaults.
        /// </summary>
        public Driver(System.Windows.Forms.Form Org_form)
        {
            try
            {
                O_Form = Org_form;
                System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                Cur_Dir = executingAssembly.Location; // returns the complete filename
                int index = Cur_Dir.LastIndexOf("\\");
                Cur_Dir = Cur_Dir.Substring(0, index+1); // removes the filename
                DL_Obj = new HTTP_LIB.HTTP_DL_LIB(new HTTP_LIB.HTTP_DL_LIB.DLProgressChange(this.DL_UI_Callback), new HTTP_LIB.HTTP_DL_LIB.DLCompleted(this.DL_UI_Completed_Callback));
                DL_Obj.Get_DL_DrvServer_Addr();
                Reg_Ocx();
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Must run after construction and before Create_XML or Scan_XML. Controls are added to the
        /// form between BeginInit and EndInit so their ActiveX instances exist before Scan and
        /// IniAP are called.
        /// </summary>
        public bool Ini_Drv_Obj()
        {
            bool Ret_Value=true;
            try
            {
                AX_OBJ.BeginInit();
                AX_OBJ.Location = new System.Drawing.Point(10, 10);
                AX_OBJ.Name = "Driver_OBJ";
                O_Form.Controls.Add(this.AX_OBJ);
                AX_OBJ.Size = new System.Drawing.Size(1, 1);
                AX_OBJ.Visible = false;
                AX_OBJ.EndInit();

                Check_Obj.BeginInit();
                Check_Obj.Location = new System.Drawing.Point(10, 20);
                Check_Obj.Name = "Check_Obj";
                Check_Obj.Size = new System.Drawing.Size(1, 1);
                O_Form.Controls.Add(this.Check_Obj);
                Check_Obj.Visible = false;
                Check_Obj.EndInit();

                // A zero count from either scan makes the result false, but both scans still run,
                // so AP data is gathered even when driver scanning fails.
                if (Get_Drv_info() == 0)
                {
                    Ret_Value = false;
                }
                if (Get_Ap_info() == 0)
                {
                    Ret_Value = false;
                }
                return Ret_Value;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message,"Ini_Drv_Obj");
                // On an unexpected failure the helper package is fetched and run again
                // unconditionally, regardless of the version recorded in the registry.
                Force_DL_OBJ();
                return false;
            }
        }
        /// <summary>
        /// Records the helper package version under the 32-bit view of HKLM. Nothing is written if
        /// the key does not exist, and opening it for write needs administrative rights.
        /// </summary>
        private void Set_Versio(string Web_Veriosn)
        {
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            string KeyName = @"SOFTWARE\Gigabyte\AppCenter";
            RegistryKey rkRun = rk.OpenSubKey(KeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);
            if (rkRun != null)
            {
                rkRun.SetValue("UpdVersion", Web_Veriosn);
            }
        }
        /// <summary>
        /// Returns true, meaning a new package is wanted, when the key is missing or the stored
        /// value differs by exact string comparison. With no stored value Reg_Ver is null, and
        /// String.CompareTo(null) is positive, so the result is also true.
        /// </summary>
        private bool Check_Version(string Web_Veriosn)
        {
            string Reg_Ver = "";
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            string KeyName = @"SOFTWARE\Gigabyte\AppCenter";
            RegistryKey rkRun = rk.OpenSubKey(KeyName);
            if (rkRun != null)
            {
                Reg_Ver=(string)rkRun.GetValue("UpdVersion");
                if (Web_Veriosn.CompareTo(Reg_Ver) == 0)
                {
                    return false;
                }
                return true;
            }
            return true;
        }
        /// <summary>
        /// Downloads and runs DLLs.exe without checking versions. The result is true only when the
        /// download succeeds and the process exits with code 0.
        /// </summary>
        private bool Force_DL_OBJ()
        {
            bool Result = false;
            Result = DL_Obj.DL_Update_Obj("New/", "DLLs.exe", Cur_Dir + "Dl_Obj\\");
            if (Result == true)
            {
                if (Exec_Run(Cur_Dir + @"\Dl_Obj\DLLs.exe", "") == true)
                {
                    Result = true;
                }
                else
                {
                    Result = false;
                }
            }
            return Result;
        }
        /// <summary>
        /// ver.ini's first line holds "version,size". For "1.0.5,204800", DLLs.exe is fetched only
        /// if "1.0.5" differs from the registry and the server reports exactly 204800 bytes.
        /// </summary>
        private bool Dl_new_Data()
        {
            bool Result = false;
            Result = DL_Obj.DL_Update_Obj("New/", "ver.ini", Cur_Dir + "Dl_Obj\\");
            if (Result == true)
            {
                try
                {
                    System.IO.StreamReader Ver_reader = new System.IO.StreamReader(Cur_Dir + "Dl_Obj\\ver.ini");
                    string Ver_line = Ver_reader.ReadLine();
                    string[] split = Ver_line.Split(new Char[] { ',' });
                    int Ini_File_len = 0;
                    Ver_reader.Close();
                    // A line without a comma makes split[1] throw, and the catch then returns
                    // false.
                    if (split[0] != null && Check_Version(split[0]) == true && split[1] != null)
                    {
                        Ini_File_len = int.Parse(split[1]);
                        int DL_FIle_len = DL_Obj.Get_File_size_VIA_HTTP("New/", "DLLs.exe", Cur_Dir + "Dl_Obj\\");
                        if (DL_FIle_len == Ini_File_len)
                        {
                            Result = DL_Obj.DL_Update_Obj("New/", "DLLs.exe", Cur_Dir + "Dl_Obj\\");
                            if (Result == true)
                            {
                                if (Exec_Run(Cur_Dir + @"\Dl_Obj\DLLs.exe", "") == true)
                                {
                                    // The version is stored only after a zero exit code, so a
                                    // failed run is retried on the next start.
                                    Set_Versio(split[0]);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    Result = false;
                }
            }
            return Result;
        }
        /// <summary>
        /// Always reports true; DLLS\Run.exe is launched even when Dl_new_Data fails.
        /// </summary>
        private bool Reg_Ocx()
        {
            Dl_new_Data();            
            Exec_Run(Cur_Dir + @"DLLS\Run.exe", "");
            return true;
        }
        /// <summary>
        /// Starts the file through the shell and blocks the calling thread until the process ends.
        /// The result is true only for exit code 0. A start failure shows a message box and returns
        /// false.
        /// </summary>
        private bool Exec_Run(string Exe_file,string Arg)
        {
            try
            {
                System.Diagnostics.Process P = new System.Diagnostics.Process();
                P.StartInfo.FileName = Exe_file;
                P.StartInfo.Arguments = Arg;
                P.StartInfo.UseShellExecute = true;
                P.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                P.Start();
                P.WaitForExit();
                while (!P.HasExited)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                return P.ExitCode == 0;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns 0 as soon as any scanned driver's device ID exactly equals one entry in the
        /// list, and 1 when none does.
        /// </summary>
        private int check_PCI()
        {
            List<string> PCI_List = new List<string>();
            int i;
            PCI_List.Add("8c5c8086");
            PCI_List.Add("8C4C8086");
            PCI_List.Add("8C498086");
            PCI_List.Add("8C468086");
            PCI_List.Add("8C4E8086");
            PCI_List.Add("8C508086");
            PCI_List.Add("8c4a8086");
            PCI_List.Add("8c448086");
            for (i = 0; i < Drv_list_array.Length; i++)
            {
                if (PCI_List.IndexOf(Drv_list_array[i]._11_DevID_11) != -1)
                {
                    return 0;
                }
            }
            return 1;
        }
        /// <summary>
        /// IniAP returns the row count. Columns 0, 5 and 4 give name, Num and Enabled. A parse
        /// failure returns 0, but the array keeps the rows already filled.
        /// </summary>
        private int Get_Ap_info()
        {
            int Ret_Value=0;
            try
            {
                Ret_Value = AX_OBJ.IniAP();
                Ap_list_array = new AP_emun[Ret_Value];
                int i = 0;

                for (i = 0; i < Ap_list_array.Length; i++)
                {
                    Ap_list_array[i].AP_name = AX_OBJ.GetAP(0, i);
                    Ap_list_array[i].Num = int.Parse(AX_OBJ.GetAP(5, i));
                    Ap_list_array[i].Enabled = int.Parse(AX_OBJ.GetAP(4, i));
                }
            }
            catch (System.Exception)
            {
                Ret_Value = 0;
            }
            return Ret_Value;
        }
        /// <summary>
        /// Returns the driver count, or 0 on any exception, for example when column 6 is not a
        /// valid short for short.Parse. Rows filled before the failure stay in Drv_list_array.
        /// </summary>
        private int Get_Drv_info()
        {
            int Ret_Value=0;
            int i;
            try
            {
                Ret_Value = int.Parse(AX_OBJ.Scan());
                Check_Obj.IniCheckVer(AX_OBJ.OsType);
                Drv_list_array = new Driver_emun[Ret_Value];
                for (i = 0; i < Drv_list_array.Length; i++)
                {
                    Drv_list_array[i].Num = int.Parse(AX_OBJ.GetDriver(15, i));
                    Drv_list_array[i]._0_Db_str = AX_OBJ.GetDriver(0, i);
                    Drv_list_array[i]._1_Driver_desp = Fix_str(AX_OBJ.GetDriver(1, i));
                    Drv_list_array[i]._2_Driver_Path = AX_OBJ.GetDriver(2, i);
                    Drv_list_array[i]._3_Driver_Exe_File = AX_OBJ.GetDriver(3, i);
                    Drv_list_array[i]._4_Driver_Item = AX_OBJ.GetDriver(4, i);
                    Drv_list_array[i]._5_Driver_State = AX_OBJ.GetDriver(5, i);
                    Drv_list_array[i]._6_Driver_Ver = AX_OBJ.GetDriver(6, i);
                    Drv_list_array[i]._7_RunFlag = AX_OBJ.GetDriver(7, i);
                    Drv_list_array[i]._8_Option = AX_OBJ.GetDriver(8, i);
                    Drv_list_array[i]._9_Run = AX_OBJ.GetDriver(9, i);
                    Drv_list_array[i]._10_Current_Ver = AX_OBJ.GetDriver(10, i);
                    // Device and subsystem IDs are upper-cased so later comparisons in
                    // Get_installed_ver_pci use one case.
                    Drv_list_array[i]._11_DevID_11 = AX_OBJ.GetDriver(11, i).ToUpper();
                    Drv_list_array[i]._12_SubID = AX_OBJ.GetDriver(12, i).ToUpper();
                    Drv_list_array[i]._13_Tip = AX_OBJ.GetDriver(13, i);
                    Drv_list_array[i]._14_Check_Ver = Check_Obj.CheckDriverVer(Drv_list_array[i]._10_Current_Ver, short.Parse(Drv_list_array[i]._6_Driver_Ver), Drv_list_array[i]._11_DevID_11, Drv_list_array[i]._1_Driver_desp);
                    Drv_list_array[i]._15_Check_State = Check_Obj.CheckState(Drv_list_array[i]._1_Driver_desp);

                    // The installed version is taken from the first source that yields a non-empty
                    // string: this class's own registry record, then a per-Num key, then the
                    // device list.
                    Drv_list_array[i]._17_Installed_Ver = Get_installed_ver(Drv_list_array[i]._1_Driver_desp,
                        Drv_list_array[i]._11_DevID_11, Drv_list_array[i]._12_SubID, Drv_list_array[i].Num);
                    // Entries with Num 443 are never marked as needing install. All others need
                    // install when Compare_Ver finds the installed version older.
                    if (Drv_list_array[i].Num != 443)
                    {
                        Drv_list_array[i]._16_Need_install = Compare_Ver(Drv_list_array[i]._10_Current_Ver,
                                            Drv_list_array[i]._17_Installed_Ver);
                    }
                    else
                    {
                        Drv_list_array[i]._16_Need_install = false;
                    }
                    Drv_list_array[i].DL_OK = false;
                }

                // One HTTP size request per row. Rows whose size comes back 0 are later left out
                // of both XML files.
                Get_Dl_File_Size();
                return Ret_Value;
            }
            catch (System.Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Turns the "&amp;sbquo;" entity into a comma, so "A&amp;sbquo; B" becomes "A, B".
        /// </summary>
        private string Fix_str(string Desp)
        {
            return Desp.Replace("&sbquo;", ",");
        }
        /// <summary>
        /// Loads the language file for Lang, or eng.xml when that file is absent, and returns the
        /// text whose num equals Num. Desp is returned unchanged when no entry matches or the file
        /// fails to load.
        /// </summary>
        private string Fix_str(string Desp,int Num,string Lang)
        {
            string Loc_Path = Cur_Dir + @"\lang\" + Lang + ".xml";
            if(File.Exists(Loc_Path)==false)
            {
                Loc_Path = Cur_Dir + @"\lang\eng.xml";
            }
            Get_Lang_Desp(Loc_Path);
            string Temp=Desp;
            foreach (var Value in Lang_desp)
            {
                if (Value.Num == Num)
                {
                    Temp = Value.Desp.Replace("&sbquo;", ",");
                    return Temp;
                }
            }
            return Temp;
        }
        /// <summary>
        /// Same lookup as the three-argument overload, but the language code comes from the
        /// registry or the current culture, and there is no eng.xml fallback.
        /// </summary>
        private string Fix_str(string Desp, int Num)
        {
            Get_Lang_Desp(Cur_Dir + @"\lang\" + Get_lang_File_name_by_reg() + ".xml");
            string Temp = Desp;
            foreach (var Value in Lang_desp)
            {
                if (Value.Num == Num)
                {
                    Temp = Value.Desp.Replace("&sbquo;", ",");
                    return Temp;
                }
            }
            return Temp;
        }
        /// <summary>
        /// Reads the "Lang" value and defaults to "eng" when only the value is missing. A missing
        /// key makes rk null, and the resulting exception switches to the culture-based choice.
        /// </summary>
        private static string Get_lang_File_name_by_reg()
        {
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                rk = rk.OpenSubKey(@"SOFTWARE\GIGABYTE\AppCenter");
                return (string)rk.GetValue("Lang","eng");
            }
            catch (System.Exception)
            {
                return Get_lang_File_name();
            }
        }
        /// <summary>
        /// Maps the current culture's LCID to a file code. For example 0x0804 gives "chs", while
        /// any unlisted culture, including French, gives "eng" even though Langs contains "fra".
        /// </summary>
        private static string Get_lang_File_name()
        {
            switch (System.Globalization.CultureInfo.CurrentCulture.LCID)
            {
                case 0x0404: // CHINESE_TAIWAN
                case 0x1004: // CHINESE_SINGAPORE
                case 0x7C04: // CHINESE_TRADITIONAL
                    return "cht";
                case 0x0004: // CHINESE_SIMPLIFIED
                case 0x0804: // CHINESE_PRC
                    return "chs";
                case 0x0007: // GERMAN
                case 0x0407: // GERMAN_GERMANY
                case 0x0807: // GERMAN_SWISS
                case 0x0C07: // GERMAN_AUSTRIAN
                case 0x1007: // GERMAN_LUXEMBOURG
                case 0x1407: // GERMAN_LIECHTENSTEIN
                    return "ger";
                case 0x000a: // SPANISH
                case 0x080a: // SPANISH_MEXICAN
                case 0x0C0a: // SPANISH_MODERN
                    return "spa";
                case 0x0012: // KOREAN
                case 0x0412: // KOREAN
                    return "kor";
                case 0x0019: // RUSSIAN
                case 0x0419: // RUSSIAN
                    return "rus";
                default:
                    return "eng";
            }
        }
        /// <summary>
        /// Decides whether a row may be acted on. States 0, 1 and 888 require CheckDriverVer_value
        /// 1. State 2 also needs _6_Driver_Ver to be 5, 6 or 7. Any other state, such as 999,
        /// returns true. i is read only in the state-2 branch.
        /// </summary>
        private bool Set_check(int CheckDriverVer_value, int Check_Status_value, int i)
        {
            bool Ret_Value;
            Ret_Value = true;
            switch (Check_Status_value)///安装 0||升级 1||降级 2||重新安装 888||原始安装 999 .echo CheckState
            {
                case 0:
                    if (CheckDriverVer_value == 1)
                    {
                        Ret_Value = true;
                    }
                    else
                    {
                        Ret_Value = false;
                    }
                    break;
                case 1:
                    if (CheckDriverVer_value == 1)
                    {
                        Ret_Value = true;
                    }
                    else
                    {
                        Ret_Value = false;
                    }
                    break;
                case 2:
                    if (int.Parse(Drv_list_array[i]._6_Driver_Ver) == 5 || int.Parse(Drv_list_array[i]._6_Driver_Ver) == 6 || int.Parse(Drv_list_array[i]._6_Driver_Ver) == 7)
                    {
                        if (CheckDriverVer_value == 1)
                        {
                            Ret_Value = true;
                        }
                        else
                        {
                            Ret_Value = false;
                        }
                    }
                    else
                    {
                        Ret_Value = false;
                    }
                    break;
                case 888:
                    if (CheckDriverVer_value == 1)
                    {
                        Ret_Value = true;
                    }
                    else
                    {
                        Ret_Value = false;
                    }
                    break;
                default:
                    Ret_Value = true;
                    break;
            }
            return Ret_Value;
        }
        /// <summary>
        /// Removes Update.xml and APUpdate.xml from Cur_Dir if present; Util.xml is left in place.
        /// </summary>
        public void Delete_XML()
        {
            String Path = Cur_Dir + "Update.xml";
            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
            Path = Cur_Dir + "APUpdate.xml";
            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
        }
        /// <summary>
        /// Uses integer division with strict thresholds. 2048 gives "2 KB", 1572864 gives "1 MB",
        /// and any size of 1024 bytes or less gives "0".
        /// </summary>
        private string Get_Size_String(long Size)
        {
            string Ret_String="0";
            float temp_value=0;
            if (Size > 1024 * 1024)
            {
                temp_value = Size / (1024 * 1024);
                Ret_String = temp_value.ToString();
                Ret_String += " MB";
            }
            else if (Size > 1024)
            {
                temp_value = Size / (1024);
                Ret_String = temp_value.ToString();
                Ret_String += " KB";
            }
            return Ret_String;
        }
        /// <summary>
        /// Writes Util.xml with only the rows whose Item is "0" that need install and have a
        /// non-zero size. ind numbers only the written rows, so it starts at 0 and has no gaps.
        /// </summary>
        private void Create_Uti_xml()
        {
            string dest_path = Cur_Dir + "Util.xml";
            XmlDocument dom_ret = new XmlDocument();
            XmlElement Root_New;
            XmlDeclaration newChild = dom_ret.CreateXmlDeclaration("1.0", null, null);

            dom_ret.AppendChild(newChild);
            XmlElement Root = dom_ret.CreateElement("Update");
            dom_ret.AppendChild(Root);
            int Xml_RowID = 0;
            foreach (var Temp_STR in Drv_list_array)
            {
                // The Item test is the only thing separating this file from Update.xml, which
                // takes the complementary Item values, so no row appears in both.
                if ((Temp_STR._16_Need_install == true) && (Temp_STR.File_Size != 0) && (Temp_STR._4_Driver_Item.CompareTo("0") == 0))///Utility
                {
                   Root_New = dom_ret.CreateElement("Driver");

                    Root_New.SetAttribute("ind", Xml_RowID.ToString());
                    Root_New.SetAttribute("Install", "1");
                    Root_New.SetAttribute("WebVer", Temp_STR._10_Current_Ver);
                    Root_New.SetAttribute("Desp", Temp_STR._1_Driver_desp);
                    Root_New.SetAttribute("num", Temp_STR.Num.ToString());
                    Root_New.SetAttribute("Item", Temp_STR._4_Driver_Item);
                    Root_New.SetAttribute("I_Ver", Temp_STR._17_Installed_Ver);
                    Root_New.SetAttribute("Tip", Fix_str(Temp_STR._13_Tip,Temp_STR.Num));
                    Root_New.SetAttribute("FSize", Get_Size_String(Temp_STR.File_Size));

                    foreach (var Temp_Lang in Langs)
                    {
                        XmlElement Lang_New = dom_ret.CreateElement("Lang");
                        Lang_New.SetAttribute("LID", Temp_Lang);
                        Lang_New.SetAttribute("Tip", Fix_str(Temp_STR._13_Tip, Temp_STR.Num,Temp_Lang));
                        Root_New.AppendChild(Lang_New);

                    }
                    Root.AppendChild(Root_New);
                    Xml_RowID++;
                }
            }
            // The document is written raw through a UTF-16 writer, and the file at dest_path is
            // replaced on each call.
            string Xml_Temp = dom_ret.OuterXml;
            XmlTextWriter writer = new XmlTextWriter(dest_path, System.Text.Encoding.Unicode);
            writer.WriteRaw(Xml_Temp);
            writer.Close();
        }
        /// <summary>
        /// Writes Update.xml with the same filter as Util.xml but for Item values other than "0".
        /// It adds RunPath, the driver folder joined with the executable name.
        /// </summary>
        private void Create_Drv_xml()
        {
            string dest_path = Cur_Dir + "Update.xml";
            XmlDocument dom_ret = new XmlDocument();
            XmlElement Root_New;
            XmlDeclaration newChild = dom_ret.CreateXmlDeclaration("1.0", null, null);
            dom_ret.AppendChild(newChild);
            XmlElement Root = dom_ret.CreateElement("Update");
            dom_ret.AppendChild(Root);


            int Xml_RowID = 0;
            foreach (var Temp_STR in Drv_list_array)
            {

                if ((Temp_STR._16_Need_install == true) && (Temp_STR.File_Size != 0) && (Temp_STR._4_Driver_Item.CompareTo("0") != 0))
                {
                    Root_New = dom_ret.CreateElement("Driver");

                    Root_New.SetAttribute("ind", Xml_RowID.ToString());
                    Root_New.SetAttribute("Install", "1");
                    Root_New.SetAttribute("WebVer", Temp_STR._10_Current_Ver);
                    Root_New.SetAttribute("Desp", Temp_STR._1_Driver_desp);
                    Root_New.SetAttribute("num", Temp_STR.Num.ToString());
                    Root_New.SetAttribute("Item", Temp_STR._4_Driver_Item);
                    Root_New.SetAttribute("I_Ver", Temp_STR._17_Installed_Ver);
                    Root_New.SetAttribute("Tip", Fix_str(Temp_STR._13_Tip,Temp_STR.Num));
                    Root_New.SetAttribute("FSize", Get_Size_String(Temp_STR.File_Size));
                    Root_New.SetAttribute("RunPath", Temp_STR._2_Driver_Path +Temp_STR._3_Driver_Exe_File);

                    foreach (var Temp_Lang in Langs)
                    {
                        XmlElement Lang_New = dom_ret.CreateElement("Lang");
                        Lang_New.SetAttribute("LID", Temp_Lang);
                        Lang_New.SetAttribute("Tip", Fix_str(Temp_STR._13_Tip, Temp_STR.Num, Temp_Lang));
                        Root_New.AppendChild(Lang_New);


                    }
                    Root.AppendChild(Root_New);

                    Xml_RowID++;
                }
            }
            string Xml_Temp = dom_ret.OuterXml;
            XmlTextWriter writer = new XmlTextWriter(dest_path, System.Text.Encoding.Unicode);
            writer.WriteRaw(Xml_Temp);
            writer.Close();
        }
        /// <summary>
        /// Writes APUpdate.xml with one AP element per enabled row. ind numbers only the written
        /// rows.
        /// </summary>
        private void Create_AP_xml()
        {
            string dest_path = Cur_Dir + "APUpdate.xml";

            XmlDocument dom_ret = new XmlDocument();
            XmlElement Root_New;
            XmlDeclaration newChild = dom_ret.CreateXmlDeclaration("1.0", null, null);
            dom_ret.AppendChild(newChild);
            XmlElement Root = dom_ret.CreateElement("Update");
            dom_ret.AppendChild(Root);
            int Xml_RowID = 0;
            foreach (var Temp_STR in Ap_list_array)
            {
                if (Temp_STR.Enabled == 1)
                {
                    Root_New = dom_ret.CreateElement("AP");

                    Root_New.SetAttribute("ind", Xml_RowID.ToString());
                    Root_New.SetAttribute("Desp", Temp_STR.AP_name);
                    Root_New.SetAttribute("num", Temp_STR.Num.ToString());
                    
                    Root.AppendChild(Root_New);
                    Xml_RowID++;
                }
            }
            string Xml_Temp = dom_ret.OuterXml;
            XmlTextWriter writer = new XmlTextWriter(dest_path, System.Text.Encoding.Unicode);
            writer.WriteRaw(Xml_Temp);
            writer.Close();
        }
        /// <summary>
        /// Needs Ini_Drv_Obj to have filled both arrays first. A null array makes the foreach throw
        /// before the remaining files are written.
        /// </summary>
        public void Create_XML()
        {
            Create_Drv_xml();
            Create_Uti_xml();
            Create_AP_xml();
        }
        /// <summary>
        /// Expects root/Driver_desp elements, each with an integer num attribute. Any load or parse
        /// failure clears the list, so the result is either complete or empty.
        /// </summary>
        public void Get_Lang_Desp(String Xml_path)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                Lang_Str Temp_Stru;
                xmlDoc.Load(Xml_path);
                XmlNodeList NodeList;
                NodeList = xmlDoc.SelectNodes("root/Driver_desp");
                Lang_desp.Clear();
                foreach (XmlNode Node in NodeList)
                {
                    Temp_Stru.Num = int.Parse(Node.Attributes["num"].Value);
                    Temp_Stru.Desp = Node.InnerText;
                    Lang_desp.Add(Temp_Stru);
                }
            }
            catch (System.Exception )
            {
                Lang_desp.Clear();
            }

        }
        /// <summary>
        /// Processes Driver-named elements in document order and synchronously downloads and
        /// installs each one whose Install is 1 before reading the next element. An exception stops
        /// the remaining entries and returns false.
        /// </summary>
        public bool Scan_XML(String Xml_path, string Server_Addr,int Sel)
        {
            XML_Run_drv  Temp;
            try
            {
                // XML_Run_drv is a struct, so each Add stores a copy and reusing Temp for every
                // element is harmless.
                Temp = new XML_Run_drv();
                XmlTextReader xml;
                xml = new XmlTextReader(Xml_path);
                Upd_Drv_List.Clear();
                Ser_Addr = Server_Addr;
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name.IndexOf("Driver") != -1)
                    {
                        Temp.Install = int.Parse(xml.GetAttribute("Install"));
                        Temp.num = int.Parse(xml.GetAttribute("num"));
                        Upd_Drv_List.Add(Temp);
                        if (Temp.Install == 1)
                        {
                            Ret_Msg.Dl_status = 1;
                            // Scarch_Upd_path both locates the entry and performs the download.
                            // Only a successful download leads to Install_Drv, and a missing entry
                            // or failed download sends "5,".
                            if (Scarch_Upd_path(Temp.num) != -1)
                            {
                                Ret_Msg.Dl_status = 2;
                                Install_Drv(Temp.num);
                            }
                            else
                            {
                                Ret_Msg.Dl_name = "5,";
                                Send_msg_obj.Send(Ret_Msg.Dl_name);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Installers are staged under the Windows folder's Temp subfolder rather than the user's
        /// temp folder.
        /// </summary>
        string get_temp_path()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\Temp\";
        }
        /// <summary>
        /// For the first row with a matching Num it sets the shared paths and downloads the
        /// installer. With _2_Driver_Path "Audio\V1\", Ftp_Path becomes "Audio/V1/" and Loc_Path
        /// becomes the Windows Temp folder plus "DriverUpd\Audio\V1\". It returns the row index, or
        /// -1 when no row matches or the download fails.
        /// </summary>
        public int Scarch_Upd_path(int Num)
        {
            int Ret_Value = -1;
            for (int i = 0; i < Drv_list_array.Length; i++)
            {
                if (Drv_list_array[i].Num == Num)
                {
                    Ret_Msg.DL_Per = 0;
                    Ret_Msg.Dl_name = Drv_list_array[i]._1_Driver_desp;
                    Send_msg_obj.Send("1," + Ret_Msg.Dl_name);
                    Loc_Path = @"DriverUpd\"+ Drv_list_array[i]._2_Driver_Path;
                    Ftp_Path = Drv_list_array[i]._2_Driver_Path.Replace("\\", "/");
                    Loc_Path = get_temp_path() + Loc_Path;
                    if (Dl_File(Loc_Path, Drv_list_array[i]._3_Driver_Exe_File, Drv_list_array[i].File_Size) == true)
                    {
                        Drv_list_array[i].DL_OK = true;
                        return i;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            return Ret_Value;
        }
        /// <summary>
        /// Queries each installer's size over HTTP with the folder's slashes converted. A failure
        /// for one row sets only that row's size to 0 and moves on.
        /// </summary>
        public void Get_Dl_File_Size()
        {

            int i;
            for (i = 0; i < Drv_list_array.Length; i++)
            {
                try
                {
                    string Root_Path = Drv_list_array[i]._2_Driver_Path.Replace("\\", "/");
                    string File_name = Drv_list_array[i]._3_Driver_Exe_File;
                    string Get_file_path = Cur_Dir + Drv_list_array[i]._2_Driver_Path;
                    Drv_list_array[i].File_Size = DL_Obj.Get_File_size_VIA_HTTP(Root_Path, File_name, Get_file_path);
                }
                catch (System.Exception)
                {
                    Drv_list_array[i].File_Size = 0;
                }
            }
        }
        /// <summary>
        /// FTP variant of the size query using an anonymous login. As a side effect it overwrites
        /// the shared Loc_Path and Ftp_Path.
        /// </summary>
        public void Get_Dl_File_Size_OLD()
        {
            int i;
            
            FTPLib.FTP FTP_Drv = new FTPLib.FTP(); 
            FTP_Drv.server = Ser_Addr;
            FTP_Drv.user = "anonymous";
            FTP_Drv.pass = "";
            FTP_Drv.Connect();
            for (i = 0; i < Drv_list_array.Length; i++)
            {
                try
                {
                    Loc_Path = @"\DriverUpd\" + Drv_list_array[i]._2_Driver_Path;
                    Ftp_Path = Loc_Path.Replace("\\", "//");
                    Loc_Path = Cur_Dir + Loc_Path;
                    FTP_Drv.ChangeDir(Ftp_Path);
                    Drv_list_array[i].File_Size = FTP_Drv.GetFileSize(Drv_list_array[i]._3_Driver_Exe_File);
                }
                catch (System.Exception)
                {
                    Drv_list_array[i].File_Size = 0;
                }
            }
            FTP_Drv.Disconnect();
        }
        /// <summary>
        /// Downloads File_name from the current Ftp_Path into Path, first fetching the server
        /// address if none is known. The expected length is handed to the downloader before the
        /// synchronous transfer.
        /// </summary>
        public bool Dl_File(string Path, string File_name, long DL_File_length)
        {
            try
            {
                if (DL_Obj.Default_Server_Addr.Length == 0)
                {
                    DL_Obj.Get_DL_DrvServer_Addr();
                }
                DL_Obj.DL_File_length = DL_File_length;
                return DL_Obj.DL_File_Sync(Ftp_Path, File_name, Path);
            }
            catch (System.Exception)
            {
                Ret_Msg.Dl_name = "Download fail!";
                return false;
            }
        }
        /// <summary>
        /// Only a DL_OK completion changes the status; other completion states leave Ret_Msg as it
        /// was.
        /// </summary>
        private void DL_UI_Completed_Callback(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            if (Dl_status.DL_Status == HTTP_DL_LIB.DL_OK)
            {
                Ret_Msg.Dl_status = 5;
            }
        }
        /// <summary>
        /// Forwards each progress event as a message, for example "4, 37%(1.2MB/s)" when the
        /// library reports 37 and "1.2MB/s".
        /// </summary>
        private void DL_UI_Callback(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            Ret_Msg.Dl_status = 1;
            Ret_Msg.DL_Per = Dl_status.ProgressPercentage;
            Ret_Msg.Speed = Dl_status.DLSpeed;
            string Temp = "4, " + Ret_Msg.DL_Per.ToString() + "%(" + Ret_Msg.Speed + ")";
            Send_msg_obj.Send(Temp);
        }
        /// <summary>
        /// FTP variant of the download. Progress is BytesTotal*100/FileSize, and the speed string
        /// is the integer byte rate scaled by 1024 steps, so 3000000 bytes per second shows as
        /// "2MB/s".
        /// </summary>
        public bool Dl_File_OLD(string Path, string File_name)
        {
            bool ret = false;
            try
            {
                string Addr = Ser_Addr;
                string Cur_File_name = "";
                string Dest_Path = "";
                FTPLib.FTP FTP_DRivers = new FTPLib.FTP(); 
                FTP_DRivers.server = Addr;
                FTP_DRivers.user = "anonymous";
                FTP_DRivers.pass = "";
                FTP_DRivers.Connect();
                FTP_DRivers.ChangeDir(Ftp_Path);
                FTP_DRivers.OpenDownload(File_name, true);
                int per;
                DateTime Start_time;
                DateTime Now_time;
                Start_time = System.DateTime.Now;
                Now_time = Start_time;
                long Elapsed_ticks, Rate;
                while (FTP_DRivers.DoDownload() > 0)
                {
                    Ret_Msg.Dl_status = 1;
                    per = (int)(FTP_DRivers.BytesTotal * 100 / FTP_DRivers.FileSize);
                    Ret_Msg.DL_Per = per;
                    Now_time = System.DateTime.Now;
                    Elapsed_ticks = Now_time.Ticks - Start_time.Ticks;
                    TimeSpan Elapsed = new TimeSpan(Elapsed_ticks);
                    try
                    {
                        // In the first second TotalSeconds truncates to 0, so this division throws
                        // and the catch below runs.
                        Rate = FTP_DRivers.BytesTotal / (long)Elapsed.TotalSeconds;
                        if (Rate > 1048576)
                        {
                            Rate = Rate / 1048576;
                            Ret_Msg.Speed = Rate.ToString() + "MB/s";
                        }
                        else if (Rate > 1024)
                        {
                            Rate = Rate / 1024;
                            Ret_Msg.Speed = Rate.ToString() + "KB/s";
                        }
                        else
                        {
                            Ret_Msg.Speed = Rate.ToString() + "Bytes/s";
                        }

                    }
                    catch (System.Exception)
                    {
                        string Temp = "4, " + Ret_Msg.DL_Per.ToString() + "%(" + Ret_Msg.Speed + ")";
                        Send_msg_obj.Send(Temp);
                    }
                }
                // After the transfer the file is moved from OCX_Dest_path into Loc_Path, replacing
                // any existing copy.
                Directory.CreateDirectory(Loc_Path);
                Cur_File_name = Loc_Path + File_name;
                Dest_Path = OCX_Dest_path + @"\" + File_name;
                if (File.Exists(Cur_File_name))
                {
                    File.Delete(Cur_File_name);
                }
                File.Copy(Dest_Path, Cur_File_name);
                File.Delete(Dest_Path);
                FTP_DRivers.Disconnect();
                ret = true;
            }
            catch (System.Exception)
            {
                Ret_Msg.Dl_name = "Download fail!";

                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Runs the installer staged by Scarch_Upd_path for the first row with a matching Num. If
        /// the file is missing it stops without sending messages, and the status still ends at 3.
        /// </summary>
        public void Install_Drv(int Num)
        {
            string Loc_file = "";
            Ret_Msg.Dl_status = 2;
            foreach (var Temp_Str in Drv_list_array)
            {
                if (Temp_Str.Num == Num)
                {
                    Loc_file = get_temp_path() + "DriverUpd\\" + Temp_Str._2_Driver_Path + Temp_Str._3_Driver_Exe_File;
                    if (File.Exists(Loc_file) == false)
                    {
                        break;
                    }
                    Ret_Msg.Dl_name = "3," + Temp_Str._1_Driver_desp;
                    Send_msg_obj.Send(Ret_Msg.Dl_name);
                    if (Exec_Run(Loc_file, "") == true)
                    {
                        // The registry record is written only for exit code 0. The "2,0" message
                        // after it is sent whatever the outcome.
                        Set_installed(Temp_Str._1_Driver_desp, Temp_Str._10_Current_Ver);
                    }
                    Ret_Msg.Dl_name = "2,0" + Temp_Str._1_Driver_desp;
                    Send_msg_obj.Send(Ret_Msg.Dl_name);
                    // The staged installer is deleted after running. A delete failure, for example
                    // a file still locked, is ignored.
                    try
                    {
                        File.Delete(Loc_file);
                    }
                    catch (System.Exception)
                    {

                    }
                    break;
                }
            }
            Ret_Msg.Dl_status = 3;
        }
        /// <summary>
        /// Stores 2 under the description and the installed version under Sub, first in HKLM and
        /// then in HKCU. CreateSubKey opens existing keys or creates them. Get_installed_ver_Reg
        /// reads the HKLM Sub value, so the next scan sees this version as installed.
        /// </summary>
        private void Set_installed(string Desp, string Ver)
        {
            RegistryKey rk_new = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DownloadCenter");
            if (rk_new != null)
            {
                rk_new.SetValue(Desp, 2);
                rk_new.Flush();
                rk_new.Close();
            }
            rk_new = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DownloadCenter\Sub");
            if (rk_new != null)
            {
                rk_new.SetValue(Desp, Ver);
                rk_new.Flush();
                rk_new.Close();
            }
            Set_installed_CurUSER(Desp, Ver);
        }
        private void Set_installed_CurUSER(string Desp, string Ver)
        {
            RegistryKey rk_new = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DownloadCenter");
            if (rk_new != null)
            {
                rk_new.SetValue(Desp, 2);
                rk_new.Flush();
                rk_new.Close();
            }
            rk_new = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DownloadCenter\Sub");
            if (rk_new != null)
            {
                rk_new.SetValue(Desp, Ver);
                rk_new.Flush();
                rk_new.Close();
            }
        }
        /// <summary>
        /// Returns true when I_Ver is older than Ver. If every segment parses as a long, segments
        /// are compared in order and missing ones count as 0. So "1.2.9" against web "1.2.10" gives
        /// true, while "1.2" against "1.2.0" gives false.
        /// </summary>
        private bool Compare_Ver(string Ver, string I_Ver)
        {
            bool Ret_Value = true;
            List<long> Web_Ver = new List<long>();
            List<long> Installed_Ver = new List<long>();
            int i = 0;
            long temp_web, temp_drv;
            bool Numeric = true;
            foreach (string Seg in Ver.Split('.'))
            {
                // A failed TryParse sets the out value to 0 and makes Numeric false. Values too
                // large for a long, and any letters, therefore switch to the string comparison.
                Numeric &= long.TryParse(Seg, out temp_web);
                Web_Ver.Add(temp_web);
            }
            foreach (string Seg in I_Ver.Split('.'))
            {
                Numeric &= long.TryParse(Seg, out temp_drv);
                Installed_Ver.Add(temp_drv);
            }
            if (Numeric == true)
            {
                Ret_Value = false;
                for (i = 0; i < Web_Ver.Count || i < Installed_Ver.Count; i++)
                {
                    temp_web = i < Web_Ver.Count ? Web_Ver[i] : 0;
                    temp_drv = i < Installed_Ver.Count ? Installed_Ver[i] : 0;
                    if (temp_drv != temp_web)
                    {
                        Ret_Value = temp_drv < temp_web;
                        break;
                    }
                }
            }
            else
            {
                // String path: an empty installed version sorts before any non-empty web version,
                // so "" against "1.0" yields -1 and true. Only a result of exactly -1 counts as
                // older.
                temp_drv = I_Ver.CompareTo(Ver);
                if (temp_drv == -1)
                {
                    Ret_Value = true;
                }
                else
                {
                    Ret_Value = false;
                }
            }
            return Ret_Value;
        }
        /// <summary>
        /// Each later source is tried only when the previous one returned an empty string. The
        /// returned string may be empty when no source knows the version.
        /// </summary>
        private string Get_installed_ver(string Desp, string Drv_DID, string Drv_SID,int Num)
        {
            string Reg_ver = "";
            Reg_ver= Get_installed_ver_Reg(Desp);
            if (Reg_ver.Length == 0)
            {
                Reg_ver = Get_installed_ver_unstallkey(Num);
                if (Reg_ver.Length == 0)
                {
                    Reg_ver = Get_installed_ver_pci(Drv_DID, Drv_SID, Num);
                }
            }
            return Reg_ver;
        }
        /// <summary>
        /// Reads this class's own record from HKLM in the process's default registry view. The
        /// value is upper-cased, so a stored "n/a" also counts as absent, and returned versions are
        /// upper-case.
        /// </summary>
        private string Get_installed_ver_Reg(string Desp)
        {
            string Reg_ver = "";
            RegistryKey rk_new = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DownloadCenter\Sub");
            if (rk_new != null)
            {
                Reg_ver = rk_new.GetValue(Desp, "N/A").ToString();
                Reg_ver = Reg_ver.ToUpper();
                if (Reg_ver.CompareTo("N/A") == 0)
                {
                    Reg_ver = "";
                }
            }
            else
            {
                Reg_ver = "";
            }
            return Reg_ver;
        }
        /// <summary>
        /// Same lookup as Get_installed_ver_Reg but under HKCU, where Set_installed_CurUSER writes
        /// its copy.
        /// </summary>
        private string Get_installed_ver_Reg_Cur_User(string Desp)
        {
            string Reg_ver = "";
            RegistryKey rk_new = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\DownloadCenter\Sub");
            if (rk_new != null)
            {
                Reg_ver = rk_new.GetValue(Desp, "N/A").ToString();
                Reg_ver = Reg_ver.ToUpper();
                if (Reg_ver.CompareTo("N/A") == 0)
                {
                    Reg_ver = "";
                }
            }
            return Reg_ver;
        }
        /// <summary>
        /// Walks the device list for the first entry with the same hardware ID. A subsystem ID of
        /// "0" accepts the first ID match, while any other value must also equal the entry's SUBID.
        /// Comparisons are exact.
        /// </summary>
        private string Get_installed_ver_pci(string Drv_DID, string Drv_SID, int Num)
        {
            string Reg_ver = "";
            foreach (var Temp in Emun_Device_info)
            {
                if (Drv_DID.CompareTo(Temp.Dev_ID) != 0)
                {
                    continue;
                }
                if (Drv_SID.CompareTo("0") != 0)
                {
                    if (Drv_SID.CompareTo(Temp.SUBID) == 0)
                    {
                        Reg_ver = Temp.Driver;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    Reg_ver = Temp.Driver;
                    break;
                }
            }
            return Reg_ver;
        }
        /// <summary>
        /// Only the listed Num values map to a registry location. Each one reads either a fixed
        /// key's "Version" value or an Uninstall entry's "DisplayVersion", through the 32-bit view.
        /// Every other Num returns "".
        /// </summary>
        private string Get_installed_ver_unstallkey(int Num)
        {
            string Reg_ver = "";
            string Sub_Key_Name = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

            string Install_name = "DisplayVersion";
            switch (Num)
            {
                case 451:
                    Sub_Key_Name = @"SOFTWARE\Wow6432Node\Intel\ME";
                    Install_name = "Version";
                    break;
                case 471:
                    Sub_Key_Name = @"SOFTWARE\Wow6432Node\Intel\ME";
                    Install_name = "Version";
                    break;
                case 475:
                    Sub_Key_Name += "{2318C2B1-4965-11d4-9B18-009027A5CD4F}";
                    break;
                case 474:
                    Sub_Key_Name += "Google Chrome";
                    break;
                case 500:
                    Sub_Key_Name += "{84B981C8-D6E4-473F-8062-63F14F44183E}";
                    break;
                case 527:
                    Sub_Key_Name = @"SOFTWARE\Wow6432Node\Intel\ME";
                    Install_name = "Version";
                    break;
                case 544:
                    Sub_Key_Name = @"SOFTWARE\Wow6432Node\Intel\ME";
                    Install_name = "Version";
                    break;
                default:
                    Sub_Key_Name = "";
                    Reg_ver = "";
                    break;
            }
            if (Sub_Key_Name.Length != 0)
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey RegKey;
                RegKey = rk.OpenSubKey(Sub_Key_Name, RegistryKeyPermissionCheck.ReadSubTree); //这个是选择访问哪一个项
                if (RegKey != null)
                {
                    Reg_ver = (string)RegKey.GetValue(Install_name, "");
                    RegKey.Close();
                }
            }
            return Reg_ver;
        }
        /// <summary>
        /// Uses AP_name as the remote folder and Target_File_name as the file, with no local path.
        /// </summary>
        public int Get_Size(Http_Check_Str Temp_Str)
        {
            return DL_Obj.Get_File_size_VIA_HTTP(Temp_Str.AP_name, Temp_Str.Target_File_name,"");
        }
        /// <summary>
        /// Reads every line of the named file from the Windows folder's IXTELIO_DL_OBJ\new
        /// subfolder into Http_Check_array. It returns 1 when the file exists and -1 otherwise, and
        /// the old rows are kept when the file is absent.
        /// </summary>
        public int Get_XUCD_Info(string File_name)
        {
            string Get_file_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) 
                + "\\IXTELIO_DL_OBJ\\" +"new\\"+ File_name;

            if (File.Exists(Get_file_path) == true)
            {
                Http_Check_array.Clear();
                System.IO.StreamReader Reader = new System.IO.StreamReader(Get_file_path);
                string Row;
                while ((Row = Reader.ReadLine()) != null)
                {
                    Get_URL(Row);

                }
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Needs at least five comma-separated fields, and fewer makes split[3] throw. For
        /// "a,b,c,Tools/,x.exe", AP_name becomes "TOOLS/", Target_File_name "X.EXE" and Http_Url
        /// the server address plus "TOOLS/X.EXE".
        /// </summary>
        private string Get_URL(string Temp_ROW)
        {
            Http_Check_Str Temp_Http_Check_Str;
            Temp_Http_Check_Str = new Http_Check_Str();
            string[] split = Temp_ROW.Split(new Char[] {','});
            Temp_Http_Check_Str.Http_Url = DL_Obj.Default_Server_Addr + split[3].ToUpper() + split[4].ToUpper();
            Temp_Http_Check_Str.AP_name = split[3].ToUpper();
            Temp_Http_Check_Str.Target_File_name = split[4].ToUpper();
            Http_Check_array.Add(Temp_Http_Check_Str);
            return Temp_Http_Check_Str.Http_Url;
        }

        /// <summary>
        /// Lists every present device in all setup classes, which is why the class GUID is empty.
        /// It stops at the first index for which enumeration returns 0.
        /// </summary>
        public int emun_device()
        {

            Emun_Device_info.Clear();
            int Ret_value = -1;
            int Emun_Index = 0;
            Guid ClassGUID = new Guid();
            int hDevInfo;
            SetupAPI.SP_DEVINFO_DATA DeviceInfoData;
            hDevInfo = SetupAPI.SetupDiGetClassDevs(ref ClassGUID, null, null, SetupAPI.ClassDevsFlags.DIGCF_PRESENT | SetupAPI.ClassDevsFlags.DIGCF_ALLCLASSES);
            DeviceInfoData = new SetupAPI.SP_DEVINFO_DATA();
            // The native API requires cbSize to match the structure size before enumeration.
            DeviceInfoData.cbSize = Marshal.SizeOf(DeviceInfoData);
            while (Ret_value != 0)
            {
                Ret_value = SetupAPI.SetupDiEnumDeviceInfo(hDevInfo, Emun_Index, ref DeviceInfoData);
                if (Ret_value == 1)
                {
                    SetupAPI.Device_info_str Temp_device;
                    Temp_device = new SetupAPI.Device_info_str();
                    Temp_device.Driver = Get_Dev_ver(GetRegistryProperty(hDevInfo, ref DeviceInfoData, SetupAPI.RegPropertyType.SPDRP_DRIVER));
                    Temp_device.Dev_ID = GetRegistryProperty(hDevInfo, ref DeviceInfoData, SetupAPI.RegPropertyType.SPDRP_HARDWAREID);
                    Temp_device.DEVICEDESC = GetRegistryProperty(hDevInfo, ref DeviceInfoData, SetupAPI.RegPropertyType.SPDRP_DEVICEDESC);
                    Emun_Device_info.Add(Temp_device);
                }
                Emun_Index++;
            }
            // The count includes the failing index. With three devices, indices 0 to 2 succeed,
            // index 3 returns 0, and 4 is returned.
            return Emun_Index;
        }
        /// <summary>
        /// Reg_driver is the device's driver key under the Class key. Its DriverVersion value is
        /// returned, or "" when the key does not open.
        /// </summary>
        string Get_Dev_ver(string Reg_driver)
        {
            string Temp_Ver = "";
            string Temp_dri = @"SYSTEM\CurrentControlSet\Control\Class\"+ Reg_driver;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(Temp_dri, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.FullControl);
            if (rk != null)
            {
                Temp_Ver=(string)rk.GetValue("DriverVersion", "");
            }

            return Temp_Ver;
        }

        /// <summary>
        /// Reads one device property into a fixed 1024-byte buffer and returns the buffer's string
        /// whether or not the native call succeeded. The byte count it reports is not used.
        /// </summary>
        private unsafe string GetRegistryProperty(int PnPHandle, ref SetupAPI.SP_DEVINFO_DATA DeviceInfoData, SetupAPI.RegPropertyType Property)
        {
            SetupAPI.DATA_BUFFER PropertyValueBuffer = new SetupAPI.DATA_BUFFER();
            Int32 BytesReturned = 0;

            SetupAPI.SetupDiGetDeviceRegistryProperty(PnPHandle,
                                          ref DeviceInfoData,
                                          Property,
                                          null,
                                          ref PropertyValueBuffer,
                                          1024,
                                          ref BytesReturned);

            return PropertyValueBuffer.Buffer;
        }
    }
}
