/*
 * Tab button whose background is a vector Canvas resource chosen by tabType and by whether it is
 * highlighted. The text is black when highlighted and white otherwise. bIsSelected and bDisable
 * both go through SetHoverState, which sets the text colour and calls SetBackgroundPic.
 * bShowNumCircle shows or hides the number badge, and SetNumText passes a value to it.
 */
namespace ApCent.myUserCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    
    public partial class ucTabBtn : System.Windows.Controls.UserControl {

		bool _is_selected = false;
		bool _disabled = false;
		bool _show_num_circle = false;

		/// <summary>
		/// Registered as a dependency property so XAML can bind or style the tooltip text.
		/// </summary>
		public static readonly DependencyProperty ToolTipTextProperty =
			DependencyProperty.Register("ToolTipText", typeof(String), typeof(ucTabBtn));

		public String ToolTipText
		{
			set { this.SetValue(ToolTipTextProperty, value); }
			get { return this.GetValue(ToolTipTextProperty) as string; }
		}

		public int tabType { get; set; }

		public bool bIsSelected
		{
			get { return this._is_selected; }
			set
			{
				// Only a real change repaints. Selecting an already selected tab does nothing.
				if (this._is_selected != value)
                {
					this._is_selected = value;
					this.SetHoverState(this._is_selected);
				}
			}
		}

		public bool bDisable
		{
			get { return this._disabled; }
			set
			{
				if (this._disabled != value)
				{
					this._disabled = value;
					// Every change of the flag, in either direction, repaints the tab as not
					// highlighted. Enabling it again does not restore a selection.
					this.SetHoverState(false);

					if (this._disabled)
					{
						// Writes the field directly, so no second repaint happens, and a later
						// bIsSelected = true counts as a change and highlights the tab.
						_is_selected = false;
                    }
				}
			}
		}

		public bool bShowNumCircle
		{
			get { return this._show_num_circle; }
			set
			{
				if (this._show_num_circle != value)
				{
					this._show_num_circle = value;
					this.ShowNumCircle();
				}
			}
		}
        
        /// <summary>
        /// UcTabBtn
        /// </summary>
        public ucTabBtn() {
            this.InitializeComponent();
        }

		private void tabgrid_Loaded(object sender, RoutedEventArgs e)
		{
			// A tab that is already selected keeps the highlight its setter applied. Only
			// unselected tabs get the normal background at load.
			if (bIsSelected == false)
			{
				this.SetBackgroundPic(false);
			}
		}

		public void SetHoverState(Boolean bHover) 
		{
			if (bHover)
			{
				this.txb_text.Foreground = new SolidColorBrush(Colors.Black);
			}
			else
			{
				this.txb_text.Foreground = new SolidColorBrush(Colors.White);
			}

			this.SetBackgroundPic(bHover);
		}

		public void SetNumText(String num)
		{
			this.numCircle1.SetNumber(num);
		}

		private void SetBackgroundPic(Boolean bHover)
		{
			Canvas c = null;

			// tabType 0 to 4 each choose a pair of resource keys. For example, tabType 3 with
			// bHover true gives UpdateTabHoverBtn.
			switch (tabType)
			{
				case 0:	//G-Appst
					if (bHover)
					{
						c = System.Windows.Application.Current.Resources["GAppTabHoverBtn"] as Canvas;
					}
					else
                    {
						c = System.Windows.Application.Current.Resources["GAppTabNorBtn"] as Canvas;
					}
					break;

				case 1: //W-Setting
					if (bHover)
					{
						c = System.Windows.Application.Current.Resources["WSetTabHoverBtn"] as Canvas;
					}
					else
					{
						c = System.Windows.Application.Current.Resources["WSetTabNorBtn"] as Canvas;
					}
					break;

				case 2: //3rd
					if (bHover)
					{
						c = System.Windows.Application.Current.Resources["ThirdTabHoverBtn"] as Canvas;
					}
					else
                    {
						c = System.Windows.Application.Current.Resources["ThirdTabNorBtn"] as Canvas;
					}
					break;

				case 3: //Update
					if (bHover)
					{
						c = System.Windows.Application.Current.Resources["UpdateTabHoverBtn"] as Canvas;
					}
					else
					{
						c = System.Windows.Application.Current.Resources["UpdateTabNorBtn"] as Canvas;
					}
					break;

				case 4: //NotInst
					if (bHover)
					{
						c = System.Windows.Application.Current.Resources["NotInstTabHoverBtn"] as Canvas;
					}
					else
					{
						c = System.Windows.Application.Current.Resources["NotInstTabNorBtn"] as Canvas;
					}
					break;
			}

			// An unknown tabType, or a resource that is missing or not a Canvas, leaves the
			// current background unchanged.
			if (c == null)
            {
				return;
            }
			System.Windows.Media.VisualBrush vb = new System.Windows.Media.VisualBrush();
			vb.Visual = c;
			this.tabgrid.Background = vb;
		}

		private void ShowNumCircle()
		{
			if (this._show_num_circle)
			{
				this.numCircle1.Visibility = Visibility.Visible;
			}
			else
			{
				// Hidden, not Collapsed, so the badge keeps its layout space and the tab does not
				// shift.
				this.numCircle1.Visibility = Visibility.Hidden;
			}

			return;
		}

		private void SetDisableState()
        {

        }
    }
}
