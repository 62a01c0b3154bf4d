using System;
using System.Diagnostics;
using System.IO;

namespace brataTec
{
	public class LogFile
	{
		public string mLogFile
		{
			get
			{
				return this.m_logfile;
			}
			set
			{
				this.m_logfile = value;
			}
		}

		public LogFile(string Name)
		{
			this.m_Name = Name;
		}

		public void wrLog(string log, bool bWrTime = true)
		{
			if (bWrTime)
            {
                string sourceName = this.m_Name;
                string logName = "Application";
                // Creating an event source needs administrator rights, so a first run without them
                // can fail here.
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
			
			// Lines go to the file only once mLogFile names a file that already exists. The file
			// is never created here.
			if (this.m_logfile != null && File.Exists(this.m_logfile))
            {
                // File errors are dropped so they do not reach the caller.
                try
                {
                    FileStream fileStream = new FileStream(this.m_logfile, FileMode.Append, FileAccess.Write);
                    StreamWriter streamWriter = new StreamWriter(fileStream);
                    DateTime now = DateTime.Now;
                    string value = string.Format("{0:MM/dd/yyyy HH:mm:ss} - {1}", now, log);
                    streamWriter.WriteLine(value);
                    streamWriter.Close();
                    fileStream.Close();
                }
                catch (Exception)
                {
                }
            }
		}

		private string m_Name = "";
		private string m_logfile = "";
	}
}
