/*
 * Shows a small progress form while the engine installer runs on a background task, and animates
 * trailing dots on the label every 500 ms. When the task sets bInstalled, the timer handler stops
 * the timer, starts the second setup in a visible window without waiting for it, and ends the
 * process. If Main found the engine installer missing, the load handler skips all of this and goes
 * straight to the second setup.
 */
using System;
using System.Windows.Forms;

namespace SetupETEng
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Counts the dots added since the last reset, from 0 to 5.
        /// </summary>
        int iDot;
        bool bInstalled;
        Timer t1 = new Timer();
        string msg = "Installing EasyTune Engine Service now ";
        string msg1 = "";

        public Form1()
        {
            InitializeComponent();
            t1.Interval = 500;
            t1.Tick += new EventHandler(t1_Handler);
            msg1 = "Installing EasyTune Engine Service now";
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if( Program.bMissETESetup == true )
            {
                Program.LaunchApp( Program.AppCenter_Setup, "", true );
                System.Environment.Exit(0);
            }
            else
            {
                // Running the installer off the UI thread lets the form keep repainting, and
                // bInstalled is the only signal back to the timer.
                System.Threading.Tasks.Task.Factory.StartNew(() => SetupETEng());
                t1.Start();
            }            
        }

        private void SetupETEng()
        {
            Program.LaunchApp( Program.ET_Engine_Setup, "", false, true ); 
            bInstalled = true;
        }

        delegate void Delg_incDot();        
        private void incDot()
        {            
            // Five ticks append one dot each, up to "now.....". The sixth tick restores the base
            // text and clears the count, so one cycle takes six ticks, which is 3 seconds.
            if (iDot < 5)
            {
                msg1 += ".";
                lab_Msg.Text = msg1;
                iDot++;
            }
            else
            {
                lab_Msg.Text = msg1 = msg;
                iDot = 0;
            }
        }

        private void t1_Handler( object Sender, EventArgs e )
        {
            if( bInstalled == false )
            {
                incDot();
            }
            else
            {
                // Stopping first keeps a later tick from launching the second setup a second time
                // before the process exits.
                t1.Stop();
                Program.LaunchApp(Program.AppCenter_Setup, "", true);
                System.Environment.Exit(0); 
            }
        }        
        
    }
}
