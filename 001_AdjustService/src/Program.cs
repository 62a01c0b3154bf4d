/*
 * Entry point both for installing the service and for running it. Main finds the folder of the
 * running executable and points the log file and both executable paths at it. Given /i or /u, it
 * runs a transacted install or uninstall through MyInstaller. With no arguments, it hands a
 * Service1 instance to the service control manager. The SYSTEMTIME layout and the kernel32 and
 * native-library imports declared here are called from Service1.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace AdjustService
{
    //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724950(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Field order and 16-bit width mirror the Win32 SYSTEMTIME structure, which sequential
        /// layout passes to kernel32 as is; reordering or widening a field would garble the time.
        /// </summary>
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }
    static class Program
    {
        /// <summary>
        /// Set by Main to the executable's folder, trailing backslash included.
        /// </summary>
        public static string CurrentPath = "";
        /// <summary>
        /// These hold bare file names until Main prefixes them with CurrentPath.
        /// </summary>
        public static string adjSrv = "AdjustService.exe";
        public static string PreRun = "PreRun.exe";

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetSystemTime([In] ref SYSTEMTIME st);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetLocalTime([In] ref SYSTEMTIME systemTime);

        /// <summary>
        /// Service1 treats a return of 0 or 0x10DD as failure and any other value as success, then
        /// decodes buf as ASCII.
        /// </summary>
        [DllImport("SetBiosLang.dll", EntryPoint = "UefiGetVariable", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern uint piUefiGetVariable([MarshalAs(UnmanagedType.LPWStr)] string varName, [MarshalAs(UnmanagedType.LPArray)] Byte[] buf, int len);

        /// <summary>
        /// Service1 treats only a return of 1 as success.
        /// </summary>
        [DllImport("SetBiosLang.dll", EntryPoint = "UefiSetVariable", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int piUefiSetVariable([MarshalAs(UnmanagedType.LPWStr)] string varName, [MarshalAs(UnmanagedType.LPArray)] Byte[] buf, int len);

        static void Main(string[] args)
        {
            CurrentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Keeping everything up to and including the last backslash turns the full executable
            // path into its folder, for example "C:\Tools\AdjustService.exe" into "C:\Tools\".
            int pos = CurrentPath.LastIndexOf('\\');
            CurrentPath = CurrentPath.Substring(0, pos + 1);
            LogFile.m_logfile = CurrentPath + "AdjustService_Log.txt";

            adjSrv = adjSrv.Insert(0, CurrentPath);
            PreRun = PreRun.Insert(0, CurrentPath);

            // Any argument takes the installer branch; an argument other than /i or /u does
            // nothing, and the process exits without running the service.
            if (args.Length > 0)
            {
                var transactedInstaller = new System.Configuration.Install.TransactedInstaller();
                var myInstaller = new MyInstaller();

                transactedInstaller.Installers.Add(myInstaller);

                // /assemblypath tells the installer which executable the registered service
                // launches, so the full path built above is used.
                String path = String.Format("/assemblypath={0}", adjSrv);

                String[] cmdline = { path };

                transactedInstaller.Context = new System.Configuration.Install.InstallContext("", cmdline);

                switch (args[0])
                {
                    case "/i":
                        // Install needs a state dictionary to fill; this one is dropped after the
                        // call, and Uninstall runs with null state.
                        transactedInstaller.Install(new System.Collections.Hashtable());
                        break;
                    case "/u":
                        transactedInstaller.Uninstall(null);
                        break;
                    default:
                        break;
                }
            }
            else 
            { 
	            ServiceBase[] ServicesToRun;
	            ServicesToRun = new ServiceBase[] 
	            { 
		            new Service1()
	            };
	            // Blocks until the service stops.
	            ServiceBase.Run(ServicesToRun);
            } 
        }
    }
} // namespace AdjustService
