using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace HTTP_LIB
{
    /// <summary>
    /// Downloads files from the download server in the background and reports progress and the end
    /// of every download through the two callbacks.
    /// </summary>
    public class HTTP_DL_LIB
    {
        /// <summary>
        /// DL_Status: 1 done, 2 cancelled, 3 failed.
        /// </summary>
        public struct DL_Status_str
        {
            public int DL_Status;
            public int ProgressPercentage;
            public long BytesReceived;
            public long TotalBytesToReceive;
            public string DLSpeed;
        }

        public delegate void DLProgressChange(DL_Status_str Status);

        public delegate void DLCompleted(DL_Status_str Status);

        public const int DL_OK = 1;
        public const int DL_CANCEL = 2;
        public const int DL_FAIL = 3;

        public string Default_Server_Addr = "https://download.vendor.example/FileList/Swhttp/LiveUpdate4/";

        private DLProgressChange progressFn;
        private DLCompleted completedFn;
        private WebClient client;
        private DateTime startTime;
        private string Server_Addr;

        public HTTP_DL_LIB(DLProgressChange progress, DLCompleted completed)
        {
            progressFn = progress;
            completedFn = completed;
            Server_Addr = Get_DL_Server_Addr();
        }

        /// <summary>
        /// Base address of the download server: registry value tHttp beside the driver server's
        /// tHttp2, else the default.
        /// </summary>
        public string Get_DL_Server_Addr()
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            using (RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Gigabyte\AppCenter"))
            {
                Server_Addr = (key != null) ? (string)key.GetValue("tHttp", Default_Server_Addr) : Default_Server_Addr;
            }
            return Server_Addr;
        }

        /// <summary>
        /// Downloads server folder/file into destDir (created if missing); an empty folder means the
        /// server's root.
        /// </summary>
        public void DL_File(string folder, string file, string destDir)
        {
            string url = Server_Addr + (string.IsNullOrEmpty(folder) ? "" : folder + "/") + file;

            Download(url, destDir, file);
        }

        /// <summary>
        /// Downloads url into destDir under the url's file name.
        /// </summary>
        public void DL_File(string url, string destDir)
        {
            string file = "";

            try
            {
                file = Path.GetFileName(new Uri(url).LocalPath);
            }
            catch (Exception)
            {
            }
            Download(url, destDir, file);
        }

        private void Download(string url, string destDir, string file)
        {
            string dest = (destDir.EndsWith("\\") || destDir.EndsWith("/")) ? destDir + file : Path.Combine(destDir, file);

            try
            {
                Directory.CreateDirectory(destDir);

                WebClient wc = new WebClient();
                wc.DownloadProgressChanged += Wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += (s, e) => Wc_DownloadFileCompleted(wc, dest, e);
                client = wc;
                startTime = DateTime.Now;
                wc.DownloadFileAsync(new Uri(url), dest);
            }
            catch (Exception)
            {
                Complete(DL_FAIL, 0, 0);
            }
        }

        private void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (progressFn == null)
                return;

            DL_Status_str st = new DL_Status_str();
            double sec = (DateTime.Now - startTime).TotalSeconds;

            st.DL_Status = 0;
            st.ProgressPercentage = e.ProgressPercentage;
            st.BytesReceived = e.BytesReceived;
            st.TotalBytesToReceive = e.TotalBytesToReceive;
            st.DLSpeed = string.Format("{0:0.0} KB/s", (sec > 0) ? e.BytesReceived / 1024.0 / sec : 0);
            progressFn(st);
        }

        private void Wc_DownloadFileCompleted(WebClient wc, string dest, AsyncCompletedEventArgs e)
        {
            int status = e.Cancelled ? DL_CANCEL : (e.Error != null ? DL_FAIL : DL_OK);
            long size = 0;

            if (status != DL_OK)
            {
                // No partial file is left for a caller that checks whether the file exists.
                try
                {
                    File.Delete(dest);
                }
                catch (Exception)
                {
                }
            }
            else if (File.Exists(dest))
            {
                size = new FileInfo(dest).Length;
            }
            wc.Dispose();
            Complete(status, size, size);
        }

        private void Complete(int status, long received, long total)
        {
            DL_Status_str st = new DL_Status_str();

            st.DL_Status = status;
            st.ProgressPercentage = (status == DL_OK) ? 100 : 0;
            st.BytesReceived = received;
            st.TotalBytesToReceive = total;
            st.DLSpeed = "";
            if (completedFn != null)
                completedFn(st);
        }

        /// <summary>
        /// Stops the running download; its completion callback then reports status 2.
        /// </summary>
        public void CancelAsyncDL()
        {
            WebClient wc = client;

            if (wc != null)
                wc.CancelAsync();
        }

        /// <summary>
        /// Asks the server for the size and file name of url without downloading it; size is 0 when
        /// the server does not answer or has no such file.
        /// </summary>
        public static void Get_File_Header_VIA_HTTP(string url, ref int size, ref string name)
        {
            size = 0;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = 15000;

                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    size = (int)resp.ContentLength;
                    name = Path.GetFileName(resp.ResponseUri.LocalPath);
                    if (size < 0)
                        size = 0;
                }
            }
            catch (Exception)
            {
                size = 0;
            }
        }
    }
}
