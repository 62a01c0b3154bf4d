/*
 * Starts or wakes ApCent, and holds the helpers that check for an ApCent update and install it.
 * All startup work runs in the constructor. It turns the bare file names into absolute paths,
 * reads the WOW64 flag and the OS version, and parses the local build stamp. It then either
 * signals a running ApCent over the msChkUpdate mailslot and exits, exits while a process named
 * FenroZo runs, or launches ApCent and, on a 32-bit system after a fresh boot, restarts it before
 * shutting down. The update helpers depend on one another: Download builds its URL and login from
 * ftpsite, which GetServerInfo fills, and DL_Thread reads PackSize from the verInfo.ini that
 * DL_verInfoIni downloads. Download reports progress through the window's Dispatcher, and
 * delg_Close ends the process.
 */
#pragma warning disable 1591

namespace RunUpd {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        
        #region Fields and P Invoke


        private bool bLogin;
        /// <summary>
        /// DL_verInfoIni sets this to true when the server build is newer; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool bHaveNewVer;

        /// <summary>
        /// Holds the WOW64 flag from Is_64bit_OS. GetOsType reads it, so it must be set first, and
        /// the constructor uses it to decide whether ApCent needs a restart.
        /// </summary>
        private bool bIsX64;
        /// <summary>
        /// Read once in the constructor; ChkIsFirstRun treats a missing file as a first run.
        /// </summary>
        private bool bSetIniExist;  //保存前次開機時間的ini檔是否存在

        private int dl_Percentage;

        private System.Windows.Media.Brush gbrush;
        private OSTYPE OsType;
        /// <summary>
        /// GetTempPath returns a path ending in a directory separator, and the plain string joins
        /// below rely on that.
        /// </summary>
        private string tempFolder = System.IO.Path.GetTempPath();

        /// <summary>
        /// These names stay bare until the constructor prefixes LoginFile, AppCent and SetIni with
        /// App.CurrentPath and AppCent_Fld with the temp folder.
        /// </summary>
        private string LoginFile = "server.dat";
        private string AppCent = "ApCent.exe";
        private string AppCent_Fld = "AppCenter";
        private string SetIni = "setting.ini";
        private string wrRunOnce = "wrronce.exe";

        /// <summary>
        /// Set in the constructor to UpdPack.exe inside the temp AppCenter folder, the file that
        /// DL_Thread downloads and size-checks.
        /// </summary>
        private string UpdPack = "";

        /// <summary>
        /// Build date and minor number parsed from App.AppCentVer; DL_verInfoIni compares the
        /// server's stamp against it.
        /// </summary>
        private BuildDate loc_bDate;
        /// <summary>
        /// Server address and credentials, filled by GetServerInfo and read by Download for every
        /// FTP request.
        /// </summary>
        private FtpSite ftpsite;



        /// <summary>
        /// English defaults that SetMsgLang replaces with localized strings 105 and 106.
        /// </summary>
        private string strMsg0 = "There is a new version for App Center, do you want to update ?";
        private string strMsg1 = "Download the update package, please wait ...";
        #endregion


        #region Public APIs
        /// <summary>
        /// Win32 INI reader: copies the value of key in section of filePath into retVal, at most
        /// size characters, or copies def when the key is absent, and returns the copied length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        #endregion

        /// <summary>
        /// Every branch ends before the constructor returns: Environment.Exit after signalling or
        /// detecting a running process, and Application.Current.Shutdown(0) otherwise.
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();

            //init path of engine file
            LoginFile = LoginFile.Insert(0, App.CurrentPath);
            AppCent = AppCent.Insert(0, App.CurrentPath);
            AppCent_Fld = AppCent_Fld.Insert(0, tempFolder);
            SetIni = SetIni.Insert(0, App.CurrentPath);
            // Must follow the SetIni line above so the existence check uses the absolute path.
            bSetIniExist = System.IO.File.Exists(SetIni); //路徑已cp的init函式初始化過

