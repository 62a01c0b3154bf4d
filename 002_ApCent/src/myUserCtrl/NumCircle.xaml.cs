/*
 * User control that shows a number as text in its txb_Num element; SetNumber replaces that text
 * with the given string as is.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace ApCent.myUserCtrl
{
    /// <summary>
    /// Interaction logic for NumCircle.xaml
    /// </summary>
    public partial class NumCircle : UserControl
    {
        public NumCircle()
        {
            InitializeComponent();
        }

        public void SetNumber(string num)
        {
            this.txb_Num.Text = num;
        }

        private Brush ConvertToBrush(string sColor)
        {
            BrushConverter bc = new BrushConverter();
            return (Brush)bc.ConvertFrom(sColor);
        }
    }// end class
}
