using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Tests.DriverLib;
using Tests.HTTP_LIB;
using Xunit;
using Dl = HTTP_LIB.HTTP_DL_LIB;

namespace Tests.gcupd
{
    /// <summary>
    /// The parts of gcupd's update check that are not WPF (MainWindow: scan, then the server's
    /// fList.xml and each folder's ver.ini), through the same classes and calls.
    /// </summary>
    public class UpdateCheckTests
    {
        [Fact]
        public void UpdateCheckGetsScanAndServerFiles()
        {
            using (new StandInServer())
            {
                // MainWindow reads APUpdate.xml, Update.xml and Util.xml from Update_Lib.XML_file_path.
                int count;
                string apUpdate = ScanTests.Scan(out count)[1];
                Assert.Equal(new[] { "5" }, XDocument.Load(apUpdate).Root.Elements()
                    .Where(e => e.Name.LocalName.ToLower() == "ap").Select(e => (string)e.Attribute("num")));

                // EnumApOnServer / GetApUpdInfo: one download at a time, each waiting for its callback.
                var done = new AutoResetEvent(false);
                var status = new Dl.DL_Status_str();
                var http = new Dl(s => { }, s => { status = s; done.Set(); });
                string temp = Sandbox.NewFolder() + "/";

                http.DL_File("", "fList.xml", temp);
                Assert.True(done.WaitOne(20000));
                Assert.Equal(1, status.DL_Status);
                string folder = XDocument.Load(temp + "fList.xml").Descendants("folder").Single().Attribute("name").Value;

                string dest = temp + folder + "/";
                http.DL_File(folder, "ver.ini", dest);
                Assert.True(done.WaitOne(20000));
                Assert.Equal(1, status.DL_Status);
                Assert.Contains("ApNum=5", File.ReadAllText(dest + "ver.ini"));
            }
        }
    }
}
