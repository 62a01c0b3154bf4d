/*
 * Row with a title and a checkbox. The title is stored in the text block and IsSelected reads and
 * writes the checkbox, so the control keeps no state of its own. A checkbox click is passed on
 * through NotifySelectEvent.
 */
namespace ApCent.myUserCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class WinUpdItem : System.Windows.Controls.UserControl {

		/// <summary>
		/// A public delegate field rather than an event, so outside code can also replace it or
		/// invoke it.
		/// </summary>
		public EventHandler NotifySelectEvent;


        /// <summary>
        /// WinUpdItem
        /// </summary>
        public WinUpdItem() {
			this.InitializeComponent();
        }

		public String WUItemTitle
        {
			set 
			{
				this.txb_Title.Text = value;
			}
			get
            {
				return this.txb_Title.Text;
            }
		}

		public Boolean IsSelected
        {
			set
            {
				// Setting IsChecked from code does not raise Click, so NotifySelectEvent fires
				// only for clicks by the user.
				if (value != this.chkbx_wuSelected.IsChecked)
                {
					this.chkbx_wuSelected.IsChecked = value;
                }
            }
			get
            {
				return (Boolean)this.chkbx_wuSelected.IsChecked;
            }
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