            // Built from the temp folder, the same folder DL_verInfoIni empties or creates.
            UpdPack = tempFolder + "AppCenter\\" + "UpdPack.exe";
            //check app arch
            bIsX64 = Is_64bit_OS();
            // GetOsType reads bIsX64, so Is_64bit_OS must run before it.
            GetOsType();
            SetMsgLang();

            //check is build date or version is correct.

            loc_bDate.BDate = GetBuildDate(App.AppCentVer, ref loc_bDate.Minor);

            //check app is running
            if (ChkProcExist("ApCent")) {
                //chkUpdate.exe 用來check 開啟 接收訊息
                MailSlotClient ms = new MailSlotClient();
                // A running ApCent is asked over the local mailslot to show itself with "1,show",
                // and this process exits without starting a second copy.
                ms.MailslotName = @"\\.\mailslot\msChkUpdate";
                ms.CreateSlot();
                ms.WriteMailslot("1,show");
                ms.CloseSlot();
                App.logfile.wrLog("The App Center is already running.", true);
                Environment.Exit(0);
            }

            //app is updating
            if (ChkProcExist("FenroZo")) {
                // While a process named FenroZo runs, this launcher exits without starting ApCent.
                App.logfile.wrLog("The FenroZo.exe is running, waiting for the program is finished.", true);
                Environment.Exit(0);
            }
            // Reached only when neither process is running; starts ApCent without waiting for it.
            LaunchApp(AppCent, "");

            //x86 os need launch AppCent per first time power on after Go-launge.
            if (!bIsX64 && ChkIsFirstRun()) {
                // On a 32-bit system after a fresh boot, the code waits, sends "2,relaunch" over
                // the same mailslot, waits again, then kills and restarts ApCent. The two-second
                // pauses space out these steps.
                System.Threading.Thread.Sleep(2000);
                MailSlotClient ms = new MailSlotClient();
                ms.MailslotName = @"\\.\mailslot\msChkUpdate";
                ms.CreateSlot();
                ms.WriteMailslot("2,relaunch");
                ms.CloseSlot();
                System.Threading.Thread.Sleep(2000);
                ReLaunchApCent();
            }

            // Ends this application only; ApCent keeps running as its own process.
            System.Windows.Application.Current.Shutdown(0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

            this.ShowInTaskbar = true;
        }

        /// <summary>
        /// Returns the flag that App.IsWow64Process reports for the current process handle; if that
        /// call fails, a Win32Exception is thrown, and the constructor does not catch it.
        /// </summary>
        private bool Is_64bit_OS() {
            bool retVal;
            System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
            IntPtr processHandle = p.Handle;

            bool success = App.IsWow64Process(processHandle, out retVal);
            if (!success) {
                throw new System.ComponentModel.Win32Exception();
            }
            return (retVal);
        }


