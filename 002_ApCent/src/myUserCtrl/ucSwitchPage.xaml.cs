/*
 * Pager with left and right arrows. The owner sets PageCount and CurPage, a zero-based index. Each
 * arrow click moves CurPage by one within 0 to PageCount-1 and raises SwitchPageNotify with iPage
 * set to -1 or +1, a relative step rather than a page number. An arrow is hidden when CurPage
 * reaches its end. The left arrow starts hidden because the control assumes page 0.
 */
namespace ApCent.myUserCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ucSwitchPage : System.Windows.Controls.UserControl {

		public event EventHandler<SwitchPageNotifydEventArgs> SwitchPageNotify;

        public int PageCount { get; set; }

        public int CurPage { get; set; }
                

        public ucSwitchPage() {
			this.InitializeComponent();
			this.btnLeft.Visibility = Visibility.Hidden;
		}


        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

		protected virtual void OnPageSwitchNotify(SwitchPageNotifydEventArgs e)
		{
			EventHandler<SwitchPageNotifydEventArgs> handler = SwitchPageNotify;
			
			if (handler != null)
			{
				handler(this, e);
			}
		}


		private void btn_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn == null)
			{
				return;
			}

			var args = new SwitchPageNotifydEventArgs();

			if (btn.Name == "btnLeft")
			{
				// Example: with CurPage 1, it becomes 0, the event carries -1, and the check below
				// then hides the left arrow.
				if ((CurPage - 1) >= 0)
                {
					this.CurPage = this.CurPage - 1;
					args.iPage = -1;
					this.btnRight.Visibility = Visibility.Visible;
					this.OnPageSwitchNotify(args);
				}
				if (this.CurPage == 0 && (this.btnLeft.Visibility == Visibility.Visible))
				{
					this.btnLeft.Visibility = Visibility.Hidden;
					if (this.btnRight.Visibility == Visibility.Hidden)
                    {
						this.btnRight.Visibility = Visibility.Visible;
					}
				}
			}
			else //go right
			{
				// Any button not named btnLeft is treated as the right arrow. Example: with
				// PageCount 3 and CurPage 1, it becomes 2, the event carries +1, and the right
				// arrow is hidden because 2 equals PageCount-1.
				if ((this.CurPage + 1) < this.PageCount)
				{
					this.CurPage = this.CurPage + 1;
					args.iPage = 1;
					this.btnLeft.Visibility = Visibility.Visible;
					this.OnPageSwitchNotify(args);
				}
				if (this.CurPage == (this.PageCount - 1) && (this.btnRight.Visibility == Visibility.Visible))
				{
					this.btnRight.Visibility = Visibility.Hidden;
					// After the right arrow is hidden, this makes sure the left arrow is showing.
					if (this.btnLeft.Visibility == Visibility.Hidden)
					{
						this.btnLeft.Visibility = Visibility.Visible;
					}
				}
			}
		}
    }

    public class SwitchPageNotifydEventArgs : EventArgs {

		/// <summary>
		/// The step direction, -1 or +1. The default 0 is never sent by this control.
		/// </summary>
		public int iPage { get; set; }
    }
}
