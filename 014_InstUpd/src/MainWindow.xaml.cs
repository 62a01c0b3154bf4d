using System.Windows;

namespace InstUpd
{
    /// <summary>
    /// The window App.xaml starts with (StartupUri); nothing in the code gives it more to show.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
