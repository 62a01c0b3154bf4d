/*
 * Represents a launch button for another application, showing a name, tooltip and icon and keeping
 * the command to run. When built to open a folder, the constructor looks under the user's profile
 * area for a folder whose path contains "google" and keeps it. If none is found, the button falls
 * back to plain launching. Launch then opens that folder in Explorer or runs the stored command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.IO;
using System.Drawing.Imaging;

namespace ApCent.myUserCtrl
{
    /// <summary>
    /// ThirPartBtn.xaml 的互動邏輯
    /// </summary>
    public partial class ThirPartBtn : UserControl
    {
        /// <summary>
        /// Registering ToolTipText as a dependency property lets XAML bind the tooltip to it; the
        /// constructor sets it to the name.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty =
                       DependencyProperty.Register("ToolTipText",
                       typeof(string), typeof(ThirPartBtn));

        public string ToolTipText
        {
            get { return GetValue(ToolTipTextProperty) as string; }
            set { SetValue(ToolTipTextProperty, value); }
        }

        private bool bOpenFolder;

        private string engName = "";

        private string cmd = "";
        private string google_drive_path = "";

        public ThirPartBtn()
        {
            InitializeComponent();
        }
        public ThirPartBtn(bool _bOpen, string _name, string _cmd, System.Windows.Media.ImageSource _ico)
        {
            this.InitializeComponent();
            bOpenFolder = _bOpen;
            txb_tpName.Text = engName = _name;
            ToolTipText = _name;
            cmd = _cmd;
            img_tpApp.Source = _ico;

            if (bOpenFolder == true)
            {
                bool bGoogleDrive = false;
                // Takes the parent of the roaming application-data folder. On Windows versions
                // with major number 6 or higher one more level up is taken, for example from
                // ...\AppData\Roaming to ...\AppData and then to the folder above it.
                string sPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
                //意思：http://stackoverflow.com/questions/4051349/how-to-get-exact-windows-version-e-g-windows-7-windows-xp-ostype-in-c-sharp
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    sPath = Directory.GetParent(sPath).ToString();
                }

                foreach (string sDir in Directory.GetDirectories(sPath))
                {
                    // The match is case-insensitive and made on the whole path, and the first
                    // matching directory in enumeration order wins.
                    if (sDir.ToLower().Contains("google"))
                    {
                        google_drive_path = sDir;
                        bGoogleDrive = true;
                        break;
                    }
                }

                // Without a matching folder, Launch treats this button as a plain command.
                if (bGoogleDrive == false) bOpenFolder = false;

            }
        }

        /// <summary>
        /// 執行安裝執行檔
        /// </summary>
        public void Launch()
        {
            if (bOpenFolder)
            {
                // A non-zero result from opening the folder falls back to running the stored
                // command; either way the method returns here.
                if (App.LaunchApp("explorer.exe", google_drive_path) != 0)
                {
                    //嘗試傳統方法
                    App.LaunchApp(cmd);
                }
                return;
            }

            //省略否則
            App.LaunchApp(cmd);
        }
    }
}
