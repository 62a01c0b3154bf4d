/*
 * Works out installer paths from the executable's own folder, checks that the engine installer
 * exists, and chooses a mode from the command line. With an s switch, the engine installer and
 * then the second setup run hidden, and Main waits for each to finish. Without the switch, Form1
 * does the same work and shows a progress label. Main must fill the static paths and bMissETESetup
 * before the form loads, because Form1 reads them. LaunchApp is the shared launcher for both
 * modes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace SetupETEng
{
    static class Program
    {
        public static string CurrentPath = "";        
        public static string ET_Engine_Setup = "files\\UpdPack.exe";
        public static string AppCenter_Setup = "files\\Setup.exe";        
        public static string apc_cmd = "";

        public static bool bSlient = false;
        public static bool bMissETESetup = false;
        /// <summary>
        /// entry point
        /// </summary>
        [STAThread]
        static void Main()
        {
            string[] args = Environment.GetCommandLineArgs();
            string apc_cmd_ss = "";
            string iss=@"files\setup.iss";
            Assembly asm = Assembly.GetExecutingAssembly();
            string strFullPath = asm.Location;
            // For "C:\Inst\SetupETEng.exe", n is the index of the last backslash, so CurrentPath
            // becomes "C:\Inst\" with the trailing backslash, and prefixing it gives
            // "C:\Inst\files\UpdPack.exe".
            int n = strFullPath.LastIndexOf('\\');
            CurrentPath = strFullPath.Substring(0, n + 1);
            ET_Engine_Setup = ET_Engine_Setup.Insert(0, CurrentPath);
            AppCenter_Setup = AppCenter_Setup.Insert(0, CurrentPath);
            iss = iss.Insert(0, CurrentPath);
            // This closing quote pairs with the quote that opens the -f1 switch in apc_cmd_ss, so
            // the response-file path stays one argument even if it has spaces.
            iss += "\"";

            if (!File.Exists(ET_Engine_Setup))
            {
                // A missing engine installer only raises a warning. Both modes go on to run the
                // second setup anyway.
                bMissETESetup = true;
                MessageBox.Show("Miss EasyTune Engine Service setup file.", "Setup.exe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            foreach (string value in args)
            {
                // Matching is exact and case-sensitive apart from the four listed forms. args[0],
                // the executable path, is scanned too, and the first match ends the loop.
                if ((value.Equals("-s")) || (value.Equals("-S")) || (value.Equals("/s")) || (value.Equals("/S")))
                {
                    bSlient = true;                     
                    break;
                }
            }

            if (bSlient == true) 
            {
                if (bMissETESetup == false)
                    LaunchApp(ET_Engine_Setup, "", false, true); 

                apc_cmd_ss = "/W -s -f2\"c:\\app.log\" -f1\"" + iss;
                // This runs even when the engine installer was missing.
                LaunchApp(AppCenter_Setup, apc_cmd_ss, false, true);
            }
            else
            {                 
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }

        //********************************************************************
        // Name      : LaunchApp()
        // Function  : Launch exe file.
        // Parameter : Exe, file name
        //             strCmd, command line content
        //             bShow, True-Show execute window.
        //                    False-hide execute window.
        //             bWait, True-wait for the process to exit.
        // Return    : exit code when waiting, otherwise 0 if started, 1 if not
        //********************************************************************
        public static int LaunchApp(string Exe, string strCmd, bool bShow, bool bWait = false) 
        {
            int nRe = 0;
            bool bStarted = true;
            Process Launch_Process = new Process();                        
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Exe;
            psi.Arguments = strCmd;
            if (bShow)
            {
                psi.CreateNoWindow = false;
                psi.WindowStyle = ProcessWindowStyle.Normal;
            }
            else
            {
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
            }
            // With shell execute on, WindowStyle controls the window and CreateNoWindow has no
            // effect.
            psi.UseShellExecute = true;
            Launch_Process.StartInfo = psi;
            try
            {                
                // Start throws when the file cannot be launched. The catch then returns 1 after
                // showing a message.
                bStarted = Launch_Process.Start();
                if (bWait)
                {
                    Launch_Process.WaitForExit();
                    nRe = Launch_Process.ExitCode;
                }
                else
                {
                    // Start returns false when no new process was created, which is reported as 1.
                    nRe = ((bStarted) ? 0 : 1);
                }
            }
            catch (Exception)
            {                
                nRe = 1;
                MessageBox.Show("Launch " + Exe + " fail.", "SetupETEng", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Close frees this object's handle but does not end the launched process, so an
            // unwaited setup keeps running after the caller exits.
            Launch_Process.Close();
            return nRe;
        }
    }
}
