/*
 * A selectable list row that shows a new version, the current version, a size and a warning text,
 * and forwards checkbox clicks through NotifySelectEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// ucForm2.xaml 的交互逻辑
    /// </summary>
    public partial class ucForm2 : UserControl
    {
        public bool IsSelected
        {
            get
            {
                return chkbx_bios_select.IsChecked.Value;
            }
            set
            {
                if (value != chkbx_bios_select.IsChecked.Value)
                {
                    chkbx_bios_select.IsChecked = value;
                }
            }
        }

        public string ItemName
        {
            get
            {
                // The name is kept in the label itself, so after SetText it returns the NewVer
                // argument.
                return (string)labText1.Content;
            }
            set
            {
                labText1.Content = value;
            }
        }

        public EventHandler NotifySelectEvent = null;

        public ucForm2()
        {
            InitializeComponent();

            // The warning line is made visible only when App.iRebootImmediate is 1; otherwise its
            // visibility is left as declared.
            if (App.iRebootImmediate == 1)
            {
                txb_Warning.Visibility = Visibility.Visible;
            }
        }

        public void SetText(string NewVer, string CurVer, string itemSize,string warningStr)
        {
            labText1.Content = NewVer;
            txb_Text2.Text = App.strInfo81 + ": " + CurVer;
            txb_ItmSize.Text = App.strInfo79 + ": " + itemSize;
            txb_Warning.Text = warningStr;
        }

        /// <summary>
        /// As in the other rows, this control is passed on as the sender.
        /// </summary>
        private void Chkbx_Click(object sender, EventArgs e)
        {
            if (NotifySelectEvent != null)
            {
                NotifySelectEvent(this, e);
            }
        }
    }
}
