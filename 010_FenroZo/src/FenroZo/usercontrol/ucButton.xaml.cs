/*
 * A tab-style button that shows an icon, a caption and a number badge, and switches between a grey
 * look and a skin-coloured look when selected. Grid_Loaded picks the icon pair from btnType and
 * App.skin_color, then IsSelected drives ChangeColor, which swaps the icon, the text brush and the
 * badge colour together. The two bitmaps are only created on load, so btnType has to be set before
 * the control is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// ucButton.xaml 的交互逻辑
    /// </summary>
    public partial class ucButton : UserControl
    {
        private string _btn_text = "";
        /// <summary>
        /// Grey icon shown while not selected; it stays null until Grid_Loaded runs.
        /// </summary>
        private BitmapImage bImg_default;
        /// <summary>
        /// Icon from the c{skin} folder for the current App.skin_color, shown while selected.
        /// </summary>
        private BitmapImage bImg_color;
        private bool _show_num_circle = true;

        private bool _is_selected;
        private bool _is_disable;

        public int btnType { get; set; }

        public string btnText
        {
            get
            {
                return _btn_text;
            }

            set
            {
                // Only a changed value rewrites the text block.
                if (_btn_text != value)
                {
                    _btn_text = value;
                    SetButtonText(_btn_text);
                }
            }
        }

        //通过这个属性设置按钮的选中状态
        public bool IsSelected
        {
            get
            {
                return _is_selected;
            }
            set
            {
                // Repainting happens only when the state actually flips, so setting the same value
                // twice does nothing.
                if (value != _is_selected)
                {
                    _is_selected = value;
                    ChangeColor();
                }
            }
        }

        public bool IsDisable
        {
            get
            {
                return _is_disable;
            }
            set
            {
                _is_disable = value;
            }
        }


        //通过这个属性控制红色数字背景圆是否显示
        public bool bShowNumCircle
        {
            get
            {
                return _show_num_circle;
            }
            set
            {
                if (_show_num_circle != value)
                {
                    _show_num_circle = value;
                    ShowNumCircle();
                }
            }
        }


        public ucButton()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            string _uriStr = "";
            // btnType 0, 1 and 2 choose the update, notInst and all images; any other value leaves
            // both bitmaps null and the icon empty.
            switch (btnType)
            {
                case 0://update
                    bImg_default = new BitmapImage(new Uri("pack://application:,,,/resc;component/Images/update.png"));
                    // For example, skin_color 2 gives the path .../Images/c2/update.png in the
                    // resc assembly.
                    _uriStr = string.Format("pack://application:,,,/resc;component/Images/c{0}/update.png",App.skin_color);
                    bImg_color = new BitmapImage(new Uri(_uriStr));
                    break;
                case 1://notInst
                    bImg_default = new BitmapImage(new Uri("pack://application:,,,/resc;component/Images/notInst.png"));
                    _uriStr = string.Format("pack://application:,,,/resc;component/Images/c{0}/notInst.png", App.skin_color);
                    bImg_color = new BitmapImage(new Uri(_uriStr));
                    break;
                case 2://all
                    bImg_default = new BitmapImage(new Uri("pack://application:,,,/resc;component/Images/all.png"));
                    _uriStr = string.Format("pack://application:,,,/resc;component/Images/c{0}/all.png", App.skin_color);
                    bImg_color = new BitmapImage(new Uri(_uriStr));
                    break;
            }

            // IsSelected may have been set before load, when no bitmaps existed yet, so the
            // matching icon is applied again here.
            if(IsSelected)
            {
                img1.Source = bImg_color;
            }
            else
            {
                img1.Source = bImg_default;
            }
        }
        public void SetButtonText(string _text)
        {
            txb1.Text = _text;
        }

        public void SetNumText(string num)
        {
            // Passes the string unchanged to the badge.
            numCircle1.SetNumber(num);
        }

        private Brush GetColorBrush(UInt32 iColor)
        {
            // The hex form has no prefix, so "#" is added: 0xff7d7d7d becomes "#ff7d7d7d", which
            // BrushConverter reads as ARGB with full alpha.
            string strColor = iColor.ToString("x");
            BrushConverter bc = new BrushConverter();
            strColor = strColor.Insert(0, "#");
            return (Brush)bc.ConvertFrom(strColor);
        }

        private void ChangeColor()
        {
            if(_is_selected)
            {
                img1.Source = bImg_color;
                // Selected text takes the skin colour from App.iColor, indexed by the current
                // skin, and the badge switches colour in step.
                txb1.Foreground = GetColorBrush(App.iColor[App.skin_color]);
                numCircle1.SetColor();
            }
            else
            {
                img1.Source = bImg_default;
                txb1.Foreground = GetColorBrush(0xff7d7d7d);
                numCircle1.SetDefaultColor();
            }
        }

        private void ShowNumCircle()
        {
            if(_show_num_circle)
            {
                numCircle1.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the badge's layout space, so the caption does
                // not move when the badge is hidden.
                numCircle1.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
