using CldStnSrv;
using Xunit;

namespace Tests.CldStnSrv
{
    public class APStatusTests
    {
        // The on/off switch and the running-state timer find a helper program's process by this name.
        [Fact]
        public void GetExeName_is_the_lower_case_file_name_and_null_without_a_folder()
        {
            Assert.Equal("hcloud", new APStatus(1, false, false, @"C:\Program Files\HC\HCLOUD.exe", "").GetExeName());
            Assert.Null(new APStatus(4, false, false, "ubssrv_oc_only.exe", "").GetExeName());
        }
    }
}
