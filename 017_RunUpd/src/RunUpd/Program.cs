/*
 * Acts as a single-instance launcher that either runs an update package from the temp folder or
 * starts ApCent.exe from its own folder. Main refuses to run beside ApCent or a second named
 * process, then checks UpdPack.exe against the PackSize in verInfo.ini. It then compares the
 * server version in that ini with the Version value in the registry. Both are parsed into VerInfo
 * by GetBuildDate, and ChkUpdate compares the results held in the static fields vi_Srv and vi_Loc.
 * Only after a successful launch of the package does WrVerToReg copy the server version string
 * into the registry.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using PreRun;

/// <summary>
/// Parsed form of a version string: dt holds the year, month and day, minor holds the number after
/// position 9, and ver keeps the raw text.
/// </summary>
public struct VerInfo
{
    public DateTime dt;
    public int minor;
    public string ver;
}

namespace RunUpd
{
    static class Program
    {
        static LogFile logfile = new LogFile();
        /// <summary>
        /// Held in a static field so the named mutex stays referenced while the process runs.
        /// </summary>
        static Mutex mutex;
        static String CurrentPath="";
        /// <summary>
        /// GetTempPath ends with a separator, so the strings built from it below can append folder
        /// names directly.
        /// </summary>
        static string tempFolder = System.IO.Path.GetTempPath();
        static String UpdPackPath="";
        static string ApCent="ApCent.exe";
        static string SetIni="setting.ini";
        static string build = "";
        /// <summary>
        /// Same path as updInfFile in Main, so the size check and the version check both read one
        /// ini file.
        /// </summary>
        static string verInfo = tempFolder + "AppCenter\\verInfo.ini";

        static bool bUpdate = false;
        /// <summary>
        /// Default values until filled: dt equals DateTime.MinValue and minor is 0, which ChkUpdate
        /// then compares as they are.
        /// </summary>
        static VerInfo vi_Srv, vi_Loc;
        
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern Boolean WritePrivateProfileString(string section, string key, string val, string filePath);

        [STAThread]
        static void Main()
        {   
            int n;  
            bool bCreatedNew,bSizeOk = false;
            System.Text.StringBuilder strPackSize = new System.Text.StringBuilder(256);
            
            // A second copy finds the mutex already created and exits at once.
            mutex = new Mutex(true, "mutex_RunUpd", out bCreatedNew);
            if (!bCreatedNew)
                Environment.Exit(0);
            
            if (ChkProcExist("ApCent") == true)
            {
                MessageBox.Show("The App Center is already running.",
                    "RunUpd.exe",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Environment.Exit(0);
            }
            
            if (ChkProcExist("FenroZo") == true)
            {
                MessageBox.Show("The FenroZo.exe is already running, please wait for finish."
                    , "RunUpd.exe"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Asterisk);
                Environment.Exit(0);
            }
         
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            CurrentPath = asm.Location;
            // Keeps everything up to and including the last backslash, e.g. "C:\A\RunUpd.exe"
            // becomes "C:\A\", so the file names below can be prefixed with it.
            CurrentPath = CurrentPath.Substring(0, CurrentPath.LastIndexOf('\\')+1);
            UpdPackPath = tempFolder + "AppCenter";
            string updPackFile = UpdPackPath + "\\UpdPack.exe";
            string updInfFile = UpdPackPath + "\\verInfo.ini";
            
            ApCent = ApCent.Insert(0, CurrentPath);
            SetIni = SetIni.Insert(0, CurrentPath);
            
            string[] Cmds = System.Environment.GetCommandLineArgs();
            if (Cmds.Length > 1)
            {
                // Only the exact first argument "-sh" counts; it sets Show=1 in setting.ini next
                // to the executable before anything is launched.
                if (Cmds[1] == "-sh")
                    WritePrivateProfileString("Setting", "Show", "1", SetIni);
            }

            if (File.Exists(updPackFile))
            {
                // A missing file or key yields the default "0", which the next check rejects the
                // same way as unparsable text.
                GetPrivateProfileString("Info", "PackSize", "0", strPackSize, strPackSize.Capacity, updInfFile);
                bSizeOk = Int32.TryParse(strPackSize.ToString(), out n);
                if ((!bSizeOk) || (n == 0))
                {
                    bSizeOk = false;
                    logfile.wrLog("UpdPack.exe size incorrect, skip launch.", true);
                }
                else
                {
                    FileInfo fi = new FileInfo(updPackFile);
                    // The package counts as valid only when its byte length equals PackSize
                    // exactly.
                    bSizeOk = (fi.Length == n);
                }
            }
            else
            {
                // With no update package present there is nothing to check, so ApCent is started
                // and Main ends.
                n = ShellRun(ApCent, "", false);
                if (n != 0)
                {
                    logfile.wrLog("ShellRun "+ApCent +" fail", true);
                    return;
                }

                logfile.wrLog("ShellRun " + ApCent + " success", true);    
                return;
            }

            bUpdate = ChkUpdate();

            // Both a newer server version and a correct package size are needed to run the
            // package; every other case falls through to starting ApCent.
            if (File.Exists(updPackFile) && bUpdate)
            {
                if (bSizeOk)
                {
                    n = ShellRun(updPackFile, "", false);
                    if (n != 0)
                    {
                        logfile.wrLog("ShellRun " + updPackFile + " fail", true);
                        return;
                    }
                    // Runs right after the package is started, not after it finishes, because
                    // ShellRun is called without waiting.
                    WrVerToReg();
                    logfile.wrLog("ShellRun " + updPackFile + " success", true);
                    return;
                }
               
            }
                  
            n = ShellRun(ApCent, "", false);
            if (n != 0)
            {
                logfile.wrLog("ShellRun "+ApCent+" fail", true);
                return;
            }
            logfile.wrLog("ShellRun " + ApCent + " success", true);
        }

        public static bool ChkProcExist(string pName)
        {
            Process[] processlist = Process.GetProcessesByName(pName);
            if (processlist.Length > 0)
                return true;
            return false;
        }


        /// <summary>
        /// Launches through the shell with a hidden window and returns 0 at once unless bWait is
        /// true. When waiting, it polls once a second until the process has exited and returns its
        /// exit code.
        /// </summary>
        public static int ShellRun(string Exe, string strCmd, bool bWait = false)
        {
            int n = 0;
            Process proc = new Process();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Exe;
            psi.Arguments = strCmd;
            psi.CreateNoWindow = false;
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            proc.StartInfo = psi;
            proc.Start();

            if (bWait)
            {
                do
                {
                    if (proc.HasExited == true)
                        break;
                    proc.Refresh();
                } while (proc.WaitForExit(1000) == false);
                n = proc.ExitCode;
                proc.Close();
            }

            return n;
        }

        /// <summary>
        /// Walks subfolders depth-first and resets every file to Normal; the attributes of the
        /// folders themselves are left unchanged.
        /// </summary>
        public static void SetAttriNormal(string folder)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folder);
            foreach (DirectoryInfo subD in dInfo.GetDirectories())
                SetAttriNormal(subD.FullName);
            foreach (FileInfo file in dInfo.GetFiles())
                file.Attributes = FileAttributes.Normal;
        }

        /// <summary>
        /// Deletes files and subfolders one by one, logging each failure and carrying on. The final
        /// recursive delete of the folder itself is not caught, so any item still left makes it
        /// throw to the caller.
        /// </summary>
        public static void EmptyFolder(string folder)
        {

            DirectoryInfo dInfo = new DirectoryInfo(folder);
            foreach (FileInfo file in dInfo.GetFiles())
            {
                try
                {
                    System.IO.File.Delete(file.FullName);
                }
                catch (Exception)
                {
                    logfile.wrLog("Delete " + file.FullName + " fail", false);
                }

            }
            foreach (DirectoryInfo subD in dInfo.GetDirectories())
            {
                try
                {
                    System.IO.Directory.Delete(subD.FullName, true);
                }
                catch (Exception)
                {
                    logfile.wrLog("Delete " + subD.FullName + " fail", false);
                }
            }
            System.IO.Directory.Delete(folder, true);
        }

        private static bool GetSrvVer()
        {
            System.Text.StringBuilder strVer = new System.Text.StringBuilder(64);
            if (!File.Exists(verInfo))
            {
                logfile.wrLog("GetSrvVer(): miss verInfo.ini", true);
                return false;
            }
            // "none" is the default returned when the key is absent, and is treated as a read
            // failure.
            RunUpd.Program.GetPrivateProfileString("Info", "Ver", "none", strVer, 64, verInfo);
            vi_Srv.ver = strVer.ToString();
            if ((vi_Srv.ver == "none")||(vi_Srv.ver == null))
            {
                logfile.wrLog("GetSrvVer(): read Ver key fail", true);
                return false;
            }
            vi_Srv.dt = GetBuildDate(vi_Srv.ver,ref vi_Srv.minor);
            // GetBuildDate returns DateTime.MinValue on any parse error, so a malformed Ver string
            // fails here.
            if (vi_Srv.dt.Equals(DateTime.MinValue))
                return false;
            return true;
        }

        /// <summary>
        /// Returns true when the subkey is absent, leaving vi_Loc at its defaults; ChkUpdate then
        /// sees the earliest possible date and reports an update. A present key with a missing or
        /// malformed Version returns false.
        /// </summary>
        private static bool GetLocVer()
        {
            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            string subkey = "Software\\Gigabyte\\AppCenter";
            bool ret = true;
            try
            {
                // Opened read-only; rk is replaced by the subkey, so the finally block closes the
                // subkey rather than the hive root.
                rk = rk.OpenSubKey(subkey);
                if (rk != null)
                {
                    vi_Loc.ver = (String)rk.GetValue("Version");
                    if (vi_Loc.ver != null)
                    {
                        vi_Loc.dt = GetBuildDate(vi_Loc.ver,ref vi_Loc.minor);
                        if (vi_Loc.dt.Equals(DateTime.MinValue))
                            ret = false;
                    }
                    else
                        ret = false;
                }
            }
            catch (Exception ex)
            {
                ret = false;
                logfile.wrLog("GetLovVer() fail, " + ex.Message, true);
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return ret;
        }

        /// <summary>
        /// Returns false if either version cannot be read. Otherwise the date decides, and minor
        /// breaks ties: local 2024-03-15 minor 7 against server 2024-03-15 minor 8 gives n == 0 and
        /// 7 &lt; 8, so an update is reported.
        /// </summary>
        private static bool ChkUpdate()
        {
            if (!GetSrvVer())
                return false;
            if (!GetLocVer())
                return false;
            int n = DateTime.Compare(vi_Loc.dt, vi_Srv.dt);
            if (n < 0) //srv date > loc date
                return true;
            if (n == 0 && vi_Loc.minor < vi_Srv.minor)
                return true;
            return false;
        }

        /// <summary>
        /// Uses fixed character positions. For "V24.0315.7", positions 1-2 give 24, so the year is
        /// 2024; 4-5 give month 03; 6-7 give day 15; from 9 on gives minor 7. Short or non-numeric
        /// text throws and leaves dt as new DateTime(), which equals DateTime.MinValue.
        /// </summary>
        private static DateTime GetBuildDate(string strDate,ref int minor)
        {
            string part;
            int year = 0;
            int month = 0;
            int day = 0;
            DateTime dt = new DateTime();
            try
            {
                part = strDate.Substring(1, 2); //year
                year = Int32.Parse(part);
                year += 2000;
                part = strDate.Substring(4, 2); //month
                month = Int32.Parse(part);
                part = strDate.Substring(6, 2); //date
                day = Int32.Parse(part);
                part = strDate.Substring(9);  //min version
                // minor is set before the date is built, so an impossible date such as month 13
                // still changes minor while returning MinValue.
                minor = Int32.Parse(part);
                dt = new DateTime(year, month, day);
            }
            catch (Exception ex)
            {
                logfile.wrLog("[ex425]: GetBuildDate() fail, " + ex.Message, true);
            }
            return dt;
        }
        
        public static void WrVerToReg()
        {
            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            string subkey = "Software\\Gigabyte\\AppCenter";
            // Guards against writing the "none" default from GetSrvVer into the registry.
            if ((vi_Srv.ver == "none") || (vi_Srv.ver == null))
            {
                logfile.wrLog("WrVerToReg(): ver == none", true);
                return;
            }
            // Opened writable, which needs write access to HKLM; a null result means the subkey
            // does not exist and only a log entry is written.
            rk = rk.OpenSubKey(subkey, true);
            if (rk != null)
            {
                try
                {
                    rk.SetValue("Version", vi_Srv.ver, RegistryValueKind.String);
                    logfile.wrLog("WrVerToReg(): update Version to " + vi_Srv.ver + " success", true);
                }
                catch (Exception ex)
                {
                    logfile.wrLog("WrVerToReg(): Write Version key fail, " + ex.Message, true);
                }
                rk.Flush();
                rk.Close();
            }
            else
                logfile.wrLog("WrVerToReg(): Open AppCenter key fail", true);
        }
    }
    
}
