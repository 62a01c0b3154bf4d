/*
 * Shows an update-filter state as a text line and an icon. SetText either picks one of three App
 * strings or takes any string, and SetImage builds a skin-specific resource URI and loads it
 * through LoadImg. For a filter value outside the three handled cases, both filter-based setters
 * leave the control unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// InfoBox1.xaml 的互動邏輯
    /// </summary>
    public partial class InfoBox1 : UserControl
    {
        public InfoBox1()
        {
            InitializeComponent();
        }

        public void SetText(UPD_FILTER uf)
        {
            switch(uf)
            {
                case UPD_FILTER.F_UPATE:
                    this.txb_state.Text = App.strInfo68;
                    break;
                case UPD_FILTER.F_NOT_INST:
                    this.txb_state.Text = App.strInfo69;
                    break;
                case UPD_FILTER.F_ALL:
                    this.txb_state.Text = App.strInfo70;
                    break;
            }
        }

        public void SetText(string str)
        {
            this.txb_state.Text = str;
        }

        public void SetImage(UPD_FILTER uf)
        {
            // The folder is c followed by App.skin_color inside the resc assembly, so skin 2 and
            // F_UPATE give .../Images/c2/update.png.
            string strUri = "";
            switch(uf)
            {
                case UPD_FILTER.F_UPATE:
                    strUri = string.Format("pack://application:,,,/resc;component/Images/c{0}/update.png", App.skin_color);
                    break;
                case UPD_FILTER.F_NOT_INST:
                    strUri = string.Format("pack://application:,,,/resc;component/Images/c{0}/notInst.png", App.skin_color);
                    break;
                case UPD_FILTER.F_ALL:
                    strUri = string.Format("pack://application:,,,/resc;component/Images/c{0}/all.png", App.skin_color);
                    break;
                default:
                    return;
            }
            Uri uri = new Uri(strUri);
            this.img_state.Source = LoadImg(uri);
        }

        private BitmapImage LoadImg(Uri uri)
        {
            // On failure the error is logged and null is returned, so SetImage empties the image
            // slot rather than keeping the old picture.
            BitmapImage bi = null;
            try
            {
                bi = new BitmapImage(uri);
            }
            catch (Exception e)
            {
                App.eLog.wrLog("[ex233]: LoadImg() fail, " + e.Message, true);
            }
            return bi;
        }

    }
}
