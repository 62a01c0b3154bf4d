/*
 * Starts RunUpd.exe from this program's own folder and, if the launch is reported as started, sets
 * PreRun=1 under [Setting] in setting.ini in the same folder. Main builds both full paths first,
 * then calls ShellRun without waiting, so success means only that a process started, not that
 * RunUpd finished well. Each outcome is written to the Windows Application event log through
 * LogFile.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PreRun
{  
    static class Program
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool WritePrivateProfileString(
        string section,
        string key,
        string val,
        string filePath);

        private static LogFile logfile = new LogFile();
        private static string CurrentPath = "";
        private static string RunUpd = "RunUpd.exe";
        private static string SetIni = "setting.ini";

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            //取得執行目錄
            Assembly oAssembly = Assembly.GetExecutingAssembly();
            CurrentPath = oAssembly.Location;
            // The cut keeps the trailing backslash, e.g. "C:\App\PreRun.exe" becomes "C:\App\", so
            // the Insert calls below give "C:\App\setting.ini" and "C:\App\RunUpd.exe".
            int nLastIndex = CurrentPath.LastIndexOf('\\');
            CurrentPath = CurrentPath.Substring(0, nLastIndex + 1);
            SetIni = SetIni.Insert(0, CurrentPath);
            RunUpd = RunUpd.Insert(0, CurrentPath);

            // bWait is left false, so RunUpd's own exit code is never checked and nonzero here
            // means only that Start returned false.
            if (ShellRun(RunUpd, "") != 0)
            {
                logfile.wrLog("ShellRun RunUpd.exe fail", true);
                return;
            }

            // The Win32 call creates the file, section or key if absent; its return value is
            // ignored.
            WritePrivateProfileString("Setting", "PreRun", "1", SetIni);
            logfile.wrLog("Set PreRun = 1", true);
            logfile.wrLog("Run " + RunUpd + " success", true);
        }

        /// <summary>
        /// 以 Process 執行檔案（chm、JPG、PDF、HTML ...）的函式
        /// </summary>
        /// <param name="Exe">欲開啟的exe</param>
        /// <param name="strCmd">欲在 Shell 執行的字串，例如:"help.chm::/howdo/howdoit.htm"</param>
        /// <param name="bWait">是否需要等待喔</param>
        public static int ShellRun(string Exe, string strCmd, bool bWait = false)
        {
            // Stays 0 unless the wait branch reads an exit code or the start fails.
            int iEC = 0; // Exit Code

            Process oP = new Process(); //必須在 using System.Diagnostics 才能使用
            ProcessStartInfo pStartInfo = new ProcessStartInfo(); // Process Start Infomation 

            pStartInfo.FileName = Exe; //檔名，例如 "help.chm"
            pStartInfo.Arguments = strCmd;// Shell 要執行的字串，"help.chm::/howdo/howdoit.htm"
            pStartInfo.CreateNoWindow = false; // 建立視窗
            pStartInfo.UseShellExecute = true; // 設定使用系統的 Shell
            pStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            oP.StartInfo = pStartInfo; // 設定 Process 開始information

            Boolean bStart = oP.Start(); // Process 開始執行

            if (bWait) // 是否需要等待回傳值？
            {
                // WaitForExit(1000) polls in one-second steps, and ExitCode is read only after the
                // process has exited.
                while (!oP.HasExited)
                {
                    oP.Refresh();
                    //可以等到 Process 的執行動作完成後 
                    //則不會 Return，否則執行後面的動作。
                    if (oP.WaitForExit(1000))
                        break;
                } //end while

                iEC = oP.ExitCode; // Exit Code確認沒有錯誤發生

                oP.Close(); // 關閉 Process，釋放資源
            }
            else
            {
                // Without waiting, start failure is the only error reported, as 1.
                if (!bStart)
                {
                    iEC = 1; // Process 不明原因無法開啟，取消執行
                }
            } // end if(bWait)

            return iEC;
        }
    }
    public class LogFile
    {
        /// <summary>
        /// With bShowMsg false nothing is logged at all.
        /// </summary>
        public void wrLog(string log, bool bShowMsg = false)
        {
            if (bShowMsg)
            {
                string sSource = "PreRun";
                string sLog = "Application";

                // WriteEntry needs a registered source, and creating one usually needs
                // administrative rights.
                if (!EventLog.SourceExists(sSource)) EventLog.CreateEventSource(sSource, sLog);

                EventLog.WriteEntry(sSource, log, EventLogEntryType.Information);
            }
        }
    }
}
