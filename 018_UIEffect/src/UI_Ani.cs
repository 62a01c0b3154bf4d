/*
 * Animates WPF element effects and builds gradient brushes from packed color values.
 * Applly_BlurEffect and Animation_Opacity each start their own animation and keep no state.
 * Get_Ani_Brush rotates the color array one step further for each brush through RightRotate_Array
 * and LeftRotate_Array, and Animation_LinearGradientBrush_Color turns each rotation into evenly
 * spaced gradient stops.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace UIEffect
{
    /// <summary>
    /// 按鈕背景色切換採用特效
    /// </summary>
    public class UI_Ani
    {
        public class AniEventArges : EventArgs
        {
            /// <summary>
            /// Hands Comp_Vis to the completion callback, which decides what to do with it.
            /// </summary>
            public Visibility Vis;
        }
        public event Ani_Success_delegate Ani_Success;
        public delegate void Ani_Success_delegate(int Sel);
        public void Applly_BlurEffect(UIElement element, int Duration, double From, double To)
        {
            DoubleAnimation anim = new DoubleAnimation(From, To, new Duration(new System.TimeSpan(0, 0, 0, 0, Duration)));
            // Durations are in milliseconds; with no effect yet, a zero-radius BlurEffect is
            // attached before its radius is animated.
            if (element.Effect == null)
            {
                element.Effect = new BlurEffect() { Radius = 0 };
                element.Effect.BeginAnimation(BlurEffect.RadiusProperty, anim);
            }
            else
            {
                element.Effect.BeginAnimation(BlurEffect.RadiusProperty, anim);
            }
        }

        public void Animation_Opacity(UIElement element, int Duration, double From, double To, Visibility Comp_Vis, EventHandler Comp_Fun)
        {
            DoubleAnimation OpacityAni = new DoubleAnimation();
            AniEventArges AniArgs = new AniEventArges();
            OpacityAni.Duration = new Duration(new System.TimeSpan(0, 0, 0, 0, Duration));
            OpacityAni.From = From;
            OpacityAni.To = To;
            OpacityAni.AutoReverse = false;
            element.Opacity = From;
            if (Comp_Fun != null)
            {
                // The callback gets the element as sender and these args.
                AniArgs.Vis = Comp_Vis;
                OpacityAni.Completed += ((s, e) =>
                {
                    Comp_Fun(element, AniArgs);
                });
            }
            if (Comp_Vis == Visibility.Visible)
            {
                // Only a Hidden element reading opacity 0 is shown before a fade-in; nothing here
                // changes visibility when the fade ends.
                if (element.Opacity == 0 && element.Visibility == Visibility.Hidden)
                {
                    element.Visibility = Visibility.Visible;
                }
            }
            element.BeginAnimation(UIElement.OpacityProperty, OpacityAni);
        }

        /// <summary>
        /// Reverse, rotate left, reverse: [A,B,C,D] by 1 becomes [D,C,B,A], then [C,B,A,D], then
        /// [D,A,B,C]. The input array is not modified.
        /// </summary>
        private UInt32[] RightRotate_Array(UInt32[] Org_Array, int Right_Rotate_size)
        {
            UInt32[] New_Array = new UInt32[Org_Array.Length];
            Array.Copy(Org_Array, New_Array, Org_Array.Length);
            Array.Reverse(New_Array);
            New_Array = LeftRotate_Array(New_Array, Right_Rotate_size);
            Array.Reverse(New_Array);
            return New_Array;
        }

        /// <summary>
        /// With [A,B,C,D] and 1, indexes 0 to 2 take B, C, D and index 3 wraps to A; Get_Ani_Brush
        /// passes sizes from 0 to length minus 1.
        /// </summary>
        private UInt32[] LeftRotate_Array(UInt32[] Org_Array, int Left_Rotate_size)
        {
            int Wrap_Index = 0;
            UInt32[] New_Array = new UInt32[Org_Array.Length];
            for (int i = 0; i < Org_Array.Length; i++)
            {
                if (i < Org_Array.Length - Left_Rotate_size)
                {
                    New_Array[i] = Org_Array[i + Left_Rotate_size];
                }
                else
                {
                    New_Array[i] = Org_Array[Wrap_Index];
                    Wrap_Index++;
                }
            }
            return New_Array;
        }

        /// <summary>
        /// One brush per color: [A,B,C] yields stop orders ABC, CAB, BCA; an empty array yields an
        /// empty list.
        /// </summary>
        public List<System.Windows.Media.LinearGradientBrush> Get_Ani_Brush(UInt32[] mColors)
        {
            List<System.Windows.Media.LinearGradientBrush> Org_Brush_List = new List<System.Windows.Media.LinearGradientBrush>();
            for (int j = 0; j < mColors.Length; j++)
            {
                UInt32[] New_mColors = RightRotate_Array(mColors, j);
                Org_Brush_List.Add(Animation_LinearGradientBrush_Color(New_mColors));
            }
            return Org_Brush_List;
        }

        /// <summary>
        /// 漸層顏色轉換
        /// </summary>
        public System.Windows.Media.LinearGradientBrush Animation_LinearGradientBrush_Color(UInt32[] mColors)
        {
            double Offset = 0;
            // Stops sit 1/n apart starting at 0, so four colors land at 0, 0.25, 0.5 and 0.75 and
            // none at 1.
            double Offset_Count = 1.0 / mColors.Length;
            System.Windows.Media.LinearGradientBrush LG = new System.Windows.Media.LinearGradientBrush();
            foreach (UInt32 mcolor in mColors)
            {
                System.Windows.Media.GradientStop GS = new System.Windows.Media.GradientStop(UI_Gdi.Int_To_mColor(mcolor), Offset);
                Offset += Offset_Count;
                LG.GradientStops.Add(GS);
            }
            return LG;
        }
    }
}
