/*
 * Button for one Windows settings entry. The constructor stores the English name, language id and
 * command, loads the icon, and sets a localized tooltip from App.GetMultiLangStr. For Portuguese
 * and Russian the name is kept to one trimmed line. ChangeLanguage repeats the localization after
 * a language switch. Launch opens the entry: three names have their own handling, and every other
 * entry runs Cmd through rundll32 or through the control executable.
 */
namespace ApCent.myUserCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class WSetBtn : System.Windows.Controls.UserControl {
        
        bool bUseRunDll32 = false;
        bool bSetTextTrimming = false;

        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(String), typeof(WSetBtn));

        public String ToolTipText
        {
            set { this.SetValue(ToolTipTextProperty, value); }
            get { return this.GetValue(ToolTipTextProperty) as string; }
        }

        /// <summary>
        /// Kept so that ChangeLanguage can look up the tooltip again.
        /// </summary>
        String engName = "";
        String Lid = "";
		String Cmd = "";

		public WSetBtn()
        {
            this.InitializeComponent();
        }

		public WSetBtn(String name, String lid, String png, String cmd, String use_rundll)
		{
			this.InitializeComponent();
			this.engName = name;
			this.Lid = lid;
            this.ToolTipText = App.GetMultiLangStr(lid, name);
            this.img_wsApp.Source = this.LoadImg(new Uri("pack://application:,,,/Images/wnd_setting/" + png));
			this.Cmd = cmd;
			// Only the exact string "1" turns on rundll32. Any other value, including null, uses
			// the control executable.
			if (use_rundll == "1")
			{
				bUseRunDll32 = true;
            }

			if (App.CurLangId == "por" || App.CurLangId == "rus")
			{
				bSetTextTrimming = true;
				txb_wsName.TextWrapping = TextWrapping.NoWrap;
				txb_wsName.TextTrimming = TextTrimming.WordEllipsis;
			}
		}

		public void ChangeLanguage()
        {
			if (App.CurLangId == "por" || App.CurLangId == "rus")
			{
				bSetTextTrimming = true;
				txb_wsName.TextWrapping = TextWrapping.NoWrap;
				txb_wsName.TextTrimming = TextTrimming.WordEllipsis;
			}
			else if (bSetTextTrimming)
			{
				bSetTextTrimming = false;
				txb_wsName.TextTrimming = TextTrimming.None;
				txb_wsName.TextWrapping = TextWrapping.Wrap;
			}

			this.ToolTipText = App.GetMultiLangStr(this.Lid, this.engName);
        }

		public void Launch()
		{
			// The comparisons are lowercase, so they ignore case. These names are checked before
			// the rundll flag and take priority over Cmd. The password window is modal, so this
			// call blocks until the user closes it.
			if (this.engName.ToLower() == "user account password")
			{
				var w = new ChgPasswdWnd();
				w.ShowDialog();
				return;
			}

			if (this.engName.ToLower() == "user accounts")
			{
				App.LaunchApp(App.netplwiz);
				return;
			}

			if (this.engName.ToLower() == "user account control setting")
			{
				App.LaunchApp(App.uacExe);
				return;
			}

			if (bUseRunDll32)
			{
				App.LaunchApp(App.rundll32, Cmd);
				return;
			}
			App.LaunchApp(App.ctrlExe, Cmd);
        }

		/// <summary>
		/// If creating the image throws, the error is logged and the error icon is returned, so the
		/// caller never gets null.
		/// </summary>
		private System.Windows.Media.Imaging.BitmapImage LoadImg(Uri uri)
        {
			System.Windows.Media.Imaging.BitmapImage bi = null;

            try
			{
				bi = new System.Windows.Media.Imaging.BitmapImage(uri);
			}
			catch (Exception excp)
            {
				App.eLog.wrLog("[ex212]: LoadImg() fail, " + excp.Message);
				bi = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/icon_Error.png"));
            }
			return bi;
        }
    }
}
