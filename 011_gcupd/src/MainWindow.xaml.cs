/*
 * Checks in the background for application, driver and third-party updates, reports how many
 * installed items have newer versions, then shuts the application down. The constructor deletes
 * old update files, reads a registry opt-out and starts a background thread. That thread tests the
 * network, then CheckUpdate runs the driver search on a task while it downloads a folder list and
 * one ver.ini per folder and reads installed versions from the registry. ChkUpdate pairs server
 * and local entries by ApNum, appends driver and third-party entries from XML files and sends a
 * count string through a mailslot. Downloads are awaited one at a time through a single
 * AutoResetEvent that the completion callback sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;


using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Threading;



namespace gcupd
{	
	//----[APInfo]----
	public struct VerInfo
	{
        /// <summary>
        /// Filled either from a server ver.ini by ReadIni2 or from a registry subkey by
        /// ReadLocUtilInfo. ApNum is the key that pairs the two sources, and dt with minor come
        /// from GetBuildDate so versions compare by date first and by minor number second.
        /// </summary>
        public string Name;
        public string folder;
        public string icon_path;
		public string ver;
        public string[] Desc;
        /// <summary>
        /// Per-language descriptions read from ver.ini; ReadLocUtilInfo never sets it, so registry
        /// entries leave it null.
        /// </summary>
        public Dictionary<string,string> dicDesc;
        /// <summary>
        /// Parsed from the Size key; it stays 0 when the key is missing or not a number.
        /// </summary>
        public long size;
        /// <summary>
        /// DateTime.MinValue when GetBuildDate cannot parse the version, and ChkUpdate then skips
        /// comparing that ApNum.
        /// </summary>
        public DateTime dt;
        public int minor;
        public int ApNum;
    }

    /// <summary>
    /// ChkUpdate, ChkNewDrv, ChkNewThirdParty and ChkNewBios assign AP, DRIVER, THIRD_PARTY and
    /// BIOS respectively.
    /// </summary>
    public enum UPDTYPE { UNKNOWN,AP,DRIVER,BIOS, THIRD_PARTY };

    public partial class MainWindow : Window
    {
        //{-----[Vars]
        bool bNewBios, bDowndloadFail;
        /// <summary>
        /// Turned on whenever ChkUpdate adds an AP entry, including entries for applications that
        /// are not installed.
        /// </summary>
        bool  bNewUtil;
        /// <summary>
        /// Filled by ChkUpdBiosThd; ChkNewBios uses it as both the name and the new version of the
        /// BIOS entry.
        /// </summary>
        string BiosStr = "";

        /// <summary>
        /// Bare file names until the constructor prefixes each with its directory.
        /// </summary>
        string XmlApList = "fList.xml";
        string XmlApUpdInfo = "APUpdate.xml";
        string XmlDrvUpdInfo = "Update.xml";
        string XmlThirdUpdInfo = "Util.xml";
        string tempFolder = System.IO.Path.GetTempPath();
        brataTec.ExpFunc expFunc = new brataTec.ExpFunc();

        string cur_dl_item = "";
        /// <summary>
        /// Created unsignaled and reset after releasing one waiter, so each WaitOne matches one
        /// completion callback; that is why every download is started and then awaited before the
        /// next begins.
        /// </summary>
        System.Threading.AutoResetEvent m_AutoEvent = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Holds ChkUpdate's result: true when at least one installed item has a newer version.
        /// </summary>
        bool bNeedUpd = false;

        /// <summary>
        /// Created in CheckUpdate with both callbacks; GetApUpdInfo downloads nothing while it is
        /// null.
        /// </summary>
        HTTP_LIB.HTTP_DL_LIB http_obj3;
        Driver_Lib.Update_Lib Drv_Obj;
        List<VerInfo> lstLocUpdInfo = new List<VerInfo>();             //AppCenter已安裝的AP清單
        List<VerInfo> lstSrvUpdInfo = new List<VerInfo>();             //Server上更新的AP清單
        List<AvaApInfo> lstAvaApInfo = new List<AvaApInfo>();          //安裝過程中允許安裝的AP清單
        List<UpdInfo> lstNeedUpd = new List<UpdInfo>();                // 需更新清單, 若 Node 的 NotInst 值設為True, 代表自動更新時不要更新該 Node
        /// <summary>
        /// Set from the driver library's search-success event and polled once a second by
        /// ChkUpdDrvInfoThd.
        /// </summary>
        bool bDrvChkFinish=false;
        /// <summary>
        /// Loaded by ReadRegData; when true, ChkNewDrv adds no driver entries.
        /// </summary>
        bool bNoDrvUpd = false;
        //-----[Main]
        public MainWindow()
        {
            InitializeComponent();

            expFunc.Initial();

            Drv_Obj = new Driver_Lib.Update_Lib();
            // The file names are appended to this path directly, so the path is expected to end
            // with a separator.
            string str_path = Drv_Obj.XML_file_path;

            // The server list goes to the temp folder, while the three update files are expected
            // where the driver library writes them.
            XmlApList = XmlApList.Insert(0, tempFolder);
            XmlApUpdInfo = XmlApUpdInfo.Insert(0, str_path);
            XmlDrvUpdInfo = XmlDrvUpdInfo.Insert(0, str_path);
            XmlThirdUpdInfo = XmlThirdUpdInfo.Insert(0, str_path);

            //AP ver file
            if (System.IO.File.Exists(XmlApUpdInfo))
            {
                // Removing the stale files means any update file found later was written during
                // this run; ChkUpdate treats a missing APUpdate.xml as nothing to compare.
                System.IO.File.Delete(XmlApUpdInfo);
            }
            //Driver ver file
            if (System.IO.File.Exists(XmlDrvUpdInfo))
            {
                System.IO.File.Delete(XmlDrvUpdInfo);
            }

            if (System.IO.File.Exists(XmlThirdUpdInfo))
            {
                System.IO.File.Delete(XmlThirdUpdInfo);
            }
            // Without this handler bDrvChkFinish never becomes true, and CheckUpdate would always
            // wait out its full two-minute timeout for the driver task.
            Drv_Obj.Search_Success_Fun += Drv_Obj_Search_Success_Fun;

            // Runs before the thread starts, so bNoDrvUpd is already set when ChkNewDrv reads it.
            ReadRegData();
            Thread chkUpdateThd = new Thread(ChkUpdateThread);
            // A background thread does not keep the process alive once Shutdown runs.
            chkUpdateThd.IsBackground = true;

            chkUpdateThd.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// [Main] 檢查更新
        /// </summary>
        private void ChkUpdateThread()
        {
            // When neither test site answers, the app exits without sending any result through the
            // mailslot.
            bool bNetWorkAvailable = this.CheckInternetConnection();

            if (bNetWorkAvailable == false) // 若網路有問題, 不進行更新檢查
            {
                ExitApp();
                return;
            }


            // CheckUpdate may return early without sending a result; ExitApp runs in both cases.
            CheckUpdate();

            ExitApp();

        }

        private void CheckUpdate()
        {

            // A single slot for the driver search, so Task.WaitAll below can bound it by a
            // timeout.
            Task[] _tasks = new Task[1];


            //--[檢查Driver Update是否連線到Sever抓遠端Info檔]
            _tasks[0] = Task.Factory.StartNew(
                () =>
                {
                    // Blocks until the driver library signals completion; running it on a task
                    // lets the server downloads below proceed at the same time.
                    ChkUpdDrvInfoThd();
                }
            );

            string dl_server_add;

            try
            {
                // The completion callback passed here is what releases m_AutoEvent in
                // EnumApOnServer and GetApUpdInfo.
                http_obj3 = new HTTP_LIB.HTTP_DL_LIB(DL_UI_Callback3, DL_UI_Completed_Callback3);

                dl_server_add = http_obj3.Get_DL_Server_Addr();//取得下載檔案的server位置

                App.eLog.wrLog("Download dl_server_addr3 is " + dl_server_add, true);
            }
            catch (Exception Ep)
            {
                // Returning here skips ChkUpdate, so no count is sent and the driver task keeps
                // running.
                App.eLog.wrLog("Create HTTP_DL_LIB instance http_3 fail, " + Ep.Message, true);
                return;
            }

            // Fills lstLocUpdInfo from the local machine registry before the server entries are
            // read.
            ReadLocUtilInfo(Registry.LocalMachine);

            EnumApOnServer();

            TimeSpan timeout = new TimeSpan(0, 2, 0);

            // WaitAll returns false on timeout without cancelling the driver task, and ChkUpdate
            // then reads whatever Update.xml exists at that moment.
            Task.WaitAll(_tasks, timeout);

            //--[判斷是否有新BIOS,AP,Driv]
            bNeedUpd = ChkUpdate();
        }

        /// <summary>
        /// Every element named ap, in any letter case, with an integer num attribute becomes one
        /// AvaApInfo. For example, num="4" adds 4, while num="a" or a missing num adds nothing.
        /// </summary>
        private int GetAllowInstallList()
        {
            XmlTextReader reader = new XmlTextReader(XmlApUpdInfo);
            // A null resolver stops the reader from fetching external DTDs or entities referenced
            // by the file.
            reader.XmlResolver = null;

            // Cleared so repeated calls do not accumulate entries.
            if (lstAvaApInfo.Count != 0)
                lstAvaApInfo.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() =="ap")
                {
                    string desp = reader.GetAttribute("Desp");
                    string _num = reader.GetAttribute("num");
                    int num = -1;

                    if (int.TryParse(_num, out num))
                    {
                        AvaApInfo _avaApInfo = new AvaApInfo(desp, num);
                        lstAvaApInfo.Add(_avaApInfo);
                    }
                }
            }

            reader.Close();

            // A result of zero makes ChkUpdate skip the server comparison entirely.
            return lstAvaApInfo.Count;
        }

        private bool ChkUpdate()
        {
            // Counts only entries whose bNotInst is false, so listed but uninstalled items are
            // left out.
            int count = 0;

            //Check if Q87P-SLI platform
            bool bIsQ87P = IsQ87();

            if (!File.Exists(XmlApUpdInfo))
            {
                //沒有ver file表示要檢查的AP都已安裝或解壓縮程序出問題.
                App.eLog.wrLog("ChkUpdate() - ApUpdate.xml is not found !!", true);
            }
            else if (GetAllowInstallList() > 0)
            {
                // Each server entry is skipped unless its ApNum is in the allowed list. Otherwise
                // it is compared with the installed entry of the same ApNum, or added as not
                // installed when no such entry exists.
                bool found = false;
                bool newfound = true;

                foreach (var item in lstSrvUpdInfo)
                {
                    found = false;
                    newfound = true;

                    foreach (var ap in lstAvaApInfo)
                    {
                        if (ap.Num == item.ApNum)
                        {
                            found = true;
                            break;
                        }
                    }

                    //The Q87P-SLI not supported GCAdmin service
                    if (bIsQ87P == true && item.ApNum == 3)
                        continue;

                    if (found == true)
                    {
                        foreach (var localItem in lstLocUpdInfo)
                        {
                            // Matching is by ApNum alone; the names take no part in it.
                            if (item.ApNum == localItem.ApNum)
                            {
                                // Cleared before the date checks, so an unparseable date on either
                                // side ends the search with no entry at all rather than a
                                // not-installed entry.
                                newfound = false;
                                DateTime localdt = localItem.dt;
                                
                                //若本機日期為DateTime.MinValue表示本機的版本格式與Server不同
                                if (localdt.Equals(DateTime.MinValue))
                                    break;

                                DateTime srvdt = item.dt;

                                //若Server上的日期為DateTime.Min表示Server上的版本格式與本機不同
                                if (srvdt.Equals(DateTime.MinValue)) 
                                    break;

                                // Example: local 2014-07-23 minor 2 against server 2014-07-23
                                // minor 5 gives check 0, and because 2 < 5 an update is added.
                                // Against server 2014-08-01, check is -1 and an update is added
                                // whatever the minor numbers are. A newer local date adds nothing.
                                int check = DateTime.Compare(localItem.dt, item.dt);
                                // The old version comes from the local entry; the new version,
                                // folder, icon path and size come from the server entry.
                                UpdInfo _updInfo = new UpdInfo(item.ApNum, item.Name, item.folder, item.icon_path, localItem.ver, item.ver, item.size);
                                _updInfo.CopyDictionary(item.dicDesc);

                                if (check < 0)
                                {
                                    _updInfo.UpdType = UPDTYPE.AP;
                                    lstNeedUpd.Add(_updInfo);

                                    if (bNewUtil == false)
                                        bNewUtil = true;
                                    
                                    break;
                                }
                                else if (check == 0)
                                {
                                    if (localItem.minor < item.minor)
                                    {
                                        _updInfo.UpdType = UPDTYPE.AP;
                                        lstNeedUpd.Add(_updInfo);

                                        if (bNewUtil == false)
                                            bNewUtil = true;
                                    }
                                }

                                // Only the first local entry with this ApNum is compared;
                                // ReadLocUtilInfo already keeps one entry per ApNum.
                                break;
                            }
                        }

                        //表示Server上的AP沒安裝
                        if (newfound == true)
                        {
                            // The empty old version and bNotInst set to true keep this entry out
                            // of the count sent to the mailslot.
                            UpdInfo _updInfo = new UpdInfo(item.ApNum, item.Name, item.folder, item.icon_path, "", item.ver, item.size);
                            _updInfo.CopyDictionary(item.dicDesc);

                            try
                            {
                                _updInfo.UpdType = UPDTYPE.AP;
                                _updInfo.bNotInst = true;
                                lstNeedUpd.Add(_updInfo);

                                if (bNewUtil == false)
                                    bNewUtil = true;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }

            //Check for new driver version
            ChkNewDrv();

            //Check for new Thrid party utility
            ChkNewThirdParty();


            //[存count數, UI使用]
            foreach (var updInfo in lstNeedUpd)
            {
                // Example: one newer AP, one uninstalled AP and a driver whose I_Ver is "n/a" give
                // a count of 1 and the message "0,1".
                if(updInfo.bNotInst == false)
                    count++;
            }

            if (count > 0)
            {
                // The message is "0," followed by the count; "0,0" means nothing needs updating.
                string info = "0," + count.ToString();
                SendChkUpdResult(info);
                return true;
            }
            
            SendChkUpdResult("0,0");
            return false;
        }

        private void ChkNewBios()
        {
            // Relies on ChkUpdBiosThd having already set bNewBios and BiosStr.
            if (bNewBios)
            {
                string modalName="";

                // 94 bytes, from BIOSInfo's declared layout.
                int dataSize = Marshal.SizeOf(typeof(BIOSInfo));
                var Data = new byte[dataSize];

                try
                {
                    App.Get_Bios_Info(Data, dataSize);
                    BIOSInfo bios_info = (BIOSInfo)RawDataToObject(ref Data, typeof(BIOSInfo));

                    modalName = bios_info.BiosModalName;

                    // Uses item -1 and size "0 Bytes". The BIOS model name fills the old-version
                    // slot, and BiosStr is both the name and the new version.
                    UpdInfo _updInfo = new UpdInfo(-1, BiosStr, "", "", modalName, BiosStr, "0 Bytes");
                    _updInfo.UpdType = UPDTYPE.BIOS;
                    _updInfo.bReboot = true;
                    lstNeedUpd.Add(_updInfo);
                }
                catch (Exception obe)
                {
                }
            }
        }

        private void ChkNewDrv()
        {
            // Either the registry opt-out or a missing Update.xml leaves drivers out of the list.
            if ((bNoDrvUpd == true) || !File.Exists(XmlDrvUpdInfo))
            {
                return;
            }

            XmlDocument xdoc = new XmlDocument();

            try
            {
                xdoc.Load(XmlDrvUpdInfo);

                // Every child of the root Update element becomes a DRIVER entry, whether or not
                // its versions differ. Each child's own children supply LID and Tip pairs for the
                // description dictionary.
                XmlNode pNode = xdoc.SelectSingleNode("Update");
                XmlNodeList _NodeList = pNode.ChildNodes;

                foreach (XmlNode _node in _NodeList)
                {
                    // A child that is not an element, such as a comment, makes this cast throw;
                    // the catch below then ends the loop and keeps the entries already added.
                    XmlElement _element = (XmlElement)_node;
                    Dictionary<string, string> _dicDesp = new Dictionary<string, string>();

                    string ApTitle = _element.GetAttribute("Desp");
                    string web = _element.GetAttribute("WebVer");
                    string local_Ver = _element.GetAttribute("I_Ver");
                    string item_str = _element.GetAttribute("Item");
                    string FSize = _element.GetAttribute("FSize");

                    bool bSuc = true;

                    int item = 0;
                    // A missing or non-numeric Item becomes -1.
                    bSuc = int.TryParse(item_str, out item);

                    if (bSuc == false)
                        item = -1;

                    UpdInfo _updInfo = new UpdInfo(item, ApTitle, "", "", local_Ver, web, FSize);
                    _updInfo.UpdType = UPDTYPE.DRIVER;

                    // "n/a" in any letter case, or "0", marks the driver as not installed, so it
                    // is listed but not counted.
                    if (local_Ver.ToLower() == "n/a" || local_Ver == "0")
                        _updInfo.bNotInst = true;

                    XmlNodeList _subNodeList = _element.ChildNodes;

                    foreach (System.Xml.XmlNode _subNode in _subNodeList)
                    {
                        XmlElement _subElement = (XmlElement)_subNode;

                        string lid = _subElement.GetAttribute("LID");
                        string tip = _subElement.GetAttribute("Tip");

                       // A repeated LID throws here and, like a failed cast, ends the reading of
                       // the remaining nodes.
                       _dicDesp.Add(lid, tip);
                    }

                    // The dictionary is left unset when the node has no descriptions.
                    if(_dicDesp.Count > 0)
                        _updInfo.CopyDictionary(_dicDesp);

                    lstNeedUpd.Add(_updInfo);
                }
           }
            catch (Exception drvEx)
            {
            }
        }


        /// <summary>
        /// Reads Util.xml the same way ChkNewDrv reads Update.xml, but with the THIRD_PARTY type
        /// and no registry opt-out.
        /// </summary>
        private void ChkNewThirdParty()
        {
            if (!File.Exists(XmlThirdUpdInfo))
            {
                return;
            }

            XmlDocument xdoc = new XmlDocument();

            try
            {
                xdoc.Load(XmlThirdUpdInfo);

                XmlNode pNode = xdoc.SelectSingleNode("Update");
                XmlNodeList _NodeList = pNode.ChildNodes;

                foreach (XmlNode _node in _NodeList)
                {
                    XmlElement _element = (XmlElement)_node;
                    Dictionary<string, string> _dicDesp = new Dictionary<string, string>();

                    string ApTitle = _element.GetAttribute("Desp");
                    string web = _element.GetAttribute("WebVer");
                    string local_Ver = _element.GetAttribute("I_Ver");
                    string item_str = _element.GetAttribute("Item");
                    string FSize = _element.GetAttribute("FSize");

                    bool bSuc = true;

                    int item = 0;
                    bSuc = int.TryParse(item_str, out item);

                    if (bSuc == false)
                        item = -1;

                    UpdInfo _updInfo = new UpdInfo(item, ApTitle, "", "", local_Ver, web, FSize);
                    _updInfo.UpdType = UPDTYPE.THIRD_PARTY;

                    // Unlike drivers, an empty I_Ver also marks the item as not installed.
                    if (local_Ver.ToLower() == "n/a" || local_Ver == "" || local_Ver =="0")
                        _updInfo.bNotInst = true;

                    XmlNodeList _subNodeList = _element.ChildNodes;

                    foreach (System.Xml.XmlNode _subNode in _subNodeList)
                    {
                        XmlElement _subElement = (XmlElement)_subNode;

                        string lid = _subElement.GetAttribute("LID");
                        string tip = _subElement.GetAttribute("Tip");

                        _dicDesp.Add(lid, tip);
                    }

                    if (_dicDesp.Count > 0)
                        _updInfo.CopyDictionary(_dicDesp);

                    lstNeedUpd.Add(_updInfo);
                }
            }
            catch (Exception drvEx)
            {
            }
        }

        private void SendChkUpdResult(string str)
        {
            brataTec.MailSlot.MailslotClient _msClient = new brataTec.MailSlot.MailslotClient();
            // The dot in the name refers to a mailslot on the local computer.
            _msClient.MailslotName = @"\\.\mailslot\msChkUpdate";

            try
            {
                // When CreateSlot returns false, the result is dropped without a log entry.
                bool bSuc = _msClient.CreateSlot();

                if (bSuc == true)
                {
                    _msClient.WriteMailslot(str);
                }               
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex229]: Create mailslot client fail, " + ex.Message, true);
            }
        }

        //-----[Func]
        /// <summary>
        /// 將RawData轉為目標結構
        /// </summary>
        /// <param name="rawData">傳輸過來的結構</param>
        /// <param name="overlayType">目前結構blend轉換的資料型態</param>
        /// <returns>回傳結構</returns>
        private object RawDataToObject(ref byte[] rawData, Type overlayType)
		{
            // Pinning stops the collector from moving the array while PtrToStructure reads it, and
            // the finally frees the handle even if the read throws. The array must be at least as
            // large as overlayType's marshaled size.
            object returnObj = null;
            GCHandle pinnedPacket = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            try
            {
                var packetPointer = pinnedPacket.AddrOfPinnedObject();
                returnObj = Marshal.PtrToStructure(packetPointer, overlayType);
            }
            finally
            {
                pinnedPacket.Free();
            }

            return returnObj;
        }

        /// <summary>
        /// Check if Q87P-SLI
        /// </summary>
        public bool IsQ87()
        {
            bool bQ87 = false;
            string szOC = null;

            try
            {
                // Only the string "1" counts as a match; an exception or a null pointer leaves
                // szOC null and the result false.
                szOC = Marshal.PtrToStringAnsi(App.BDRGetFunction(3, "8C4E8086"));
            }
            catch (Exception ex)
            {

            }

            bQ87 = (szOC == "1") ? true : false;

            return bQ87;
        }

        /// <summary>
        /// Enum Ap on server
        /// </summary>
        private void EnumApOnServer()
        {
            // Collects the name attribute of each /xml_data/folder_list/folder node in the
            // downloaded list and hands the names to GetApUpdInfo. lstSrvUpdInfo is cleared first
            // so it holds only entries from this run.
            List<string> lst = new List<string>();

            if (lstSrvUpdInfo.Count != 0)
                lstSrvUpdInfo.Clear();

            if (File.Exists(XmlApList))
            {
                try
                {
                    // Deleted first so that a file found after the wait comes from this download.
                    File.Delete(XmlApList);
                }
                catch (Exception ex)
                {
                }
            }

            // The download runs on a task while this thread blocks; the completion callback sets
            // the event whether the download succeeded or not.
            Task.Factory.StartNew(() => 
            { 
                http_obj3.DL_File("", "fList.xml", tempFolder);
            });

            // Waits with no timeout until DL_UI_Completed_Callback3 sets the event.
            m_AutoEvent.WaitOne();

            // A failed download leaves no file, so the method returns with lstSrvUpdInfo empty.
            if (!File.Exists(XmlApList))
                return;
            try
            {
                XmlDocument _xmlDoc = new XmlDocument();
                _xmlDoc.Load(XmlApList);

                foreach (XmlNode node in _xmlDoc.SelectNodes("/xml_data/folder_list/folder"))
                {
                    // A folder node without a name attribute throws here, and the catch then skips
                    // GetApUpdInfo for the whole list.
                    string _ApName = node.Attributes["name"].Value;
                    lst.Add(_ApName);
                }

                if (lst.Count < 1)
                    return;

                GetApUpdInfo(lst);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Get Ap upd info
        /// </summary>
        /// <param name="lstAp">Input Ap list</param>
        private void GetApUpdInfo(List<string> lstAp)
        {
            // Handles one folder at a time: each ver.ini is downloaded into its own subfolder of
            // the temp folder, awaited, and then parsed by ReadIni2. An exception for one folder
            // is caught and the loop moves on to the next.
            if (http_obj3 != null)
            {
                foreach (string folder in lstAp)
                {
                    try
                    {
                        // Folder names come from the downloaded list, so names that would resolve
                        // outside the temp folder are skipped before any path is built.
                        if (!IsInsideFolder(tempFolder, folder))
                            continue;

                        string dest_path = tempFolder + folder + "\\";
                        cur_dl_item = dest_path + "ver.ini";

                        Task.Factory.StartNew(() =>
                        {
                            http_obj3.DL_File(folder, "ver.ini", dest_path);

                        });

                        // ReadIni2 must not run before this wait; if a download fails, it finds no
                        // file and returns false.
                        m_AutoEvent.WaitOne();

                        ReadIni2(tempFolder, folder);
                    }
                    catch (Exception ex)
                    {
                    }                
                }
            }
        }

        /// <summary>
        /// Check that a sub folder name resolves to a folder below the base folder
        /// </summary>
        private bool IsInsideFolder(string baseFolder, string folder)
        {
            // Null and empty names are rejected.
            if (string.IsNullOrEmpty(folder))
                return false;

            string basePath = System.IO.Path.GetFullPath(baseFolder);
            // The trailing separator stops a sibling such as Temp2 from passing the prefix test
            // against Temp.
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                basePath += System.IO.Path.DirectorySeparatorChar;

            string fullPath = System.IO.Path.GetFullPath(baseFolder + folder + "\\");

            // Example with the base C:\Temp\: "App" gives C:\Temp\App\ and is accepted. "..\x"
            // gives C:\x\ and is rejected. "." gives C:\Temp\, which the length test rejects
            // because it is the base itself.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
        }

        /// <summary>
        /// Read ver.ini
        /// </summary>
        /// <param name="path">ver.ini directory</param>
        /// <param name="folder">application folder</param>
        /// <returns>Read success return true</returns>
        private bool ReadIni2(string path, string folder)
        {
            string infopath = path + folder + "\\ver.ini";            

            VerInfo _verInfo = new VerInfo();
            StringBuilder sb = new StringBuilder(512);

            if (!File.Exists(infopath))
                return false;

            try
            {
                // Each required key uses a sentinel default: "unknown" for ApName and Ver, and -1
                // for ApNum. Reading the sentinel returns false, and the entry is never added. The
                // same 512-character buffer is refilled by every call.
                App.GetPrivateProfileString("Info", "ApName", "unknown", sb, 512, infopath);
                _verInfo.dicDesc = new Dictionary<string, string>();
                _verInfo.Name = sb.ToString();

                if (_verInfo.Name == "unknown")
                    return false;

                _verInfo.folder = folder;
                _verInfo.icon_path = path + folder + "\\icon.png";

                App.GetPrivateProfileString("Info", "Ver", "unknown", sb, 512, infopath);
                _verInfo.ver = sb.ToString();

                if (_verInfo.ver == "unknown")
                    return false;

                _verInfo.ApNum = App.GetPrivateProfileInt("Info", "ApNum", -1, infopath);

                if (_verInfo.ApNum == -1)
                    return false;

                App.GetPrivateProfileString("Info", "Size", "0", sb, 512, infopath);
                // A missing or non-numeric Size leaves size at 0.
                long.TryParse(sb.ToString(), out _verInfo.size);

                // Example: Ver "V14.0723.2" gives dt 2014-07-23 and minor 2; a shorter or
                // non-numeric string gives DateTime.MinValue.
                _verInfo.dt = GetBuildDate(_verInfo.ver, ref _verInfo.minor);

                // Nineteen description keys are read, and a missing key stores the text "unknown"
                // for that language.
                App.GetPrivateProfileString("Description", "ara", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("ara", sb.ToString());

                App.GetPrivateProfileString("Description", "chs", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("chs", sb.ToString());

                App.GetPrivateProfileString("Description", "cht", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("cht", sb.ToString());

                App.GetPrivateProfileString("Description", "eng", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("eng", sb.ToString());

                App.GetPrivateProfileString("Description", "fra", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("fra", sb.ToString());

                App.GetPrivateProfileString("Description", "ger", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("ger", sb.ToString());

                App.GetPrivateProfileString("Description", "ind", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("ind", sb.ToString());

                App.GetPrivateProfileString("Description", "ita", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("ita", sb.ToString());

                App.GetPrivateProfileString("Description", "jap", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("jap", sb.ToString());

                App.GetPrivateProfileString("Description", "kor", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("kor", sb.ToString());

                App.GetPrivateProfileString("Description", "per", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("per", sb.ToString());

                App.GetPrivateProfileString("Description", "pol", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("pol", sb.ToString());

                App.GetPrivateProfileString("Description", "por", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("por", sb.ToString());

                App.GetPrivateProfileString("Description", "rus", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("rus", sb.ToString());

                App.GetPrivateProfileString("Description", "spa", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("spa", sb.ToString());

                App.GetPrivateProfileString("Description", "swe", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("swe", sb.ToString());

                App.GetPrivateProfileString("Description", "tha", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("tha", sb.ToString());

                App.GetPrivateProfileString("Description", "tur", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("tur", sb.ToString());

                App.GetPrivateProfileString("Description", "vie", "unknown", sb, 512, infopath);
                _verInfo.dicDesc.Add("vie", sb.ToString());

                // Added only after every required key has passed, so lstSrvUpdInfo holds only
                // complete entries.
                lstSrvUpdInfo.Add(_verInfo);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check driver update thread
        /// </summary>
        private void ChkUpdDrvInfoThd()
        {
            // Reset before the search starts, so a flag left over from an earlier search cannot
            // end the wait early.
            bDrvChkFinish = false;
            // Completion is reported through Search_Success_Fun rather than by this call's return,
            // so the loop below polls the flag once a second.
            Drv_Obj.Get_Update_List(true);

            while (!bDrvChkFinish)
            {
                Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// Chec bios update
        /// </summary>
        private void ChkUpdBiosThd()
        {
            // The native check fills up to 64 bytes with NUL-terminated ASCII text when a newer
            // BIOS exists.
            uint biosInfoSize = 64;
            byte[] pucData = new byte[biosInfoSize];
            string TempBiosStr = null;

            try
            {
                // Cleared first, so an exception or a no-update result leaves it empty.
                BiosStr = "";
                bNewBios = App.BiosUpdateCheck(pucData, biosInfoSize);

                if (bNewBios == true)
                {
                    TempBiosStr = Encoding.ASCII.GetString(pucData);

                    // Example: the bytes 'A','B','C',0 give BiosStr "ABC"; when there is no NUL,
                    // all 64 characters are kept.
                    for (int i = 0; i < TempBiosStr.Length; i++)
                    {
                        // Read until reach NULL character.
                        if (TempBiosStr[i] == 0)
                            break;

                        BiosStr += TempBiosStr[i];
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// HTTP complete callback
        /// </summary>
        /// <param name="Dl_status">DL status</param>
        private void DL_UI_Completed_Callback3(HTTP_LIB.HTTP_DL_LIB.DL_Status_str Dl_status)
        {
            // Any status other than 1 or 2 is recorded as a failure. The event is set either way
            // so the waiting thread always resumes.
            if (Dl_status.DL_Status != 1 && Dl_status.DL_Status != 2)
                bDowndloadFail = true;

            m_AutoEvent.Set();
        }

        /// <summary>
        /// HTTP update UI callback
        /// </summary>
        /// <param name="Dl_status">DL status</param>
        private void DL_UI_Callback3(HTTP_LIB.HTTP_DL_LIB.DL_Status_str Dl_status)
        {
        }

        /// <summary>
        /// Read application local info
        /// </summary>
        /// <param name="rootkey">Registry root key</param>
        private void ReadLocUtilInfo(RegistryKey rootkey)
        {
            // Lists the subkeys of the application-info key under the given root and reads Name,
            // Version and ApNum from each. It keeps the first entry for each ApNum and skips
            // subkeys that lack a value or whose ApNum is not an integer.
            RegistryKey reg = null;
            string ap_path=null;
            string path = null;

            if(lstLocUpdInfo.Count!=0)
                lstLocUpdInfo.Clear();

            // Only LocalMachine uses the longer path; any other root uses the shorter one.
            if (rootkey == Registry.LocalMachine)
            {
                ap_path = @"SOFTWARE\GIGABYTE\APPCENTER\APINFO\";
            }
            else
            {
                ap_path = @"Software\Gigabyte\";
            }
                
            try
            {
                reg = rootkey.OpenSubKey(ap_path);

                if (reg == null)
                    return;

                string[] strRegArray = reg.GetSubKeyNames();
                reg.Close();

                if (strRegArray.Length > 0)
                {
                    foreach (var item in strRegArray)
                    {
                        bool bFound = false;
                        path =  ap_path + item ;

                        VerInfo verInfo = new VerInfo();
                        verInfo.folder = item;

                        try
                        {
                            reg = rootkey.OpenSubKey(path);

                            if (reg == null)
                                continue;

                            verInfo.Name = (string)reg.GetValue("Name","");
                            verInfo.ver = (string)reg.GetValue("Version","");
                            // The cast throws when ApNum is not a DWORD; the catch moves to the
                            // next subkey, and the finally still closes the current one.
                            verInfo.ApNum = (int)reg.GetValue("ApNum",-1);

                            // Empty strings and -1 are the defaults above, so any missing value
                            // skips the subkey.
                            if (verInfo.Name == "" || verInfo.ver == "" || verInfo.ApNum == -1)
                                continue;

                            verInfo.dt = GetBuildDate(verInfo.ver, ref verInfo.minor);

                            // When two subkeys share an ApNum, the first one in enumeration order
                            // wins.
                            foreach(var item2 in lstLocUpdInfo)
                            {
                                if(item2.ApNum == verInfo.ApNum)
                                {
                                    bFound=true;
                                    break;
                                }
                            }

                            if(bFound == false)
                                lstLocUpdInfo.Add(verInfo);
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                        finally
                        {
                            // Also runs on each continue, so every opened subkey is closed.
                            if (reg != null)
                                reg.Close();
                        }
                    }
                }                    
            }catch(Exception ex)
            {
            }

      }

        /// <summary>
        /// Get version from ver string YYMMDDXXXX
        /// </summary>
        /// <param name="strDate">ver string</param>
        /// <param name="minor">minor version</param>
        /// <returns>DateTime</returns>
        public DateTime GetBuildDate(string strDate, ref int minor)
        {
            // Reads fixed character positions: 1 and 2 for the year (plus 2000), 4 and 5 for the
            // month, 6 and 7 for the day, and everything from position 9 for the minor number.
            // Positions 0, 3 and 8 are not read. Short, non-numeric or impossible dates return
            // DateTime.MinValue.
            string _strdate;
            int _year = 0, _month = 0, _day = 0;
            DateTime _result=new DateTime();

            try
            {
                _strdate = strDate.Substring(1, 2);
                _year = int.Parse(_strdate);
                _year += 2000;

                _strdate = strDate.Substring(4, 2);
                _month = int.Parse(_strdate);
                _strdate = strDate.Substring(6, 2);
                _day = int.Parse(_strdate);

                _strdate = strDate.Substring(9);
                // minor is written before the date is built, so an impossible date such as month
                // 13 still updates minor while the method returns MinValue.
                minor = int.Parse(_strdate);

                _result = new DateTime(_year, _month, _day);
            }
            catch(Exception ex)
            {
                _result = DateTime.MinValue;                
            }

            return _result;
        }

        /// <summary>
        /// Call ShellExecute to run program
        /// </summary>
        /// <param name="Exe">EXE path</param>
        /// <param name="strCmd">Run command option</param>
        /// <param name="bWait">Wait EXE return</param>
        /// <returns>Return EXE result value</returns>
        private int ShellRun(string Exe, string strCmd, ref bool bSuc, bool bWait = false)
        {
            // If Start throws, bSuc keeps the caller's value and 0 is returned. Without waiting,
            // the result is 0 when the process started and 1 when it did not; with bWait, it is
            // the process exit code.
            int iResult = 0;
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Exe;
            psi.Arguments = strCmd;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            p.StartInfo = psi;

            try
            {
                bSuc = p.Start();

                if (bWait == true)
                {
                    p.WaitForExit();
                    iResult = p.ExitCode;
                }
                else
                {
                    iResult = (bSuc == true) ? 0 : 1;
                }
            }
            catch (Exception ex)
            {
            }
            
            // Close releases the Process object's resources and does not end the started program.
            p.Close();

            return iResult;
        }

        /// <summary>
        /// Exit application
        /// </summary>
        private void ExitApp()
        {
            // Called from the background thread, so Shutdown is marshaled to the UI thread; Invoke
            // blocks until it has run.
            this.Dispatcher.Invoke(new Action(() =>
                   {
                       System.Windows.Application.Current.Shutdown(0);
                   })); 
        }

        private bool ConnectToWeb(string webSite)
        {
            try
            {
                // Any response stream counts as connected, and the stream is disposed at once. Any
                // exception, such as a DNS or HTTP error, returns false.
                using (WebClient client = new WebClient())
                using (client.OpenRead(webSite))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CheckInternetConnection()
        {
            // Tries two sites in order and stops at the first one that responds.
            if (ConnectToWeb("http://www.norrano.com"))
                return true;

            if (ConnectToWeb("http://www.microsoft.com"))
                return true;

            return false;
        }

        private void Drv_Obj_Search_Success_Fun(int Sel)
        {
            // Raised by the driver library; setting the flag ends the polling in ChkUpdDrvInfoThd.
            // Sel is not read.
            bDrvChkFinish = true;
        }

        private void ReadRegData()
        {
            // Only the value 1 turns driver checks off. A missing key or value leaves them on, and
            // a non-DWORD value throws into the logged catch.
            RegistryKey keyLocal = Registry.LocalMachine;
            string AppCenter_Path = @"Software\Gigabyte\AppCenter\";                                // AppCenter Path

            try
            {
                keyLocal = keyLocal.OpenSubKey(AppCenter_Path);

                if (keyLocal == null)
                    return;

                int NoDrvUpd = (int)keyLocal.GetValue("NoDrvUpd", 0);
                
                if(NoDrvUpd==1)
                {
                    bNoDrvUpd = true;
                }
            }
            catch (Exception Ep)
            {
                App.eLog.wrLog("[ex015]: Read NoDrvUpd value fail, " + Ep.Message, false);
            }
            finally
            {
                if (keyLocal != null)
                {
                    // After a successful open, keyLocal refers to the opened subkey, and that
                    // subkey is what gets closed here.
                    keyLocal.Close();
                    keyLocal = null;
                }
            }
        }
    }

    /// <summary>
    /// Bios information structure
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 94)]
	public struct BIOSInfo
    {
        /// <summary>
        /// With Pack 1, the fields take 4 + 9 + 80 + 1 = 94 bytes, which matches the declared Size,
        /// so ChkNewBios's buffer is exactly this struct's marshaled size. With CharSet.Ansi, the
        /// char field marshals as a single byte.
        /// </summary>
        public UInt32 BiosVendorType;

        /// <summary>
        /// An inline 9-byte ANSI field, read as a string up to its first NUL.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string BiosPartNumber;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string BiosModalName;

        public char BiosSmiFlag;
    }

}
