/*
 * A WPF user control that stands for one application button, showing its icon, its name and two
 * status lights. The constructor stores the application details, loads the normal icon through
 * LoadImg and, when a resident application name is given, starts a background task. That task
 * checks every two seconds for running processes with that name and marshals each state change to
 * the UI thread via the Dispatcher, which switches the run light and the reside flag. Setting
 * bDisable switches the disable light independently.
 */
namespace ApCent.myUserCtrl
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;
    using System.Threading.Tasks;

    public partial class AppBtn : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so the text can be bound or styled from XAML; the
        /// ToolTipText CLR property only wraps GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty
                .Register("ToolTipText", typeof(string), typeof(AppBtn));

        private BitmapImage btn_nor = null;
        private BitmapImage btn_on = null;
        private delegate void ChgResideState(bool running);
        private string BtnOnPic = "";
        private string BtnNorPic = "";
        /// <summary>
        /// Starts true and is cleared only by LoadImg when an image fails to load; callers read it
        /// through bInitOk.
        /// </summary>
        private bool init_ok = true;
        /// <summary>
        /// Mirrors whether the run light is shown; written by ResideState on the UI thread and read
        /// by the polling loop to skip needless dispatcher calls.
        /// </summary>
        private bool reside = false;
        private bool disabled = false;

        public string ToolTipText
        {
            set { SetValue(ToolTipTextProperty, value); }
            get { return GetValue(ToolTipTextProperty) as string; }
        }

        public int ApNum { get; set; }

        public int ap_index { get; set; }

        public string ApName { get; set; }

        public string Ver { get; set; }

        public string ExePath { get; set; }

        public string ResideAp { get; set; }

        public bool bInitOk
        {
            get
            {
                return init_ok;
            }
            set
            {
            }
        }

        public bool bResideNow
        {
            get
            {
                return reside;
            }
            set
            {
            }
        }

        /// <summary>
        /// Only a real change of value reaches SetDisableState, so assigning the same value twice
        /// does nothing.
        /// </summary>
        public bool bDisable
        {
            set
            {
                if (disabled != value)
                {
                    disabled = value;
                    this.SetDisableState(disabled);
                }
            }
            get
            {
                return disabled;
            }
        }

        public AppBtn()
        {
            this.InitializeComponent();
        }

        public AppBtn(int index, string apName, int apNum, string ver, 
            string Exe, string btnNor, string btnOn, string reside_ap)
        {
            this.InitializeComponent();

            //---- 紀錄 btn pic
            this.BtnNorPic = btnNor;

            //---- Ap 及 version 資訊
            this.txb_ApName.Text = this.ApName = apName;
            this.ApNum = apNum;
            this.Ver = ver;

            this.ap_index = index;
            this.ExePath = Exe;

            //---- 載入 btn 圖檔
            this.img_App.Source = (this.btn_nor = this.LoadImg(new Uri(btnNor)));

            this.ResideAp = reside_ap;

            //---- Ap 相依性
            if ((this.ResideAp != null) && (this.ResideAp != ""))
            {
                // Polling runs as a thread-pool task so the constructor returns at once.
                Task.Factory.StartNew(ChkResideTask);
            }
        }

        /// <summary>
        /// Never throws: any exception from building the BitmapImage is logged, the built-in error
        /// icon is returned instead and init_ok is set false.
        /// </summary>
        private BitmapImage LoadImg(Uri uri)
        {
            BitmapImage png = null;
            try
            {
                png = new BitmapImage(uri); 
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex114]: " + ex.Message, false);
                png = new BitmapImage(new Uri(@"pack://application:,,,/Images/icon_Error.png"));
                this.init_ok = false;
            }
            return png;
        }

        private BitmapImage GetNormalPic(string picPath)
        {
            int index = -1;
            if ((picPath == "") || (picPath == null))
            {
                return null;
            }

            index = picPath.IndexOf("sz");
            if (index == -1)
            {
                return null;
            }

            // The three characters starting at "sz" are replaced by "sz" plus App.resolution; with
            // resolution 2, "btn_sz1.png" becomes "btn_sz2.png". An empty path or one without "sz"
            // gives null.
            string res = picPath.Substring(index, 3);
            string tar = "sz" + App.resolution.ToString();
            if (res != tar)
            {
                picPath = picPath.Replace(res, tar);
            }
            return LoadImg(new Uri(picPath));
        }

        private BitmapImage GetHoverPic(string picPath)
        {
            int index = -1;
            string strcolor = "";

            // Lowercasing first lets "Color" match too, so the loaded path is entirely lowercase.
            picPath = picPath.ToLower();
            index = picPath.IndexOf("color");
            if (index == -1)
            {
                return null;
            }

            // The six characters "colorN" are swapped for the current skin colour; with skin_color
            // 3, "icon_color1.png" becomes "icon_color3.png". Replace changes every occurrence in
            // the path.
            strcolor = picPath.Substring(index, 6);
            picPath = picPath.Replace(strcolor, "color" + App.skin_color.ToString());

            return LoadImg(new Uri(picPath));
        }

        private void SetDisableState(bool bDisab)
        {
            // Disabling hides the run light and shows the disable light; enabling hides only the
            // disable light and does not bring the run light back.
            if (bDisable == true)
            {
                //===== Run 燈滅, Disable 燈亮
                if (this.img_runPoint.Visibility == Visibility.Visible)
                {
                    this.img_runPoint.Visibility = Visibility.Hidden;
                }
                this.img_disPoint.Visibility = Visibility.Visible;
            }
            //---- Disable 燈滅
            else
            {
                this.img_disPoint.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher, so the run light and the reside flag
        /// change together.
        /// </summary>
        private void ResideState(bool bOn)
        {
            //---- 相依 Ap Off
            if (bOn == false)
            {
                this.img_runPoint.Visibility = Visibility.Hidden;
                reside = false;
            }
            //---- 相依 Ap On
            else
            {
                this.img_runPoint.Visibility = Visibility.Visible;
                reside = true;
            }
        }

        private void ChkResideTask()
        {
            ChgResideState DeleChkStatus = new ChgResideState(ResideState);
            //---- 判斷 Ap 是否正在執行
            string fname = "";
            int index = -1;
            
            if ((this.ResideAp == "") || (this.ResideAp == null))
            {
                return;
            }

            // The text before the first dot is the process name, because GetProcessesByName takes
            // a name without an extension; "agent.exe" becomes "agent".
            index = this.ResideAp.IndexOf('.');
            if (index != -1)
            {
                fname = this.ResideAp.Substring(0, index);
            }
            else
            {
                fname = this.ResideAp;
            }
           
            // Loops with no exit condition; ResideState is invoked only when the process check
            // disagrees with reside.
            while (true)
            {
                //---- 取得 Process 數量
                Process[] pri = Process.GetProcessesByName(fname);
                if (pri.Length != 0)  //---- 目前 Ap 正在 Run
                {
                    //---- Reside 燈未亮
                    if (!reside)
                    {
                        // Dispatcher.Invoke blocks this background thread until the UI thread has
                        // run ResideState.
                        this.Dispatcher.Invoke(DeleChkStatus, true);
                    }
                }
                else  //---- 目前 Ap 未在 Run
                {
                    //---- Reside 燈已亮
                    if (reside)
                    {
                        this.Dispatcher.Invoke(DeleChkStatus, false);
                    }
                }

                // Waits two seconds between process checks.
                Thread.Sleep(2 * 1000);
            }
        }
    }
}
