using System.Windows.Controls;

namespace ApCent.myUserCtrl
{
    /// <summary>
    /// Busy indicator: it spins while Progress is 0 and fills up to 100 as Progress grows.
    /// </summary>
    public class SprocketControl : UserControl
    {
        private ProgressBar bar = new ProgressBar { Minimum = 0, Maximum = 100, IsIndeterminate = true };

        public SprocketControl()
        {
            Content = bar;
        }

        public double Progress
        {
            get { return bar.Value; }
            set
            {
                bar.Value = value;
                bar.IsIndeterminate = value <= 0;
            }
        }
    }
}
