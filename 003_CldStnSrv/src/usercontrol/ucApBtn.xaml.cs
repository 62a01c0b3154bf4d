/*
 * Implements an application button that switches between a normal image and a hover/selected
 * image. It also shows a red dot while its application stays running. Normal images come from the
 * shared Images folder. Hover images and the dot come from the Images/colorN folder for the
 * current App.skin_color. The colour used for the last load is remembered, so a skin change is
 * picked up on the next hover. Image loads that fail are logged and yield null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using brataTec;

namespace CldStnSrv.usercontrol
{
    /// <summary>
    /// ucApBtn.xaml 的交互逻辑
    /// </summary>
    public partial class ucApBtn : UserControl
    {
        /// <summary>
        /// Skin index used for the last hover-image load; MouseOnState compares it with
        /// App.skin_color to decide whether to reload.
        /// </summary>
        private int uiColor = 0;
        private BitmapImage bm_Nor, bm_Hover;
        private bool selected = false;
        private bool reside = false;

        // 呈现类型
        public ACTPage ApType { get; set; }
        public string ResideAp { get; set; }
        /// <summary>
        /// The image is refreshed only when the value actually changes.
        /// </summary>
        public bool bIsSelected
        {
            get { return selected; }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    SetPic();
                }
            }
        }
        /// <summary>
        /// Toggles the red dot's visibility, and only on an actual change.
        /// </summary>
        public bool bResideNow
        {
            get { return reside; }
            set 
            {                
                if (value != reside)
                {
                    reside = value;
                    SetResideStatus();
                }
            }
        }

        public ucApBtn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ApType must be set before Loaded fires, because both loaders switch on it; the HC button
        /// starts out showing its hover image.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // 读入按键样式
            GetNorPic();
            GetHoverPic();

            // 是否选中Hotcan按键
            if (ApType == ACTPage.P_HC)
            {
                img_Ap.Source = bm_Hover;
            }
        }

        public void ReloadPointColor()
        {
            BitmapImage pointPic;

            // Nothing is reloaded while the red dot is not shown.
            if (!reside)
                return;

            pointPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/rsPoint.png", App.skin_color)));  
            if (pointPic != null)
            {
                img_Point.Source = pointPic;
            }           
        }
        /// <summary>
        /// On mouse leave, a selected button keeps its hover image.
        /// </summary>
        public void MouseOnState(bool bOn)
        {
            if (uiColor != App.skin_color)
                GetHoverPic();

            if (bOn)
                img_Ap.Source = bm_Hover;
            else
            {
                if (!selected)
                    img_Ap.Source = bm_Nor;
            }
        }

        // 参数 strPath 中皮肤水色颜色不正确则修正
        private Uri GetColorPic(string strPath)
        {
            int i = -1;
            string colorDir = "";

            strPath = strPath.ToLower();

            // 找颜色值位子，图档存放在 color0 ~ color3 子目录
            i = strPath.IndexOf("color");

            if (i == -1)
                return null;

            // 取颜色值
            colorDir = strPath.Substring(i, 6);

            //与皮肤水色不一致则修正
            if (strPath.Substring(i + 6, 1) != App.skin_color.ToString())
                strPath = strPath.Replace(colorDir, "color" + App.skin_color.ToString());


            return new Uri(strPath);
        }

        // 读入按键样式(鼠标停留各类)
        private void GetHoverPic()
        {
            BitmapImage hoverPic = null, rsPointPic = null;

            switch (ApType)
            {
                case ACTPage.P_AG:
                    hoverPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/ag_on.png", App.skin_color)));
                    break;

                case ACTPage.P_HC:
                    hoverPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/hc_on.png", App.skin_color)));
                    break;

                case ACTPage.P_HS:
                    hoverPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/hs_on.png", App.skin_color)));
                    break;

                case ACTPage.P_RC:
                    hoverPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/rc_on.png", App.skin_color)));
                    break;

                case ACTPage.P_RO:
                    hoverPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/ro_on.png", App.skin_color)));
                    break;
            }

            // A failed load keeps the previous hover image instead of storing null.
            if (hoverPic != null)
                bm_Hover = hoverPic;

            // 停留在前台运行的红点按钮图档
            rsPointPic = GetPic(new Uri(string.Format("pack://application:,,,/Images/color{0}/rsPoint.png", App.skin_color)));
            if (rsPointPic != null)
            {
                img_Point.Source = rsPointPic;
            }

            uiColor = App.skin_color;
        }

        // 读入按键样式(正常状态)
        private void GetNorPic()
        {
            switch (ApType)
            {
                case ACTPage.P_AG:
                    img_Ap.Source = bm_Nor = GetPic(new Uri("pack://application:,,,/Images/ag_nor.png"));
                    break;

                // The HC case only stores the normal image and does not display it, because
                // Grid_Loaded shows the hover image for HC.
                case ACTPage.P_HC:
                    bm_Nor = GetPic(new Uri("pack://application:,,,/Images/hc_nor.png"));
                    break;

                case ACTPage.P_HS:
                    img_Ap.Source = bm_Nor = GetPic(new Uri("pack://application:,,,/Images/hs_nor.png"));
                    break;

                case ACTPage.P_RC:
                    img_Ap.Source = bm_Nor = GetPic(new Uri("pack://application:,,,/Images/rc_nor.png"));
                    break;

                case ACTPage.P_RO:
                    img_Ap.Source = bm_Nor = GetPic(new Uri("pack://application:,,,/Images/ro_nor.png"));
                    break;
            }
        }

        private void SetPic()
        {
            img_Ap.Source = (selected) ? bm_Hover : bm_Nor;
        }

        private void SetResideStatus()
        {
            if (reside)
            {
                img_Point.Visibility = Visibility.Visible;
            }
            else
                img_Point.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns null rather than throwing when the image cannot be created, and writes the
        /// reason to the event log.
        /// </summary>
        private BitmapImage GetPic(Uri uri)
        {
            BitmapImage bm = null;

            try
            {
                bm = new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex110]: GetPic() fail, " + ex.Message, true);
            }

            return bm;
        }
    }
}
