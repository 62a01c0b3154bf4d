/*
 * Shows one update item as a row: its name, an icon picked by update type, and a status area that
 * changes with the update's progress. Assigning Form3State runs SetFormState, which sets which
 * elements are visible (cancel border, update button, waiting indicator, progress bar) and picks a
 * status string. While downloading, the owner calls SetProgress to show the percentage and byte
 * counts. Clicking the update button, or pressing and then releasing the mouse on the cancel
 * border, raises NotifyActionEvent. Its ucForm3NotifydEventArgs carry the item name, ufIdx and
 * NdIdx, and bCancel says which action it was.
 */
namespace ApCent.myUserCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public partial class ucForm3 : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Backing field for Form3State. It holds the enum's default value until the first
        /// assignment.
        /// </summary>
        private UpdateState m_form3state;
        
        private string m_itemName = "";
        
        /// <summary>
        /// Set by a left press on the cancel border. The release handler raises a cancel only while
        /// this is true, so a release with no press on the border before it raises nothing.
        /// </summary>
        private bool bCancelDLBtnDown = false;
        
		public event EventHandler<ucForm3NotifydEventArgs> NotifyActionEvent;

        public string ItemName {
			get { return this.m_itemName; }
			set { this.m_itemName = value; }
        }

        /// <summary>
        /// Copied from ui.ListIdx in the UpdInfo constructor and read-only outside the class. The
        /// parameterless constructor leaves it at 0.
        /// </summary>
        public int ufIdx { get; private set; }

		/// <summary>
		/// Set by the owner and passed back unchanged in every notification.
		/// </summary>
		public int NdIdx { get; set; }

		public UpdateState Form3State
		{
			get { return this.m_form3state; }
			set
			{
				// Assigning the current state again does nothing. For example, setting Downloading
				// a second time does not reset the progress bar to 0.
				if (value != this.m_form3state)
				{
					this.m_form3state = value;
					this.SetFormState();
				}
            }
		}

		public ucForm3() {
			this.InitializeComponent();
        }
        
        public ucForm3(UpdInfo ui) {
			this.InitializeComponent();

			// The name goes to both the backing field and the visible text block, so ItemName and
			// the display start out equal.
			this.m_itemName = this.txb_DisplayName.Text = ui.name;
			this.txb_DL_state.Text = App.strInfo153;
			this.ufIdx = ui.ListIdx;
			// Applies the layout for the field's default state, because Form3State has not been
			// assigned yet.
			this.SetFormState();

			// AP items use the SetIcon2 fallback chain. DRIVER items build a pack URI from ApNum,
			// so ApNum 5 gives dt5.png. THIRD_PARTY items match on the lowercased name. Any other
			// type, or an unmatched name, keeps the icon set in XAML.
			switch (ui.UpdType)
			{
				case UPDTYPE.AP:
					this.SetIcon2(ui);
					break;

				case UPDTYPE.DRIVER:
					this.SetIcon(new Uri(String.Format("pack://application:,,,/resc;component/Images/drv_icon/dt{0}.png", ui.ApNum)));
					break;

				case UPDTYPE.THIRD_PARTY:
					switch (ui.name.ToLower())
					{
						case "google chrome (r) a faster way to browse the web":
							this.SetIcon(new Uri("pack://application:,,,/Images/third_party/gchrome.png"));
							break;

						case "google drive":
							this.SetIcon(new Uri("pack://application:,,,/Images/third_party/gdrive.png"));
							break;

						case "norton internet security (nis)": 
							this.SetIcon(new Uri("pack://application:,,,/Images/third_party/nis.png"));
							break;

						case "intel(r) extreme tuning utility": 
							this.SetIcon(new Uri("pack://application:,,,/Images/third_party/xtu.png"));
							break;
					}
					break;
			}
		}

        /// <summary>
        /// If creating the BitmapImage from the URI throws, the fixed default icon is shown
        /// instead.
        /// </summary>
        public void SetIcon(Uri uri) {
			try
			{
				this.Img_app_ico.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
            }
			catch (Exception)
			{
				this.Img_app_ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
			}
        }

        /// <summary>
        /// Tries three sources in order: the embedded apico{ApNum}.png, then the URI string in
        /// ui._icon, then the fixed default icon.
        /// </summary>
        public void SetIcon2(UpdInfo ui) {
			var fFlag = true;

			var image = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                image.BeginInit();
                // OnLoad makes EndInit read the image at once, so a missing resource throws inside
                // this try rather than later during rendering.
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(String.Format("pack://application:,,,/resc;component/Images/apico/apico{0}.png", ui.ApNum));
                image.EndInit();
                this.Img_app_ico.Source = image;
			}
            catch (Exception)
            {
                fFlag = false;
			}

			if (!fFlag)
			{
				try
				{
					// new Uri throws when _icon is null or not an absolute URI, and that exception
					// falls through to the default icon.
					this.Img_app_ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(ui._icon));
				}
				catch (Exception)
				{
					this.Img_app_ico.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
				}
			}
        }

		/// <summary>
		/// Shows the progress bar if it is hidden and writes "received/total percent%", with both
		/// sizes formatted by GetSizeReadable. iPercentage is used as given, with no clamping.
		/// </summary>
		public void SetProgress(int iPercentage, Int64 lReceiveBytes, Int64 lTotalSize)
		{
			if (this.spkProgressbar.Visibility != Visibility.Visible)
			{
				this.spkProgressbar.Visibility = Visibility.Visible;
			}
			this.spkProgressbar.Progress = (Double)iPercentage;

			this.txb_DL_state.Text = String.Format("{0}/{1} {2}%", App.expFunc.GetSizeReadable(lReceiveBytes), App.expFunc.GetSizeReadable(lTotalSize), iPercentage);
		}

        private void SetFormState() {
			switch (m_form3state)
			{
				case UpdateState.WaitForDownload:
					this.CancelDLBtnBorder.Visibility = Visibility.Visible;
					this.btn_Update.Visibility = Visibility.Hidden;
					
					if (this.spkWaiting.Visibility == Visibility.Hidden)
                    {
						this.spkWaiting.Visibility = Visibility.Visible;
                    }
					if (this.spkProgressbar.Visibility == Visibility.Visible)
					{
						this.spkProgressbar.Visibility = Visibility.Hidden;
					}
					this.txb_DL_state.Visibility = Visibility.Visible;
					this.txb_DL_state.Text = App.strInfo153;
					break;

				// Only the text changes here. Visibility stays as the previous state left it.
				case UpdateState.DownloadStart:
					this.txb_DL_state.Text = App.strInfo151;
					break;

				case UpdateState.Downloading:
					// Resets the bar so a new download does not start from the last value
					// SetProgress wrote.
					this.spkProgressbar.Progress = 0D;

					this.spkWaiting.Visibility = Visibility.Hidden;
					this.spkProgressbar.Visibility = Visibility.Visible;
					break;

				case UpdateState.Installing:
					this.CancelDLBtnBorder.Visibility = Visibility.Hidden;

					this.spkProgressbar.Visibility = Visibility.Hidden;
					this.spkWaiting.Visibility = Visibility.Visible;
					this.txb_DL_state.Text = App.strInfo152;
					break;

				case UpdateState.UpdateDone:
					this.txb_DL_state.Text = App.strInfo65;
					break;

				// Hides every indicator and the cancel border but does not show the update button.
				case UpdateState.UpdateFail:
					this.CancelDLBtnBorder.Visibility = Visibility.Hidden;

					this.spkProgressbar.Visibility = Visibility.Hidden;
					this.spkWaiting.Visibility = Visibility.Hidden;
					this.txb_DL_state.Text = App.strInfo155;
					break;

				case UpdateState.DownloadFail:
					this.txb_DL_state.Text = App.strInfo154;
					break;

				// Collapses the whole control, so it takes no layout space. Its child elements are
				// left as they are.
				case UpdateState.FormCollapse:
					this.Visibility = Visibility.Collapsed;
					break;

				// Returns to the idle layout: only the update button is visible.
				case UpdateState.UserSuspend:
					this.txb_DL_state.Visibility = Visibility.Hidden;
					this.CancelDLBtnBorder.Visibility = Visibility.Hidden;
					this.btn_Update.Visibility = Visibility.Visible;
					this.spkWaiting.Visibility = Visibility.Hidden;
					this.spkProgressbar.Visibility = Visibility.Hidden;
					break;
			}
        }

		private Canvas GetVectCanvas2(String xkeyName)
		{
			// TryFindResource returns null when no resource has the key, so the callers check for
			// null before using the result.
			var c = ((Canvas)System.Windows.Application.Current.TryFindResource(xkeyName));
			return c;
		}

		private void border_MouseEnter(object sender, MouseEventArgs e)
		{
			var b = sender as Border;
			if (b == null)
            {
				return;
            }
			Canvas c = null;
			// The shared Canvas resource is drawn through a VisualBrush set as the border's
			// background. The leave handler swaps it back to the normal canvas.
			System.Windows.Media.VisualBrush vb = new System.Windows.Media.VisualBrush();

			if (b.Name == "CancelDLBtnBorder")
			{
				c = GetVectCanvas2("CloseHoverBtn");
				if (c != null)
				{
					vb.Visual = c;
					this.CancelDLBtnBorder.Background = vb;
				}
			}
		}

		private void border_MouseLeave(object sender, MouseEventArgs e)
		{
			var b = sender as Border;
			if (b == null)
			{
				return;
			}
			Canvas c = null;
			System.Windows.Media.VisualBrush vb = new System.Windows.Media.VisualBrush();

			if (b.Name == "CancelDLBtnBorder")
			{
				c = GetVectCanvas2("CloseNorBtn");
				if (c != null)
				{
					vb.Visual = c;
					this.CancelDLBtnBorder.Background = vb;
				}
			}
		}


		private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var b = sender as Border;
			if (b == null)
			{
				return;
			}

			if (b.Name == "CancelDLBtnBorder")
			{
				bCancelDLBtnDown = true;
			}

			// Marks the press handled for any Border sender, which stops it from bubbling to
			// parent elements.
			e.Handled = true;
		}

		private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var b = sender as Border;
			if (b == null)
			{
				return;
			}
			System.Windows.Media.VisualBrush vb = new System.Windows.Media.VisualBrush();

			if (b.Name == "CancelDLBtnBorder" && bCancelDLBtnDown)
			{
				// Sends bCancel true, then restores the update button. It does not touch the
				// progress or waiting elements, which stay as the current state set them.
				var args = new ucForm3NotifydEventArgs(this.m_itemName, this.ufIdx, this.NdIdx);
				args.bCancel = true;
				this.OnUcForm3Notify(args);

				bCancelDLBtnDown = false;
				this.CancelDLBtnBorder.Visibility = Visibility.Hidden;
				this.btn_Update.Visibility = Visibility.Visible;
			}
		}

		protected virtual void OnUcForm3Notify(ucForm3NotifydEventArgs e)
        {
			// Copying the delegate to a local keeps a concurrent unsubscribe from turning it null
			// between the check and the call.
			EventHandler<ucForm3NotifydEventArgs> handler = NotifyActionEvent;

            if (handler != null)
            {
				handler(this, e);
			}
        }

		private void btn_Click_Handler(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn == null)
            {
				return;
            }

			var args = new ucForm3NotifydEventArgs(this.m_itemName, this.ufIdx, this.NdIdx);
			args.bCancel = false;
			// The two visibility changes after this call run once the handlers return, so they
			// override any layout a handler set synchronously through Form3State.
			this.OnUcForm3Notify(args);

			this.CancelDLBtnBorder.Visibility = Visibility.Visible;
			this.btn_Update.Visibility = Visibility.Hidden;
        }
    }

    public class ucForm3NotifydEventArgs : EventArgs {

		/// <summary>
		/// Both indexes are set only by the constructor. szItem and bCancel can still be changed
		/// afterwards.
		/// </summary>
		public int uFIdx { get; private set; }

		public int iNdIdx { get; private set; }

		public string szItem { get; set; }

		public bool bCancel { get; set; }

		public ucForm3NotifydEventArgs(string itName, int idx, int idx2)
		{
			this.uFIdx = idx;
			this.iNdIdx = idx2;
			this.szItem = itName;
			this.bCancel = false;
		}
    }
}
