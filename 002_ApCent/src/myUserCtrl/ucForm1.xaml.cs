/*
 * Shows one non-BIOS update as a row with an icon, name, version, size, description and checkbox,
 * and reports checkbox clicks through NotifySelectEvent. SetText fills the labels and keeps the
 * name, version and size so that ChangLanguage can rebuild them later. ChangLanguage uses the
 * current App strings and the description stored for App.CurLangId. The SetIcon methods take the
 * image from a Uri, a numbered bundled icon or a .ico resource, and SetIcon and SetIcon2 fall back
 * to dt12.png when loading fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace ApCent.myUserCtrl
{
    public partial class ucForm1 : UserControl, IComponentConnector
    {
        public EventHandler NotifySelectEvent;

        /// <summary>
        /// Keyed by language id; GetMultiDesc needs an "eng" entry to fall back on.
        /// </summary>
        public Dictionary<string, string> dicMultiLangDesc;

        public string ItemName
        {
            get
            {
                return this.m_itemName;
            }
            set
            {
                this.m_itemName = value;
            }
        }

        public string str_newVer
        {
            get
            {
                return this.m_newVer;
            }
            set
            {
                this.m_newVer = value;
            }
        }

        /// <summary>
        /// Backed by the checkbox itself; the setter writes only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.chkbx_select.IsChecked.Value;
            }
            set
            {
                if (value != this.chkbx_select.IsChecked.Value)
                {
                    this.chkbx_select.IsChecked = value;
                }
            }
        }

        private string m_itemName = "";

        private string m_newVer = "";

        /// <summary>
        /// Kept from SetText so ChangLanguage can repeat the size in the newly localised label.
        /// </summary>
        private string sSize = "";

        public ucForm1()
        {
            this.InitializeComponent();
        }

        ~ucForm1()
        {
        }

        /// <summary>
        /// Takes the description from dicMultiLangDesc rather than from the text passed to SetText,
        /// so the &lt;br&gt; replacement done in SetText does not apply here.
        /// </summary>
        public void ChangLanguage()
        {
            this.txb_ItemDesc.Text = this.GetMultiDesc();
            this.txb_ItmVer.Text = string.Format("{0}: {1}", App.strInfo75, this.m_newVer);
            this.txb_ItmSize.Text = App.strInfo79 + ": " + this.sSize;
        }

        public void SetText(string item_name, string new_ver, string description, string size)
        {
            this.sSize = size;
            // A null or empty name, version or description is replaced by App.strInfo78; size is
            // shown exactly as given.
            if (item_name == null || item_name == "")
            {
                this.m_itemName = App.strInfo78;
            }
            else
            {
                this.m_itemName = item_name;
            }
            if (new_ver == null || new_ver == "")
            {
                this.m_newVer = App.strInfo78;
            }
            else
            {
                this.m_newVer = new_ver;
            }
            if (description == null || description == "")
            {
                this.txb_ItemDesc.Text = App.strInfo78;
            }
            else
            {
                // Turns the HTML line break into a newline for the TextBlock.
                if (description.Contains("<br>"))
                {
                    description = description.Replace("<br>", "\n");
                }
                this.txb_ItemDesc.Text = description;
            }
            this.txb_DisplayName.Text = this.m_itemName;
            this.txb_ItmVer.Text = string.Format("{0}: {1}", App.strInfo75, this.m_newVer);
            this.txb_ItmSize.Text = App.strInfo79 + ": " + size;
        }

        public void SetIcon(Uri uri)
        {
            try
            {
                this.Img_app_ico.Source = new BitmapImage(uri);
            }
            catch (Exception)
            {
                this.Img_app_ico.Source = new BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
            }
        }

        /// <summary>
        /// First tries the bundled apico{ApNum}.png, so ApNum 5 gives apico5.png. OnLoad caching
        /// loads the image during EndInit, so a missing resource surfaces inside the try. If that
        /// fails, _icon is tried as a Uri, and then dt12.png.
        /// </summary>
        public void SetIcon2(UpdInfo ui)
        {
            bool bApIcon = true;
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(string.Format("pack://application:,,,/resc;component/Images/apico/apico{0}.png", ui.ApNum));
                bitmapImage.EndInit();
                this.Img_app_ico.Source = bitmapImage;
            }
            catch (Exception)
            {
                bApIcon = false;
            }
            if (!bApIcon)
            {
                try
                {
                    this.Img_app_ico.Source = new BitmapImage(new Uri(ui._icon));
                }
                catch (Exception)
                {
                    this.Img_app_ico.Source = new BitmapImage(new Uri("pack://application:,,,/Images/dt12.png"));
                }
            }
        }

        /// <summary>
        /// Loads a .ico from an application resource with System.Drawing and converts it with
        /// IconReader.ToImageSource; unlike the other setters it has no fallback.
        /// </summary>
        public void SetIcon3(Uri uri)
        {
            Icon icon = new Icon(Application.GetResourceStream(uri).Stream);
            this.Img_app_ico.Source = IconReader.ToImageSource(icon);
        }

        /// <summary>
        /// Looks up App.CurLangId and falls back to the "eng" entry when the id is missing or maps
        /// to "unknown"; an id that is absent from the dictionary therefore yields the "eng" text.
        /// </summary>
        private string GetMultiDesc()
        {
            string result = "";
            if (!this.dicMultiLangDesc.TryGetValue(App.CurLangId, out result) || result == "unknown")
            {
                result = this.dicMultiLangDesc["eng"];
            }
            return result;
        }

        /// <summary>
        /// Passes the row itself as sender so that ucExpander.NotifyItemSelected can cast it back
        /// to ucForm1.
        /// </summary>
        private void Chkbx_Click(object sender, EventArgs e)
        {
            if (this.NotifySelectEvent != null)
            {
                this.NotifySelectEvent(this, e);
            }
        }
    }
}
