/*
 * Shows a modal message box with an icon picked by type and a localized message. It can have OK
 * only, or OK and Cancel. The constructor writes the OK and Cancel captions onto the shared App
 * instance, takes its background from App.bg, and switches to right-to-left text for Arabic and
 * Persian. Clicking a button sets DialogResult to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CldStnSrv
{
    /// <summary>
    /// MessageWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWnd : Window
    {
        public MessageWnd()
        {
            InitializeComponent();
        }

        public MessageWnd(IconType icon_type, String Msg, BtnType bnType)
        {
            InitializeComponent();

            //图标选择
            switch (icon_type)
            {
                case IconType.ERR:       //错误画面
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Error.png"));
                    break;

                case IconType.WARNING:   // 警告画面
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Alert.png"));
                    break;

                // Any icon type other than ERR or WARNING shows the info icon.
                default:
                    img_Icon.Source = LoadImg(new Uri("pack://application:,,,/Images/icon_Info.png"));
                    break;
            }


            // 设置其他语言
            SetMsgLang();

            // 设置背景色
            this.Background = GetBackgroundColor();


            //阿语、波斯 FlowDirection="RightToLeft"
            if (App.CurLangId == "ara" || App.CurLangId == "per")
            {
                if (lab_Msg.FlowDirection == FlowDirection.LeftToRight)
                {
                    lab_Msg.FlowDirection = FlowDirection.RightToLeft;
                }
            }

            // 设置信息
            lab_Msg.Content = Msg;

            if (bnType != BtnType.BTN_OK_CANCEL)           // 只显示一个OK按键
            {
                btn_Cancel.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public BitmapImage LoadImg(Uri uri)
        {
            return new BitmapImage(uri);
        }

        /// <summary>
        /// Writes the captions onto the App instance rather than this window, so every reader of
        /// tx_OK and tx_Cancel sees the new text.
        /// </summary>
        public void SetMsgLang()
        {
            // 设置按键语言
            // 设置信息理性
            (Application.Current as App).tx_OK = App.GetMultiLangStr((int)AppMainText_ID.OK, "OK");
            (Application.Current as App).tx_Cancel = App.GetMultiLangStr((int)AppMainText_ID.Cancel, "Cancel");
        }

        private Brush GetBackgroundColor()
        {
            BrushConverter conv = new BrushConverter();
            uint[] bgColors = { 0xff1e1e32, 0xffffffff };
            string sColor;

            // For example, bg 0 gives "#FF1E1E32", which BrushConverter reads as an ARGB colour; a
            // bg outside 0..1 throws here.
            sColor = "#" + bgColors[App.bg].ToString("X");

            return (Brush)conv.ConvertFrom(sColor);
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
                return;

            switch (btn.Name)
            {
                case "btn_Ok":
                    // Setting DialogResult closes a window opened with ShowDialog and hands back
                    // this value.
                    DialogResult = true;
                    break;
                case "btn_Cancel":
                    DialogResult = false;
                    break;
                // Clicks from any other named button leave the dialog open.
                default:
                    return;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be dragged by pressing anywhere on it.
            this.DragMove();
        }
    }
}
