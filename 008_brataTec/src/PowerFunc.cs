using System;
using System.Runtime.InteropServices;

namespace brataTec.PowerFunc
{
    public enum PWR_REQ
    {
        /// <summary>
        /// Same value as EWX_REBOOT; the only request PwrFun carries out.
        /// </summary>
        PWR_REBOOT = 2
    }

    /// <summary>
    /// Restarts Windows through ExitWindowsEx, after taking the shutdown privilege.
    /// </summary>
    public static class PwrFunc
    {
        private const int EWX_REBOOT = 0x00000002;
        private const int EWX_FORCE = 0x00000004;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;

        /// <summary>
        /// Pack = 1 keeps the layout at 4 + 8 + 4 = 16 bytes, with the LUID at offset 4 as
        /// TOKEN_PRIVILEGES has it; default packing would move it to 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(int flg, int rea);

        /// <summary>
        /// Carries out the PWR_REQ request; false when Windows refuses it.
        /// </summary>
        public static bool PwrFun(int req)
        {
            // Any other request returns false before the token is touched.
            if (req != (int)PWR_REQ.PWR_REBOOT)
                return false;

            IntPtr htok = IntPtr.Zero;
            TokPriv1Luid tp;
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;

            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                return false;
            if (!LookupPrivilegeValue(null, "SeShutdownPrivilege", ref tp.Luid))
                return false;
            // Its result is not checked; without the privilege, ExitWindowsEx fails and false is
            // returned.
            AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);

            // EWX_FORCE ends programs without asking them to close, so their unsaved data is lost.
            return ExitWindowsEx(EWX_REBOOT | EWX_FORCE, 0);
        }
    }
}
