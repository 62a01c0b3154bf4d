using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ApCent.PageTransitions
{
    /// <summary>
    /// Host that shows one page at a time; a new page replaces the old one and fades in.
    /// </summary>
    public class PageTransition : UserControl
    {
        public PageTransitionType TransitionType { get; set; }

        public void ShowPage(UIElement newPage)
        {
            Content = newPage;
            newPage.BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(300)));
        }
    }
}
