/*
 * Starts a background installer run and closes the window when it finishes. When the window loads,
 * it captures the UI synchronization context, tints a control with a color chosen from a registry
 * value and the WMI motherboard product name, then starts a worker thread. The worker reads
 * Install entries from Install_info.xml in the application directory and runs each listed program,
 * hidden and one at a time. Before each program it sends a status line to the UI through Adapter,
 * and it closes the window once the list ends. Errors in reading the XML, running a program or
 * choosing the color are swallowed, so an unreadable file gives an empty list and the window
 * closes at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.IO;//Use to System.IO.FileMode;
using System.Windows.Media;
using System.Diagnostics;//for Process
using System.Management;//for WMI
using Microsoft.Win32;

namespace Libinstaller
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        Color Default_Color;
        SolidColorBrush BG;

        /// <summary>
        /// Paths are built by plain string concatenation, so XML path values are appended directly
        /// to this directory string.
        /// </summary>
        private string Current_Path = "";
        private string Xml_File_path = "";
        private string LIB_Path = "";

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run here, on the UI thread and before the worker starts, because Adapter keeps
            // the current SynchronizationContext and every later Invoke sends through it.
            Adapter.Initialize();

            // The long is cast to uint, keeping its low 32 bits as packed ARGB.
            Default_Color = Int_To_Color((uint)Get_Default_Color_from_Appcenter());
            BG = new SolidColorBrush(Default_Color);
            Col_sel.Foreground = BG;

            //Get Current Path
            Current_Path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            Xml_File_path = Current_Path + "Install_info.xml";
            LIB_Path = Current_Path;

            // As a background thread it does not keep the process alive once the application shuts
            // down.
            Thread TD = new Thread(Install_Fun) { IsBackground = true };
            TD.Start();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Install_Fun()
        {
            List<Install_Info> Install_Info = Load_Xml();

            foreach (var Temp_Info in Install_Info)
            {
                try
                {
                    // Send blocks the worker until the UI thread has set the text, so the status
                    // always names the entry about to run.
                    Adapter.Invoke(
                    (obj) =>
                    {
                        Show_desp.Text = Temp_Info.Driver_Desp + " installing...";
                    }
                    ,
                    null
                    );

                    // Install_Path comes from the Driver_Path_Index attribute and is taken
                    // relative to the application directory.
                    string Driver_name = LIB_Path + Temp_Info.Install_Path;
                    string Driver_Args = Temp_Info.InstallArgs;
                    Run_Driver(Driver_name, Driver_Args);
                }
                catch
                {

                }
            }
            // Once all entries have run, the window is closed on the UI thread; as the startup
            // window, its closing ends the application.
            Adapter.Invoke(
            (obj) =>
            {
                Close();
            }
            ,
            null
            );
        }

        /// <summary>
        /// With UseShellExecute false, FileName must name an executable directly. The wait lasts at
        /// most 60 seconds (1000*60 ms). After a timeout, Close only releases the handle and the
        /// program keeps running while the next entry starts. Start failures such as a missing file
        /// are swallowed.
        /// </summary>
        private void Run_Driver(string Exe_file_name, string Args = "")
        {
            try
            {
                Process p = new Process();
                 p.StartInfo.FileName = Exe_file_name;
                p.StartInfo.Arguments = Args;
                p.StartInfo.UseShellExecute = false; 
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForExit(1000*60);
                p.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Static, so one captured context is shared process-wide. Initialize keeps only the first
        /// non-null context, and Invoke or BeginInvoke before it throws because Dispacher is still
        /// null.
        /// </summary>
        public static class Adapter
        {
            public static SynchronizationContext Dispacher { get; private set; }

            public static void Initialize()
            {
                if (Dispacher == null) Dispacher = SynchronizationContext.Current;
            }

            public static void Invoke(SendOrPostCallback d, object state)
            {
                Dispacher.Send(d, state);
            }

            public static void BeginInvoke(SendOrPostCallback d, object state)
            {
                Dispacher.Post(d, state);
            }
        }

        /// <summary>
        /// Holds the four attributes of one Install element.
        /// </summary>
        public struct Install_Info
        {
            public string Install_Path;
            public string Driver_Desp;
            public string InstallArgs;
            public string unInstallArgs;
        };


        /// <summary>
        /// If any of the four attributes is missing, Attributes[...] yields null and .Value throws.
        /// The outer catch then ends the loop, so entries parsed before the faulty element are kept
        /// and later ones are dropped.
        /// </summary>
        private List<Install_Info> Load_Xml()
        {
            List<Install_Info> Install_Info_list = new List<Install_Info>();
            FileStream fs = null;
            try
            {
                fs = new FileStream(Xml_File_path, FileMode.Open, FileAccess.Read);

                //XMLDocument
                XmlTextReader reader = new XmlTextReader(fs);
                // With no resolver, external resources such as DTDs referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.Load(reader);

                //Load AP Node
                XmlNodeList InstallNode = XmlDoc.GetElementsByTagName("Install");


                // GetElementsByTagName matches Install elements at any depth, in document order,
                // which sets the install order.
                foreach (XmlNode Node in InstallNode)
                {
                    Install_Info Install_Info = new Install_Info();

                    Install_Info.Driver_Desp = Node.Attributes["Driver_Desp"].Value;
                    Install_Info.Install_Path = Node.Attributes["Driver_Path_Index"].Value;
                    Install_Info.InstallArgs = Node.Attributes["InstallArgs"].Value;
                    Install_Info.unInstallArgs = Node.Attributes["UNInstallArgs"].Value;

                    Install_Info_list.Add(Install_Info);
                }
            }
            catch
            {

            }
            finally
            {
                // Closed in finally so the file handle is released even when parsing throws.
                if (fs != null) fs.Close();
            }
            return Install_Info_list;
        }

        /// <summary>
        /// On a little-endian machine GetBytes puts the lowest byte first, so index 3 is alpha.
        /// Example: 0xFFFF6400 gives bytes 00,64,FF,FF, which maps to A=FF, R=FF, G=64, B=00.
        /// </summary>
        public static System.Windows.Media.Color Int_To_Color(uint Argb)
        {
            byte[] color = BitConverter.GetBytes(Argb);
            return System.Windows.Media.Color.FromArgb(color[3], color[2], color[1], color[0]);
        }

        public uint Color_To_Int(System.Windows.Media.Color color)
        {
            // Inverse of Int_To_Color: packs A, R, G, B from the high byte down, so Colors.Red
            // gives 0xFFFF0000.
            return ((((uint)color.A) << 24) | (((uint)color.R) << 16) | (((uint)color.G) << 8) | (uint)(color.B));
        }

        /// <summary>
        /// Starts from 0xFFFF0000, which is returned unchanged if anything throws, if the key is
        /// null, or if the registry value is not -1 through 3.
        /// </summary>
        public long Get_Default_Color_from_Appcenter()
        {
            long Color = 0xFFFF0000;
            int regColor = 1;
            try

            {
                WMI m_WMI = new WMI();
                // Product names are compared by upper-case substring after removing "-CF".
                string PID = m_WMI.Product.Replace("-CF", "").ToUpper();

                // CreateSubKey opens the key for writing and creates it if absent. If that fails,
                // for example without write access, the catch keeps the default.
                RegistryKey myKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GIGABYTE\AppCenter");

                if (myKey != null)
                {
                    // A missing value gives -1. A value not stored as an integer makes the cast
                    // throw, which leaves the default.
                    regColor = (int)myKey.GetValue("Color", -1);

                    switch (regColor)
                    {
                        // Order matters: the more specific names come first. For example, "Z490
                        // VISION D" must be tested before "VISION" and "Z490", or that board would
                        // get F0F0F0 or FEFF00 instead of blue.
                        case -1:
                            if (PID.IndexOf("AORUS") != -1) Color = 0xFFFF6400;
                            else if (PID.IndexOf("Z490 VISION D") != -1) Color = Color_To_Int(Colors.Blue);  //Z490 Vision D
                            else if (PID.IndexOf("VISION") != -1) Color = 0xFFF0F0F0;  //Non WiFi
                            else if (PID.IndexOf("Z490") != -1) Color = 0xFFFEFF00;  //Z490
                            else if (PID.IndexOf("B460") != -1) Color = 0xFFFEFF00;  //B460 & Z490
                            else if (PID.IndexOf("H470") != -1) Color = 0xFFFEFF00;  //H470
                            else if (PID.IndexOf("B550M GAMING") != -1) Color = Color_To_Int(Colors.Red);
                            else if (PID.IndexOf("B550 GAMING X") != -1) Color = Color_To_Int(Colors.Red);
                            else if (PID.IndexOf("B550") != -1) Color = 0xFFFEFF00;  //B550 & Z590
                            else if (PID.IndexOf("A520") != -1) Color = 0xFFFEFF00;  //A520
                            else if (PID.IndexOf("Z590 GAMING") != -1) Color = 0xFFFF6400;
                            else Color = 0xFFFF6400;  //Z590 & other AMD
                            break;

                        // Same chain as -1 but without the AORUS test, and unmatched products fall
                        // back to blue rather than FF6400.
                        case 0:
                            if (PID.IndexOf("Z490 VISION D") != -1) Color = Color_To_Int(Colors.Blue);  //Z490 Vision D
                            else if (PID.IndexOf("VISION") != -1) Color = 0xFFF0F0F0;  //Non WiFi
                            else if (PID.IndexOf("Z490") != -1) Color = 0xFFFEFF00;  //Z490
                            else if (PID.IndexOf("B460") != -1) Color = 0xFFFEFF00;  //B460 & Z490
                            else if (PID.IndexOf("H470") != -1) Color = 0xFFFEFF00;  //H470
                            else if (PID.IndexOf("B550M GAMING") != -1) Color = Color_To_Int(Colors.Red);
                            else if (PID.IndexOf("B550 GAMING X") != -1) Color = Color_To_Int(Colors.Red);
                            else if (PID.IndexOf("B550") != -1) Color = 0xFFFEFF00;  //B550 & Z590
                            else if (PID.IndexOf("A520") != -1) Color = 0xFFFEFF00;  //A520
                            else if (PID.IndexOf("Z590 GAMING") != -1) Color = 0xFFFF6400;
                            else Color = Color_To_Int(Colors.Blue);
                            break;

                        // Values 1 to 3 pick a fixed color regardless of the product.
                        case 1:
                            Color = 0xFFFF6400;
                            break;

                        case 2:
                            Color = Color_To_Int(Colors.Green);  //Green
                            break;

                        case 3:
                            Color = Color_To_Int(Colors.Red);  //Red
                            break;
                    }
                    // Skipped if anything above throws, leaving the key to be released later.
                    myKey.Close();
                }
            }
            catch
            {

            }
            return Color;
        }
    }

    /// <summary>
    /// The constructor copies four static properties, and each one runs its WMI query again.
    /// </summary>
    public class WMI
    {
        public String BIOSVersion;  /*BIOS Version*/
        public String BIOS_Manufacturer;
        public String Base_board_Manufacturer;
        public String Product;

        public WMI()
        {
            this.BIOSVersion = mBIOSVersion;  /*BIOS Version*/
            this.BIOS_Manufacturer = mBIOS_Manufacturer;
            this.Base_board_Manufacturer = mBase_board_Manufacturer;
            this.Product = mProduct;
        }

        /// <summary>
        /// Created once per type and shared by both BIOS properties; each property read calls Get()
        /// afresh.
        /// </summary>
        private static ManagementObjectSearcher searcher_BIOS = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
        public static String mBIOSVersion
        {
            get
            {
                try
                {
                    foreach (ManagementObject BIOSInfo in searcher_BIOS.Get())
                    {
                        // Returns the value from the first instance only. An empty result gives
                        // "", and a null property makes ToString throw, which the catch also turns
                        // into "".
                        return BIOSInfo["SMBIOSBIOSVersion"].ToString();
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }
        public static String mBIOS_Manufacturer
        {
            get
            {
                try
                {
                    foreach (ManagementObject BIOSInfo in searcher_BIOS.Get())
                    {
                        return BIOSInfo["Manufacturer"].ToString();
                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Shared by mBase_board_Manufacturer and mProduct. As with the BIOS query, only the first
        /// board instance is read.
        /// </summary>
        private static ManagementObjectSearcher searcher_BaseBoard = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
        public static String mBase_board_Manufacturer
        {
            get
            {
                try
                {
                    foreach (ManagementObject BaseBoard in searcher_BaseBoard.Get())
                    {
                        return BaseBoard["Manufacturer"].ToString();
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }
        public static String mProduct
        {
            get
            {
                try
                {
                    foreach (ManagementObject BaseBoard in searcher_BaseBoard.Get())
                    {
                        return BaseBoard["Product"].ToString();
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }
    }
}
