/*
 * Shows a number as text on a colored background; callers set the label content, its foreground
 * and the control background independently, and the string is not validated.
 */
using System.Windows;
using System.Windows.Media;


namespace FenroZo
{
    public partial class ucNumBox : System.Windows.Controls.UserControl
    {
        public ucNumBox()
        {
            InitializeComponent();
        }

        //设置背景颜色
        public void SetBackgroundColor(Brush br)
        {
            this.Background = br;
        }
        //设置显示数字
        public void SetNumText( string num )
        {
            lab_Num.Content = num; 
        }
        //设置数字颜色
        public void SetTextColor(Brush br)
        {
            lab_Num.Foreground = br; 
        }                

    }//end class
    
}//end namespace
