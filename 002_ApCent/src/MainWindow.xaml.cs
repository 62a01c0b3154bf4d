/*
 * Runs the main window of an application center that lives mostly in the notification area. At
 * construction it reads the local version and update schedule from the registry. It then either
 * opens straight to the live-update page or starts background threads that check for a newer
 * package. Those threads download files through HTTP_DL_LIB and wait on an AutoResetEvent that the
 * completion callback sets, reading the shared bDLSuc flag afterwards. Other processes drive the
 * window through one-character mailslot commands. Settings from SettingWnd are written back to the
 * registry flag by flag, and two DispatcherTimers handle window size and the hourly schedule check
 * that reruns the updater.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Resources;
using Forms = System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using brataTec;
using Microsoft.Win32;
using System.Globalization;
using System.Text;
using brataTec.PInvoke;
using System.Linq;
using System.Collections.Generic;
using ApCent.myUserCtrl;
using System.Windows.Threading;
using brataTec.Display;
using brataTec.MailSlot;
using HTTP_LIB;
using System.Net;

using System.Drawing;
using System.Management;



namespace ApCent
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Version string written to the registry as "Version" when the setting INI has no "build"
        /// entry; App.GetBuildDate parses it into loc_bDate in that case.
        /// </summary>
        private const string Build = "B16.0318.1";

        // WinExec
        internal const int SW_HIDE = 0;
        internal const int SW_SHOW = 5;
        /// <summary>
        /// WinExec returns a value greater than 31 on success, so callers treat any result of 31 or
        /// less as a failed launch.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int WinExec(string exeName, int opType);
        /// <summary>
        /// Set once in the constructor; ChkIsFirstRun, ChkNdFstUpd and the mailslot "0" command all
        /// read it instead of checking the file again.
        /// </summary>
        bool bSetIniExist;
        /// <summary>
        /// bDLSuc is written by DL_UI_Completed_Callback and read by UpdApCentThd after each
        /// dl_arEvent wait. bMainUIOpen tracks whether the window is shown or faded to the tray,
        /// and bGoToLiveupdate makes the constructor open the live-update page.
        /// </summary>
        bool bDLSuc = true, bClosePressed, bMinPressed, bLvUpdPressed, bPrefPressed, bMainUIOpen, bGoToLiveupdate;
        /// <summary>
        /// Filled from the registry "Version" value by GetAppCentVer and shown in the tray tooltip.
        /// </summary>
        string AppCentVer = "";
        string AppCent = "AppCenter";
        /// <summary>
        /// These bare file names get a directory prefixed in the constructor, so they hold full
        /// paths from then on.
        /// </summary>
        string PreRun = "PreRun.exe";
        string gcupdExe = "gcupd.exe";
        string dmpSpdExe = "spddump.exe";
        /// <summary>
        /// Tracks which panel pageTransitionControl shows; the hover, leave and click handlers use
        /// it to pick the switch button's artwork and its target page.
        /// </summary>
        CurPage curPage;
        /// <summary>
        /// Local build date and minor number, parsed from the registry version or from the default
        /// written at key creation; UpdApCentThd compares it with the server's.
        /// </summary>
        BuildDate loc_bDate;
        /// <summary>
        /// Created inside UpdApCentThd with this window's progress and completion callbacks, and
        /// used only from that thread.
        /// </summary>
        HTTP_LIB.HTTP_DL_LIB http_obj;
        /// <summary>
        /// Baseline for the t5_handler interval. It is set to now in the constructor when an update
        /// starts, and ChkNdFstUpd overwrites it with the parsed "lcut" date through its out
        /// parameter.
        /// </summary>
        System.DateTime LastUpdTime;
        /// <summary>
        /// Named system mutex held while the SPD dump tool runs; see LaunchSPDDumpThread.
        /// </summary>
        Mutex spd_mutex;

        ApCent.myUserCtrl.APP_Panel app_panel;
        ApCent.myUserCtrl.LvUpd_Panel lvUpd_panel;

        /// <summary>
        /// Balloon text shown when the mailslot reports pending updates; ApplySetting replaces it
        /// with the language string at index 0.
        /// </summary>
        string strInfo1 = "Updates are ready for your computer.\nClick here to install these updates.";
        /// <summary>
        /// The tray icon is hidden before every exit path so it does not remain in the notification
        /// area after the process ends.
        /// </summary>
        Forms.NotifyIcon m_notifyIcon = new Forms.NotifyIcon();
        Forms.ContextMenuStrip m_contextMenu = new Forms.ContextMenuStrip();
        /// <summary>
        /// WPF context menu whose exit entry ApplySetting relabels when the language changes, if
        /// the menu has items.
        /// </summary>
        ContextMenu cm = new ContextMenu();

        /// <summary>
        /// Starts unsignalled; each DL_File task ends in DL_UI_Completed_Callback, which sets it
        /// and releases the single waiting update thread.
        /// </summary>
        AutoResetEvent dl_arEvent = new AutoResetEvent(false);
        /// <summary>
        /// Listens on the msChkUpdate mailslot; incoming text is handled by MsgReached.
        /// </summary>
        MailslotServer msSrv1 = new MailslotServer();
        /// <summary>
        /// t1 polls the window size every 3 seconds; t5 fires hourly for the scheduled update
        /// check.
        /// </summary>
        DispatcherTimer t1 = new DispatcherTimer(), t5 = new DispatcherTimer();

        /// <summary>
        /// Order matters here. The version and schedule must be read from the registry before the
        /// install checks and schedule test, and the panels must exist before one is shown.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            // Forces en-US so the boot-time and date strings written to and parsed from the
            // setting INI use one format on every system.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            // Insert at 0 is a prefix; for example, tempFolder + "AppCenter" gives the working
            // folder that UpdApCentThd empties.
            AppCent = AppCent.Insert(0, App.tempFolder);
            PreRun = PreRun.Insert(0, GVar.CurrentPath);
            gcupdExe = gcupdExe.Insert(0, GVar.CurrentPath);
            dmpSpdExe = dmpSpdExe.Insert(0, GVar.CurrentPath);

            // Captured before GetAppCentVer, which only reads the INI and never creates it.
            bSetIniExist = File.Exists(App.SettingIni);

            // Also sets App.UpdSchedule, which the condition below reads. If the registry key is
            // missing, it creates the key and sets the schedule to 0.
            GetAppCentVer();

            // Opens on the live-update page only when no app is registered under the ApInfo key
            // and the DownloadCenter key is also absent.
            if (!CheckAnyGAppInstalled() && !CheckDriverInstalledFromDVD())
            {
                App.bShowUI = true;
                bGoToLiveupdate = true;
                App.eLog.wrLog("[msg847]: bShowUI = true", false);
            }
            else if (ChkIsFirstRun() && App.UpdSchedule == 0 || ChkNdFstUpd() && App.UpdSchedule != (int)UpdateSchedule.US_Disable)
            {
                // && binds tighter than ||, so this runs when it is the first run since boot with
                // schedule 0, or when ChkNdFstUpd reports the schedule is due and updates are not
                // disabled. ChkNdFstUpd is called only if the first pair is false.
                LastUpdTime = DateTime.Now;
                // Both threads are background threads, so they do not keep the process alive after
                // shutdown, and each waits up to about ten minutes for connectivity on its own.
                new Thread(UpdApCentThd) { IsBackground = true }.Start();
                new Thread(LaunchGcupd) { IsBackground = true }.Start();
            }

            // Any failure loading the packed icons or images is treated as fatal and shuts the
            // application down.
            try
            {
                string relPath = "";

                //設定視窗標題列的圖示
                relPath = $"pack://application:,,,/Images/color{App.skin_color}/ApIco.ico";

                Icon = new BitmapImage(new Uri(relPath));

                //設定右鍵選單功能
                Forms.ToolStripMenuItem item_pref = new Forms.ToolStripMenuItem();
                // The single tray menu entry uses the exit tip text; its click handler closes the
                // window.
                item_pref.Text = (Application.Current as App).Tip_Exit;
                item_pref.Click += new EventHandler(tsMenuItem_Click);
                m_contextMenu.Items.Add(item_pref);

                //設定工作列圖示
                relPath = $"pack://application:,,,/Images/color{App.skin_color}/icon.ico";
                StreamResourceInfo info = Application.GetResourceStream(new Uri(relPath));
                // The notify icon needs a System.Drawing.Icon, so the packed .ico resource is
                // loaded into a GDI+ bitmap and converted through an HICON.
                Bitmap bmp = new Bitmap(info.Stream);
                IntPtr ptr = bmp.GetHicon();

                m_notifyIcon.Icon = System.Drawing.Icon.FromHandle(ptr);
                m_notifyIcon.MouseClick += new Forms.MouseEventHandler(m_notifyIcon_MouseClick);
                m_notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon1_BalloonTipClicked);
                m_notifyIcon.ContextMenuStrip = m_contextMenu;

                //設定Logo
                if (App.bSeltevia)
                    img_logo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/SELTEVIA.png"));
                else
                    img_logo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/IXTELIO.png"));

                UpdIxtelioLogoColor();

            }
            catch (Exception )
            {
                App.CusMsgBox("[ex20]: Exception occurred, program will terminated.", IconType.ERR, BtnType.BTN_OK);
                Application.Current.Shutdown();
            }

            //建立Mailslot，Server Name為msChkUpdate
            msSrv1.MailslotName = @"\\.\mailslot\msChkUpdate";
            // MsgReached runs for every message received on this slot once StartListen has been
            // called.
            msSrv1.MsgNotify += new EventHandler<MsgNotifydEventArgs>(MsgReached);
            msSrv1.StartListen();

            // Stored on App for use outside this class; see GetResolutionLv for the threshold.
            App.resolution = GetResolutionLv();

            app_panel = new ApCent.myUserCtrl.APP_Panel();
            lvUpd_panel = new ApCent.myUserCtrl.LvUpd_Panel();
            // Raised by the live-update panel; the handler hides the window and returns to the app
            // page.
            lvUpd_panel.NotifyWUSelectedOnlyEvent += new EventHandler(WUSelectedOnly_Handler);

            // Gives the switch button the "App" artwork, because from the live-update page the
            // button leads back to the app page.
            if (bGoToLiveupdate)
            {

                Canvas c = GetVectCanvas("AppHoverBtn");
                VisualBrush visualBrush = new VisualBrush();
                visualBrush.Visual = c;
                LvUpdBtnBorder.Background = visualBrush;
                (Application.Current as App).Tip_SwitchPage = App.strInfo83; //"Switch to App Center"
                curPage = CurPage.LvUpd_Page;

                pageTransitionControl.ShowPage(lvUpd_panel);


            }
            else
            {
                (Application.Current as App).Tip_SwitchPage = App.strInfo110; //"Switch to Live Update"
                pageTransitionControl.ShowPage(app_panel);
            }


        }

        /// <summary>
        /// Runs after the HWND exists, which HideAltTab and App.this_wnd need.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only 8 characters of the "Show" value are read, which is enough for the "1" test.
            StringBuilder lpReturnedString = new StringBuilder(256);

            //取得目前視窗的handle
            App.this_wnd = new WindowInteropHelper(this).Handle;

            //隱藏alt+tab來的視窗
            HideAltTab();

            //取得是否要開機即執行的設定
            ChkAutoRun();

            //設定預設工作列文字
            m_notifyIcon.Text = $"APP Center {AppCentVer}";

            // A "Show" value of "1" in the setting INI forces the window open, in addition to the
            // constructor's no-apps case.
            WinAPI.GetPrivateProfileString("Setting", "Show", "0", lpReturnedString, 8, App.SettingIni);

            if (lpReturnedString.ToString() == "1")
            {
                App.bShowUI = true;
                App.eLog.wrLog("[msg846]: bShowUI = true", false);
            }

            // Hidden start: the window is made fully transparent and minimized instead of closed,
            // so ShowUI can later fade it back in.
            if (!App.bShowUI)
            {
                this.Opacity = 0;

                //使視窗最小化
                WindowState = WindowState.Minimized;
            }
            else
            {
                bMainUIOpen = true;
                ShowInTaskbar = true;
            }

            // Fires every 3 seconds and shrinks the window if it has grown beyond 900 by 700; see
            // t1_handler.
            t1.Tick += new EventHandler(t1_handler);
            t1.Interval = new TimeSpan(0, 0, 0, 3);
            t1.Start();

            t5.Tick += new EventHandler(t5_handler);
            // The hourly timer runs only for the daily, weekly, monthly or quarterly schedules;
            // disabled and manual skip it.
            t5.Interval = new TimeSpan(1, 0, 0); //1 h
            
            if (App.UpdSchedule != (int)UpdateSchedule.US_Disable && App.UpdSchedule != (int)UpdateSchedule.US_Manual)
            {
                t5.Start();
            }

            // The icon is made visible 2 seconds after load on a pool thread, and the assignment
            // is marshalled back through the Dispatcher because it touches UI objects.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(2000);
                this.Dispatcher.Invoke(ShowNotifyIcon);
            });
        }

        /// <summary>
        /// Returns true only when the DownloadCenter key opens under HKLM; a missing key or an
        /// exception returns false.
        /// </summary>
        private bool CheckDriverInstalledFromDVD()
        {
            bool bFound = true;

            // lm starts as the HKLM root and is replaced by the opened subkey, so the finally
            // block closes whichever handle is current.
            RegistryKey lm = Registry.LocalMachine;

            string subpath = @"Software\DownloadCenter";

            try
            {
                lm = lm.OpenSubKey(subpath);

                if (lm == null)
                    bFound = false;
            }
            catch (Exception e)
            {
                bFound = false;
                App.eLog.wrLog("[ex4485]: CheckDriverInstalledFromDVD(), " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }

            return bFound;
        }

        /// <summary>
        /// Returns true only when the ApInfo key exists and has at least one subkey; a missing key,
        /// an empty key or an exception returns false.
        /// </summary>
        private bool CheckAnyGAppInstalled()
        {
            bool bFound = true;

            RegistryKey lm = Registry.LocalMachine;

            string subpath = @"Software\Gigabyte\AppCenter\ApInfo";

            try
            {
                lm = lm.OpenSubKey(subpath);

                if (lm != null)
                {
                    // Each installed app is represented by a subkey, so zero subkeys counts as
                    // nothing installed.
                    if (lm.GetSubKeyNames().Length < 1)
                        bFound = false;
                }
                else
                {
                    bFound = false;
                }
            }
            catch (Exception e)
            {
                bFound = false;
                App.eLog.wrLog("[ex3542]: CheckAnyGAppInstalled(), " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }

            return bFound;
        }

        /// <summary>
        /// unchecked keeps only the low 32 bits of the pointer value instead of throwing when it
        /// does not fit in an int.
        /// </summary>
        private int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        /// <summary>
        /// Wraps the Win32 call for both process widths and turns a failure into a Win32Exception.
        /// A zero result alone is not an error, because the previous value may really be zero; the
        /// last error is cleared first so a nonzero code reliably means failure.
        /// </summary>
        private IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            WinAPI.SetLastError(0);

            // IntPtr.Size is 4 in a 32-bit process, where SetWindowLong is used; 64-bit processes
            // need SetWindowLongPtr.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = WinAPI.SetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = WinAPI.SetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // Example: if the old style was 0 and the last error is still 0, the call succeeded
            // and 0 is returned.
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// WS_EX_TOOLWINDOW keeps a window out of the Alt+Tab list. The existing extended style is
        /// read first so that only this bit is added.
        /// </summary>
        private void HideAltTab()
        {
            IntPtr currentStyle = WinAPI.GetWindowLong(App.this_wnd, GExStyel.GWL_EXSTYLE);

            int iValue = IntPtrToInt32(currentStyle);
            // OR-ing preserves every other extended-style bit already set on the window.
            iValue |= GExStyel.WS_EX_TOOLWINDOW;

            WinAPI.SetWindowLong(App.this_wnd, GExStyel.GWL_EXSTYLE, iValue);
        }

        private void ShowNotifyIcon()
        {
            m_notifyIcon.Visible = true;
        }

        public void InvokeUI()
        {
            if (!bMainUIOpen)
                ShowUI();
        }

        /// <summary>
        /// Fades the window from transparent to opaque over one second and restores it from
        /// minimized first, so the fade is visible.
        /// </summary>
        private void ShowUI()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromSeconds(1));
            da.From = 0.0;
            da.To = 1.0d;
            da.AccelerationRatio = 0.7;
            da.DecelerationRatio = 0.3;
            // FillBehavior.Stop discards the animated value once the animation ends, so the
            // Completed handler must set Opacity to 1 explicitly or it would revert to its base
            // value.
            da.FillBehavior = FillBehavior.Stop;

            // Toggling Topmost on and off brings the window in front of others without leaving it
            // permanently on top.
            da.Completed += (s, e) =>
            {
                this.Opacity = 1.0;
                this.Activate();
                this.Topmost = true;
                this.Focus();
                this.Topmost = false;
            };

            WindowState = WindowState.Normal;

            this.BeginAnimation(OpacityProperty, da);
            ShowInTaskbar = true;

            bMainUIOpen = true;
        }

        /// <summary>
        /// Fades the window out over one second; bMainUIOpen and ShowInTaskbar change immediately,
        /// while minimizing waits for the fade to finish.
        /// </summary>
        private void HideUI()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromSeconds(1));
            da.From = 1.0d;
            da.To = 0.0;
            da.AccelerationRatio = 0.4;
            da.DecelerationRatio = 0.6;
            da.FillBehavior = FillBehavior.Stop;

            // Opacity is set to 0 here because FillBehavior.Stop would otherwise restore the
            // previous value when the animation ends.
            da.Completed += (s, e) =>
            {
                this.Opacity = 0.0;
                WindowState = WindowState.Minimized;
            };

            this.BeginAnimation(OpacityProperty, da);
            bMainUIOpen = false;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Mirrors the registry "autorun" value: 1 re-registers the RunOnce entry through
        /// SetRunKey, and any other value clears App.bAutoRun.
        /// </summary>
        private void ChkAutoRun()
        {
            RegistryKey lm = Registry.LocalMachine;
            int iAutoRunVal = -1;

            try
            {
                lm = lm.OpenSubKey(@"SOFTWARE\GIGABYTE\AppCenter");

                if (lm != null)
                {
                    // GetValue returns -1 when the value is absent. A stored value of another type
                    // makes the int cast throw, which the catch below logs.
                    iAutoRunVal = (int)lm.GetValue("autorun", -1);

                    if (iAutoRunVal == -1)
                    {
                        App.eLog.wrLog("ChkAutoRun(): Get autorun key fail", false);
                        return;
                    }

                    // Windows removes RunOnce entries after running them, so the entry is written
                    // again on each start while autorun stays enabled.
                    if (iAutoRunVal == 1)
                    {
                        SetRunKey();
                    }
                    else
                    {
                        App.bAutoRun = false;
                    }
                }
                else
                {
                    App.eLog.wrLog("ChkAutoRun(): OpenSubKey HKLM\\SOFTWARE\\GIGABYTE\\AppCenter fail", false);
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex331]: " + e.Message, false);
            }
            finally
            {
                if (lm != null)
                {
                    lm.Close();
                    lm = null;
                }
            }
        }

        /// <summary>
        /// Recursively resets the attributes of every file under folder to Normal, clearing flags
        /// such as read-only that would stop the following EmptyFolder call from deleting them.
        /// </summary>
        private void SetAttriNormal(string folder)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folder);

            foreach (DirectoryInfo subD in dInfo.GetDirectories())
            {
                SetAttriNormal(subD.FullName);
            }
            foreach (FileInfo fInfo in dInfo.GetFiles())
            {
                fInfo.Attributes = FileAttributes.Normal;
            }
        }

        /// <summary>
        /// Background update check: prepare the temp folder, wait for connectivity, download the
        /// notification XML and verInfo.ini, compare build dates, then download, verify and launch
        /// the package. Each download waits on dl_arEvent, so only one runs at a time.
        /// </summary>
        private void UpdApCentThd()
        {
            bool bConnect = false;
            bool bUpdateAvail = false;

            string verInfo_FullPath = App.tempFolder + "AppCenter\\verInfo.ini";
            string UpdPack_FullPath = App.tempFolder + @"AppCenter\";
            string UpdPack = "";
            string Launch = GVar.CurrentPath + "Launch.exe";
            string dest_path = "";

            StringBuilder strKeyValue = new StringBuilder(256);
            BuildDate bDate = new BuildDate();

            // 20 retries at 30 seconds each allow roughly ten more minutes for the network after
            // the first failed check.
            int retry_count = 20;

            App.eLog.wrLog("[msg007]: Start UpdApCentThd() thread.", false);

            string strTempDir;

            // An existing folder is emptied so stale verInfo.ini or packages from an earlier run
            // cannot be mistaken for fresh downloads.
            if (Directory.Exists(AppCent))
            {
                SetAttriNormal(AppCent);
                try
                {
                    App.expFunc.EmptyFolder(AppCent);

                }
                catch (Exception ex)
                {
                    App.eLog.wrLog("[ex233]: Delete %wintemp%\\AppCenter fail, " + ex.Message, false);
                }
            }
            else
            {
                strTempDir = App.tempFolder + "AppCenter";

                try
                {
                    Directory.CreateDirectory(strTempDir);
                }
                catch (Exception)
                {
                    App.eLog.wrLog("UpdApCentThd(): Create AppCenter folder in Temp fail", false);
                    return;
                }
            }

            // If no connection appears after all retries, the thread logs and gives up without
            // downloading anything.
            bConnect = App.CheckInternetConnection();

            while (!bConnect && retry_count > 0)
            {
                retry_count--;
                Thread.Sleep(30000);
                bConnect = App.CheckInternetConnection();
            }

            if (!bConnect)
            {
                App.eLog.wrLog("UpdApCentThd no network available", false);
                return;
            }

            try
            {
                // Progress reports go to the empty DL_UI_Callback; completion goes to
                // DL_UI_Completed_Callback, which records the result and sets dl_arEvent.
                http_obj = new HTTP_LIB.HTTP_DL_LIB(DL_UI_Callback, DL_UI_Completed_Callback);
                string all_serv_addr = http_obj.Get_DL_Server_Addr();
                App.eLog.wrLog("[msg_2784]: Download server is " + all_serv_addr, false);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex138]: Create HTTP_DL_LIB instance fail, " + ex.Message, true);
                return;
            }

            // The download runs on a task while this thread blocks on dl_arEvent; the XML's
            // outcome is not checked because GetNotifyData returns early when the file is absent.
            Task.Factory.StartNew(() => { http_obj.DL_File("", "IXTELIOSpecial.xml", App.tempFolder); });
            dl_arEvent.WaitOne();

            // Notification parsing runs in parallel with the verInfo.ini download that follows.
            Task.Factory.StartNew(GetNotifyData);

            dest_path = App.tempFolder + @"AppCenter\";
            Task.Factory.StartNew(() => { http_obj.DL_File("AppCenter", "verInfo.ini", dest_path); });
            dl_arEvent.WaitOne();

            // The file-existence check catches a download reported as successful that still left
            // nothing on disk.
            if (!bDLSuc || !File.Exists(dest_path + "verInfo.ini"))
            {
                App.eLog.wrLog("[msg207]: Download verInfo.ini fail.", false);
                return;
            }

            // The server version string in [Info] Ver supplies both the package file name and the
            // build date; "unknown" is the fallback when the key is missing.
            WinAPI.GetPrivateProfileString("Info", "Ver", "unknown", strKeyValue, 256, verInfo_FullPath);

            if (strKeyValue.ToString() == "unknown")
            {
                return;
            }

            // The package name is derived from the version string by App.InsertBuildStr and
            // appended to the AppCenter temp path.
            UpdPack = App.InsertBuildStr(strKeyValue.ToString());
            UpdPack_FullPath += UpdPack;

            // GetBuildDate returns the date and writes the minor number through the ref argument;
            // DateTime.MinValue marks a version it could not parse.
            bDate.BDate = App.GetBuildDate(strKeyValue.ToString(), ref bDate.Minor);

            // If either side failed to parse, no comparison is meaningful, so the check stops
            // here.
            if (loc_bDate.BDate.Equals(DateTime.MinValue) || bDate.BDate.Equals(DateTime.MinValue))
            {
                App.eLog.wrLog("[err130]: Invaild build date of AppCenter, skip check new version for App Center", false);
                return;
            }

            // Dates decide first and the minor number breaks ties. Example: equal dates with a
            // local minor of 1 and a remote minor of 2 means an update is available; an older
            // remote date means none.
            int result = DateTime.Compare(loc_bDate.BDate, bDate.BDate);

            if (result < 0)
            {
                bUpdateAvail = true;
            }
            else if (result == 0)
            {
                if (loc_bDate.Minor < bDate.Minor)
                    bUpdateAvail = true;
            }

            if (bUpdateAvail)
            {
                string verMd5 = "";
                StringBuilder strMd5 = new StringBuilder(256);

                long verSize = 0;

                // Reset before the download so the flag reflects only this transfer's completion
                // callback.
                bDLSuc = true;
                Task.Factory.StartNew(() => { http_obj.DL_File("AppCenter", UpdPack, dest_path); });
                dl_arEvent.WaitOne();

                if (!bDLSuc)
                {
                    App.eLog.wrLog("[msg005]: Download UpdPack.exe fail, update abort.", false);
                    return;
                }

                if (File.Exists(UpdPack_FullPath))
                {
                    // Integrity check: when [Info] MD5 is present, the file's hash must match it;
                    // otherwise the downloaded length must equal [Info] PackSize.
                    WinAPI.GetPrivateProfileString("Info", "MD5", "none", strMd5, 256, verInfo_FullPath);

                    verMd5 = strMd5.ToString();

                    if (verMd5 != "none")
                    {
                        if (App.CalculateMD5(UpdPack_FullPath) != verMd5)
                        {
                            App.eLog.wrLog("[err860]: Verify UpdPack.exe MD5 checksum fail, skip update.", false);
                            return;
                        }
                    }
                    else
                    {
                        // The same StringBuilder is reused for the size string; a missing PackSize
                        // reads as "0", which passes TryParse and then fails the length comparison
                        // for any non-empty file.
                        WinAPI.GetPrivateProfileString("Info", "PackSize", "0", strMd5, 256, verInfo_FullPath);

                        if (!Int64.TryParse(strMd5.ToString(), out verSize))
                        {
                            App.eLog.wrLog("[err668]: Parse UpdPack.exe size error.", false);
                            return;
                        }

                        if (new FileInfo(UpdPack_FullPath).Length != verSize)
                        {
                            App.eLog.wrLog("[err861]: UpdPack.exe size is incorrected for APP Center, skip update.", false);
                            return;
                        }
                    }

                    // [Info] FU equal to "y" runs the package directly with -noeula and exits this
                    // process; any other value hands the package to Launch.exe with "-upd" and the
                    // package path.
                    WinAPI.GetPrivateProfileString("Info", "FU", "n", strMd5, 256, verInfo_FullPath);

                    if (strMd5.ToString() == "y")
                    {
                        App.LaunchApp(UpdPack_FullPath, "-noeula", false);

                        // Exit runs on the UI thread so the tray icon is hidden before the process
                        // ends.
                        this.Dispatcher.Invoke(new Action
                        (
                            () =>
                            {
                                m_notifyIcon.Visible = false;
                                System.Environment.Exit(0);
                            }
                        ));

                        return;
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action
                        (
                            () =>
                            {
                                App.LaunchApp(Launch, "-upd " + UpdPack_FullPath, false);
                            }
                        ));
                    }

                    App.eLog.wrLog("[msg12]: Found new version " + bDate.BDate.ToString("MM/dd/yyyy") + " for APP Center", false);
                }
                else
                {
                    App.eLog.wrLog("[err005]: Miss file " + UpdPack_FullPath, false);
                    return;
                }
            }
            else
            {
                App.eLog.wrLog("No update for APP Center", false);
                return;
            }
        }

        /// <summary>
        /// Serialises the SPD dump tool with other holders of the named mutex. If the mutex already
        /// exists, this thread waits for it before launching, and it releases the mutex in finally.
        /// </summary>
        private void LaunchSPDDumpThread()
        {
            bool createNew = false;
            try
            {
                // Requesting initial ownership gives this thread the mutex immediately only when
                // createNew comes back true; otherwise the WaitOne below acquires it.
                spd_mutex = new Mutex(true, "SMBusCommandMutex", out createNew);

                if (!createNew)
                {
                    spd_mutex.WaitOne();
                }

                App.LaunchApp(dmpSpdExe, "", true);
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex638]: LaunchSPDDumpThread() thrown an excption, " + e.Message, false);
            }
            finally
            {
                if (spd_mutex != null)
                {
                    spd_mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Queries WMI for the primary operating system's last boot time; the DMTF string is
        /// converted to a local DateTime. With no result rows the default DateTime is returned.
        /// </summary>
        private DateTime GetLastBootTime()
        {
            DateTime lastBootUpTime = new DateTime();

            ManagementObjectSearcher os = new ManagementObjectSearcher(new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'"));
            foreach (ManagementObject mo in os.Get())
            {
                lastBootUpTime = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
            }

            return lastBootUpTime;
        }

        /// <summary>
        /// Waits up to 20 retries of 30 seconds for connectivity, then starts gcupdExe hidden and
        /// records a successful launch through WrChkKey.
        /// </summary>
        private void LaunchGcupd()
        {
            bool bConnect = false;
            int retry_count = 0;

            bConnect = App.CheckInternetConnection();

            while (!bConnect && retry_count < 20)
            {
                retry_count++;
                Thread.Sleep(30000);
                bConnect = App.CheckInternetConnection();
            }

            if (bConnect)
            {
                // Success is judged by WinExec's return value only, so it shows that the process
                // started, not that the updater finished.
                if (WinExec(gcupdExe, SW_HIDE) <= 31)
                {
                    App.eLog.wrLog("Shell run FenroZo.exe fail", false);
                }
                else
                {
                    WrChkKey();

                }
            }
            else
            {
                App.eLog.wrLog("No internet available, skip launch FenroZo.exe", false);
            }
        }

        /// <summary>
        /// Marks a successful updater launch by writing Chk = 1 as a DWORD under the AppCenter key,
        /// which is opened writable.
        /// </summary>
        private void WrChkKey()
        {
            RegistryKey lm = Registry.LocalMachine;

            try
            {
                lm = lm.OpenSubKey(@"SOFTWARE\GIGABYTE\AppCenter", true);

                if (lm != null)
                {
                    lm.SetValue("Chk", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex110]: Write check fail, " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }
        }

        /// <summary>
        /// Returns true when the setting INI is missing, has no "lsbt" value, or holds a boot time
        /// string that differs from the current one; in the last two cases it stores the current
        /// boot time so later starts in the same session return false.
        /// </summary>
        private bool ChkIsFirstRun()
        {
            StringBuilder strVal = new StringBuilder(256);
            // Queried before the INI check, so the WMI call runs even when the method returns true
            // immediately.
            DateTime lastBootTime = GetLastBootTime();

            if (!bSetIniExist)
                return true;

            WinAPI.GetPrivateProfileString("Setting", "lsbt", "unknown", strVal, 256, App.SettingIni);

            string strInfo = strVal.ToString();

            if (strInfo == "unknown")
            {
                //第一次執行
                WinAPI.WritePrivateProfileString("Setting", "lsbt", lastBootTime.ToString(), App.SettingIni);
                return true;
            }
            else
            {
                // Plain string comparison of DateTime.ToString output; the en-US culture set in
                // the constructor keeps the stored and current formats identical.
                if (strInfo != lastBootTime.ToString())
                {
                    WinAPI.WritePrivateProfileString("Setting", "lsbt", lastBootTime.ToString(), App.SettingIni);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 檢查是否為排程
        /// </summary>
        /// <returns>排程符合條件，回傳 true，反之亦之</returns>
        private bool ChkNdFstUpd()
        {
            // Besides deciding whether the schedule is due, this method loads the stored "lcut"
            // date into the LastUpdTime field, which t5_handler later measures from.
            StringBuilder strVal = new StringBuilder(256);
            DateTime nowTime = DateTime.Now;

            // Without a setting INI nothing can be recorded, so every start counts as due.
            if (!bSetIniExist)
                return true;

            WinAPI.GetPrivateProfileString("Setting", "lcut", "unknown", strVal, 256, App.SettingIni);

            string strInfo = strVal.ToString();

            if (strInfo == "unknown")
            {
                //值不存在，則設定執行檢查，並執行
                WinAPI.WritePrivateProfileString("Setting", "lcut", nowTime.ToShortDateString(), App.SettingIni);
                return true;
            }

            // A stored value that cannot be parsed counts as not due; LastUpdTime is then left as
            // TryParse's default.
            if (!DateTime.TryParse(strInfo, out LastUpdTime))
            {
                App.eLog.wrLog("ChkNdFstUpd(): DateTime.TryParse return false", false);
                return false;
            }

            // The difference is taken in ticks and truncated to whole days. Example: 6.9 days
            // gives 6, not due for weekly; 7.2 days gives 7, which is due.
            TimeSpan tSpan = new TimeSpan(nowTime.Ticks - LastUpdTime.Ticks);
            int intervalDay = (int)(tSpan.TotalDays);
            bool bSchedule = false;

            // Disabled, manual and any other schedule value match no case, so bSchedule stays
            // false.
            switch (App.UpdSchedule)
            {
                case (int)UpdateSchedule.US_Daily:
                    if (intervalDay >= 1)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Weekly:
                    if (intervalDay >= 7)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Monthly:
                    if (intervalDay >= 30)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Quarterly:
                    if (intervalDay >= 90)
                        bSchedule = true;
                    break;
            }

            // A due check writes today's short date back to "lcut", so the next interval counts
            // from now.
            if (bSchedule)
			{
                WinAPI.WritePrivateProfileString("Setting", "lcut", nowTime.ToShortDateString(), App.SettingIni);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps the app image and window background for the current skin colour; both are skipped
        /// when App.bUD_Model is set, and load errors are only logged.
        /// </summary>
        private void UpdIxtelioLogoColor()
        {
            try
            {
                if (!App.bUD_Model)
                {
                    string relPath = $"pack://application:,,,/Images/color{App.skin_color}/AppC.png";
                    img_apc.Source = new BitmapImage(new Uri(relPath));

                    relPath = $"pack://application:,,,/Images/color{App.skin_color}/bg.png";
                    ImageBrush imgBrush = new ImageBrush(new BitmapImage(new Uri(relPath)));

                    root_grid.Background = imgBrush;
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex184]: UpdIxtelioLogoColor(), " + e.Message, false);
            }
        }

        /// <summary>
        /// Parses the downloaded special XML into App.lstNotifyData and sets App.bGetData when
        /// parsing completes. It returns quietly when the file is absent.
        /// </summary>
        private void GetNotifyData()
        {
            if (!File.Exists(App.specialXml))
                return;

            XmlDocument xmldoc = new XmlDocument();

            try
            {
                // The list is cleared first so repeated calls do not accumulate duplicate entries.
                if (App.lstNotifyData.Count != 0)
                    App.lstNotifyData.Clear();

                xmldoc.Load(App.specialXml);

                // Every item node must carry all seven attributes; a missing one throws inside the
                // loop, the catch logs it, and App.bGetData stays unchanged.
                XmlNodeList itemNodes = xmldoc.SelectNodes("contents/cases/items");

                foreach (XmlNode node in itemNodes)
                {
                    string level = node.Attributes["level"].Value;
                    string ap_num = node.Attributes["ap_num"].Value;
                    string ap_name = node.Attributes["ap_name"].Value;
                    // The model attribute is a comma-separated list, so "A,B" becomes two entries;
                    // no whitespace is trimmed.
                    List<string> models = node.Attributes["model"].Value.Split(',').ToList<string>();
                    string ver_start = node.Attributes["ver_start"].Value;
                    string ver_end = node.Attributes["ver_end"].Value;
                    string msg_idx = node.Attributes["msg_idx"].Value;

                    int i_level = App.StrToInt(level);
                    int i_ap_num = App.StrToInt(ap_num);

                    // StrToInt's -1 result marks an unparsable number, and such items are skipped.
                    if (i_level != -1 && i_ap_num != -1)
                    {
                        NotifyData data = new NotifyData(
                            i_level, i_ap_num, ap_name, models, ver_start, ver_end, msg_idx);

                        App.lstNotifyData.Add(data);
                    }
                }

                App.bGetData = true;
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex347]: Read IXTELIOSpecial.xml fail, " + e.Message, false);
            }
        }

        /// <summary>
        /// Returns true if a response stream for webSite can be opened; the stream and client are
        /// disposed right away, and any exception means false.
        /// </summary>
        static bool ConnectToWeb(string webSite)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead(webSite))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries two sites in order and reports connectivity as soon as one answers.
        /// </summary>
        internal static bool CheckInternetConnection()
        {
            if (ConnectToWeb("http://www.northwind.example"))
                return true;

            if (ConnectToWeb("http://www.microsoft.com"))
                return true;

            return false;
        }

        /// <summary>
        /// Completion callback for every DL_File call: status 1 means success. The flag must be
        /// written before Set, because the waiting thread reads bDLSuc as soon as it wakes.
        /// </summary>
        private void DL_UI_Completed_Callback(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            if (Dl_status.DL_Status == 1)
            {
                bDLSuc = true;
            }
            else
            {
                bDLSuc = false;
            }
            dl_arEvent.Set();
        }

        /// <summary>
        /// Progress callback required by the HTTP_DL_LIB constructor; progress is ignored.
        /// </summary>
        private void DL_UI_Callback(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
        }

        /// <summary>
        /// Loads the schedule, version and local build date from the AppCenter key. If the key is
        /// missing, it creates it and falls back to English, colour 0 and schedule 0.
        /// </summary>
        private void GetAppCentVer()
        {
            RegistryKey lm = Registry.LocalMachine;
            string subpath = @"Software\Gigabyte\AppCenter";
            lm = lm.OpenSubKey(subpath);

            if (lm != null)
            {
                try
                {
                    // A missing Schedule value is null, and the int cast throws; the catch then
                    // logs it and skips the version read.
                    App.UpdSchedule = (int)lm.GetValue("Schedule");
                    AppCentVer = (string)lm.GetValue("Version");
                    loc_bDate.BDate = App.GetBuildDate(AppCentVer, ref loc_bDate.Minor);
                    // The key is opened read-only here, so Flush has no pending writes.
                    lm.Flush();
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex045]: Get local App Center version fail, " + e.Message, false);
                }
                finally
                {
                    if (lm != null) lm.Close();
                }
            }
            else
            {
                // Creates the key with its default values, which also sets loc_bDate from the INI
                // build string or the Build constant.
                CreateAppCentKeyInReg();
                App.CurLangId = "eng";
                App.skin_color = 0;

                App.UpdSchedule = 0;
            }

        }

        /// <summary>
        /// Creates the AppCenter key under the parent opened writable and fills in default
        /// language, colour, quarterly schedule and version. The version comes from the setting
        /// INI's "build" entry, or from the Build constant when that entry is missing.
        /// </summary>
        private void CreateAppCentKeyInGbKey()
        {
            RegistryKey lm = Registry.LocalMachine;
            string subpath = @"Software\Gigabyte";
            StringBuilder strVal = new StringBuilder(256);

            // Opening with writable true is required for CreateSubKey; without write access it
            // throws.
            lm = lm.OpenSubKey(subpath, true);

            if (lm != null)
            {
                // CreateSubKey opens the key if it already exists, so repeating this keeps one key
                // and overwrites its values.
                lm = lm.CreateSubKey("AppCenter");

                if (lm != null)
                {
                    try
                    {
                        lm.SetValue("Lang", "eng", RegistryValueKind.String);
                        lm.SetValue("Color", 0, RegistryValueKind.DWord);
                        lm.SetValue("Schedule", (int)UpdateSchedule.US_Quarterly, RegistryValueKind.DWord);

                        // loc_bDate is parsed from the same string that is written as "Version",
                        // so the in-memory and registry versions agree.
                        WinAPI.GetPrivateProfileString("Setting", "build", "unknown", strVal, 256, App.SettingIni);
                        string strInfo = strVal.ToString();

                        if (strInfo == "unknown")
                        {
                            lm.SetValue("Version", Build, RegistryValueKind.String);
                            loc_bDate.BDate = App.GetBuildDate(Build, ref loc_bDate.Minor);
                        }
                        else
                        {
                            lm.SetValue("Version", strInfo, RegistryValueKind.String);
                            loc_bDate.BDate = App.GetBuildDate(strInfo, ref loc_bDate.Minor);
                        }
                    }
                    catch (Exception e)
                    {
                        App.eLog.wrLog("[ex70]: " + e.Message, false);
                    }

                    lm.Close();
                }
                else
                {
                    App.eLog.wrLog("CreateAppCentKeyInGbKey(): Create AppCenter key in HKLM fail", false);
                }
            }
            else
            {
                App.eLog.wrLog("CreateAppCentKeyInGbKey(): Open Gigabyte key in HKLM fail", false);
            }
        }

        /// <summary>
        /// Makes sure the parent vendor key exists, creating it under Software when needed, before
        /// delegating to CreateAppCentKeyInGbKey.
        /// </summary>
        private void CreateAppCentKeyInReg()
        {
            RegistryKey lm = Registry.LocalMachine;
            string subpath = @"Software\Gigabyte";
            StringBuilder strVal = new StringBuilder(256);

            lm = lm.OpenSubKey(subpath, true);

            // The handle opened here only proves the key exists; it is closed because the helper
            // opens its own.
            if (lm != null)
            {
                lm.Close();
                CreateAppCentKeyInGbKey();
            }
            else
            {
                lm = Registry.LocalMachine;
                subpath = @"Software";

                lm = lm.OpenSubKey(subpath, true);

                if (lm != null)
                {
                    lm = lm.CreateSubKey("Gigabyte");

                    if (lm != null)
                    {
                        lm.Close();
                        CreateAppCentKeyInGbKey();
                    }
                    else
                    {
                        App.eLog.wrLog("CreateAppCentKeyInReg(): Create Gigabyte key fail", false);
                    }
                }
                else
                {
                    App.eLog.wrLog("CreateAppCentKeyInReg(): Open Software key in HKLM fail", false);
                }
            }
        }

        /// <summary>
        /// Chooses the layout level from the monitor height: 1080 or less, such as 1080 or 900,
        /// gives GR_1080P; anything taller, such as 1440 or 2160, gives GR_4K.
        /// </summary>
        private int GetResolutionLv()
        {
            int y = MonitorInfo.monitorHeight;

            if (y <= 1080)
                return (int)Goffset.GR_1080P;
            else
                return (int)Goffset.GR_4K;
        }

        /// <summary>
        /// Writes back only the settings whose Gsetting bit SettingWnd set in App.setting, and
        /// applies each change at once. Language reloads strings and menus; colour swaps images and
        /// icons; schedule, autorun, time sync and BIOS language are persisted as DWORD values.
        /// </summary>
        private void ApplySetting()
        {
            RegistryKey lm = Registry.LocalMachine;
            string subpath = @"Software\Gigabyte\AppCenter";
            string strRelPath = "";
            BrushConverter bc = new BrushConverter();

            try
            {
                // Opened writable because every branch below calls SetValue; a null key ends the
                // method before any setting is applied.
                lm = lm.OpenSubKey(subpath, true);

                if (lm == null)
                {
                    App.eLog.wrLog("ApplySetting() OpenSubKey fail", false);
                    return;
                }

                // App.setting is a bitmask, so several sections can run in one call. Example: Lang
                // plus Clr updates both strings and artwork.
                if ((App.setting & Gsetting.GSET_Lang) != 0)
                {
                    lm.SetValue("Lang", App.CurLangId, RegistryValueKind.String);

                    App.GetMultiLangXmlFile(App.CurLangId);
                    // Index 0 is the balloon text used when updates are pending.
                    App.GetMultiLangStr(0, ref strInfo1);

                    if (m_contextMenu.Items.Count > 0)
                    {
                        // The pattern match both checks the item type and binds it, so a separator
                        // or other item at that index is left alone.
                        if (m_contextMenu.Items[(int)CtxMenuIdx.CM_Exit] is Forms.ToolStripMenuItem tsMenuItem)
                        {
                            App.GetMultiLangStr((int)StrIdx.STR_109, ref App.strInfo109);
                            tsMenuItem.Text = App.strInfo109;
                        }

                    }

                    // The WPF menu is relabelled only when it already has items.
                    if (cm.Items.Count > 0)
                    {
                        if (cm.Items[(int)CtxMenuIdx.CM_Exit] is MenuItem tsMenuItem)
                        {
                            App.GetMultiLangStr((int)StrIdx.STR_108, ref App.strInfo108);
                            tsMenuItem.Header = App.strInfo108;
                        }
                    }

                    ChangeStrLang();

                    app_panel.ChangeLang();
                    lvUpd_panel.ChangLang();
                }

                // "Color" is stored as a DWORD and mirrored into App._Color as a string.
                if ((App.setting & Gsetting.GSET_Clr) != 0)
                {
                    lm.SetValue("Color", App.skin_color, RegistryValueKind.DWord);
                    (Application.Current as App)._Color = App.skin_color.ToString();

                    // Images and the window icon are reloaded for the new colour; an icon failure
                    // ends the process with exit code 1.
                    UpdIxtelioLogoColor();

                    try
                    {
                        strRelPath = $"pack://application:,,,/Images/color{App.skin_color}/ApIco.ico";
                        Icon = new BitmapImage(new Uri(strRelPath));
                    }
                    catch (Exception )
                    {
                        App.CusMsgBox("[ex32]: Get an Exception, program will terminated.", IconType.ERR, BtnType.BTN_OK);
                        Environment.Exit(1);
                    }

                    string relPath = $"color{App.skin_color}";

                    // The tray icon keeps its update badge across a colour change: a nonzero
                    // App.iNou selects the icon_n variant.
                    try
                    {
                        if (App.iNou != 0)
                            SetTrayIcon(true);
                        else
                            SetTrayIcon(false);
                    }
                    catch (Exception )
                    {
                        App.CusMsgBox("[ex34]: Get an Exception, program will terminated.", IconType.ERR, BtnType.BTN_OK);
                        Environment.Exit(1);
                    }
                }

                // Only the registry is written; the running t5 timer is not started or stopped
                // here.
                if ((App.setting & Gsetting.GSET_Sch) != 0)
                {
                    lm.SetValue("Schedule", App.UpdSchedule, RegistryValueKind.DWord);
                }

                // Enabling writes the RunOnce entry if it is absent; disabling deletes it.
                if ((App.setting & Gsetting.GSET_ARun) != 0)
                {
                    int iVal = App.bAutoRun ? 1 : 0;
                    lm.SetValue("autorun", iVal, RegistryValueKind.DWord);
                    if (iVal == 1)
                    {
                        SetRunKey();
                    }
                    else
                    {
                        DelAutoRunKey();
                    }
                }

                // The time-correction and BIOS-language values come from App fields that the
                // dialog sets.
                if ((App.setting & Gsetting.GSET_Time) != 0)
                    lm.SetValue("TimeCorrection", App.AutTimeSync, RegistryValueKind.DWord);

                if ((App.setting & Gsetting.GSET_BLang) != 0)
                    lm.SetValue("SetBiosLang", App.AutBLang, RegistryValueKind.DWord);

                lm.Flush();
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex124]: ApplySetting() fail, " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }
        }

        /// <summary>
        /// For each tip, the string is fetched by index into its App.strInfo field and then copied
        /// to the matching App tip property, so both hold the new language.
        /// </summary>
        private void ChangeStrLang()
        {
            App.GetMultiLangStr((int)StrIdx.STR_1, ref App.strInfo1);
            (Application.Current as App).Tip_Preferences = App.strInfo1;

            App.GetMultiLangStr((int)StrIdx.STR_110, ref App.strInfo110); //"Switch to Live Update"
            (Application.Current as App).Tip_Liveupdate = App.strInfo110;

            App.GetMultiLangStr((int)StrIdx.STR_135, ref App.strInfo135);
            (Application.Current as App).Tip_Install = App.strInfo135;

            App.GetMultiLangStr((int)StrIdx.STR_111, ref App.strInfo111);
            (Application.Current as App).Tip_HideWnd = App.strInfo111;

            App.GetMultiLangStr((int)StrIdx.STR_109, ref App.strInfo109);
            (Application.Current as App).Tip_Exit = App.strInfo109;

            App.GetMultiLangStr((int)StrIdx.STR_113, ref App.strInfo113);
            (Application.Current as App).Tip_TabGApp = App.strInfo113;

            App.GetMultiLangStr((int)StrIdx.STR_114, ref App.strInfo114);
            (Application.Current as App).Tip_TabWSet = App.strInfo114;

            App.GetMultiLangStr((int)StrIdx.STR_115, ref App.strInfo115);
            (Application.Current as App).Tip_TabThird = App.strInfo115;

            App.GetMultiLangStr((int)StrIdx.STR_58, ref App.strInfo58);
            (Application.Current as App).Tip_TabUpdate = App.strInfo58;

            App.GetMultiLangStr((int)StrIdx.STR_69, ref App.strInfo69);
            (Application.Current as App).Tip_TabNotInst = App.strInfo69;
        }

        /// <summary>
        /// Searches the machine RunOnce key for a value named "prerun", ignoring case. It also
        /// returns true when the key cannot be opened or reading throws, so callers then skip
        /// writing.
        /// </summary>
        private bool RunOnceValExist()
        {
            RegistryKey lm = Registry.LocalMachine;
            bool bValFound = false;

            try
            {
                string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                lm = lm.OpenSubKey(path);

                if (lm == null)
                {
                    App.eLog.wrLog("RunOnceValExist() Open RunOnce key fail", false);
                    return true;
                }

                foreach (string strName in lm.GetValueNames())
                {
                    // ToLower makes "PreRun", "prerun" and "PRERUN" all match.
                    if (strName.ToLower() == "prerun")
                    {
                        bValFound = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                bValFound = true;
                App.eLog.wrLog("[ex19]: " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }

            return bValFound;
        }

        /// <summary>
        /// Registers PreRun to run at next logon unless an entry is already present.
        /// </summary>
        private void SetRunKey()
        {
            if (!RunOnceValExist())
                SetRunOnce();
        }

        private void SetRunOnce()
        {
            RegistryKey lm = Registry.LocalMachine;

            // Checked again here, so a direct call to SetRunOnce also writes only when the value
            // is absent.
            if (!RunOnceValExist())
            {
                try
                {
                    string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
                    lm = lm.OpenSubKey(path, true);

                    if (lm == null)
                    {
                        App.eLog.wrLog("SetRunOnce() - OpenSubKey return null", false);
                        return;
                    }

                    // The value holds the full PreRun path built in the constructor.
                    lm.SetValue("PreRun", PreRun, RegistryValueKind.String);
                    lm.Flush();
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex34]: " + e.Message, false);
                }
                finally
                {
                    if (lm != null) lm.Close();
                }
            }

            return;
        }

        /// <summary>
        /// Removes the PreRun value from RunOnce. If the value does not exist, DeleteValue throws,
        /// and the catch logs it.
        /// </summary>
        private void DelAutoRunKey()
        {
            RegistryKey lm = Registry.LocalMachine;
            string subpath = "";

            subpath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

            try
            {
                lm = lm.OpenSubKey(subpath, true);

                if (lm == null)
                {
                    App.eLog.wrLog("DelAutoRunKey(): OpenSubKey fail", false);
                    return;
                }

                lm.DeleteValue("PreRun");
                lm.Flush();
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex441]: " + e.Message, false);
            }
            finally
            {
                if (lm != null) lm.Close();
            }
        }

        /// <summary>
        /// Used by the mailslot "2" command; it hides the tray icon before shutting the application
        /// down.
        /// </summary>
        private void ExitAPC()
        {
            m_notifyIcon.Visible = false;
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Loads the colour-specific tray icon, choosing icon_n when updates are pending and icon
        /// otherwise.
        /// </summary>
        private void SetTrayIcon(bool bHaveUpdate)
        {
            string relPath = "";

            if (bHaveUpdate)
            {
                relPath = $"pack://application:,,,/Images/color{App.skin_color}/icon_n.ico";
            }
            else
            {
                relPath = $"pack://application:,,,/Images/color{App.skin_color}/icon.ico";
            }

            var resCalmIco = Application.GetResourceStream(new Uri(relPath));

            Bitmap b = new Bitmap(resCalmIco.Stream);
            IntPtr h = b.GetHicon();

            m_notifyIcon.Icon = System.Drawing.Icon.FromHandle(h);
        }

        /// <summary>
        /// Handles mailslot text whose first character is the command and whose argument, for
        /// commands that take one, starts at index 2. Example: "0 3" sets three pending updates; "3
        /// 7" hides app button 7. Unknown commands are ignored.
        /// </summary>
        private void MsgReached(object sender, MsgNotifydEventArgs e)
        {
            string cmd = "";
            string strVal = "";
            int iVal = 0;

            App.eLog.wrLog("Received mailslot msg: " + e.Msg, false);

            // Only the first character is compared, so "12" is treated as command "1".
            cmd = e.Msg.Substring(0, 1);

            switch (cmd)
            {
                case "0":
                    // Everything after the separator character is the pending update count.
                    strVal = e.Msg.Substring(2);

                    if (!int.TryParse(strVal, out iVal))
                        return;

                    // Stored on App so a later colour change in ApplySetting can restore the
                    // matching tray icon.
                    App.iNou = iVal;

                    // A positive count shows the badged icon and a one-second balloon; zero or a
                    // negative count restores the plain icon.
                    if (iVal > 0)
                    {
                        SetTrayIcon(true);

                        m_notifyIcon.ShowBalloonTip(
                            1000, "Northwind Updates", strInfo1, Forms.ToolTipIcon.Info);
                    }
                    else
                    {
                        var resCalmIco = Application.GetResourceStream(
                            new Uri($"pack://application:,,,/Images/color{App.skin_color}/icon.ico"));

                        Bitmap b = new Bitmap(resCalmIco.Stream);
                        IntPtr h = b.GetHicon();

                        m_notifyIcon.Icon = System.Drawing.Icon.FromHandle(h);
                    }
                    
                    // The count is persisted as "nou" only when the setting INI existed at
                    // startup.
                    if (bSetIniExist)
                        App.WritePrivateProfileString("Setting", "nou", strVal, App.SettingIni);

                    break;


                // Showing the window touches UI objects, so the call is marshalled through the
                // Dispatcher; InvokeUI does nothing when the window is already open.
                case "1":

                    this.Dispatcher.Invoke(new Action
                    (
                        () =>
                        {
                            InvokeUI();
                        }
                    ));

                    break;


                // Exit is marshalled to the UI thread like the show command.
                case "2":

                    this.Dispatcher.Invoke(new Action
                    (
                        () =>
                        {
                            ExitAPC();
                        }
                    ));

                    break;


                // Hides the app button with the given number; a non-numeric argument returns
                // without acting.
                case "3":
                    strVal = e.Msg.Substring(2);

                    if (!int.TryParse(strVal, out iVal))
                        return;

                    app_panel.HideApBtn(iVal, true);
                    break;


                // The reverse of command "3": it restores the given app button.
                case "4":
                    strVal = e.Msg.Substring(2);

                    if (int.TryParse(strVal, out iVal))
                        app_panel.HideApBtn(iVal, false);

                    break;
            }
        }

        /// <summary>
        /// Clicking the update balloon activates an open window or fades a hidden one in.
        /// </summary>
        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            if (bMainUIOpen)
            {
                Activate();
            }
            else
            {
                ShowUI();
            }
        }

        /// <summary>
        /// A left click on the tray icon toggles between fading in and fading out; other buttons
        /// open the context menu instead.
        /// </summary>
        private void m_notifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                if (bMainUIOpen)
                    HideUI();
                else
                    ShowUI();
            }
        }

        /// <summary>
        /// Hides the tray icon first, then closes the window.
        /// </summary>
        private void tsMenuItem_Click(object sender, EventArgs e)
        {
            m_notifyIcon.Visible = false;
            Close();
        }

        private Canvas GetVectCanvas(string xkeyName)
        {
            // TryFindResource returns null for a missing key, and the cast keeps it null, so every
            // caller checks before using the canvas.
            return (Canvas)Application.Current.TryFindResource(xkeyName);
        }

        /// <summary>
        /// Swaps a button's background to its hover vector art, choosing the art by the border's
        /// XAML name; a missing resource leaves the background as it is.
        /// </summary>
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is Border border))
                return;

            Canvas c;
            VisualBrush visualBrush = new VisualBrush();

            switch (border.Name)
            {
                case "CloseBtnBorder":
                    c = GetVectCanvas("CloseHoverBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    CloseBtnBorder.Background = visualBrush;
                    break;

                case "MinimizeBtnBorder":
                    c = GetVectCanvas("MinimizeHoverBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    MinimizeBtnBorder.Background = visualBrush;
                    break;

                case "PreferenceBtnBorder":
                    c = GetVectCanvas("PreferenceHoverBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    PreferenceBtnBorder.Background = visualBrush;
                    break;

                // The switch button shows the page it will switch to: the live-update art on the
                // app page, the app art on the live-update page.
                case "LvUpdBtnBorder":
                    if (curPage == CurPage.APP_Page)
                        c = GetVectCanvas("LvUpdHoverBtn");
                    else
                        c = GetVectCanvas("AppHoverBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    LvUpdBtnBorder.Background = visualBrush;
                    break;
            }
        }

        /// <summary>
        /// Restores the normal vector art for the same buttons that border_MouseEnter changes.
        /// </summary>
        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is Border border))
                return;

            Canvas c;
            VisualBrush visualBrush = new VisualBrush();

            switch (border.Name)
            {
                case "CloseBtnBorder":
                    c = GetVectCanvas("CloseNorBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    CloseBtnBorder.Background = visualBrush;
                    break;

                case "MinimizeBtnBorder":
                    c = GetVectCanvas("MinimizeNorBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    MinimizeBtnBorder.Background = visualBrush;
                    break;

                case "PreferenceBtnBorder":
                    c = GetVectCanvas("PreferenceNorBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    PreferenceBtnBorder.Background = visualBrush;
                    break;

                // Uses the same page rule as the hover case, so art and destination stay matched.
                case "LvUpdBtnBorder":
                    if (curPage == CurPage.APP_Page)
                        c = GetVectCanvas("LvUpdNorBtn");
                    else
                        c = GetVectCanvas("AppNorBtn");

                    if (c == null)
                        return;

                    visualBrush.Visual = c;
                    LvUpdBtnBorder.Background = visualBrush;
                    break;
            }
        }

        /// <summary>
        /// Records which button the press started on, so the release handler acts only on a full
        /// click.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border))
                return;

            // The close and minimize buttons share bMinPressed because both only hide the window
            // to the tray.
            switch (border.Name)
            {
                case "CloseBtnBorder":
                    bMinPressed = true;
                    break;

                case "MinimizeBtnBorder":
                    bMinPressed = true;
                    break;

                case "PreferenceBtnBorder":
                    bPrefPressed = true;
                    break;

                case "LvUpdBtnBorder":
                    bLvUpdPressed = true;
                    break;
            }

            // Marking the press handled stops it from reaching Window_MouseLeftButtonDown, which
            // would otherwise start DragMove.
            e.Handled = true;
        }

        /// <summary>
        /// Performs the button action on release: hide, open preferences, or switch pages.
        /// </summary>
        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border))
                return;

            Canvas c;
            VisualBrush visualBrush = new VisualBrush();

            switch (border.Name)
            {
                // Close does not exit the program; like minimize, it fades the window out.
                case "CloseBtnBorder":
                    if (bMinPressed)
                    {
                        bMinPressed = false;
                        HideUI();
                    }
                    break;

                case "MinimizeBtnBorder":
                    if (bMinPressed)
                    {
                        bMinPressed = false;
                        HideUI();
                    }
                    break;

                case "PreferenceBtnBorder":
                    // App.setting is cleared before the dialog, so after OK it holds only the
                    // flags the user changed this time.
                    App.setting = 0;
                    SettingWnd st = new SettingWnd();
                    st.Owner = this;

                    // ShowDialog blocks until the dialog closes; settings are applied only when it
                    // returns true.
                    bool? setResult = st.ShowDialog();

                    if (setResult == true)
                    {
                        ApplySetting();
                    }
                    break;

                // The page switches only when the new button art is found, so curPage, the tooltip
                // and the shown panel change together.
                case "LvUpdBtnBorder":
                    if (curPage == CurPage.APP_Page)
                    {
                        c = GetVectCanvas("AppHoverBtn");
                        if (c != null)
                        {
                            visualBrush.Visual = c;
                            LvUpdBtnBorder.Background = visualBrush;
                            (Application.Current as App).Tip_SwitchPage = App.strInfo83; //"Switch to APP Center"
                            curPage = CurPage.LvUpd_Page;

                            pageTransitionControl.ShowPage(lvUpd_panel);
                        }
                    }
                    else
                    {
                        c = GetVectCanvas("LvUpdHoverBtn");
                        if (c != null)
                        {
                            visualBrush.Visual = c;
                            LvUpdBtnBorder.Background = visualBrush;
                            (Application.Current as App).Tip_SwitchPage = App.strInfo110; //"Switch to Live Update"
                            curPage = CurPage.APP_Page;

                            pageTransitionControl.ShowPage(app_panel);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Lets the user drag the window by pressing the left button anywhere that no button
        /// handler marked handled.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so the Invoke runs inline. Example: 1000 by 800
        /// is reset to 830 by 630; 1000 by 650 is left alone because both limits must be exceeded.
        /// </summary>
        private void t1_handler(object sender, EventArgs e)
        {
            if (Width > 900.0)
            {
                if (Height > 700.0)
                {
                    this.Dispatcher.Invoke(new Action
                    (
                        () =>
                        {
                            Width = 830.0;
                            Height = 630.0;
                            this.InvalidateVisual();
                            WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    ));
                }
            }
        }

        /// <summary>
        /// Hourly check against LastUpdTime using the same thresholds as ChkNdFstUpd: 1, 7, 30 or
        /// 90 whole days.
        /// </summary>
        private void t5_handler(object sender, EventArgs e)
        {
            DateTime nowTime = DateTime.Now;
            // Example: a weekly schedule with LastUpdTime 7.5 days ago gives 7 whole days, so the
            // updater runs; at 6.9 days it waits for a later tick.
            TimeSpan tSpan = new TimeSpan(nowTime.Ticks - LastUpdTime.Ticks);
            int intervalDay = (int)(tSpan.TotalDays);
            bool bSchedule = false;

            switch (App.UpdSchedule)
            {
                case (int)UpdateSchedule.US_Daily:
                    if (intervalDay >= 1)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Weekly:
                    if (intervalDay >= 7)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Monthly:
                    if (intervalDay >= 30)
                        bSchedule = true;
                    break;

                case (int)UpdateSchedule.US_Quarterly:
                    if (intervalDay >= 90)
                        bSchedule = true;
                    break;
            }

            if (bSchedule)
            {
                // Both the in-memory baseline and "lcut" move to now before launching, so the next
                // run counts from this tick even if the launch fails.
                LastUpdTime = nowTime;
                WinAPI.WritePrivateProfileString("Setting", "lcut", nowTime.ToShortDateString(), App.SettingIni);

                if (WinExec(gcupdExe, SW_HIDE) <= 31)
                {
                    App.eLog.wrLog("t5_handler(): Shell run FenroZo.exe fail", false);
                }
            }

        }

        private void WUSelectedOnly_Handler(object sender, EventArgs e)
        {
            Canvas c;
            VisualBrush visualBrush = new VisualBrush();

            // Hides the window and switches back to the app page, giving the switch button its
            // live-update art.
            HideUI();

            c = GetVectCanvas("LvUpdHoverBtn");
            if (c != null)
            {
                visualBrush.Visual = c;
                LvUpdBtnBorder.Background = visualBrush;
                (Application.Current as App).Tip_SwitchPage = App.strInfo110; //"Switch to Live Update"
                curPage = CurPage.APP_Page;

                pageTransitionControl.ShowPage(app_panel);
            }
        }
    }
}
