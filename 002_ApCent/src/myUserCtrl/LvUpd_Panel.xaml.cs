/*
 * Drives an update page: it gathers available application (AP), driver, third-party and BIOS
 * updates into App.lstNeedUpd, shows them in an update tab and a not-installed tab, then downloads
 * and installs the chosen entries while showing one progress row per item. A check starts from
 * timer5 or btn_Liveupdate through ChkInternetTask. CheckAllUpdate then runs on a background
 * thread, reading registry versions, the server fList.xml and ver2.ini files, the driver library
 * and the local XML lists. ChkUpdate merges these, and ShowChkUpdResult shows the result on the UI
 * thread. StartUpdate turns the selections into ucForm3 rows and starts update_gapp_thread, which
 * works through App.lstUpdIdx one item at a time. Download completion and mailslot messages
 * handled by MsgReached both signal the single m_AutoEvent, so only one wait on it may be pending
 * at a time, and worker threads reach the UI only through Dispatcher calls.
 */
using brataTec;
using brataTec.MailSlot;
using brataTec.PowerFunc;
using brataTec.PInvoke;
using HTTP_LIB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Driver_Lib;

namespace ApCent.myUserCtrl
{
    /// <summary>
    /// LvUpd_Panel.xaml 的互動邏輯
    /// </summary>
    public partial class LvUpd_Panel : System.Windows.Controls.UserControl
    {
        #region === Variables ===
        /// <summary>
        /// Last action received from the update manager (99 = none)
        /// </summary>
        private int action = 99;
        /// <summary>
        /// Current ap update index (App.lstUpdIdx[cur_upd_ap_idx]]
        /// </summary>
        private int cur_upd_ap_idx = -1;
        /// <summary>
        /// Current driver update index (App.lstUpdIdx[cur_upd_drv_idx]
        /// </summary>
        private int cur_upd_drv_idx = -1;
        /// <summary>
        /// Index into App.lstNeedUpd of the driver or utility named by the latest matching '1'
        /// message in MsgReached. It is kept apart from cur_upd_drv_idx, which becomes -1 when a
        /// name is not found, so that the next '1' message can still mark the unfinished previous
        /// item as failed.
        /// </summary>
        private int last_upd_drv_idx = -1;
        /// <summary>
        /// A unique identifier of item's position value in the ListBox
        /// </summary>
        private int list_idx = -1;
        /// <summary>
        /// OS update flag
        /// </summary>
        private bool bWinUpd = true;
        /// <summary>
        /// New Bios version string
        /// </summary>
        private string BiosStr = "";
        /// <summary>
        /// Full local path of the file being downloaded. It is set before each download and used by
        /// the completion callback's log lines and by the size check and launch in
        /// update_gapp_thread.
        /// </summary>
        private string cur_dl_item = "";
        /// <summary>
        /// Driver or BIOS
        /// </summary>
        private string CurItem = "";
        /// <summary>
        /// Download ststus
        /// </summary>
        private string strStatus = "";
        /// <summary>
        /// Private copy of the downloaded server list. The constructor prefixes it with
        /// App.tempFolder, and EnumApOnServer parses this copy so that it can release the shared
        /// App.bfListXml_InUse token early.
        /// </summary>
        private string fListXml_copy2 = "fListXml_copy2.xml";

        /// <summary>
        /// Per-category counts filled by ChkUpdate, ChkNewDrv and ChkNewThirdParty. The iNumOfUpd*
        /// fields count items whose installed version is older; the iNotInst* fields count items
        /// that are not installed at all. ShowChkUpdResult sums them for the tab badges, and
        /// ClearAllUpdateItem zeroes them before each check because they are only ever incremented.
        /// </summary>
        private int iNotInstAp;
        private int iNumOfUpdAp;
        private int iNotInstDrv;
        private int iNumOfUpdDrv;
        private int iNotInstThird;
        private int iNumOfUpdThird;
        /// <summary>
        /// Incremented for each AP entry (and by ChkNewBios for the BIOS entry) appended to
        /// App.lstNeedUpd; reset to 0 by ClearAllUpdateItem.
        /// </summary>
        private int drv_start_idx;
        /// <summary>
        /// Bit set built by the expanders' GetSeletcedItem calls in StartUpdate. Zero means nothing
        /// besides Windows Update was chosen. The UPDATE_OPT driver bits in it set bUpdDriver.
        /// </summary>
        private int updateFlag;
        /// <summary>
        /// iPercentage is the overall bar value, which BIOS and driver steps raise by iStep. iPerc
        /// is the counter that timer3_handler raises toward 99.
        /// </summary>
        private int iStep;
        private int iPerc;
        private int iPercentage;
        /// <summary>
        /// Progress of the current download. DL_UI_Callback3 writes these fields on the download
        /// library's callback, and timer1_handler reads them every 500 ms. update_gapp_thread
        /// zeroes them before each item.
        /// </summary>
        private int ap_dl_percentage;
        private long ap_total_size;
        private long ap_received_byte;
        /// <summary>
        /// Set from the start of ChkInternetTask until the result or no-internet view is shown. It
        /// keeps btn_Liveupdate, timer5 and the page-unload reset from interfering with a running
        /// check.
        /// </summary>
        private bool bIsDuringCheck;
        private bool bNeedUpd;
        private bool bNewBios;
        private bool bNewUtil;
        private bool bDowndloadFail;
        /// <summary>
        /// Record a mouse-down on each tab, so that the matching mouse-up switches tabs only when
        /// both happened on the same tab.
        /// </summary>
        private bool updTabPressed;
        private bool notInstTabPressed;
        /// <summary>
        /// Set by any failed item; it picks the failure header and the failure list in
        /// delg_ShowUpdResultPanel.
        /// </summary>
        private bool bUpdFail;
        /// <summary>
        /// Once true, keeps delg_ShowUpdResultPanel from showing the restart controls a second
        /// time.
        /// </summary>
        private bool bNeedReboot;
        /// <summary>
        /// True when a driver option bit was selected. It makes the restart prompt appear after any
        /// successful update.
        /// </summary>
        private bool bUpdDriver;
        /// <summary>
        /// True while the check result tabs are shown. grid_3_Unloaded resets that view only when
        /// it is set.
        /// </summary>
        private bool bShowChkUpdResult;
        /// <summary>
        /// Polled by ChkUpdDrvInfoThd and set by Drv_Obj_Search_Success_Fun when the driver query
        /// ends.
        /// </summary>
        private bool bDrvChkFinish;
        /// <summary>
        /// Set by ucForm3Action_Handler when the running download is paused. update_gapp_thread
        /// reads it right after its download wait.
        /// </summary>
        private bool bCancelDL;
        /// <summary>
        /// Tab currently shown; Tab_Switch flips it and ShowChkUpdResult sets it.
        /// </summary>
        private UPD_FILTER currentTab;
        #endregion

        #region === Object instance ===
        /// <summary>
        /// A server object that accepts communications from ubUpdMgr.exe
        /// </summary>
        private MailslotServer msSrv = new MailslotServer();
        /// <summary>
        /// A client object that will send message to ubUpdMgr.exe
        /// </summary>
        private MailslotClient msClnt = new MailslotClient();
        /// <summary>
        /// Raised when only Windows Update is selected
        /// </summary>
        public EventHandler NotifyWUSelectedOnlyEvent;
        /// <summary>
        /// Auto-reset event shared by several waits. EnumApOnServer and GetApUpdInfo wait on it for
        /// list, icon and ini downloads; update_gapp_thread waits on it for each item download and
        /// then, for APs, for MsgReached's '0' message. DL_UI_Completed_Callback3 and MsgReached
        /// set it. One Set releases one wait, so these waits must not overlap; timer5_handler and
        /// btn_Liveupdate reset it before a new check.
        /// </summary>
        private AutoResetEvent m_AutoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by FlashBiosThd when flashing ends, releasing UpdateBiosTask.
        /// </summary>
        private AutoResetEvent m_WrBiosEvent = new AutoResetEvent(false);
        /// <summary>
        /// Use to update progress bar
        /// </summary>
        private DispatcherTimer timer1 = new DispatcherTimer();
        /// <summary>
        /// 700 ms timer that advances iPerc in the text log.
        /// </summary>
        private DispatcherTimer timer3 = new DispatcherTimer();
        /// <summary>
        /// Show BIOS flash progress.
        /// </summary>
        private DispatcherTimer timer4 = new DispatcherTimer();
        /// <summary>
        /// One-shot delay before the automatic check that starts when the page loads.
        /// </summary>
        private DispatcherTimer timer5 = new DispatcherTimer();
        /// <summary>
        /// Installed APs read from the registry by ReadLocUtilInfo.
        /// </summary>
        private List<VerInfo> lstLocUpdInfo = new List<VerInfo>();
        /// <summary>
        /// Server APs parsed from ver2.ini files by ReadIni2.
        /// </summary>
        private List<VerInfo> lstSrvUpdInfo = new List<VerInfo>();
        /// <summary>
        /// APs allowed by App.XmlApUpdInfo, filled by GetAllowInstallList.
        /// </summary>
        private List<AvaApInfo> lstAvaApInfo = new List<AvaApInfo>();
        /// <summary>
        /// The main thread to do update
        /// </summary>
        private Thread upd_thread;
        /// <summary>
        /// Created anew by every CheckAllUpdate. Its progress callback feeds the ap_* fields and
        /// its completion callback sets m_AutoEvent.
        /// </summary>
        private HTTP_DL_LIB http_obj3;
        /// <summary>
        /// Driver list source; its search-success callback ends the polling in ChkUpdDrvInfoThd.
        /// </summary>
        private Update_Lib Drv_Obj;
        #endregion

        #region === class Initialize ===
        /// <summary>
        /// Order matters here. The language strings are loaded before SetLanguage writes them to
        /// controls, and fListXml_copy2 gets its folder prefix before any check can use it. The
        /// mailslot server passes each received message to MsgReached, and the client slot is where
        /// update_gapp_thread writes its '3,' and '4,' messages. Both Windows Update items start
        /// selected, so StartUpdate skips driver selections until the user deselects Windows Update
        /// or picks a driver.
        /// </summary>
        public LvUpd_Panel()
        {
            InitializeComponent();
            fListXml_copy2 = fListXml_copy2.Insert(0, App.tempFolder);

            GetLanguage();
            SetLanguage();
            //setup msg server
            msSrv.MailslotName = @"\\.\mailslot\msFenroZo";
            msSrv.MsgNotify += new EventHandler<MsgNotifydEventArgs>(MsgReached);
            msSrv.StartListen();
            //setup msg client
            msClnt.MailslotName = @"\\.\mailslot\msChkUpdate";
            msClnt.CreateSlot();
            wu_item1.NotifySelectEvent += new EventHandler(NotifyWUItemSelected);
            expander_Ap.NotifySelectAllEvent += new EventHandler(select_all);
            expander_Bios.NotifySelectAllEvent += new EventHandler(select_all);
            expander_Drv.NotifySelectAllEvent += new EventHandler(select_all);
            expander_Drv.NotifyChildSelectedEvent += new EventHandler(ChildItemSelected);
            expander_Third.NotifySelectAllEvent += new EventHandler(select_all);

            wu_item2.NotifySelectEvent += new EventHandler(NotifyWUItemSelected);
            expander_Ap2.NotifySelectAllEvent += new EventHandler(select_all);
            expander_Drv2.NotifySelectAllEvent += new EventHandler(select_all);
            expander_Drv2.NotifyChildSelectedEvent += new EventHandler(ChildItemSelected);
            expander_Third2.NotifySelectAllEvent += new EventHandler(select_all);
            
            wu_item1.IsSelected = true;
            wu_item2.IsSelected = true;

            // timer1 shows download progress every 500 ms, timer3 ticks every 700 ms, timer4 polls
            // BIOS progress every 500 ms, and timer5 waits one second before the automatic check.
            timer1.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer1.Tick += timer1_handler;
            timer3.Interval = new TimeSpan(0, 0, 0, 0, 700);
            timer3.Tick += timer3_handler;
            timer4.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer4.Tick += timer4_handler;
            timer5.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            timer5.Tick += timer5_handler;
        }
        #endregion

        /// <summary>
        /// Closes the listening mailslot when the control is finalized.
        /// </summary>
        ~LvUpd_Panel()
        {
            if (msSrv != null) //關閉msg中繼接收程式
            {
                msSrv.CloseSlot();
            }
        }

