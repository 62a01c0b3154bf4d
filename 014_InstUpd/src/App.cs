/*
 * Provides a Win32 import for reading INI-style settings and a single static LogFile shared
 * through App, whose wrLog sends messages to the Windows Application event log under the InstUpd
 * source.
 */
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace InstUpd
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {


        /// <summary>
        /// Copies the value for section and key in filePath into retVal, or def when the key is
        /// absent.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            System.Text.StringBuilder retVal,
            int size,
            string filePath);

        public static LogFile logfile = new LogFile();

    }

    public class LogFile
    {
        public void wrLog(string log, bool bShowMsg = true)
        {
            // With bShowMsg false the message is discarded.
            if (bShowMsg == true)
            { 
                string sourceName = "InstUpd";
                string eventlogName = "Application";
                    // Registers the source once, so later calls find it and skip creation.
                    if (!EventLog.SourceExists(sourceName))
                { 
                      EventLog.CreateEventSource(sourceName, eventlogName);
                }

                EventLog.WriteEntry(sourceName, log, EventLogEntryType.Information);
            }
        }


    }


}
