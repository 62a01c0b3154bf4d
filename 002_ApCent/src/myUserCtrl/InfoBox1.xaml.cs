/*
 * Shows an update-state box whose text and picture are chosen by an UPD_FILTER value. Pictures
 * come from the skin-colored resource folder, and the built-in error picture is used when loading
 * fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace ApCent.myUserCtrl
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
            // Only F_UPATE and F_NOT_INST have text; any other value leaves the current text in
            // place.
            switch (uf)
            {
                case UPD_FILTER.F_UPATE:
                    txb_state.Text = App.strInfo58;
                    break;
                case UPD_FILTER.F_NOT_INST:
                    txb_state.Text = App.strInfo69;
                    break;
                default:
                    break;
            }
        }

        public void SetText(string str)
        {
            txb_state.Text = str;
        }

        public void SetImage(UPD_FILTER uf)
        {
            string olc_strB = "";
            switch (uf)
            {
                case UPD_FILTER.F_UPATE:
                    olc_strB = string.Format("pack://application:,,,/resc;component/Images/c{0}/update.png", App.skin_color); 
                    break;
                case UPD_FILTER.F_NOT_INST:
                    olc_strB = string.Format("pack://application:,,,/resc;component/Images/c{0}/notInst.png", App.skin_color);
                    break;
                default:
                    // Returning here keeps the current picture instead of building a Uri from an
                    // empty string.
                    return;
            }

            img_state.Source = LoadImg(new System.Uri(olc_strB));
        }

        private BitmapImage LoadImg(Uri uri)
        {
            BitmapImage xBmp = null;
            try
            {
                xBmp = new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                // A failing load is written to the log and replaced by the built-in error icon, so
                // a missing skin picture does not leave the exception to the caller.
                App.eLog.wrLog("[ex233]: LoadImg() fail, " + ex.Message, false);
                xBmp = new BitmapImage(new System.Uri("pack://application:,,,/Images/icon_Error.png"));
            }
            return xBmp;
        }
    }
}
