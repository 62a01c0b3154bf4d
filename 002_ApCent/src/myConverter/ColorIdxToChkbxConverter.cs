/*
 * Maps a bound value to the checked-box image in the resc resource assembly's folder named after
 * that value, falling back to an error icon; conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ApCent.myConverter
{
    public class ColorIdxToChkbxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(ImageSource))
            {
                throw new InvalidOperationException("The target must be a ImageSource!");
            }

            // The value goes straight into the folder name, so a value of 3 gives
            // Images/c3/checked.png.
            string chkFilename = String.Format("pack://application:,,,/resc;component/Images/c{0}/checked.png", value);

            return LoadImg(new Uri(chkFilename));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private BitmapImage LoadImg(Uri uri)
        {
            BitmapImage src = null;

            try
            {
                src = new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                App.eLog.wrLog("[ex239]: LoadImg() fail, " + ex.Message, false);
                // This fallback load is outside the try, so if it fails, the exception reaches the
                // caller.
                src = new BitmapImage(new Uri("pack://application:,,,/Images/icon_Error.png"));
            }

            return src;
        }// end of LoadImage()
    }
}
