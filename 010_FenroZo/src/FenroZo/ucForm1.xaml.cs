/*
 * A list-row control with three text labels, a background image and an image that acts as a check
 * box. The checked state lives in bChecked. A left press and release on the image flips that state
 * and swaps the image between the unchecked picture and the checked picture for the current skin
 * color. It then raises NotifyClickCheckBoxEvent, passing this control. Setting Selected from code
 * changes the state and image the same way but raises no event, and the remaining members only set
 * texts, colors and images.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenroZo
{
    /// <summary>
    /// ucForm1.xaml 的交互逻辑
    /// </summary>
    public partial class ucForm1 : UserControl
    {
        public event NotifyClickCheckBoxDelegate NotifyClickCheckBoxEvent;
        /// <summary>
        /// Backs Selected; only Selected's setter and the click handler change it, so an image set
        /// through SetCheckBoxColor does not alter it.
        /// </summary>
        private bool bChecked = false;
        private bool bLBDown = false;
        public ucForm1()
        {
            InitializeComponent();
        }

        public void SetText(string Desc, string NewVer, string CurVer)
        {
            labText1.Content = Desc;
            labText2.Content = NewVer;
            labText3.Content = CurVer;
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
                    // The checked picture depends on the skin: skin_color 2 gives
                    // .../Images/color2/checked.png, while the unchecked picture is the same for
                    // every skin.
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
                // The cast assumes the label holds a string, as SetText and the setters put there.
                return (string)labText1.Content;
            }
        }
        public string LabelText2
        {
            set
            {
                labText2.Content = value;
            }
            get
            {
                return (string)labText2.Content;
            }
        }
        public string LabelText3
        {
            set
            {
                labText3.Content = value;
            }
            get
            {
                return (string)labText3.Content;
            }
        }
        public void SetBackground(BitmapImage bmi)
        {
            fg1.Background = new ImageBrush(bmi);
        }
        public void SetTextColor(Brush brsh)
        {
            labText1.Foreground = labText2.Foreground = labText3.Foreground = brsh;
        }
        /// <summary>
        /// Replaces only the picture; bChecked and Selected keep their value, and the next click or
        /// Selected assignment replaces this image again.
        /// </summary>
        public void SetCheckBoxColor(BitmapImage bmi) 
        {
            Img_CheckBox.Source = bmi;
        }
        /// <summary>
        /// Called after the state and image are updated, so handlers that read Selected see the new
        /// value.
        /// </summary>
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

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release without a press that started on the image is ignored.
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
            // A press that leaves the box no longer counts towards a click.
            bLBDown = false;
        }


    }

}
