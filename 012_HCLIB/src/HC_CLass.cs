/*
 * Hosts a shared-folder web service: the constructor resolves the share folder from the 32-bit
 * HKLM registry view and creates it, then Start_WEB picks and stores a web port and starts the
 * network and HTTP pieces. Registry values written in Start_WEB are read back by Set_MAP2 on a
 * background thread, so the order of writes before that thread starts matters. Status and errors
 * go to the Windows Application event log under source "HCLOUD", and Get_Event_Log reads those
 * entries back into Event_log_Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using NETWORK_LIB;

namespace HCLIB
{
    public class HC_CLass
    {
        /// <summary>
        /// Created in Start_WEB; Set_MAP, Set_MAP2 and SCAN_ROUTER dereference it, so they depend
        /// on Start_WEB having created it first.
        /// </summary>
        public NAT Network_Obj;
        public HttpServer Httpserver_Obj;

        public Thread Reg_thread;
        public Thread NAT_Thread;
        public struct Log_Str
        {
            public string Eventlog_msg;
            public string Add_Time;
        }
        /// <summary>
        /// Rebuilt from the event log on each Get_Event_Log call.
        /// </summary>
        public List<Log_Str> Event_log_Data = new List<Log_Str>();
        public string SFolder = "";
        public string WEB_Port = "";
        /// <summary>
        /// Replaced wholesale by SCAN_ROUTER.
        /// </summary>
        public List<String> Map_str = new List<string>();
        public HC_CLass()
        {
            // The folder must exist before Start_WEB, because the HTTP server is rooted at it and
            // creates private and public folders inside it.
            SFolder = Get_SF_folder();
            if (!Directory.Exists(SFolder))
            {
                Directory.CreateDirectory(SFolder);
            }
            Start_WEB();
        }
        public void Start_WEB()
        {
            try
            {
                Network_Obj = new NAT();
                int port_no = 0;
                // The default "0" and TryParse together mean a missing or non-numeric value both
                // leave port_no at 0.
                int.TryParse(new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Web_Port", "0"), out port_no);
                if (port_no == 0)
                {
                    Random random = new Random();
                    // Next's upper bound is exclusive, so the port is 8000 to 8999; it is saved so
                    // later runs and Set_MAP2 reuse the same port.
                    port_no=random.Next(8000, 9000);
                    new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Web_Port", port_no.ToString());
                }
                
                // Assigned before the registration thread starts so that thread sees the chosen
                // port.
                Network_Obj.L_Web_port = port_no.ToString();
                

                Reg_thread = new Thread(Network_Obj.Send_Reg_message);
                Reg_thread.IsBackground = true;
                Reg_thread.Start();

                // These program names are written before NAT_Thread starts, because Set_MAP2 reads
                // them back to add firewall rules.
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Pro_name",Process.GetCurrentProcess().MainModule.FileName);
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Pro_Arg", "");
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\OC", "Pro_name", "ubssrv_oc_only.exe");
                new MUT().Set_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\RemoteControl", "Pro_name", "grckm.exe");
                // Background threads do not keep the process alive after the foreground threads
                // end.
                NAT_Thread = new Thread(Set_NAT);
                NAT_Thread.IsBackground = true;
                NAT_Thread.Start();

                Httpserver_Obj = new HttpServer(Network_Obj.Local_IP_array);
                Httpserver_Obj.Phy_Root_Folder = SFolder;
                Httpserver_Obj.Root_Folder_Rec = SFolder;

                Httpserver_Obj.start_Http_service();

                // One private folder is created for each value returned for the "Owner" key.
                foreach (String str in Network_Obj.Get_OEM_Key("Owner"))
                {
                    Httpserver_Obj.Create_Private_Folder(str);
                }
                Httpserver_Obj.Create_Public_Folder();

            }
            catch (Exception ex)
            {
                // An exception here skips every remaining step, but threads already started keep
                // running.
                Write_to_Log(ex.Message);
            }
        }
        public void Set_NAT()
        {
            Set_MAP2();
        }
        /// <summary>
        /// Reads the stored web port (default "8000"), adds program firewall rules, re-creates port
        /// rules, then tries UPnP; a non-numeric port makes int.Parse throw, which is logged below.
        /// </summary>
        public void Set_MAP2()
        {
            try
            {
                Upnp_Router Upnp_Router_Obj = new Upnp_Router();
                Upnp_Router_Obj.Ext_Port = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Web_Port", "8000");
                Network_Obj.Delete_Firewall_Pro();
                string Pro_N = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Pro_name", "HCLOUD.exe");
                Network_Obj.Set_Firewall_Pro(Pro_N);
                Pro_N = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\OC", "Pro_name", "ubssrv_oc_only.exe");
                Network_Obj.Set_Firewall_Pro(Pro_N);
                Pro_N = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\RemoteControl", "Pro_name", "grckm.exe");
                Network_Obj.Set_Firewall_Pro(Pro_N);
                // Each port rule is deleted before it is set again.
                Network_Obj.Delete_Firewall(1980);
                Network_Obj.Delete_Firewall(1900);
                Network_Obj.Set_Firewall_UDP(1980);
                Network_Obj.Set_Firewall_UDP(1900);
                Network_Obj.Set_Firewall(1900);
                Network_Obj.Delete_Firewall(int.Parse(Upnp_Router_Obj.Ext_Port));
                Network_Obj.Set_Firewall(int.Parse(Upnp_Router_Obj.Ext_Port));
                //Set route
                if (Upnp_Router_Obj.Ini_Finder())
                {
                    Write_to_Log("Success set UPNP:" + Upnp_Router_Obj.L_IP + ":" + Upnp_Router_Obj.Ext_Port + "Ext:" + Upnp_Router_Obj.Ext_IP);
                }
                else
                {
                    Write_to_Log("Fail set UPNP:" + Upnp_Router_Obj.L_IP + ":" + Upnp_Router_Obj.Ext_Port + "Ext:" + Upnp_Router_Obj.Ext_IP);

                }
            }
            catch (Exception ex)
            {
                Write_to_Log("Exception: Set UPNP Fail" + ex.Message);
            }
        }
        /// <summary>
        /// Maps the same external and internal TCP port on every local IP; Int32.Parse has no catch
        /// here, so a non-numeric stored port throws to the caller.
        /// </summary>
        public void Set_MAP()
        {
            string Adapter_index = "";
            string ip = "";
            int ori_port_no = Int32.Parse(new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", "Web_Port", "8000"));
            int uPNP_port_no = ori_port_no;
            Network_Obj.Delete_All_Map();

            foreach (String str in Network_Obj.Local_IP_array)
            {
                ip = str;
                Adapter_index = "TCP " + ip + ":" + ori_port_no.ToString();
                Network_Obj.Set_Route_Port_map(ori_port_no, "TCP", uPNP_port_no, ip,true, Adapter_index);


            }
            Network_Obj.Delete_Firewall(ori_port_no);
            Network_Obj.Set_Firewall(ori_port_no);
            Network_Obj.Set_Firewall_UDP(1980);
            
        }
        /// <summary>
        /// CreateSubKey opens the key or creates it if absent; when SFolder is unset it stores the
        /// working directory plus "\ShareFolder", e.g. "C:\App\ShareFolder".
        /// </summary>
        public string Get_SF_folder()
        {
            string HomeCloud_path = "";
            try
            {
                RegistryKey rkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey rk = rkey.CreateSubKey(@"SOFTWARE\NORRANO\AppCenter\ApInfo\Cloudstation_Server\HOMECLOUD", RegistryKeyPermissionCheck.ReadWriteSubTree);


                if (rk != null)
                {
                    // A non-string value makes the cast throw, which leads to the fallback in the
                    // catch.
                    HomeCloud_path = (String)rk.GetValue("SFolder",null);

                    if (HomeCloud_path == null)
                    {
                        rk.SetValue("SFolder", Environment.CurrentDirectory + "\\ShareFolder");
                        HomeCloud_path = Environment.CurrentDirectory+"\\ShareFolder";
                    }
                    rk.Close();
                }
                rkey.Close();
                Write_to_Log("Set Share Folder to " + HomeCloud_path);
            }
            catch (Exception ex)
            {

                Write_to_Log("Exception:" + ex.Message);
                // Without the registry the default share folder is used, as when SFolder is unset.
                HomeCloud_path = Environment.CurrentDirectory + "\\ShareFolder";
            }
            return HomeCloud_path;
        }
        /// <summary>
        /// Registers the "HCLOUD" source in the Application log on first use; there is no catch, so
        /// failures reach the caller.
        /// </summary>
        public void Write_to_Log(String Msg)
        {
            string sSource;
            string sLog;
            string sEvent;

            sSource = "HCLOUD";
            sLog = "Application";
            sEvent = Msg;
            if (!EventLog.SourceExists(sSource))
            {
                EventLog.CreateEventSource(sSource, sLog);
            }
            EventLog.WriteEntry(sSource, sEvent);
            
        }

        /// <summary>
        /// Returns true only when the number of HCLOUD entries grew since the last call: 5 before
        /// and 7 now gives true, while an equal or smaller count, such as after the log was
        /// cleared, gives false.
        /// </summary>
        public bool Get_Event_Log()
        {
            bool Is_new=false;
            Log_Str log_O;
            // A copy is taken before Clear so the previous count survives the rebuild.
            List<Log_Str> Temp = new List<Log_Str>(Event_log_Data);
            Event_log_Data.Clear();
            EventLog oEL = new EventLog("Application");
            foreach (EventLogEntry oEntry in oEL.Entries)
            {
                // Only entries whose source equals "HCLOUD" are kept.
                if (oEntry.Source.CompareTo("HCLOUD") == 0)
                {
                    log_O.Eventlog_msg = oEntry.Message;
                    log_O.Add_Time = oEntry.TimeGenerated.ToString();
                    Event_log_Data.Add(log_O);
                }
            }
            oEL.Close();
            if (Temp.Count < Event_log_Data.Count)
            {
                Is_new = true;

            }
            

            return Is_new;
        }
        /// <summary>
        /// Passes an empty string to Get_Route_Port_map and keeps the returned list in Map_str.
        /// </summary>
        public void SCAN_ROUTER()
        {
            Map_str = Network_Obj.Get_Route_Port_map("");
        }
    }
}