        /// <summary>
        /// If no check, update or result view is active when the page appears, the check button is
        /// hidden and timer5 is started; its single tick runs ChkInternetTask. During an update or
        /// while results are shown, nothing restarts.
        /// </summary>
        private void grid_3_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bIsDuringCheck && !UpdatingNow() && !DisplayUpdateResultNow())
            {
                btn_Liveupdate.Visibility = Visibility.Hidden;
                timer5.Start();
            }
        }

        private void grid_3_Unloaded(object sender, RoutedEventArgs e)
        {
            //Switch to the first tab immediately if user switch to other pages.
            if (!bIsDuringCheck && bShowChkUpdResult && !UpdatingNow() && !DisplayUpdateResultNow())
            {
                // Resets only a finished check result: the badges go away, the tabs are disabled
                // and the buttons are hidden. When the user returns, grid_3_Loaded then starts a
                // fresh check.
                if (grid_1.Visibility == Visibility.Visible)
                {
                    grid_1.Visibility = Visibility.Hidden;
                }
                update_Tab.bShowNumCircle = false;
                update_Tab.bDisable = true;
                notInst_Tab.bShowNumCircle = false;
                notInst_Tab.bDisable = true;
                scrolV_UpdPanel.Visibility = Visibility.Hidden;
                scrolV_notInstPanel.Visibility = Visibility.Hidden;
                btn_StartUpdate.Visibility = Visibility.Hidden;
                btn_Cancel.Visibility = Visibility.Hidden;
                bShowChkUpdResult = false;
            }
        }

        /// <summary>
        /// Runs on the background thread from ChkAllUpdateThread. It builds fresh download and
        /// driver-library objects and starts the driver list query on a task. On this thread it
        /// then reads the installed AP versions and fetches the server AP list, waits for the
        /// driver task, and finally merges everything in ChkUpdate. If the wait times out,
        /// ChkUpdate still runs while the polling task keeps going.
        /// </summary>
        public void CheckAllUpdate()
        {
            //Launch the http download list instance
            try
            {
                http_obj3 = new HTTP_DL_LIB(DL_UI_Callback3, DL_UI_Completed_Callback3);
                string dl_server_addr = http_obj3.Get_DL_Server_Addr();
                App.eLog.wrLog("Download dl_server_addr3 is " + dl_server_addr, true);
                Drv_Obj = new Driver_Lib.Update_Lib();
                Drv_Obj.Search_Success_Fun += Drv_Obj_Search_Success_Fun;
            }
            catch(Exception e)
            {
                // If either object cannot be built, nothing is checked and bNeedUpd keeps its
                // previous value.
                App.eLog.wrLog("Create HTTP_DL_LIB instance http_3 fail, " + e.Message, true);
                return;
            }

            // The driver query runs alongside the registry and server-list work below.
            Task[] TaskArr = 
                {
                Task.Factory.StartNew(ChkUpdDrvInfoThd),
                };
            //Read data from registry first.
            ReadLocUtilInfo(Microsoft.Win32.Registry.LocalMachine);
            EnumApOnServer();
            // The two minutes start only after ReadLocUtilInfo and EnumApOnServer return, so the
            // driver task really gets their running time plus this timeout.
            TimeSpan ts = new TimeSpan(0, 2, 0);

            if (Task.WaitAll(TaskArr, ts))
            {
                App.eLog.wrLog("Check Driver and BIOS task success.", false);
            }
            else
            {
                App.eLog.wrLog("Check Driver and BIOS task fail.", false);
            }
            bNeedUpd = ChkUpdate();
        }

        /// <summary>
        /// Reads the flash size in bytes off the UI thread and stores it in App.FlashSize as whole
        /// megabytes using integer division. For example, 16777216 / 1048576 gives '16 MB', and
        /// 1572864 bytes gives '1 MB'. A failure is only logged and leaves App.FlashSize unchanged.
        /// </summary>
        private void GetBiosSize()
        {
            Task.Factory.StartNew(() =>
            {
                uint flash_size = 0;
                StringBuilder vendor = new StringBuilder(256);
                try
                {
                    App.Get_Flash_InfoEx(vendor, ref flash_size);
                    flash_size = flash_size/(1048576);
                    App.FlashSize = string.Format("{0} MB", flash_size);
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex321]: Get_Flash_InfoEx() fail, " + e.Message, false);
                }
            });
        }

        /// <summary>
        /// Called by Drv_Obj when its list query ends. A Sel of -1 is only logged; the finish flag
        /// is set either way so that ChkUpdDrvInfoThd stops polling.
        /// </summary>
        private void Drv_Obj_Search_Success_Fun(int Sel)
        {
            if (Sel == -1)
            {
                App.eLog.wrLog("[err_847]: Create Drv_Obj_Search_Success_Fun(), Check update fail ", false);
            }
            bDrvChkFinish = true;
        }

        /// <summary>
        /// An update counts as running exactly while the progress grid is visible; thread state is
        /// not consulted.
        /// </summary>
        private bool UpdatingNow()
        {
            if (grid_4_android_style.Visibility == Visibility.Visible)
                return true;
            return false;
        }

        /// <summary>
        /// The result view counts as shown exactly while grid_5 is visible; btn_Finish hides it
        /// again.
        /// </summary>
        private bool DisplayUpdateResultNow()
        {
            if (grid_5.Visibility == Visibility.Visible)
                return true;
            return false;
        }

        /// <summary>
        /// Check update 
        /// </summary>
        private bool ChkUpdate()
        {
            List<string> folders = new List<string>();

            bool bIsQ87 = App.IsQ87();
            if (bIsQ87)
                App.eLog.wrLog("found Q87", true);

            ChkNewDrv();

            if (!File.Exists(App.XmlApUpdInfo))
            {
                App.eLog.wrLog("ChkUpdate() - ApUpdate.xml is not found !!", true);              
            }
            else
            {
                // A server AP is considered only if ApUpdate.xml lists its number. With an empty
                // or unreadable allow list, no AP is offered at all.
                if(GetAllowInstallList() > 0)
                {
                    foreach (VerInfo svrItem in lstSrvUpdInfo)
                    {
                        bool bFound = false;
                        bool bNotInst = true;
                        foreach (AvaApInfo m_item in lstAvaApInfo)
                        {
                            if (m_item.Num == svrItem.ApNum)
                            {
                                bFound = true;  break;
                            }
                        }
                        // When App.IsQ87() is true, the server item whose ApNum is
                        // APP_NUM.OC_GENIE is skipped, even before the availability test.
                        if(bIsQ87 == true && svrItem.ApNum == (int)APP_NUM.OC_GENIE)
                        {
                            App.eLog.wrLog(svrItem.Name + " is disable for Q87", true);
                            continue;
                        }
                        else if (!bFound)
                        {
                            App.eLog.wrLog(svrItem.Name + " not in available list", true);
                            continue;
                        }

                        // Local and server entries are matched by ApNum; the lowercased names are
                        // computed but not compared. The break means only the first local entry
                        // with that number is used.
                        foreach (VerInfo locItem in lstLocUpdInfo)
                        {
                            string strLoc = locItem.Name.ToLower();
                            string strSer = svrItem.Name.ToLower();
                            if (svrItem.ApNum == locItem.ApNum)
                            {
                                bNotInst = false;
                                // An unparsable build date (DateTime.MinValue from GetBuildDate)
                                // drops this AP entirely. Since bNotInst is already false, it is
                                // not offered as not-installed either.
                                if (locItem.dt.Equals(DateTime.MinValue) || svrItem.dt.Equals(DateTime.MinValue))
                                {
                                    App.eLog.wrLog("[err401]: Invalid format of build date, " + locItem.Name + " will be ingore.", true);
                                    break;
                                }
                                // A local date earlier than the server's means update. An equal
                                // date means update only when the local minor number is lower, and
                                // a later local date means nothing to do. For example, with the
                                // same build date, local minor 1 against server minor 2 gives an
                                // update, while minor 2 against 2 is up to date.
                                int cmp_ret = DateTime.Compare(locItem.dt, svrItem.dt);
                                UpdInfo m_info = new UpdInfo(svrItem.ApNum, 
                                                             svrItem.Name,
                                                             svrItem.folder, 
                                                             svrItem.icon_path, 
                                                             locItem.ver, 
                                                             svrItem.ver, 
                                                             App.iApChecked, 
                                                             svrItem.size);
                                m_info.CopyDictionary(svrItem.dicDesc);
                                if (cmp_ret < 0)
                                {
                                    m_info.UpdType = UPDTYPE.AP;
                                    App.lstNeedUpd.Add(m_info);
                                    drv_start_idx++;
                                    iNumOfUpdAp++;
                                    folders.Add(App.tempFolder + m_info.folder);
                                    if (bNewUtil == false)
                                        bNewUtil = true;
                                }
                                else if (cmp_ret == 0)
                                {
                                    if (locItem.minor < svrItem.minor)
                                    {
                                        m_info.UpdType = UPDTYPE.AP;
                                        App.lstNeedUpd.Add(m_info);
                                        drv_start_idx++;
                                        iNumOfUpdAp++;
                                        folders.Add(App.tempFolder + m_info.folder);
                                        if (bNewUtil == false)
                                            bNewUtil = true;
                                    }
                                }
                                break;
                            }
                        }
                        // No local entry with the same ApNum means the AP is not installed. Its
                        // installed-version column shows App.strInfo69, the localized 'Not
                        // installed'.
                        if (bNotInst)
                        {
                            UpdInfo m_info2 = new UpdInfo(svrItem.ApNum, 
                                                         svrItem.Name, 
                                                         svrItem.folder, 
                                                         svrItem.icon_path, 
                                                         App.strInfo69, 
                                                         svrItem.ver, 
                                                         App.iApChecked,
                                                         svrItem.size);
                            m_info2.CopyDictionary(svrItem.dicDesc);
                            try
                            {
                                m_info2.UpdType = UPDTYPE.AP;
                                m_info2.bNotInst = true;
                                App.lstNeedUpd.Add(m_info2);
                                drv_start_idx++;
                                iNotInstAp++;
                                folders.Add(App.tempFolder + m_info2.folder);
                                if (bNewUtil == false)
                                    bNewUtil = true;
                            }
                            catch (Exception e)
                            {
                                App.eLog.wrLog("[ex140]: Array copy throw an exception, " + e.Message, true);
                            }
                        }
                    }
                }
                else
                    App.eLog.wrLog("GetAllowInstallList() return 0", true);
            }

            ChkNewThirdParty();

            // App.iUpdate counts every entry, including not-installed ones and drivers.
            if (App.lstNeedUpd.Count > 0)
            {
                App.iUpdate = App.lstNeedUpd.Count;
                return true;
            }
            else
            {
                App.iUpdate = 0;
                return false;
            }
        }

        /// <summary>
        /// Update language string
        /// </summary>
        public void ChangLang()
        {
            GetLanguage();
            SetLanguage();
        }

        /// <summary>
        /// Writes the localized strings into controls and into shared App properties used by other
        /// views. Expander children are refreshed only while their expander is visible.
        /// </summary>
        private void SetLanguage()
        {
            lab1.Text = App.strInfo150; //Checking for updates
            lab2.Text = App.strInfo77;  //The entire system is up to date
            ((App)Application.Current).tx_OK = App.strInfo5;            //OK
            ((App)Application.Current).tx_Cancel = App.strInfo61;       //Cancel
            ((App)Application.Current).Tip_TabUpdate = App.strInfo58;   //Update
            ((App)Application.Current).Tip_Liveupdate = App.strInfo110;  //Check for updates
            ((App)Application.Current).Tip_Install = App.strInfo135;     //Install
            ((App)Application.Current).tx_Restart = App.strInfo59;       //Restart
            ((App)Application.Current).tx_Finish = App.strInfo60;        //Finish
            wu_item1.WUItemTitle = wu_item2.WUItemTitle = App.strInfo159;
            expander_Ap.ExpanderTitle = expander_Ap2.ExpanderTitle = App.strInfo71;
            expander_Bios.ExpanderTitle = App.strInfo72;
            expander_Drv.ExpanderTitle = expander_Drv2.ExpanderTitle = App.strInfo73;
            expander_Third.ExpanderTitle = expander_Third2.ExpanderTitle = App.strInfo80;
            expander_Ap2.ExpanderTitle = expander_Ap2.ExpanderTitle = App.strInfo71;
            expander_Drv2.ExpanderTitle = expander_Drv2.ExpanderTitle = App.strInfo73;
            expander_Third2.ExpanderTitle = expander_Third2.ExpanderTitle = App.strInfo80;
            txb_RestartMsg.Text =  App.strInfo67;   //Please restart your computer to apply update
            txb_ovrPrgs.Text = App.strInfo76;       //Overall progress
           if (expander_Ap.Visibility == Visibility.Visible)
               expander_Ap.ChangChildLanguage();
           if (expander_Drv.Visibility == Visibility.Visible)
               expander_Drv.ChangChildLanguage();
           if (expander_Third.Visibility == Visibility.Visible)
               expander_Third.ChangChildLanguage();
            if (expander_Ap2.Visibility == Visibility.Visible)
                expander_Ap2.ChangChildLanguage();
            if (expander_Drv2.Visibility == Visibility.Visible)
                expander_Drv2.ChangChildLanguage();
            if (expander_Third2.Visibility == Visibility.Visible)
                expander_Third2.ChangChildLanguage();
        }

        /// <summary>
        /// Loads each string by numeric id into the App.strInfo field with the same number. The
        /// exception is id 68, which fills App.strInfo58; that field serves as the Update tab tip
        /// and as the header StartUpdate shows.
        /// </summary>
        private void GetLanguage()
        {
            App.GetMultiLangStr(5,ref App.strInfo5);        //OK
            App.GetMultiLangStr(52, ref App.strInfo52);     //The update is successful.
            App.GetMultiLangStr(57, ref App.strInfo57);     //The update has failed.
            App.GetMultiLangStr(59, ref App.strInfo59);     //Restart
            App.GetMultiLangStr(60, ref App.strInfo60);     //Finish
            App.GetMultiLangStr(61, ref App.strInfo61);     //Cancel
            App.GetMultiLangStr(62, ref App.strInfo62);     //Downloading
            App.GetMultiLangStr(63, ref App.strInfo63);     //Installing
            App.GetMultiLangStr(64, ref App.strInfo64);     //Update failed,
            App.GetMultiLangStr(65, ref App.strInfo65);     //Installed,
            App.GetMultiLangStr(66, ref App.strInfo66);     //Installed succesfully
            App.GetMultiLangStr(67, ref App.strInfo67);     //Please restart your computer to apply update
            App.GetMultiLangStr(68, ref App.strInfo58);     //Update
            App.GetMultiLangStr(69, ref App.strInfo69);     //Not installed
            App.GetMultiLangStr(70, ref App.strInfo70);     //Reboot
            App.GetMultiLangStr(71, ref App.strInfo71);     //Application
            App.GetMultiLangStr(72, ref App.strInfo72);     //BIOS
            App.GetMultiLangStr(73, ref App.strInfo73);     //Driver
            App.GetMultiLangStr(75, ref App.strInfo75);     //No internet, please check network.
            App.GetMultiLangStr(76, ref App.strInfo76);     //Overall progress
            App.GetMultiLangStr(77, ref App.strInfo77);     //The entire system is up to date
            App.GetMultiLangStr(78, ref App.strInfo78);     //UNKNOWN
            App.GetMultiLangStr(79, ref App.strInfo79);     //DISABLED
            App.GetMultiLangStr(80, ref App.strInfo80);     //Utility
            App.GetMultiLangStr(81, ref App.strInfo81);     //Installed
            App.GetMultiLangStr(82, ref App.strInfo82);     //Update to
            App.GetMultiLangStr(83, ref App.strInfo83);     //Version:
            App.GetMultiLangStr(102, ref App.strInfo102);   //There is no internet available, please check your network and try againg.
            App.GetMultiLangStr(110, ref App.strInfo110);   //Check For Updates
            App.GetMultiLangStr(135, ref App.strInfo135);   //Install
            App.GetMultiLangStr(150, ref App.strInfo150);   //Checking for updates 
            App.GetMultiLangStr(151, ref App.strInfo151);   //Connecting
            App.GetMultiLangStr(152, ref App.strInfo152);   //Now
            App.GetMultiLangStr(153, ref App.strInfo153);   //Next
            App.GetMultiLangStr(154, ref App.strInfo154);   //The following is what we found
            App.GetMultiLangStr(155, ref App.strInfo155);   //Start Update
            App.GetMultiLangStr(156, ref App.strInfo156);   //Please Select Items
            App.GetMultiLangStr(157, ref App.strInfo157);   //Downloading update
            App.GetMultiLangStr(158, ref App.strInfo158);   //Installing downloaded update
            App.GetMultiLangStr(159, ref App.strInfo159);   //Windows Update
        }

        /// <summary>
        /// Runs only when ChkUpdBiosThd found a newer BIOS. The current BIOS data is read into a
        /// buffer sized for BIOSInfo and overlaid with RawDataToObject. The new entry has ApNum -1
        /// and BiosStr as both name and new version. Its installed version is the model name, or
        /// the localized UNKNOWN when that is null, and it is marked as needing a reboot.
        /// </summary>
        private void ChkNewBios()
        {
            if (bNewBios)
            {
                string BiosModalName = "";
                int biosInfoDataLen = Marshal.SizeOf(typeof(BIOSInfo));
                byte[] biosInfoData = new byte[biosInfoDataLen];
                try
                {
                    App.Get_Bios_Info(biosInfoData, biosInfoDataLen);
                    BIOSInfo m_info = (BIOSInfo)RawDataToObject(ref biosInfoData, typeof(BIOSInfo));
                    BiosModalName = m_info.BiosModalName ?? App.strInfo78;
                    UpdInfo bk_info = new UpdInfo(-1, BiosStr, "", "", BiosModalName, BiosStr, 0, "0 Bytes");
                    bk_info.UpdType = UPDTYPE.BIOS;
                    bk_info.bReboot = true;
                    App.lstNeedUpd.Add(bk_info);
                    drv_start_idx++;
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex33]: Get current BIOS ver fail, " + e.Message, true);
                }
            }
        }

        /// <summary>
        /// Turns each child of the root 'Update' element in App.XmlDrvUpdInfo into one DRIVER
        /// entry. Setting App.iNoDrvUpd to 1 skips this step even when the file exists.
        /// </summary>
        private void ChkNewDrv()
        {
            if (App.iNoDrvUpd == 1 || File.Exists(App.XmlDrvUpdInfo) == false)
            {
                App.eLog.wrLog("ChkNewDrv() - Update.xml is not found !!", true);
                return;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(App.XmlDrvUpdInfo);

                foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                {
                    XmlElement xe = (XmlElement)node;
                    Dictionary<string, string> dicDesp = new Dictionary<string, string>();
                    
                    string Desp = xe.GetAttribute("Desp");
                    string W_Ver = xe.GetAttribute("WebVer");
                    string I_Ver = xe.GetAttribute("I_Ver");
                    string Install = xe.GetAttribute("Install");
                    string ItemNum = xe.GetAttribute("Item");
                    string FSize = xe.GetAttribute("FSize");
                    string FSizeInByte = xe.GetAttribute("FSize_byte");
                    string RunPath = "DriverUpd\\" + xe.GetAttribute("RunPath");
                    string WebPath = xe.GetAttribute("Web_Address");
                    int iNum = 0;
                    // Driver entries always pass 0 as the install flag, whereas third-party
                    // entries read it from the Install attribute.
                    int bInstall = 0;
                    // A missing or non-numeric Item attribute gives the number -1.
                    if(!int.TryParse(ItemNum, out iNum))
                    {
                        iNum = -1;
                    }
                    long iSize = 0;
                    bool bRet = long.TryParse(FSizeInByte, out iSize);

                    UpdInfo m_info = new UpdInfo(iNum, Desp, "", "", I_Ver, W_Ver, bInstall, FSize);
                    m_info.run_path = RunPath;
                    m_info.web_address = WebPath;
                    m_info.UpdType = UPDTYPE.DRIVER;
                    // The byte size from FSize_byte is applied only when it parses as a long.
                    if(bRet == true)
                    {
                        m_info.size = iSize;
                    }
                    // An installed version of 'n/a' (in any case) or '0' marks a not-installed
                    // driver for the second tab; any other value counts as an update. Unlike the
                    // third-party parser, an empty value counts as installed here.
                    if (I_Ver.ToLower() == "n/a" || I_Ver == "0")
                    {
                        m_info.bNotInst = true;
                        ++iNotInstDrv;
                    }
                    else
                        ++iNumOfUpdDrv;

                    // Child elements map a locale id (LID) to a tooltip. A repeated LID makes
                    // Dictionary.Add throw, and a non-element child fails the cast. Either
                    // exception ends the whole parse in the catch, while the entries already added
                    // are kept.
                    foreach (XmlNode child in xe.ChildNodes)
                    {
                        XmlElement child_xe = (XmlElement)child;
                        string locale_id = child_xe.GetAttribute("LID");
                        string tip = child_xe.GetAttribute("Tip");
                        dicDesp.Add(locale_id, tip);
                    }
                    if (dicDesp.Count != 0)
                        m_info.CopyDictionary(dicDesp);
                    App.lstNeedUpd.Add(m_info);
                }
            }
            catch(Exception e)
            {
                App.eLog.wrLog("[ex519]: Read Update.xml fail, " + e.Message, false);
            }
        }

        /// <summary>
        /// Rewrites the file with Install='0' on every child of the root 'Update' element. A
        /// missing file is skipped, and load or save failures are only logged.
        /// </summary>
        private void ClearInstallFlag(string xmlFile)
        {
            XmlDocument doc = new XmlDocument();

            if (!File.Exists(xmlFile))
                return;

            try
            {
                doc.Load(xmlFile);

                foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                {
                    XmlElement xe = (XmlElement)node;
                    xe.SetAttribute("Install", "0");
                }
                doc.Save(xmlFile);
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex629]: Load Update.xml fail, " + e.Message, false);
            }
        }

        private void ClearDrvUpdXmlInstallFlag()
        {
            ClearInstallFlag(App.XmlDrvUpdInfo);
        }

        private void Clear3rdUtilXmlInstallFlag()
        {
            ClearInstallFlag(App.XmlThirdUpdInfo);
        }

        /// <summary>
        /// Streams App.XmlApUpdInfo and rebuilds lstAvaApInfo from every 'ap' element (name matched
        /// case-insensitively) whose num attribute parses as an int; other elements are skipped.
        /// With XmlResolver set to null, external resources are not resolved. A parse error stops
        /// reading, but the entries read so far are kept and counted, and the reader is closed in
        /// every case.
        /// </summary>
        private int GetAllowInstallList()
        {
            XmlTextReader reader = new XmlTextReader(App.XmlApUpdInfo);
            reader.XmlResolver = null;

            if(lstAvaApInfo.Count > 0)
            {
                lstAvaApInfo.Clear();
            }
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "ap")
                    {
                        string m_num_str = reader.GetAttribute("num");
                        string m_name_str = reader.GetAttribute("Desp");
                        int m_num = -1;
                        if(int.TryParse(m_num_str, out m_num))
                        {
                            AvaApInfo av_info = new AvaApInfo(m_name_str, m_num);
                            lstAvaApInfo.Add(av_info);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex644]: Read ApUpdate.xml fail, " + e.Message, false);
            }
            finally
            {
                reader.Close();
            }
            return lstAvaApInfo.Count;
        }

        /// <summary>
        /// Same file layout as the driver list, but the entries become THIRD_PARTY and carry an
        /// install flag.
        /// </summary>
        private void ChkNewThirdParty()
        {
            if (!File.Exists(App.XmlThirdUpdInfo))
            {
                App.eLog.wrLog(string.Format("ChkNewThirdParty() - {0} is not found !!", App.XmlThirdUpdInfo), true);
                return;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(App.XmlThirdUpdInfo);

                foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                {
                    XmlElement xe = (XmlElement)node;
                    Dictionary<string, string> dicDesp = new Dictionary<string, string>();

                    string Desp = xe.GetAttribute("Desp");
                    string W_Ver = xe.GetAttribute("WebVer");
                    string I_Ver = xe.GetAttribute("I_Ver");
                    string Install = xe.GetAttribute("Install");
                    string ItemNum = xe.GetAttribute("Item");
                    string FSize = xe.GetAttribute("FSize");
                    string FSizeInByte = xe.GetAttribute("FSize_byte");
                    string RunPath = "DriverUpd\\" + xe.GetAttribute("RunPath");
                    string WebPath = xe.GetAttribute("Web_Address");
                    int iNum = 0;
                    int bInstall = 0;
                    if (!int.TryParse(ItemNum, out iNum))
                    {
                        iNum = -1;
                    }
                    
                    // Items whose description contains 'nis' (case-insensitive) take their install
                    // flag from App.iInstNT. For all others, an Install attribute that does not
                    // parse leaves the flag at 0.
                    if(Desp.ToLower().Contains("nis"))
                    {
                        bInstall = App.iInstNT;
                    }
                    else
                    {
                        int.TryParse(Install, out bInstall);
                    }
                    long iSize = 0;
                    bool bRet = long.TryParse(FSizeInByte, out iSize);

                    UpdInfo m_info = new UpdInfo(iNum, Desp, "", "", I_Ver, W_Ver, bInstall, FSize);
                    m_info.run_path = RunPath;
                    m_info.web_address = WebPath;
                    m_info.UpdType = UPDTYPE.THIRD_PARTY;
                    if (bRet == true)
                    {
                        m_info.size = iSize;
                    }

                    // An empty, 'n/a' or '0' installed version means not installed.
                    if (I_Ver.ToLower() == "n/a" || I_Ver == "" || I_Ver == "0")
                    {
                        m_info.bNotInst = true;
                        ++iNotInstThird;
                    }
                    else
                        ++iNumOfUpdThird;

                    foreach (XmlNode child in xe.ChildNodes)
                    {
                        XmlElement child_xe = (XmlElement)child;
                        string locale_id = child_xe.GetAttribute("LID");
                        string tip = child_xe.GetAttribute("Tip");
                        dicDesp.Add(locale_id, tip);
                    }
                    if (dicDesp.Count != 0)
                        m_info.CopyDictionary(dicDesp);
                    App.lstNeedUpd.Add(m_info);
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex519]: Read Update.xml fail, " + e.Message, false);
            }
        }
        /// <summary>
        /// Convert data from byte array to structure object
        /// </summary>
        private object RawDataToObject(ref byte[] rawData, Type overlayType)
        {
            object obj = null;
            GCHandle handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            try
            {
                obj = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), overlayType);
            }
            finally
            {
                handle.Free();
            }
            return obj;
        }

        /// <summary>
        /// Background body of a check. It records the check date through WritePrivateProfileString
        /// in App.SettingIni under Setting/lcut and runs CheckAllUpdate synchronously. It then
        /// queues ShowChkUpdResult on the UI thread and clears bIsDuringCheck there, so the flag
        /// drops only after the view is built.
        /// </summary>
        private void ChkAllUpdateThread()
        {
            DateTime now = DateTime.Now;
            WinAPI.WritePrivateProfileString("Setting", "lcut", now.ToShortDateString(), App.SettingIni);
            CheckAllUpdate();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowChkUpdResult();
                bIsDuringCheck = false;
            }));
        }

        /// <summary>
        /// Runs on the UI thread. It resets the progress rows, App.lstUpdIdx and the list_idx field
        /// that StartUpdate continues from, then derives the tab counts, with a new BIOS adding one
        /// to the update count. For example, 2 AP updates, 1 driver update and 1 not-installed AP
        /// give an update badge of 3 and a not-installed badge of 1, with the update tab selected.
        /// </summary>
        private void ShowChkUpdResult()
        {
            int iNumOfUpd = 0;
            int iNumNotInst = 0;
            list_idx = 0;

            if(android_style_upd_stackpanel.Children.Count > 0)
            {
                android_style_upd_stackpanel.Children.Clear();
            }
            if(App.lstUpdIdx.Count > 0)
            {
                App.lstUpdIdx.Clear();
            }
            iNumOfUpd = iNumOfUpdAp + iNumOfUpdDrv + iNumOfUpdThird; 
            iNumNotInst = iNotInstAp + iNotInstDrv + iNotInstThird;
            if(bNewBios == true)
                iNumOfUpd++;
            
            // Either zero counts or an empty list shows the up-to-date message and leaves both
            // tabs disabled.
            if ((iNumOfUpd + iNumNotInst) == 0 || App.lstNeedUpd.Count == 0)
            {
                lab2.Text = App.strInfo77; //The entire system is up to date
                grid_1.Visibility = Visibility.Hidden;
                grid_2.Visibility = Visibility.Visible;
                return;
            }

            if (iNumOfUpd > 0)
            {
                update_Tab.bDisable = false;
                update_Tab.bIsSelected = true;
                ShowNumCircBox(UPD_FILTER.F_UPATE, iNumOfUpd);
                if (iNumOfUpdAp > 0)
                    MakeUpdateTable(UPDTYPE.AP);
                if (iNumOfUpdDrv > 0)
                    MakeUpdateTable(UPDTYPE.DRIVER);
                if (iNumOfUpdThird > 0)
                    MakeUpdateTable(UPDTYPE.THIRD_PARTY);
                if (bNewBios)
                    MakeUpdateTable(UPDTYPE.BIOS);
                scrolV_UpdPanel.Visibility = Visibility.Visible;
                currentTab = UPD_FILTER.F_UPATE;
            }

            if (iNumNotInst > 0)
            {
                notInst_Tab.bDisable = false;
                ShowNumCircBox(UPD_FILTER.F_NOT_INST, iNumNotInst);
                if (iNotInstAp > 0)
                    MakeNotInstTable(UPDTYPE.AP);
                if (iNotInstDrv > 0)
                    MakeNotInstTable(UPDTYPE.DRIVER);
                if (iNotInstThird > 0)
                    MakeNotInstTable(UPDTYPE.THIRD_PARTY);

                // The not-installed tab is pre-selected only when there are no updates. Otherwise
                // it only gets its badge and stays behind the update tab.
                if (iNumOfUpd == 0)
                {
                    notInst_Tab.bIsSelected = true;
                    scrolV_notInstPanel.Visibility = Visibility.Visible;
                    currentTab = UPD_FILTER.F_NOT_INST;
                }
            }

            grid_1.Visibility = Visibility.Collapsed;
            btn_Liveupdate.Visibility = Visibility.Hidden;
            btn_StartUpdate.Visibility = Visibility.Visible;
            btn_Cancel.Visibility = Visibility.Visible;
            bShowChkUpdResult = true;
        }

        /// <summary>
        /// When bShow is false, the badge is hidden and iNum is ignored.
        /// </summary>
        private void ShowNumCircBox(UPD_FILTER uf, int iNum, bool bShow = true)
        {
            switch (uf)
            {
                case UPD_FILTER.F_UPATE:
                    if (bShow)
                    {
                        update_Tab.SetNumText(iNum.ToString());
                        update_Tab.bShowNumCircle = true;
                    }
                    else
                        update_Tab.bShowNumCircle = false;
                    break;
                case UPD_FILTER.F_NOT_INST:
                    if (bShow)
                    {
                        notInst_Tab.SetNumText(iNum.ToString());
                        notInst_Tab.bShowNumCircle = true;
                    }
                    else
                        notInst_Tab.bShowNumCircle = false;
                    break;
            }
        }

        /// <summary>
        /// Fills the update-tab expander for one type from App.lstNeedUpd entries whose bNotInst is
        /// false. Rows are numbered from 0 with a local list_idx that shadows the field. The whole
        /// group is checked only when every entry has a nonzero iInstall. For drivers, a selected
        /// Windows Update also prevents this, and ChkNewDrv passes 0 as the install flag.
        /// </summary>
        private void MakeUpdateTable(UPDTYPE type)
        {
            int list_idx = 0;
            bool ck_all = true;
            switch (type)
            {
                case UPDTYPE.AP:
                    if (iNumOfUpdAp != 0)
                    {
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.AP && ui.bNotInst == false)
                            {
                                expander_Ap.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true && ui.iInstall == 0)
                                    ck_all = false;
                            }
                        }
                        expander_Ap.Show();
                        expander_Ap.Expand(true);
                        // The AP row of chooseGrid1 gets a height of 1 here; ClearTable sets it
                        // back to 0.
                        chooseGrid1.RowDefinitions[1].Height = new GridLength(1.0);
                        if (ck_all == true)
                            expander_Ap.CheckedAllItem();
                    }

                    break;
                case UPDTYPE.DRIVER:
                    if (iNumOfUpdDrv != 0)
                    {
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.DRIVER && ui.bNotInst == false)
                            {
                                expander_Drv.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true)
                                {
                                    if (ui.iInstall == 0  || bWinUpd == true)
                                        ck_all = false;
                                }
                            }
                        }
                        expander_Drv.Show();
                        expander_Drv.Expand(false);
                        chooseGrid1.RowDefinitions[3].Height = new GridLength(1.0);
                        if (ck_all == true)
                            expander_Drv.CheckedAllItem();
                    }
                    break;
                case UPDTYPE.THIRD_PARTY:
                    if (iNumOfUpdThird != 0)
                    {
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.THIRD_PARTY && ui.bNotInst == false)
                            {
                                expander_Third.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true && ui.iInstall == 0)
                                    ck_all = false;
                            }
                        }
                        expander_Third.Show();
                        expander_Third.Expand(true);
                        if (ck_all == true)
                            expander_Third.CheckedAllItem();
                    }
                    break;
                // Each BIOS entry is added at position 0, and no group check is applied.
                case UPDTYPE.BIOS:
                    if (this.bNewBios == false)
                        return;

                    foreach (UpdInfo ui in App.lstNeedUpd)
                    {
                        if (ui.UpdType == UPDTYPE.BIOS)
                        {
                            expander_Bios.AddItem(0, ui);
                        }
                    }
                    expander_Bios.Show();
                    expander_Bios.Expand(true);
                    break;
            }
        }

        /// <summary>
        /// Same as MakeUpdateTable, but for the not-installed tab (bNotInst true) and its *2
        /// expanders.
        /// </summary>
        private void MakeNotInstTable(UPDTYPE type)
        {
            int list_idx = 0;
            bool ck_all = true;
            switch (type)
            {
                case UPDTYPE.AP:
                    if (iNotInstAp != 0)
                    {
                        // If any AP is installed locally, the not-installed AP group is explicitly
                        // unchecked. It can start fully checked only on a machine with no
                        // registered AP.
                        if (lstLocUpdInfo.Count > 0)
                            ck_all = false;
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.AP && ui.bNotInst == true)
                            {
                                expander_Ap2.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true && ui.iInstall == 0)
                                    ck_all = false;
                            }
                        }
                        expander_Ap2.Show();
                        expander_Ap2.Expand(true);
                        chooseGrid2.RowDefinitions[1].Height = new GridLength(1.0);
                        if (ck_all == true)
                            expander_Ap2.CheckedAllItem();
                        else
                            expander_Ap2.CheckedAllItem(false);
                    }
                    break;
                case UPDTYPE.DRIVER:
                    if (iNotInstDrv != 0)
                    {
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.DRIVER && ui.bNotInst == true)
                            {
                                expander_Drv2.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true)
                                {
                                    if (ui.iInstall == 0 || bWinUpd == true)
                                        ck_all = false;
                                }
                            }
                        }
                        expander_Drv2.Show();
                        expander_Drv2.Expand(false);
                        chooseGrid2.RowDefinitions[3].Height = new GridLength(1.0);
                        if (ck_all == true)
                            expander_Drv2.CheckedAllItem();
                    }
                    break;
                case UPDTYPE.THIRD_PARTY:
                    if (iNotInstThird != 0)
                    {                        
                        list_idx = 0;
                        foreach (UpdInfo ui in App.lstNeedUpd)
                        {
                            if (ui.UpdType == UPDTYPE.THIRD_PARTY && ui.bNotInst == true)
                            {
                                expander_Third2.AddItem(list_idx, ui);
                                ++list_idx;
                                if (ck_all == true && ui.iInstall == 0)
                                    ck_all = false;
                            }
                        }
                        expander_Third2.Show();
                        expander_Third2.Expand(true);
                        if (ck_all == true)
                            expander_Third2.CheckedAllItem();
                    }
                    break;
                // BIOS never appears in the not-installed tab.
                case UPDTYPE.BIOS:
                    break;
            }

        }

        /// <summary>
        /// Hides and empties every first-tab expander and collapses their grid rows to 0 height;
        /// ClearTable2 does the same for the second tab. Both run through ClearAllUpdateItem before
        /// each check.
        /// </summary>
        private void ClearTable()
        {
            expander_Ap.Hide();
            expander_Ap.Clear();
            chooseGrid1.RowDefinitions[1].Height = new GridLength(0);

            expander_Bios.Hide();
            expander_Bios.Clear();
            chooseGrid1.RowDefinitions[3].Height = new GridLength(0);
            
            expander_Drv.Hide();
            expander_Drv.Clear();
            chooseGrid1.RowDefinitions[5].Height = new GridLength(0);
            
            expander_Third.Hide();
            expander_Third.Clear();
        }
        private void ClearTable2()
        {
            expander_Ap2.Hide();
            expander_Ap2.Clear();
            chooseGrid2.RowDefinitions[1].Height = new GridLength(0);

            expander_Drv2.Hide();
            expander_Drv2.Clear();
            chooseGrid2.RowDefinitions[3].Height = new GridLength(0);

            expander_Third2.Hide();
            expander_Third2.Clear();
        }

        /// <summary>
        /// Flips between the two tabs based on currentTab. The tab mouse handlers call it only for
        /// the tab that is not selected, so it always lands on the clicked tab.
        /// </summary>
        private void Tab_Switch()
        {
            if (currentTab == UPD_FILTER.F_UPATE)
            {
                update_Tab.bIsSelected = false;
                scrolV_UpdPanel.Visibility = Visibility.Hidden;
                notInst_Tab.bIsSelected = true;
                scrolV_notInstPanel.Visibility = Visibility.Visible;
                currentTab = UPD_FILTER.F_NOT_INST;
            }
            else //F_NOT_INST
            {
                notInst_Tab.bIsSelected = false;
                scrolV_notInstPanel.Visibility = Visibility.Hidden;
                update_Tab.bIsSelected = true;
                scrolV_UpdPanel.Visibility = Visibility.Visible;
                currentTab = UPD_FILTER.F_UPATE;
            }
        }

        /// <summary>
        /// With bShow true, the message text comes from GetMultiLangStr id 102 and the check button
        /// is shown again. With false, grid_1, which carries the 'Checking for updates' label, is
        /// shown instead.
        /// </summary>
        private void ShowNoInternetMsg(bool bShow)
        {
            string msg = "There is no internet available, please check your network and try againg.";
            if (bShow)
            {
                App.GetMultiLangStr(102, ref msg);
                lab2.Text = msg;
                grid_1.Visibility = Visibility.Collapsed;
                grid_2.Visibility = Visibility.Visible;
                btn_Liveupdate.Visibility = Visibility.Visible;
            }
            else
            {
                grid_1.Visibility = Visibility.Visible;
                grid_2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the UI thread from btn_StartUpdate. It collects the selections of visible
        /// expanders into updateFlag. Driver expanders are read only while Windows Update is off,
        /// because the two choices exclude each other. It then builds one ucForm3 row per chosen
        /// driver, then AP, then third-party entry, and starts UpdateThread.
        /// </summary>
        private void StartUpdate()
        {
            bUpdDriver = false;
            bUpdFail = false;
            int idx = 0;
            App.NumOfUpd = 0;
            updateFlag = 0;
            //Update information to App.lstNeedUpd
            //Driver
            if(!bWinUpd)
            {
                if (expander_Drv.Visibility == Visibility.Visible)
                    expander_Drv.GetSeletcedItem(ref updateFlag);
                if (expander_Drv2.Visibility == Visibility.Visible)
                    expander_Drv2.GetSeletcedItem(ref updateFlag);
            }
            //Ap
            if (expander_Ap.Visibility == Visibility.Visible)
                expander_Ap.GetSeletcedItem(ref updateFlag);
            if (expander_Ap2.Visibility == Visibility.Visible)
                expander_Ap2.GetSeletcedItem(ref updateFlag);
            //Third Party Utility
            if (expander_Third.Visibility == Visibility.Visible)
                expander_Third.GetSeletcedItem(ref updateFlag);
            if (expander_Third2.Visibility == Visibility.Visible)
                expander_Third2.GetSeletcedItem(ref updateFlag);
            //Bios
            if(expander_Bios.Visibility == Visibility.Visible)
                expander_Bios.GetSeletcedItem2(ref updateFlag);
            // With nothing selected and Windows Update off, the localized warning (id 104) is
            // shown and the page stays on the selection view.
            if (updateFlag == 0 && bWinUpd == false)
            {
                string msg = "Please select an update to start";
                App.GetMultiLangStr(104, ref msg);
                App.CusMsgBox(msg, IconType.WARNING, BtnType.BTN_OK);
                return;
            }
            
            // Check if only WU selected.
            if(bWinUpd == true && updateFlag == 0)
            {
                // With only Windows Update chosen, its control panel page is opened without
                // waiting and NotifyWUSelectedOnlyEvent is raised; no download thread starts.
                App.LaunchApp(App.ctrlExe, "/name Microsoft.WindowsUpdate", false);
                if (NotifyWUSelectedOnlyEvent != null)
                {
                    NotifyWUSelectedOnlyEvent(this, EventArgs.Empty);
                }
                return;
            }
            
            //Add ListBoxItem accordingly. 
            for (idx = 0; idx < App.lstNeedUpd.Count; ++idx)
            {
                UpdInfo ui = App.lstNeedUpd[idx];
                if (ui.bUpdate == true && ui.UpdType == UPDTYPE.DRIVER)
                {
                    ui.ListIdx = list_idx;
                    ucForm3 uf3 = new ucForm3(ui);
                    uf3.NdIdx = idx;
                    uf3.NotifyActionEvent += new EventHandler<ucForm3NotifydEventArgs>(ucForm3Action_Handler);
                    android_style_upd_stackpanel.Children.Add(uf3);
                    ui.ListIdx = list_idx;
                    App.lstNeedUpd[idx] = ui;
                    list_idx++;
                }
            }
            //AP
            for (idx = 0; idx < App.lstNeedUpd.Count; ++idx)
            {
                UpdInfo ui = App.lstNeedUpd[idx];
                if (ui.bUpdate == true && ui.UpdType == UPDTYPE.AP)
                {
                    ui.ListIdx = list_idx;
                    ucForm3 uf3 = new ucForm3(ui);
                    uf3.NdIdx = idx;
                    uf3.NotifyActionEvent += new EventHandler<ucForm3NotifydEventArgs>(ucForm3Action_Handler);
                    android_style_upd_stackpanel.Children.Add(uf3);
                    App.lstNeedUpd[idx] = ui;
                    list_idx++;
                }
            }
            //Third Party
            for (idx = 0; idx < App.lstNeedUpd.Count; ++idx)
            {
                UpdInfo ui = App.lstNeedUpd[idx];
                if (ui.bUpdate == true && ui.UpdType == UPDTYPE.THIRD_PARTY)
                {
                    ui.ListIdx = list_idx;
                    ucForm3 uf3 = new ucForm3(ui);
                    uf3.NdIdx = idx;
                    uf3.NotifyActionEvent += new EventHandler<ucForm3NotifydEventArgs>(ucForm3Action_Handler);
                    android_style_upd_stackpanel.Children.Add(uf3);
                    ui.ListIdx = list_idx;
                    App.lstNeedUpd[idx] = ui;
                    list_idx++;
                }
            }
            // Either driver option bit sets bUpdDriver, which later shows the restart prompt after
            // any success.
            if ((((updateFlag & (int)UPDATE_OPT.OPT_UPD_DRV_PLUGIN)) != 0) ||
                ((updateFlag & (int)UPDATE_OPT.OPT_UPD_DRV_UTILITY)) != 0)
            {
                bUpdDriver = true;
            }
            // Switches to the progress view. From here UpdatingNow() reports true, which keeps the
            // automatic check and the page-unload reset away.
            Tab_grid2.Visibility = Visibility.Hidden;
            grid_3.Visibility = Visibility.Hidden;
            state_info.SetText(App.strInfo58);
            state_info.Visibility = Visibility.Visible;
            grid_4_android_style.Visibility = Visibility.Visible;
            App.eLog.wrLog("Total select updates are " + App.NumOfUpd.ToString(), false);
            // Runs as a background thread, so it does not keep the process alive. btn_Cancel2/3
            // and ChkInternetTask may abort it.
            upd_thread = new Thread(UpdateThread);
            upd_thread.IsBackground = true;
            upd_thread.Start();
        }

        private void UpdateThread()
        {
            // If Windows Update is also chosen, its control panel page is opened first, with true
            // as LaunchApp's last argument, before the download loop begins.
            if(bWinUpd == true)
            {
                App.LaunchApp(App.ctrlExe, "/name Microsoft.WindowsUpdate", true);
            }
            update_gapp_thread();
        }

        private void update_gapp_thread_old()
        {
        }

        /// <summary>
        /// Worker loop that handles one item per pass. It picks the first WAIT_TO_UPDATE entry
        /// listed in App.lstUpdIdx, downloads it with http_obj3, checks its size, installs it, and
        /// records UpdState and bUpdSuc in App.lstNeedUpd. The loop ends when no entry is waiting
        /// or suspended, or when the internet check fails. It then shows the result panel or the
        /// no-internet view on the UI thread.
        /// </summary>
        private void update_gapp_thread()
        {
            bool bHasInternet = true;
            //DownLoad file from web
            while(true)
            {
                string msg = "";
                string folder = "";
                string strWebFile = "";
                bool bMarkReboot = false;
                bool bExistAp = false;
                // Per-pass state. The progress fields are zeroed so that timer1 does not show the
                // previous item's numbers.
                int suspended_cnt = 0;
                bCancelDL = false;
                ap_dl_percentage = 0;
                ap_total_size = 0;
                ap_received_byte = 0;

                //Check Internet before every update
                bHasInternet = App.CheckInternetConnection();
                if (!bHasInternet)
                    break;

                // cur_upd_ap_idx follows every scanned index and rests on the chosen entry only
                // when a waiting one is found. Suspended entries are counted and passed over.
                foreach (int idx in App.lstUpdIdx)
                {
                    cur_upd_ap_idx = idx;
                    UpdInfo ui = App.lstNeedUpd[cur_upd_ap_idx];
                    if (ui.UpdState == UPD_STATE.WAIT_TO_UPDATE)
                    {
                        bExistAp = true;
                        break;
                    }
                    else if(ui.UpdState == UPD_STATE.USER_SUSPEND)
                    {
                        ++suspended_cnt;
                    }
                }
                // If only suspended entries remain, the loop rescans every 2 seconds so that a
                // resume from ucForm3Action_Handler is picked up. With nothing waiting or
                // suspended, the loop ends. For example, states DONE and USER_SUSPEND mean sleep
                // and rescan, while DONE and DONE mean exit.
                if (suspended_cnt > 0 && bExistAp == false)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                else if(bExistAp == false)
                    break; 
                UpdInfo ui2 = App.lstNeedUpd[cur_upd_ap_idx];
                bDowndloadFail = false;
                // Rows are looked up by ListIdx; a child that is not a ucForm3 gives null and the
                // state change is skipped.
                this.Dispatcher.Invoke(new Action(() =>
                {             
                    ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                    if (uf3 != null)
                        uf3.Form3State = UpdateState.DownloadStart;
                }));

                // APs send mailslot message '3,<ApNum>' before the download, and '4,<ApNum>' when
                // the item ends, including after a size mismatch. The file name comes from
                // App.InsertBuildStr on the new version, and the file lands in
                // tempFolder\GApp_Upd\<folder>\.
                if (ui2.UpdType == UPDTYPE.AP)
                {
                    bMarkReboot = true;
                    //Start download
                    msClnt.WriteMailslot("3," + ui2.ApNum.ToString());
                    folder = App.tempFolder + "GApp_Upd\\" + ui2.folder + "\\";
                    strWebFile = App.InsertBuildStr(ui2.new_ver);
                    cur_dl_item = folder + strWebFile;
                    http_obj3.DL_File(ui2.folder, strWebFile, folder);
                }
                else if (ui2.UpdType == UPDTYPE.DRIVER || ui2.UpdType == UPDTYPE.THIRD_PARTY)
                {
                    // Drivers and third-party utilities download from web_address into the folder
                    // part of tempFolder + run_path. cur_dl_item keeps the full file path for the
                    // size check and the launch.
                    cur_dl_item = App.tempFolder + ui2.run_path;
                    int index = cur_dl_item.LastIndexOf('\\');
                    if (index == (-1))
                        continue;
                    folder = cur_dl_item.Substring(0, index);
                    http_obj3.DL_File(ui2.web_address, folder);
                }
                else
                    continue;

                //Use a class level timer object to update status bar.
                timer1.Start();
                App.eLog.wrLog(string.Format("wait for {0} download", ui2.name), false);
                // Blocks until DL_UI_Completed_Callback3 sets m_AutoEvent, which it does for
                // success, cancel and failure alike.
                m_AutoEvent.WaitOne();
                // A pause from the row marks the entry USER_SUSPEND and goes to the next pass
                // without sending '4,'. ucForm3Action_Handler has already stopped timer1 in that
                // case.
                if (bCancelDL == true)
                {
                    ui2.UpdState = UPD_STATE.USER_SUSPEND;
                    App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                    continue;
                }
                timer1.Stop();
                this.Dispatcher.Invoke(new Action(() =>
                {            
                    ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                    if(uf3 != null)
                        uf3.SetProgress(100, ap_received_byte, ap_total_size);
                }));
                // Keeps the 100% row state visible for a moment before the row moves to the next
                // state.
                Thread.Sleep(1200);

                if(!bDowndloadFail)
                {
                    //Check downloaded size to see if matched with web server
                    long dl_file_size = 0;
                    // A missing file counts as size 0, so it fails the comparison unless the
                    // expected size is also 0. For example, an expected 2048 against a 2000-byte
                    // file gives UPDATE_FAIL and the failure row state.
                    if (File.Exists(cur_dl_item))
                    {
                        FileInfo fi = new FileInfo(cur_dl_item);
                        dl_file_size = fi.Length;
                    }
                    //Check match file size
                    if(ui2.size != dl_file_size)
                    {
                        App.eLog.wrLog("[err_275]: " + cur_dl_item + " download size not match", false);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                            if (uf3 != null)
                            {
                                uf3.Form3State = UpdateState.UpdateFail;
                                ui2.bUpdSuc = false;
                                ui2.UpdState = UPD_STATE.UPDATE_FAIL;
                                App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                            }
                        }));
                        bUpdFail = true;
                        if (bMarkReboot)
                        {
                            msClnt.WriteMailslot("4," + ui2.ApNum.ToString());
                        }
                        continue;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                        if (uf3 != null)
                            uf3.Form3State = UpdateState.Installing;
                    }));
                    //Start update.
                    //Wait for driver and 3rd utility installation exit
                    if(ui2.UpdType == UPDTYPE.DRIVER || ui2.UpdType == UPDTYPE.THIRD_PARTY)
                    {
                        bool bSuc = false;
                        int iExitCode = 0;
                        // Success needs both a started process and exit code 0. The entry ends as
                        // DONE either way, and a failure shows only in bUpdSuc and bUpdFail. The
                        // entry is re-read after the wait so that changes made to it in the
                        // meantime are kept.
                        bSuc = App.expFunc.LaunchAndWait(cur_dl_item, "", ref iExitCode, true);
                        ui2 = App.lstNeedUpd[cur_upd_ap_idx];
                        if (bSuc && iExitCode == 0)
                        {
                            ui2.bUpdSuc = true;
                        }
                        else
                        {
                            ui2.bUpdSuc = false;
                            bUpdFail = true;
                        }
                        ui2.UpdState = UPD_STATE.DONE;
                        App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                            if (uf3 != null)
                                uf3.Form3State = UpdateState.FormCollapse;
                        }));
                        continue;
                    }
                    // APs are launched without waiting, and ShellRun returns 0 once started. The
                    // thread then waits on m_AutoEvent for MsgReached's '0' message, which writes
                    // bUpdSuc and bReboot into the entry that is read back next.
                    if (ShellRun(cur_dl_item, "", ref bExistAp) == 0)
                    {
                        m_AutoEvent.WaitOne();
                        ui2 = App.lstNeedUpd[cur_upd_ap_idx];
                        
                        if (ui2.bUpdSuc == false)
                        {
                            msg = string.Format("{0}!\r\n", App.strInfo64);
                            bUpdFail = true;
                            ui2.UpdState = UPD_STATE.UPDATE_FAIL;
                        }
                        else
                        {
                            ui2.UpdState = UPD_STATE.DONE;
                        }
                        App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                            if (uf3 != null)
                                uf3.Form3State = UpdateState.FormCollapse;
                        }));
                    }
                    else
                    {
                        App.eLog.wrLog("Launch " + cur_dl_item + " error.", true);
                        msg = string.Format("{0}!\r\n", App.strInfo64);
                        bUpdFail = true;
                        ui2.UpdState = UPD_STATE.UPDATE_FAIL;
                        App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                    }
                }
                else
                {
                    // A failed download (any completion status other than 1 or 2) ends the item as
                    // DOWNLOAD_FAIL and collapses its row.
                    ui2.UpdState = UPD_STATE.DOWNLOAD_FAIL;
                    App.lstNeedUpd[cur_upd_ap_idx] = ui2;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ucForm3 uf3 = android_style_upd_stackpanel.Children[ui2.ListIdx] as ucForm3;
                        if (uf3 != null)
                            uf3.Form3State = UpdateState.FormCollapse;
                    }));
                    bUpdFail = true;                 
                }              
                if (bMarkReboot)
                {
                    msClnt.WriteMailslot("4," + ui2.ApNum.ToString());
                }
            }

            // With internet, the result panel is shown synchronously. After a failed internet
            // check, the tabs are reset, grid_3 returns, and the no-internet text is shown.
            Thread.Sleep(1000);
            if (bHasInternet == true)
            {
                ShwUpdResultCallBack cb = new ShwUpdResultCallBack(delg_ShowUpdResultPanel);
                this.Dispatcher.Invoke(cb);
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    update_Tab.bShowNumCircle = false;
                    update_Tab.bDisable = true;
                    notInst_Tab.bShowNumCircle = false;
                    notInst_Tab.bDisable = true;
                    scrolV_UpdPanel.Visibility = Visibility.Hidden;
                    scrolV_notInstPanel.Visibility = Visibility.Hidden;
                    btn_StartUpdate.Visibility = Visibility.Hidden;
                    btn_Cancel.Visibility = Visibility.Hidden;

                    grid_4_android_style.Visibility = Visibility.Hidden;
                    state_info.Visibility = Visibility.Hidden;
                    Tab_grid2.Visibility = Visibility.Visible;
                    grid_3.Visibility = Visibility.Visible;
                    ShowNoInternetMsg(true);
                    bIsDuringCheck = false;
                }));
            }
        }

        /// <summary>
        /// Runs drvUpd\DrvUpd.exe under App.CurrentPath with argument '1' and waits for it.
        /// ShellRun returns the exit code, so any nonzero code is logged; a launch failure returns
        /// 1 and is logged too.
        /// </summary>
        private void UpdateDrvAndThirdTask()
        {
            string updPath = "drvUpd\\DrvUpd.exe";
            bool bRet = true;

            updPath = updPath.Insert(0, App.CurrentPath);

            if (ShellRun(updPath, "1", ref bRet, true) != 0)
            {
                App.eLog.wrLog("Launch exe fail - " + updPath, true);
            }
        }

        /// <summary>
        /// BIOS path, run on a worker thread. The close button is disabled and a 'Downloading
        /// &lt;BiosStr&gt; ..... 0%' line is started. FlashBiosThd and timer4 are then started, and
        /// the method waits in two phases: until the update manager reports the download done, then
        /// until flashing ends. If that was the last pending update, it fills the bar and shows the
        /// results; otherwise it advances the overall bar by iStep.
        /// </summary>
        private void UpdateBiosTask()
        {
            ShwMsgCallback cb_s = new ShwMsgCallback(delg_ShwMsg);
            OvrallPrgsCallBack cb_o = new OvrallPrgsCallBack(delg_OvrPrgs);
            Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
            Delg_DisCloseWnd cb_d = new Delg_DisCloseWnd(delg_DisCloseWnd);
            UpdInfo ui = App.lstNeedUpd[App.biosIdx];
            string msg = string.Format("{0} {1} ..... 0%", App.strInfo62, BiosStr);
            byte state = 0;
            this.Dispatcher.Invoke(cb_d, true);
            this.Dispatcher.Invoke(cb_s, msg);

            Thread fthd = new Thread(FlashBiosThd);
            fthd.IsBackground = true;
            fthd.Start();
            timer4.Start();
            // Polls once per second; only STATE_DL_SUCC ends the loop, and other states are just
            // logged.
            while((state = App.DownloadStatusForUpdateManager()) != (byte)BIOSDL_STATE.STATE_DL_SUCC)
            {
                switch (state)
                {
                    case (byte)BIOSDL_STATE.STATE_UNKNOWN:
                        App.eLog.wrLog("Will start download " + BiosStr, false);
                        break;
                    case (byte)BIOSDL_STATE.STATE_DL_START:
                        App.eLog.wrLog("Download BIOS now", false);
                        break;
                }
                Thread.Sleep(1000);
            }
            timer4.Stop();
            // The text ends in '..... 0%' so that delg_ShwPrgs, which rewrites everything after
            // the last '.. ', can replace the percentage as timer4 ticks.
            msg = string.Format("{0}!\r\nFlash {1} ..... 0%", App.strInfo66, BiosStr);
            this.Dispatcher.Invoke(cb_p, msg);
            timer4.Start();

            // Waits for FlashBiosThd. App.NumOfUpd can reach 0 here only if flashing succeeded and
            // the BIOS was the last pending update.
            m_WrBiosEvent.WaitOne();
            this.Dispatcher.Invoke(cb_d, false);
            if(App.NumOfUpd == 0)
            {
                if (iPercentage != 100)
                    this.Dispatcher.Invoke(cb_o, 100);
                Thread.Sleep(2000);
                ShwUpdResultCallBack cb = new ShwUpdResultCallBack(delg_ShowUpdResultPanel);
                this.Dispatcher.Invoke(cb);
            }
            else
            {
                iPercentage += iStep;
                this.Dispatcher.Invoke(cb_o, iPercentage);
            }
            // Marks the BIOS as updated. Together with App.iRebootImmediate == 1, this makes
            // delg_ShowUpdResultPanel reboot at once.
            App.iBiosUpdated = 1;
        }

        /// <summary>
        /// Ends the processes listed in KillEasyTune, then flashes through
        /// App.UpdateBiosByUpdateManager, where 0 means success. The outcome is written to the
        /// entry at App.biosIdx and to the progress text. timer4 stops and m_WrBiosEvent releases
        /// UpdateBiosTask.
        /// </summary>
        private void FlashBiosThd()
        {
            Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
            UpdInfo ui = App.lstNeedUpd[App.biosIdx];
            
            KillEasyTune();
            if(App.UpdateBiosByUpdateManager() == 0)
            {
                this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo66));
                App.NumOfUpd--;
                ui.bReboot = true;
                ui.bUpdSuc = true;
            }
            else
            {
                ui.bUpdSuc = false;
                this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo64));
                App.eLog.wrLog("UpdateBiosByUpdateManager() return fail!!", true);
            }
            timer4.Stop();
            App.lstNeedUpd[App.biosIdx] = ui;
            m_WrBiosEvent.Set();
        }

        /// <summary>
        /// Kills every running process whose name is in procName; exceptions from Kill are not
        /// caught here.
        /// </summary>
        private void KillEasyTune()
        {
            string[] procName = { "SensorDetector", "EasyTune"};
            Process[] procList;

            foreach (string name in procName)
            {
                procList = Process.GetProcessesByName(name);
                foreach (Process m_proc in procList)
                {
                    m_proc.Kill();
                }
            }
        }
        /// <summary>
        /// A callback function to change the progress bar value
        /// </summary>
        private void delg_OvrPrgs(int iVal)
        {
            // Caps the value at 100; for example, iPercentage 90 plus an iStep of 15 is shown as
            // 100%. Values below 0 are not adjusted.
            if (iVal > 100)
                iVal = 100;
            prgsBar1.Value = iVal;
            txb_ovrPrgs.Text = string.Format("{0}" + " ..... {1}%", App.strInfo76, iVal);
        }

        /// <summary>
        /// Appends the text without adding a newline. Callers end it with '\r\n' or with ' ..... '
        /// so that delg_ShwPrgs can finish the line later.
        /// </summary>
        private void delg_ShwMsg(string msg)
        {
            App.eLog.wrLog("[delg_ShwMsg]: " + msg, false);
            txbx_UpdInfo.Text += msg;
            //Set caret position at the end of the string.
            txbx_UpdInfo.CaretIndex = txbx_UpdInfo.Text.Length;
            txbx_UpdInfo.ScrollToEnd();
            txbx_UpdInfo.Focus();
        }

        /// <summary>
        /// Replaces everything after the last '.. ' with str, so 'Flash X ..... 37%' plus '38%'
        /// becomes 'Flash X ..... 38%'. Without any '.. ' in the text, nothing changes.
        /// </summary>
        private void delg_ShwPrgs(string str)
        {
            int idx = -1;
            idx = txbx_UpdInfo.Text.LastIndexOf(".. ");
            if(idx == -1)
                return;
            txbx_UpdInfo.Text = txbx_UpdInfo.Text.Substring(0, idx + 3);
            txbx_UpdInfo.Text += str;
            //Set caret position at the end of the string.
            if(txbx_UpdInfo.CaretIndex != txbx_UpdInfo.Text.Length)
                txbx_UpdInfo.CaretIndex = txbx_UpdInfo.Text.Length;
            txbx_UpdInfo.ScrollToEnd();
            txbx_UpdInfo.Focus();
        }

        /// <summary>
        /// True disables btn_Cancel2 while the BIOS downloads and flashes; false enables it again.
        /// </summary>
        private void delg_DisCloseWnd(bool bDisable)
        {
            if (bDisable)
                btn_Cancel2.IsEnabled = false;
            else
                btn_Cancel2.IsEnabled = true;
        }

        /// <summary>
        /// Resets everything ChkUpdate accumulates; since the counters only ever increase, this
        /// must run before CheckAllUpdate.
        /// </summary>
        private void ClearAllUpdateItem()
        {
            ClearTable();
            ClearTable2();
            iNumOfUpdAp = 0;
            iNumOfUpdDrv = 0;
            iNumOfUpdThird = 0;
            iNotInstAp = 0;
            iNotInstDrv = 0;
            iNotInstThird = 0;
            drv_start_idx = 0;
            bNewUtil = false;
            bNewBios = false;
            if(App.lstNeedUpd.Count != 0)
            {
                App.lstNeedUpd.Clear();
            }
        }

        /// <summary>
        /// Runs on the UI thread from timer5 or btn_Liveupdate. It sets bIsDuringCheck first so
        /// that a second trigger is ignored, and shows the checking view. Without internet, it
        /// shows the message and clears the flag again. Otherwise it aborts a live update thread,
        /// clears the previous results, ends processes named gcupd through App.expFunc.KillProcess,
        /// and runs ChkAllUpdateThread in the background.
        /// </summary>
        private void ChkInternetTask()
        {
            bIsDuringCheck = true;
            ShowNoInternetMsg(false);
            if(!App.CheckInternetConnection())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowNoInternetMsg(true);
                    bIsDuringCheck = false;
                }));
                return;
            }
            if(upd_thread != null)
            {
                if(upd_thread.IsAlive == true)
                {
                    upd_thread.Abort();
                }
            }
            ClearAllUpdateItem();
            App.expFunc.KillProcess("gcupd");
            Thread fthd = new Thread(ChkAllUpdateThread);
            fthd.IsBackground = true;
            fthd.Start();         
        }

        /// <summary>
        /// Check bios update only
        /// </summary>
        private void ChkUpdBiosThd()
        {
            // App.BiosUpdateCheck fills buf with the new version as ASCII, and characters are
            // copied up to the first NUL. For example, the bytes 'A','B','1',0,0 give a BiosStr of
            // 'AB1'. App.iRebootImmediate is refreshed only when a newer BIOS is reported, and
            // exceptions are only logged.
            uint iBufSize = (uint)APP_MSG_BUFSIZE.BUFSIZE_64;
            byte[] buf = new byte[(int)iBufSize];
            string strVer = null;
            // Assign value
            try
            {
                App.iBiosUpdated = 0;
                BiosStr = "";
                bNewBios = App.BiosUpdateCheck(buf, iBufSize);
                if (bNewBios)
                {
                    strVer = System.Text.Encoding.ASCII.GetString(buf);
                    for (int i = 0; i < strVer.Length; i++)
                    {
                        if (strVer[i] == 0)
                            break;
                        BiosStr += strVer[i].ToString();
                    }
                    App.iRebootImmediate = App.GetBiosExceptionStatus();
                }
            }
            catch(Exception e)
            {
                App.eLog.wrLog("[ex030]: ChkUpdBiosThd() fail, " + e.Message, false);
            }
        }

        /// <summary>
        /// Text-log form of the message handler: it uses the same codes, but shows progress in
        /// txbx_UpdInfo and the overall bar through the delegates and timer3 instead of ucForm3
        /// rows. The constructor subscribes MsgReached, not this method.
        /// </summary>
        private void MsgReached_old(object sender, MsgNotifydEventArgs e)
        {
            ShwMsgCallback cb_s = new ShwMsgCallback(delg_ShwMsg);
            OvrallPrgsCallBack cb_o = new OvrallPrgsCallBack(delg_OvrPrgs);
            Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
            string msg = "";
            string str = "";
            int idx = 0;
            bool bFound = false;

            App.eLog.wrLog("MsgReached() is called, msg = " + e.Msg, false);
            idx = e.Msg.IndexOf(',');
            if (idx == -1)
            {
                App.eLog.wrLog("MsgReached() : Invaild string format, msg= " + e.Msg, true);
                return;
            }
            msg = e.Msg.Substring(0, idx);
            str = e.Msg.Substring(idx + 1);
            switch (msg)
            {
                case "0": //update ok
                    UpdInfo ok = default(UpdInfo);
                    ok = App.lstNeedUpd[cur_upd_ap_idx];
                    if (str == "1")
                        ok.bReboot = true;
                    ok.bUpdSuc = true;
                    App.lstNeedUpd[cur_upd_ap_idx] = ok;
                    App.eLog.wrLog(string.Format("{0} {1} {2}", App.strInfo58, ok.name, App.strInfo65), false);
                    m_AutoEvent.Set();
                    break;
                case "1": //update driver & utility -> download in progress
                    if (timer3.IsEnabled)
                        timer3.Stop();
                    for (int i = 0; i < App.lstUpdIdx.Count; i++)
                    {
                        cur_upd_drv_idx = App.lstUpdIdx[i];
                        if (App.lstNeedUpd[cur_upd_drv_idx].name == str)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        cur_upd_drv_idx = -1;
                        break;
                    }
                    UpdInfo ud = default(UpdInfo);
                    ud = App.lstNeedUpd[cur_upd_drv_idx];
                    str = str.Insert(0, string.Format("{0} ", App.strInfo62));
                    App.eLog.wrLog("Receive driver name -> " + str, false);
                    if (action == 99 || action == 2)
                    {
                        str += " ..... ";
                        this.Dispatcher.Invoke(cb_s, str);
                    }
                    else if (action == 1)
                    {
                        bUpdFail = true;
                        ud.bUpdSuc = false;
                        App.lstNeedUpd[cur_upd_drv_idx] = ud;
                        iPercentage += iStep;
                        this.Dispatcher.Invoke(cb_o, iPercentage);
                        this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo64));
                        str += " ..... ";
                        this.Dispatcher.Invoke(cb_s, str);
                        App.NumOfUpd--;
                    }
                    action = 1;
                    break;
                case "2": //update driver & utility ok
                    if (timer3.IsEnabled)
                        timer3.Stop();
                    if (cur_upd_drv_idx != -1)
                    {
                        UpdInfo ucd = default(UpdInfo);
                        ucd = App.lstNeedUpd[cur_upd_drv_idx];
                        iPercentage += iStep;
                        this.Dispatcher.Invoke(cb_o, iPercentage);
                        if (str.Substring(1) == ucd.name)
                        {
                            this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo66));
                            ucd.bUpdSuc = true;
                            if (str.Substring(0, 1) == "1")
                                ucd.bReboot = true;
                        }
                        else
                        {
                            this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo64));
                            ucd.bUpdSuc = false;
                        }
                        App.lstNeedUpd[cur_upd_drv_idx] = ucd;
                        App.NumOfUpd--;
                        App.eLog.wrLog("NumOfUpd = " + App.NumOfUpd.ToString(), false);
                        if (App.NumOfUpd == 0)
                        {
                            if (iPercentage != 100)
                                this.Dispatcher.Invoke(cb_o, 100);
                            Thread.Sleep(2000);
                            App.eLog.wrLog("Call delg_ShowUpdResultPanel() at 0x001", false);
                            ShwUpdResultCallBack cb = new ShwUpdResultCallBack(delg_ShowUpdResultPanel);
                            this.Dispatcher.Invoke(cb);
                        }
                    }
                    action = 2;
                    break;
                // Code '3' closes the download line with the success text, opens an installing
                // line, and starts timer3 from 0 so the shown percentage climbs toward 99.
                case "3": //Prepare to install driver & utility
                    this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo66));
                    Thread.Sleep(500);
                    str = str.Insert(0, string.Format("{0} ", App.strInfo63));
                    str += " ..... ";
                    this.Dispatcher.Invoke(cb_s, str);
                    if (timer3.IsEnabled == false)
                    {
                        iPerc = 0;
                        timer3.Start();
                    }
                    break;
                case "4":
                    this.Dispatcher.Invoke(cb_p, str);
                    break;
                case "5":
                    if (cur_upd_drv_idx != -1)
                    {
                        UpdInfo ue = default(UpdInfo);
                        ue = App.lstNeedUpd[cur_upd_drv_idx];
                        bUpdFail = true;
                        ue.bUpdSuc = false;
                        App.lstNeedUpd[cur_upd_drv_idx] = ue;
                        iPercentage += iStep;
                        this.Dispatcher.Invoke(cb_o, iPercentage);
                        this.Dispatcher.Invoke(cb_p, string.Format("{0}!\r\n", App.strInfo64));
                        App.NumOfUpd--;
                    }
                    break;
            }
        }

        /// <summary>
        /// 工作執行緒會需要更動UI。UI執行緒必須將工作執行緒的工作
        /// 工作執行緒要只能通過BeginInvoke或是Invoke這兩個方法來
        /// </summary>
        private void MsgReached(object sender, MsgNotifydEventArgs e)
        {
            // Messages arrive as '<code>,<payload>' and are split at the first comma, so the
            // payload may itself contain commas. A message without a comma is logged and ignored.
            string msg = "";
            string str = "";
            int idx = 0;
            bool bFound = false;

            App.eLog.wrLog("MsgReached() is called, msg = " + e.Msg, false);
            idx = e.Msg.IndexOf(',');
            if (idx == -1)
            {
                App.eLog.wrLog("MsgReached() : Invaild string format, msg= " + e.Msg, true);
                return;
            }
            msg = e.Msg.Substring(0, idx);
            str = e.Msg.Substring(idx + 1);
            switch (msg)
            {
                // Code '0' means the AP installer launched by update_gapp_thread has finished; a
                // payload of '1' also requests a reboot. m_AutoEvent is set only after the entry
                // is written, so the released worker reads the final flags.
                case "0": //update ok
                    UpdInfo ok = default(UpdInfo);
                    ok = App.lstNeedUpd[cur_upd_ap_idx];
                    if (str == "1")
                        ok.bReboot = true;
                    ok.bUpdSuc = true;
                    App.lstNeedUpd[cur_upd_ap_idx] = ok;
                    App.eLog.wrLog(string.Format("{0} {1} {2}", App.strInfo58, ok.name, App.strInfo65), false);
                    m_AutoEvent.Set();
                    break;
                case "1": //update driver & utility -> download in progress
                    App.eLog.wrLog("Receive driver name -> " + str, false);
                    UpdInfo dud = default(UpdInfo);
                    // action holds the last handled code: 99 for none, 1 for started, 2 for
                    // finished. If the previous item started but never reported '2', it is counted
                    // as failed and its row is collapsed before the new name is looked up.
                    if (action != 99 && action != 2)
                    {
                        bUpdFail = true;
                        dud = App.lstNeedUpd[last_upd_drv_idx];
                        dud.bUpdSuc = false;
                        App.lstNeedUpd[last_upd_drv_idx] = dud;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ucForm3 uf3 = android_style_upd_stackpanel.Children[dud.ListIdx] as ucForm3;
                            if (uf3 != null)
                                uf3.Form3State = UpdateState.FormCollapse;
                        }));
                        App.NumOfUpd--;
                    }
                    // Only the selected indices are searched. The loop writes cur_upd_drv_idx at
                    // each step, so a miss resets it to -1, and the later '2' through '5' messages
                    // are ignored until the next match. A miss leaves action unchanged.
                    for (int i = 0; i < App.lstUpdIdx.Count; i++)
                    {
                        cur_upd_drv_idx = App.lstUpdIdx[i];
                        if (App.lstNeedUpd[cur_upd_drv_idx].name == str)
                        {
                            bFound = true;
                            last_upd_drv_idx = cur_upd_drv_idx;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        cur_upd_drv_idx = -1;
                        break;
                    }
                    dud = App.lstNeedUpd[cur_upd_drv_idx];
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ucForm3 uf3 = android_style_upd_stackpanel.Children[dud.ListIdx] as ucForm3;
                        if (uf3 != null)
                            uf3.Form3State = UpdateState.DownloadStart;
                    }));
                    action = 1;
                    break;
                // Code '2' carries a reboot flag as the first character, and the name starts at
                // the third character. With a current item named Foo, the payload '1,Foo' gives
                // success with reboot, while '0,Bar' gives failure. Either way App.NumOfUpd drops
                // by one, and when it reaches 0 the result panel opens after 2 seconds.
                case "2": //update driver & utility ok
                    if (cur_upd_drv_idx != -1)
                    {
                        UpdInfo ucd = default(UpdInfo);
                        ucd = App.lstNeedUpd[cur_upd_drv_idx];
                        if (str.Substring(2) == ucd.name)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ucForm3 uf3 = android_style_upd_stackpanel.Children[ucd.ListIdx] as ucForm3;
                                if (uf3 != null)
                                    uf3.Form3State = UpdateState.FormCollapse;
                            }));
                            ucd.bUpdSuc = true;
                            if (str.Substring(0, 1) == "1")
                                ucd.bReboot = true;
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ucForm3 uf3 = android_style_upd_stackpanel.Children[ucd.ListIdx] as ucForm3;
                                if (uf3 != null)
                                    uf3.Form3State = UpdateState.FormCollapse;
                            }));
                            ucd.bUpdSuc = false;
                        }
                        App.lstNeedUpd[cur_upd_drv_idx] = ucd;
                        App.NumOfUpd--;
                        App.eLog.wrLog("NumOfUpd = " + App.NumOfUpd.ToString(), false);
                        if (App.NumOfUpd == 0)
                        {
                            Thread.Sleep(2000);
                            App.eLog.wrLog("Call delg_ShowUpdResultPanel() at 0x001", false);
                            ShwUpdResultCallBack cb = new ShwUpdResultCallBack(delg_ShowUpdResultPanel);
                            this.Dispatcher.Invoke(cb);
                        }
                    }
                    action = 2;
                    break;
                case "3": //Prepare to install driver & utility
                    // Code '3' means installing begins; the index is checked to be in range first.
                    if (cur_upd_drv_idx == -1 || cur_upd_drv_idx >= App.lstNeedUpd.Count)
                        break;
                    UpdInfo cci = default(UpdInfo);
                    cci = App.lstNeedUpd[cur_upd_drv_idx];
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ucForm3 uf3 = android_style_upd_stackpanel.Children[cci.ListIdx] as ucForm3;
                        if (uf3 != null)
                            uf3.Form3State = UpdateState.Installing;
                    }));
                    break;
                // Code '4' carries '<percent>,<field>,<bytes>'. The first field must parse as an
                // int, the middle field is skipped, and the text after the second comma is the
                // received byte count. For example, '45,x,2048' shows 45% and 2048 bytes against
                // udpinfo.size. With fewer than three fields nothing is shown, and an unparsable
                // byte count shows as 0.
                case "4": //Download progress
                    if (cur_upd_drv_idx == -1 || cur_upd_drv_idx >= App.lstNeedUpd.Count)
                        break;
                    int cntr = 0;
                    int iPer = 0;
                    long lDlSize = 0;
                    UpdInfo udpinfo = default(UpdInfo);
                    udpinfo = App.lstNeedUpd[cur_upd_drv_idx];
                    idx = str.IndexOf(',', cntr);
                    if (idx == -1)
                        break;
                    string progress = str.Substring(0, idx);
                    cntr = idx + 1;
                    if (!int.TryParse(progress, out iPer))
                        break;
                    idx = str.IndexOf(',', cntr);
                    if(idx == -1)
                        break;
                    long.TryParse(str.Substring(idx+1), out lDlSize);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ucForm3 uf3 = android_style_upd_stackpanel.Children[udpinfo.ListIdx] as ucForm3;
                        if (uf3 != null)
                        {
                            if(uf3.Form3State != UpdateState.Downloading)
                            {
                                uf3.Form3State = UpdateState.Downloading;
                            }
                            uf3.SetProgress(iPer, lDlSize, udpinfo.size);
                        }
                    }));

                    break;
                case "5":
                    // Code '5' marks the current driver as failed. Its row shows the
                    // download-failure state for 2 seconds and then collapses. The sleep runs
                    // inside the dispatcher call, so the UI thread is held for those 2 seconds.
                    if (cur_upd_drv_idx != -1)
                    {
                        UpdInfo ue = default(UpdInfo);
                        ue = App.lstNeedUpd[cur_upd_drv_idx];
                        bUpdFail = true;
                        ue.bUpdSuc = false;
                        App.lstNeedUpd[cur_upd_drv_idx] = ue;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ucForm3 uf3 = android_style_upd_stackpanel.Children[ue.ListIdx] as ucForm3;
                            if (uf3 != null)
                            {
                                uf3.Form3State = UpdateState.DownloadFail;
                                Thread.Sleep(2000);
                                uf3.Form3State = UpdateState.FormCollapse;
                            }
                        }));
                        App.NumOfUpd--;
                    }
                    break;
            }
        }

        private void delg_ShowUpdResultPanel()
        {
            // Runs on the UI thread. update_gapp_thread calls it at the end, and UpdateBiosTask
            // and MsgReached's '2' case call it when App.NumOfUpd reaches 0.
            int iRow = 0;
            if (btn_Restart.Visibility == Visibility.Visible)
            {
                txb_RestartMsg.Visibility = Visibility.Hidden;
                btn_Restart.Visibility = Visibility.Hidden;
            }
            grid_4_android_style.Visibility = Visibility.Collapsed;
            grid_5.Visibility = Visibility.Visible;
            if (this.bUpdFail == false)
                state_info.SetText(App.strInfo52);
            else
                state_info.SetText(App.strInfo57);
            //Show update resul
            for (iRow = 0; iRow < App.lstNeedUpd.Count; iRow++)
            {
                UpdInfo ui = App.lstNeedUpd[iRow];
                // If anything failed, only the failed selected entries are listed. Otherwise the
                // successful selected entries are listed (the BIOS by BiosStr), and the restart
                // controls appear once when one of them needs a reboot or driver options were
                // chosen. The text is appended, and only btn_Finish clears it.
                if (this.bUpdFail == true)
                {
                    if (ui.bUpdate == true && ui.bUpdSuc == false)
                    {
                        txbx_UpdResult.Text += ui.name + "\r\n";
                    }
                }
                else
                {
                    if (ui.bUpdate == true && ui.bUpdSuc == true)
                    {
                        if (ui.UpdType == UPDTYPE.BIOS)
                            txbx_UpdResult.Text += BiosStr + "\r\n";
                        else
                            txbx_UpdResult.Text += ui.name + "\r\n";
                        if (this.bNeedReboot == false)
                        {
                            if (ui.bReboot == true || bUpdDriver == true)
                            {
                                this.bNeedReboot = true;
                                txb_RestartMsg.Visibility = Visibility.Visible;
                                btn_Restart.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }

            // Reboots without asking only after a BIOS update in this run, and only when
            // App.GetBiosExceptionStatus() returned 1 during the check.
            if (App.iRebootImmediate == 1 && App.iBiosUpdated == 1)
                PwrFunc.PwrFun((int)PWR_REQ.PWR_REBOOT);
        }

        /// <summary>
        /// Handles pause and resume from a progress row: args.iNdIdx indexes App.lstNeedUpd and
        /// args.uFIdx indexes the row. Pause marks the entry USER_SUSPEND. If that row belongs to
        /// the entry being downloaded, the download is cancelled and bCancelDL is set for
        /// update_gapp_thread. Resume sets WAIT_TO_UPDATE, and the loop picks the entry up on its
        /// next scan.
        /// </summary>
        private void ucForm3Action_Handler(object sender, ucForm3NotifydEventArgs args)
        {
            if (args.bCancel)
            {
                UpdInfo ui = App.lstNeedUpd[args.iNdIdx];
                //Modify the state of update item too.
                ui.UpdState = UPD_STATE.USER_SUSPEND;
                App.lstNeedUpd[args.iNdIdx] = ui;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ucForm3 ucFm3 = android_style_upd_stackpanel.Children[args.uFIdx] as ucForm3;
                    if (ucFm3 != null)
                    {
                        ucFm3.Form3State = UpdateState.UserSuspend;
                        android_style_upd_stackpanel.Children[args.uFIdx] = ucFm3;
                    }
                }));
                ui = App.lstNeedUpd[cur_upd_ap_idx];
                if (ui.ListIdx == args.uFIdx)
                {
                    http_obj3.CancelAsyncDL();
                    timer1.Stop();
                    bCancelDL = true;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    UpdInfo ui = App.lstNeedUpd[args.iNdIdx];
                    ui.UpdState = UPD_STATE.WAIT_TO_UPDATE;
                    App.lstNeedUpd[args.iNdIdx] = ui;
                    ucForm3 ucFm3 = android_style_upd_stackpanel.Children[args.uFIdx] as ucForm3;
                    ucFm3.Form3State = UpdateState.WaitForDownload;
                    android_style_upd_stackpanel.Children[args.uFIdx] = ucFm3;
                }));
            }
        }

        private void timer1_handler(object sender, EventArgs e)
        {
            // Fires every 500 ms while an item downloads. It moves the current entry's row to
            // Downloading and shows the latest values that DL_UI_Callback3 stored.
            UpdInfo ui = App.lstNeedUpd[cur_upd_ap_idx];
            App.eLog.wrLog("[msg_748]: timer1_handler() is called.", false);
            this.Dispatcher.Invoke(new Action(() =>
            {
                ucForm3 uf3 = android_style_upd_stackpanel.Children[ui.ListIdx] as ucForm3;
                if(uf3 != null)
                {
                    if (uf3.Form3State != UpdateState.Downloading)
                    {
                        uf3.Form3State = UpdateState.Downloading;
                    }
                    uf3.SetProgress(ap_dl_percentage, ap_received_byte, ap_total_size);
                }
            }));
        }
        /// <summary>
        /// Periodically refresh the progress text
        /// </summary>
        private void timer1_handler_old(object sender, EventArgs e)
        {
            // strStatus is filled by DL_UI_Callback3_old; the constructor attaches timer1_handler,
            // not this method, to timer1.
            Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
            this.Dispatcher.BeginInvoke(cb_p, strStatus);
        }
        /// <summary>
        /// Mock the progress bup
        /// </summary>
        private void timer3_handler(object sender, EventArgs e)
        {
            // Raises iPerc by one per 700 ms tick and stops at 99, so the shown value never
            // reaches 100 on its own. Starting from 0, this takes 99 ticks, about 69 seconds.
            if (iPerc < 99)
            {
                iPerc++;
                Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
                this.Dispatcher.Invoke(cb_p, string.Format("{0}%", iPerc));
            }
            else
            {
                timer3.Stop();
            }
        }

        private void timer4_handler(object sender, EventArgs e)
        {
            Delg_ShwPrgs cb_p = new Delg_ShwPrgs(delg_ShwPrgs);
            // These locals shadow the iStep and iPerc fields, which stay untouched. Only the flash
            // and unknown steps update the text.
            int iStep = 0;
            int iPerc = 0;
            App.GetProgressStatusForAppCenter(ref iStep, ref iPerc);
            if (iStep == (int)BIOSUPD_STATE.UPD_BIOS_FLASH || iStep == (int)BIOSUPD_STATE.UPD_BIOS_UNKNOWN)
                this.Dispatcher.Invoke(cb_p, string.Format("{0}%", iPerc));
        }

        private void timer5_handler(object sender, EventArgs e)
        {
            // Stops itself first, so each page load triggers at most one automatic check. The idle
            // test is repeated because the state may have changed during the delay. m_AutoEvent is
            // reset so that a leftover signal cannot release the first download wait of the new
            // check early.
            timer5.Stop();
            if (!bIsDuringCheck && !UpdatingNow() && !DisplayUpdateResultNow())
            {
                m_AutoEvent.Reset();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChkInternetTask();
                }));
            }
        }

        /// <summary>
        /// Check driver update list from the server
        /// </summary>
        private void ChkUpdDrvInfoThd()
        {
            // The flag is cleared before the query starts, so a true value left from an earlier
            // check cannot end this wait. The loop then polls once per second until
            // Drv_Obj_Search_Success_Fun sets it.
            bDrvChkFinish = false;
            App.eLog.wrLog("[msg_114]: Drv_Obj.Get_Update_List() start.", false);
            Drv_Obj.Get_Update_List(true);
            while(bDrvChkFinish == false)
            {
                Thread.Sleep(1000);
            }
            App.eLog.wrLog("[msg_115]: Drv_Obj.Get_Update_List() done.", false);
        }

        /// <summary>
        /// Runs on the check thread. It takes the App.bfListXml_InUse token by polling every
        /// second, deletes any old list so a failed download shows up as a missing file, and
        /// downloads fList.xml on a task while waiting on m_AutoEvent. The token is released once
        /// the file is copied to fListXml_copy2, and the parsing uses that copy.
        /// </summary>
        private void EnumApOnServer()
        {
            List<string> lstFolder1 = new List<string>();
            string XmlFile1 = null;
            System.Xml.XmlDocument doc = null;
            string strFolder = null;

            App.eLog.wrLog("[msg_186]: EnumApOnServer() start", false);
            if (lstSrvUpdInfo.Count > 0)
                lstSrvUpdInfo.Clear();

            //Check fList.xml is in use by other thread.
            cur_dl_item = App.XmlApList;
            App.eLog.wrLog("[msg_921]: Waiting for fListXml.xml token", false);
            while (App.bfListXml_InUse)
            {
                Thread.Sleep(1000);
            }
            // Every path below releases the token: the missing-file return does so directly, and
            // the copy path does so in its finally.
            App.bfListXml_InUse = true;
            if (File.Exists(App.XmlApList))
            {
                try
                {
                    File.Delete(App.XmlApList);
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex381]: Delete fList.xml fail, " + e.Message, false);
                }
            }
            Task.Factory.StartNew(() =>
            {
                http_obj3.DL_File("", "fList.xml", App.tempFolder);
            });
            // Success is judged by whether the file exists afterwards, not by the callback's
            // status.
            m_AutoEvent.WaitOne();
            if (!File.Exists(App.XmlApList))
            {
                App.eLog.wrLog("Miss fList.xml, skip ap update", true);
                App.bfListXml_InUse = false;
                return;
            }

            try
            {
                try
                {
                    File.Copy(App.XmlApList, fListXml_copy2, true);
                }
                finally
                {
                    App.bfListXml_InUse = false;
                }
                App.eLog.wrLog("[msg_922]: Release fListXml.xml token", false);

                doc = new System.Xml.XmlDocument();
                doc.Load(fListXml_copy2);

                //讀取folder
                XmlFile1 = "/xml_data/folder_list/folder";
                // Folder names come from the name attribute of each /xml_data/folder_list/folder
                // node. A node without that attribute throws, ending in the catch and skipping
                // every AP lookup.
                foreach (System.Xml.XmlNode node in doc.SelectNodes(XmlFile1))
                {
                    strFolder = node.Attributes["name"].Value;
                    lstFolder1.Add(strFolder);
                }

                // With no folders, lstSrvUpdInfo stays empty and ChkUpdate offers no AP.
                if (lstFolder1.Count < 1)
                {
                    App.eLog.wrLog("lstFolder1.Count  == 0, skip ap update", true);
                    return;
                }
                GetApUpdInfo(lstFolder1);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex423]: Read fList.xml date fail,  " + ex.Message, false);
            }
            App.eLog.wrLog("[msg_187]: EnumApOnServer() end", false);
        }

        /// <summary>
        /// For each server folder, icon.png is downloaded only when it is not cached in
        /// tempFolder\&lt;folder&gt;\, while a fresh ver2.ini is always downloaded. Each download
        /// is awaited through m_AutoEvent, and the ini is parsed with ReadIni2. A failure in one
        /// folder is logged and the next folder is still processed. Without http_obj3, nothing
        /// happens.
        /// </summary>
        private void GetApUpdInfo(List<string> lstAp)
        {
            if (http_obj3 != null)
            {
                foreach (string folder in lstAp)
                {
                    try
                    {
                        string dest_path = App.tempFolder + folder + "\\";
                        cur_dl_item = dest_path + "icon.png";
                        if (!File.Exists(cur_dl_item))
                        {
                            Task.Factory.StartNew(() =>
                            {
                                http_obj3.DL_File(folder, "icon.png", dest_path);
                            });
                            m_AutoEvent.WaitOne();
                        }
                        cur_dl_item = dest_path + "ver2.ini";
                        Task.Factory.StartNew(() =>
                        {
                            http_obj3.DL_File(folder, "ver2.ini", dest_path);
                        });
                        m_AutoEvent.WaitOne();
                        if (!ReadIni2(App.tempFolder, folder))
                        {
                            App.eLog.wrLog("Read ini fail(" + App.tempFolder + folder + ")", true);
                        }
                    }
                    catch (Exception e)
                    {
                        App.eLog.wrLog("[ex167]: " + e.Message, true);
                    }
                }
            }
        }
        /// <summary>
        /// Read the version.ini for a specified ap folder
        /// </summary>
        private bool ReadIni2(string path, string folder)
        {
            // Adds one VerInfo to lstSrvUpdInfo only when ApName, Ver and ApNum are all present.
            // 'unknown' and -1 serve as the 'missing' defaults, so a real value equal to them is
            // treated as missing.
            string file_name = path + folder + "\\ver2.ini";
            VerInfo m_info = new VerInfo();
            StringBuilder sb = new StringBuilder(512);
            if (!File.Exists(file_name))
                return false;

            try
            {
                m_info.dicDesc = new Dictionary<string, string>();
                App.GetPrivateProfileString("Info", "ApName", "unknown", sb, 512, file_name);
                m_info.Name = sb.ToString();
                if (m_info.Name == "unknown")
                    return false;
                //update path
                m_info.folder = folder;
                m_info.icon_path = path + folder + "\\icon.png";
                //version
                App.GetPrivateProfileString("Info", "Ver", "unknown", sb, 512, file_name);
                m_info.ver = sb.ToString();
                if (m_info.ver == "unknown")
                    return false;
                //num
                m_info.ApNum = App.GetPrivateProfileInt("Info", "ApNum", -1, file_name);
                if (m_info.ApNum == -1)
                    return false;

                //Size
                App.GetPrivateProfileString("Info", "Size", "0", sb, 512, file_name);
                // Size defaults to 0, and an unparsable value also gives 0.
                long.TryParse(sb.ToString(), out m_info.size);

                //Build date
                m_info.dt = App.GetBuildDate(m_info.ver, ref m_info.minor);
                App.eLog.wrLog("Server version: " + m_info.folder + " " + m_info.ver, true);

                // Each of the 19 description keys falls back to the English text. A file with only
                // eng=Tool therefore gives 'Tool' for all 19 keys, and English itself falls back
                // to 'unknown'.
                App.GetPrivateProfileString("Description", "eng", "unknown", sb, 512, file_name);
                string eng = sb.ToString();
                m_info.dicDesc.Add("eng", eng);
                App.GetPrivateProfileString("Description", "ara", eng, sb, 512, file_name);
                m_info.dicDesc.Add("ara", sb.ToString());
                App.GetPrivateProfileString("Description", "chs", eng, sb, 512, file_name);
                m_info.dicDesc.Add("chs", sb.ToString());
                App.GetPrivateProfileString("Description", "cht", eng, sb, 512, file_name);
                m_info.dicDesc.Add("cht", sb.ToString());
                App.GetPrivateProfileString("Description", "fra", eng, sb, 512, file_name);
                m_info.dicDesc.Add("fra", sb.ToString());
                App.GetPrivateProfileString("Description", "ger", eng, sb, 512, file_name);
                m_info.dicDesc.Add("ger", sb.ToString());
                App.GetPrivateProfileString("Description", "ind", eng, sb, 512, file_name);
                m_info.dicDesc.Add("ind", sb.ToString());
                App.GetPrivateProfileString("Description", "ita", eng, sb, 512, file_name);
                m_info.dicDesc.Add("ita", sb.ToString());
                App.GetPrivateProfileString("Description", "jap", eng, sb, 512, file_name);
                m_info.dicDesc.Add("jap", sb.ToString());
                App.GetPrivateProfileString("Description", "kor", eng, sb, 512, file_name);
                m_info.dicDesc.Add("kor", sb.ToString());
                App.GetPrivateProfileString("Description", "per", eng, sb, 512, file_name);
                m_info.dicDesc.Add("per", sb.ToString());
                App.GetPrivateProfileString("Description", "pol", eng, sb, 512, file_name);
                m_info.dicDesc.Add("pol", sb.ToString());
                App.GetPrivateProfileString("Description", "por", eng, sb, 512, file_name);
                m_info.dicDesc.Add("por", sb.ToString());
                App.GetPrivateProfileString("Description", "rus", eng, sb, 512, file_name);
                m_info.dicDesc.Add("rus", sb.ToString());
                App.GetPrivateProfileString("Description", "spa", eng, sb, 512, file_name);
                m_info.dicDesc.Add("spa", sb.ToString());
                App.GetPrivateProfileString("Description", "swe", eng, sb, 512, file_name);
                m_info.dicDesc.Add("swe", sb.ToString());
                App.GetPrivateProfileString("Description", "tha", eng, sb, 512, file_name);
                m_info.dicDesc.Add("tha", sb.ToString());
                App.GetPrivateProfileString("Description", "tur", eng, sb, 512, file_name);
                m_info.dicDesc.Add("tur", sb.ToString());
                App.GetPrivateProfileString("Description", "vie", eng, sb, 512, file_name);
                m_info.dicDesc.Add("vie", sb.ToString());
                lstSrvUpdInfo.Add(m_info);
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex3]: ReadIni() thrown an exception, " + e.Message, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts Exe through the shell, hidden. With bWait true it returns the process exit code;
        /// with false it returns 0 when Start reported a new process and 1 otherwise. Any exception
        /// gives 1 and is logged. bSuc receives Start's result.
        /// </summary>
        private int ShellRun(string Exe, string strCmd, ref bool bSuc, bool bWait = false)
        {
            Process proc = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int iRet = 0;

            startInfo.FileName = Exe;
            startInfo.Arguments = strCmd;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo = startInfo;

            try
            {
                bSuc = proc.Start();
                if(bWait)
                {
                    proc.WaitForExit();
                    iRet = proc.ExitCode;
                }
                else
                {
                    iRet = (bSuc)? 0:1;
                }
            }
            catch(Exception e)
            {
                iRet = 1;
                App.eLog.wrLog("[ex245]: ShellRun " + Exe + " fail, " + e.Message, false);
            }
            // Releases the Process object's resources; the started program keeps running.
            proc.Close();
            return iRet;
        }

        /// <summary>
        /// Keeps both Windows Update items and bWinUpd in step.
        /// </summary>
        private void SetWUItemState(bool bChecked)
        {
            if(bChecked)
            {
                wu_item1.IsSelected = wu_item2.IsSelected = true;
                bWinUpd = true;
            }
            else
            {
                wu_item1.IsSelected = wu_item2.IsSelected = false;
                bWinUpd = false;
            }
        }

        /// <summary>
        /// Selecting all drivers turns Windows Update off and calls Expand(true) on the driver
        /// group, because StartUpdate reads driver selections only while bWinUpd is false.
        /// </summary>
        private void select_all(object sender, EventArgs e)
        {
            ucExpander exd = sender as ucExpander;
            if (exd == null)
                return;

            string strName = exd.Name;
            if (strName == "expander_Drv" || strName == "expander_Drv2")
            {
                SetWUItemState(false);
                exd.Expand(true);
            }
            exd.SelectAllItem();
        }

        /// <summary>
        /// Selecting any single driver also turns Windows Update off.
        /// </summary>
        private void ChildItemSelected(object sender, EventArgs e)
        {
            ucExpander exd = sender as ucExpander;
            if (exd == null)
                return;

            string strName = exd.Name;
            if (strName == "expander_Drv" || strName == "expander_Drv2")
            {
                SetWUItemState(false);
            }
        }
        /// <summary>
        /// Statuses 1 and 2 are only logged, and any other status sets bDowndloadFail. m_AutoEvent
        /// is set in every case, releasing whichever wait is pending: the list, the icon or ini, or
        /// the item download.
        /// </summary>
        private void DL_UI_Completed_Callback3(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            if(Dl_status.DL_Status == 1)  //SUCCESS
            {
                App.eLog.wrLog("Download " + cur_dl_item + " success2.", true);
            }
            else if(Dl_status.DL_Status == 2)
            {
                App.eLog.wrLog("Download " + cur_dl_item + " cancel.", true);
            }
            else
            {
                bDowndloadFail = true;
            }
            m_AutoEvent.Set();
        }

        /// <summary>
        /// Callback function to write download status
        /// </summary>
        private void DL_UI_Callback3(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            // Only stores the numbers; timer1_handler displays them, so this callback touches no
            // UI.
            ap_dl_percentage = Dl_status.ProgressPercentage;
            ap_received_byte = Dl_status.BytesReceived;
            ap_total_size = Dl_status.TotalBytesToReceive;
        }
        /// <summary>
        /// Callback function to write download status
        /// </summary>
        private void DL_UI_Callback3_old(HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            // Below 100% the text is the percent plus DLSpeed, for example '45% (<speed>)'. At
            // 100% it becomes App.strInfo66 followed by '!'.
            if (Dl_status.ProgressPercentage != 100)
            {
                strStatus = string.Format("{0}% ({1})", Dl_status.ProgressPercentage, Dl_status.DLSpeed);
            }
            else
            {
                strStatus = App.strInfo66 + "!";
            }
        }
        /// <summary>
        /// Read already installed ap version
        /// </summary>
        private void ReadLocUtilInfo(Microsoft.Win32.RegistryKey rootkey)
        {
            Microsoft.Win32.RegistryKey key = null;
            string strKey = null;
            string subKey = null;
            if (lstLocUpdInfo.Count > 0)
                lstLocUpdInfo.Clear();
            // The HKLM root uses the first path in strKey, and any other root uses the second.
            // Each subkey is one AP.
            if (rootkey == Microsoft.Win32.Registry.LocalMachine)
                strKey = "SOFTWARE\\GIGABYTE\\APPCENTER\\APINFO\\";
            else
                strKey = "Software\\Gigabyte\\";
            try
            {
                key = rootkey.OpenSubKey(strKey);
                if (key == null)
                    return;
                //There is more than one key, get all the key names.
                string[] keyNames = key.GetSubKeyNames();
                key.Close();
                if (keyNames.Length != 0)
                {
                    foreach (string m_key in keyNames)
                    {
                        bool bExisted = false;
                        subKey = strKey + m_key;
                        VerInfo info = new VerInfo();
                        info.folder = m_key;
                        try
                        {
                            key = rootkey.OpenSubKey(subKey);
                            if (key == null)
                                continue;
                            info.Name = (string)key.GetValue("Name", "");
                            info.ver = (string)key.GetValue("Version", "");
                            // The (int) cast fails when ApNum is not stored as a DWORD, and the
                            // catch then skips that subkey.
                            info.ApNum = (int)key.GetValue("ApNum", -1);
                            // A subkey is kept only with a non-empty Name and Version and an ApNum
                            // other than -1. Only the first subkey seen for each ApNum is kept;
                            // for two subkeys with ApNum 5, the one enumerated first wins.
                            if (info.Name == "" || info.ver == "" || info.ApNum == -1)
                                continue;
                            App.eLog.wrLog("Local version: " + info.Name + " " + info.ver + " " + info.ApNum.ToString(), true);
                            info.dt = App.GetBuildDate(info.ver, ref info.minor);
                            foreach (VerInfo item in lstLocUpdInfo)
                            {
                                if (item.ApNum == info.ApNum)
                                {
                                    bExisted = true;
                                    break;
                                }
                            }
                            if (bExisted == false)
                                lstLocUpdInfo.Add(info);
                        }
                        catch (Exception e)
                        {
                            App.eLog.wrLog("[ex011]: - " + e.Message, true);
                            continue;
                        }
                        finally
                        {
                            // The finally also runs for the continue statements inside try, so
                            // every opened subkey is closed.
                            if (key != null)
                                key.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("ex113 - " + e.Message, true);
            }
        }

        /// <summary>
        /// One handler for all buttons, dispatched on the button's Name.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
                return;
            string name = btn.Name;
            switch(name)
            {
                case "btn_Liveupdate":
                    if (bIsDuringCheck)
                        return;
                    // Ignored while a check runs. m_AutoEvent is reset for the same reason as in
                    // timer5_handler.
                    m_AutoEvent.Reset();
                    ChkInternetTask();
                    break;
                case "btn_Cancel":
                case "btn_Cancel2":
                case "btn_Cancel3":
                    if (name == "btn_Cancel")
                    {
                        // btn_Cancel leaves the check result and returns to the idle view with the
                        // check button shown.
                        if (grid_1.Visibility == Visibility.Visible)
                            grid_1.Visibility = Visibility.Hidden;
                        update_Tab.bShowNumCircle = false;
                        update_Tab.bDisable = true;
                        notInst_Tab.bShowNumCircle = false;
                        notInst_Tab.bDisable = true;
                        scrolV_UpdPanel.Visibility = Visibility.Hidden;
                        scrolV_notInstPanel.Visibility = Visibility.Hidden;
                        btn_StartUpdate.Visibility = Visibility.Hidden;
                        btn_Cancel.Visibility = Visibility.Hidden;
                        btn_Liveupdate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // btn_Cancel2 and btn_Cancel3 stop an update in progress: they cancel the
                        // download, stop timer1, abort upd_thread, and restore the selection page.
                        http_obj3.CancelAsyncDL();
                        if (timer1.IsEnabled == true)
                            timer1.Stop();
                        if (upd_thread.IsAlive == true)
                            upd_thread.Abort();
                        update_Tab.bShowNumCircle = false;
                        update_Tab.bDisable = true;
                        notInst_Tab.bShowNumCircle = false;
                        notInst_Tab.bDisable = true;
                        state_info.Visibility = Visibility.Hidden;
                        scrolV_UpdPanel.Visibility = Visibility.Hidden;
                        scrolV_notInstPanel.Visibility = Visibility.Hidden;
                        btn_StartUpdate.Visibility = Visibility.Hidden;
                        btn_Cancel.Visibility = Visibility.Hidden;
                        btn_Liveupdate.Visibility = Visibility.Visible;
                        grid_4_android_style.Visibility = Visibility.Hidden;
                        Tab_grid2.Visibility = Visibility.Visible;
                        grid_3.Visibility = Visibility.Visible;
                    }
                    break;
                case "btn_Finish":
                    // Leaves the result panel, clears both text boxes and shows grid_3 again.
                    // DisplayUpdateResultNow() turns false, so the next page load may start the
                    // automatic check.
                    update_Tab.bShowNumCircle = false;
                    update_Tab.bDisable = true;
                    notInst_Tab.bShowNumCircle = false;
                    notInst_Tab.bDisable = true;
                    state_info.Visibility = Visibility.Hidden;
                    scrolV_UpdPanel.Visibility = Visibility.Hidden;
                    scrolV_notInstPanel.Visibility = Visibility.Hidden;
                    btn_StartUpdate.Visibility = Visibility.Hidden;
                    btn_Cancel.Visibility = Visibility.Hidden;
                    btn_Liveupdate.Visibility = Visibility.Visible;
                    grid_5.Visibility = Visibility.Hidden;
                    txbx_UpdInfo.Text = "";
                    txbx_UpdResult.Text = "";
                    Tab_grid2.Visibility = Visibility.Visible;
                    grid_3.Visibility = Visibility.Visible;
                    break;
                case "btn_StartUpdate":
                    StartUpdate();
                    break;
                case "btn_Restart":
                    // Reboots at once through PwrFunc.
                    PwrFunc.PwrFun((int)PWR_REQ.PWR_REBOOT);
                    break;
            }
        }

        private void tabbtn2_MouseEnter(object sender, MouseEventArgs e)
        {
            ucTabBtn uc = sender as ucTabBtn;
            if (uc == null)
                return;
            // Hover highlight applies only to enabled, unselected tabs.
            if (uc.bDisable == true || uc.bIsSelected == true)
                return;
            uc.SetHoverState(true);
        }

        private void tabbtn2_MouseLeave(object sender, MouseEventArgs e)
        {
            ucTabBtn uc = sender as ucTabBtn;
            if (uc == null)
                return;
            if (uc.bDisable == true || uc.bIsSelected == true)
                return;
            uc.SetHoverState(false);
        }

        private void tabbtn2_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            ucTabBtn uc = sender as ucTabBtn;
            if (uc == null)
                return;
            // Records a press on an enabled, unselected tab. e.Handled stops the event from
            // routing further up.
            if (uc.bDisable == true || uc.bIsSelected == true)
                return;

            switch (uc.Name)
            {
                case "update_Tab":
                    this.updTabPressed = true;
                    break;
                case "notInst_Tab":
                    this.notInstTabPressed = true;
                    break;
            }

            e.Handled = true;
        }

        private void tabbtn2_MouseLButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucTabBtn uc = sender as ucTabBtn;
            if (uc == null)
                return;
            // The switch happens on release only if the same tab recorded the press. Because there
            // are two tabs and the released one is unselected, Tab_Switch lands on it.
            if (uc.bDisable == true || uc.bIsSelected == true)
                return;

            switch (uc.Name)
            {
                case "update_Tab":
                    if (this.updTabPressed)
                    {
                        Tab_Switch();
                        this.updTabPressed = false;
                    }
                    break;
                case "notInst_Tab":
                    if (this.notInstTabPressed)
                    {
                        Tab_Switch();
                        this.notInstTabPressed = false;
                    }
                    break;
            }
        }

        private void NotifyWUItemSelected(object sender, EventArgs e)
        {
            WinUpdItem wi = sender as WinUpdItem;
            if (wi == null)
                return;
            // Copies the clicked Windows Update item's state to its twin and into bWinUpd.
            if (wi.Name == "wu_item1")
            {
                bWinUpd = wu_item2.IsSelected = wi.IsSelected;
            }
            else
            {
                bWinUpd = wu_item1.IsSelected = wi.IsSelected;
            }
            //Update driver column.
            if (bWinUpd == true)
            {
                expander_Drv.CheckedAllItem(!wi.IsSelected);
                expander_Drv2.CheckedAllItem(!wi.IsSelected);      
                if (expander_Drv.Visibility == Visibility.Visible)
                    expander_Drv.Expand(false);
                if (expander_Drv2.Visibility == Visibility.Visible)
                    expander_Drv2.Expand(false);
            }
            else
            {
                if (expander_Drv.Visibility == Visibility.Visible)
                    expander_Drv.Expand(true);
                if (expander_Drv2.Visibility == Visibility.Visible)
                    expander_Drv2.Expand(true);
            }
        }

        private void android_style_upd_stackpanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void android_style_upd_stackpanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Delegate types for Dispatcher.Invoke calls from worker threads; they match
        /// delg_DisCloseWnd, delg_ShwPrgs, delg_OvrPrgs, delg_ShwMsg and delg_ShowUpdResultPanel.
        /// </summary>
        private delegate void Delg_DisCloseWnd(bool bDisable);
        private delegate void Delg_ShwPrgs(string str);
        private delegate void OvrallPrgsCallBack(int iVal);
        private delegate void ShwMsgCallback(string msg);
        private delegate void ShwUpdResultCallBack();
    }
}
