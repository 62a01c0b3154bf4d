/*
 * Backs one selectable row of an update list. SetText fills the name, version, description and
 * size text blocks and stores the name and version in fields. SetIcon and the color setters
 * restyle the row. A left-button press followed by a release toggles the check image and raises
 * NotifyClickCheckBoxEvent. The Selected property and the mouse handlers share the checked state
 * in bChecked, and both swap Img_CheckBox between the skin-colored checked picture and the common
 * unchecked one. Only a mouse click raises the event; assigning Selected changes the state and
 * image without it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace FenroZo
{
    /// <summary>
    /// Signature for click notifications; the sender passed is the ucForm3 whose box was toggled.
    /// </summary>
    public delegate void NotifyClickCheckBoxDelegate(object sender);

    //组件1 更新详细所用的可选项 [√] AppName Version Size
    public partial class ucForm3 : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Raised after a click has already flipped bChecked, so a handler reading Selected sees
        /// the new state.
        /// </summary>
        public event NotifyClickCheckBoxDelegate NotifyClickCheckBoxEvent;
        //app信息
        private string exe_path = "";//应用程序目录
        //app更新数据
        private string m_newVer = "";   //app程序更新版本号
        private string m_itemName = "";   //app程序更新名字
        
        private bool bChecked = false; //是否被选中
        /// <summary>
        /// Set on press and cleared by the release that toggles, so a release with no matching
        /// press changes nothing.
        /// </summary>
        private bool bLBDown = false; //左键是否按下，用于判断鼠标指针是否拖动
        /// <summary>
        /// Label shown before the version. SetText refreshes it on every call through
        /// App.GetMultiLangStr(75, ref strVersion).
        /// </summary>
        private string strVersion = "Version";  //多语言字符缓冲区
        

        public ucForm3()
        {
            InitializeComponent();
        }

        //是否选中
        public bool Selected
        {
            get { return bChecked; }
            set
            {
                bChecked = value;
                if (bChecked)
                {
                    // App.skin_color picks the color{n} folder, so the checked picture follows the
                    // current skin; the unchecked picture is one shared file.
                    string PicName = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    Img_CheckBox.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(PicName));
                }
                else
                {
                    Img_CheckBox.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                }
            }

        }

        //新应用名字
        public string ItemName
        {
            // Returns what SetText stored, including the Unknown fallback; setting it does not
            // update txb_DisplayName.
            get { return m_itemName; }
            set { m_itemName = value; }

        }

        //应用相对路径
        public string ExePath
        {
            get { return exe_path; }
            set { exe_path = value; }

        }

        //应用新版本
        public string str_newVer
        {
            // Same field SetText fills; assigning here leaves txb_ItmVer unchanged.
            get { return m_newVer; }
            set { m_newVer = value; }

        }

        //设置头，版本，描述，大小信息
        public void SetText(string item_name, string new_ver, string description, string size)
        {
            string strUnknown = "Unknown";
            App.GetMultiLangStr(75, ref strVersion);

            // Null and empty both fall back to strUnknown, and that fallback is what ItemName
            // later returns.
            if ((item_name == null) || item_name == "")
            {
                m_itemName = strUnknown;
            }
            else
            {
                m_itemName = item_name;
            }

            //显示版本
            if ((new_ver == null) || new_ver == "")
            {
                m_newVer = strUnknown;
            }
            else
            {
                m_newVer = new_ver;
            }

            if ((description == null) || description == "")
            {
                txb_ItemDesc.Text = strUnknown;
            }
            else
            {
                //后台换行符是'<br>' 需要转换成 "\n" <br仅表示换行  \n 换行符表软回车 相对<br>可以产生一个空行 美感
                if (description.Contains("<br>"))
                {
                    // For example "New<br>Fixed bugs" is shown on two lines.
                    description = description.Replace("<br>", "\n");
                }
                
                txb_ItemDesc.Text = description;
            }

            //设置Display字符
            txb_DisplayName.Text = m_itemName;

            // Example: strVersion "Version" and new_ver "2.1" give "Version: 2.1". A size of "12 MB"
            // gives "Size: 12 MB".
            txb_ItmVer.Text = string.Format("{0}: {1}", strVersion, m_newVer);
            // size is not checked: a null size concatenates as empty, giving "Size: ".
            txb_ItmSize.Text = "Size: " + size;
        }//SetText() end

        //设置ico图标
        public void SetIcon(Uri uri)
        {
            Img_app_ico.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
        }//SetIcon() end

        //设置文字颜色
        public void SetTextColor(Brush brsh)
        {
            // One brush goes to the border, the version, size and name text, and the control's own
            // BorderBrush; txb_ItemDesc keeps its foreground.
            rootBodr.BorderBrush = txb_ItmVer.Foreground = txb_ItmSize.Foreground = txb_DisplayName.Foreground
                                 = this.BorderBrush  = brsh;
        }

        //设置CheckBox显示的Image颜色
        public void SetCheckBoxColor(System.Windows.Media.Imaging.BitmapImage bmi)
        {
            // Replaces only the picture and leaves bChecked untouched, so the next Selected
            // assignment or click overwrites this image.
            Img_CheckBox.Source = bmi;
        }

        //处理点选事件
        private void NotifyClickCheckBox()
        {
            // Skipped when no handler is attached, so a click then only changes local state.
            if (NotifyClickCheckBoxEvent != null)
            {
                NotifyClickCheckBoxEvent(this);
            }
        }//NotifyClickCheckBox() end

        //左键按下
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bLBDown = true;
        }

        //左键按下 又 抬起 所以状态为单击
        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The toggle, image swap and flag reset all happen before the notification, so
            // handlers see the final state.
            if (bLBDown)
            {
                if ( bChecked )
                {
                    Img_CheckBox.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                    bChecked = false;
                }
                else
                {
                    string PicName = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    Img_CheckBox.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(PicName));
                    bChecked = true;
                }

                bLBDown = false;

                //处理CheckBox点选操作
                NotifyClickCheckBox();
            }
        }//Image_MouseLeftButtonUp() End

        //鼠标指向CheckBox 变手指形状 类似超链接效果
        private void Img_CheckBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        //鼠标离开 CheckBox 恢复 箭头形状
        private void Img_CheckBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // A press that leaves the box no longer counts towards a click.
            bLBDown = false;
        }
        
    } //end class
}//end namespace
