using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace brataTec
{
    /// <summary>
    /// Kind of Windows the program runs on, as GVar.OsType reports it.
    /// </summary>
    public enum OSTYPE
    {
        WIN2K = 1,
        WIN7 = 6,
        WIN7_64 = 7,
        WIN81 = 10,
        WIN81_64 = 11,
        WIN8 = 8,
        WIN8_64 = 9,
        UNKNOWN = 0,
        VISTA32 = 4,
        VISTA64 = 5,
        WINXP = 2,
        WINXP64 = 3,
        WIN10 = 12,
        WIN11 = 13
    }

    /// <summary>
    /// Values shared by the programs; ExpFunc.Initial() fills them.
    /// </summary>
    public static class GVar
    {
        /// <summary>
        /// Folder of the running program, with a trailing separator.
        /// </summary>
        public static string CurrentPath = "";
        public static bool bIsX64;
        public static OSTYPE OsType = OSTYPE.UNKNOWN;
    }

    /// <summary>
    /// Helpers the programs share for files, processes and start-up values.
    /// </summary>
    public class ExpFunc
    {
        /// <summary>
        /// Fills GVar: program folder, 64-bit flag and kind of OS.
        /// </summary>
        public void Initial()
        {
            GVar.CurrentPath = AppDomain.CurrentDomain.BaseDirectory;
            GVar.bIsX64 = Environment.Is64BitOperatingSystem;
            GVar.OsType = GetOsType();
        }

        private OSTYPE GetOsType()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return OSTYPE.UNKNOWN;

            Version v = Environment.OSVersion.Version;
            bool x64 = GVar.bIsX64;

            // Without a manifest, Windows 10 and 11 report 6.2, so their numbers come from the registry.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key != null && key.GetValue("CurrentMajorVersionNumber") is int && (int)key.GetValue("CurrentMajorVersionNumber") == 10)
                {
                    int build = 0;
                    int.TryParse(key.GetValue("CurrentBuildNumber", "0") as string, out build);
                    return (build >= 22000) ? OSTYPE.WIN11 : OSTYPE.WIN10;
                }
            }

            if (v.Major == 5)
                return (v.Minor == 0) ? OSTYPE.WIN2K : (x64 ? OSTYPE.WINXP64 : OSTYPE.WINXP);
            if (v.Major == 6)
            {
                switch (v.Minor)
                {
                    case 0: return x64 ? OSTYPE.VISTA64 : OSTYPE.VISTA32;
                    case 1: return x64 ? OSTYPE.WIN7_64 : OSTYPE.WIN7;
                    case 2: return x64 ? OSTYPE.WIN8_64 : OSTYPE.WIN8;
                    case 3: return x64 ? OSTYPE.WIN81_64 : OSTYPE.WIN81;
                }
            }
            if (v.Major == 10)
                return (v.Build >= 22000) ? OSTYPE.WIN11 : OSTYPE.WIN10;
            return OSTYPE.UNKNOWN;
        }

        /// <summary>
        /// Deletes every file and sub folder, keeping the folder itself.
        /// </summary>
        public void EmptyFolder(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo fi in di.GetFiles())
            {
                fi.Attributes = FileAttributes.Normal;
                fi.Delete();
            }
            foreach (DirectoryInfo sub in di.GetDirectories())
            {
                EmptyFolder(sub.FullName);
                sub.Delete(true);
            }
        }

        /// <summary>
        /// Copies the files of src into dst (created if missing), and the sub folders too when bRecursive.
        /// </summary>
        public void DirectoryCopy(string sourceDirName, string destDirName, bool bRecursive)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory does not exist: " + sourceDirName);

            Directory.CreateDirectory(destDirName);

            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(destDirName, file.Name), true);

            if (bRecursive)
            {
                foreach (DirectoryInfo sub in dir.GetDirectories())
                    DirectoryCopy(sub.FullName, Path.Combine(destDirName, sub.Name), bRecursive);
            }
        }

        /// <summary>
        /// Byte count as text with a unit, e.g. "12.3 MB".
        /// </summary>
        public string GetSizeReadable(long size)
        {
            string[] units = { "Bytes", "KB", "MB", "GB", "TB" };
            double len = size;
            int order = 0;

            while (len >= 1024 && order < units.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return String.Format("{0:0.#} {1}", len, units[order]);
        }

        /// <summary>
        /// Runs exe and waits for it; exitCode gets its exit code. False when it cannot be started.
        /// </summary>
        public bool LaunchAndWait(string exe, string args, ref int exitCode, bool bHide)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(exe, args);
                psi.UseShellExecute = true;
                psi.WindowStyle = bHide ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;

                using (Process p = Process.Start(psi))
                {
                    if (p == null)
                        return false;
                    p.WaitForExit();
                    exitCode = p.ExitCode;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Kills every process with this name (no ".exe").
        /// </summary>
        public void KillProcess(string name)
        {
            foreach (Process p in Process.GetProcessesByName(name))
            {
                try
                {
                    p.Kill();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts Exe through the shell. Returns the exit code when bWait, otherwise 0 if started, 1 if not.
        /// </summary>
        public int ShellRun(string Exe, string strCmd, bool bShow, bool bWait)
        {
            int nRe = 1;
            ProcessStartInfo psi = new ProcessStartInfo(Exe, strCmd);
            psi.UseShellExecute = true;
            psi.WindowStyle = bShow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;

            try
            {
                using (Process p = Process.Start(psi))
                {
                    if (p != null && bWait)
                    {
                        p.WaitForExit();
                        nRe = p.ExitCode;
                    }
                    else
                    {
                        nRe = (p != null) ? 0 : 1;
                    }
                }
            }
            catch (Exception)
            {
                nRe = 1;
            }
            return nRe;
        }

        /// <summary>
        /// True when a process with this name (no ".exe") runs.
        /// </summary>
        public bool ProcessExist(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }
    }
}
