using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using FenroZo.usercontrol;
using HTTP_LIB;
using Microsoft.Win32;

namespace FenroZo
{
    /// <summary>
    /// The window App.xaml starts with: the updates in four lists, filtered by the three tabs:
    /// utilities whose server version is newer than the installed one, and the entries of App's
    /// driver and utility files. The selection is recorded when the window closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private ucExpander[] lists;     //indexed by UPDTYPE
        private List<AvaApInfo> lstAvaApInfo = new List<AvaApInfo>();   //programs of this board, from ApUpdate.xml
        private List<VerInfo> lstLocUpdInfo = new List<VerInfo>();      //installed programs
        private List<VerInfo> lstSrvUpdInfo = new List<VerInfo>();      //programs on the download server
        private HTTP_DL_LIB http_obj3;
        private AutoResetEvent m_AutoEvent = new AutoResetEvent(false);

        public MainWindow()
        {
            InitializeComponent();
            // The order must follow the UPDTYPE values, since rows are placed by
            // lists[(int)UpdType]; slot 0 stays empty and the loops start at 1.
            lists = new ucExpander[] { null, expander_Ap, expander_Drv, expander_Bios, expander_Third };
            // These calls fill App.lstNeedUpd in this order, which sets the row order within each
            // list.
            ChkNewAp();
            ReadUpdXml(App.XmlDrvUpdInfo, UPDTYPE.DRIVER);
            ReadUpdXml(App.XmlThirdUpdInfo, UPDTYPE.THIRD_PARTY);
            ChkNewBios();

            // The Update tab counts installed entries and the Not Installed tab the rest, as
            // ShowFilter shows them.
            int iNotInst = App.lstNeedUpd.FindAll(ui => ui.bNotInst).Count;
            update_Tab.btnText = App.strInfo68;
            update_Tab.SetNumText((App.lstNeedUpd.Count - iNotInst).ToString());
            notInst_Tab.btnText = App.strInfo69;
            notInst_Tab.SetNumText(iNotInst.ToString());
            all_Tab.btnText = App.strInfo70;
            all_Tab.SetNumText(App.lstNeedUpd.Count.ToString());
            expander_Ap.ExpanderTitle = App.strInfo71;
            expander_Bios.ExpanderTitle = App.strInfo72;
            expander_Drv.ExpanderTitle = App.strInfo73;
            expander_Third.ExpanderTitle = App.strInfo80;

            // Every entry gets its row once, in file order, as GetSeletcedItem's write-back needs;
            // the tabs only show or hide rows.
            for (int i = 0; i < App.lstNeedUpd.Count; i++)
                lists[(int)App.lstNeedUpd[i].UpdType].AddItem(i, App.lstNeedUpd[i]);
            for (int i = 1; i < lists.Length; i++)
            {
                lists[i].NotifySelectAllEvent += select_all;
                lists[i].Expand(true);
            }
            ShowFilter(UPD_FILTER.F_UPATE);
        }

