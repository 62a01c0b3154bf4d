/*
 * Groups the update entries of one category under a collapsible header, builds a row control for
 * each entry and tracks which rows the user ticks. AddItem turns an UpdInfo into a ucForm1 row, or
 * a ucForm2 row for BIOS entries, and subscribes to the row's NotifySelectEvent so that
 * NotifyItemSelected can keep the header's select-all checkbox in step with the rows. The
 * control's Name (expander_Ap, expander_Drv, expander_Third, their "2" variants, or expander_Bios)
 * decides behaviour throughout: the Bios instance works with a ucForm2 row, and the others work
 * with ucForm1 rows. Once the user has chosen, GetSeletcedItem or GetSeletcedItem2 copies the
 * selection into the shared App lists and counters and sets category bits in the caller's flag.
 * Clear removes the rows and unticks select-all before the expander is filled again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace ApCent.myUserCtrl
{
    public partial class ucExpander : UserControl, IComponentConnector
    {
        /// <summary>
        /// Reads and writes the header text block directly, so the title has no backing field of
        /// its own.
        /// </summary>
        public string ExpanderTitle
        {
            get
            {
                return this.txb_Title.Text;
            }
            set
            {
                this.txb_Title.Text = value;
            }
        }

        /// <summary>
        /// NotifySelectAll raises this with the expander as sender; CheckedAllItem and
        /// SelectAllItem do not raise it.
        /// </summary>
        public EventHandler NotifySelectAllEvent;

        /// <summary>
        /// NotifyItemSelected raises this, with the expander as sender, when a ucForm1 row becomes
        /// ticked; unticking a row does not raise it.
        /// </summary>
        public EventHandler NotifyChildSelectedEvent;

        public ucExpander()
        {
            this.InitializeComponent();
        }

        public void Expand(bool bExpand)
        {
            if (bExpand)
            {
                this.expPanel.IsExpanded = true;
                return;
            }
            this.expPanel.IsExpanded = false;
        }

        /// <summary>
        /// Builds one row for an UpdInfo and appends it to sp_content; idx is used only in the
        /// row's Name, so idx 3 on a driver gives "drv_3". BIOS entries get a ucForm2 filled from
        /// App.FlashSize and App.strInfo82 instead of the entry's own size and description.
        /// </summary>
        public void AddItem(int idx, UpdInfo ui)
        {
            if (ui.UpdType != UPDTYPE.BIOS)
            {
                ucForm1 ucForm1 = new ucForm1();
                // The multi-language descriptions are copied only when there are some; otherwise
                // dicMultiLangDesc stays unset, and ucForm1.ChangLanguage later reads it through
                // GetMultiDesc.
                if (ui.dicMDesc.Count != 0)
                {
                    ucForm1.dicMultiLangDesc = new Dictionary<string, string>(ui.dicMDesc);
                }
                switch (ui.UpdType)
                {
                    case UPDTYPE.AP:
                        {
                            ucForm1.Name = string.Format("app_{0}", idx);
                            // Application rows try the numbered icon bundled for ApNum, and
                            // SetIcon2 handles the fallbacks.
                            ucForm1.SetIcon2(ui);
                            ucForm1.SetText(ui.name, ui.new_ver, ui.getDesc(), ui.readable_size);
                            break;
                        }
                    case UPDTYPE.DRIVER:
                        {
                            ucForm1.Name = string.Format("drv_{0}", idx);
                            // Driver icons come from the resc assembly by ApNum, so ApNum 7 gives
                            // Images/drv_icon/dt7.png; SetIcon switches to dt12.png if this Uri
                            // cannot be loaded.
                            ucForm1.SetIcon(new Uri(string.Format("pack://application:,,,/resc;component/Images/drv_icon/dt{0}.png", ui.ApNum)));
                            ucForm1.SetText(ui.name, ui.new_ver, ui.getDesc(), ui.readable_size);
                            break;
                        }
                    case UPDTYPE.THIRD_PARTY:
                        {
                            ucForm1.Name = string.Format("thi_{0}", idx);
                            // The lowercased name must match one of these fixed strings exactly;
                            // any other third-party name gets no SetIcon call, so the row keeps
                            // the image it was constructed with.
                            switch (ui.name.ToLower())
                            {
                                case "google chrome (r) a faster way to browse the web":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/gchrome.png"));
                                    break;
                                case "google drive":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/gdrive.png"));
                                    break;
                                case "norton internet security(nis)":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/nis.png"));
                                    break;
                                case "xtu":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/xtu.png"));
                                    break;
                                case "xsplit broadcaster":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/xsplit.png"));
                                    break;
                                case "cpuz":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/cpuz.png"));
                                    break;
                                case "wtfast(r) gamers private network":
                                    ucForm1.SetIcon(new Uri("pack://application:,,,/Images/third_party/wtfast.png"));
                                    break;
                            }
                            ucForm1.SetText(ui.name, ui.new_ver, ui.getDesc(), ui.readable_size);
                            break;
                        }
                    // Any other UpdType returns here without adding a row or subscribing to it.
                    default:
                        return;
                }
                // An iInstall of 1 pre-ticks the row; any other value leaves it as constructed.
                if (ui.iInstall == 1)
                {
                    ucForm1.IsSelected = true;
                }
                // The subscription lets NotifyItemSelected update select-all whenever this row's
                // checkbox is clicked.
                ucForm1.NotifySelectEvent += new EventHandler(this.NotifyItemSelected);
                this.sp_content.Children.Add(ucForm1);
                return;
            }
            // Only BIOS entries reach this point. The new version becomes the row's main text, and
            // that text is also what ucForm2.ItemName returns.
            ucForm2 ucForm2 = new ucForm2();
            ucForm2.Name = string.Format("bio_{0}", idx);
            ucForm2.SetText(ui.new_ver, ui.cur_ver, App.FlashSize, App.strInfo82);
            ucForm2.NotifySelectEvent += new EventHandler(this.NotifyItemSelected);
            this.sp_content.Children.Add(ucForm2);
        }

        /// <summary>
        /// Sets the header checkbox and applies the same state to the rows, for callers that change
        /// the selection in code.
        /// </summary>
        public void CheckedAllItem(bool bCheckAll = true)
        {
            this.chkbx_selectAll.IsChecked = bCheckAll;
            this.CheckAll(bCheckAll);
        }

        /// <summary>
        /// Pushes the header checkbox's current state down to the rows after the checkbox has been
        /// toggled.
        /// </summary>
        public void SelectAllItem()
        {
            if (this.chkbx_selectAll.IsChecked.Value)
            {
                this.CheckAll(true);
                return;
            }
            this.CheckAll(false);
        }

        /// <summary>
        /// For each ticked ucForm1 row, the first App.lstNeedUpd entry with the same name is set to
        /// WAIT_TO_UPDATE, its index is appended to App.lstUpdIdx and App.NumOfUpd goes up by one.
        /// iFlag gets one bit for each category that has a selection: Ap 1, Drv 4, Third 8, Ap2 16,
        /// Drv2 32, Third2 64. Bit 2 is set by GetSeletcedItem2. A bit is added only while it is
        /// clear, so starting from iFlag 0, two ticked driver rows leave it at 4, not 8.
        /// </summary>
        public void GetSeletcedItem(ref int iFlag)
        {
            for (int i = 0; i < this.sp_content.Children.Count; i++)
            {
                ucForm1 ucForm = this.sp_content.Children[i] as ucForm1;
                if (ucForm != null)
                {
                    if (ucForm.IsSelected)
                    {
                        for (int j = 0; j < App.lstNeedUpd.Count; j++)
                        {
                            UpdInfo updInfo = App.lstNeedUpd[j];
                            if (updInfo.name == ucForm.ItemName)
                            {
                                updInfo.UpdState = UPD_STATE.WAIT_TO_UPDATE;
                                updInfo.bUpdate = true;
                                App.lstUpdIdx.Add(j);
                                App.NumOfUpd++;
                                // The two application expanders also add one to App.selectAp for
                                // every selected row; iFlag++ sets bit 1 only because that bit was
                                // just checked clear.
                                if (base.Name == "expander_Ap")
                                {
                                    App.selectAp++;
                                    if ((iFlag & 1) == 0)
                                    {
                                        iFlag++;
                                    }
                                }
                                if (base.Name == "expander_Drv" && (iFlag & 4) == 0)
                                {
                                    iFlag += 4;
                                }
                                if (base.Name == "expander_Third" && (iFlag & 8) == 0)
                                {
                                    iFlag += 8;
                                }
                                if (base.Name == "expander_Ap2")
                                {
                                    App.selectAp++;
                                    if ((iFlag & 16) == 0)
                                    {
                                        iFlag += 16;
                                    }
                                }
                                if (base.Name == "expander_Drv2" && (iFlag & 32) == 0)
                                {
                                    iFlag += 32;
                                }
                                if (base.Name == "expander_Third2" && (iFlag & 64) == 0)
                                {
                                    iFlag += 64;
                                }
                                // Writes the changed entry back into slot j; the break stops the
                                // search at the first entry with a matching name.
                                App.lstNeedUpd[j] = updInfo;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The index of the App.lstNeedUpd entry that matches the BIOS row is stored in App.biosIdx
        /// whether or not the row is ticked. A ticked row appends that index to App.lstUpdIdx,
        /// counts toward App.NumOfUpd and sets bit 2 in iFlag. The entry's bUpdate is then made
        /// equal to the checkbox state. Matching compares UpdInfo.name with ucForm2.ItemName, which
        /// holds the version text that AddItem gave the row.
        /// </summary>
        public void GetSeletcedItem2(ref int iFlag)
        {
            for (int i = 0; i < this.sp_content.Children.Count; i++)
            {
                ucForm2 ucForm = this.sp_content.Children[i] as ucForm2;
                if (ucForm != null)
                {
                    for (int j = 0; j < App.lstNeedUpd.Count; j++)
                    {
                        UpdInfo updInfo = App.lstNeedUpd[j];
                        if (updInfo.name == ucForm.ItemName)
                        {
                            App.biosIdx = j;
                            if (ucForm.IsSelected)
                            {
                                App.lstUpdIdx.Add(j);
                                App.NumOfUpd++;
                                if ((iFlag & 2) == 0)
                                {
                                    iFlag += 2;
                                }
                            }
                            // When the value already matches, nothing needs writing back, so the
                            // search ends without touching the list.
                            if (updInfo.bUpdate == ucForm.IsSelected)
                            {
                                break;
                            }
                            updInfo.bUpdate = ucForm.IsSelected;
                            App.lstNeedUpd[j] = updInfo;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unticks select-all and removes every row so AddItem can fill the expander again.
        /// </summary>
        public void Clear()
        {
            this.chkbx_selectAll.IsChecked = false;
            if (this.sp_content.Children.Count > 0)
            {
                this.sp_content.Children.Clear();
            }
        }

        /// <summary>
        /// Any state that is not Visible, whether Hidden or Collapsed, becomes Visible.
        /// </summary>
        public void Show()
        {
            if (this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden, so the expander also gives up its space in the
        /// layout.
        /// </summary>
        public void Hide()
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Calls ChangLanguage on each ucForm1 row; the Bios expander is skipped because its
        /// ucForm2 row has no such method.
        /// </summary>
        public void ChangChildLanguage()
        {
            if (base.Name != "expander_Bios")
            {
                for (int i = 0; i < this.sp_content.Children.Count; i++)
                {
                    ucForm1 ucForm = this.sp_content.Children[i] as ucForm1;
                    if (ucForm != null)
                    {
                        ucForm.ChangLanguage();
                        this.sp_content.Children[i] = ucForm;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Sets the Install attribute on one child of the root Update element and saves the file in
        /// place. A child changes only if it is at position iSeq among all children and its Desp
        /// equals name. For example, iSeq 2 looks only at the third child; if that child's Desp
        /// differs, nothing changes but the file is still rewritten. Clearing XmlResolver stops the
        /// loader from fetching external resources that the document refers to.
        /// </summary>
        private void modifyXml(string xmlFile, string name, string value, int iSeq)
        {
            int childIdx = 0;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlFile);
            foreach (XmlElement xmlElement in xmlDocument.SelectSingleNode("Update").ChildNodes)
            {
                if (xmlElement.GetAttribute("Desp") == name && childIdx == iSeq)
                {
                    xmlElement.SetAttribute("Install", value);
                    break;
                }
                childIdx++;
            }
            xmlDocument.Save(xmlFile);
        }

        /// <summary>
        /// Sets every ucForm1 row to bCheck and touches only rows whose state differs. The Bios
        /// expander instead takes its first child as a ucForm2 and does nothing if that child is of
        /// another type.
        /// </summary>
        private void CheckAll(bool bCheck)
        {
            if (base.Name != "expander_Bios")
            {
                for (int i = 0; i < this.sp_content.Children.Count; i++)
                {
                    ucForm1 ucForm = this.sp_content.Children[i] as ucForm1;
                    if (ucForm != null)
                    {
                        if (ucForm.IsSelected != bCheck)
                        {
                            ucForm.IsSelected = bCheck;
                            this.sp_content.Children[i] = ucForm;
                        }
                    }
                }
                return;
            }
            ucForm2 ucForm2 = this.sp_content.Children[0] as ucForm2;
            if (ucForm2 == null)
            {
                return;
            }
            if (ucForm2.IsSelected != bCheck)
            {
                ucForm2.IsSelected = bCheck;
                this.sp_content.Children[0] = ucForm2;
            }
        }

        /// <summary>
        /// Forwards to NotifySelectAllEvent with this expander as sender, and skips the call when
        /// there are no subscribers.
        /// </summary>
        private void NotifySelectAll(object sender, EventArgs e)
        {
            if (this.NotifySelectAllEvent != null)
            {
                this.NotifySelectAllEvent(this, e);
            }
        }

        /// <summary>
        /// Runs whenever a row reports a click and keeps the header checkbox consistent with the
        /// rows. Outside the Bios expander, ticking a row ticks select-all once every row is
        /// ticked, and unticking any row unticks select-all. If the row's lowercased name contains
        /// "nis", App.iInstNT is set and the same 1 or 0 is stored in the InstNT DWord registry
        /// value through App.SetRegValue.
        /// </summary>
        private void NotifyItemSelected(object sender, EventArgs e)
        {
            if (base.Name != "expander_Bios")
            {
                ucForm1 ucForm = sender as ucForm1;
                if (ucForm == null)
                {
                    return;
                }
                if (ucForm.IsSelected)
                {
                    // Assumes every row is ticked until one proves otherwise; the first unticked
                    // row ends the scan.
                    bool bAllSelected = true;
                    for (int i = 0; i < this.sp_content.Children.Count; i++)
                    {
                        ucForm1 row = this.sp_content.Children[i] as ucForm1;
                        // A child that is not a ucForm1 ends the handler here, so the nis flag and
                        // NotifyChildSelectedEvent are skipped too.
                        if (row == null)
                        {
                            return;
                        }
                        if (!row.IsSelected)
                        {
                            bAllSelected = false;
                            break;
                        }
                    }
                    if (bAllSelected)
                    {
                        if (!this.chkbx_selectAll.IsChecked.Value)
                        {
                            this.chkbx_selectAll.IsChecked = true;
                        }
                    }
                    if (ucForm.ItemName.ToLower().Contains("nis"))
                    {
                        App.iInstNT = 1;
                        App.SetRegValue("InstNT", 1, RegistryValueKind.DWord);
                    }
                    // Only the ticking path raises NotifyChildSelectedEvent, and it does so after
                    // the nis flag is stored.
                    if (this.NotifyChildSelectedEvent != null)
                    {
                        this.NotifyChildSelectedEvent(this, e);
                        return;
                    }
                }
                else
                {
                    // A single unticked row is enough to untick select-all.
                    if (this.chkbx_selectAll.IsChecked.Value)
                    {
                        this.chkbx_selectAll.IsChecked = false;
                    }
                    if (ucForm.ItemName.ToLower().Contains("nis"))
                    {
                        App.iInstNT = 0;
                        App.SetRegValue("InstNT", 0, RegistryValueKind.DWord);
                        return;
                    }
                }
            }
            else
            {
                // On the Bios expander, select-all simply mirrors the state of the clicked ucForm2
                // row.
                ucForm2 ucForm3 = sender as ucForm2;
                if (ucForm3 == null)
                {
                    return;
                }
                this.chkbx_selectAll.IsChecked = ucForm3.IsSelected;
            }
        }
    }
}
