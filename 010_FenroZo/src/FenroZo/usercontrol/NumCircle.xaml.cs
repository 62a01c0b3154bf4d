/*
 * Draws a numbered circle whose border, fill and digit colours switch between a fixed scheme and
 * the current skin colour. Every colour passes through ConvertToBrush as a hex string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// NumCircle.xaml 的互動邏輯
    /// </summary>
    public partial class NumCircle : UserControl
    {
        public NumCircle()
        {
            InitializeComponent();
        }

        public void SetDefaultColor()
        {
            Brush br = ConvertToBrush("#FF7D7D7D");
            this.border1.BorderBrush = this.txb_Num.Foreground = br;
            this.border1.Background = ConvertToBrush("#FFFFFFFF");
        }

        public void SetColor()
        {
            // The skin colour is an integer printed as uppercase hex without leading zeros, so
            // 0xFF3399CC becomes "#FF3399CC". Border and fill share that colour, and the digit
            // takes the other fixed value.
            string strColor = "#" + App.iColor[App.skin_color].ToString("X");
            Brush br = ConvertToBrush(strColor);
            this.border1.BorderBrush = this.border1.Background = br;
            this.txb_Num.Foreground = ConvertToBrush("#FFFFFFFF");
        }

        public void SetBackgroundColor(Brush br)
        {
            border1.Background = br;
        }

        public void SetNumber(string num)
        {
            txb_Num.Text = num;
        }

        private Brush ConvertToBrush(string sColor)
        {
            BrushConverter colorConvert = new BrushConverter();
            return (Brush)colorConvert.ConvertFrom(sColor);
        }
    }
}
