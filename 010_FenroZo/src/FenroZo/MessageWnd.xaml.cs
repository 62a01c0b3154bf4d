/*
 * Shows a message box that returns the user's choice. The constructor picks an icon from IconType,
 * fills in the message text and hides the Cancel label unless both buttons are wanted.
 * Window_Loaded then paints the message and both labels with the skin color. The OK and Cancel
 * labels act as buttons through mouse handlers: hovering inverts a label's colors, and a left
 * press followed by a release on a label sets DialogResult (true for OK, false for Cancel) and
 * closes the window. A left press anywhere else on the window drags it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FenroZo
{
    /// <summary>
    /// MessageWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWnd : Window
    {
        private        bool bLBDwn = false;
        private BtnType btnType    = BtnType.BTN_OK;

        /// <summary>
        /// Leaves the icon and message as the XAML defines them; only Window_Loaded's coloring
        /// still applies.
        /// </summary>
        public MessageWnd()
        {
            InitializeComponent();
        }
        public MessageWnd(IconType icon_type, string Msg, BtnType bnType)
        {
            InitializeComponent();
            // IconType.ERR maps to the error image and WARNING to the alert image; any other value
            // falls through to the info image.
            switch (icon_type)
            {
                case IconType.ERR:
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Error.png"));
                    break;
                case IconType.WARNING:
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Alert.png"));
                    break;
                default:
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Info.png"));
                    break;
            }
            lab_Msg.Content = Msg;
            // Hidden rather than Collapsed, so the Cancel label still reserves its space in the
            // layout; every button type but BTN_OK_CANCEL shows OK alone.
            if (bnType != BtnType.BTN_OK_CANCEL)
            {
                lab_Cancel.Visibility = Visibility.Hidden;
            }
        }
        private Brush skinBrush;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Formats the skin's color value as hexadecimal behind a '#', so 0xFF3399CC becomes
            // "#FF3399CC", which BrushConverter reads as an ARGB color.
            string colorStr = string.Format("#{0}", App.iColor[App.skin_color].ToString("X"));
            BrushConverter bc = new BrushConverter();
            // skinBrush is set only here; the hover handlers reuse it to highlight and restore the
            // buttons.
            skinBrush = (Brush)bc.ConvertFrom(colorStr);

            lab_Msg.Foreground = skinBrush;
            lab_OK.Foreground = skinBrush;
            lab_Cancel.Foreground = skinBrush;
        }
        public System.Windows.Media.Imaging.BitmapImage LoadImg(Uri uri)
        {
            return new System.Windows.Media.Imaging.BitmapImage(uri);
        }
        /// <summary>
        /// Hovering turns the label under the pointer into a filled button, with white text on a
        /// skinBrush background.
        /// </summary>
        private void lab_MouseEnter(object sender, MouseEventArgs e)
        {
            Label lab = sender as Label;
            if (lab == null) return;
            this.Cursor = Cursors.Hand;
            switch (lab.Name)
            {
                case "lab_OK":
                    lab_OK.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                    lab_OK.Background = skinBrush;
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                    lab_Cancel.Background = skinBrush;
                    break;
            }
        }
        private void lab_MouseLeave(object sender, MouseEventArgs e)
        {
            Label lab = sender as Label;
            if (lab == null) return;
            switch (lab.Name)
            {
                case "lab_OK":
                    lab_OK.Foreground = skinBrush;
                    // A fully transparent brush removes the hover fill so the window shows through
                    // again.
                    lab_OK.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = skinBrush;
                    lab_Cancel.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    break;
            }
            this.Cursor = Cursors.Arrow;
        }
        private void lab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Label lab = sender as Label;
            if (lab == null) return;
            bLBDwn = true;
            // Marks the press handled so it does not also reach Window_MouseLeftButtonDown, whose
            // DragMove would take over the mouse and keep the release from reaching the label.
            e.Handled = true;
        }
        private void lab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) 
        {
            Label lab = sender as Label;
            if (lab == null) return;
            // Acts only if a press on a label came first; setting DialogResult hands true or false
            // back to the ShowDialog caller.
            if (bLBDwn)
            {
                switch (lab.Name)
                {
                    case "lab_OK":
                        this.DialogResult = true;
                        break;
                    case "lab_Cancel":
                        this.DialogResult = false;
                        break;
                }
                this.Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
