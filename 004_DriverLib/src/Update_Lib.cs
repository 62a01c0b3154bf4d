/*
 * Builds three XML update lists from the native driver scan on a background thread, then reports
 * the result through an event. The constructor sets the output folder to the assembly's directory
 * and creates the HTTP download object. It then sets Web_Addr from the registry or the download
 * server, and creates the scanner. Get_Update_List starts a thread that fills Software_array. That
 * thread writes Update.xml, APUpdate.xml and Util.xml for statuses 1, 2 and 3, and then raises
 * Search_Success_Fun with the count or -1. A driver or utility entry is written only when its
 * server file reports a nonzero size and the version check says it needs installing.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Driver_Lib;
using System.Threading;


namespace Driver_Lib
{
    public class Update_Lib
    {
        /// <summary>
        /// Sel receives the result of Search_Driver_List: the number of records copied, or -1.
        /// </summary>
        public delegate void Search_delegate(int Sel);

        #region Object 
        /// <summary>
        /// Holds only the most recently started worker; each Get_Update_List call replaces the
        /// reference.
        /// </summary>
        Thread Search_thread;

        Search_Driver_Lib Search_Obj = null;

        HTTP_LIB.HTTP_DL_LIB DL_Obj = null;
        #endregion

        public String Cur_Dir = null;

        /// <summary>
        /// This default is replaced by Get_Test_Http_Addr during construction.
        /// </summary>
        public string Web_Addr = "https://download.vendor.example/FileList/Swhttp/DriverUpd/";

        public string XML_file_path = null;

        /// <summary>
        /// Each entry adds one Lang child to every Driver element, with the entry as its LID.
        /// </summary>
        private string[] Lang_string = { "eng" };

        /// <summary>
        /// Raised on the worker thread, so UI subscribers must marshal back to their own thread.
        /// </summary>
        public event Search_delegate Search_Success_Fun;

        #region Construction &Deconuction

        public Update_Lib()
        {

            #region XML File path init 

            string exe_file_name = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Substring keeps the trailing backslash, so file names can be appended directly. If
            // the path has no backslash, index is -1 and the result is an empty string, so the
            // files go to the current directory.
            int index = exe_file_name.LastIndexOf('\\');

            exe_file_name = exe_file_name.Substring(0, index + 1);

            XML_file_path = exe_file_name;
            #endregion

            // DL_Obj must exist before Get_Test_Http_Addr runs, because that method asks it for
            // the server address.
            DL_Obj = new HTTP_LIB.HTTP_DL_LIB(
                new HTTP_LIB.HTTP_DL_LIB.DLProgressChange(DLProgressChange_Fn),
                new HTTP_LIB.HTTP_DL_LIB.DLCompleted(DLCompleted));

            Get_Test_Http_Addr();

            Search_Obj = new Search_Driver_Lib();

        }



        #endregion

        public void Get_Update_List(bool Update_Flag)
        {
            // IsBackground lets the process exit while a scan or HTTP lookup is still running.
            Search_thread = new Thread(new ParameterizedThreadStart(Search_Thread_Fun));
            Search_thread.IsBackground = true;
            Search_thread.Start(Update_Flag);
        }

        void Search_Thread_Fun(object Update_Flag_Args)
        {

            int result = 0;


            result = Search_Obj.Search_Driver_List();

            // On -1 no files are written, so any XML files from an earlier run stay on disk
            // unchanged.
            if (result != -1)
            {


                Create_AP_Xml("Update.xml", 1);

                Create_AP_Xml("APUpdate.xml", 2);

                Create_AP_Xml("Util.xml", 3);
            }


            // The event fires whether the scan succeeded or failed; subscribers tell the two apart
            // by -1.
            if (Search_Success_Fun != null)
                Search_Success_Fun(result);
        }



        #region Helper

        /// <summary>
        /// Integer division truncates, and the limits are strict. So 1,500,000 gives "1MB", 2,047
        /// gives "1KB", 1,048,576 gives "1024KB" and 1,024 gives "1024Byte".
        /// </summary>
        string Get_Size_Str(int Size_Byte)
        {
            string Ret_Str = "";

            if (Size_Byte > 1048576)
            {
                Ret_Str = (Size_Byte / 1048576).ToString() + "MB";
            }
            else if (Size_Byte > 1024)
            {
                Ret_Str = (Size_Byte / 1024).ToString() + "KB";
            }
            else
            {
                Ret_Str = (Size_Byte).ToString() + "Byte";
            }
            return Ret_Str;
        }

        /// <summary>
        /// Returns "1" for the four listed numbers and "0" for any other; the result fills the
        /// Install attribute of Util.xml entries.
        /// </summary>
        private string Check_utility_install(int Utility_num)
        {
            string ret = "0";

            switch (Utility_num)
            {
                case 378:
                    ret = "1";
                    break;
                case 474:
                    ret = "1";
                    break;
                case 475:
                    ret = "1";
                    break;
                case 500:
                    ret = "1";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Overwrites XML_file_path plus XML_Name with an "Update" root. Under it, each
        /// Software_array record whose Driver_Status equals Driver_status becomes one element in
        /// the shape that status selects.
        /// </summary>
        private bool Create_AP_Xml(string XML_Name, int Driver_status)
        {
            bool Ret_bool = false;
            string File_name = "";
            string WebDriverPath;
            int FileSize = 0;
            // Counts only the elements written to this file, so "ind" runs 0, 1, 2… with no gaps
            // when records are skipped.
            int index = 0;

            XmlTextWriter Update_Writer = new XmlTextWriter(XML_file_path + XML_Name, System.Text.Encoding.UTF8);

            Update_Writer.WriteStartDocument();
            Update_Writer.WriteStartElement("Update");

            foreach (InvokeBDRinfo._Driver_Info Item in Search_Obj.Software_array)
            {
                if (Item.Driver_Status == Driver_status)
                {

                    switch (Driver_status)
                    {
                        case 1:

                            // Example: path "Audio", number 12, version "1.2" and file "setup.exe"
                            // give "Audio\12_1.2_setup.exe". The next line turns this into
                            // "AUDIO/12_1.2_SETUP.EXE", which is then appended to Web_Addr.
                            WebDriverPath = Marshal.PtrToStringAnsi(Item.Driver_Path) + "\\"
                                           + Item.Driver_Num + "_" + Marshal.PtrToStringAnsi(Item.Current_Ver) + "_" + Marshal.PtrToStringAnsi(Item.Driver_Exe_File);
                            WebDriverPath = WebDriverPath.Replace("\\", "/").ToUpper();

                            // Fills FileSize and File_name through ref from the server's response
                            // for the built URL.
                            HTTP_LIB.HTTP_DL_LIB.Get_File_Header_VIA_HTTP(Web_Addr + WebDriverPath, ref FileSize, ref File_name);

                            // && short-circuits, so the registry and version checks run only when
                            // the server reported a nonzero size.
                            if (FileSize != 0 && Check_Need_Install(
                                Marshal.PtrToStringAnsi(Item.Installed_Ver), Marshal.PtrToStringAnsi(Item.Current_Ver), Marshal.PtrToStringAnsi(Item.Driver_Desp)))
                            {

                                Update_Writer.WriteStartElement("Driver");

                                Update_Writer.WriteAttributeString("ind", index.ToString());
                                // Driver entries are always marked "1"; utility entries use
                                // Check_utility_install instead.
                                Update_Writer.WriteAttributeString("Install", "1");
                                Update_Writer.WriteAttributeString("WebVer", Marshal.PtrToStringAnsi(Item.Current_Ver));
                                Update_Writer.WriteAttributeString("Desp", Marshal.PtrToStringAnsi(Item.Driver_Desp));
                                Update_Writer.WriteAttributeString("num", Item.Driver_Num.ToString());
                                Update_Writer.WriteAttributeString("Item", Item.Driver_Item.ToString());
                                Update_Writer.WriteAttributeString("I_Ver", Get_I_Ver_string(Marshal.PtrToStringAnsi(Item.Installed_Ver), Marshal.PtrToStringAnsi(Item.Driver_Desp)));
                                Update_Writer.WriteAttributeString("Tip", Marshal.PtrToStringAnsi(Item.Driver_Tip));
                                Update_Writer.WriteAttributeString("FSize", Get_Size_Str(FileSize));
                                Update_Writer.WriteAttributeString("FSize_byte", FileSize.ToString());
                                Update_Writer.WriteAttributeString("Web_Address", Web_Addr + WebDriverPath);
                                // Unlike Web_Address, RunPath keeps the backslashes and the
                                // original case.
                                Update_Writer.WriteAttributeString("RunPath", Marshal.PtrToStringAnsi(Item.Driver_Path) + "\\"
                                                         + Item.Driver_Num + "_" + Marshal.PtrToStringAnsi(Item.Current_Ver) + "_" + Marshal.PtrToStringAnsi(Item.Driver_Exe_File));

                                foreach (string item in Lang_string)
                                {
                                    Update_Writer.WriteStartElement("Lang");
                                    Update_Writer.WriteAttributeString("Tip", Marshal.PtrToStringAnsi(Item.Driver_Tip));
                                    Update_Writer.WriteAttributeString("LID", item);
                                    Update_Writer.WriteEndElement();
                                }


                                index++;

                                Update_Writer.WriteEndElement();
                            }
                            break;

                        case 2:

                            Update_Writer.WriteStartElement("AP");

                            // Driver_Item 1005, for example, becomes num 5. AP entries skip the
                            // HTTP lookup and the version check, so every status-2 record is
                            // written.
                            int file_Index = Item.Driver_Item - 1000;
                            string AP_Desp = Marshal.PtrToStringAnsi(Item.Driver_Desp);
                            Update_Writer.WriteAttributeString("num", file_Index.ToString());
                            Update_Writer.WriteAttributeString("Desp", AP_Desp);
                            Update_Writer.WriteAttributeString("ind", index.ToString());

                            index++;

                            Update_Writer.WriteEndElement();

                            break;

                        case 3:

                            WebDriverPath = Marshal.PtrToStringAnsi(Item.Driver_Path) + "\\"
                                           + Item.Driver_Num + "_" + Marshal.PtrToStringAnsi(Item.Current_Ver) + "_" + Marshal.PtrToStringAnsi(Item.Driver_Exe_File);

                            WebDriverPath = WebDriverPath.Replace("\\", "/").ToUpper();

                            HTTP_LIB.HTTP_DL_LIB.Get_File_Header_VIA_HTTP(Web_Addr + WebDriverPath, ref FileSize, ref File_name);

                            if (FileSize != 0 && Check_Need_Install(
                                Marshal.PtrToStringAnsi(Item.Installed_Ver), Marshal.PtrToStringAnsi(Item.Current_Ver), Marshal.PtrToStringAnsi(Item.Driver_Desp)))
                            {

                                Update_Writer.WriteStartElement("Driver");

                                Update_Writer.WriteAttributeString("ind", index.ToString());
                                // The only way the utility element differs from the driver element
                                // is this Install value.
                                Update_Writer.WriteAttributeString("Install", Check_utility_install(Item.Driver_Num));
                                Update_Writer.WriteAttributeString("WebVer", Marshal.PtrToStringAnsi(Item.Current_Ver));
                                Update_Writer.WriteAttributeString("Desp", Marshal.PtrToStringAnsi(Item.Driver_Desp));
                                Update_Writer.WriteAttributeString("num", Item.Driver_Num.ToString());
                                Update_Writer.WriteAttributeString("Item", Item.Driver_Item.ToString());
                                Update_Writer.WriteAttributeString("I_Ver", Get_I_Ver_string(Marshal.PtrToStringAnsi(Item.Installed_Ver), Marshal.PtrToStringAnsi(Item.Driver_Desp)));
                                Update_Writer.WriteAttributeString("Tip", Marshal.PtrToStringAnsi(Item.Driver_Tip));
                                Update_Writer.WriteAttributeString("FSize", Get_Size_Str(FileSize));
                                Update_Writer.WriteAttributeString("FSize_byte", FileSize.ToString());
                                Update_Writer.WriteAttributeString("Web_Address", Web_Addr + WebDriverPath);
                                Update_Writer.WriteAttributeString("RunPath", Marshal.PtrToStringAnsi(Item.Driver_Path) + "\\"
                                                         + Item.Driver_Num + "_" + Marshal.PtrToStringAnsi(Item.Current_Ver) + "_" + Marshal.PtrToStringAnsi(Item.Driver_Exe_File));

                                foreach (string item in Lang_string)
                                {
                                    Update_Writer.WriteStartElement("Lang");
                                    Update_Writer.WriteAttributeString("Tip", Marshal.PtrToStringAnsi(Item.Driver_Tip));
                                    Update_Writer.WriteAttributeString("LID", item);
                                    Update_Writer.WriteEndElement();

                                }

                                index++;
                                Update_Writer.WriteEndElement();

                            }
                            break;

                    }
                }
            }

            // Closes the root element; Flush and Close then write out and release the file.
            Update_Writer.WriteEndElement();

            Update_Writer.Flush();

            Update_Writer.Close();

            return Ret_bool;
        }

        /// <summary>
        /// Returns the registry value named by Desp under the DownloadCenter key, or "0" when
        /// either the key or the value is missing. The cast requires that value to be a string.
        /// </summary>
        string Get_I_Ver_string(string Installed_Ver, string Desp)
        {

            string Ret_Str = "0";
            // The 32-bit view means 64-bit Windows reads the WOW6432Node branch.
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RegistryKey StatusKey = hklm.OpenSubKey(@"SOFTWARE\DownloadCenter\Sub");

            if (StatusKey != null)
            {
                Ret_Str = (string)StatusKey.GetValue(Desp, "0");
                StatusKey.Close();
            }
            hklm.Close();

            return Ret_Str;

        }

        /// <summary>
        /// Uses the registry version when the key exists; otherwise compares the native versions
        /// with Check_Version.
        /// </summary>
        bool Check_Need_Install(string Installed_Ver, string Web_Ver, string Desp)

        {
            string Cur_Ver = "0";
            bool ret = false;
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RegistryKey StatusKey = hklm.OpenSubKey(@"SOFTWARE\DownloadCenter\Sub");
            
            // A present key with no value for Desp yields "0", which Check_Version treats as
            // "install". So the native Installed_Ver is ignored whenever the key exists.
            if (StatusKey != null)
            {
                Cur_Ver = (string)StatusKey.GetValue(Desp, "0");

                ret = Check_Version(Web_Ver, Cur_Ver);

                StatusKey.Close();

            }
            else
            {
                ret = Check_Version(Web_Ver, Installed_Ver);
            }
            hklm.Close();

            return ret;

        }

        /// <summary>
        /// Returns true when NVERSION is newer than CVERSION. Up to four dot-separated parts are
        /// compared as numbers, so "1.10" is newer than "1.9". Any exception makes the result true,
        /// including a CVERSION with fewer parts than NVERSION, a null argument, or a negative part
        /// rejected by Version.
        /// </summary>
        bool Check_Version(String NVERSION, String CVERSION)
        {
            bool ret = false;
            try
            {
                String[] N_VERSION = NVERSION.Split('.');
                String[] C_VERSION = CVERSION.Split('.');

                int Web_Num1 = 0, Web_Num2 = 0, Web_Num3 = 0, Web_Num4 = 0;
                int Installed_Num1 = 0, Installed_Num2 = 0, Installed_Num3 = 0, Installed_Num4 = 0;

                // Only an exact "N/A" or "0" counts as not installed, and either one forces true.
                if ((CVERSION.CompareTo("N/A") == 0) || (CVERSION.CompareTo("0") == 0))
                {
                    return true;
                }

                for (int item = 0; item < N_VERSION.Length; item++)
                {

                    int n_num, c_num;

                    // If either side of a position fails to parse, both stay 0. So "1.x" against
                    // "1.5" compares 1.0 with 1.0 and returns false.
                    if ((int.TryParse(N_VERSION[item], out n_num) != true) ||
                        (int.TryParse(C_VERSION[item], out c_num) != true))
                        continue;

                    switch (item)
                    {
                        case 0:
                            Web_Num1 = n_num;
                            Installed_Num1 = c_num;
                            break;

                        case 1:
                            Web_Num2 = n_num;
                            Installed_Num2 = c_num;
                            break;

                        case 2:
                            Web_Num3 = n_num;
                            Installed_Num3 = c_num;
                            break;

                        case 3:
                            Web_Num4 = n_num;
                            Installed_Num4 = c_num;
                            break;
                    }

                }

                Version Web_Ver = new Version(Web_Num1, Web_Num2, Web_Num3, Web_Num4);

                Version Installed_Ver = new Version(Installed_Num1, Installed_Num2, Installed_Num3, Installed_Num4);

                // An equal or older web version falls through to the false result.
                if (Web_Ver.CompareTo(Installed_Ver) > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns 0 only when both strings have the same number of parts and every installed part
        /// is at least the web part; otherwise it returns -1. So "1.3" against "1.2" gives 0, "1.2"
        /// against "1.3" gives -1, and "1.2" against "1.2.0" gives -1.
        /// </summary>
        int Compare_Version(string I_Ver, string W_Ver)
        {

            try
            {
                int V1 = 0;
                int V2 = 0;
                string[] Installed_Version_Array = I_Ver.Split('.');
                string[] Web_Version_Array = W_Ver.Split('.');


                if (Installed_Version_Array.Length != Web_Version_Array.Length)
                {
                    return (-1);
                }

                for (int i = 0; i < Installed_Version_Array.Length; i++)
                {
                    if (int.TryParse(Installed_Version_Array[i], out V1) &&
                        (int.TryParse(Web_Version_Array[i], out V2)))
                    {
                        if (V1 < V2)
                        {
                            return (-1);
                        }

                    }
                    else
                    {

                        return (-1);
                    }


                }

            }
            catch (Exception)
            {

                return -1;
            }

            return 0;
        }

        #region Test server

        /// <summary>
        /// Takes the download server address and swaps "LiveUpdate4" for "DriverUpd". A "tHttp2"
        /// value under the registry key overrides the result; if the key exists without that value,
        /// the derived address is used.
        /// </summary>
        void Get_Test_Http_Addr()
        {

            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Gigabyte\AppCenter");
            string Default_Web_Addr = DL_Obj.Get_DL_Server_Addr();
            Default_Web_Addr = Default_Web_Addr.Replace("LiveUpdate4", "DriverUpd");

            if (key != null)
            {
                Web_Addr = (string)key.GetValue("tHttp2", Default_Web_Addr);
            }
            else
            {
                Web_Addr = Default_Web_Addr;
            }
        }

        #endregion

        #region HTTP DL RELETE

        /// <summary>
        /// Empty progress and completion handlers, passed only to satisfy the HTTP_DL_LIB
        /// constructor; downloads report nothing to this class.
        /// </summary>
        void DLProgressChange_Fn(HTTP_LIB.HTTP_DL_LIB.DL_Status_str Status)
        {

        }

        void DLCompleted(HTTP_LIB.HTTP_DL_LIB.DL_Status_str Status)
        {

        }

        #endregion
        #endregion
    }
}
