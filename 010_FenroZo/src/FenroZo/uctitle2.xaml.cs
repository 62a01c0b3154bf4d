/*
 * Two-label variant of the header strip with the same select-all behavior. A press then release on
 * the image flips bChecked, picks the skin-colored checked or shared unchecked picture, and raises
 * NotifySelectAllEvent with this control as sender. SelectedAll shares bChecked with the click
 * handlers but sets the image without raising the event. SetText and the LabelText properties
 * write the same two Label contents.
 */
using System;
using System.Windows.Media;

namespace FenroZo
{

    //应用显示区域的标题头
    public partial class ucTitle2 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised only from a completed click, after the state and picture are updated.
        /// </summary>
        public event NotifySelectAllDelegate NotifySelectAllEvent;

        private bool bChecked = false; //是否被选中
        private bool bLBDown = false; //左键是否按下，用于判断鼠标指针是否拖动
        public ucTitle2()
        {
            InitializeComponent();
        }
        
        //是否全选
        public bool SelectedAll
        {
            get { return bChecked; }
            set
            {
                bChecked = value;
                if (bChecked)
                {
                    // App.skin_color picks the color{n} folder, so the checked image follows the
                    // current skin.
                    string PicName = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    img_SelectAll.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(PicName));
                }
                else
                {
                    img_SelectAll.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                }
            }

        }//SelectedAll end

        //设置标题文字
        public void SetText(string Text1,string Text2)
        {
            labText1.Content = Text1;
            labText2.Content = Text2;
        }

        public string LabelText1
        {
            // Throws InvalidCastException if the Content was set to something other than a string.
            get { return (string)labText1.Content; }
            set { this.labText1.Content = value; }
        }//LabelText1 end

        public string LabelText2
        {
            get { return (string)labText2.Content; }
            set { this.labText2.Content = value; }
        }//LabelText2 end

        //设置标题背景
        public void SetBackground(System.Windows.Media.ImageBrush Imgbrsh)
        {
            // Replaces the tg2 background brush; the labels are not restyled.
            tg2.Background = Imgbrsh;
        }

        //处理关于鼠标点击事件
        //处理并通知父窗口关于鼠标点击事件
        private void NotifySelectAll()
        {
            if (NotifySelectAllEvent != null)
            {
                NotifySelectAllEvent(this);
            }
        }//NotifySelectAll() End

        //鼠标悬浮到 添加组件[√]上面时 形状变手指类似 超链接
        private void img_SelectAll_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
        
        //鼠标离开的相反设置
        private void img_SelectAll_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // bLBDown stays set when the pointer leaves, so a release after returning still counts
            // as a click.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //暂定 [√] 组件 的 左键按下
        private void img_SelectAll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bLBDown = true;
        }

        //左键按下 又 抬起 为单击  最后将 checked 切换到另一个状态
        private void img_SelectAll_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A release with no prior press on the image does nothing; the flag is cleared before
            // the event, so a handler sees a finished click.
            if (bLBDown)
            {
                if (bChecked)
                {
                    img_SelectAll.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/resc;component/Images/uncheck.png"));
                    bChecked = false;
                }
                else
                {
                    string PicName = string.Format("pack://application:,,,/resc;component/Images/color{0}/checked.png", App.skin_color);
                    img_SelectAll.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(PicName));
                    bChecked = true;
                }

                bLBDown = false;

                //处理并通知父窗口关于鼠标点击事件
                NotifySelectAll();
            }
        }//LeftMouseButtonUp() end


    }//end class
}//end namespace
