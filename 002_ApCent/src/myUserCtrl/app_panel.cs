/*
 * Hosts a three-tab launcher panel: installed utilities read from the registry, Windows setting
 * shortcuts read from ws.xml, and a few detected third-party programs, each laid out as pages of
 * 4-by-6 button grids. The constructor builds the app tab synchronously, posts the other two tabs
 * to the dispatcher, and starts a background task that sorts downloaded notice data into a level-1
 * list (apps whose update package is downloaded and run) and a level-2 list (apps whose button is
 * disabled). Two 4-second DispatcherTimers re-scan the registry and re-detect third-party
 * programs, and a 4-hour timer re-downloads the notice file. All downloads share one HTTP_DL_LIB
 * instance and one AutoResetEvent, and each download call is followed by one wait on that event.
 */
namespace ApCent.myUserCtrl
{
    using brataTec;
    using brataTec.PInvoke;
    using HTTP_LIB;
    using Microsoft.Win32;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml;

    public partial class APP_Panel : UserControl
    {
        /// <summary>
        /// Signature marshalled through Dispatcher.Invoke by SetApBtnState, so a worker thread can
        /// change one app button's tooltip and enabled state.
        /// </summary>
        private delegate void Delg_SetApBtnState(FUParam fp);

        /// <summary>
        /// Signature used with Dispatcher.Invoke to run delg_UpdApBtn on the UI thread; its
        /// argument is 0 when nothing changed and nonzero to rebuild the app grid.
        /// </summary>
        private delegate void Delg_UpdApBtn(int iBtn);

        /// <summary>
        /// SetWindowPos flags, combined in SendWpfWindowBack so that only the Z order changes: 1
        /// keeps the size and 2 keeps the position.
        /// </summary>
        private const uint SWP_NOSIZE = 1;

        private const uint SWP_NOMOVE = 2;

        /// <summary>
        /// Win32 HWND_BOTTOM value, passed as the insert-after handle to place the window at the
        /// bottom of the Z order.
        /// </summary>
        private readonly nint HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Number of 24-button pages for the app tab. Only two grids exist, so at most pages 1 and
        /// 2 are filled.
        /// </summary>
        private int gapp_page_count;

        private int wset_page_count;

        /// <summary>
        /// Index into App.lstApInfo of the last enabled app button the mouse entered.
        /// MenuItem_Click removes this entry when uninstalling. Starts at -1.
        /// </summary>
        private int uninst_num = -1;

        /// <summary>
        /// ApNum of that same hovered button.
        /// </summary>
        private int uninst_item;

        /// <summary>
        /// ApNum of the last uninstall started. While it equals uninst_item, a repeat click is
        /// ignored; each update timer tick resets it to -1.
        /// </summary>
        private int pre_uninst_item;

        /// <summary>
        /// Number of registry entries flagged as services. It grows for each service entry in every
        /// ReadRegData call and is subtracted from the app count when paging.
        /// </summary>
        private int count_of_service;

        /// <summary>
        /// Set when the matching tab is pressed and cleared by switch_to_page.
        /// </summary>
        private bool bGApp_Tab_pressed;

        private bool bWSet_Tab_pressed;

        private bool bThird_Tab_pressed;

        private bool bItemAdded;

        /// <summary>
        /// True from the start of an uninstall until uninst_task finishes; MenuItem_Click refuses a
        /// second uninstall meanwhile.
        /// </summary>
        private bool bUninstalling;

        /// <summary>
        /// Makes App_panel_rootGrid_Loaded run its body once.
        /// </summary>
        private bool bLoaded;

        /// <summary>
        /// True until the first ReadRegData call completes normally. The skip-reason logs in
        /// ReadRegData and ChkPicExist are written only while it is true, so periodic rescans stay
        /// quiet.
        /// </summary>
        private bool bOnce = true;

        /// <summary>
        /// Copy of the entry being uninstalled, taken before it is removed from App.lstApInfo and
        /// read by uninst_task on its worker thread.
        /// </summary>
        private ApInfo unInstApInfo;

        /// <summary>
        /// Download client shared by ApplyLv1ToUI and ChkNotify_Thread. It stays null when
        /// construction fails, and bInitDLoad is then false, so no download is attempted.
        /// </summary>
        private HTTP_DL_LIB http_obj2;

        /// <summary>
        /// Created by ConfigProcNDataTask and started at the end of the constructor.
        /// </summary>
        private Task Task_procNotifyData;

        /// <summary>
        /// Outcome of the last completed download as reported by DL_UI_Completed_Callback2: true
        /// when its status is 1.
        /// </summary>
        private bool bDLSuc2 = true;

        /// <summary>
        /// False when the download client could not be created; it gates every download call.
        /// </summary>
        private bool bInitDLoad = true;

        /// <summary>
        /// Folder under App.tempFolder that receives copies of the apps' skin images. The
        /// constructor empties or creates it, and the app buttons load their images from here.
        /// </summary>
        private string tempPicPath = "";

        /// <summary>
        /// Name of the tab currently shown (GApp_Tab, WSet_Tab or Third_Tab). It is empty until the
        /// panel first loads.
        /// </summary>
        private string curAppPage = "";

        /// <summary>
        /// Name of the app button that took the last left press; the release handler launches only
        /// when the released button has the same name.
        /// </summary>
        private string apBtnName = "";

        /// <summary>
        /// Same press/release pairing for the Windows setting buttons.
        /// </summary>
        private string wsBtnName = "";

        /// <summary>
        /// Same press/release pairing for the third-party buttons.
        /// </summary>
        private string tpBtnName = "";

        private string PrgfilesX86 = "";

        /// <summary>
        /// Private copy of the downloaded app list. The constructor prefixes App.tempFolder to make
        /// it a full path, so ApplyLv1ToUI can parse it after releasing the shared file token.
        /// </summary>
        private string fListXml_copy1 = "fListXml_copy1.xml";

        /// <summary>
        /// One context menu with a single localized Uninstall item, shared by every app button that
        /// has an uninstall command.
        /// </summary>
        private ContextMenu cm = new ContextMenu();

        /// <summary>
        /// Signalled by the download-complete callback. Each DL_File call is followed by one
        /// WaitOne, so downloads through http_obj2 run one after another.
        /// </summary>
        private AutoResetEvent dl_arEvent2 = new AutoResetEvent(initialState: false);

        /// <summary>
        /// Windows setting shortcuts, read from ws.xml on a worker thread before BuildWSetAppGrid
        /// runs on the UI thread.
        /// </summary>
        private List<WSetting> lstWSetData = new List<WSetting>();

        /// <summary>
        /// Third-party programs currently shown.
        /// </summary>
        private List<ThrPartData> lstThrPartData = new List<ThrPartData>();

        /// <summary>
        /// Scratch list that each re-detection refills; it is compared with lstThrPartData by
        /// count.
        /// </summary>
        private List<ThrPartData> lstThrPartData_Tmp = new List<ThrPartData>();

        /// <summary>
        /// 4-second timer that starts a registry rescan thread (UpdApBtn). It is stopped around
        /// operations that change or rebuild the app buttons.
        /// </summary>
        private DispatcherTimer updApBtnTimer = new DispatcherTimer();

        /// <summary>
        /// 4-second timer that re-detects third-party programs; it is started on first load.
        /// </summary>
        private DispatcherTimer thirdPartyTimer = new DispatcherTimer();

        /// <summary>
        /// Timer that re-downloads the notice file; it is started on first load.
        /// </summary>
        private DispatcherTimer chkNotifyTimer = new DispatcherTimer();

        /// <summary>
        /// Two pages per tab. Each page is a 4-row by 6-column grid set up by InitGrid, and the
        /// page switchers slide between page 1 and page 2.
        /// </summary>
        private Grid gapp_grid_1 = new Grid();

        private Grid gapp_grid_2 = new Grid();

        private Grid wset_grid1 = new Grid();

        private Grid wset_grid2 = new Grid();

        private Grid third_part_grid1 = new Grid();

        private Grid third_part_grid2 = new Grid();

