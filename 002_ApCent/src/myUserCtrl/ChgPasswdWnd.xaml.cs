/*
 * Lets the signed-in user change their own local Windows password. The constructor builds the path
 * of net.exe in the system directory and the start of a user command holding the quoted user name.
 * The OK handler checks the two new-password boxes, verifies the old password with LogonUser
 * against the machine name, then runs net.exe with the quoted new password appended. LaunchApp2
 * starts the process and keeps its error output in a field; its result decides whether the dialog
 * closes with true or shows that error text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;

using System.Diagnostics;

namespace ApCent.myUserCtrl
{
    /// <summary>
    /// ChgPasswdWnd.xaml 的互動邏輯
    /// </summary>
    public partial class ChgPasswdWnd : Window
    {
        public ChgPasswdWnd()
        {
            InitializeComponent();

            string sCmdPath = System.Environment.SystemDirectory;
            // Inserting at index 0 puts the system directory in front of \net.exe, giving a full
            // path to the executable.
            NetExe = NetExe.Insert(0, sCmdPath);

            Domain = System.Environment.MachineName;
            txbx_curUser.Text = System.Environment.UserName;

            // After this Cmdstr reads user, a space, the quoted user name and a trailing space, so
            // the click handler only has to append the quoted new password.
            Cmdstr = Cmdstr + " " + QuoteArg(System.Environment.UserName) + " ";
            pwbx_oldPassW.Focus();
        }

        [System.Runtime.InteropServices.DllImport("advapi32.dll")]
        private static extern bool LogonUser(String lpszUsername,
               String lpszDomain, String lpszPassword,
               int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        private string NetExe = @"\net.exe";
        private string Cmdstr = "user";
        private string stderrx = "";
        private string Domain = "";

        /// <summary>
        /// Quotes one argument by the Windows command-line rules: backslashes are only counted
        /// until the next character is known. Before a quote they are doubled and one more is added
        /// to escape the quote; elsewhere they are written unchanged; a run at the end is doubled
        /// so it cannot escape the closing quote. Example: a, one backslash, a quote, b gives three
        /// backslashes before the quote; a text ending in one backslash gets two before the closing
        /// quote.
        /// </summary>
        private static string QuoteArg(string arg)
        {
            // Null becomes an empty quoted pair, so the argument is still present on the command
            // line.
            if (arg == null) return "\"\"";
            StringBuilder sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    slashes++;
                    continue;
                }
                if (c == '"') sb.Append('\\', slashes * 2 + 1);
                else sb.Append('\\', slashes);
                slashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', slashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Runs Exe with strCmd, reads all standard output and then all standard error, and stores
        /// the error text in stderrx for the caller. With bWait the result is the process exit
        /// code; without it the result is 0 when Start returns true and 1 otherwise. An exception
        /// inside the try leaves the result at 0.
        /// </summary>
        public int LaunchApp2(string Exe, string strCmd, bool bWait = false)
        {
            int xErrorCode = 0;
            bool bSuccess = true;

            Process MyProcess = new Process();
            ProcessStartInfo MyProcessStartInfo = new ProcessStartInfo();
            MyProcessStartInfo.FileName = Exe;
            MyProcessStartInfo.Arguments = strCmd;
            MyProcessStartInfo.CreateNoWindow = false;
            // UseShellExecute has to be false for the output and error streams to be redirected.
            MyProcessStartInfo.UseShellExecute = false;
            MyProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            MyProcessStartInfo.RedirectStandardOutput = true; // let me read the output of the console app
            MyProcessStartInfo.RedirectStandardError = true; // let me read the error output of the console app, 

            MyProcess.StartInfo = MyProcessStartInfo;

            try
            {
                bSuccess = MyProcess.Start();

                // ReadToEnd returns only when the child closes its output stream, so this call
                // blocks even when bWait is false.
                string stdoutx = MyProcess.StandardOutput.ReadToEnd(); // here's the console output
                stderrx = MyProcess.StandardError.ReadToEnd();

                if (bWait)
                {
                    MyProcess.WaitForExit();
                    xErrorCode = MyProcess.ExitCode; //可以取出錯誤代碼
                }
                else
                {
                    xErrorCode = (bSuccess ? 0 : 1);
                }
            }
            catch (Exception)
            {
            }

            MyProcess.Close();
            return xErrorCode;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            switch (btn.Name)
            {
                case "btn_Ok":
                    // Checks run in this order: new password given, confirmation given, both
                    // equal, old password correct, net.exe exit code zero. Each failure shows a
                    // message and clears both new-password boxes but keeps the old one.
                    if (pwbx_InpNewPassW.Password != "" && pwbx_InpNewPassW.Password != null)
                    {
                        if (pwbx_confmNewPassW.Password != "" && pwbx_confmNewPassW.Password != null)
                        {
                            if (pwbx_InpNewPassW.Password != pwbx_confmNewPassW.Password)
                            {
                                System.Windows.MessageBox.Show("Password do not match.", "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
                                pwbx_InpNewPassW.Password = "";
                                pwbx_confmNewPassW.Password = "";
                                return;
                            }
                            else
                            {
                                IntPtr phToken = IntPtr.Zero;
                                // Logon type 3 is a network logon with the default provider; it
                                // only proves the old password for the current user on this
                                // machine, and the token is closed right after.
                                if (LogonUser(System.Environment.UserName, Domain, pwbx_oldPassW.Password, 3, 0, out phToken) == false) //若不正確，返回0
                                {
                                    System.Windows.MessageBox.Show("The user name or password is incorrect.", "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    pwbx_InpNewPassW.Password = "";
                                    pwbx_confmNewPassW.Password = "";
                                    return;
                                }
                                CloseHandle(phToken);
                                // Appending the quoted new password completes the command as user,
                                // quoted name, quoted password.
                                string strX = Cmdstr + QuoteArg(pwbx_InpNewPassW.Password);
                                // With bWait true the value is net.exe's exit code, so any
                                // non-zero exit shows the captured error output.
                                if (LaunchApp2(NetExe, strX, true) != 0)
                                {
                                    System.Windows.MessageBox.Show(stderrx, "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    pwbx_InpNewPassW.Password = "";
                                    pwbx_confmNewPassW.Password = "";
                                    return;
                                }
                                // Setting DialogResult closes the dialog and reports success to
                                // the caller.
                                DialogResult = true;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Please input confirm password.", "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
                            pwbx_InpNewPassW.Password = "";
                            pwbx_confmNewPassW.Password = "";
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Please input new password.", "ApCent.exe", MessageBoxButton.OK, MessageBoxImage.Hand);
                        pwbx_InpNewPassW.Password = "";
                        pwbx_confmNewPassW.Password = "";
                    }
                    break;
                case "btn_Cancel":
                    DialogResult = false;
                    break;
                default:
                    break;
            }
        }
    }
}
