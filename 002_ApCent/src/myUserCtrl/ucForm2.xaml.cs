/*
 * Shows the BIOS update as a row with the new and current version, size, a warning text and a
 * checkbox, and reports clicks to ucExpander through NotifySelectEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ApCent.myUserCtrl
{
    public partial class ucForm2 : UserControl, IComponentConnector
    {
        public EventHandler NotifySelectEvent;

        public bool IsSelected
        {
            get
            {
                return this.chkbx_bios_select.IsChecked.Value;
            }
            set
            {
                if (value != this.chkbx_bios_select.IsChecked.Value)
                {
                    this.chkbx_bios_select.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Reads the label that SetText fills with the new version, so ItemName equals that version
        /// string.
        /// </summary>
        public string ItemName
        {
            get
            {
                return (string)this.labText1.Content;
            }
            set
            {
                this.labText1.Content = value;
            }
        }

        public ucForm2()
        {
            this.InitializeComponent();
            // When App.iRebootImmediate is 1, the warning text is visible from the start.
            if (App.iRebootImmediate == 1)
            {
                this.txb_Warning.Visibility = Visibility.Visible;
            }
        }

        public void SetText(string NewVer, string CurVer, string itemSize, string warningStr)
        {
            this.labText1.Content = NewVer;
            this.txb_Text2.Text = App.strInfo81 + ": " + CurVer;
            this.txb_ItmSize.Text = App.strInfo79 + ": " + itemSize;
            this.txb_Warning.Text = warningStr;
        }

        private void Chkbx_Click(object sender, EventArgs e)
        {
            if (this.NotifySelectEvent != null)
            {
                this.NotifySelectEvent(this, e);
            }
        }
    }
}
