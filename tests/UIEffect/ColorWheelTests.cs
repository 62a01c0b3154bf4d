/*
 * Checks WPF_Color_wheel and HSLColor: a picked point yields a hue that maps back within a pixel,
 * points off the circle change nothing, the centre gives white, and RGB and HSL round-trip within
 * one per channel.
 */
using System.Windows;
using UIEffect;
using Xunit;
using HSLColor = UIEffect.WPF_Color_wheel.HSLColor;

namespace Tests.UIEffect
{
    public class ColorWheelTests
    {
        /// <summary>
        /// Each expected hue is the angle of the point from the area's centre, counterclockwise
        /// from the right with y downward: at 200x200, (150,60) lies 50 right and 40 up, and
        /// atan(40/50) is 38.66 degrees.
        /// </summary>
        [Theory]
        [InlineData(200, 200, 150, 60, 38.66)]    // upper right
        [InlineData(200, 200, 40, 60, 146.31)]    // upper left
        [InlineData(200, 200, 40, 140, 213.69)]   // lower left
        [InlineData(200, 200, 150, 160, 309.81)]  // lower right
        [InlineData(200, 100, 130, 30, 33.69)]    // wider than high
        public void A_picked_point_gives_its_hue_and_maps_back_to_the_same_point(int width, int height, double x, double y, double hue)
        {
            WPF_Color_wheel wheel = new WPF_Color_wheel(width, height);

            // The wheel is drawn for the area it is picked in, and the point lies on it.
            Assert.Equal(new System.Drawing.Size(width, height), wheel.Whelle_Bmp.Size);
            // A non-zero alpha means the pixel is painted, so the point is on the wheel.
            Assert.NotEqual(0, wheel.Whelle_Bmp.GetPixel((int)x, (int)y).A);
            Assert.True(wheel.Get_Sel_Color(new Point(x, y), width, height));
            Assert.Equal(hue, wheel.Selected_Color.Hue, 2);
            Point back = wheel.Get_Color_Point(wheel.Selected_Color, width, height);
            Assert.InRange(back.X, x - 1, x + 1);
            Assert.InRange(back.Y, y - 1, y + 1);
        }

        [Fact]
        public void Outside_the_circle_nothing_is_picked_and_at_the_centre_white_is()
        {
            WPF_Color_wheel wheel = new WPF_Color_wheel(200, 200);
            HSLColor before = wheel.Selected_Color = new HSLColor(120, 1, 0.5);

            // (5,5) lies about 134 pixels from the centre, beyond the circle, so nothing is picked
            // and the earlier colour stays.
            Assert.False(wheel.Get_Sel_Color(new Point(5, 5), 200, 200));
            Assert.True(wheel.Selected_Color == before);
            Assert.True(wheel.Get_Sel_Color(new Point(102, 101), 200, 200));
            Assert.Equal(System.Drawing.Color.White.ToArgb(), wheel.Selected_Color.Color.ToArgb());
        }

        [Theory]
        [InlineData(0, 0, 255, 240, 1, 0.5)]
        [InlineData(255, 0, 128, 329.88, 1, 0.5)]
        [InlineData(128, 255, 128, 120, 1, 0.75)]
        [InlineData(64, 64, 64, 0, 0, 0.25)]
        public void RGB_and_HSL_convert_both_ways(int r, int g, int b, double h, double s, double l)
        {
            HSLColor hsl = new HSLColor(System.Drawing.Color.FromArgb(r, g, b));
            Assert.Equal(h, hsl.Hue, 2);
            Assert.Equal(s, hsl.Saturation, 2);
            Assert.Equal(l, hsl.Lightness, 2);

            System.Drawing.Color back = new HSLColor(hsl.Hue, hsl.Saturation, hsl.Lightness).Color;
            Assert.InRange(back.R, r - 1, r + 1);
            Assert.InRange(back.G, g - 1, g + 1);
            Assert.InRange(back.B, b - 1, b + 1);
        }
    }
}
