using Xunit;

namespace Tests.FenroZo
{
    public class UpdInfoTests
    {
        [Fact]
        public void A_row_shows_the_first_description_until_a_second_one_is_set()
        {
            UpdInfo ui = new UpdInfo(5, "LAN", "", "", "1.0", "2.0", "3MB");
            ui.Desc[0] = "LAN driver";
            Assert.Equal("LAN driver", ui.getDesc());

            ui.Desc[1] = "Pilote LAN";
            Assert.Equal("Pilote LAN", ui.getDesc());
        }
    }
}
