/*
 * Sets up the WPF application object with a shared log, native entry points for reading INI values
 * and calling two native libraries, and a startup check so only one process runs at a time. The
 * native declarations are public and static, so other code calls them through App.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using brataTec;

namespace gcupd
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        // ログファイルのインスタンス化、ログファイル名指定
        public static LogFile eLog = new LogFile("gcupd");

        /// <summary>
        /// Kept in a field so the named mutex stays referenced, and so stays owned, while the
        /// process runs.
        /// </summary>
        private Mutex mutex;

        // lpSection: セクション名(ini の[ ]で囲われた名前)
        // lpKeyName: キー名
        // lpDefault: 初期値(指定したキーが無かった場合に取得する文字列)
        // lpRetString: 取得した文字列(出力用)
        // nSize: 取得する文字列のバッファサイズ
        // lpFileName: INI ファイル名
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(
            String section, String key, String def, StringBuilder retVal, int size, String filePath);

        // lpSection: セクション名(ini の[ ]で囲われた名前)
        // lpKeyName: キー名
        // nDefault: 初期値(指定したキーが無かった場合に取得する数値)
        // lpFileName: INI ファイル名
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(
            String section, String key, int def, String filePath);

        [DllImport("BDR_info.dll", EntryPoint = "GetFunction", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BDRGetFunction(int x, string sVal);

        /// <summary>
        /// The caller allocates each byte buffer and passes its length alongside.
        /// </summary>
        [DllImport("FBIOS.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BiosUpdateCheck([MarshalAs(UnmanagedType.LPArray)] byte[] bArray, uint BufLen);
        [DllImport("FBIOS.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get_Bios_Info([MarshalAs(UnmanagedType.LPArray)]
                          byte[] buf, int bufSize);

        // 並列実行されていないかチェック
        protected override void OnStartup(StartupEventArgs e)
        {
            // すでに起動しているかチェック
            bool mutexResults;
            // Asks for initial ownership; mutexResults is true only when this call created the
            // named mutex.
            this.mutex = new Mutex(true, "mut_gcupd", out mutexResults);
            if (mutexResults == false)
            {
                // A second instance ends at once with exit code 0.
                Environment.Exit(0);
            }
        }
    }
}
