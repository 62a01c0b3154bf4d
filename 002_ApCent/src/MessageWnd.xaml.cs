/*
 * Shows a message window whose window icon and background follow the app's skin color, whose
 * picture is picked by an IconType, and whose Cancel button appears only for BTN_OK_CANCEL. The
 * button handler turns the name of the clicked button into DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace ApCent
{
    /// <summary>
    /// MessageWnd.xaml 的互動邏輯
    /// </summary>
    public partial class MessageWnd : Window
    {
        public MessageWnd()
        {
            InitializeComponent();
        }
        public MessageWnd(IconType icon_type, string Msg, BtnType bnType)
        {
            this.InitializeComponent();
            string strB = "";
            // The skin color number becomes part of the folder name, so an ApIco.ico must exist
            // under Images/color{n}/ for every skin value in use.
            strB = string.Format("pack://application:,,,/Images/color{0}/ApIco.ico", App.skin_color);
            base.Icon = new BitmapImage(new Uri(strB));
            base.Background = GetBackgroundColor();
            // ERR and WARNING get their own pictures; any other IconType falls back to the info
            // picture.
            switch (icon_type)
            {
                case IconType.ERR:
                    img_Icon.Source = LoadImg(new System.Uri("pack://application:,,,/Images/icon_Error.png"));
                    break;
                case IconType.WARNING:
                    img_Icon.Source = LoadImg(new System.Uri("pack://application:,,,/Images/icon_Alert.png"));
                    break;
                default:
                    img_Icon.Source = LoadImg(new System.Uri("pack://application:,,,/Images/icon_Info.png"));
                    break;
            }
            lab_Msg.Content = Msg;
            // Every button type other than BTN_OK_CANCEL collapses Cancel, leaving OK as the only
            // choice.
            if (bnType != BtnType.BTN_OK_CANCEL)
            {
                btn_Cancel.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private Brush GetBackgroundColor()
        {
            BrushConverter converter = new BrushConverter(); //色彩轉換物件
            // Only the first entry is read: ToString("X") turns 0xff1e1e32 into FF1E1E32, so the
            // brush text is #FF1E1E32, which BrushConverter reads as alpha FF followed by red,
            // green and blue.
            uint[] BgClr = { 0xff1e1e32, 0xffffffff };
            string strB = "#" + BgClr[0].ToString("X");
            return (Brush)converter.ConvertFrom(strB);
        }
        public BitmapImage LoadImg(Uri uri)
        {
            return new BitmapImage(uri);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user move the window by pressing the left button on any area that
            // raises this event.
            DragMove();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {

            var btn = sender as Button;
            if (btn is null)
            {
                return;
            }

            // Buttons are told apart by their XAML names; setting DialogResult closes a window
            // shown with ShowDialog, and any other name changes nothing.
            switch (btn.Name)
            {
                case "btn_Ok":
                    DialogResult = true;
                    break;
                case "btn_Cancel":
                    DialogResult = false;
                    break;
                default:
                    break;
            }
        }
    }
}
