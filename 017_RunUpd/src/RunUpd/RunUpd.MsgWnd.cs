/*
 * A modal message dialog with an icon chosen by IconType, a message, and OK and Cancel labels that
 * act as buttons. The constructor loads the icon, localizes the label texts, switches to
 * right-to-left text for Arabic and Persian, and hides Cancel unless both buttons are asked for.
 * Window_Loaded colors the labels from the current skin, and the hover handlers swap text and
 * background with that brush. A left press on a label is remembered, and the release sets
 * DialogResult, which ShowDialog returns to the caller, before closing. A press elsewhere drags
 * the window.
 */
#pragma warning disable 1591

namespace RunUpd {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    
    
    /// <summary>
    /// MsgWnd
    /// </summary>
    public partial class MsgWnd : System.Windows.Window {
        
        #region Fields
        
        /// <summary>
        /// English defaults that SetMsgLang replaces with localized strings 5 and 61.
        /// </summary>
        private string strMsg0 = "OK";
        private string strMsg1 = "Cancel";

        /// <summary>
        /// Set when a press starts on a label; the release handler acts only after it is set.
        /// </summary>
        private bool bLBDwn;
        private BtnType btnType;

        /// <summary>
        /// Skin brush built in Window_Loaded and reused by the hover handlers to highlight or
        /// restore the labels.
        /// </summary>
        private System.Windows.Media.Brush brush1;

        #endregion
        
        public MsgWnd() {
            this.InitializeComponent();
        }

        /// <summary>
        /// ERR and WARNING choose their own images; INFO and any other value fall back to the info
        /// image.
        /// </summary>
        public MsgWnd(IconType icon_type, string Msg, BtnType bnType) {
            this.InitializeComponent();

            switch (icon_type) {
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
            SetMsgLang();
            // For the language ids ara and per, the message text flows right to left.
            if (App.CurLangId == "ara" || App.CurLangId == "per") {
                if (lab_Msg.FlowDirection == FlowDirection.LeftToRight)
                    lab_Msg.FlowDirection = FlowDirection.RightToLeft;
            }
            lab_Msg.Content = Msg;
            lab_OK.Content = strMsg0;
            lab_Cancel.Content = strMsg1;
            // With BTN_OK the Cancel label is hidden but still takes its layout space.
            if (bnType != BtnType.BTN_OK_CANCEL) {
                lab_Cancel.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // The color comes from App.iColor at index App.skin_color, formatted as uppercase hex
            // after '#', and is applied to the text of all three labels.
            string color = "#" + App.iColor[App.skin_color].ToString("X");
            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
            brush1 = (System.Windows.Media.Brush)bc.ConvertFrom(color);
            lab_Msg.Foreground = brush1;
            lab_OK.Foreground = brush1;
            lab_Cancel.Foreground = brush1;
        }
        
        public void SetMsgLang() {
            App.GetMultiLangStr(5, ref strMsg0);
            App.GetMultiLangStr(61, ref strMsg1);
        }
        
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Moves the window while the left button stays down after a press that no label
            // handled.
            this.DragMove();
        }

        /// <summary>
        /// LoadImg
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage LoadImg(Uri uri) {
            return new System.Windows.Media.Imaging.BitmapImage(uri);
        }
        #region lab event
        private void lab_MouseEnter(object sender, MouseEventArgs e) {
            Label lb = sender as Label;
            if (lb == null)
                return;
            this.Cursor = Cursors.Hand;
            switch (lb.Name) {
                case "lab_OK":
                    // A hovered label shows white text on the skin brush; leaving restores
                    // skin-colored text on a transparent background.
                    lab_OK.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                    lab_OK.Background = brush1;
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                    lab_Cancel.Background = brush1;
                    break;
            }
        }

        private void lab_MouseLeave(object sender, MouseEventArgs e) {
            Label lb = sender as Label;
            if (lb == null)
                return;
            switch (lb.Name) {
                case "lab_OK":
                    lab_OK.Foreground = brush1;
                    lab_OK.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                    break;
                case "lab_Cancel":
                    lab_Cancel.Foreground = brush1;
                    lab_Cancel.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                    break;
            }
            this.Cursor = Cursors.Arrow;
        }

        private void lab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Label lb = sender as Label;
            if (lb == null)
                return;
            bLBDwn = true;
            // Marking the press as handled keeps it from also reaching the window's DragMove
            // handler.
            e.Handled = true;
        }

        private void lab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Label lb = sender as Label;
            if (lb == null)
                return;

            if (bLBDwn) {
                switch (lb.Name) {
                    case "lab_OK":
                        // On a window shown with ShowDialog, setting DialogResult closes it and
                        // becomes ShowDialog's return value, which CusMsgBox reads.
                        DialogResult = true;
                        break;
                    case "lab_Cancel":
                        DialogResult = false;
                        break;
                }
                Close();
            }
        }
        #endregion
    }
}

#pragma warning restore 1591
