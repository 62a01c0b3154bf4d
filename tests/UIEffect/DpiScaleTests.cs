/*
 * Checks that UI_Gdi scales a 100x50 size and a (10,20) point by dpi/96: 120 dpi gives 1.25, so
 * 125x62 and (12,25), the halves 62.5 and 12.5 coming out as 62 and 12.
 */
using UIEffect;
using Xunit;

namespace Tests.UIEffect
{
    public class DpiScaleTests
    {
        [Theory]
        [InlineData(120, 125, 62, 12, 25)]  // 125 %
        [InlineData(144, 150, 75, 15, 30)]  // 150 %
        [InlineData(240, 250, 125, 25, 50)] // 250 %
        public void A_copied_region_and_its_origin_scale_by_the_dpi_over_96(int dpi, int width, int height, int x, int y)
        {
            Assert.Equal(new System.Drawing.Size(width, height), UI_Gdi.Get_Copy_Size(new System.Drawing.Size(100, 50), dpi));
            Assert.Equal(new System.Drawing.Point(x, y), UI_Gdi.Get_Copy_Point(new System.Windows.Point(10, 20), dpi));
        }
    }
}