        /// <summary>
        /// Reads the children of the root "Update": the programs of this board (num, Desp) from
        /// ApUpdate.xml into lstAvaApInfo, and driver or utility entries from update.xml or Util.xml,
        /// ticked as their Install flag says. An installed version of "n/a", "0" or none marks the
        /// entry as not installed.
        /// </summary>
        private void ReadUpdXml(string xmlFile, UPDTYPE type)
        {
            if (!File.Exists(xmlFile))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlFile);
                // A root other than "Update" throws here and nothing is read. A non-element child
                // such as a comment makes the cast throw, and the entries read so far are kept.
                foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                {
                    XmlElement xe = (XmlElement)node;
                    int iNum;
                    UpdInfo ui;
                    // Programs only feed lstAvaApInfo and get no row; a non-numeric num skips the
                    // program.
                    if (type == UPDTYPE.AP)
                    {
                        if (int.TryParse(xe.GetAttribute("num"), out iNum))
                            lstAvaApInfo.Add(new AvaApInfo(xe.GetAttribute("Desp"), iNum));
                        continue;
                    }
                    if (!int.TryParse(xe.GetAttribute("Item"), out iNum))
                        iNum = -1;
                    string I_Ver = xe.GetAttribute("I_Ver");
                    ui = new UpdInfo(iNum, xe.GetAttribute("Desp"), "", "", I_Ver, xe.GetAttribute("WebVer"), xe.GetAttribute("FSize"));
                    ui.Desc[0] = xe.GetAttribute("Tip");
                    ui.bNotInst = (I_Ver.ToLower() == "n/a" || I_Ver == "" || I_Ver == "0");
                    ui.bUpdate = (xe.GetAttribute("Install") == "1");
                    ui.UpdType = type;
                    App.lstNeedUpd.Add(ui);
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex519]: Read " + xmlFile + " fail, " + ex.Message, true);
            }
        }

        /// <summary>
        /// Adds a utility row for each program of ApUpdate.xml whose version on the download server
        /// is newer than the installed one: an older build date, or the same date and a lower minor.
        /// </summary>
        private void ChkNewAp()
        {
            ReadUpdXml(App.XmlApUpdInfo, UPDTYPE.AP);
            // Without programs to compare, the server is not contacted.
            if (lstAvaApInfo.Count == 0)
            {
                App.eLog.wrLog("ChkNewAp() - no program in " + App.XmlApUpdInfo, true);
                return;
            }
            try
            {
                // Every DL_File must end in exactly one callback: each WaitOne consumes one Set,
                // and an extra Set would release the next wait early.
                http_obj3 = new HTTP_DL_LIB(null, Dl_status => m_AutoEvent.Set());
                App.eLog.wrLog("Download dl_server_addr3 is " + http_obj3.Get_DL_Server_Addr(), true);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("Create HTTP_DL_LIB instance http_3 fail, " + ex.Message, true);
                return;
            }
            ReadLocUtilInfo();
            EnumApOnServer();
            foreach (VerInfo svrItem in lstSrvUpdInfo)
            {
                if (!lstAvaApInfo.Exists(ap => ap.Num == svrItem.ApNum))
                {
                    App.eLog.wrLog(svrItem.Name + " not in available list", true);
                    continue;
                }
                VerInfo locItem = lstLocUpdInfo.Find(loc => loc.ApNum == svrItem.ApNum);
                if (locItem.Name == null)   //not installed
                    continue;
                // MinValue is what GetBuildDate returns for a version it cannot parse.
                if (locItem.dt.Equals(DateTime.MinValue) || svrItem.dt.Equals(DateTime.MinValue))
                {
                    App.eLog.wrLog("[err401]: Invalid format of build date, " + locItem.Name + " will be ingore.", true);
                    continue;
                }
                int cmp_ret = DateTime.Compare(locItem.dt, svrItem.dt);
                // Local B23.0415.7 against server B23.0415.9 has the same date and 7 < 9, so a row
                // is added. Against B23.0301.9 the local date is later and no row is added.
                if (cmp_ret < 0 || (cmp_ret == 0 && locItem.minor < svrItem.minor))
                {
                    // The installed version comes from the registry entry, everything else from
                    // the server's ver.ini.
                    UpdInfo m_info = new UpdInfo(svrItem.ApNum, svrItem.Name, svrItem.folder, svrItem.icon_path, locItem.ver, svrItem.ver, svrItem.size);
                    m_info.Desc = svrItem.Desc;
                    m_info.UpdType = UPDTYPE.AP;
                    App.lstNeedUpd.Add(m_info);
                }
            }
        }

        /// <summary>
        /// Downloads the server's fList.xml into the temp folder, then each listed folder's ver.ini.
        /// </summary>
        private void EnumApOnServer()
        {
            // A stale copy is removed first, so the check after the wait reflects this download;
            // if the delete fails, the old file may be read.
            if (File.Exists(App.XmlApList))
            {
                try
                {
                    File.Delete(App.XmlApList);
                }
                catch (Exception e)
                {
                    App.eLog.wrLog("[ex381]: Delete fList.xml fail, " + e.Message, true);
                }
            }
            // Started off the UI thread, so the completion that ends the wait is not queued behind it.
            Task.Factory.StartNew(() => { http_obj3.DL_File("", "fList.xml", App.tempFolder); });
            m_AutoEvent.WaitOne();
            if (!File.Exists(App.XmlApList))
            {
                App.eLog.wrLog("Miss fList.xml, skip ap update", true);
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(App.XmlApList);
                foreach (XmlNode node in doc.SelectNodes("/xml_data/folder_list/folder"))
                {
                    // A folder element without name throws and ends the loop; the folders read
                    // before it are kept.
                    string folder = node.Attributes["name"].Value;
                    string dest_path = App.tempFolder + folder + "\\";
                    Task.Factory.StartNew(() => { http_obj3.DL_File(folder, "ver.ini", dest_path); });
                    m_AutoEvent.WaitOne();
                    // A failed read is only logged; the next folder is still processed.
                    if (!ReadIni2(App.tempFolder, folder))
                        App.eLog.wrLog("Read ini fail(" + App.tempFolder + folder + ")", true);
                }
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex423]: Read fList.xml date fail,  " + ex.Message, true);
            }
        }

        /// <summary>
        /// Reads a program's ver.ini: name, version, number, size and its description in English
        /// and in the current language.
        /// </summary>
        private bool ReadIni2(string path, string folder)
        {
            string file_name = path + folder + "\\ver.ini";
            VerInfo m_info = new VerInfo();
            // The buffer is reused for each read; values longer than 511 characters are cut.
            StringBuilder sb = new StringBuilder(512);
            if (!File.Exists(file_name))
                return false;
            App.GetPrivateProfileString("Info", "ApName", "unknown", sb, 512, file_name);
            m_info.Name = sb.ToString();
            App.GetPrivateProfileString("Info", "Ver", "unknown", sb, 512, file_name);
            m_info.ver = sb.ToString();
            // -1 marks a missing ApNum, rejected below together with an unknown name or version.
            m_info.ApNum = App.GetPrivateProfileInt("Info", "ApNum", -1, file_name);
            if (m_info.Name == "unknown" || m_info.ver == "unknown" || m_info.ApNum == -1)
                return false;
            m_info.folder = folder;
            m_info.icon_path = path + folder + "\\icon.png";
            App.GetPrivateProfileString("Info", "Size", "0", sb, 512, file_name);
            // An unparseable Size leaves 0.
            long.TryParse(sb.ToString(), out m_info.size);
            m_info.dt = GetBuildDate(m_info.ver, ref m_info.minor);
            App.eLog.wrLog("Server version: " + m_info.folder + " " + m_info.ver, true);
            App.GetPrivateProfileString("Description", "eng", "unknown", sb, 512, file_name);
            string eng = sb.ToString();
            App.GetPrivateProfileString("Description", App.CurLangId, "unknown", sb, 512, file_name);
            // Desc[0] is English and Desc[1] the current language; a missing key gives "unknown".
            m_info.Desc = new string[] { eng, sb.ToString() };
            lstSrvUpdInfo.Add(m_info);
            return true;
        }

        /// <summary>
        /// Reads the installed programs from HKLM ...\AppCenter\ApInfo: a subkey each, with Name,
        /// Version and ApNum; the first subkey of an ApNum wins.
        /// </summary>
        private void ReadLocUtilInfo()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GIGABYTE\\APPCENTER\\APINFO\\");
                if (key == null)
                    return;
                foreach (string m_key in key.GetSubKeyNames())
                {
                    VerInfo info = new VerInfo();
                    info.folder = m_key;
                    try
                    {
                        using (RegistryKey sub = key.OpenSubKey(m_key))
                        {
                            info.Name = (string)sub.GetValue("Name", "");
                            info.ver = (string)sub.GetValue("Version", "");
                            // A value of another registry type makes a cast throw; only this
                            // subkey is then skipped.
                            info.ApNum = (int)sub.GetValue("ApNum", -1);
                        }
                        if (info.Name == "" || info.ver == "" || info.ApNum == -1 || lstLocUpdInfo.Exists(item => item.ApNum == info.ApNum))
                            continue;
                        App.eLog.wrLog("Local version: " + info.Name + " " + info.ver + " " + info.ApNum.ToString(), true);
                        info.dt = GetBuildDate(info.ver, ref info.minor);
                        lstLocUpdInfo.Add(info);
                    }
                    catch (Exception e)
                    {
                        App.eLog.wrLog("[ex011]: - " + e.Message, true);
                    }
                }
            }
            catch (Exception e)
            {
                App.eLog.wrLog("ex113 - " + e.Message, true);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        /// <summary>
        /// A version "B23.0415.7" gives 2023-04-15 and minor 7; any other layout gives
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime GetBuildDate(string strDate, ref int minor)
        {
            try
            {
                // Positions are fixed: year at 1-2, month at 4-5, day at 6-7, minor from 9 on; the
                // letter and dots are not checked. minor is set before the date is parsed, so it
                // can change even when MinValue is returned.
                minor = int.Parse(strDate.Substring(9));
                // Two-digit years give 2000 to 2099.
                return new DateTime(2000 + int.Parse(strDate.Substring(1, 2)), int.Parse(strDate.Substring(4, 2)), int.Parse(strDate.Substring(6, 2)));
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Adds the BIOS entry when FBIOS.dll reports a newer BIOS: its version, the current model
        /// name, and whether the update reboots at once.
        /// </summary>
        private void ChkNewBios()
        {
            byte[] buf = new byte[64];
            try
            {
                if (!App.BiosUpdateCheck(buf, (uint)buf.Length))
                    return;
                // The version is the text before the first NUL; with none, all 64 bytes are taken.
                string BiosStr = Encoding.ASCII.GetString(buf).Split('\0')[0];
                byte[] biosInfoData = new byte[Marshal.SizeOf(typeof(BIOSInfo))];
                App.Get_Bios_Info(biosInfoData, biosInfoData.Length);
                // Pinned so the address stays fixed while PtrToStructure copies the bytes into a
                // new BIOSInfo; the copy outlives the handle.
                GCHandle handle = GCHandle.Alloc(biosInfoData, GCHandleType.Pinned);
                BIOSInfo bi = (BIOSInfo)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(BIOSInfo));
                handle.Free();
                UpdInfo ui = new UpdInfo(-1, BiosStr, "", "", bi.BiosModalName, BiosStr, 0L);
                ui.UpdType = UPDTYPE.BIOS;
                ui.bReboot = true;
                App.iRebootImmediate = App.GetBiosExceptionStatus();
                App.lstNeedUpd.Add(ui);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex030]: ChkNewBios() fail, " + ex.Message, true);
            }
        }

        private void ShowFilter(UPD_FILTER uf)
        {
            update_Tab.IsSelected = (uf == UPD_FILTER.F_UPATE);
            notInst_Tab.IsSelected = (uf == UPD_FILTER.F_NOT_INST);
            all_Tab.IsSelected = (uf == UPD_FILTER.F_ALL);
            state_info.SetText(uf);
            state_info.SetImage(uf);

            // Rows are counted per list while lstNeedUpd is walked, which matches because the
            // constructor added them in this same order.
            int[] iRow = new int[lists.Length];
            for (int i = 1; i < lists.Length; i++)
                lists[i].Hide();
            foreach (UpdInfo ui in App.lstNeedUpd)
            {
                int t = (int)ui.UpdType;
                // F_UPATE shows installed entries, F_NOT_INST the others.
                bool bShow = (uf == UPD_FILTER.F_ALL) || (ui.bNotInst == (uf == UPD_FILTER.F_NOT_INST));
                lists[t].sp_content.Children[iRow[t]++].Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
                if (bShow)
                    lists[t].Show();
            }
        }

        private void Tab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The button's btnType must equal the UPD_FILTER value of its tab.
            ShowFilter((UPD_FILTER)((ucButton)sender).btnType);
        }

        private void select_all(object sender, EventArgs e)
        {
            ((ucExpander)sender).SelectAllItem();
        }

        /// <summary>
        /// Records the selection: the Install flags of update.xml and Util.xml are cleared, then
        /// the lists set them again for the selected rows and fill App.lstUpdIdx.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            bool bNeed = false;
            try
            {
                // Clearing must come first so unselected entries end with Install 0; if it throws,
                // no selection is written.
                ClearInstallFlag(App.XmlDrvUpdInfo);
                ClearInstallFlag(App.XmlThirdUpdInfo);
                expander_Ap.GetSeletcedItem(ref bNeed);
                expander_Drv.GetSeletcedItem(ref bNeed);
                expander_Third.GetSeletcedItem(ref bNeed);
                expander_Bios.GetSeletcedItem2(ref bNeed);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex629]: Record selection fail, " + ex.Message, true);
            }
        }

        private void ClearInstallFlag(string xmlFile)
        {
            if (!File.Exists(xmlFile))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFile);
            foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                ((XmlElement)node).SetAttribute("Install", "0");
            doc.Save(xmlFile);
        }
    }
}