        /// <summary>
        /// Order matters here. The temp image folder must exist before CopyPic_Task copies into it.
        /// ReadRegData must run before CopyPic_Task and before the page math, because both use
        /// App.lstApInfo and count_of_service. The app grid is built before its timer starts.
        /// </summary>
        public APP_Panel()
        {
            InitializeComponent();
            // Every fixed third-party path is built from this folder.
            PrgfilesX86 = GetProgramFileX86Folder();
            tempPicPath = App.tempFolder + "APC_Temp";
            fListXml_copy1 = fListXml_copy1.Insert(0, App.tempFolder);
            // An existing image folder is emptied so stale copies do not remain. If the folder
            // cannot be created, an error is shown and the application shuts down.
            if (Directory.Exists(tempPicPath))
            {
                App.expFunc.EmptyFolder(tempPicPath);
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(tempPicPath);
                }
                catch (Exception ex)
                {
                    App.CusMsgBox("[ex268]: Create temp folder APC_Temp fail, " + ex.Message, IconType.ERR, BtnType.BTN_OK);
                    Application.Current.Shutdown(0);
                }
            }
            // A failed download client is not fatal: bInitDLoad turns off every download, and only
            // the local features remain.
            try
            {
                http_obj2 = new HTTP_DL_LIB(DL_UI_Callback2, DL_UI_Completed_Callback2);
                string serverAddr = http_obj2.Get_DL_Server_Addr();
                App.eLog.wrLog("Download server is " + serverAddr);
            }
            catch (Exception ex2)
            {
                bInitDLoad = false;
                App.eLog.wrLog("Create HTTP_DL_LIB instance fail, " + ex2.Message, bWrTime: true);
            }
            ReadRegData(Registry.LocalMachine, ref App.lstApInfo);
            // Copies each app's skin folder into tempPicPath and points tmp_btnNor at the copy;
            // the buttons load their images from tmp_btnNor.
            CopyPic_Task();
            // One Click handler on the menu covers its single item; the app it acts on comes from
            // the last hovered button.
            cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(MenuItem_Click));
            MenuItem menuItem = new MenuItem();
            string uninstallText = "Uninstall";
            App.GetMultiLangStr(108, ref uninstallText);
            menuItem.Header = uninstallText;
            cm.Items.Add(menuItem);
            // Worked example: 30 entries with 2 services give (30 - 2) / 24 = 1, and 30 % 24 = 6
            // is not 0, so there are 2 pages.
            gapp_page_count = (App.lstApInfo.Count - count_of_service) / 24;
            if (App.lstApInfo.Count % 24 != 0)
            {
                gapp_page_count++;
            }
            GApp_switch.PageCount = gapp_page_count;
            GApp_switch.CurPage = 0;
            // bInit true adds the grids' row and column definitions. Later rebuilds pass false
            // because InitGrid appends definitions.
            BuildGAppGrid(bInit: true);
            pageTransitionControl2.ShowPage(gapp_grid_1);
            updApBtnTimer.Tick += updApBtnTimer_handler;
            updApBtnTimer.Interval = new TimeSpan(0, 0, 4);
            updApBtnTimer.Start();
            thirdPartyTimer.Tick += thirdPartyTimer_handler;
            thirdPartyTimer.Interval = new TimeSpan(0, 0, 4);
            chkNotifyTimer.Tick += chkNotifyTimer_handler;
            // TimeSpan(4, 0, 0) is four hours, unlike the two four-second timers above.
            chkNotifyTimer.Interval = new TimeSpan(4, 0, 0);
            // ws.xml is read off the UI thread. Building its buttons is posted back to the
            // dispatcher because the UI elements are created there.
            Task.Factory.StartNew(delegate
            {
                ReadWsXml();
                base.Dispatcher.BeginInvoke(new Action(BuildWSetAppGrid));
            });
            // This task only posts BuildThirPartAppGrid to the dispatcher, so third-party
            // detection and grid building run on the UI thread after the constructor returns.
            Task.Factory.StartNew(delegate
            {
                base.Dispatcher.BeginInvoke(new Action(BuildThirPartAppGrid));
            });
            // ConfigProcNDataTask creates the task and its continuation; Start then runs the
            // wait-then-sort step on the thread pool.
            ConfigProcNDataTask();
            Task_procNotifyData.Start();
        }

        /// <summary>
        /// Only the Windows setting buttons are asked to relabel; the app and third-party buttons
        /// keep their text.
        /// </summary>
        public void ChangeLang()
        {
            foreach (WSetBtn wsBtn in wset_grid1.Children)
            {
                wsBtn.ChangeLanguage();
            }
            foreach (WSetBtn wsBtn in wset_grid2.Children)
            {
                wsBtn.ChangeLanguage();
            }
        }

        /// <summary>
        /// Sets the hidden flag of the app with ApNum _apNum and rebuilds the app grid
        /// synchronously. The rescan timer is paused so a rescan cannot interleave, and it restarts
        /// even when no entry matched.
        /// </summary>
        public void HideApBtn(int _apNum, bool _Hide)
        {
            if (updApBtnTimer.IsEnabled)
            {
                updApBtnTimer.Stop();
            }
            for (int i = 0; i < App.lstApInfo.Count; i++)
            {
                ApInfo apInfo = App.lstApInfo[i];
                if (apInfo.ap_num == _apNum)
                {
                    apInfo.bHide = _Hide;
                    App.lstApInfo[i] = apInfo;
                    Delg_UpdApBtn method = delg_UpdApBtn;
                    // A nonzero argument makes delg_UpdApBtn clear and refill the pages;
                    // AddBtnToPanel skips entries with bHide set.
                    Dispatcher.Invoke(method, 1);
                    break;
                }
            }
            updApBtnTimer.Start();
        }

        /// <summary>
        /// Runs its body only on the first Loaded event. It selects the remembered tab (the app tab
        /// by default) and starts the third-party and notice timers, which the constructor does not
        /// start.
        /// </summary>
        private void App_panel_rootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bLoaded)
            {
                if (curAppPage == "" || curAppPage == "GApp_Tab")
                {
                    curAppPage = "GApp_Tab";
                    GApp_Tab.bIsSelected = true;
                }
                else
                {
                    switch (curAppPage)
                    {
                        case "WSet_Tab":
                            WSet_Tab.bIsSelected = true;
                            break;
                        case "Third_Tab":
                            Third_Tab.bIsSelected = true;
                            break;
                    }
                }
                thirdPartyTimer.Start();
                chkNotifyTimer.Start();
                bLoaded = true;
            }
        }

        /// <summary>
        /// Scans the registry's ApInfo subkeys and appends a valid entry to lstAp for each
        /// installed utility. Used at startup to fill App.lstApInfo and by UpdApBtn to fill a fresh
        /// list for comparison. A subkey is kept only when Spec is 2 and either Special is nonzero
        /// (a service) or MinorVer is 1. It is dropped when its exe is missing or, for a
        /// non-service, when its BtnNor2 image does not exist.
        /// </summary>
        private void ReadRegData(RegistryKey rootKey, ref List<ApInfo> lstAp)
        {
            RegistryKey registryKey = rootKey;
            string name = null;
            string btnNorPath = null;
            // Any root other than HKLM reads a different parent key; every caller shown here
            // passes HKLM.
            if (rootKey == Registry.LocalMachine)
            {
                name = "SOFTWARE\\gigabyte\\AppCenter\\ApInfo";
            }
            else
            {
                name = "Software\\Gigabyte";
            }
            try
            {
                // If the key is absent, OpenSubKey returns null and the next call throws. That
                // lands in the outer catch and leaves lstAp unchanged.
                registryKey = rootKey.OpenSubKey(name);
                string[] subKeyNames = registryKey.GetSubKeyNames();
                registryKey.Close();
                // With no subkeys the method returns here, before bOnce is cleared, so the next
                // pass still logs.
                if (subKeyNames.Length < 1)
                {
                    string noUtilityText = "No NORRANO Utility has been installed.";
                    App.GetMultiLangStr(101, ref noUtilityText);
                    return;
                }
                else
                {
                    foreach (string subKeyName in subKeyNames)
                    {
                        string subKeyPath = string.Empty;
                        string exeFolder = null;
                        int slashIdx = 0;
                        int special = 0;
                        bool bListed = false;
                        // The panel's own subkey is never listed as an app.
                        if (subKeyName.ToLower() == "appcenter")
                        {
                            continue;
                        }
                        subKeyPath = name + "\\" + subKeyName;
                        ApInfo item = default(ApInfo);
                        try
                        {
                            registryKey = rootKey.OpenSubKey(subKeyPath);
                            if (registryKey == null)
                            {
                                continue;
                            }
                            // The casts expect DWORD values. A value of another registry type
                            // throws, and the catch below skips this subkey.
                            if ((int)registryKey.GetValue("Spec", 0) != 2)
                            {
                                continue;
                            }
                            special = (int)registryKey.GetValue("Special", 0);
                            int minorVer = (int)registryKey.GetValue("MinorVer", 0);
                            // Non-service entries qualify only with MinorVer 1. Services add to
                            // count_of_service, which the page math subtracts.
                            if (special == 0)
                            {
                                if (minorVer != 1)
                                {
                                    continue;
                                }
                                item.bIsService = false;
                            }
                            else
                            {
                                item.bIsService = true;
                                count_of_service++;
                            }
                            item.ap_num = (int)registryKey.GetValue("ApNum", 99);
                            item.ap_name = (string)registryKey.GetValue("Name", "");
                            item.exe_path = (string)registryKey.GetValue("Path", "");
                            item.uninstall = (string)registryKey.GetValue("Uninstall", "");
                            // exeFolder keeps the trailing backslash (C:\A\b.exe gives C:\A\), so
                            // ResideAp, a bare file name, is looked up next to the exe.
                            if (item.exe_path != null)
                            {
                                slashIdx = item.exe_path.LastIndexOf('\\');
                                if (slashIdx != -1)
                                {
                                    exeFolder = item.exe_path.Substring(0, slashIdx + 1);
                                }
                            }
                            string unknownText = "Unknown";
                            App.GetMultiLangStr(78, ref unknownText);
                            // A missing Version value becomes the localized Unknown text, so the
                            // later null check on version does not reject such entries.
                            item.version = (string)registryKey.GetValue("Version", unknownText);
                            item.folder = subKeyName;
                            // Only the BtnNor2 value is read. A path that does not exist is
                            // treated as no image; an existing one is mapped into tempPicPath by
                            // GetTmpPicPath.
                            btnNorPath = (string)registryKey.GetValue("BtnNor2");
                            if (btnNorPath != null)
                            {
                                if (File.Exists(btnNorPath))
                                {
                                    item.btnNor = btnNorPath;
                                    item.tmp_btnNor = GetTmpPicPath(item.btnNor);
                                }
                                else
                                {
                                    item.btnNor = null;
                                }
                            }
                            else
                            {
                                item.btnNor = null;
                            }
                            item.resideAp = (string)registryKey.GetValue("ResideAp");
                            // ResideAp is kept only if that file exists in the exe's folder, and
                            // bIsReside records whether it was kept.
                            if (item.resideAp != null)
                            {
                                if (!File.Exists(exeFolder + item.resideAp))
                                {
                                    item.resideAp = null;
                                    item.bIsReside = false;
                                }
                                else
                                {
                                    item.bIsReside = true;
                                }
                            }
                            else
                            {
                                item.bIsReside = false;
                            }
                        }
                        catch (Exception)
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("[ex002]: Read Registry key thrown exception, " + subKeyName + " will be ignore");
                            }
                            continue;
                        }
                        finally
                        {
                            if (registryKey != null)
                            {
                                registryKey.Close();
                                registryKey = null;
                            }
                        }
                        // These checks run after the subkey is closed. Each rejection is logged
                        // only during the first pass.
                        if (item.ap_name == null)
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("Miss \"Name\" value, " + subKeyName + " will be ignore.");
                            }
                            continue;
                        }
                        if (item.exe_path == null)
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("Miss \"Path\" value, " + subKeyName + " will be ignore.");
                            }
                            continue;
                        }
                        if (!File.Exists(item.exe_path))
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("Exe file is not exist, " + subKeyName + " will be ignore.");
                            }
                            continue;
                        }
                        if (item.version == null)
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("Miss \"Version\" value, " + subKeyName + " will be ignore.");
                            }
                            continue;
                        }
                        // A missing Uninstall value is logged but does not skip the entry; its
                        // button then gets no context menu.
                        if (item.uninstall == null && bOnce)
                        {
                            App.eLog.wrLog("Miss \"Uninstall\" value, " + subKeyName + " will be ignore.");
                        }
                        // Services may lack an image. AddBtnToPanel places no button for an entry
                        // with an empty btnNor, so a service without an image stays listed but has
                        // no button.
                        if (special == 0 && item.btnNor == null)
                        {
                            if (bOnce)
                            {
                                App.eLog.wrLog("Miss \"BtnNor\" value, " + subKeyName + " will be ignore.");
                            }
                            continue;
                        }
                        // Duplicates are detected by ap_name, so a second subkey with the same
                        // Name is dropped even if its ApNum differs.
                        foreach (ApInfo listedAp in lstAp)
                        {
                            if (listedAp.ap_name == item.ap_name)
                            {
                                bListed = true;
                                break;
                            }
                        }
                        if (!bListed)
                        {
                            item.bHide = false;
                            lstAp.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (bOnce)
                {
                    App.eLog.wrLog("[ex001]: Open HKLM\\Software\\GIGABYTE throw exception, " + ex.Message);
                }
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }
            }
            if (bOnce)
            {
                bOnce = false;
            }
        }

        /// <summary>
        /// Looks for the listed app with a fixed lowercase name. If its registry key has
        /// LedColorMode 2, it launches AmbLED.exe from the folder of that key's Path with /sa. The
        /// loop stops after the first app with that name, whether or not anything was launched.
        /// </summary>
        private void SetLedToAutoMode()
        {
            RegistryKey registryKey = Registry.LocalMachine;
            string name = "Software\\Gigabyte\\AppCenter\\ApInfo\\AmbientLED";
            foreach (ApInfo apInfo in App.lstApInfo)
            {
                if (apInfo.ap_name.ToLower() != "ambient led")
                {
                    continue;
                }
                try
                {
                    registryKey = registryKey.OpenSubKey(name);
                    if (registryKey != null && (int)registryKey.GetValue("LedColorMode", 0) == 2)
                    {
                        string ambLedPath = (string)registryKey.GetValue("Path", "");
                        if (ambLedPath != "" || ambLedPath != null)
                        {
                            // The folder part keeps the trailing backslash, so the fixed exe name
                            // can be appended directly.
                            int slashIdx = ambLedPath.LastIndexOf('\\');
                            if (slashIdx != -1)
                            {
                                ambLedPath = ambLedPath.Substring(0, slashIdx + 1);
                                ambLedPath += "AmbLED.exe";
                                App.LaunchApp(ambLedPath, "/sa");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.eLog.wrLog("[ex594]: " + ex.Message);
                }
                finally
                {
                    registryKey?.Close();
                }
                break;
            }
        }

        /// <summary>
        /// Fills page 1 from index 0. When there is a second page, page 2 continues from the index
        /// where page 1 stopped.
        /// </summary>
        private void BuildGAppGrid(bool bInit)
        {
            int i = 0;
            if (bInit)
            {
                InitGrid(ref gapp_grid_1);
                InitGrid(ref gapp_grid_2);
            }
            if (App.lstApInfo.Count > 0)
            {
                i = AddBtnToPanel(0, ref gapp_grid_1);
                if (gapp_page_count > 1)
                {
                    i = AddBtnToPanel(i, ref gapp_grid_2);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after ReadWsXml and does nothing when no settings were read,
        /// leaving the tab empty. Example: 30 settings give 2 pages, with 24 on page 1 and 6 on
        /// page 2.
        /// </summary>
        private void BuildWSetAppGrid()
        {
            int i = 0;
            if (lstWSetData.Count == 0)
            {
                return;
            }
            wset_page_count = lstWSetData.Count / 24;
            if (lstWSetData.Count % 24 != 0)
            {
                wset_page_count++;
            }
            WSet_switch.PageCount = wset_page_count;
            WSet_switch.CurPage = 0;
            InitGrid(ref wset_grid1);
            InitGrid(ref wset_grid2);
            i = AddWSetBtnToPanel(0, ref wset_grid1);
            if (wset_page_count > 1)
            {
                i = AddWSetBtnToPanel(i, ref wset_grid2);
            }
            pageTransitionControl3.ShowPage(wset_grid1);
        }

        /// <summary>
        /// Runs on the UI thread. The first detection fills lstThrPartData directly, and only page
        /// 1 is built, so at most 24 programs are shown.
        /// </summary>
        private void BuildThirPartAppGrid()
        {
            GetInstalledThirdPartyApp(bRe_Enum: false);
            AddThridPartyToGrid(bInit: true);
            pageTransitionControl4.ShowPage(third_part_grid1);
        }

        /// <summary>
        /// A 64-bit process, or a 32-bit process under WOW64 (where PROCESSOR_ARCHITEW6432 is set),
        /// gets ProgramFiles(x86); a 32-bit process on 32-bit Windows gets ProgramFiles.
        /// </summary>
        private string GetProgramFileX86Folder()
        {
            if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// bRe_Enum false fills the live list once at startup. bRe_Enum true clears and refills the
        /// scratch list for the timer to compare, so rescans never touch the live list here.
        /// </summary>
        private void GetInstalledThirdPartyApp(bool bRe_Enum)
        {
            if (!bRe_Enum)
            {
                Get_GoogleChrome(ref lstThrPartData);
                Get_GoogleDrive(ref lstThrPartData);
                Get_Intel_XTU(ref lstThrPartData);
                Get_NIS(ref lstThrPartData);
                return;
            }
            if (lstThrPartData_Tmp.Count != 0)
            {
                lstThrPartData_Tmp.Clear();
            }
            Get_GoogleChrome(ref lstThrPartData_Tmp);
            Get_GoogleDrive(ref lstThrPartData_Tmp);
            Get_Intel_XTU(ref lstThrPartData_Tmp);
            Get_NIS(ref lstThrPartData_Tmp);
        }

        /// <summary>
        /// Looks for the launcher stub in each subfolder of a fixed engine folder under Program
        /// Files (x86), using the 64-bit engine folder on x64; the first subfolder that contains it
        /// wins. A missing engine folder makes the enumeration throw, which is swallowed, and
        /// nothing is added.
        /// </summary>
        private void Get_NIS(ref List<ThrPartData> listObj)
        {
            string engineFolder = "";
            string stubPath = "";
            string cmd = "";
            bool bFound = false;
            if (GVar.bIsX64)
            {
                engineFolder = "\\Norton Security\\Engine64";
            }
            else
            {
                engineFolder = "\\Norton Security\\Engine";
            }
            engineFolder = engineFolder.Insert(0, PrgfilesX86);
            try
            {
                foreach (string subFolder in Directory.EnumerateDirectories(engineFolder))
                {
                    stubPath = subFolder + "\\uiStub.exe";
                    if (File.Exists(stubPath))
                    {
                        bFound = true;
                        cmd = stubPath;
                        break;
                    }
                }
                if (bFound)
                {
                    ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Images/third_party/nis.png"));
                    ThrPartData nis = default(ThrPartData);
                    nis.bOpenFolder = false;
                    nis.Name = "Norton Security";
                    nis.imgSrc = imgSrc;
                    nis.Cmd = cmd;
                    listObj.Add(nis);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a fixed browser entry when both its install folder and its exe exist. The icon
        /// comes from the application's pack resources.
        /// </summary>
        private void Get_GoogleChrome(ref List<ThrPartData> listObj)
        {
            string exePath = "\\Google\\Chrome";
            exePath = exePath.Insert(0, PrgfilesX86);
            if (Directory.Exists(exePath))
            {
                exePath += "\\Application\\chrome.exe";
                if (File.Exists(exePath))
                {
                    ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Images/third_party/gchrome.png"));
                    ThrPartData item = default(ThrPartData);
                    item.bOpenFolder = false;
                    item.Name = "Google Chrome";
                    item.imgSrc = imgSrc;
                    item.Cmd = exePath;
                    listObj.Add(item);
                }
            }
        }

        /// <summary>
        /// Same detection pattern. bOpenFolder is true only for this entry, and it is passed on to
        /// ThirPartBtn.
        /// </summary>
        private void Get_GoogleDrive(ref List<ThrPartData> listObj)
        {
            string exePath = "\\Google\\Drive";
            exePath = exePath.Insert(0, PrgfilesX86);
            if (Directory.Exists(exePath))
            {
                exePath += "\\googledrivesync.exe";
                if (File.Exists(exePath))
                {
                    ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Images/third_party/gdrive.png"));
                    ThrPartData item = default(ThrPartData);
                    item.bOpenFolder = true;
                    item.Name = "Google Drive";
                    item.imgSrc = imgSrc;
                    item.Cmd = exePath;
                    listObj.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds an entry when one fixed exe path under Program Files (x86) exists.
        /// </summary>
        private void Get_Intel_XTU(ref List<ThrPartData> listObj)
        {
            string exePath = "\\Intel\\Intel(R) Extreme Tuning Utility\\Client\\XtuUiLauncher.exe";
            exePath = exePath.Insert(0, PrgfilesX86);
            if (File.Exists(exePath))
            {
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Images/third_party/xtu.png"));
                ThrPartData item = default(ThrPartData);
                item.bOpenFolder = false;
                item.Name = "Intel(R) Extreme Tuning Utility";
                item.imgSrc = imgSrc;
                item.Cmd = exePath;
                listObj.Add(item);
            }
        }

        /// <summary>
        /// Same single-path check for another fixed program.
        /// </summary>
        private void Get_XSplit(ref List<ThrPartData> listObj)
        {
            string exePath = "\\SplitmediaLabs\\XSplit Broadcaster\\XSplit.Core.exe";
            exePath = exePath.Insert(0, PrgfilesX86);
            if (File.Exists(exePath))
            {
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Images/third_party/xsplit.png"));
                ThrPartData item = default(ThrPartData);
                item.bOpenFolder = false;
                item.Name = "XSplit";
                item.imgSrc = imgSrc;
                item.Cmd = exePath;
                listObj.Add(item);
            }
        }

        /// <summary>
        /// Does nothing when the list is empty, so an existing grid is left as it was. Otherwise it
        /// refills page 1 from index 0.
        /// </summary>
        private void AddThridPartyToGrid(bool bInit)
        {
            if (lstThrPartData.Count != 0)
            {
                if (bInit)
                {
                    InitGrid(ref third_part_grid1);
                }
                AddThrPartBtnToPanel(0, ref third_part_grid1);
            }
        }

        /// <summary>
        /// Clears the grid, then places up to 24 buttons row by row and returns the index of the
        /// first program not placed.
        /// </summary>
        private int AddThrPartBtnToPanel(int tpidx, ref Grid _grid)
        {
            if (_grid.Children.Count != 0)
            {
                _grid.Children.Clear();
            }
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (tpidx >= lstThrPartData.Count)
                    {
                        return tpidx;
                    }
                    ThrPartData thrPartData = lstThrPartData[tpidx];
                    ThirPartBtn thirPartBtn = new ThirPartBtn(thrPartData.bOpenFolder, thrPartData.Name, thrPartData.Cmd, thrPartData.imgSrc);
                    thirPartBtn.MouseEnter += tpbtn_MouseEnter;
                    thirPartBtn.MouseLeave += tpbtn_MouseLeave;
                    thirPartBtn.MouseLeftButtonDown += tpbtn_MouseLButtonDown;
                    thirPartBtn.MouseLeftButtonUp += tpbtn_MouseLButtonUp;
                    Grid.SetRow(thirPartBtn, i);
                    Grid.SetColumn(thirPartBtn, j);
                    _grid.Children.Add(thirPartBtn);
                    tpidx++;
                }
            }
            return tpidx;
        }

        /// <summary>
        /// Loads App.CurrentPath + ws.xml and turns each child of the wsetting root into a
        /// WSetting; it runs on a worker thread before BuildWSetAppGrid. Any error, including a
        /// missing file or a non-element child that fails the XmlElement cast, stops the reading,
        /// and the entries read so far are kept.
        /// </summary>
        private void ReadWsXml()
        {
            string fileName = App.CurrentPath + "ws.xml";
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.Load(fileName);
                foreach (XmlElement childNode in xmlDocument.SelectSingleNode("wsetting").ChildNodes)
                {
                    string name = childNode.GetAttribute("name");
                    // On Windows 10 and 11, two named entries are skipped, compared
                    // case-insensitively.
                    if ((GVar.OsType == OSTYPE.WIN10 || GVar.OsType == OSTYPE.WIN11) && (name.ToLower() == "notification area icons" || name.ToLower() == "action center"))
                    {
                        continue;
                    }
                    string langId = childNode.GetAttribute("langid");
                    string png = childNode.GetAttribute("png");
                    string cmd = childNode.GetAttribute("cmd");
                    string useRundll = childNode.GetAttribute("userundll");
                    WSetting item = new WSetting(name, langId, png, cmd, useRundll);
                    lstWSetData.Add(item);
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex281]: Read ws.xml fail, " + ex.Message);
            }
        }

        /// <summary>
        /// For each app with an image path, finds a fixed folder name in the lowercased path and
        /// takes the folder after it as the app folder. It then copies that app's skin folder
        /// recursively into tempPicPath\app\skin2 and points tmp_btnNor at the copy.
        /// </summary>
        private void CopyPic_Task()
        {
            for (int i = 0; i < App.lstApInfo.Count; i++)
            {
                ApInfo apInfo = App.lstApInfo[i];
                string btnNorLower = null;
                string skinFolder = "";
                string tmpSkinFolder = tempPicPath + "\\";
                int apFolderStart = -1;
                int apFolderEnd = -1;
                if (!string.IsNullOrEmpty(apInfo.btnNor))
                {
                    btnNorLower = apInfo.btnNor.ToLower();
                    apFolderStart = btnNorLower.IndexOf("gigabyte");
                    if (apFolderStart != -1)
                    {
                        // +9 skips the 8-character matched name and the backslash after it.
                        // Example for ...\name\tool\skin2\n.png: apFolder is tool, and skinFolder
                        // ends at \tool\skin2, because apFolderEnd + 6 takes the backslash and
                        // five more characters. tmp_btnNor becomes tempPicPath +
                        // \tool\skin2\n.png.
                        apFolderStart += 9;
                        apFolderEnd = btnNorLower.IndexOf('\\', apFolderStart);
                        if (apFolderEnd != -1)
                        {
                            string apFolder = btnNorLower.Substring(apFolderStart, apFolderEnd - apFolderStart);
                            // Requires another backslash after the app folder, so the image must
                            // sit in a subfolder of it.
                            if (btnNorLower.IndexOf('\\', apFolderEnd + 1) != -1)
                            {
                                skinFolder = btnNorLower.Substring(0, apFolderEnd + 6);
                                tmpSkinFolder = tmpSkinFolder + apFolder + "\\skin2";
                                try
                                {
                                    App.expFunc.DirectoryCopy(skinFolder, tmpSkinFolder, bRecursive: true);
                                }
                                catch (Exception ex)
                                {
                                    App.eLog.wrLog("[ex227]: Copy picture fail, " + ex.Message);
                                    // A failed copy is fatal at startup: the process exits with
                                    // code 1.
                                    Environment.Exit(1);
                                }
                                // Built from the lowercased path, so tmp_btnNor is lowercase.
                                apInfo.tmp_btnNor = tempPicPath + btnNorLower.Substring(apFolderStart - 1);
                                App.lstApInfo[i] = apInfo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates, without starting, the task that waits up to 5 seconds (five 1-second sleeps)
        /// for App.bGetData and then sorts the notice data into the level lists. Its continuation
        /// runs on a pool thread: the level-2 disabling is pushed to the UI thread, and the level-1
        /// updates run right there with the rescan timer paused.
        /// </summary>
        private void ConfigProcNDataTask()
        {
            Task_procNotifyData = new Task(delegate
            {
                for (int secondsLeft = 5; !App.bGetData && secondsLeft > 0; secondsLeft--)
                {
                    Thread.Sleep(1000);
                }
                SortingNotifyData();
            });
            Task_procNotifyData.ContinueWith(delegate
            {
                base.Dispatcher.Invoke(new Action(ApplyLv2ToUI));
                updApBtnTimer.Stop();
                ApplyLv1ToUI();
                updApBtnTimer.Start();
            });
        }

        /// <summary>
        /// True when a process with this name runs from exactly _path + name, compared
        /// case-insensitively. An exception while reading a process's main module leaves this
        /// method and is caught by the caller's per-package catch.
        /// </summary>
        private bool ChkProcessIsRunning(string _path, string name)
        {
            bool result = false;
            Process[] processesByName = Process.GetProcessesByName(name);
            string fullPath = _path + name;
            foreach (Process process in processesByName)
            {
                string procPath = process.MainModule.FileName.ToLower();
                string wantedPath = fullPath.ToLower();
                if (procPath == wantedPath)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Force-update step. It blocks on sleeps and download waits, so it runs off the UI thread,
        /// and it returns at once without an Internet connection. It takes the shared
        /// App.bfListXml_InUse token by polling every second, re-downloads the app list, copies it
        /// to fListXml_copy1, and releases the token before parsing the copy. Each level-1 app
        /// found in the list then gets ver2.ini and its package downloaded.
        /// </summary>
        private void ApplyLv1ToUI()
        {
            List<UAPInfo> lstUpdAp = new List<UAPInfo>();
            int iFound = 0;
            if (!App.CheckInternetConnection())
            {
                return;
            }
            App.eLog.wrLog("[msg_278]: Waiting for fListXml.xml token");
            while (App.bfListXml_InUse)
            {
                Thread.Sleep(1000);
            }
            // From here on, every return path clears the flag again.
            App.bfListXml_InUse = true;
            // The old list is deleted first, so the existence check after the download shows
            // whether this download produced a file.
            if (File.Exists(App.XmlApList))
            {
                try
                {
                    File.Delete(App.XmlApList);
                }
                catch (Exception ex)
                {
                    App.eLog.wrLog("[ex683]: Delete fList.xml fail, " + ex.Message);
                }
            }
            if (!bInitDLoad)
            {
                App.bfListXml_InUse = false;
                return;
            }
            http_obj2.DL_File("", "fList.xml", App.tempFolder);
            // DL_UI_Completed_Callback2 releases this wait whether the download succeeded or not.
            dl_arEvent2.WaitOne();
            if (!File.Exists(App.XmlApList))
            {
                App.eLog.wrLog("Miss fList.xml, skip force update");
                App.bfListXml_InUse = false;
                return;
            }
            try
            {
                try
                {
                    // The finally frees the token even if the copy fails; the parsing below uses
                    // only the private copy.
                    File.Copy(App.XmlApList, fListXml_copy1, overwrite: true);
                }
                finally
                {
                    App.bfListXml_InUse = false;
                }
                App.eLog.wrLog("[msg_279]: Release fListXml.xml token");
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(fListXml_copy1);
                foreach (XmlNode folderNode in xmlDocument.SelectNodes("xml_data/folder_list/folder"))
                {
                    string folderName = folderNode.Attributes["name"].Value;
                    int apNum = App.StrToInt(folderNode.Attributes["ap_num"].Value);
                    // App.StrToInt returning -1 marks an unusable ap_num, and that folder is
                    // skipped.
                    if (apNum != -1)
                    {
                        foreach (int lv1ApNum in App.lstLv1App)
                        {
                            if (lv1ApNum == apNum)
                            {
                                iFound++;
                                lstUpdAp.Add(new UAPInfo(apNum, folderName, "", 0L));
                            }
                        }
                    }
                    // Stops scanning once the number of matches equals the number of level-1
                    // entries; for example, lstLv1App {5, 7} stops after the folders for 5 and 7.
                    // With an empty level-1 list this breaks after the first folder and lstUpdAp
                    // stays empty.
                    if (iFound == App.lstLv1App.Count)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex2)
            {
                App.eLog.wrLog("[ex421]: Read fList.xml date fail,  " + ex2.Message);
            }
            for (int i = 0; i < lstUpdAp.Count; i++)
            {
                UAPInfo uapInfo = lstUpdAp[i];
                try
                {
                    string folderPath = App.tempFolder + uapInfo.Folder + "\\";
                    string packName = "";
                    string path = folderPath;
                    http_obj2.DL_File(uapInfo.Folder, "ver2.ini", folderPath);
                    dl_arEvent2.WaitOne();
                    // ReadIni reads the build and size from the downloaded ver2.ini. An INI
                    // without Ver, or with a non-numeric Size, skips this app.
                    if (!ReadIni(App.tempFolder, uapInfo.Folder, ref uapInfo.Build, ref uapInfo.fSize))
                    {
                        continue;
                    }
                    // App.InsertBuildStr turns the build text into the package file name, which is
                    // both downloaded and checked against running processes.
                    packName = App.InsertBuildStr(uapInfo.Build);
                    path += packName;
                    if (ChkProcessIsRunning(folderPath, packName))
                    {
                        continue;
                    }
                    http_obj2.DL_File(uapInfo.Folder, packName, folderPath);
                    dl_arEvent2.WaitOne();
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    // A size that differs from the INI's Size skips the launch, and the downloaded
                    // file is left in place.
                    if (new FileInfo(path).Length != uapInfo.fSize)
                    {
                        continue;
                    }
                    // The button is disabled with an update tooltip before the launch, and the
                    // launch waits for the package to exit. Afterwards the button is re-enabled
                    // with the build text as its tooltip.
                    FUParam fp = new FUParam(bDis: true, uapInfo.uApNum, "Update now.");
                    SetApBtnState(fp);
                    if (App.LaunchApp(path, "", true) != 0)
                    {
                        App.eLog.wrLog("[msg211]: Launch UpdPack.exe for " + uapInfo.Folder + " fail.");
                    }
                    fp = new FUParam(bDis: false, uapInfo.uApNum, uapInfo.Build);
                    SetApBtnState(fp);
                }
                catch (Exception ex3)
                {
                    App.eLog.wrLog("[ex259]: Force update task fail,  " + ex3.Message);
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread. It disables each level-2 app's button and gives it a fixed
        /// tooltip, searching page 1 and then page 2 when there is a second page. Apps without a
        /// button are simply not found.
        /// </summary>
        private void ApplyLv2ToUI()
        {
            foreach (int apNum in App.lstLv2App)
            {
                bool bFound = false;
                for (int i = 0; i < gapp_grid_1.Children.Count; i++)
                {
                    AppBtn appBtn = (AppBtn)gapp_grid_1.Children[i];
                    if (appBtn.ApNum == apNum)
                    {
                        appBtn.ToolTipText = "APP need to update for use.";
                        appBtn.bDisable = true;
                        gapp_grid_1.Children[i] = appBtn;
                        bFound = true;
                        break;
                    }
                }
                if (bFound || gapp_page_count <= 1)
                {
                    continue;
                }
                for (int j = 0; j < gapp_grid_2.Children.Count; j++)
                {
                    AppBtn appBtn2 = (AppBtn)gapp_grid_2.Children[j];
                    if (appBtn2.ApNum == apNum)
                    {
                        appBtn2.ToolTipText = "APP need to update for use.";
                        appBtn2.bDisable = true;
                        gapp_grid_2.Children[j] = appBtn2;
                        bFound = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds App.lstNotifyData from App.specialXml, one entry per contents/cases/items node.
        /// The list is cleared before loading, so a failed load leaves it empty or partial. Every
        /// attribute read here is required: a missing one throws, and the catch keeps the entries
        /// read before it. Entries whose level or ap_num does not parse are dropped.
        /// </summary>
        private void GetNotifyData2()
        {
            if (!File.Exists(App.specialXml))
            {
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                if (App.lstNotifyData.Count != 0)
                {
                    App.lstNotifyData.Clear();
                }
                xmlDocument.Load(App.specialXml);
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes("contents/cases/items");
                foreach (XmlNode itemNode in xmlNodeList)
                {
                    string levelText = itemNode.Attributes["level"].Value;
                    string apNumText = itemNode.Attributes["ap_num"].Value;
                    string apName = itemNode.Attributes["ap_name"].Value;
                    // An empty model attribute splits into one empty string, which InModelList
                    // treats as matching every model.
                    List<string> modelList = itemNode.Attributes["model"].Value.Split(',').ToList();
                    string verStart = itemNode.Attributes["ver_start"].Value;
                    string verEnd = itemNode.Attributes["ver_end"].Value;
                    string msgIdx = itemNode.Attributes["msg_idx"].Value;
                    int level = App.StrToInt(levelText);
                    int apNum = App.StrToInt(apNumText);
                    if (level != -1 && apNum != -1)
                    {
                        App.lstNotifyData.Add(new NotifyData(level, apNum, apName, modelList, verStart, verEnd, msgIdx));
                    }
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex347]: Read IXTELIOSpecial.xml fail, " + ex.Message);
            }
        }

        /// <summary>
        /// Runs SetBtnState directly when already on the UI thread. Otherwise it marshals the call
        /// synchronously through Dispatcher.Invoke, so the caller continues only after the button
        /// is updated.
        /// </summary>
        private void SetApBtnState(FUParam p)
        {
            if (base.Dispatcher.CheckAccess())
            {
                SetBtnState(p);
                return;
            }
            Delg_SetApBtnState method = SetBtnState;
            Dispatcher.Invoke(method, p);
        }

        /// <summary>
        /// Finds the app button whose ApNum matches and applies the tooltip and disabled flag. Page
        /// 2 is searched only when page 1 has no match and there is more than one page.
        /// </summary>
        private void SetBtnState(FUParam p)
        {
            bool bFound = false;
            for (int i = 0; i < gapp_grid_1.Children.Count; i++)
            {
                AppBtn appBtn = (AppBtn)gapp_grid_1.Children[i];
                if (appBtn.ApNum == p.iApNum)
                {
                    appBtn.ToolTipText = p.sTip;
                    appBtn.bDisable = p.bDisBtn;
                    gapp_grid_1.Children[i] = appBtn;
                    bFound = true;
                    break;
                }
            }
            if (bFound || gapp_page_count <= 1)
            {
                return;
            }
            for (int j = 0; j < gapp_grid_2.Children.Count; j++)
            {
                AppBtn appBtn2 = (AppBtn)gapp_grid_2.Children[j];
                if (appBtn2.ApNum == p.iApNum)
                {
                    appBtn2.ToolTipText = p.sTip;
                    appBtn2.bDisable = p.bDisBtn;
                    gapp_grid_2.Children[j] = appBtn2;
                    break;
                }
            }
        }

        /// <summary>
        /// An empty model attribute yields the single item "" and matches every model. Otherwise
        /// the model name must equal one item, ignoring case: a list A,B matches b, while an item
        /// with a trailing space does not match.
        /// </summary>
        private bool InModelList(NotifyData nfData, string model_name)
        {
            bool result = false;
            if (nfData.ModelList.Count == 1 && nfData.ModelList[0] == "")
            {
                result = true;
            }
            else
            {
                foreach (string model in nfData.ModelList)
                {
                    if (model.ToLower() == model_name.ToLower())
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Recomputes App.lstLv1App and App.lstLv2App from App.lstNotifyData. An entry applies to
        /// an installed app when the ap_num matches, the current model is listed, and the installed
        /// version lies strictly between ver_start and ver_end. Level 1 adds the app to the
        /// force-update list and level 2 to the disable list; other levels are ignored. Both lists
        /// are cleared first, so with no notice data they end up empty.
        /// </summary>
        private void SortingNotifyData()
        {
            // Works on a snapshot, because this runs on worker threads while UpdApBtn may replace
            // App.lstApInfo on the UI thread.
            List<ApInfo> lstAp = App.lstApInfo.ToList();
            App.lstLv1App.Clear();
            App.lstLv2App.Clear();
            if (App.lstNotifyData.Count == 0)
            {
                App.eLog.wrLog("App.lstNotifyData.Count == 0");
                return;
            }
            foreach (NotifyData notifyData in App.lstNotifyData)
            {
                foreach (ApInfo apInfo in lstAp)
                {
                    // Several matching notice entries can add the same ApNum more than once.
                    if (notifyData.Ap_Num != apInfo.ap_num || !InModelList(notifyData, App.modelName) || !CheckBuildDate(apInfo.version, notifyData.ver_start, notifyData.ver_end))
                    {
                        continue;
                    }
                    switch (notifyData.level)
                    {
                        case 1:
                            App.eLog.wrLog($"[msg_541]: lstLv1App.Add(), Name: {apInfo.ap_name}, ver: {apInfo.version}, ver_end: {notifyData.ver_end}");
                            App.lstLv1App.Add(notifyData.Ap_Num);
                            break;
                        case 2:
                            App.lstLv2App.Add(notifyData.Ap_Num);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Download-complete callback. Status 1 counts as success, and the event is set in every
        /// case, so the waiting thread always resumes.
        /// </summary>
        private void DL_UI_Completed_Callback2(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            if (Dl_status.DL_Status == 1)
            {
                bDLSuc2 = true;
            }
            else
            {
                bDLSuc2 = false;
            }
            dl_arEvent2.Set();
        }

        /// <summary>
        /// Progress callback; progress is not used.
        /// </summary>
        private void DL_UI_Callback2(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
        }

        /// <summary>
        /// Returns the Version value of the named ApInfo subkey, or the fixed text BXX.XXXX.X when
        /// the key or value is missing or the read fails.
        /// </summary>
        private string GetApVersion(string Name)
        {
            string result = "BXX.XXXX.X";
            RegistryKey registryKey = Registry.LocalMachine;
            string name = null;
            name = "SOFTWARE\\Gigabyte\\AppCenter\\ApInfo\\" + Name;
            try
            {
                registryKey = Registry.LocalMachine.OpenSubKey(name);
                if (registryKey != null)
                {
                    result = (string)registryKey.GetValue("Version", "BXX.XXXX.X");
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex541]: Get APP Version fail,  " + ex.Message);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when installedVer is strictly after verStart and strictly before verEnd,
        /// comparing the build date first and the minor number when the dates are equal. An empty
        /// verStart means no lower bound. An empty or unparsable verEnd, or an unparsable installed
        /// or start version, gives false. Example: installed B21.0315.2, start B21.0315.1, end
        /// B21.0401.0 gives true, because the dates tie with start and minor 2 &gt; 1. Installed
        /// B21.0315.1 gives false.
        /// </summary>
        private bool CheckBuildDate(string installedVer, string verStart, string verEnd)
        {
            bool result = false;
            BuildDate installed = default(BuildDate);
            BuildDate start = default(BuildDate);
            BuildDate end = default(BuildDate);
            bool bAfterStart = false;
            bool bBeforeEnd = false;
            int cmp = 0;
            if (InvaildString(installedVer))
            {
                return false;
            }
            if (InvaildString(verEnd))
            {
                return false;
            }
            installed.BDate = GetBuildDate(installedVer, ref installed.Minor);
            if (installed.BDate.Equals(DateTime.MinValue))
            {
                return false;
            }
            if (verStart != null && verStart != "")
            {
                start.BDate = GetBuildDate(verStart, ref start.Minor);
                if (start.BDate.Equals(DateTime.MinValue))
                {
                    return false;
                }
                cmp = DateTime.Compare(installed.BDate, start.BDate);
                if (cmp > 0)
                {
                    bAfterStart = true;
                }
                else if (cmp == 0 && installed.Minor > start.Minor)
                {
                    bAfterStart = true;
                }
            }
            else
            {
                bAfterStart = true;
            }
            end.BDate = GetBuildDate(verEnd, ref end.Minor);
            if (end.BDate.Equals(DateTime.MinValue))
            {
                return false;
            }
            cmp = DateTime.Compare(installed.BDate, end.BDate);
            if (cmp < 0)
            {
                bBeforeEnd = true;
            }
            else if (cmp == 0 && installed.Minor < end.Minor)
            {
                bBeforeEnd = true;
            }
            if (bAfterStart && bBeforeEnd)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Null, empty and all-whitespace text all count as invalid.
        /// </summary>
        private bool InvaildString(string str)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses version text shaped like B21.0315.2. Characters 1-2 are the year after 2000, 4-5
        /// the month and 6-7 the day, and everything from index 9 is the minor number written to
        /// minor. Short, non-numeric or impossible date text returns DateTime.MinValue, which
        /// callers treat as invalid; minor may already have been set by then.
        /// </summary>
        internal static DateTime GetBuildDate(string strDate, ref int minor)
        {
            string s;
            int year = 0;
            int month = 0;
            int day = 0;
            DateTime result = default(DateTime);
            try
            {
                s = strDate.Substring(1, 2);
                year = int.Parse(s);
                year += 2000;
                s = strDate.Substring(4, 2);
                month = int.Parse(s);
                s = strDate.Substring(6, 2);
                day = int.Parse(s);
                s = strDate.Substring(9);
                minor = int.Parse(s);
                result = new DateTime(year, month, day);
            }
            catch (Exception ex)
            {
                result = DateTime.MinValue;
                App.eLog.wrLog("[ex235]: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads Ver and Size from the Info section of path + folder\ver2.ini with
        /// GetPrivateProfileString. It returns false when Ver gives the unknown default or Size
        /// does not parse as a long. A missing file yields the defaults, so it fails on Ver.
        /// </summary>
        private bool ReadIni(string path, string folder, ref string build, ref long f_size)
        {
            bool result = true;
            int nSize = 256;
            string lpFileName = path + folder + "\\ver2.ini";
            StringBuilder stringBuilder = new StringBuilder(nSize);
            WinAPI.GetPrivateProfileString("Info", "Ver", "unknown", stringBuilder, nSize, lpFileName);
            build = stringBuilder.ToString();
            if (build == "unknown")
            {
                return false;
            }
            WinAPI.GetPrivateProfileString("Info", "Size", "0", stringBuilder, nSize, lpFileName);
            if (!long.TryParse(stringBuilder.ToString(), out f_size))
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Fills up to 4 rows of 6 cells starting at apidx and returns the next unplaced index,
        /// which BuildGAppGrid uses to continue on page 2. Entries with no image or marked hidden
        /// advance apidx without using a cell, so a page can hold 24 buttons while consuming more
        /// than 24 entries.
        /// </summary>
        private int AddBtnToPanel(int apidx, ref Grid _grid)
        {
            for (int i = 0; i < 4; i++)
            {
                int j = 0;
                while (j < 6)
                {
                    if (apidx > App.lstApInfo.Count - 1)
                    {
                        break;
                    }
                    ApInfo apInfo = App.lstApInfo[apidx];
                    if (string.IsNullOrEmpty(apInfo.btnNor) || apInfo.bHide)
                    {
                        apidx++;
                        continue;
                    }
                    // apidx is the entry's position in App.lstApInfo. The hover handler stores it
                    // as uninst_num, so the grid must be rebuilt whenever the list changes.
                    AppBtn appBtn = new AppBtn(apidx, apInfo.ap_name, apInfo.ap_num, apInfo.version, apInfo.exe_path, apInfo.tmp_btnNor, apInfo.tmp_btnOn, apInfo.resideAp);
                    appBtn.HorizontalAlignment = HorizontalAlignment.Center;
                    appBtn.MouseEnter += apbtn_MouseEnter;
                    appBtn.MouseLeave += apbtn_MouseLeave;
                    appBtn.MouseLeftButtonDown += apbtn_MouseLButtonDown;
                    appBtn.MouseLeftButtonUp += apbtn_MouseLButtonUp;
                    appBtn.ToolTipText = apInfo.ap_name + " " + apInfo.version;
                    // Only apps with an uninstall command get the shared context menu.
                    if (apInfo.uninstall != null && appBtn.ContextMenu == null)
                    {
                        appBtn.ContextMenu = cm;
                    }
                    Grid.SetRow(appBtn, i);
                    Grid.SetColumn(appBtn, j);
                    _grid.Children.Add(appBtn);
                    apidx++;
                    j++;
                }
            }
            return apidx;
        }

        /// <summary>
        /// Same 4-by-6 placement for settings, without skipping any; returns the index of the first
        /// setting not placed.
        /// </summary>
        private int AddWSetBtnToPanel(int wsidx, ref Grid _grid)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (wsidx >= lstWSetData.Count)
                    {
                        return wsidx;
                    }
                    WSetting wSetting = lstWSetData[wsidx];
                    WSetBtn wSetBtn = new WSetBtn(wSetting.Name, wSetting.Langid, wSetting.Png, wSetting.Cmd, wSetting.Use_rundll);
                    wSetBtn.MouseEnter += wsbtn_MouseEnter;
                    wSetBtn.MouseLeave += wsbtn_MouseLeave;
                    wSetBtn.MouseLeftButtonDown += wsbtn_MouseLButtonDown;
                    wSetBtn.MouseLeftButtonUp += wsbtn_MouseLButtonUp;
                    Grid.SetRow(wSetBtn, i);
                    Grid.SetColumn(wSetBtn, j);
                    _grid.Children.Add(wSetBtn);
                    wsidx++;
                }
            }
            return wsidx;
        }

        /// <summary>
        /// Appends 6 columns and 4 rows. Calling it again on the same grid would add more
        /// definitions, which is why rebuilds pass bInit false.
        /// </summary>
        private void InitGrid(ref Grid _grid)
        {
            _grid.ShowGridLines = false;
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.Margin = new Thickness(55.0, 22.0, 55.0, 40.0);
        }

        /// <summary>
        /// Finds the first color in the lowercased path. When the character right after the
        /// six-character token starting there differs from scolor's text, every occurrence of that
        /// token is replaced with color + scolor. Returns null when the path has no color.
        /// </summary>
        private string SelectBtnColor(int scolor, string path)
        {
            int colorIdx = -1;
            string colorPart = "";
            path = path.ToLower();
            colorIdx = path.IndexOf("color");
            if (colorIdx == -1)
            {
                return null;
            }
            colorPart = path.Substring(colorIdx, 6);
            if (path.Substring(colorIdx + 6, 1) != scolor.ToString())
            {
                path = path.Replace(colorPart, "color" + scolor);
            }
            return path;
        }

        /// <summary>
        /// Checks that color variants 0 to 2 of the image exist, or 0 to 3 when App.chipsetType is
        /// 2. Each pass replaces the six-character token at the first color position with color +
        /// i, so ...color1.png tests color0, color1 and color2. Returns false at the first missing
        /// file, or when the path has no color.
        /// </summary>
        private bool ChkPicExist(string picPath)
        {
            int startIndex = -1;
            int colorCount;
            string oldValue = null;
            colorCount = ((App.chipsetType != "2") ? 3 : 4);
            picPath = picPath.ToLower();
            startIndex = picPath.IndexOf("color");
            if (startIndex == -1)
            {
                if (bOnce)
                {
                    App.eLog.wrLog("Invaild path: " + picPath);
                }
                return false;
            }
            for (int i = 0; i < colorCount; i++)
            {
                oldValue = picPath.Substring(startIndex, 6);
                picPath = picPath.Replace(oldValue, "color" + i);
                if (!File.Exists(picPath))
                {
                    if (bOnce)
                    {
                        App.eLog.wrLog("miss " + picPath);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites the three-character sz token (sz plus one digit) to use App.resolution; for
        /// example, btn_sz1.png with resolution 2 becomes btn_sz2.png. Returns null when the path
        /// has no sz.
        /// </summary>
        private string ChkNorBtnExist(string path)
        {
            int szIdx = -1;
            string szPart = "";
            path = path.ToLower();
            szIdx = path.IndexOf("sz");
            if (szIdx == -1)
            {
                return null;
            }
            szPart = path.Substring(szIdx, 3);
            if (path.Substring(szIdx + 2, 1) != App.resolution.ToString())
            {
                path = path.Replace(szPart, "sz" + App.resolution.ToString());
            }
            return path;
        }

        /// <summary>
        /// Returns the application resource with this key cast to Canvas; TryFindResource gives
        /// null when the key is absent.
        /// </summary>
        private Canvas GetVectCanvas2(string xkeyName)
        {
            return (Canvas)Application.Current.TryFindResource(xkeyName);
        }

        /// <summary>
        /// Maps a source image path into tempPicPath, keeping everything after an 8-character fixed
        /// folder name matched ignoring case. For example, ...\name\tool\skin2\n.png becomes
        /// tempPicPath + \tool\skin2\n.png. Returns empty text when the path is empty or lacks that
        /// name.
        /// </summary>
        private string GetTmpPicPath(string srcPic)
        {
            string result = "";
            int vendorIdx = -1;
            if (srcPic == "" || srcPic == null)
            {
                return result;
            }
            vendorIdx = srcPic.ToLower().IndexOf("gigabyte");
            if (vendorIdx != -1)
            {
                result = srcPic.Substring(vendorIdx + 8);
                result = result.Insert(0, tempPicPath);
            }
            return result;
        }

        /// <summary>
        /// Moves the main window to the bottom of the Z order without moving or resizing it;
        /// nothing happens when App.this_wnd is not set.
        /// </summary>
        private void SendWpfWindowBack()
        {
            if (App.this_wnd != IntPtr.Zero)
            {
                App.SetWindowPos(App.this_wnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
            }
        }

        /// <summary>
        /// Deselects the current tab and hides its grid; switch_to_page calls it before showing the
        /// new tab.
        /// </summary>
        private void unselected_before_page()
        {
            switch (curAppPage)
            {
                case "GApp_Tab":
                    GApp_Tab.bIsSelected = false;
                    GApp_grid.Visibility = Visibility.Hidden;
                    break;
                case "WSet_Tab":
                    WSet_Tab.bIsSelected = false;
                    WSetting_grid.Visibility = Visibility.Hidden;
                    break;
                case "Third_Tab":
                    Third_Tab.bIsSelected = false;
                    Third_grid.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Clears the new tab's pressed flag, selects the tab, shows its grid and records it in
        /// curAppPage.
        /// </summary>
        private void switch_to_page(string newPage)
        {
            unselected_before_page();
            switch (newPage)
            {
                case "GApp_Tab":
                    bGApp_Tab_pressed = false;
                    GApp_Tab.bIsSelected = true;
                    GApp_grid.Visibility = Visibility.Visible;
                    break;
                case "WSet_Tab":
                    bWSet_Tab_pressed = false;
                    WSet_Tab.bIsSelected = true;
                    WSetting_grid.Visibility = Visibility.Visible;
                    break;
                case "Third_Tab":
                    bThird_Tab_pressed = false;
                    Third_Tab.bIsSelected = true;
                    Third_grid.Visibility = Visibility.Visible;
                    break;
            }
            curAppPage = newPage;
        }

        /// <summary>
        /// Same skin-folder copy as CopyPic_Task, for one app, but a failed copy only logs and
        /// leaves tmp_btnNor unchanged instead of exiting. UpdApBtn calls it for entries added
        /// since the last scan.
        /// </summary>
        private void CopyPicToTmp(ref ApInfo _ai)
        {
            string btnNorLower = "";
            string skinFolder = "";
            string tmpSkinFolder = tempPicPath + "\\";
            int apFolderStart = -1;
            int apFolderEnd = -1;
            if (string.IsNullOrEmpty(_ai.btnNor))
            {
                return;
            }
            btnNorLower = _ai.btnNor.ToLower();
            apFolderStart = btnNorLower.IndexOf("gigabyte");
            if (apFolderStart == -1)
            {
                return;
            }
            apFolderStart += 9;
            apFolderEnd = btnNorLower.IndexOf('\\', apFolderStart);
            if (apFolderEnd != -1)
            {
                string apFolder = btnNorLower.Substring(apFolderStart, apFolderEnd - apFolderStart);
                if (btnNorLower.IndexOf('\\', apFolderEnd + 1) != -1)
                {
                    skinFolder = btnNorLower.Substring(0, apFolderEnd + 6);
                    tmpSkinFolder = tmpSkinFolder + apFolder + "\\skin2";
                    try
                    {
                        App.expFunc.DirectoryCopy(skinFolder, tmpSkinFolder, bRecursive: true);
                        _ai.tmp_btnNor = tempPicPath + btnNorLower.Substring(apFolderStart - 1);
                    }
                    catch (Exception ex)
                    {
                        App.eLog.wrLog("[ex228]: CopyPicToTmp() exception, " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread from the 4-hour timer. With an Internet connection it downloads
        /// the notice file on another task and waits for completion. It then reloads the notice
        /// data and re-sorts the level lists, applying level 2 on the UI thread and level 1 on this
        /// thread, with the rescan timer paused.
        /// </summary>
        private void ChkNotify_Thread()
        {
            if (!App.CheckInternetConnection())
            {
                return;
            }
            App.eLog.wrLog("[msg_211]: ChkNotify_Thread() is called.");
            Task.Factory.StartNew(delegate
            {
                if (bInitDLoad)
                {
                    http_obj2.DL_File("", "IXTELIOSpecial.xml", App.tempFolder);
                }
            });
            if (bInitDLoad)
            {
                // Paired with the download started above. When downloads are off there is nothing
                // to wait for, and an earlier copy of the file, if any, is used.
                dl_arEvent2.WaitOne();
            }
            if (File.Exists(App.specialXml))
            {
                GetNotifyData2();
                SortingNotifyData();
                updApBtnTimer.Stop();
                base.Dispatcher.Invoke(new Action(ApplyLv2ToUI));
                ApplyLv1ToUI();
                updApBtnTimer.Start();
            }
        }

        private void uninst_task()
        {
            string uninstCmd = null;
            string uninstArgs = null;
            int argIdx = -1;
            int dashIdx = -1;
            uninstCmd = unInstApInfo.uninstall;
            argIdx = uninstCmd.IndexOf("/M");
            if (argIdx != -1)
            {
                uninstArgs = uninstCmd.Substring(argIdx);
                uninstArgs += " /X";
                // argIdx - 1 also drops the space before the arguments.
                uninstCmd = uninstCmd.Substring(0, argIdx - 1);
            }
            else
            {
                argIdx = uninstCmd.IndexOf("-runfromtemp");
                if (argIdx != -1)
                {
                    uninstArgs = uninstCmd.Substring(argIdx);
                    uninstCmd = uninstCmd.Substring(0, argIdx - 1);
                    dashIdx = uninstArgs.IndexOf('-', 1);
                    if (dashIdx != -1)
                    {
                        uninstArgs = uninstArgs.Substring(dashIdx);
                    }
                }
            }
            if (uninstArgs == null)
            {
                MessageBox.Show("Invaild uninstall command", "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (App.LaunchApp(uninstCmd, uninstArgs, bWait: true) != 0)
                {
                    App.eLog.wrLog("Uninstall fail: " + uninstCmd);
                }
            }
            // Runs on every path, so the rescan timer resumes and another uninstall is allowed.
            updApBtnTimer.Start();
            bUninstalling = false;
        }

        /// <summary>
        /// Runs on the UI thread. 0 means nothing changed and the grid is kept; any other value
        /// clears the pages and refills them from App.lstApInfo.
        /// </summary>
        private void delg_UpdApBtn(int iBtn)
        {
            if (iBtn != 0)
            {
                gapp_grid_1.Children.Clear();
                if (gapp_page_count > 1)
                {
                    gapp_grid_2.Children.Clear();
                }
                BuildGAppGrid(bInit: false);
            }
        }

        /// <summary>
        /// Runs on a worker thread every 4 seconds. It reads the registry into a fresh list, logs
        /// apps removed or added by ApNum, carries the hidden flag over for each kept app, and
        /// copies images for new apps. It then swaps the new list into App.lstApInfo on the UI
        /// thread and rebuilds the grid only when something changed.
        /// </summary>
        private void UpdApBtn()
        {
            List<ApInfo> lstRegAp = new List<ApInfo>();
            List<ApInfo> lstOldAp = new List<ApInfo>();
            List<int> lstAdded = new List<int>();
            List<int> lstRemoved = new List<int>();
            ReadRegData(Registry.LocalMachine, ref lstRegAp);
            lstOldAp.AddRange(App.lstApInfo);
            for (int i = 0; i < lstOldAp.Count; i++)
            {
                ApInfo apInfo = lstOldAp[i];
                bool bFound = false;
                foreach (ApInfo regAp in lstRegAp)
                {
                    if (apInfo.ap_num == regAp.ap_num)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    App.eLog.wrLog("Remove app btn: " + apInfo.ap_name);
                    lstRemoved.Add(i);
                }
            }
            for (int j = 0; j < lstRegAp.Count; j++)
            {
                ApInfo apInfo2 = lstRegAp[j];
                bool bFound = false;
                foreach (ApInfo oldAp in lstOldAp)
                {
                    if (apInfo2.ap_num == oldAp.ap_num)
                    {
                        bFound = true;
                        apInfo2.bHide = oldAp.bHide;
                        lstRegAp[j] = apInfo2;
                        break;
                    }
                }
                if (!bFound)
                {
                    lstAdded.Add(j);
                    CopyPicToTmp(ref apInfo2);
                    App.eLog.wrLog("Add new app btn : " + apInfo2.ap_name);
                }
            }
            int iBtn = 0;
            if (lstRemoved.Count != 0 || lstAdded.Count != 0)
            {
                iBtn = 1;
            }
            // The list is replaced on the UI thread so that UI-thread readers never see it
            // half-filled.
            Dispatcher.Invoke(new Action(() =>
            {
                App.lstApInfo.Clear();
                App.lstApInfo.AddRange(lstRegAp);
            }));
            Delg_UpdApBtn method = delg_UpdApBtn;
            Dispatcher.Invoke(method, iBtn);
        }

        /// <summary>
        /// Uninstalls the app under the last hovered button. The click is ignored when the same
        /// ApNum was just started and the timer has not yet reset pre_uninst_item, and refused
        /// while another uninstall runs. The entry is removed from App.lstApInfo and the grid
        /// rebuilt before the uninstaller starts on a background thread; the rescan timer stays
        /// paused until uninst_task ends.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (uninst_item == pre_uninst_item)
            {
                return;
            }
            if (bUninstalling)
            {
                App.CusMsgBox("Another uninstall is processing, please wait a moment.", IconType.INFO, BtnType.BTN_OK);
                return;
            }
            pre_uninst_item = uninst_item;
            updApBtnTimer.Stop();
            bUninstalling = true;
            // uninst_num is the list index that apbtn_MouseEnter took from the button, which was
            // set when the grid was built.
            unInstApInfo = App.lstApInfo[uninst_num];
            App.lstApInfo.RemoveAt(uninst_num);
            Delg_UpdApBtn method = delg_UpdApBtn;
            Dispatcher.Invoke(method, 1);
            new Thread(uninst_task)
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Only enabled buttons show the hand cursor and become the uninstall target.
        /// </summary>
        private void apbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            AppBtn appBtn = sender as AppBtn;
            if (appBtn != null && !appBtn.bDisable)
            {
                base.Cursor = Cursors.Hand;
                uninst_num = appBtn.ap_index;
                uninst_item = appBtn.ApNum;
            }
        }

        private void apbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            AppBtn appBtn = sender as AppBtn;
            if (appBtn != null && !appBtn.bDisable)
            {
                base.Cursor = Cursors.Arrow;
            }
        }

        private void apbtn_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppBtn appBtn = sender as AppBtn;
            if (appBtn != null && !appBtn.bDisable)
            {
                apBtnName = appBtn.Name;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Launches the app's exe only when the button is enabled and the release lands on the same
        /// button that took the press.
        /// </summary>
        private void apbtn_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppBtn appBtn = sender as AppBtn;
            if (appBtn != null && !appBtn.bDisable && appBtn.Name == apBtnName)
            {
                App.LaunchApp(appBtn.ExePath, "");
            }
        }

        private void wsbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is WSetBtn)
            {
                base.Cursor = Cursors.Hand;
            }
        }

        private void wsbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is WSetBtn)
            {
                base.Cursor = Cursors.Arrow;
            }
        }

        private void wsbtn_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            WSetBtn wSetBtn = sender as WSetBtn;
            if (wSetBtn != null)
            {
                wsBtnName = wSetBtn.Name;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The window is sent to the back before the setting runs.
        /// </summary>
        private void wsbtn_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {
            WSetBtn wSetBtn = sender as WSetBtn;
            if (wSetBtn != null && wSetBtn.Name == wsBtnName)
            {
                SendWpfWindowBack();
                wSetBtn.Launch();
            }
        }

        private void tpbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ThirPartBtn)
            {
                base.Cursor = Cursors.Hand;
            }
        }

        private void tpbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is ThirPartBtn)
            {
                base.Cursor = Cursors.Arrow;
            }
        }

        private void tpbtn_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            ThirPartBtn thirPartBtn = sender as ThirPartBtn;
            if (thirPartBtn != null)
            {
                tpBtnName = thirPartBtn.Name;
                e.Handled = true;
            }
        }

        private void tpbtn_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {
            ThirPartBtn thirPartBtn = sender as ThirPartBtn;
            if (thirPartBtn != null && thirPartBtn.Name == tpBtnName)
            {
                thirPartBtn.Launch();
            }
        }

        /// <summary>
        /// Tab hover, press and release react only to enabled tabs that are neither selected nor
        /// the current page.
        /// </summary>
        private void tabbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            ucTabBtn ucTabBtn = sender as ucTabBtn;
            if (ucTabBtn != null && !ucTabBtn.bDisable && !ucTabBtn.bIsSelected && ucTabBtn.Name != curAppPage)
            {
                ucTabBtn.SetHoverState(bHover: true);
            }
        }

        private void tabbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            ucTabBtn ucTabBtn = sender as ucTabBtn;
            if (ucTabBtn != null && !ucTabBtn.bDisable && !ucTabBtn.bIsSelected && ucTabBtn.Name != curAppPage)
            {
                ucTabBtn.SetHoverState(bHover: false);
            }
        }

        /// <summary>
        /// Records which tab was pressed; switch_to_page clears that flag again.
        /// </summary>
        private void tabbtn_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            ucTabBtn ucTabBtn = sender as ucTabBtn;
            if (ucTabBtn != null && !ucTabBtn.bDisable && !ucTabBtn.bIsSelected && ucTabBtn.Name != curAppPage)
            {
                switch (ucTabBtn.Name)
                {
                    case "GApp_Tab":
                        bGApp_Tab_pressed = true;
                        break;
                    case "WSet_Tab":
                        bWSet_Tab_pressed = true;
                        break;
                    case "Third_Tab":
                        bThird_Tab_pressed = true;
                        break;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A release on an eligible tab switches to it.
        /// </summary>
        private void tabbtn_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucTabBtn ucTabBtn = sender as ucTabBtn;
            if (ucTabBtn != null && !ucTabBtn.bDisable && !ucTabBtn.bIsSelected && ucTabBtn.Name != curAppPage)
            {
                switch_to_page(ucTabBtn.Name);
            }
        }

        /// <summary>
        /// Each tick resets pre_uninst_item, so the same app can be uninstalled again, then starts
        /// a background rescan thread.
        /// </summary>
        private void updApBtnTimer_handler(object sender, EventArgs e)
        {
            if (pre_uninst_item != -1)
            {
                pre_uninst_item = -1;
            }
            new Thread(UpdApBtn)
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Runs detection on the UI thread into the scratch list. Only the counts are compared, so
        /// going from 3 programs to 2 rebuilds the grid, while a same-count change does not.
        /// </summary>
        private void thirdPartyTimer_handler(object sender, EventArgs e)
        {
            GetInstalledThirdPartyApp(bRe_Enum: true);
            if (lstThrPartData.Count != lstThrPartData_Tmp.Count)
            {
                lstThrPartData.Clear();
                lstThrPartData.AddRange(lstThrPartData_Tmp);
                base.Dispatcher.BeginInvoke(new Action(delegate
                {
                    AddThridPartyToGrid(bInit: false);
                }));
            }
        }

        /// <summary>
        /// Starts ChkNotify_Thread on a background thread because it blocks on the download.
        /// </summary>
        private void chkNotifyTimer_handler(object sender, EventArgs e)
        {
            new Thread(ChkNotify_Thread)
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Shows the page switcher on hover only when that tab has more than one page; only the app
        /// and settings grids are handled.
        /// </summary>
        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }
            switch (grid.Name)
            {
                case "GApp_grid":
                    if (gapp_page_count > 1 && GApp_switch.Visibility == Visibility.Hidden)
                    {
                        GApp_switch.Visibility = Visibility.Visible;
                    }
                    break;
                case "WSetting_grid":
                    if (wset_page_count > 1 && WSet_switch.Visibility == Visibility.Hidden)
                    {
                        WSet_switch.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides the switcher again when the mouse leaves the grid.
        /// </summary>
        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }
            switch (grid.Name)
            {
                case "GApp_grid":
                    if (GApp_switch.Visibility == Visibility.Visible)
                    {
                        GApp_switch.Visibility = Visibility.Hidden;
                    }
                    break;
                case "WSetting_grid":
                    if (WSet_switch.Visibility == Visibility.Visible)
                    {
                        WSet_switch.Visibility = Visibility.Hidden;
                    }
                    break;
            }
        }

        /// <summary>
        /// A request for page 1 shows the second grid with a left slide; any other page shows the
        /// first grid with a right slide. The transition type is changed only when it differs.
        /// </summary>
        private void OnSwitchPageNotify(object sender, SwitchPageNotifydEventArgs e)
        {
            ucSwitchPage ucSwitchPage = sender as ucSwitchPage;
            if (ucSwitchPage == null)
            {
                return;
            }
            switch (ucSwitchPage.Name)
            {
                case "GApp_switch":
                    if (e.iPage == 1)
                    {
                        if (pageTransitionControl2.TransitionType != PageTransitionType.LeftSlide)
                        {
                            pageTransitionControl2.TransitionType = PageTransitionType.LeftSlide;
                        }
                        pageTransitionControl2.ShowPage(gapp_grid_2);
                    }
                    else
                    {
                        if (pageTransitionControl2.TransitionType != PageTransitionType.RightSlide)
                        {
                            pageTransitionControl2.TransitionType = PageTransitionType.RightSlide;
                        }
                        pageTransitionControl2.ShowPage(gapp_grid_1);
                    }
                    break;
                case "WSet_switch":
                    if (e.iPage == 1)
                    {
                        if (pageTransitionControl3.TransitionType != PageTransitionType.LeftSlide)
                        {
                            pageTransitionControl3.TransitionType = PageTransitionType.LeftSlide;
                        }
                        pageTransitionControl3.ShowPage(wset_grid2);
                    }
                    else
                    {
                        if (pageTransitionControl3.TransitionType != PageTransitionType.RightSlide)
                        {
                            pageTransitionControl3.TransitionType = PageTransitionType.RightSlide;
                        }
                        pageTransitionControl3.ShowPage(wset_grid1);
                    }
                    break;
            }
        }
    }
}
