/*
 * Sets up the single-instance WPF application and holds the process-wide state the other windows
 * read. OnStartup takes a named mutex, then resolves every relative file path against CurrentPath
 * and the temp folder. It picks a language from the OS culture and the registry, and points
 * multiLangXml at the matching language file. GetMultiLangStr later looks strings up in that file.
 * The static string fields keep their English defaults until a lookup replaces them, and FlashSize
 * is filled in by a background task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using brataTec;
using Microsoft.Win32;

namespace FenroZo
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        #region Properties
        public  static  LogFile eLog = new LogFile("FenroZo");
        public static ExpFunc expFunc = new ExpFunc();
        /// <summary>
        /// Four entries, matching the 0 to 3 range that ReadRegData enforces on skin_color.
        /// </summary>
        public static uint[] iColor = new uint[] { 0xFF006EFF, 0xFFFF6400, 0xFF00C800, 0xFFFF0000 };
        public static  int skin_color = 0;   //0:Blue, 1:Orange, 2:Green, 3:Red
        public static  int bg = 1;  //0:white, 1:black
        public static int NumOfUpd = 0; //Amount of needed updates
        public static int selectAp = 0;
        public static int drv_start_idx = 0; 
        public static int biosIdx = 0;
        public static int iRebootImmediate = 0;     //ver 2.0.4.3 let user select Immediate update or not

        /// <summary>
        /// The relative paths below are prefixed with CurrentPath or the temp folder exactly once,
        /// in OnStartup; before that they hold bare file names.
        /// </summary>
        public static  string CurrentPath = "";
        public static  string tempFolder = System.IO.Path.GetTempPath();
        /// <summary>
        /// Stays "0 MB" until the GetBiosSize task finishes, and for good if that task throws.
        /// </summary>
        public static  string FlashSize = "0 MB";
        public static  string eng_LangXml = "";
        public static  string multiLangXml = "";
        public static  string SetIni = "setting.ini";
        public static string ApCentExe = "ApCent.exe";
        public static  string XmlApList = "fList.xml";                       //Applications info.
        public static  string XmlDrvUpdInfo= @"drvUpd\update.xml";
        public static  string XmlApUpdInfo = @"drvUpd\ApUpdate.xml";  //New get update info from update server
        public static  string XmlThirdUpdInfo = @"drvUpd\Util.xml";
        public static  string CurLangId = ""; //system language
        public static  string DefLangId = "eng";
        public static  bool bCheckOnly = false;  // whether call to this program only check updates
        public static  bool bUpdAp = false;      //Is AppCenter being updated ?            
        public static  List<UpdInfo> lstNeedUpd = new List<UpdInfo>();    //the list contents all updates need
        public static  List<int> lstUpdIdx = new List<int>();       //recode the users select updates index

        //strings for text box
        public static  string strInfo5 = "OK";
        public static  string strInfo52 = "You have successfully updated your computer";
        public static  string strInfo57 = "The following updates were not installed";
        public static  string strInfo59 = "Restart";
        public static  string strInfo60 = "Finish";
        public static  string strInfo61 = "Cancel";
        public static  string strInfo62 = "Download ";
        public static  string strInfo63 = "Installing";
        public static  string strInfo64 = "Fail";
        public static  string strInfo65 = "Success";
        public static  string strInfo66 = "Done";
        public static  string strInfo67 = "You must restart your computer for the updates to take effect.";
        public static  string strInfo68 = "Update";
        public static  string strInfo69 = "Not Installed";
        public static  string strInfo70 = "All";
        public static  string strInfo71 = "New Utilities";
        public static  string strInfo72 = "New BIOS";
        public static  string strInfo73 = "New Drivers";
        public static  string strInfo76 = "Overall progress";
        public static  string strInfo77 = "Your version is the latest version.";
        public static  string strInfo78 = "Unknown";
        public static  string strInfo79 = "Size";
        public static  string strInfo80 = "Third Party";
        public static  string strInfo81 = "Current Version";
        public static  string strInfo82 = "It is highly recommended to close all other programs before upgrading your BIOS. Your system will perform an automatic reboot during the process.";
        public static  string strInfo102 = "There is no internet available, please check your network and try again.";
        public static  string strInfo150 = "Check for updates, please wait ...";

        private string _color = "0";
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so bindings refresh once per
        /// change; OnStartup sets it from skin_color.
        /// </summary>
        public string _Color
        {
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("_Color");
                }
            }
            get
            {
                return _color;
            }
        }

        private string tx_ok = "OK";
        /// <summary>
        /// Same change-only notification pattern as _Color, for a bindable button caption.
        /// </summary>
        public string tx_OK
        {
            set
            {
                if (value != tx_ok)
                {
                    tx_ok = value;
                    OnPropertyChanged("tx_OK");
                }
            }
            get
            {
                return tx_ok;
            }
        }

        private string tx_cancel = "Cancel";
        public string tx_Cancel
        {
            set
            {
                if (value != tx_cancel)
                {
                    tx_cancel = value;
                    OnPropertyChanged("tx_Cancel");
                }
            }
            get
            {
                return tx_cancel;
            }
        }

        private Mutex mutex;

        #endregion Properties

        #region API Import
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]  //SETTINGS.INI using.
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("BDR_info.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetFunction")] //Get Interface Func.
        public static extern IntPtr BDRGetFunction(int x, string sVal);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BiosUpdateCheck(byte[] bArray, UInt32 BufLen);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 UpdateBiosByUpdateManager();
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get_Bios_Info([MarshalAs(UnmanagedType.LPArray)] byte[] buf, int bufSize);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte DownloadStatusForUpdateManager();
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetProgressStatusForAppCenter(ref int iStep, ref int iPrgs);
        [DllImport("FBIOS.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get_Flash_InfoEx(StringBuilder szFlashType, ref UInt32 flashSize);
        [DllImport("FBIOS.dll")]
        public static extern byte GetBiosExceptionStatus();
        #endregion API Import

        /// <summary>
        /// The order of steps matters: CurrentPath must be known before any path is prefixed.
        /// DefLangId must be computed before ReadRegData, which uses it as the registry default.
        /// CurLangId must be read before GetMultiLangXmlFile swaps the language folder.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool bCreatedNew;
            string[] cmdLine = Environment.GetCommandLineArgs();
            // The process owns the named mutex from the start. bCreatedNew is false when another process
            // already holds it. Keeping it in a field holds the reference for the app's lifetime.
            mutex = new Mutex(true, "mutex_ZalvaVel", out bCreatedNew);         //To prevent multiple execution.
            if (!bCreatedNew)
            {
                // A second instance exits at once with code 0, before touching any files or
                // settings.
                Environment.Exit(0);
            }

            expFunc.Initial();
            CurrentPath = GVar.CurrentPath;
            eLog.mLogFile = CurrentPath + "eventlog.txt";
            GetBiosSize();
            multiLangXml = CurrentPath + "Lang\\eng\\data.xml";
            // Captured before any language swap, so it always names the English file and serves as
            // the fallback in GetMultiLangXmlFile.
            eng_LangXml = multiLangXml;

            XmlApList = tempFolder + XmlApList;
            if (File.Exists(XmlApList))   //delete old fList.xml.
            {
                // The delete runs on a background task so startup does not wait on it; a failure
                // is only logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        File.Delete(XmlApList);
                    }
                    catch (Exception e2)
                    {
                        eLog.wrLog("[ex501]: Delete fList.xml fail, " + e2.Message, true);
                    }
                });
            }
            XmlApUpdInfo = CurrentPath + XmlApUpdInfo;
            XmlDrvUpdInfo = CurrentPath + XmlDrvUpdInfo;
            XmlThirdUpdInfo = CurrentPath + XmlThirdUpdInfo;
            ApCentExe = CurrentPath + ApCentExe;
            SetIni = CurrentPath + SetIni;
            DefLangId = GetDefaultLangId();
            ReadRegData();
            _Color = skin_color.ToString();     //for "Skin" checkbox status after language changed.

            GetMultiLangXmlFile(CurLangId);
            // GetCommandLineArgs puts the program path at index 0, so index 1 is the first real
            // argument; only an exact "chk" sets check-only mode.
            if (cmdLine.Length > 1) //under /chk mode, it means never call updating because Class ApCent won't call this program.
            {
                if (cmdLine[1] == "chk")  //Class ApCent will execute with "chk" after first time call FenroZo.
                    bCheckOnly = true;    //Those code just for the case, user starts up FenroZo.exe manually.
            }
            base.OnStartup(e);
        }

        #region StaticFunc
        /// <summary>
        /// Streams the file and stops at the first txt element, with the tag name compared
        /// case-insensitively, whose id attribute equals the number as text. A literal backslash-n
        /// pair in desp becomes a real line break. For example, id 52 matches id="52", and the loop
        /// breaks as soon as desp is set.
        /// </summary>
        public static void GetMultiLangStr(int id, ref string itDesp)
        {
            XmlTextReader reader = new XmlTextReader(multiLangXml);
            // A null resolver stops the reader from fetching external resources such as DTDs
            // referenced by the file.
            reader.XmlResolver = null;
            string desp = null;
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name.ToLower() == "txt"))
                {
                    string strId = reader.GetAttribute("id");
                    if (strId == id.ToString())
                    {
                        desp = reader.GetAttribute("desp");
                        desp = desp.Replace("\\n", Environment.NewLine);
                    }
                }
                if (desp != null) break;
            }
            reader.Close();

            if (desp != null)
                itDesp = desp;
        }

        /// <summary>
        /// Maps the culture's three-letter ISO name to the folder name used under Lang, which does
        /// not always match, as with jpn to jap, deu to ger and fas to per. Any language not listed
        /// gives "eng".
        /// </summary>
        private static string GetDefaultLangId()
        {
            //Get Microsoft Culture Parameters
            CultureInfo clInfo = CultureInfo.CurrentCulture;
            CultureInfo uiInfo = CultureInfo.CurrentUICulture;
            int lcid = uiInfo.LCID;
            string isoName = clInfo.ThreeLetterISOLanguageName;

            switch (isoName)
            {
                case "zho":
                    // Chinese is split by the UI culture's LCID. For example, 0x0404 gives "cht".
                    // Any Chinese LCID not listed, like 0x0804, falls through to "chs".
                    switch (lcid)
                    {
                        case 0x0804:    //zh-CN
                            return "chs";   //简體
                        case 0x0404:    //zh-TW
                        case 0x0C04:    //zh-HK
                        case 0x1404:    //zh-MO
                        case 0x1004:    //zh-SG
                            return "cht";   //繁體
                    }
                    return "chs";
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
                case "fas": return "per";
                case "ara": return "ara";
                case "deu": return "ger"; //德國語
                case "ind": return "ind";
                case "ita": return "ita";
            }
            return "eng";
        }

        /// <summary>
        /// Rewrites the three characters after "Lang\" in place, so it expects a three-letter id.
        /// For example, with lang "chs", "...Lang\eng\data.xml" becomes "...Lang\chs\data.xml". If
        /// that file does not exist, it falls back to the English file. It returns without change
        /// when the path contains no "Lang".
        /// </summary>
        public static void GetMultiLangXmlFile(string lang)
        {
            int idx = -1;
            string curLang = "";
            idx = multiLangXml.IndexOf("Lang");
            if (idx == -1)
                return;

            curLang = multiLangXml.Substring(idx + 5, 3);
            if (curLang != lang)
            {
                multiLangXml = multiLangXml.Remove(idx + 5, 3).Insert(idx + 5, lang);
            }

            if (!File.Exists(multiLangXml))  //If not localize lang, change to eng
            {
                multiLangXml = eng_LangXml;
            }
        }

        /// <summary>
        /// When the key is absent, the language is "eng" regardless of DefLangId and bg keeps its
        /// current value. Any exception resets all three settings to defaults, including a cast
        /// failure when a value is stored with an unexpected registry type.
        /// </summary>
        private static void ReadRegData()
        {
            RegistryKey rKey = Registry.LocalMachine;
            string skey = @"Software\Gigabyte\AppCenter\";
            try
            {
                rKey = rKey.OpenSubKey(skey);
                if (rKey == null)
                {
                    CurLangId = "eng";
                    skin_color = 0;
                    return;
                }
                CurLangId = (string)rKey.GetValue("Lang", DefLangId);
                skin_color = (int)rKey.GetValue("Color", 0);
                bg = (int)rKey.GetValue("Bg",1);  //0:White, 1:Black
                // Values above 3 would index past the end of iColor, so they reset to 0.
                if (skin_color > 3)
                    skin_color = 0;
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex045]: Read LangId or Color fail, " + ex.Message, true);
                CurLangId = DefLangId;  
                skin_color = 0;
                bg = 1;
            }
            finally
            {
                // rKey now refers to the opened subkey, so closing it here releases that handle on
                // every path.
                if (rKey != null)
                {
                    rKey.Close();
                    rKey = null;
                }
            }
        }

        /// <summary>
        /// Returns at once; the size arrives later on a thread-pool thread, so readers may still
        /// see the default value.
        /// </summary>
        private void GetBiosSize()
        {
            Task.Factory.StartNew(() =>
            {
                UInt32 iFlsSz = 0;
                StringBuilder strBuilder = new StringBuilder(256);
                try
                {
                    Get_Flash_InfoEx(strBuilder, ref iFlsSz);     
                    // Integer division by 1 MiB truncates. For example, 16,777,216 bytes gives 16
                    // and 12,000,000 bytes gives 11.
                    iFlsSz = iFlsSz / 0x100000;
                    FlashSize = String.Format("{0} MB", iFlsSz);
                }
                catch (Exception ex)
                {
                    eLog.wrLog("[ex321]: Get_Flash_InfoEx() fail, " + ex.Message, true);
                }
            });
        }

        /// <summary>
        /// True only when the DLL returns exactly the string "1". A null pointer gives a null
        /// string, and any exception, such as the DLL not loading, is logged; both cases yield
        /// false.
        /// </summary>
        public static bool IsQ87()
        {
            string strRet = null;         
            try
            {
                strRet = Marshal.PtrToStringAnsi(BDRGetFunction(3, "8C4E8086") );  //Get a String from BDR_Info.dll.
            }
            catch (Exception ex)
            {
                eLog.wrLog("[ex324]: IsQ87() thrown a exception, " + ex.Message, true);
            }
            return (strRet == "1");
        }
        #endregion StaticFunc

        #region private Func
        /// <summary>
        /// Copies nothing and checks for subscribers first, so raising with no listeners is
        /// harmless.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if(PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion private Func
    }
}
