using System.Runtime.InteropServices;

namespace brataTec.Display
{
    /// <summary>
    /// Resolution level of the primary screen.
    /// </summary>
    public enum Goffset
    {
        GR_1080P = 0,
        GR_4K = 1
    }

    public static class MonitorInfo
    {
        private const int SM_CYSCREEN = 1;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Height of the primary screen in pixels.
        /// </summary>
        public static int monitorHeight
        {
            get { return GetSystemMetrics(SM_CYSCREEN); }
        }
    }
}
