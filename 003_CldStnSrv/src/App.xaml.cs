/*
 * Starts the application as a single instance, keeps app-wide shared state in static fields, and
 * looks up localized strings. OnStartup first takes a named mutex and exits if another copy
 * already holds it. It then sets the log path, picks a default language code from the system
 * culture, and points multiLangXml at the English data file. GetMultiLangXmlFile later swaps the
 * language folder in that path, and GetMultiLangStr reads strings from whichever file it names.
 * The instance properties raise PropertyChanged only when their value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using brataTec;
using System.Xml;
using System.Globalization;
using System.IO;

namespace CldStnSrv
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged; //必须實現 INotifyPropertyChanged 接口

        /// <summary>
        /// Backing fields for the notifying properties below; each setter compares against these
        /// before raising PropertyChanged.
        /// </summary>
        private string _color = "";
        private string _bgcolor = "0";
        private string _lang = "eng";
        private string tx_ok = "OK";
        private string tx_cancel = "Cancel";
        public static LogFile eLog = new LogFile("CldStnSrv");
        public static ExpFunc expFunc = new ExpFunc();

        /// <summary>
        /// ARGB colour values, one per skin; their order matches the colour comment.
        /// </summary>
        public static uint[] iColor = { 0xff006eff, 0xffff6600, 0xff00c800, 0xffff0000 };  // 蓝、橙、绿、红
        public static int Service = 0;
        /// <summary>
        /// skin_color selects the Images/colorN folder used by ucApBtn, and bg indexes the
        /// two-entry background table in MessageWnd, so bg must stay 0 or 1.
        /// </summary>
        public static int skin_color = 0, bg = 1;

        /// <summary>
        /// DefLangId is filled once at startup from the system culture; CurLangId follows every
        /// assignment to the Lang property.
        /// </summary>
        public static string DefLangId = "", CurLangId = "";
        /// <summary>
        /// eng_LangXml keeps the English file path as a fallback; multiLangXml is the file
        /// GetMultiLangStr actually reads.
        /// </summary>
        public static string eng_LangXml = "", multiLangXml = "";
        public static ACTPage actPage = ACTPage.P_HC;

        public static List<APStatus> lstAPS = new List<APStatus>();

        /// <summary>
        /// Held in a field so the mutex reference outlives OnStartup for as long as the App object
        /// lives.
        /// </summary>
        private Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool bCreateNew = false;

            // 初始化Mutex, 判断之前是否已经创建过Mutex
            mutex = new Mutex(true, "mutex_CldStnSrv", out bCreateNew);
            // bCreateNew is false when another process already created a mutex with this name, so
            // this second instance shuts down before any initialization runs.
            if (!bCreateNew)   // 已经存在MyProgram. exe, 退出
            {
                Current.Shutdown(0);
                return;
            }

            // 加载硬件类库
            expFunc.Initial();
            eLog.mLogFile = GVar.CurrentPath + "eventlog.txt";

            DefLangId = GetDefaultLangId();
            multiLangXml = GVar.CurrentPath + @"Lang\eng\data.xml";
            // Both paths start equal; only multiLangXml is rewritten when the language changes.
            eng_LangXml = multiLangXml;

            eLog.wrLog("OnStartup end", true);
        }

        // 属性變更時的通知
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public string fgColor
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("fgColor");
                }
            }
        }

        public string bgColor
        {
            get { return _bgcolor; }
            set
            {
                if (_bgcolor != value)
                {
                    _bgcolor = value;
                    OnPropertyChanged("bgColor");
                }
            }
        }

        public string Lang
        {
            get { return _lang; }
            set
            {
                // CurLangId is updated on every assignment, even a repeated one; only the change
                // notification depends on the value actually differing.
                CurLangId = value;
                if (_lang != value)
                {
                    _lang = value;
                    OnPropertyChanged("Lang");
                }
            }
        }

        public string tx_OK
        {
            get { return tx_ok; }
            set
            {
                if (value != tx_ok)
                {
                    tx_ok = value;
                    OnPropertyChanged("tx_OK");
                }
            }
        }

        public string tx_Cancel
        {
            get { return tx_cancel; }
            set
            {
                if (value != tx_cancel)
                {
                    tx_cancel = value;
                    OnPropertyChanged("tx_Cancel");
                }
            }
        }

        /// <summary>
        /// Streams through the current language file and returns the desp attribute of the first
        /// txt element whose id matches. For example, id 5 matches an element with id "5". Literal
        /// \n sequences become real line breaks. If the file is missing, no element matches, or any
        /// read step throws, the exception is swallowed and defStr is returned.
        /// </summary>
        public static string GetMultiLangStr(int id, string defStr)
        {
            XmlTextReader reader = new XmlTextReader(multiLangXml);
            string sDesp = null;

            // With no resolver, external references in the XML are not fetched.
            reader.XmlResolver = null;

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.ToLower() == "txt")
                            {
                                string sId;

                                sId = reader.GetAttribute("id");

                                if (sId == id.ToString())
                                {
                                    sDesp = reader.GetAttribute("desp");
                                    sDesp = sDesp.Replace(@"\n", Environment.NewLine);
                                }
                            }
                            break;
                    }
                    // Stops reading as soon as a match is found, so later duplicates of the same
                    // id are ignored.
                    if (sDesp != null)
                        break;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            if (sDesp == null)
                sDesp = defStr;

            return sDesp;
        }


        /// <summary>
        /// Replaces the three characters after the last "Lang" folder with the requested code. For
        /// example, ...\Lang\eng\data.xml becomes ...\Lang\chs\data.xml for "chs". The language
        /// code is assumed to be exactly three letters.
        /// </summary>
        public static void GetMultiLangXmlFile(string lang)
        {
            int i = -1;
            string curLang = "";

            i = multiLangXml.LastIndexOf("Lang");
            if (i == -1)
                return;

            curLang = multiLangXml.Substring(i + 5, 3);

            if (curLang != lang)
                multiLangXml = multiLangXml.Substring(0, i + 5) + lang + multiLangXml.Substring(i + 8);

            // 没有语言档案则用英文档案
            if (File.Exists(multiLangXml) == false)
            {
                // If the file for that language does not exist, the English file is used instead.
                multiLangXml = eng_LangXml;
            }
        }

        /// <summary>
        /// Maps the culture's three-letter ISO language name to the folder codes used under Lang.
        /// The language comes from CurrentCulture, but the Chinese variant is chosen from the
        /// CurrentUICulture LCID. The four listed LCIDs give "cht", and any other Chinese LCID
        /// gives "chs". Unlisted languages fall back to "eng".
        /// </summary>
        private string GetDefaultLangId()
        {
            CultureInfo curCulture = System.Globalization.CultureInfo.CurrentCulture;
            int lCode = CultureInfo.CurrentUICulture.LCID;

            string lName = curCulture.ThreeLetterISOLanguageName;

            switch (lName)
            {
                case "zho":
                    switch (lCode)
                    {
                        case 2052:  // CHS
                            return "chs";

                        case 1028:
                        case 3076:
                        case 4100:
                        case 5124:  // CHT
                            return "cht";

                        default:
                            return "chs";
                    }

                case "rus":
                    return "rus";

                case "jpn":
                    return "jap";

                case "kor":
                    return "kor";

                case "spa":
                    return "spa";

                case "fra":
                    return "fra";

                case "swe":
                    return "swe";

                case "por":
                    return "por";

                case "vie":
                    return "vie";

                case "tur":
                    return "tur";

                case "pol":
                    return "pol";

                case "tha":
                    return "tha";

                case "fas":
                    return "per";

                case "ara":
                    return "ara";

                case "deu":
                    return "ger";

                case "ind":
                    return "ind";

                case "ita":
                    return "ita";

                default:
                    return "eng";
            }
        }
    }

    /// <summary>
    /// Per-application entry with its type, display state, auto-run flag and launch command.
    /// </summary>
    public struct APStatus
    {
        // 以下是原有Snap.cs中定义的应用程序参数
        public int iAPType;
        public bool bEnable;            // 表示应用程序的显示样式( Color 或 Gray)
        public bool bRunOnNextReboot;   // 下次服务器重启时，是否自动运行
        public string ExeFullPath;          // 应用程序的完整路径
        public string ExeArg;               // 应用程序的命令行参数

        // 指定初始值的构造函数
        public APStatus(int iType, bool bIsEnable, bool bAutoRun, string exeFullPath, string exeArg)
        {
            iAPType = iType;
            bEnable = bIsEnable;            // 图标灰化显示
            bRunOnNextReboot = bAutoRun;
            ExeFullPath = exeFullPath;
            ExeArg = exeArg;
        }

        // 获得应用程序的可执行文件名，比如 c:\\app\\app.exe ==> app
        public string GetExeName()
        {
            int i = 0, j = 0;

            i = ExeFullPath.LastIndexOf("\\");
            j = ExeFullPath.LastIndexOf(".");

            if (i != -1 && j != -1)
                return ExeFullPath.Substring(i + 1, j - i - 1).ToLower();
            else
                return null;
        }
    }
}
