/*
 * Works like ucForm1's check-box row, but inside a bordered layout that shows a new version, the
 * current version, an item size and a warning text. A press and release on Img_CheckBox flips
 * bChecked, swaps the checked or unchecked image and raises NotifyClickCheckBoxEvent, passing this
 * control. Selected sets the state and image without raising the event. The constructor decides
 * once, from App.iRebootImmediate, whether the warning is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenroZo
{
    /// <summary>
    /// ucForm2.xaml 的交互逻辑
    /// </summary>
    public partial class ucForm2 : UserControl
    {
        public event NotifyClickCheckBoxDelegate NotifyClickCheckBoxEvent;
        private bool bChecked = false;
        private bool bLBDown = false;
        public ucForm2()
        {
            InitializeComponent();
            // Only the value 1 makes the warning visible; otherwise it keeps the visibility the
            // XAML gives it, so the warning string passed to SetText may stay unseen.
            if (App.iRebootImmediate == 1)
            {
                txb_Warning.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds fixed prefixes: SetText("2.1", "2.0", "5 MB", w) shows "Current Version: 2.0" and
        /// "Size: 5 MB", while the new version and the warning appear unchanged.
        /// </summary>
        public void SetText(String NewVer, String CurVer, String itemSize, string warningStr)
        {
            labText1.Content = NewVer;
            labText2.Content = "Current Version: " + CurVer;
            txb_ItmSize.Text = "Size: " + itemSize;
            txb_Warning.Text = warningStr;
        }
        public bool Selected
        {
            get
            {
                return bChecked;
            }
            set
            {
                bChecked = value;
                if (bChecked)
                {
                    string path = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    Img_CheckBox.Source = new BitmapImage(new Uri(path));
                }
                else
                {
                    Img_CheckBox.Source = new BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                }
            }
        }
        public string LabelText1
        {
            set
            {
                labText1.Content = value;
            }
            get
            {
                return (string)labText1.Content;
            }
        }
        public string LabelText2
        {
            set
            {
                labText2.Content = value;
            }
            // After SetText this returns the text with its "Current Version: " prefix, not the
            // bare version.
            get
            {
                return (string)labText2.Content;
            }
        }
        public void SetTextColor(Brush brsh)
        {
            // One brush colors the outer border, the new-version label and the size text; labText2
            // and the warning keep their own colors.
            rootBodr.BorderBrush = labText1.Foreground = txb_ItmSize.Foreground = brsh;
        }
        public void SetCheckBoxColor(BitmapImage bmi)
        {
            Img_CheckBox.Source = bmi;
        }
        private void NotifyClickCheckBox()
        {
            if (NotifyClickCheckBoxEvent != null)
            {
                NotifyClickCheckBoxEvent(this);
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bLBDown = true;
        }

        /// <summary>
        /// Acts only when the press began on the image. Unlike ucForm1, leaving the image does not
        /// clear bLBDown, so a press that drifts off and is released back on the image still
        /// toggles.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bLBDown)
            {
                if (bChecked)
                {
                    Img_CheckBox.Source = new BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                    bChecked = false;
                }
                else
                {
                    string path = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    Img_CheckBox.Source = new BitmapImage(new Uri(path));
                    bChecked = true;
                }
                bLBDown = false;
                NotifyClickCheckBox();
            }
        }

        private void Img_CheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void Img_CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }


    }

}
