/*
 * Draws an HSL color wheel into a bitmap with System.Drawing and converts between colors and
 * points on a wheel of a given UI size. The constructor paints Whelle_Bmp with white at the center
 * and fully saturated hues around the rim. Get_Color_Point places an HSLColor by hue angle and
 * saturation share of the radius, and Get_Sel_Color does the reverse for a picked point. Both
 * overwrite the shared public fields WheelRectangle, WheelCenter, WheelRadius and Selected_Color.
 * HSLColor does the RGB and HSL conversions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace UIEffect
{
    public class WPF_Color_wheel
    {
        public HSLColor Center_Color = new HSLColor(System.Drawing.Color.White);
        public HSLColor Selected_Color = new HSLColor(System.Drawing.Color.White);
        public Rectangle WheelRectangle;
        public PointF WheelCenter;
        public double WheelRadius;
        /// <summary>
        /// Created by the constructor and kept for the object's life; only the Graphics and brush
        /// used to paint it are disposed.
        /// </summary>
        public System.Drawing.Bitmap Whelle_Bmp;

        public WPF_Color_wheel(int BmpWidth, int BmpHeight)
        {
            DrawColorWheel(BmpWidth, BmpHeight);
        }

        public System.Windows.Point Get_Color_Point(HSLColor New_Color, double UIWidth, double UIHeight)
        {
            // Hue runs counterclockwise from the right-hand side, as the wheel is drawn: for a
            // 200×100 UI, hue 90 and saturation 1 give center (100,50), radius 50 and point
            // (100,0), truncated to whole numbers.
            Selected_Color = New_Color;
            WheelRectangle = new Rectangle(0, 0, (int)UIWidth, (int)UIHeight);
            double pointAngle = Selected_Color.Hue * Math.PI / 180; //以徑度來表示角度，所以按比例轉換一下
            WheelCenter = Get_RectCenter(WheelRectangle);
            WheelRadius = Get_Radius(WheelRectangle);
            WheelRadius *= Selected_Color.Saturation;
            double x = WheelCenter.X + Math.Cos(pointAngle) * WheelRadius;
            double y = WheelCenter.Y - Math.Sin(pointAngle) * WheelRadius;
            return new System.Windows.Point((int)x, (int)y);
        }

        public bool Get_Sel_Color(System.Windows.Point Sel_point, double UIWidth, double UIHeight)
        {
            WheelRectangle = new Rectangle(0, 0, (int)UIWidth, (int)UIHeight);
            WheelCenter = Get_RectCenter(WheelRectangle);
            // Absolute offsets put every point in the first quadrant, so Atan yields 0 to 90
            // degrees and the side checks below restore the full angle.
            PointF From_Point = new PointF((float)Math.Abs(Sel_point.X - WheelCenter.X), (float)Math.Abs(Sel_point.Y - WheelCenter.Y));
            WheelRadius = Get_Radius(WheelRectangle);
            double All_Length_Pow = (Math.Pow(From_Point.X, 2) + Math.Pow(From_Point.Y, 2));
            // Outside the circle the method returns false and leaves Selected_Color unchanged.
            if (All_Length_Pow <= Math.Pow(WheelRadius, 2))
            {
                // Within 5 units of the center the choice snaps to white, whose stored opaque
                // color HSLColor.Color returns unchanged.
                if (All_Length_Pow < Math.Pow(5, 2))
                {
                    Selected_Color = new HSLColor(System.Drawing.Color.White);
                    return true;
                }
                // Directly above or below the center X is 0, the division gives infinity and Atan
                // returns 90 degrees.
                double All_Angle = (Math.Atan(From_Point.Y / From_Point.X) / Math.PI * 180);
                double All_Length = Math.Pow((Math.Pow(From_Point.X, 2) + Math.Pow(From_Point.Y, 2)), 0.5);
                double Percent = All_Length / WheelRadius;
                // Distances from 5 up to 6 also give saturation 0.
                if (All_Length < 6)
                {
                    Percent = 0;
                }
                // Left of center mirrors to 180 minus the angle, below center to 360 minus it. For
                // a 200×200 UI, (100,150) gives 90, then 270, with saturation 50 / 100 = 0.5.
                if (Sel_point.X < WheelCenter.X)
                {
                    All_Angle = 180 - All_Angle;
                }
                if (Sel_point.Y > WheelCenter.Y)
                {
                    All_Angle = 360 - All_Angle;
                }
                Selected_Color = new HSLColor(All_Angle, Percent, 0.5);
                return true;
            }
            else
            {
                return false;
            }
        }

        void DrawColorWheel(int Width, int Height)
        {
            System.Drawing.Graphics g = null;
            System.Drawing.Drawing2D.PathGradientBrush PathGB = null;
            try
            {
                Whelle_Bmp = new System.Drawing.Bitmap(Width, Height);
                g = System.Drawing.Graphics.FromImage(Whelle_Bmp);
                WheelRectangle = new Rectangle(0, 0, Whelle_Bmp.Width, Whelle_Bmp.Height);
                PathGradientBrush_Args_Struct PathGradientBrush_Args = RecalcWheelPoints(WheelRectangle, 0.5);
                WheelCenter = Get_RectCenter(WheelRectangle);
                WheelRadius = Get_Radius(WheelRectangle);
                // The rim points each carry their hue color, and the brush blends them toward
                // white at the center.
                PathGB = new System.Drawing.Drawing2D.PathGradientBrush(PathGradientBrush_Args.path.ToArray(), System.Drawing.Drawing2D.WrapMode.Clamp);
                PathGB.CenterPoint = WheelCenter;
                PathGB.CenterColor = System.Drawing.Color.White;
                PathGB.SurroundColors = PathGradientBrush_Args.colors.ToArray();
                g.FillPie(PathGB, WheelRectangle, 0, 360);
            }
            finally
            {
                if (PathGB != null) PathGB.Dispose();
                if (g != null) g.Dispose();
            }
        }

        private float Get_Radius(RectangleF r)
        {
            // Half the shorter side, so a 200×100 rectangle gives 50.
            float radius = Math.Min(r.Width / 2, r.Height / 2);
            return radius;
        }

        public PointF Get_RectCenter(RectangleF r)
        {
            PointF center = r.Location;
            center.X += r.Width / 2;
            center.Y += r.Height / 2;
            return center;
        }

        /// <summary>
        /// 色環位置;
        /// </summary>
        private PathGradientBrush_Args_Struct RecalcWheelPoints(RectangleF ColorWheelRectangle, double m_wheelLightness = 0.5)
        {
            PathGradientBrush_Args_Struct PathGB_Struct = new PathGradientBrush_Args_Struct(new List<System.Drawing.PointF>(), new List<Color>());
            PointF center = Get_RectCenter(ColorWheelRectangle);//获取Rentangle的中心位置
            float r = Get_Radius(ColorWheelRectangle);//获取Rentangle的半径
            double angle = 0d; //角度
            double m_theta = 360.0;
            double m_stepSize = 5; //每5度一個色環位置
            // The loop emits 360 / 5 = 72 entries, angles 0 to 355; 360 is excluded because it
            // would repeat 0.
            while (angle < m_theta)
            {
                double rad = (angle) * (Math.PI / 180); //轉換成圓形座標
                double px = center.X + Math.Cos(rad) * r;
                // Y is subtracted because screen Y grows downward, so angles run counterclockwise
                // as in Get_Color_Point.
                double py = center.Y - Math.Sin(rad) * r;
                PathGB_Struct.path.Add(new System.Drawing.PointF((float)px, (float)py));
                // Each color is built from HSL values, so HSLColor.Color computes it rather than
                // returning a stored color.
                PathGB_Struct.colors.Add(
                    new HSLColor(angle, 1.0, m_wheelLightness).Color
                );
                angle += m_stepSize;
            }
            return PathGB_Struct;
        }

        public struct PathGradientBrush_Args_Struct
        {
            public List<PointF> path;
            public List<Color> colors;

            public PathGradientBrush_Args_Struct(List<PointF> m_path, List<Color> m_colors)
            {
                path = m_path;
                colors = m_colors;
            }
        }

        /// <summary>
        /// Hue is in degrees; saturation and lightness run 0 to 1. When Org_Color has nonzero
        /// alpha, Color returns it as stored and ignores the HSL values.
        /// </summary>
        public struct HSLColor
        {
            private double m_hue;
            private double m_saturation;
            private double m_lightness;
            public Color Org_Color;

            public double Hue
            {
                get { return m_hue; }
                // The Hue and Saturation setters store any value unchanged; only Lightness clamps
                // to 0..1.
                set { this.m_hue = value; }
            }

            public double Saturation
            {
                get { return m_saturation; }
                set { m_saturation = value; }
            }

            public double Lightness
            {
                get { return m_lightness; }
                set
                {
                    this.m_lightness = value;
                    if (this.m_lightness < 0.0) this.m_lightness = 0.0;
                    if (this.m_lightness > 1.0) this.m_lightness = 1.0;
                }
            }

            public HSLColor(double hue, double saturation, double lightness)
            {
                // Only upper limits apply here: hue is capped at 360 and the others at 1, while
                // negative values pass through. Org_Color is made transparent so Color is computed
                // from HSL.
                this.m_hue = Math.Min(360.0, hue);
                this.m_saturation = Math.Min(1.0, saturation);
                this.m_lightness = Math.Min(1.0, lightness);
                Org_Color = Color.FromArgb(0, 0, 0, 0);
            }

            /// <summary>
            /// Initializes a new instance of the HSLColor class.
            /// </summary>
            public HSLColor(System.Drawing.Color color)
            {
                m_hue = 0;
                m_saturation = 1;
                m_lightness = 1;
                // Keeping the color with its alpha means an opaque input such as White comes back
                // unchanged from Color; FromRGB then replaces the placeholder HSL values.
                Org_Color = color;
                FromRGB(color);
            }

            public System.Drawing.Color Color
            {
                get { return ToRGB(); }
                // Setting Color recomputes hue, saturation and lightness but leaves Org_Color
                // untouched.
                set { FromRGB(value); }
            }

            private void FromRGB(System.Drawing.Color color)
            {
                double red = color.R / 255.0;
                double green = color.G / 255.0;
                double blue = color.B / 255.0;
                double min = Math.Min(Math.Min(red, green), blue);
                double max = Math.Max(Math.Max(red, green), blue);
                m_hue = 0;
                // Hue follows which channel is largest: pure red (1,0,0) gives 0, and (1,0,0.5)
                // lands in the second branch at 60 × (−0.5) + 360 = 330.
                if (min == max)//r=g=b
                    m_hue = 0;
                else if (red == max && green >= blue)//rgb(x,y,z) y>=z
                    m_hue = 60.0 * ((green - blue) / (max - min)) + 0.0;
                else if (red == max && green < blue)//rgb(x,y,z) y<z
                    m_hue = 60.0 * ((green - blue) / (max - min)) + 360.0;
                else if (green == max)
                    m_hue = 60.0 * ((blue - red) / (max - min)) + 120.0;
                else if (blue == max)
                    m_hue = 60.0 * ((red - green) / (max - min)) + 240.0;

                m_lightness = ((min + max) / 2.0);
                // Black and grays get saturation 0; otherwise the divisor depends on whether
                // lightness is above 0.5, so pure red has lightness 0.5 and saturation 1 / 1 = 1.
                if (m_lightness == 0 || min == max) m_saturation = 0;
                else if (m_lightness > 0 && m_lightness <= 0.5) m_saturation = (max - min) / (2 * m_lightness);
                else if (m_lightness > 0.5) m_saturation = (max - min) / (2 - 2 * m_lightness);
            }


            private Color ToRGB()
            {
                if (Org_Color.A == 0)
                {
                    double r = m_lightness;
                    double g = m_lightness;
                    double b = m_lightness;
                    if (m_saturation == 0)
                        return Color.FromArgb(255, (int)(r * 255), (int)(g * 255), (int)(b * 255));

                    double temp2 = 0;
                    if (this.m_lightness < 0.5)
                        temp2 = this.m_lightness * (1.0 + this.m_saturation);
                    else
                        temp2 = this.m_lightness + this.m_saturation - (this.m_lightness * this.m_saturation);

                    double temp1 = 2.0 * this.m_lightness - temp2;

                    double t3 = this.m_hue / 360;
                    // Each channel samples the hue offset by a third of a turn, wrapped into 0..1.
                    // For HSL(120,1,0.5): temp2 = 1, temp1 = 0, and offsets 2/3, 1/3 and 0 give
                    // red 0, green 255 and blue 0.
                    double[] temp3 = { t3 + (1.0 / 3.0), t3, t3 - (1.0 / 3.0) };

                    double[] clr = { 0, 0, 0 };
                    for (int i = 0; i < 3; i++)
                    {
                        if (temp3[i] < 0) temp3[i] += 1.0;
                        if (temp3[i] > 1) temp3[i] -= 1.0;
                        if (temp3[i] < 1.0 / 6.0)
                            clr[i] = temp1 + (temp2 - temp1) * 6.0 * temp3[i];
                        else if (temp3[i] >= 1.0 / 6.0 && temp3[i] < 0.5)
                            clr[i] = temp2;
                        else if (temp3[i] >= 0.5 && temp3[i] < 2.0 / 3.0)
                            clr[i] = (temp1 + (temp2 - temp1) * 6.0 * ((2.0 / 3.0) - temp3[i]));
                        else
                            clr[i] = temp1;
                        // Scaled to 0..255; the cast below truncates rather than rounds.
                        clr[i] = clr[i] * 255;
                    }

                    return Color.FromArgb(255, (int)clr[0], (int)clr[1], (int)clr[2]);
                }
                else
                {
                    return Org_Color;
                }
            }

            public static bool operator !=(HSLColor left, HSLColor right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Equality compares only the three HSL values exactly; Org_Color is ignored, so two
            /// structs returning different Color values can compare equal.
            /// </summary>
            public static bool operator ==(HSLColor left, HSLColor right)
            {
                return left.Hue == right.Hue &&
                    left.Lightness == right.Lightness &&
                    left.Saturation == right.Saturation;
            }

            public override string ToString()
            {
                string result = string.Format("HSL({0:f2}, {1:f2}, {2:f2})", this.Hue, this.Saturation, this.Lightness);
                return result;
            }
        }
    }
}
