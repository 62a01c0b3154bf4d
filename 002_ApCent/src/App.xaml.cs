/*
 * Holds the program's shared state as static fields: file paths, user settings, update lists and
 * English default texts. OnStartup allows a single instance through a named mutex, turns file
 * names into full paths under the program folder or the temp folder, and picks a default language
 * from the culture. It then reads the saved settings from the registry and points the language
 * file at the chosen language. The static helpers look up localized text by id in that file, hash
 * files, start programs and write registry values, and the native imports reach INI files and the
 * BIOS DLLs. The instance properties are bound in XAML and raise PropertyChanged through SetText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using brataTec;
using Microsoft.Win32;

namespace ApCent
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// OnStartup points this log at eventlog.txt in the program folder. The helpers below log
        /// their failures here instead of throwing.
        /// </summary>
        public static LogFile eLog = new LogFile("ApCent");
        /// <summary>
        /// Initial() must run before CurrentPath is read, because it is what fills
        /// GVar.CurrentPath.
        /// </summary>
        public static ExpFunc expFunc = new ExpFunc();

        public static int skin_color = 0;   //0:Blue, 1:Orange, 2:Green, 3:Red
        public static int resolution = 0;   //Goffset, digit of the "sz{n}" picture folders
        public static int UpdSchedule = 0;  //0: check at each boot, else UpdateSchedule
        public static int NumOfUpd = 0;     //Amount of selected updates
        public static int selectAp = 0;
        public static int biosIdx = 0;
        public static int iRebootImmediate = 0;
        public static int iBiosUpdated = 0;
        public static int iInstNT = 0;
        public static int iNoDrvUpd = 0;
        public static int iNou = 0;         //number of updates reported by gcupd
        public static int iUpdate = 0;
        public static int iApChecked = 0;
        public static int AutTimeSync = 0;
        public static int AutBLang = 0;
        public static bool bAutoRun = false;
        public static bool bShowUI = false;
        public static bool bSeltevia = false;
        public static bool bUD_Model = false;
        public static bool bGetData = false;
        public static bool bfListXml_InUse = false;
        /// <summary>
        /// Flags that SettingWnd ORs in for each preference the user changed on OK.
        /// </summary>
        public static Gsetting setting = 0;
        public static IntPtr this_wnd = IntPtr.Zero;

        public static string CurrentPath = "";
        /// <summary>
        /// GetTempPath ends with a separator, so OnStartup can append file names by plain
        /// concatenation.
        /// </summary>
        public static string tempFolder = Path.GetTempPath();
        /// <summary>
        /// Only a file name here. OnStartup prepends the program folder to this name and the temp
        /// folder to specialXml and XmlApList, so these fields hold full paths only after startup.
        /// </summary>
        public static string SettingIni = "setting.ini";
        public static string specialXml = "IXTELIOSpecial.xml";
        public static string XmlApList = "fList.xml";
        // The three lists Driver_Lib.Update_Lib writes next to its assembly, which ships in this folder.
        public static string XmlDrvUpdInfo = "Update.xml";
        public static string XmlApUpdInfo = "APUpdate.xml";
        public static string XmlThirdUpdInfo = "Util.xml";
        /// <summary>
        /// These are full paths into the system folder, so the tools are started from there and not
        /// looked up on the search path.
        /// </summary>
        public static string ctrlExe = Environment.SystemDirectory + "\\control.exe";
        public static string netplwiz = Environment.SystemDirectory + "\\netplwiz.exe";
        public static string uacExe = Environment.SystemDirectory + "\\UserAccountControlSettings.exe";
        public static string rundll32 = Environment.SystemDirectory + "\\rundll32.exe";
        /// <summary>
        /// eng_LangXml keeps the English file as a fallback, and multiLangXml is the file
        /// GetMultiLangStr reads. Both are empty until OnStartup sets them.
        /// </summary>
        public static string eng_LangXml = "";
        public static string multiLangXml = "";
        /// <summary>
        /// CurLangId is the language in use, taken from the registry. DefLangId is the language
        /// derived from the culture, which is used when no language is stored.
        /// </summary>
        public static string CurLangId = "eng";
        public static string DefLangId = "eng";
        public static string chipsetType = "";
        public static string modelName = "";
        public static string FlashSize = "0 MB";

        public static List<ApInfo> lstApInfo = new List<ApInfo>();
        public static List<NotifyData> lstNotifyData = new List<NotifyData>();
        public static List<int> lstLv1App = new List<int>();
        public static List<int> lstLv2App = new List<int>();
        public static List<UpdInfo> lstNeedUpd = new List<UpdInfo>();
        public static List<int> lstUpdIdx = new List<int>();

        //strings for text box
        public static string strInfo1 = "Preferences";
        /// <summary>
        /// These are English defaults. GetMultiLangStr(int, ref) replaces one with the localized
        /// text only when data.xml has its id, so any text without an id in the file stays English.
        /// </summary>
        public static string strInfo5 = "OK";
        public static string strInfo52 = "You have successfully updated your computer";
        public static string strInfo57 = "The following updates were not installed";
        public static string strInfo58 = "Update";
        public static string strInfo59 = "Restart";
        public static string strInfo60 = "Finish";
        public static string strInfo61 = "Cancel";
        public static string strInfo62 = "Download ";
        public static string strInfo63 = "Installing";
        public static string strInfo64 = "Fail";
        public static string strInfo65 = "Success";
        public static string strInfo66 = "Done";
        public static string strInfo67 = "You must restart your computer for the updates to take effect.";
        public static string strInfo69 = "Not Installed";
        public static string strInfo70 = "All";
        public static string strInfo71 = "New Utilities";
        public static string strInfo72 = "New BIOS";
        public static string strInfo73 = "New Drivers";
        public static string strInfo75 = "Version";
        public static string strInfo76 = "Overall progress";
        public static string strInfo77 = "Your version is the latest version.";
        public static string strInfo78 = "Unknown";
        public static string strInfo79 = "Size";
        public static string strInfo80 = "Third Party";
        public static string strInfo81 = "Current Version";
        public static string strInfo82 = "It is highly recommended to close all other programs before upgrading your BIOS. Your system will perform an automatic reboot during the process.";
        public static string strInfo83 = "Switch to APP Center";
        public static string strInfo102 = "There is no internet available, please check your network and try again.";
        public static string strInfo108 = "Uninstall";
        public static string strInfo109 = "Exit";
        public static string strInfo110 = "Switch to Live Update";
        public static string strInfo111 = "Hide";
        public static string strInfo113 = "APP";
        public static string strInfo114 = "Windows Settings";
        public static string strInfo115 = "Third Party";
        public static string strInfo135 = "Install";
        public static string strInfo150 = "Check for updates, please wait ...";
        public static string strInfo151 = "Connecting";
        public static string strInfo152 = "Now";
        public static string strInfo153 = "Waiting";
        public static string strInfo154 = "The following is what we found";
        public static string strInfo155 = "Start Update";
        public static string strInfo156 = "Please Select Items";
        public static string strInfo157 = "Downloading update";
        public static string strInfo158 = "Installing downloaded update";
        public static string strInfo159 = "Windows Update";

        /// <summary>
        /// Kept in a field so that the named mutex created in OnStartup stays held while this
        /// instance runs.
        /// </summary>
        private Mutex mutex;
        public event PropertyChangedEventHandler PropertyChanged;

        // Texts bound in XAML and set in code; each raises PropertyChanged when it changes.
        private string _color = "0", tx_ok = "OK", tx_cancel = "Cancel", tx_restart = "Restart", tx_finish = "Finish";
        /// <summary>
        /// Instance initializers copy the static strInfo texts when App is constructed, before
        /// OnStartup runs, so they start in English. OnStartup then assigns Tip_Exit through its
        /// setter to localize it.
        /// </summary>
        private string tip_exit = strInfo109, tip_hidewnd = strInfo111, tip_install = strInfo135, tip_liveupdate = strInfo110;
        private string tip_preferences = strInfo1, tip_switchpage = strInfo110, tip_tabgapp = strInfo113, tip_tabwset = strInfo114;
        private string tip_tabthird = strInfo115, tip_tabupdate = strInfo58, tip_tabnotinst = strInfo69;

        /// <summary>
        /// Carries skin_color as text, "0" to "3", for XAML bindings. OnStartup sets it after
        /// ReadRegData has clamped the value.
        /// </summary>
        public string _Color { get { return _color; } set { SetText(ref _color, value, "_Color"); } }
        public string tx_OK { get { return tx_ok; } set { SetText(ref tx_ok, value, "tx_OK"); } }
        public string tx_Cancel { get { return tx_cancel; } set { SetText(ref tx_cancel, value, "tx_Cancel"); } }
        public string tx_Restart { get { return tx_restart; } set { SetText(ref tx_restart, value, "tx_Restart"); } }
        public string tx_Finish { get { return tx_finish; } set { SetText(ref tx_finish, value, "tx_Finish"); } }
        public string Tip_Exit { get { return tip_exit; } set { SetText(ref tip_exit, value, "Tip_Exit"); } }
        public string Tip_HideWnd { get { return tip_hidewnd; } set { SetText(ref tip_hidewnd, value, "Tip_HideWnd"); } }
        public string Tip_Install { get { return tip_install; } set { SetText(ref tip_install, value, "Tip_Install"); } }
        public string Tip_Liveupdate { get { return tip_liveupdate; } set { SetText(ref tip_liveupdate, value, "Tip_Liveupdate"); } }
        public string Tip_Preferences { get { return tip_preferences; } set { SetText(ref tip_preferences, value, "Tip_Preferences"); } }
        public string Tip_SwitchPage { get { return tip_switchpage; } set { SetText(ref tip_switchpage, value, "Tip_SwitchPage"); } }
        public string Tip_TabGApp { get { return tip_tabgapp; } set { SetText(ref tip_tabgapp, value, "Tip_TabGApp"); } }
        public string Tip_TabWSet { get { return tip_tabwset; } set { SetText(ref tip_tabwset, value, "Tip_TabWSet"); } }
        public string Tip_TabThird { get { return tip_tabthird; } set { SetText(ref tip_tabthird, value, "Tip_TabThird"); } }
        public string Tip_TabUpdate { get { return tip_tabupdate; } set { SetText(ref tip_tabupdate, value, "Tip_TabUpdate"); } }
        public string Tip_TabNotInst { get { return tip_tabnotinst; } set { SetText(ref tip_tabnotinst, value, "Tip_TabNotInst"); } }
        #endregion Properties

        #region API Import
        /// <summary>
        /// These are Win32 INI calls. They take the full path that OnStartup stores in SettingIni.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]  //SETTINGS.INI using.
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// Returns a pointer to an ANSI string, which IsQ87 reads with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("BDR_info.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetFunction")] //Get Interface Func.
        public static extern IntPtr BDRGetFunction(int x, string sVal);
        /// <summary>
        /// Fills bArray with up to BufLen bytes; APP_MSG_BUFSIZE.BUFSIZE_64 is the size defined for
        /// it.
        /// </summary>
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BiosUpdateCheck(byte[] bArray, UInt32 BufLen);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 UpdateBiosByUpdateManager();
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get_Bios_Info([MarshalAs(UnmanagedType.LPArray)] byte[] buf, int bufSize);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte DownloadStatusForUpdateManager();
        /// <summary>
        /// Both values come back through ref, and iStep is read as a BIOSUPD_STATE.
        /// </summary>
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetProgressStatusForAppCenter(ref int iStep, ref int iPrgs);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get_Flash_InfoEx(StringBuilder szFlashType, ref UInt32 flashSize);
        [DllImport("FBIOS.dll")]
        public static extern byte GetBiosExceptionStatus();
        #endregion API Import

        /// <summary>
        /// The order of steps matters. A second instance quits first, then GVar is filled, then
        /// paths are built, then the language and settings are read, and only then is the localized
        /// text pushed into the bindings.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool ret;
            // ret is false when another process already owns "mutex_ApCent". That process is left
            // running, and this one exits with code 0 before any setup.
            mutex = new Mutex(true, "mutex_ApCent", out ret);         //To prevent multiple execution.
            if (!ret)
            {
                Environment.Exit(0);
            }

            // Must come before the next line, which reads the folder that Initial() stores in
            // GVar.
            expFunc.Initial();
            CurrentPath = GVar.CurrentPath;
            eLog.mLogFile = CurrentPath + "eventlog.txt";
            // The path starts with the English file, and eng_LangXml keeps a copy before
            // GetMultiLangXmlFile swaps the language part.
            multiLangXml = CurrentPath + "Lang\\eng\\data.xml";
            eng_LangXml = multiLangXml;
            // Each name gets its folder prefix exactly once here. CurrentPath already ends with a
            // separator.
            SettingIni = CurrentPath + SettingIni;
            specialXml = tempFolder + specialXml;
            XmlApList = tempFolder + XmlApList;
            XmlDrvUpdInfo = CurrentPath + XmlDrvUpdInfo;
            XmlApUpdInfo = CurrentPath + XmlApUpdInfo;
            XmlThirdUpdInfo = CurrentPath + XmlThirdUpdInfo;
            // Must run before ReadRegData, which uses DefLangId as the fallback when no "Lang"
            // value is stored.
            DefLangId = GetDefaultLangId();
            ReadRegData();
            _Color = skin_color.ToString();
            // Switches multiLangXml to the stored language, or back to English when that language
            // has no file.
            GetMultiLangXmlFile(CurLangId);
            // Must follow the language switch above. Otherwise the English text would be read.
            GetMultiLangStr(109, ref strInfo109);
            Tip_Exit = strInfo109;
            // The base call comes last, so windows created on startup find paths, settings and
            // texts already set.
            base.OnStartup(e);
        }

        #region StaticFunc
        /// <summary>
        /// Streams the XML and stops at the first element named "txt" (any case) whose id attribute
        /// matches exactly, then returns its desp text with each literal \n turned into a line
        /// break. For example, &lt;txt id="109" desp="Exit"/&gt; gives "Exit". A missing file, a
        /// read error or no match returns defStr.
        /// </summary>
        public static string GetMultiLangStr(string id, string defStr)
        {
            XmlTextReader reader = new XmlTextReader(multiLangXml);
            string tmpStr = null;

            // External resources such as DTDs are not fetched while reading.
            reader.XmlResolver = null;

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "txt" && reader.GetAttribute("id") == id)
                    {
                        tmpStr = reader.GetAttribute("desp");
                        tmpStr = tmpStr.Replace(@"\n", Environment.NewLine);
                    }
                    // Breaks out of the loop after the first match, so a later duplicate id is
                    // ignored.
                    if (tmpStr != null)
                        break;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                reader.Close();
            }

            return tmpStr ?? defStr;
        }

        /// <summary>
        /// itDesp is left unchanged when nothing matches, so the caller's English default stands.
        /// </summary>
        public static void GetMultiLangStr(int id, ref string itDesp)
        {
            // The numeric id is compared as text, so 109 matches id="109" but not id="0109".
            itDesp = GetMultiLangStr(id.ToString(), itDesp);
        }

        /// <summary>
        /// Swaps the three letters after "Lang\" in the path for lang. For example,
        /// "...\Lang\eng\data.xml" with "cht" becomes "...\Lang\cht\data.xml". Only three
        /// characters are read, which fits the three-letter folder names from GetDefaultLangId. If
        /// the path contains no "Lang", it is left unchanged.
        /// </summary>
        public static void GetMultiLangXmlFile(string lang)
        {
            int idx = -1;
            string curl = "";
            idx = multiLangXml.IndexOf("Lang");
            if (idx == -1)
                return;

            curl = multiLangXml.Substring(idx + 5, 3);
            if (curl != lang)
            {
                multiLangXml = multiLangXml.Replace(curl, lang);
            }

            // If the localized file is missing, the English file read at startup is used.
            if (!File.Exists(multiLangXml))  //If not localize lang, change to eng
            {
                multiLangXml = eng_LangXml;
            }
        }

        /// <summary>
        /// Build strings look like "B16.0318.1": year 2016, March 18, minor build 1.
        /// </summary>
        public static DateTime GetBuildDate(string strDate, ref int minor)
        {
            return ApCent.myUserCtrl.APP_Panel.GetBuildDate(strDate, ref minor);
        }

        /// <summary>
        /// The update pack of a build is named after it: "B16.0318.1" gives "UpdPack_B16.0318.1.exe".
        /// </summary>
        public static string InsertBuildStr(string build)
        {
            // "UpdPack" has seven characters, so index 7 inserts the build name just before
            // ".exe".
            return "UpdPack.exe".Insert(7, "_" + build);
        }

        /// <summary>
        /// Lower-case hex MD5 of the file, or "" when it cannot be read.
        /// </summary>
        public static string CalculateMD5(string filename)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = File.OpenRead(filename))
                {
                    // BitConverter gives text like "D4-1D-..." in upper case. Removing the dashes
                    // and lowering the case leaves 32 hex characters.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex861]: CalculateMD5() fail, " + ex.Message, false);
                return "";
            }
        }

        /// <summary>
        /// Returns -1 when the text is not a number.
        /// </summary>
        public static int StrToInt(string str)
        {
            int val;
            // Text that is too big for an int, such as "99999999999", also gives -1.
            return int.TryParse(str, out val) ? val : -1;
        }

        /// <summary>
        /// Starts the program. The result is its exit code when bWait is set, otherwise 0 once it
        /// has started; -1 when it cannot be started.
        /// </summary>
        public static int LaunchApp(string Exe, string strCmd = "", bool bWait = false)
        {
            int ret = 0;
            Process p = new Process();
            // With UseShellExecute, the shell starts Exe, so a document or a registered program
            // name also works. strCmd is passed as the arguments.
            p.StartInfo = new ProcessStartInfo(Exe, strCmd) { UseShellExecute = true };
            try
            {
                p.Start();
                if (bWait)
                {
                    // Blocks the calling thread until the program ends. If this runs on the UI
                    // thread, the window freezes meanwhile.
                    p.WaitForExit();
                    ret = p.ExitCode;
                }
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex862]: Launch " + Exe + " fail, " + ex.Message, false);
                ret = -1;
            }
            // Releases the Process object's resources. The started program keeps running.
            p.Close();
            return ret;
        }

        /// <summary>
        /// Blocks until the dialog closes. The result is the window's DialogResult: true, false, or
        /// null when it was closed without setting it.
        /// </summary>
        public static bool? CusMsgBox(string msg, IconType icon, BtnType btn)
        {
            return new MessageWnd(icon, msg, btn).ShowDialog();
        }

        /// <summary>
        /// Writes a value under the AppCenter key that MainWindow and 001_AdjustService read.
        /// </summary>
        public static void SetRegValue(string name, object value, RegistryValueKind kind)
        {
            try
            {
                // The key is opened for writing under HKLM, which needs administrator rights. If
                // the key is absent, OpenSubKey returns null and SetValue throws. The exception is
                // caught and logged, and nothing is written.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"Software\Gigabyte\AppCenter", true))
                {
                    rKey.SetValue(name, value, kind);
                }
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex863]: SetRegValue(" + name + ") fail, " + ex.Message, false);
            }
        }

        public static bool CheckInternetConnection()
        {
            return ApCent.MainWindow.CheckInternetConnection();
        }

        public static bool IsQ87()
        {
            string strRet = null;
            try
            {
                // Only the exact text "1" counts as true. Any exception, for example when the DLL
                // cannot be loaded, is logged and gives false.
                strRet = Marshal.PtrToStringAnsi(BDRGetFunction(3, "8C4E8086"));  //Get a String from BDR_Info.dll.
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex324]: IsQ87() thrown a exception, " + ex.Message, true);
            }
            return strRet == "1";
        }

        /// <summary>
        /// The language comes from CurrentCulture, but the Chinese variant comes from the LCID of
        /// CurrentUICulture. Any unlisted language maps to "eng".
        /// </summary>
        private static string GetDefaultLangId()
        {
            int lcid = CultureInfo.CurrentUICulture.LCID;
            switch (CultureInfo.CurrentCulture.ThreeLetterISOLanguageName)
            {
                case "zho":
                    // The four LCIDs listed give "cht", and any other Chinese LCID gives "chs".
                    return (lcid == 0x0404 || lcid == 0x0C04 || lcid == 0x1404 || lcid == 0x1004) ? "cht" : "chs";
                case "rus": return "rus";
                case "jpn": return "jap";
                case "kor": return "kor";
                case "spa": return "spa";
                case "fra": return "fra";
                case "swe": return "swe";
                case "por": return "por";
                case "vie": return "vie";
                case "tur": return "tur";
                case "pol": return "pol";
                case "tha": return "tha";
                // Some folder names differ from the ISO codes: "fas" becomes "per", "jpn" becomes
                // "jap" and "deu" becomes "ger".
                case "fas": return "per";
                case "ara": return "ara";
                case "deu": return "ger";
                case "ind": return "ind";
                case "ita": return "ita";
            }
            return "eng";
        }

        /// <summary>
        /// Reads the settings the Preferences dialog shows, from the key ApplySetting writes.
        /// </summary>
        private static void ReadRegData()
        {
            // Set before the try block, so the language stays at the default when the key is
            // missing or reading fails.
            CurLangId = DefLangId;
            try
            {
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"Software\Gigabyte\AppCenter"))
                {
                    if (rKey != null)
                    {
                        // GetValue returns the given default when a value is missing. A value of
                        // another registry type makes its cast throw. In that case the values read
                        // before it are kept and the rest stay unchanged.
                        CurLangId = (string)rKey.GetValue("Lang", DefLangId);
                        skin_color = (int)rKey.GetValue("Color", 0);
                        bAutoRun = (int)rKey.GetValue("autorun", 0) == 1;
                        AutTimeSync = (int)rKey.GetValue("TimeCorrection", 0);
                        AutBLang = (int)rKey.GetValue("SetBiosLang", 0);
                        iNoDrvUpd = (int)rKey.GetValue("NoDrvUpd", 0);
                        iInstNT = (int)rKey.GetValue("InstNT", 0);
                    }
                }
                // Registry.GetValue returns null when the key itself is missing, so ?? keeps
                // modelName non-null.
                modelName = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", "") ?? "";
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex045]: Read AppCenter settings fail, " + ex.Message, true);
            }
            // Keeps the color in the range 0 to 3, which are the four skins and the indexes of the
            // Preferences color list.
            if (skin_color > 3 || skin_color < 0)
                skin_color = 0;
        }
        #endregion StaticFunc

        /// <summary>
        /// PropertyChanged is raised only on a real change. The name passed in must match the
        /// property name exactly, or bindings will not refresh.
        /// </summary>
        private void SetText(ref string field, string value, string name)
        {
            if (field != value)
            {
                field = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
