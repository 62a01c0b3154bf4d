/*
 * Hosts a window that lets the user start, stop and mark for start-on-reboot a set of helper
 * programs whose paths and types are listed under a registry key in HKEY_LOCAL_MACHINE. The
 * constructor loads that list into App.lstAPS and the saved Service bit mask, then reads colour
 * and language. Window_Loaded starts WMI watchers on those registry values and a two-second
 * DispatcherTimer that keeps each entry's bEnable in step with whether its process runs. Check
 * boxes and page buttons drive OnOffFunc, SetRunOnRebootFlag and ShowPage. The shared flag
 * bSetIsChecked lets code change a check box without its Checked or Unchecked handler acting on
 * that change.
 */
using brataTec;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Management;          //for watcher
using CldStnSrv.usercontrol;

namespace CldStnSrv
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Share folder path read from the SFolder value of the homecloud subkey in ReadRegData; it
        /// stays null when that subkey or value is absent.
        /// </summary>
        private string HC_Sharefoler;                   //for Home Cloud
        /// <summary>
        /// Set when the left button goes down on img_Close; img_MouseLeftButtonUp shuts down only
        /// if it is set, so the press must start on the close image.
        /// </summary>
        private bool bClosePressed = false;
        /// <summary>
        /// Same role for img_Min; it is cleared again when the window is minimised.
        /// </summary>
        private bool bMinPressed = false;
        /// <summary>
        /// One-shot guard: set just before code changes a check box's IsChecked, so the next
        /// Checked or Unchecked event is swallowed by HandleCheck or HandleUnchecked, which clear
        /// it, instead of starting, stopping or toggling a program.
        /// </summary>
        private bool bSetIsChecked = false;
        /// <summary>
        /// Grey brush built in the constructor from 0xff7d7d7d.
        /// </summary>
        private Brush gbrush;
        /// <summary>
        /// Name of the ucApBtn that last got a left button down; apbtn_MouseLButtonUp acts only
        /// when the button released over has the same name.
        /// </summary>
        private string dwnBtn = "";

        /// <summary>
        /// Polls process state every two seconds once Window_Loaded starts it; OnOffFunc stops and
        /// restarts it around its work. Being a DispatcherTimer, its Tick runs on the UI thread, so
        /// the handler sets controls directly.
        /// </summary>
        private DispatcherTimer ChkApTimer = new DispatcherTimer();
        
        //for i18n strinfo
        private string strInfo1 = "Always run on next reboot";
        private string strInfo2 = "Lost registry data, program will be terminated.";
        private string strInfo3 = "Enable function fail.";
        private string strInfo4 = "Can not find *.exe file";
        private string strInfo8 = "Remote OC Function";
        private string strInfo10 = "Zentrix Remote Function";
        private string strInfo12 = "Home Cloud Function";
        /// <summary>
        /// Texts 50 to 54 are the intro-panel descriptions picked per page by GetIntroStr and
        /// ShowPage; the digits in each field name are the id passed with it to
        /// App.GetMultiLangStr.
        /// </summary>
        private string strInfo50 = "Remote OC allows users to remotely control their desktop PC with a powerful suite of software functions that include overclocking and \r\n                                system tweaking, system monitoring plus the ability to also remotely power down the PC when needed. EasyTune Touch also offers a unique \r\n                                Quick Boost function with three preset overclocking configurations that offer hassle-free performance enhancement at the touch of a button.";
        private string strInfo51 = "Zentrix Remote turns your Android mobile device into a handy, easy-to-use remote control. It allows you to take complete control of your \r\n                            desktop PC remotely, using your mobile device to control mouse and keyboard functions from across the room. It connects to your PC via WiFi \r\n                            or Bluetooth, offering simple and convenient interaction with your PC from the comfort of your sofa.";
        private string strInfo52 = "Auto Green makes system automatically suspended if paired Bluetooth phone away  from Bluetooth range (10M)";
        private string strInfo53 = "HotSpot utility allows desktop's Internet connection share to other devices like tablet, or smart phone. This utility is based on WiFi HotSpot \r\n                            technology and it requires WiFi card and useable Internet connection.";
        private string strInfo54 = "Home cloud allows your portable devices (Android phone/iPhone) access files in your home PC via wireless or 3G network. Note: Your  portable \r\n                            devices (Android phone/iPhone) must have appropiate APPs installed.";
        private string strInfo55 = "This computer does not support this feature.";

        /// <summary>
        /// Order matters: InitializeComponent must create the controls before RegGetValue touches
        /// them, and ReadRegData must fill App.lstAPS before GetRegSettingData can mark entries as
        /// run-on-reboot. The Lang read calls ChgTextLang, which also relabels ucHomeCloud and
        /// ucHotSpot.
        /// </summary>
        public MainWindow()
        {

            InitializeComponent();

            SetIco();

            gbrush = GetColorBrush(0xff7d7d7d);

            // Ends the process if the list key has no subkeys, so nothing after this line runs
            // without a list.
            ReadRegData();                  // Read AP's info from registry

            GetRegSettingData();            // Read User's last setting

            // fgColor redraws only when the stored value differs from App.fgColor; Lang reloads
            // the text file and relabels on each call; bgColor only updates App.bg and
            // App.bgColor.
            RegGetValue("fgColor");         // Read Color
            RegGetValue("Lang");            // Read Lang
            RegGetValue("bgColor");         // Read background Color

            ucHomeCloud.Ini_Acc_Control();          // for Home Cloud
            ucHotSpot.Ini_UI();                     // for HotSpot
        }

        /// <summary>
        /// Runs after the controls exist. Watchers come first so a change during the rest of
        /// loading is still caught; GetRobStatus then ticks the run-on-reboot boxes from
        /// App.Service and ChkApRunning ticks the enable boxes of programs already running, before
        /// the timer starts repeating that check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mntColorChange();             // Monitoring is triggered if color change
            mntLangChange();
            mntBgColorChange();

            GetRobStatus();         // Get "Run on Reboot" check flag value
            ChkApRunning();         //Get "ON/OFF" status

            // Home Cloud is the page shown at start, so its button is marked selected and its text
            // fills the intro panel.
            btnHC.bIsSelected = true;

            ucIntro.Introduction = App.GetMultiLangStr(54, strInfo54);

            //Set timer to run periodically
            ChkApTimer.Tick += new EventHandler(ChkApTimer_handler);
            // TimeSpan(0, 0, 2) is hours, minutes, seconds: a two-second period.
            ChkApTimer.Interval = new TimeSpan(0, 0, 2);
            ChkApTimer.Start();

        }

        /// <summary>
        /// Loads the window icon from the skin folder for App.skin_color; for skin_color 2 the URI
        /// ends in Images/color2/icon.ico. A missing resource is logged and the previous icon
        /// stays.
        /// </summary>
        private void SetIco()
        {
            try
            {
                string uirs = "";
                uirs = string.Format("pack://application:,,,/Images/color{0}/icon.ico", App.skin_color);
                Icon = new BitmapImage(new Uri(uirs));
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex80]: Init ico fail, " + ex.Message, true);
            }
        }

        // Call back function: Color change handler
        private void mntColorChange()
        {
            try
            {
                // WMI raises RegistryValueChangeEvent in the root\default namespace when the Color
                // value under this key changes. Backslashes in the key path are doubled because
                // WQL string literals use backslash as an escape.
                WqlEventQuery qery = new WqlEventQuery(
                    @"SELECT * FROM RegistryValueChangeEvent WHERE " +
                    @"Hive = 'HKEY_LOCAL_MACHINE'AND " +
                    @"KeyPath = 'SOFTWARE\\GIGABYTE\\AppCenter' AND " +
                    @"ValueName='Color'"
                );

                // The watcher is held only by this local and its event subscription. EventArrived
                // fires on a worker thread, which is why RegGetValue marshals UI work onto the
                // Dispatcher. A failure to start is logged, and the colour is then read only at
                // start.
                ManagementEventWatcher watcher = new ManagementEventWatcher(new ManagementScope(@"root\default"), qery);
                watcher.EventArrived += new EventArrivedEventHandler(ColorChangedHandleEvent);
                watcher.Start();
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex14]: " + ex.Message, true);
            }
        }

        // Fired when background color change
        private void mntBgColorChange()
        {
            try
            {
                // Same watch as mntColorChange, but for the Bg value.
                WqlEventQuery qery = new WqlEventQuery(
                    @"SELECT * FROM RegistryValueChangeEvent WHERE " +
                    @"Hive = 'HKEY_LOCAL_MACHINE'AND " +
                    @"KeyPath = 'SOFTWARE\\GIGABYTE\\AppCenter' AND " +
                    @"ValueName='Bg'"
                );

                ManagementEventWatcher watcher = new ManagementEventWatcher(new ManagementScope(@"root\default"), qery);
                watcher.EventArrived += new EventArrivedEventHandler(bgColorChangedHandleEvent);
                watcher.Start();
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex174]: " + ex.Message, true);
            }
        }

        // Call back function: Language change handler
        private void mntLangChange()
        {
            try
            {
                // Same watch as mntColorChange, but for the Lang value.
                WqlEventQuery qery = new WqlEventQuery(
                    @"SELECT * FROM RegistryValueChangeEvent WHERE " +
                    @"Hive = 'HKEY_LOCAL_MACHINE'AND " +
                    @"KeyPath = 'SOFTWARE\\GIGABYTE\\AppCenter' AND " +
                    @"ValueName='Lang'"
                );

                ManagementEventWatcher watcher = new ManagementEventWatcher(new ManagementScope(@"root\default"), qery);
                watcher.EventArrived += new EventArrivedEventHandler(LangChangedHandleEvent);
                watcher.Start();
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex1]: " + ex.Message, true);
            }
        }
        //]]

        private void LangChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            // Called on a WMI worker thread; RegGetValue re-reads the value and invokes the UI
            // update on the Dispatcher.
            RegGetValue("Lang");
        }

        private void ColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("fgColor");
        }

        private void bgColorChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegGetValue("bgColor");
        }

        /// <summary>
        /// Mirrors the saved Service bit mask onto the run-on-reboot check boxes. The outer loop
        /// walks single bits 1, 2, 4, and so on up to the AutoGreen value. For each set bit,
        /// entries whose iAPType equals that bit get bRunOnNextReboot set. Example: Service 5
        /// covers the types whose values are 1 and 4.
        /// </summary>
        private void GetRobStatus()
        {
            // A zero mask has no bits to mirror.
            if (App.Service == 0)
                return;

            for (int i = 1; i <= (int)APType.AutoGreen; i *= 2)
            {
                if ((App.Service & i) != 0)
                {
                    // Every entry of the type is updated, not just the first one found.
                    for (int j = 0; j < App.lstAPS.Count; j++)
                    {
                        APStatus aps = new APStatus();
                        aps = App.lstAPS[j];
                        if (aps.iAPType == i)
                        {
                            // bSetIsChecked is raised so the Checked event from ticking the box
                            // below is swallowed by HandleCheck instead of toggling the bit back.
                            bSetIsChecked = true;
                            aps.bRunOnNextReboot = true;

                            bSetIsChecked = true;
                            switch (i)
                            {
                                case (int)APType.HomeCloud:
                                    chkbx_hc_rob.IsChecked = true;
                                    break;

                                case (int)APType.RC:
                                    chkbx_rc_rob.IsChecked = true;
                                    break;

                                case (int)APType.RO:
                                    chkbx_ro_rob.IsChecked = true;
                                    break;

                                case (int)APType.HotSpot:
                                    bSetIsChecked = false;      // no checkbox here, so no event clears it
                                    break;

                                case (int)APType.AutoGreen:
                                    // AutoGreen also has no check box here, so the flag is cleared
                                    // the same way.
                                    bSetIsChecked = false;
                                    break;

                                default:
                                    break;
                            }
                            // The changed entry is stored back at index j.
                            App.lstAPS[j] = aps;
                        }
                    }
                }
            }
        }
        //]]

        /// <summary>
        /// Routine to check if AP is running or not
        /// </summary>
        private void ChkApRunning()
        {
            // Startup pass that matches each entry's bEnable to whether its process runs, updating
            // boxes and buttons through SetEnableStatus only when the two differ.
            for (int i = 0; i < App.lstAPS.Count; i++)
            {
                APStatus apStatus = new APStatus();
                string proc_str = "";
                apStatus = App.lstAPS[i];
                proc_str = apStatus.GetExeName();
                if (proc_str != null)
                {
                    // Compared in lower case, so any casing of this name is skipped.
                    if (proc_str.ToLower() == "autogreenbg")		//don't care this Ap
                        continue;
                    bool _bEnable = ProcRunning(proc_str);
                    if (_bEnable != apStatus.bEnable)
                    {
                        SetEnableStatus(_bEnable, ref apStatus);
                        // Stored back only when SetEnableStatus was called.
                        App.lstAPS[i] = apStatus;
                    }
                }
            }
        }
        //]]

        private bool ProcRunning(string proc_name)
        {
            // GetProcessesByName matches the process name without path or .exe extension and
            // returns an empty array when none runs.
            Process[] Processes = Process.GetProcessesByName(proc_name);


            if (Processes.Length > 0)
                return true;

            return false;
        }


        /// <summary>
        /// Records _bEnable in rAps and, when it differs from the old bEnable, shows it on the UI.
        /// Turning on ticks the enable box of HomeCloud, RC or RO under bSetIsChecked and marks its
        /// button as resident; turning off clears the box. HotSpot and AutoGreen get no UI change
        /// here. The caller stores rAps back into App.lstAPS.
        /// </summary>
        private void SetEnableStatus(bool _bEnable, ref APStatus rAps)
        {
            if (_bEnable)
            {
                if (rAps.bEnable == false)
                {
                    switch (rAps.iAPType)
                    {
                        case (int)APType.AutoGreen:
                            break;

                        case (int)APType.HotSpot:
                            break;
                        case (int)APType.HomeCloud:
                            bSetIsChecked = true;
                            chkbx_hc_en.IsChecked = true;

                            btnHC.bResideNow = true;
                            break;

                        case (int)APType.RC:
                            bSetIsChecked = true;
                            chkbx_rc_en.IsChecked = true;

                            btnRC.bResideNow = true;
                            break;

                        case (int)APType.RO:
                            bSetIsChecked = true;
                            chkbx_ro_en.IsChecked = true;
                            btnRO.bResideNow = true;
                            break;

                        default:
                            break;
                    }
                }
            }
            else
            {
                if (rAps.bEnable == true)
                {
                    switch (rAps.iAPType)
                    {
                        case (int)APType.AutoGreen:
                            break;

                        case (int)APType.HotSpot:
                            break;

                        case (int)APType.HomeCloud:
                            chkbx_hc_en.IsChecked = false;
                            break;

                        case (int)APType.RC:
                            chkbx_rc_en.IsChecked = false;
                            break;

                        case (int)APType.RO:
                            chkbx_ro_en.IsChecked = false;
                            break;

                        default:
                            break;
                    }
                }
            }
            // Set last, after the old value has chosen the branch above.
            rAps.bEnable = _bEnable;
        }

        //]]

        /// <summary>
        /// Convert Color value to Brush format
        /// </summary>
        /// <param name="iColor">Color value, like ff1e90ff</param>
        private Brush GetColorBrush(UInt32 iColor)
        {
            // Formats the value as lower-case hex, prefixes '#' and lets BrushConverter parse it
            // as a colour. Example: 0xff7d7d7d becomes "#ff7d7d7d", a grey with alpha ff. Hex
            // formatting writes no leading zeros, so the digit count follows the value.
            string sColor = iColor.ToString("x");
            BrushConverter bc = new BrushConverter();
            sColor = sColor.Insert(0, "#");

            return (bc.ConvertFrom(sColor)) as Brush;
        }
        // End Function       

        private void ChgTextLang()
        {

            string sInfo = App.GetMultiLangStr(1, strInfo1);
            // The three run-on-reboot boxes share one label through chained assignment.
            chkbx_hc_rob.Content = chkbx_rc_rob.Content
                = chkbx_ro_rob.Content = sInfo;

            // Each call pairs a text id with the English field kept in this class.
            chkbx_hc_en.Content = App.GetMultiLangStr(12, strInfo12);
            chkbx_rc_en.Content = App.GetMultiLangStr(10, strInfo10);
            chkbx_ro_en.Content = App.GetMultiLangStr(8, strInfo8);

            // Refreshes the intro panel for the current App.actPage, since its text was set in the
            // previous language.
            GetIntroStr();              // Load String of 'Intro' Window

            ucHomeCloud.LoadLanguage();     // Change language of user control
            ucHotSpot.LoadLanguage();

        }

        // For Auto Green 
        private void ChgAutGrnBgColor()
        {
        }

        
        /// <summary>
        /// Reapplies the skin after App.skin_color changes: icon, title image for the current page,
        /// button dot colours and the two user controls. RegGetValue calls it on the UI thread.
        /// </summary>
        private void UpdateUI()
        {
            SetIco();

            GetTitlePic();

            ReloadDotColor();

            ucHomeCloud.Set_Color();
            ucHotSpot.Set_Color();
        }

        /// <summary>
        /// 依語系Load Introduction字串
        /// </summary>
        private void GetIntroStr()
        {
            // P_AG gets its own text here although ShowPage sets none for it; a page outside these
            // five leaves the intro unchanged.
            switch (App.actPage)
            {
                case ACTPage.P_AG:
                    ucIntro.Introduction = App.GetMultiLangStr(52, strInfo52);
                    break;

                case ACTPage.P_HC:
                    ucIntro.Introduction = App.GetMultiLangStr(54, strInfo54);
                    break;

                case ACTPage.P_HS:
                    ucIntro.Introduction = App.GetMultiLangStr(53, strInfo53);
                    break;

                case ACTPage.P_RC:
                    ucIntro.Introduction = App.GetMultiLangStr(51, strInfo51);
                    break;

                case ACTPage.P_RO:
                    ucIntro.Introduction = App.GetMultiLangStr(50, strInfo50);
                    break;
            }
        }


        /// <summary>
        /// 當Color改變後，重新載入Button圖示、文字選單等配色
        /// </summary>
        private void ReloadDotColor()
        {
            // Each page button reloads its own colours from the current skin.
            btnHC.ReloadPointColor();
            btnHS.ReloadPointColor();
            btnRC.ReloadPointColor();
            btnRO.ReloadPointColor();
        }

        // 依使用者選擇的Color，改變Title bar之圖示
        private void GetTitlePic()
        {
            // Picks the title image and highlights the page button for App.actPage. For P_AG or
            // any other page titlePic stays null and the old image is kept; a failed load also
            // yields null through LoadImg.
            BitmapImage titlePic = null;

            switch (App.actPage)
            {
                case ACTPage.P_HC:
                    titlePic = LoadImg(new Uri(string.Format("pack://application:,,,/Images/color{0}/bHC.png", App.skin_color)));
                    // Keeps the button of the shown page in its hover look.
                    btnHC.MouseOnState(true);
                    break;

                case ACTPage.P_HS:
                    titlePic = LoadImg(new Uri(string.Format("pack://application:,,,/Images/color{0}/bHS.png", App.skin_color)));
                    btnHS.MouseOnState(true);
                    break;

                case ACTPage.P_RC:
                    titlePic = LoadImg(new Uri(string.Format("pack://application:,,,/Images/color{0}/bRC.png", App.skin_color)));
                    btnRC.MouseOnState(true);
                    break;

                case ACTPage.P_RO:
                    titlePic = LoadImg(new Uri(string.Format("pack://application:,,,/Images/color{0}/bRO.png", App.skin_color)));
                    btnRO.MouseOnState(true);
                    break;
            }

            if (titlePic != null)
            {
                img_Title.Source = titlePic;
            }
        }
        //]]

        private BitmapImage LoadImg(System.Uri uri)
        {
            // Returns null instead of throwing when the URI cannot be loaded; the error is logged.
            BitmapImage img = null;
            try
            {
                img = new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex118]: GetPic() fail, " + ex.Message, true);
            }
            return img;
        }

        // Get Color or Lang from registry, and triger setting
        private void RegGetValue(string vName)
        {
            // Reads one of fgColor, Lang or bgColor from the key at ROOT_KEY_PATH and applies it.
            // Called from the constructor on the UI thread and from the WMI handlers on worker
            // threads, so UI work goes through Dispatcher.Invoke when CheckAccess is false. Key is
            // replaced by the opened subkey, so the finally closes only that subkey, and nothing
            // when OpenSubKey returned null.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
            const string ROOT_KEY_PATH = @"Software\Gigabyte\AppCenter";
            int iColor = 0;

            try
            {
                Key = Key.OpenSubKey(ROOT_KEY_PATH);

                if (Key != null)
                {
                    switch (vName)
                    {
                        case "fgColor":
                            // The cast expects a DWORD value; any other type throws and is logged
                            // below. Example: with Color 2 and App.fgColor "1", skin_color becomes
                            // 2 and UpdateUI reloads images from the color2 folders; with Color 1
                            // nothing else happens.
                            iColor = (int)Key.GetValue("Color", 0);
                            if (((App)System.Windows.Application.Current).fgColor != iColor.ToString()) 	//no change, return
                            {
                                App.skin_color = iColor;
                                ((App)System.Windows.Application.Current).fgColor = iColor.ToString();

                                if (this.Dispatcher.CheckAccess() == true)
                                {                                   // User interface thread
                                    UpdateUI();
                                }
                                else
                                {                                   // other thread
                                    // Invoke blocks the WMI thread until the UI thread has run
                                    // UpdateUI.
                                    this.Dispatcher.Invoke(
                                        new Action(UpdateUI));

                                }
                            }
                            break;

                        case "Lang":
                            ((App)System.Windows.Application.Current).Lang = (string)Key.GetValue("Lang", "eng");
                            // A missing Lang value yields "eng". The text file is loaded on the
                            // calling thread, and only the relabelling is marshalled to the UI
                            // thread.
                            App.GetMultiLangXmlFile(((App)System.Windows.Application.Current).Lang);
                            if (this.Dispatcher.CheckAccess() == true)
                            {
                                ChgTextLang();
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                    new Action(ChgTextLang));
                            }
                            break;

                        case "bgColor":
                            // A missing Bg value yields 1. Only App.bg and App.bgColor change; no
                            // UI is refreshed here.
                            App.bg = (int)Key.GetValue("Bg", 1);
                            if (((App)System.Windows.Application.Current).bgColor != App.bg.ToString())
                            {
                                ((App)System.Windows.Application.Current).bgColor = App.bg.ToString();
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // Without the key, defaults go straight into App: colour "0", the default
                    // language id and background "1"; no UI update runs.
                    switch (vName)
                    {
                        case "Color":
                            ((App)System.Windows.Application.Current).fgColor = "0";
                            break;

                        case "Lang":
                            ((App)System.Windows.Application.Current).Lang = App.DefLangId;
                            break;

                        case "bgColor":
                            ((App)System.Windows.Application.Current).bgColor = "1";
                            break;

                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex50]: Read Color or Lang fail, " + ex.Message, true);
            }
            finally
            {
                if (Key != null)
                    Key.Close();
            }
        }
        // End Function

        private void GetRegSettingData()
        {
            // Loads the Service bit mask, one bit per program type, into App.Service and sets
            // bRunOnNextReboot on the first App.lstAPS entry of each set type. It must run after
            // ReadRegData. A missing key leaves App.Service unchanged; a non-DWORD Service value
            // throws on the cast and is logged.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
            const string ROOT_KEY_PATH = @"Software\Gigabyte\AppCenter\ApInfo\CloudStation_Server";

            try
            {
                Key = Key.OpenSubKey(ROOT_KEY_PATH);

                if (Key != null)
                {
                    App.Service = (int)Key.GetValue("Service", 0);


                    // This loop stops at 8 (i < AutoGreen), so bit 16 is not read here, while
                    // GetRobStatus also covers 16.
                    for (int i = 1; i < (int)APType.AutoGreen; i *= 2)
                    {
                        if ((App.Service & i) != 0)
                        {
                            for (int j = 0; j < App.lstAPS.Count; j++)
                            {
                                APStatus aps = new APStatus();
                                aps = App.lstAPS[j];

                                if (aps.iAPType == i)
                                {
                                    aps.bRunOnNextReboot = true;
                                    App.lstAPS[j] = aps;
                                    // Only the first entry of a type is marked; later entries of
                                    // the same type keep false.
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex12]: Read Service & Status value fail, " + ex.Message, true);
            }
            finally
            {
                if (Key != null)
                    Key.Close();
            }
        }
        // End Function

        // Read Ap's .exe path from Registry
        private void ReadRegData()
        {
            // Builds App.lstAPS with one APStatus per subkey of ROOT_KEY_PATH. Each holds the
            // Pro_name path, the Pro_Arg arguments and the APType value, and starts disabled and
            // not run-on-reboot.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey subKey = null;
            string ROOT_KEY_PATH = "SOFTWARE\\GIGABYTE\\AppCenter\\ApInfo\\CloudStation_Server";

            try
            {
                subKey = Key.OpenSubKey(ROOT_KEY_PATH);
                // A missing key counts as one without sub keys, so it gets the message below.
                String[] names = (subKey != null) ? subKey.GetSubKeyNames() : new String[0];		//Get sub key name
                // The list key is closed right after reading names; each subkey is opened on its
                // own below.
                if (subKey != null)
                    subKey.Close();

                // A missing key or one with no sub keys has no services to manage, so the program
                // shows an error and exits.
                if (names.Length < 1)
                {
                    MessageBox.Show(App.GetMultiLangStr(2, strInfo2),
                        "CldStn.exe - ReadRegData()",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    // Exit(0) ends the process at once, before the window is shown.
                    System.Environment.Exit(0);
                }

                // To find out "Program_Path" in each sub key 
                foreach (string name in names)
                {
                    string subkeyName = "";
                    APStatus aps = new APStatus();

                    subkeyName = ROOT_KEY_PATH + "\\" + name;

                    try
                    {
                        // A subkey that vanished since the names were listed is skipped.
                        subKey = Key.OpenSubKey(subkeyName);
                        if (subKey == null)
                            continue;

                        aps.ExeFullPath = (string)subKey.GetValue("Pro_name");
                        aps.ExeArg = (string)subKey.GetValue("Pro_Arg");
                        // A missing APType gives 0. A value of another registry type throws, is
                        // logged by the inner catch, and the loop goes on with the next subkey.
                        aps.iAPType = (int)subKey.GetValue("APType", 0);
                        aps.bRunOnNextReboot = false;
                        aps.bEnable = false;

                        // The match ignores case through ToLower.
                        if (name.ToLower() == "homecloud")
                        {
                            HC_Sharefoler = (string)subKey.GetValue("SFolder");
                        }

                        // Entries without a path or with type 0 are dropped, so entries added here
                        // have a non-null ExeFullPath and a non-zero type.
                        if ((aps.ExeFullPath != null) && (aps.iAPType != 0))
                        {
                            App.lstAPS.Add(aps);
                        }

                    }
                    catch (Exception ex)
                    {
                        App.eLog.wrLog("[ex40]: " + ex.Message, true);
                    }
                    finally
                    {
                        if (subKey != null)
                        {
                            subKey.Close();
                            // Nulled after closing so the outer finally does not close it a second
                            // time.
                            subKey = null;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex4]: " + ex.Message, true);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

        }
        // End Function

        // Show one page, and hide the rest.
        private void ShowPage(ACTPage page)
        {

            //Hide
            switch (App.actPage)
            {
                // Hides the grid and deselects the button of the page in App.actPage; P_AG has no
                // grid here, so leaving it hides nothing.
                case ACTPage.P_AG:
                    break;

                case ACTPage.P_HC:
                    HC_grid.Visibility = Visibility.Hidden;
                    btnHC.bIsSelected = false;
                    break;

                case ACTPage.P_HS:
                    HS_grid.Visibility = Visibility.Hidden;
                    btnHS.bIsSelected = false;
                    break;

                case ACTPage.P_RC:
                    RC_grid.Visibility = Visibility.Hidden;
                    btnRC.bIsSelected = false;
                    break;

                case ACTPage.P_RO:
                    RO_grid.Visibility = Visibility.Hidden;
                    btnRO.bIsSelected = false;
                    break;

                default:
                    break;
            }

            //Show
            switch (page)
            {
                // Showing P_AG changes nothing visible but still records it as the active page
                // below.
                case ACTPage.P_AG:
                    break;

                case ACTPage.P_HC:
                    ucIntro.Introduction = App.GetMultiLangStr(54, strInfo54);
                    HC_grid.Visibility = Visibility.Visible;
                    btnHC.bIsSelected = true;
                    break;

                case ACTPage.P_HS:
                    ucIntro.Introduction = App.GetMultiLangStr(53, strInfo53);
                    HS_grid.Visibility = Visibility.Visible;
                    btnHS.bIsSelected = true;
                    break;

                case ACTPage.P_RC:
                    ucIntro.Introduction = App.GetMultiLangStr(51, strInfo51);
                    RC_grid.Visibility = Visibility.Visible;
                    btnRC.bIsSelected = true;
                    break;

                case ACTPage.P_RO:
                    ucIntro.Introduction = App.GetMultiLangStr(50, strInfo50);
                    RO_grid.Visibility = Visibility.Visible;
                    btnRO.bIsSelected = true;
                    break;

                default:
                    break;
            }


            // actPage must change before GetTitlePic, which picks the title image from it; the
            // next ShowPage call also reads it to know which page to hide.
            App.actPage = page;

            GetTitlePic();

        }
        // End Function

        /// <summary>
        /// Function for ON/OFF function
        /// Related to Ap List & Status!!
        /// </summary>
        /// <param name="iApType">Ap type</param>
        private void OnOffFunc(int iApType)
        {

            // Toggles every App.lstAPS entry of type iApType. A running one (bEnable true) has its
            // process killed by name; a stopped one is launched through ShellRun with its stored
            // arguments. bEnable changes only on success, and the button's resident look follows
            // through SetResideState. When no entry has the type, bFlagPath stays false and the
            // 'cannot find' message is shown.
            string fpath = null;
            string arg = null;
            string exe_str = null;
            bool bststus = false;
            bool bFlagPath = false;
            int iWinExec = 0;
            MessageWnd msgWnd = new MessageWnd();


            // Stopped so a tick cannot re-sync the same entry and its check box while the process
            // is killed or started, or while a modal message box pumps messages.
            ChkApTimer.Stop();                                 // Pause Timer

            for (int i = 0; i < App.lstAPS.Count; i++)
            {
                APStatus aps = new APStatus();
                aps = App.lstAPS[i];
                if (aps.iAPType == iApType)
                {
                    bststus = aps.bEnable;
                    fpath = aps.ExeFullPath;
                    arg = aps.ExeArg;
                    exe_str = aps.GetExeName();

                    bFlagPath = true;

                    if (bststus == true)
                    {
                        // With no exe name nothing is killed and bEnable stays true.
                        if (exe_str != null)
                        {
                            App.expFunc.KillProcess(exe_str);		//kill AP's process
                            aps.bEnable = false;

                            SetResideState(iApType, false);		//for color change
                        }
                    }
                    else
                    {
                        if (fpath != null)
                        {
                            iWinExec = App.expFunc.ShellRun(fpath, arg, false, false);

                            // ShellRun returning non-zero means a failed start; the status stays
                            // off and the ticked box is cleared to match, its Unchecked swallowed.
                            if (iWinExec != 0)
                            {
                                CusMsgBox(App.GetMultiLangStr(3, strInfo3),
                                    IconType.ERR, BtnType.BTN_OK);

                                // Only these three types have an enable box in this window; for
                                // other types chkbx is null and no box is reset.
                                CheckBox chkbx = (iApType == (int)APType.HomeCloud) ? chkbx_hc_en
                                    : (iApType == (int)APType.RC) ? chkbx_rc_en
                                    : (iApType == (int)APType.RO) ? chkbx_ro_en : null;
                                if ((chkbx != null) && (chkbx.IsChecked == true))
                                {
                                    bSetIsChecked = true;
                                    chkbx.IsChecked = false;
                                }
                            }
                            else
                            {
                                aps.bEnable = true;
                                SetResideState(iApType, true);
                            }
                        }
                        else
                        {
                            CusMsgBox(App.GetMultiLangStr(4, strInfo4),
                                IconType.ERR, BtnType.BTN_OK);
                        }
                    }
                    // The entry is stored back even when unchanged.
                    App.lstAPS[i] = aps;
                }
            }

            if (bFlagPath == false)
            {
                CusMsgBox(App.GetMultiLangStr(4, strInfo4),
                                    IconType.ERR, BtnType.BTN_OK);
            }

            // Restarted on each path through the method, so the next tick re-checks the real
            // process state.
            ChkApTimer.Start();                                   // Restart Timer
        }
        //]]

        private void SetResideState(int apType, bool bState)
        {
            // Unlike the check boxes, HotSpot has a button here and is updated too; other types
            // are ignored.
            switch (apType)
            {
                case (int)APType.HomeCloud:
                    btnHC.bResideNow = bState;
                    break;

                case (int)APType.RC:
                    btnRC.bResideNow = bState;
                    break;

                case (int)APType.RO:
                    btnRO.bResideNow = bState;
                    break;

                case (int)APType.HotSpot:
                    btnHS.bResideNow = bState;
                    break;

                default:
                    break;
            }
        }
        //]]

        // Need to open Registry w/ Write permission
        private void SetRunOnRebootFlag(int iApType)
        {
            // Toggles the iApType bit in App.Service by subtraction or addition, which equals XOR
            // for a single-bit type, then saves it. Example: Service 5 with type 4 gives 1; with
            // type 2 gives 7. Both the Checked and Unchecked handlers call it, so each user click
            // flips the bit once.
            if ((App.Service & iApType) != 0)
                App.Service = App.Service - iApType;
            else
                App.Service = App.Service + iApType;

            WrServToReg();
        }
        //]]

        // Need to open Registry w/ Write permission
        private void WrServToReg()
        {
            // Opens the key writable, which needs write rights under HKEY_LOCAL_MACHINE. If
            // opening or writing fails, the error is logged and App.Service keeps the new value in
            // memory only; a missing key writes nothing.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
            const string ROOT_KEY_PATH = @"Software\Gigabyte\AppCenter\ApInfo\CloudStation_Server";

            try
            {
                Key = Key.OpenSubKey(ROOT_KEY_PATH, true);

                if (Key != null)
                {
                    Key.SetValue("Service", App.Service);
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex149]: Write Service key value fail, " + ex.Message, true);
            }
            finally
            {
                if (Key != null)
                {
                    Key.Close();
                    Key = null;
                }
            }
        }
        //]]

        private bool CusMsgBox(string msg, IconType icnType, BtnType btnType)
        {
            // Shows a modal MessageWnd and returns true only when ShowDialog gives true; false or
            // null give false.
            MessageWnd ucMsgWnd = new MessageWnd(icnType, msg, btnType);

            bool? bRtnVal = ucMsgWnd.ShowDialog();

            if (bRtnVal.GetValueOrDefault() && bRtnVal != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Compares each entry's bEnable with whether its process exists, catching programs started
        /// or stopped outside this window. On a difference, one chained assignment, evaluated right
        /// to left from bExist, sets bEnable, the button's resident look and, for HomeCloud, RC and
        /// RO, the enable box.
        /// </summary>
        private void ChkApTimer_handler(object sender, EventArgs e)
        {
            for (int i = 0; i < App.lstAPS.Count; i++)
            {
                APStatus aps = new APStatus();
                string exe = "";

                aps = App.lstAPS[i];

                exe = aps.GetExeName();
                if (exe != null)
                {
                    // An empty name is skipped, as is autogreenbg below.
                    if (exe == "")					//Maybe AP not install
                        continue;
                    else if (exe.ToLower() == "autogreenbg")		//don't care this Ap
                        continue;

                    // Uses App.expFunc's check here, while ProcRunning serves the startup pass.
                    bool bExist = App.expFunc.ProcessExist(exe);
                    if (bExist != aps.bEnable)
                    {

                            
                        // Set before the switch because the HomeCloud, RC and RO cases change
                        // IsChecked and raise an event that must be swallowed. HotSpot has no
                        // checkbox here, so it clears the flag again.
                        bSetIsChecked = true;
                        switch (aps.iAPType)
                        {
                            case (int)APType.HomeCloud:
                                chkbx_hc_en.IsChecked =
                                    btnHC.bResideNow = aps.bEnable = bExist;
                                break;

                            case (int)APType.RC:
                                chkbx_rc_en.IsChecked = 
                                    btnRC.bResideNow = aps.bEnable = bExist;
                                break;


                            case (int)APType.RO:
                                chkbx_ro_en.IsChecked =
                                    btnRO.bResideNow = aps.bEnable = bExist;
                                break;

                            case (int)APType.HotSpot:
                                btnHS.bResideNow = aps.bEnable = bExist;
                                bSetIsChecked = false;
                                break;

                            default:
                                bSetIsChecked = false;
                                break;
                        }

                        // Stored back so the next tick compares against the new state.
                        App.lstAPS[i] = aps;
                    }
                }

            }

        }
        //]]

        //== Event Handler Start ==

        private void HandleCheck(object sender, RoutedEventArgs e)
        {

            // Shared by the Checked events of all six boxes. HandleUnchecked has the same body, so
            // either direction of a user click triggers the same action: OnOffFunc decides start
            // or stop from the entry's bEnable, and SetRunOnRebootFlag flips the bit regardless of
            // the box state.
            CheckBox chkbx = sender as CheckBox;
            if (chkbx == null)
                return;

            // A pending bSetIsChecked means code changed the box; the event is consumed and the
            // flag reset, so the next real click acts.
            if (bSetIsChecked)
            {
                bSetIsChecked = false;
                return;
            }

            switch (chkbx.Name)
            {
                case "chkbx_hc_en":
                    OnOffFunc((int)APType.HomeCloud);
                    break;

                case "chkbx_hc_rob":
                    SetRunOnRebootFlag((int)APType.HomeCloud);
                    break;

                case "chkbx_rc_en":
                    OnOffFunc((int)APType.RC);
                    break;

                case "chkbx_rc_rob":
                    SetRunOnRebootFlag((int)APType.RC);
                    break;

                case "chkbx_ro_en":
                    OnOffFunc((int)APType.RO);
                    break;

                case "chkbx_ro_rob":
                    SetRunOnRebootFlag((int)APType.RO);
                    break;

                default:
                    break;
            }
        }
        //]]

        private void HandleUnchecked(object sender, RoutedEventArgs e)
        {

            // Mirrors HandleCheck for the Unchecked event.
            CheckBox chkbx = sender as CheckBox;
            if (chkbx == null)
                return;

            if (bSetIsChecked)
            {
                bSetIsChecked = false;
                return;
            }

            switch (chkbx.Name)
            {
                case "chkbx_hc_en":
                    OnOffFunc((int)APType.HomeCloud);
                    break;

                case "chkbx_hc_rob":
                    SetRunOnRebootFlag((int)APType.HomeCloud);
                    break;

                case "chkbx_rc_en":
                    OnOffFunc((int)APType.RC);
                    break;

                case "chkbx_rc_rob":
                    SetRunOnRebootFlag((int)APType.RC);
                    break;

                case "chkbx_ro_en":
                    OnOffFunc((int)APType.RO);
                    break;

                case "chkbx_ro_rob":
                    SetRunOnRebootFlag((int)APType.RO);
                    break;

                default:
                    break;
            }


        }
        //]]

        private void apbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Any page button gets the hand cursor and its hover look.
            ucApBtn ucBtn = sender as ucApBtn;
            if (ucBtn == null)
                return;

            this.Cursor = Cursors.Hand;
            ucBtn.MouseOnState(true);
        }
        //]]

        private void apbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            ucApBtn ucBtn = sender as ucApBtn;
            if (ucBtn == null)
                return;

            this.Cursor = Cursors.Arrow;

            // The selected page button keeps its highlighted look when the mouse leaves.
            if (!ucBtn.bIsSelected)
            {
                ucBtn.MouseOnState(false);
            }
        }
        //]]

        private void apbtn_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {

            ucApBtn ucBtn = sender as ucApBtn;
            if (ucBtn == null)
                return;

            // Remembered so the release handler can tell that the click started on this button.
            dwnBtn = ucBtn.Name;

            // Marked handled so Window_MouseLeftButtonDown does not start a window drag for this
            // press.
            e.Handled = true;

        }
        //]]

        private void apbtn_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {

            ucApBtn ucBtn = sender as ucApBtn;
            // A release over a different button than the press, or over the already selected one,
            // does nothing.
            if (ucBtn == null || dwnBtn != ucBtn.Name)
                return;

            if (ucBtn.bIsSelected == true)
                return;

            switch (ucBtn.Name)
            {
                case "btnAG":
                    ShowPage(ACTPage.P_AG);
                    break;

                case "btnHC":
                    ShowPage(ACTPage.P_HC);
                    break;

                case "btnHS":
                    // The Hot Spot page is still shown when unsupported, followed by a warning.
                    ShowPage(ACTPage.P_HS);
                    if (!ucHotSpot.IsSupport)	//false means not supported
                        CusMsgBox(App.GetMultiLangStr(55, strInfo55),
                            IconType.WARNING, BtnType.BTN_OK);
                    break;

                case "btnRC":
                    ShowPage(ACTPage.P_RC);
                    break;

                case "btnRO":
                    ShowPage(ACTPage.P_RO);
                    break;

                default:
                    break;
            }

        }
        //]]

        private void img_MouseEnter(object sender, MouseEventArgs e)
        {

            Image img = sender as Image;
            if (img == null)
                return;

            // Swaps in the hover image of the two caption images; other images are left alone.
            switch (img.Name)
            {
                case "img_Close":
                    this.Cursor = Cursors.Hand;
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/close_on.png"));
                    break;

                case "img_Min":
                    this.Cursor = Cursors.Hand;
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/min_on.png"));
                    break;

                default:
                    break;
            }

        }
        //]]


        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            if (img == null)
                return;

            this.Cursor = Cursors.Arrow;
            switch (img.Name)
            {
                case "img_Close":
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/close_nor.png"));
                    break;

                case "img_Min":
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/min_nor.png"));
                    break;

                default:
                    break;
            }

        }
        //]]


        private void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Image img = sender as Image;
            if (img == null)
                return;

            switch (img.Name)
            {
                case "img_Close":
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/close_dwn.png"));
                    bClosePressed = true;
                    break;

                case "img_Min":
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/min_dwn.png"));
                    bMinPressed = true;
                    break;

                default:
                    break;
            }

            // Marking the event handled keeps the window from starting a drag on a caption image
            // press.
            e.Handled = true;

        }
        //]]

        private void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)

        {
            Image img = sender as Image;

            if (img == null)
                return;

            switch (img.Name)
            {
                case "img_Close":
                    {
                        // Shutdown runs only if the press also began on this image; the timer is
                        // stopped first so no tick runs during shutdown.
                        if (bClosePressed)
                        {

                            if (ChkApTimer.IsEnabled)
                                ChkApTimer.Stop();

                            
                            Application.Current.Shutdown(0);
                        }
                    }

                    break;

                case "img_Min":

                    // Back to the hover look, since the pointer is still over the image.
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/min_on.png"));

                    if (bMinPressed == true)
                    {
                        bMinPressed = false;
                        this.WindowState = WindowState.Minimized;
                    }
                    break;

                default:
                    break;
            }


        }
        //]]

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Allow use to drag this window
            DragMove();

        }
        // End Of function

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Topmost is cleared once the content has first rendered, so from then on other
            // windows can cover this one.
            this.Topmost = false;
        }
        //]]
        //== Event Handler  End ==   
     
    }
}
