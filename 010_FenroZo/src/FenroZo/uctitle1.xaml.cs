/*
 * Header strip with up to three column labels and a select-all check image. SetText sets the
 * labels together, and the LabelText properties read and write the same Label contents one at a
 * time. SelectedAll and the mouse handlers share bChecked. A left press followed by a release on
 * the image flips it, swaps between the skin-colored checked picture and the shared unchecked one,
 * then raises NotifySelectAllEvent. Assigning SelectedAll updates the image without raising the
 * event.
 */
using System;
using System.Windows;
using System.Windows.Media;



namespace FenroZo
{
       /// <summary>
       /// Used by ucTitle1, ucTitle2 and ucTitle3; the sender is the header whose box was clicked.
       /// </summary>
       public delegate void NotifySelectAllDelegate(object sender);
    //应用显示区域的标题头
    public partial class ucTitle1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Fires after bChecked has flipped, so handlers can read SelectedAll to learn the new
        /// state.
        /// </summary>
        public event NotifySelectAllDelegate NotifySelectAllEvent;

        private bool bChecked = false; //是否被选中
        private bool bLBDown = false; //左键是否按下，用于判断鼠标指针是否拖动
        public ucTitle1()
        {
            InitializeComponent();
        }
        
        //是否全选
        public bool SelectedAll
        {
            get { return bChecked; }
            set
            {
                // Unlike a click, this raises no event, so a parent that sets it from inside its
                // own handler does not re-trigger that handler.
                bChecked = value;
                if (bChecked)
                {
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
        public string LabelText1
        {
            // The cast works for string or null Content; any other content type throws
            // InvalidCastException.
            get { return (string)labText1.Content; }
            set { this.labText1.Content = value; }
        }//LabelText1 end

        public string LabelText2
        {
            get { return (string)labText2.Content; }
            set { this.labText2.Content = value; }
        }//LabelText2 end

        public string LabelText3
        {
            get { return (string)labText3.Content; }
            set { this.labText3.Content = value; }
        }//LabelText3 end


        //设置标题
        public void SetText(string text1, string text2, string text3)
        {
             labText1.Content = text1;
             labText2.Content = text2;
             labText3.Content = text3;
        }
        //设置标题背景
        public void SetBackground(System.Windows.Media.ImageBrush Imgbrsh)
        {
            tg1.Background = Imgbrsh;
        }

        //处理并通知父窗口关于鼠标点击事件
        private void NotifySelectAll()
        {
            if (NotifySelectAllEvent != null)   //如有注册事件则..
            {
                NotifySelectAllEvent(this);  //调用其它窗口事件
            }
        }//NotifySelectAll() End

        //鼠标悬浮到 添加删除组件[√]上面时 形状变手指类似 超链接
        private void img_SelectAll_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
        
        //鼠标离开的相反设置
        private void img_SelectAll_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only the cursor is reset here, and bLBDown stays set, so a release after the pointer
            // returns to the image still toggles.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //暂定 [√] 组件 左键按下
        private void img_SelectAll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bLBDown = true;
        }

        //左键按下 又 抬起 为单击  最后将 checked 切换到另一个状态
        private void img_SelectAll_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A release counts only after a press on the image; bLBDown is cleared before
            // notifying.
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

                //处理并通知其它窗口
                NotifySelectAll();
            }
        }//LeftMouseButtonUp() end


    }//end class
}//end namespace
