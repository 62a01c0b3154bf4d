/*
 * Writes a message to a text log and, when asked, to the Windows Application event log. Both paths
 * read the static fields m_Name and m_logfile, which must be set before logging. File output goes
 * only to a file that already exists, so an empty or missing path turns file logging off.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace AdjustService
{
    public static class LogFile
    {
        static public string m_Name = "AdjustService";
        static public string m_logfile = "";
 
        static public void wrLog(string log, bool bShowMsg = false)
        {
            if (bShowMsg)
            {
                string sourceName = m_Name;
                string logName = "Application";

                if (!EventLog.SourceExists(sourceName))
                {
                    EventLog.CreateEventSource(sourceName, logName);                	
                }

                try
                {
                    EventLog.WriteEntry(sourceName, log, EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry(sourceName, "Write eventlog fail - " + ex.Message, EventLogEntryType.Information);
                }
            }
            
            // FileMode.Append would create a missing file, so this check is what keeps file
            // logging off until the file has been created.
            if (m_logfile != null && m_logfile != "" && File.Exists(m_logfile))
            {
                try
                {
                    FileStream fs = new FileStream(m_logfile, FileMode.Append, FileAccess.Write);
                    StreamWriter swt = new StreamWriter(fs);

                    // Each line is the source name, a tab, the local time as month/day/year with a
                    // 24-hour clock, a dash, then the message.
                    string mystr = string.Format("{0}\t{1:MM/dd/yyyy HH:mm:ss} - {2}", m_Name, DateTime.Now, log);
                    swt.WriteLine(mystr);

                    swt.Close();
                    fs.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