        /*https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx*/
        private void GetOsType() {
            // Maps NT version numbers to OSTYPE. 5.0 gives WIN2K and 5.1 gives WINXP; 6.0 to 6.3
            // give the Vista, 7, 8 and 8.1 members, with the _64 variant chosen by bIsX64 (e.g.
            // 6.1 with bIsX64 true gives WIN7_64). Other NT versions leave OsType unchanged
            // (UNKNOWN, value 0, if never set), and only non-NT platforms set UNKNOWN explicitly.
            System.OperatingSystem os = System.Environment.OSVersion;
            System.PlatformID pid = os.Platform;
            switch (pid) {
                case System.PlatformID.Win32NT:
                    switch (os.Version.Major) {
                        case 5:
                            switch (os.Version.Minor) {
                                case 0:
                                    OsType = OSTYPE.WIN2K;
                                    break;
                                case 1:
                                    OsType = OSTYPE.WINXP;
                                    break;
                            }
                            break;
                        case 6:
                            switch (os.Version.Minor) {
                                case 0:
                                    if (bIsX64)
                                        OsType = OSTYPE.VISTA64;
                                    else
                                        OsType = OSTYPE.VISTA32;
                                    break;
                                case 1:
                                    if (bIsX64)
                                        OsType = OSTYPE.WIN7_64;
                                    else
                                        OsType = OSTYPE.WIN7;
                                    break;
                                case 2:
                                    if (bIsX64)
                                        OsType = OSTYPE.WIN8_64;
                                    else
                                        OsType = OSTYPE.WIN8;
                                    break;
                                case 3:
                                    if (bIsX64)
                                        OsType = OSTYPE.WIN81_64;
                                    else
                                        OsType = OSTYPE.WIN81;
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    OsType = OSTYPE.UNKNOWN;
                    break;
            }
        }

        private void ReLaunchApCent() {
            // Kills every process named ApCent, waits two seconds, then starts AppCent again; no
            // exception from Kill is caught here.
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("ApCent");

            foreach (System.Diagnostics.Process proc in procs) {
                proc.Kill();
            }
            System.Threading.Thread.Sleep(2000);
            LaunchApp(AppCent, "");
        }

        /// <summary>
        /// Queries WMI for the primary OS's LastBootUpTime and converts its DMTF string to a
        /// DateTime. If the query returns no rows, the default DateTime comes back; with several
        /// rows, the last one wins.
        /// </summary>
        private System.DateTime GetLastBootTime() {
            System.DateTime dateTime = new System.DateTime();
            var wmiQuery = @"SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'";
            System.Management.SelectQuery query = new System.Management.SelectQuery(wmiQuery);
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);

            foreach (System.Management.ManagementObject envVar in searcher.Get()) {
                dateTime = System.Management.ManagementDateTimeConverter.ToDateTime(envVar.Properties["LastBootUpTime"].Value.ToString());
            }
            return dateTime;
        }

        public bool ChkIsFirstRun() {
            // Returns true when setting.ini is missing, when Setting/lsbt is absent, or when its
            // text differs from the current boot time's ToString(). The match is textual, so the
            // stored value must use the same format and culture. The WMI query runs even when the
            // file is missing.
            System.Text.StringBuilder lastboottime = new System.Text.StringBuilder(256);
            System.DateTime bootime = GetLastBootTime();
            if (!bSetIniExist)
                return true;
            GetPrivateProfileString("Setting", "lsbt", "unknown", lastboottime, 256, SetIni);
            string sbootime = lastboottime.ToString();
            if (sbootime == "unknown")
                return true;
            if (sbootime != bootime.ToString())
                return true;
            return false;
        }

        private bool DL_verInfoIni() {
            // Returns false if the temp folder cannot be created, the connectivity probe fails,
            // the download fails, Ver is missing, or either stamp parses to DateTime.MinValue.
            // Otherwise it returns true, and bHaveNewVer tells whether an update exists.
            bool bSuccessed = true;
            bool rtnOK = false;
            string tmpverInfo = tempFolder + "AppCenter\\verInfo.ini";

            System.Text.StringBuilder FileVer = new System.Text.StringBuilder(256);
            BuildDate tmp_bDate = new BuildDate();
            //清空暫存目錄 
            if (System.IO.Directory.Exists(AppCent_Fld)) {
                // Attributes are reset first so read-only leftovers from an earlier run can be
                // deleted.
                SetAttriNormal(AppCent_Fld);
                EmptyFolder(AppCent_Fld);
            }
            else //create folder
            {
                string tmpFolder = tempFolder + "AppCenter";
                try {
                    System.IO.Directory.CreateDirectory(tmpFolder);
                } catch (System.Exception ex) {
                    App.logfile.wrLog("UpdApCentThd(): Create AppCenter folder in Temp fail", true);
                    return false;
                }
            }

            //check network is available or not
            if (!CheckInternetConnection()) {
                App.logfile.wrLog("No network available.", true);
                return false;
            }
            // Saves into the temp AppCenter folder, the path that tmpverInfo names.
            Download(tempFolder, "AppCenter", "verInfo.ini", ref rtnOK);
            if (!rtnOK) {
                App.logfile.wrLog("Download verInfo.ini fail.", true);
                return false;
            }
            //get version from ini
            App.GetPrivateProfileString("Info", "Ver", "unknown", FileVer, 256, tmpverInfo);
            if (FileVer.ToString() == "unknown") {
                App.logfile.wrLog("Get [Ver] value from verInfo.ini fail.", true);
                return false;
            }
            //check build date and version
            tmp_bDate.BDate = GetBuildDate(FileVer.ToString(), ref tmp_bDate.Minor);
            // GetBuildDate returns the default DateTime, which equals DateTime.MinValue, when
            // parsing fails, so this check catches a bad local or server stamp.
            if (loc_bDate.BDate.Equals(DateTime.MinValue) || tmp_bDate.BDate.Equals(DateTime.MinValue)) {
                App.logfile.wrLog("[err130]: Invaild build date of AppCenter, skip check new version for App Center", true);
                return false;
            }
            int rct = System.DateTime.Compare(loc_bDate.BDate, tmp_bDate.BDate);
            // <0，date1 占用的時間(值)小於 date2。
            //=0，date1 占用的時間(值)等於 date2。
            //>0，date1 占用的時間(值)大於 date2。
            if (rct < 0)
                bHaveNewVer = true;
            else if (rct == 0) {
                // The date decides first and the minor number breaks ties. Equal dates with local
                // minor 2 and server minor 3 set bHaveNewVer; an older server date never does,
                // whatever its minor.
                if (loc_bDate.Minor < tmp_bDate.Minor)
                    bHaveNewVer = true;
            }

            if (bHaveNewVer)
                App.logfile.wrLog("Found new version " + tmp_bDate.BDate.ToString("MM/dd/yyyy") + " for App Center", true);
            else
                App.logfile.wrLog("No update for App Center", true);

            return bSuccessed;
        }

        /// <summary>
        /// Shows MsgWnd modally and returns true only when it closes with DialogResult true, which
        /// the OK label sets. Cancel, any other close, or an exception from ShowDialog (shown in a
        /// plain MessageBox) all give false.
        /// </summary>
        private bool CusMsgBox(string msg, IconType icnType, BtnType btnType) {
            MsgWnd mdlg = new MsgWnd(icnType, msg, btnType);
            bool rst = false;
            try {
                rst = mdlg.ShowDialog() == true;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return rst;
        }

        //需開Process name 權限
        private bool ChkProcExist(string pName) {
            // Names are matched without the .exe extension, as in "ApCent".
            Process[] processlist = System.Diagnostics.Process.GetProcessesByName(pName);
            if (processlist.Length > 0) return true;
            return false;
        }


        private System.DateTime GetBuildDate(string strDate, ref int minor) {
            // Parses a fixed-position stamp. Characters 1–2 are a two-digit year added to 2000,
            // 4–5 the month, 6–7 the day, and everything from index 9 the minor number; characters
            // 0, 3 and 8 are skipped. For example, "v23.1207.5" gives year 2023, month 12, day 7
            // and minor 5.
            string year;
            string mon;
            string day;
            int iyear = 0;
            int imon = 0;
            int iday = 0;
            DateTime bDate = new DateTime();
            // Any failure is logged and the default DateTime is returned. Because minor is written
            // before the date is built, an impossible date such as month 13 still updates minor.
            try {
                year = strDate.Substring(1, 2);
                iyear = Int32.Parse(year);
                iyear += 2000;
                mon = strDate.Substring(4, 2);
                imon = Int32.Parse(mon);
                day = strDate.Substring(6, 2);
                iday = Int32.Parse(day);
                year = strDate.Substring(9);
                minor = Int32.Parse(year);
                bDate = new DateTime(iyear, imon, iday);
            } catch (System.Exception ex) {
                App.logfile.wrLog("[ex235]: " + ex.Message, true);
            }
            return bDate;
        }

        private bool GetServerInfo(string filename) {
            // Fills ftpsite from the HKLM value tFtp, or failing that from the encrypted file.
            // Both hold comma-terminated fields, so "a,b,c," gives Address a, Username b and
            // Password c. A field is taken only when a comma follows it.
            string svrinfo = null;
            string path = "Software\\Gigabyte\\AppCenter";
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            int p_start = 0;
            int p_end = 0;
            // OpenSubKey returns null when the key is absent, and then only the file is tried.
            rk = rk.OpenSubKey(path);
            if (rk != null) {
                try {
                    svrinfo = (string)rk.GetValue("tFtp");
                } catch (System.Exception ex) {
                    App.logfile.wrLog("[ex150]: " + ex.Message, true);
                } finally {
                    rk.Close();
                }
            }

            //get server address, user and pwd from registry
            if (svrinfo != null) {
                p_end = svrinfo.IndexOf(',', p_start);
                if (p_end != -1) //get address
                {
                    ftpsite.Address = (svrinfo.Substring(p_start, p_end - p_start));
                    p_start = p_end + 1;
                    p_end = svrinfo.IndexOf(',', p_start);
                    if (p_end != -1) //get user
                    {
                        ftpsite.Username = (svrinfo.Substring(p_start, p_end - p_start));
                        p_start = p_end + 1;
                        p_end = svrinfo.IndexOf(',', p_start);
                        if (p_end != -1) //get password
                        {
                            ftpsite.Password = (svrinfo.Substring(p_start, p_end - p_start));
                        }
                    }
                }
            }

            //if no server info at registry, get batch from server.dat
            if (ftpsite.Address == null) {
                // The file is read only when the registry gave no address. Here a missing comma or
                // any read or decrypt exception returns false, while a registry address returns
                // true even without user or password.
                try {
                    svrinfo = System.IO.File.ReadAllText(filename);
                    svrinfo = claEncrypt.DecryptString(svrinfo, "secret");
                    // p_start is still 0 here, because the registry branch advances it only after
                    // setting an address.
                    p_end = svrinfo.IndexOf(',', p_start); //Get address
                    if (p_end == -1)
                        return false;
                    ftpsite.Address = (svrinfo.Substring(p_start, p_end - p_start));
                    p_start = p_end + 1;
                    p_end = svrinfo.IndexOf(',', p_start);//Get user
                    if (p_end == -1)
                        return false;
                    ftpsite.Username = (svrinfo.Substring(p_start, p_end - p_start));
                    p_start = p_end + 1;
                    p_end = svrinfo.IndexOf(',', p_start);//Get pwd
                    if (p_end == -1)
                        return false;
                    ftpsite.Password = (svrinfo.Substring(p_start, p_end - p_start));
                } catch (System.Exception ex) {
                    App.logfile.wrLog("ex213" + ex.Message, true);
                    return false;
                }
            }

            return true;
        }
        private int LaunchApp(string Exe, string strCmd, bool bWait = false) {
            // Starts Exe through the shell with strCmd as its arguments. With bWait it blocks and
            // returns the exit code; otherwise it returns 0 at once. A start failure shows an
            // error box and also returns 0, so 0 alone does not mean success.
            int ret = 0;
            Process p = new Process();
            ProcessStartInfo useproc = new ProcessStartInfo();
            useproc.FileName = Exe;
            useproc.Arguments = strCmd;
            useproc.CreateNoWindow = false;
            useproc.UseShellExecute = true;
            useproc.WindowStyle = ProcessWindowStyle.Normal;
            p.StartInfo = useproc;
            try {
                p.Start();
                if (bWait) {
                    p.WaitForExit();
                    ret = p.ExitCode;
                }
            } catch (System.Exception ex) {
                CusMsgBox("Launch ApCent.exe fail.", IconType.ERR, BtnType.BTN_OK);
            }
            p.Close();
            return ret;
        }

        //有檔案屬性不可刪除,先設定成一般檔案屬性
        private void SetAttriNormal(string folder) {
            // Recurses into subfolders first, then sets each file's attributes to Normal; folder
            // attributes are left as they are.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder);

            foreach (var sdi in di.GetDirectories()) {
                SetAttriNormal(sdi.FullName);
            }

            foreach (var fi in di.GetFiles()) {
                fi.Attributes = FileAttributes.Normal;
            }
        }

        private void EmptyFolder(string folder) {
            // Deletes the folder's own files, then each subfolder recursively, logging and
            // skipping any item that fails. The folder itself stays and may keep some content.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder);
            foreach (System.IO.FileInfo fi in di.GetFiles()) {
                try {
                    System.IO.File.Delete(fi.FullName);
                } catch (System.Exception ex) {
                    App.logfile.wrLog("Delete " + fi.FullName + " fail", true);
                }
            }
            foreach (System.IO.DirectoryInfo sdi in di.GetDirectories()) {
                try {
                    System.IO.Directory.Delete(sdi.FullName, true);
                } catch (System.Exception ex) {
                    App.logfile.wrLog("Delete " + sdi.FullName + " fail", true);
                }
            }
        }

        private bool CheckInternetConnection() {
            // Counts a successful HTTP open of a public website as online and any exception as
            // offline; this says nothing about whether the FTP server can be reached.
            try {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.google.com")) {
                    return true;
                }
            } catch {
                return false;
            }
        }
        //return dl length
        private int Download(string filePath, string folder, string fileName, ref bool bSuccess) {
            // Address is joined to folder without a separator, so it must end with '/'.
            string url = ftpsite.Address + folder + "/" + fileName;
            System.Net.FtpWebRequest reqObj;
            System.Net.FtpWebResponse respObj = null;
            System.IO.Stream stream;
            int iFileSize, iFileBytesLength, iTotalBytes, dlLength = 0;

            System.IO.FileStream outputStream = null;
            try {
                if (!System.IO.Directory.Exists(filePath + folder)) {
                    System.IO.Directory.CreateDirectory(filePath + folder);
                }
                reqObj = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri(url));
                // A first FTP SIZE request gets the file length, which bounds the read loop and
                // decides success.
                reqObj.Method = "SIZE";
                reqObj.Credentials = new System.Net.NetworkCredential(ftpsite.Username, ftpsite.Password);
                using (System.Net.WebResponse sizeResp = reqObj.GetResponse()) {
                    iFileSize = (int)sizeResp.ContentLength;
                }

                reqObj = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri(url));
                reqObj.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                reqObj.Credentials = new System.Net.NetworkCredential(ftpsite.Username, ftpsite.Password);
                reqObj.UseBinary = true;
                iTotalBytes = 0;
                // FileMode.Create overwrites any earlier copy of the file.
                outputStream = new System.IO.FileStream(filePath + folder + "\\" + fileName, System.IO.FileMode.Create);

                respObj = (System.Net.FtpWebResponse)reqObj.GetResponse();

                using (stream = respObj.GetResponseStream()) {
                    byte[] buffer = new byte[1024];
                    // Reads 1 KB blocks until the file reaches the reported size or the stream
                    // ends. A 2500-byte file arrives as 1024, 1024 and 452 bytes, and the label
                    // shows 40%, 81% and 100% because the percentage is truncated to int.
                    while (outputStream.Length < iFileSize) {
                        iFileBytesLength = stream.Read(buffer, 0, buffer.Length);
                        if (iFileBytesLength == 0)
                            break;
                        outputStream.Write(buffer, 0, iFileBytesLength);
                        // Progress is reported only while the running total stays within the
                        // reported size.
                        if ((iTotalBytes + iFileBytesLength) <= iFileSize) {
                            iTotalBytes += iFileBytesLength;
                            double p = ((double)(iTotalBytes) / iFileSize) * 100;
                            Delg_ShowPercentage dPer = new Delg_ShowPercentage(delg_ShowPercentage);
                            // Dispatcher.Invoke runs the label update on the window's thread and
                            // blocks until it finishes, so this loop can run on another thread.
                            this.Dispatcher.Invoke(dPer, (int)p);
                        }
                        if (outputStream.Length == iFileSize) {
                            dlLength = iFileSize;
                            break;
                        }
                    }

                    outputStream.Flush();
                    // bSuccess is true only on an exact size match, and dlLength is nonzero only
                    // when the loop reached that size.
                    bSuccess = (outputStream.Length == iFileSize);
                    outputStream.Close();
                    stream.Close();
                    respObj.Close();
                }

            } catch (System.Net.WebException ex) {
                // Only WebException is caught, and it leaves bSuccess unassigned, so the caller's
                // value stands. Other exceptions propagate after the finally block closes the
                // streams.
                App.logfile.wrLog("ftp download fail " + filePath + folder + "\\" + fileName, true);
            } finally {
                if (outputStream != null)
                    outputStream.Close();
                if (respObj != null)
                    respObj.Close();
            }
            return dlLength;
        }
        //將16進位string轉成brush
        private System.Windows.Media.Brush GetColorBrush(uint iColor) {
            // Formats the value as lowercase hex without leading zeros and prefixes '#'. So
            // 0xFF3366CC becomes "#ff3366cc", which BrushConverter reads as alpha FF with RGB
            // 3366CC; a zero top byte yields fewer digits and a different reading.
            string color = iColor.ToString("x");
            BrushConverter bc = new System.Windows.Media.BrushConverter();
            color = color.Insert(0, "#");

            return (System.Windows.Media.Brush)bc.ConvertFrom(color);
        }

        public void SetMsgLang() {
            // The fields are passed by ref so App.GetMultiLangStr can replace their English
            // defaults.
            App.GetMultiLangStr(105, ref strMsg0);
            App.GetMultiLangStr(106, ref strMsg1);
        }

        private void DL_Thread() {
            // Downloads UpdPack.exe and launches it only when its length equals PackSize from the
            // verInfo.ini that DL_verInfoIni downloaded earlier, e.g. PackSize 2500 and a
            // 2500-byte file. A missing or zero PackSize, a size mismatch or a failed download
            // launches ApCent instead, and every path then ends the process through delg_Close.
            bool bDownloaded = true;
            bool bRes = true; //check size
            int pSize = 0; // 下載檔案大小
            string tmpverInfo = tempFolder + "AppCenter\\verInfo.ini";
            System.Text.StringBuilder strPackSize = new System.Text.StringBuilder(256);
            Delg_Close _clsWindow = new Delg_Close(delg_Close);
            Download(tempFolder, "AppCenter", "UpdPack.exe", ref bDownloaded);
            //檢查檔案結果
            if (bDownloaded && File.Exists(UpdPack)) {
                App.GetPrivateProfileString("Info", "PackSize", "0", strPackSize, strPackSize.Capacity, tmpverInfo);
                bRes = int.TryParse(strPackSize.ToString(), out pSize);
                if (!bRes || pSize == 0) {
                    App.logfile.wrLog("Get UpdPack.exe file size fail.", true);
                    LaunchApp(AppCent, ""); //launch ApCenter
                }
                else {
                    FileInfo fInfo = new FileInfo(UpdPack);
                    if (fInfo.Length == pSize) {
                        //啟動下載tool
                        LaunchApp(UpdPack, "");
                    }
                    else {
                        App.logfile.wrLog("UpdPack.exe file size incorrect, skip launce.", true);
                        LaunchApp(AppCent, "");
                    }
                }
                this.Dispatcher.Invoke(_clsWindow);
            }
            else {
                App.logfile.wrLog("Download UpdPack.exe fail", true);
                LaunchApp(AppCent, "");
                this.Dispatcher.Invoke(_clsWindow);
            }
        }

        private delegate void Delg_ShowPercentage(int iPercentage);

        private void delg_ShowPercentage(int iPercentage) {
            // Must run on the window's thread; Download reaches it through Dispatcher.Invoke.
            lab_Percentage.Content = string.Format("{0}%", iPercentage);
        }

        private delegate void Delg_Close();

        private void delg_Close() {
            // Ends the whole process with exit code 0, not just the window.
            Environment.Exit(0);
        }
    }
}

#pragma warning restore 1591
