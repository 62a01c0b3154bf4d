// Stand-in for the outside Home Cloud sign-in control Account_Control.Wpf_Acc_login, which 003_CldStnSrv
// shows on its Home Cloud page. The account service it signs in to is not rebuilt: this control only says
// so, takes the panel's skin colour, and switches to right-to-left for Arabic and Persian, from the same
// registry values the panel reads.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace Account_Control
{
    public class Wpf_Acc_login : UserControl
    {
        private static readonly uint[] iColor = { 0xff006eff, 0xffff6600, 0xff00c800, 0xffff0000 };
        private readonly TextBlock txt = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };

        public Wpf_Acc_login()
        {
            Content = txt;
        }

        public void Ini_Acc_Control()
        {
            txt.Text = "Home Cloud sign-in is not available on this machine.";
        }

        public void Set_Color()
        {
            int c = ReadAppCenter("Color") as int? ?? 0;
            uint v = iColor[(c < 0 || c > 3) ? 0 : c];
            txt.Foreground = new SolidColorBrush(Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v));
        }

        public void LoadLanguage()
        {
            string lang = ReadAppCenter("Lang") as string;
            FlowDirection = (lang == "ara" || lang == "per") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private static object ReadAppCenter(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Gigabyte\AppCenter"))
                return key == null ? null : key.GetValue(name);
        }
    }
}
