/*
 * Declares a value type that bundles a flag, a name, a command string and an image source, plus a
 * user control that just loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;


namespace ApCent.myUserCtrl
{
    public struct ThrPartData
    {
        public bool bOpenFolder;
        public string Name;
        public string Cmd;
        public System.Windows.Media.ImageSource imgSrc;
        /// <summary>
        /// Each argument is stored in its matching field; being a struct, copies do not share later
        /// field changes.
        /// </summary>
        public ThrPartData(bool _openfoler, string _name, string _cmd, System.Windows.Media.ImageSource _ico)
        {
            this.bOpenFolder = _openfoler;
            this.Name = _name;
            this.Cmd = _cmd;
            this.imgSrc = _ico;
        }
    }
    /// <summary>
    /// InstallGAppMsg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InstallGAppMsg : System.Windows.Controls.UserControl
    {
        public InstallGAppMsg()
        {
            // Loads this control's XAML markup, so its named elements are unusable before this
            // call.
            InitializeComponent();
        }
    }
}
