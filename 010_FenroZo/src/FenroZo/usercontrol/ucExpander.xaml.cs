/*
 * Holds one collapsible group of update rows and keeps the selection in step between the rows, a
 * select-all box and App state. AddItem fills the panel with ucForm1 rows for AP, driver and
 * third-party entries, or with a ucForm2 row for BIOS. Row ticks flow up to select-all through
 * NotifyItemSelected, and select-all pushes down through SelectAllItem and CheckAll.
 * GetSeletcedItem and GetSeletcedItem2 then copy the ticks into App.lstNeedUpd and its counters.
 * Several steps branch on the control's Name: expander_Ap, expander_Drv, expander_Third or
 * expander_Bios.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// ucExpander.xaml 的互動邏輯
    /// </summary>
   
    public partial class ucExpander : UserControl
    {
        /// <summary>
        /// Raised by NotifySelectAll with this control as sender, passing on the incoming event
        /// arguments.
        /// </summary>
        public EventHandler NotifySelectAllEvent;

        public string ExpanderTitle
        {
            set { this.txb_Title.Text = value; }
            get { return this.txb_Title.Text; }
        }

        public ucExpander()
        {
            InitializeComponent();
        }

        public void Expand(bool bExpand)
        {
            if (bExpand)
                this.expPanel.IsExpanded = true;
            else
                this.expPanel.IsExpanded = false;
        }

        /// <summary>
        /// Builds one row for an update entry and appends it to the panel, so panel order follows
        /// call order. Rows are named by a type prefix and idx, so idx 3 of an AP entry gives
        /// app_3. BIOS entries get a ucForm2 showing the flash size and a fixed label instead of a
        /// download size, and they are not pre-ticked from bUpdate. Unknown types add nothing.
        /// </summary>
        public void AddItem(int idx, UpdInfo ui)
        {
            string sSize;
            if (ui.UpdType == UPDTYPE.BIOS)
            {
                ucForm2 ucb = new ucForm2();
                ucb.Name = string.Format("bio_{0}", idx);
                ucb.SetText(ui.new_ver, ui.cur_ver, App.FlashSize, App.strInfo82);
                ucb.NotifySelectEvent += this.NotifyItemSelected;
                this.sp_content.Children.Add(ucb);
                return;
            }
            ucForm1 uc = new ucForm1();
            switch(ui.UpdType)
            {
                case UPDTYPE.AP:
                    uc.Name = string.Format("app_{0}", idx);
                    uc.SetIcon2(ui);
                    // Only AP rows format the raw size here; driver and third-party rows use the
                    // entry's ready-made readable_size.
                    sSize = App.expFunc.GetSizeReadable(ui.size);
                    uc.SetText(ui.name, ui.new_ver, ui.getDesc(), sSize);
                    break;
                case UPDTYPE.DRIVER:
                    uc.Name = string.Format("drv_{0}", idx);
                    // The icon file is chosen by ApNum, so ApNum 5 loads drv_icon/dt5.png.
                    // Third-party rows get no icon.
                    uc.SetIcon(new Uri(string.Format(@"pack://application:,,,/resc;component/Images/drv_icon/dt{0}.png", ui.ApNum)));
                    uc.SetText(ui.name, ui.new_ver, ui.getDesc(), ui.readable_size);
                    break;
                case UPDTYPE.THIRD_PARTY:
                    uc.Name = string.Format("thi_{0}", idx);
                    uc.SetText(ui.name, ui.new_ver, ui.getDesc(), ui.readable_size);
                    break;
                case UPDTYPE.BIOS:
                    return;
                default:
                    return;
            }
            // An entry flagged for install starts ticked, so closing without a change writes its
            // flag back as it was.
            if (ui.bUpdate)
                uc.IsSelected = true;
            uc.NotifySelectEvent += this.NotifyItemSelected;
            this.sp_content.Children.Add(uc);
        }

        public void SelectAllItem()
        {
            // IsChecked.Value needs the box to hold true or false, not the indeterminate null
            // state.
            bool bCheck = chkbx_selectAll.IsChecked.Value;
            if (bCheck)
                CheckAll(true);
            else
                CheckAll(false);
        }

        /// <summary>
        /// Reads the ticks of ucForm1 rows back into App state. Each row is matched to the first
        /// App.lstNeedUpd entry whose name equals its ItemName, and rows with no match are skipped.
        /// bNeed is only ever raised to true, so the caller's starting value survives when nothing
        /// is ticked. Ticked indices are appended to App.lstUpdIdx and counted in App.NumOfUpd, so
        /// both accumulate across calls and groups.
        /// </summary>
        public void GetSeletcedItem(ref bool bNeed)
        {
            for (int i = 0; i < this.sp_content.Children.Count; i++)
            {
                ucForm1 uf = this.sp_content.Children[i] as ucForm1;
                if (uf != null)
                {
                    for (int j = 0; j < App.lstNeedUpd.Count; j++)
                    {
                        UpdInfo ui = App.lstNeedUpd[j];
                        if (ui.name == uf.ItemName)
                        {
                            if (uf.IsSelected)
                            {
                                if (!bNeed)
                                    bNeed = true;
                            }
                            if (uf.IsSelected)
                            {
                                App.lstUpdIdx.Add(j);
                                App.NumOfUpd++;
                                if (this.Name == "expander_Ap")
                                    App.selectAp++;
                            }
                            // The XML entry is located by both description and panel position
                            // i, so the file's child order must match the order items were
                            // added. Ticked and unticked entries are both written back.
                            if (this.Name == "expander_Drv")
                                modifyXml(App.XmlDrvUpdInfo, ui.name, (uf.IsSelected) ? "1" : "0", i);
                            if (this.Name == "expander_Third")
                                modifyXml(App.XmlThirdUpdInfo, ui.name, (uf.IsSelected) ? "1" : "0", i);
                            // bUpdate is rewritten only when the tick differs from it, and the
                            // changed entry is then stored back at index j of the list.
                            if (ui.bUpdate == uf.IsSelected)
                                break;
                            ui.bUpdate = uf.IsSelected;
                            App.lstNeedUpd[j] = ui;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same read-back for ucForm2 rows, that is the BIOS entry, but writes no XML and
        /// leaves selectAp alone. App.biosIdx is set to the matched index whether or not the row is
        /// ticked.
        /// </summary>
        public void GetSeletcedItem2(ref bool bNeed)
        {
            for (int i = 0; i < this.sp_content.Children.Count; i++)
            {
                ucForm2 uf = this.sp_content.Children[i] as ucForm2;
                if (uf != null)
                {
                    for (int j = 0; j < App.lstNeedUpd.Count; j++)
                    {
                        UpdInfo ui = App.lstNeedUpd[j];
                        if (ui.name == uf.ItemName)
                        {
                            App.biosIdx = j;
                            if (uf.IsSelected)
                            {
                                if (!bNeed)
                                    bNeed = true;
                            }
                            if (uf.IsSelected)
                            {
                                App.lstUpdIdx.Add(j);
                                App.NumOfUpd++;
                            }
                            if (ui.bUpdate == uf.IsSelected)
                                break;
                            ui.bUpdate = uf.IsSelected;
                            App.lstNeedUpd[j] = ui;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unticks select-all and drops all rows, so AddItem can refill the group from scratch.
        /// </summary>
        public void Clear()
        {
            this.chkbx_selectAll.IsChecked = false;
            if (this.sp_content.Children.Count > 0)
                this.sp_content.Children.Clear();
        }

        public void Show()
        {
            if (this.Visibility != System.Windows.Visibility.Visible)
                this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapsed removes the group from layout. A group that is already Hidden or Collapsed is
        /// left as it is.
        /// </summary>
        public void Hide()
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
                this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the file and walks the children of the root Update element, counting their
        /// position. It sets Install on the child whose Desp equals name and that sits at position
        /// iSeq, so iSeq 2 only considers the third child. The file is saved even when no child
        /// matches, and each call loads and saves the whole file once.
        /// </summary>
        private void modifyXml(string xmlFile, string name, string value, int iSeq)
        {
            XmlElement ele;
            int i = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFile);
            XmlNodeList list = doc.SelectSingleNode("Update").ChildNodes;
            foreach (XmlNode node in list)
            {
                ele = (XmlElement)node;
                if( (ele.GetAttribute("Desp") == name) && (i == iSeq) )
                {
                    ele.SetAttribute("Install", value);
                    break;
                }
                i++;
            }
            doc.Save(xmlFile);
        }

        /// <summary>
        /// Sets every row to bCheck, touching only rows whose state differs. In the BIOS group, its
        /// single ucForm2 row is expected at position 0.
        /// </summary>
        private void CheckAll(bool bCheck)
        {
            if(this.Name != "expander_Bios")
            {
                for (int i = 0; i < this.sp_content.Children.Count; i++)
                {
                    ucForm1 uf = this.sp_content.Children[i] as ucForm1;
                    if (uf != null)
                    {
                        if (uf.IsSelected != bCheck)
                        {
                            uf.IsSelected = bCheck;
                            this.sp_content.Children[i] = uf; //To trigger UI re-draw
                        }
                    }
                }
            }
            else
            {
                ucForm2 uf = this.sp_content.Children[0] as ucForm2;
                if (uf == null)
                    return;
                if (uf.IsSelected != bCheck)
                {
                    uf.IsSelected = bCheck;
                    this.sp_content.Children[0] = uf; //To trigger UI re-draw
                }
            }
        }

        private void NotifySelectAll(object sender, EventArgs e)
        {
            if (NotifySelectAllEvent != null)
                NotifySelectAllEvent(this, e);
        }

        /// <summary>
        /// Keeps select-all consistent after one row changes. A tick sets select-all only if a scan
        /// finds every row ticked, for example when ticking the last of three rows; the scan stops
        /// with no change at the first child that is not a ucForm1. An untick always clears
        /// select-all. In the BIOS group, select-all simply mirrors the one row.
        /// </summary>
        private void NotifyItemSelected(object sender, EventArgs e)
        {
            if(this.Name != "expander_Bios")
            {
                ucForm1 uf = sender as ucForm1;
                if (uf == null)
                    return;
                //Set Main Check-Box according to this.sp_content sub-items' statie
                if (uf.IsSelected)
                {
                    bool bAllSelected = true;
                    for (int i = 0; i < this.sp_content.Children.Count; i++)
                    {
                        ucForm1 uf_x = this.sp_content.Children[i] as ucForm1;
                        if (uf_x == null)
                            return;
                        if (!uf_x.IsSelected)
                        {
                            bAllSelected = false;
                            break;
                        }
                    }
                    if (bAllSelected)
                    {
                        if (chkbx_selectAll.IsChecked != true)
                            chkbx_selectAll.IsChecked = true;
                    }
                }
                else
                {
                    if (chkbx_selectAll.IsChecked == true)
                        chkbx_selectAll.IsChecked = false;
                }
            }
            else
            {
                ucForm2 uf = sender as ucForm2;
                if (uf == null)
                    return;
                this.chkbx_selectAll.IsChecked = uf.IsSelected;
            }
        }
    }
}
