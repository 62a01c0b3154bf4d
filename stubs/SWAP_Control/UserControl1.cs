// Stand-in for the outside WiFi HotSpot control SWAP_Control.UserControl1, which 003_CldStnSrv shows on its
// HotSpot page. Sharing the Internet connection over a WiFi hosted network is a device service and is not
// rebuilt: this control reports support when the machine has a WiFi adapter, says what it found, takes the
// panel's skin colour, and switches to right-to-left for Arabic and Persian, from the same registry values the
// panel reads.
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace SWAP_Control
{
    public class UserControl1 : UserControl
    {
        private static readonly uint[] iColor = { 0xff006eff, 0xffff6600, 0xff00c800, 0xffff0000 };
        private readonly TextBlock txt = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };

        public UserControl1()
        {
            Content = txt;
        }

        /// <summary>
        /// False when the machine has no WiFi adapter to share the connection through.
        /// </summary>
        public bool IsSupport
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            }
        }

        public void Ini_UI()
        {
            txt.Text = IsSupport ? "WiFi adapter found; hotspot sharing is not available on this machine."
                                 : "No WiFi adapter found.";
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
