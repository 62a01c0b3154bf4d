using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using FenroZo.usercontrol;

namespace FenroZo
{
    /// <summary>
    /// The window App.xaml starts with: the updates read from App's update files in four lists,
    /// filtered by the three tabs. The selection is recorded when the window closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private ucExpander[] lists;     //indexed by UPDTYPE

        public MainWindow()
        {
            InitializeComponent();
            lists = new ucExpander[] { null, expander_Ap, expander_Drv, expander_Bios, expander_Third };
            ReadUpdXml(App.XmlApUpdInfo, UPDTYPE.AP);
            ReadUpdXml(App.XmlDrvUpdInfo, UPDTYPE.DRIVER);
            ReadUpdXml(App.XmlThirdUpdInfo, UPDTYPE.THIRD_PARTY);
            ChkNewBios();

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
        /// Reads the children of the root "Update": AP entries (num, Desp) from ApUpdate.xml, and
        /// driver or utility entries from update.xml or Util.xml. An installed version of "n/a",
        /// "0" or none marks the entry as not installed.
        /// </summary>
        private void ReadUpdXml(string xmlFile, UPDTYPE type)
        {
            if (!File.Exists(xmlFile))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlFile);
                foreach (XmlNode node in doc.SelectSingleNode("Update").ChildNodes)
                {
                    XmlElement xe = (XmlElement)node;
                    int iNum;
                    UpdInfo ui;
                    if (type == UPDTYPE.AP)
                    {
                        int.TryParse(xe.GetAttribute("num"), out iNum);
                        ui = new UpdInfo(iNum, xe.GetAttribute("Desp"), "", "", "", "", 0L);
                    }
                    else
                    {
                        if (!int.TryParse(xe.GetAttribute("Item"), out iNum))
                            iNum = -1;
                        string I_Ver = xe.GetAttribute("I_Ver");
                        ui = new UpdInfo(iNum, xe.GetAttribute("Desp"), "", "", I_Ver, xe.GetAttribute("WebVer"), xe.GetAttribute("FSize"));
                        ui.Desc[0] = xe.GetAttribute("Tip");
                        ui.bNotInst = (I_Ver.ToLower() == "n/a" || I_Ver == "" || I_Ver == "0");
                    }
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
                string BiosStr = Encoding.ASCII.GetString(buf).Split('\0')[0];
                byte[] biosInfoData = new byte[Marshal.SizeOf(typeof(BIOSInfo))];
                App.Get_Bios_Info(biosInfoData, biosInfoData.Length);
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

            int[] iRow = new int[lists.Length];
            for (int i = 1; i < lists.Length; i++)
                lists[i].Hide();
            foreach (UpdInfo ui in App.lstNeedUpd)
            {
                int t = (int)ui.UpdType;
                bool bShow = (uf == UPD_FILTER.F_ALL) || (ui.bNotInst == (uf == UPD_FILTER.F_NOT_INST));
                lists[t].sp_content.Children[iRow[t]++].Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
                if (bShow)
                    lists[t].Show();
            }
        }

        private void Tab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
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
