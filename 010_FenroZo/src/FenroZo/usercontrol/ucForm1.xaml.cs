/*
 * A list row for one update item, with a checkbox, an icon, a name, a version, a size and a
 * description. SetText fills the text blocks and puts App.strInfo78 in place of any missing value.
 * SetIcon and SetIcon2 load the icon with fallbacks down to a built-in default image. Clicking the
 * checkbox raises NotifySelectEvent so the owner can react to the new IsSelected state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using HTTP_LIB;

namespace FenroZo.usercontrol
{
    /// <summary>
    /// ucForm1.xaml 的交互逻辑
    /// </summary>
    public partial class ucForm1 : UserControl
    {
        /// <summary>
        /// Default label for the version line; SetText passes it by reference to
        /// App.GetMultiLangStr(75, ...) before each use.
        /// </summary>
        string strVersion = "Version";
        private string m_itemName = "";
        private string m_newVer = "";

        public string ItemName
        {
            get { return m_itemName; }
            set { m_itemName = value; }
        }
        public string str_newVer 
        {
            get { return m_newVer; }
            set { m_newVer = value; }
        }

        public bool IsSelected
        {
            get
            {
                return chkbx_select.IsChecked.Value;
            }
            set
            {
                if (value != chkbx_select.IsChecked.Value)
                {
                    chkbx_select.IsChecked = value;
                }
            }
        }

        public EventHandler NotifySelectEvent = null;

        public ucForm1()
        {
            InitializeComponent();
        }

        public void SetText(string item_name, string new_ver, string description, string size)
        {
            App.GetMultiLangStr(75, ref strVersion);
            // A null or empty name or version falls back to App.strInfo78. ItemName and str_newVer
            // return these stored fields, not the raw arguments.
            if (item_name == null || item_name == "")
            {
                m_itemName = App.strInfo78;
            }
            else
            {
                m_itemName = item_name;
            }

            if(new_ver == null || new_ver == "")
            {
                m_newVer = App.strInfo78;
            }
            else
            {
                m_newVer = new_ver;
            }

            if (description == null || description == "")
            {
                txb_ItemDesc.Text = App.strInfo78;
            }
            else
            {
                // HTML line breaks in the description become newlines, so the text block shows
                // them as separate lines.
                if(description.Contains("<br>"))
                {
                    description = description.Replace("<br>", "\n");
                }

                txb_ItemDesc.Text = description;
            }

            txb_DisplayName.Text = m_itemName;
            // For example, with the default label and new_ver "1.2" this shows "Version: 1.2".
            txb_ItmVer.Text = string.Format("{0}: {1}", strVersion, m_newVer);
            txb_ItmSize.Text = App.strInfo79 + ": " + size;
        }

        public void SetIcon(Uri uri)
        {
            try
            {
                Img_app_ico.Source = new BitmapImage(uri);
            }
            catch (Exception)
            {
                Img_app_ico.Source = new BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
            }
        }

        public void SetIcon2(UpdInfo ui)
        {
            bool bApIcon = true;
            try
            {
                // The first choice is the packaged icon numbered by ApNum, so ApNum 5 gives
                // apico5.png. If that throws, the item's own _icon URI is tried, and the local
                // dt12.png is the last resort.
                string str = string.Format("pack://application:,,,/resc;component/Images/apico/apico{0}.png",ui.ApNum);
                Img_app_ico.Source = new BitmapImage(new Uri(str));
            }
            catch (Exception)
            {
                bApIcon = false;
            }
            if(!bApIcon)
            {
                try
                {
                    Img_app_ico.Source = new BitmapImage(new Uri(ui._icon));
                }
                catch (Exception)
                {
                    Img_app_ico.Source = new BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
                }
            }
        }
       
        /// <summary>
        /// Forwards the click with this row as sender, so a handler can read IsSelected from it.
        /// </summary>
        private void Chkbx_Click(object sender, EventArgs e)
        {
            if(NotifySelectEvent!=null)
            {
                NotifySelectEvent(this, e);
            }
        }
    }
}
