/*
 * Wraps a text block whose content is read and written through the Introduction property.
 */
using System.Windows;
using System.Windows.Controls;

namespace CldStnSrv.usercontrol
{
    /// <summary>
    /// ucIntroBox.xaml 的交互逻辑
    /// </summary>
    public partial class ucIntroBox : UserControl
    {
        public ucIntroBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the text block's Text directly, with no stored copy and no change
        /// notification.
        /// </summary>
        public string Introduction
        {
            get
            {
                return txb_Intro.Text;
            }
            set
            {
                txb_Intro.Text = value;
            }
        }
    }
}
