using System.IO;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class MiteVelUtilitiesTests
    {
        public MiteVelUtilitiesTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void EulaIsNotAcceptedWithoutTheScreensAnswerAndFlagsClearOneByOne()
        {
            string seula = VCPathManager.VCProgramDataPath + "SEULA\\";
            Directory.CreateDirectory(seula);
            try
            {
                Assert.False(VCCommonFunc.IsEUALAccepted());
                File.WriteAllText(seula + "State", "No");
                Assert.False(VCCommonFunc.IsEUALAccepted());

                File.WriteAllText(seula + "DisplayingEula", string.Empty);
                File.WriteAllText(seula + "WaitingVCAgentServer", string.Empty);
                VCCommonFunc.DeleteSEULAFlag(EULAStateFlag.DisplayingEula);
                Assert.False(File.Exists(seula + "DisplayingEula"));
                Assert.True(File.Exists(seula + "WaitingVCAgentServer"));
            }
            finally
            {
                Directory.Delete(seula, true);
            }
        }

        [Fact]
        public void XmlWrapperBuildsNewestFirstRecordsThroughChildHandles()
        {
            string path = Path.GetTempFileName();
            XMLWrapper xml = new XMLWrapper { Tag = "TimeNode", Standalone = true };
            xml.NewChild("TimeInfo", string.Empty);
            Assert.True(xml.FirstChild2());
            foreach (string date in new[] { "old", "new" })
            {
                xml.GetRoot2();
                xml.FindChild2("TimeInfo");
                xml.NewChildToFirst("TimeLength", string.Empty);
                Assert.True(xml.FindChild2("TimeLength"));
                xml.AddAttribute("StartUpDate", date);
                xml.NewChild("PowerOnTime", string.Empty).AddAttribute("AwakeTime", date + "1");
            }
            Assert.True(xml.SaveXml(path));

            XMLWrapper read = new XMLWrapper();
            Assert.True(read.LoadXmlFile(path));
            Assert.False(read.FindChild2("Missing"));
            Assert.True(read.FindChild2("TimeInfo"));
            Assert.Equal(2, read.NumChildren);
            Assert.Equal("new", read.FirstChild().GetAttrValue("StartUpDate"));
            Assert.Equal("old1", read.GetChild(1).FindChild("PowerOnTime").GetAttrValue("AwakeTime"));
            Assert.Contains("standalone=\"yes\"", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void XmlWrapperDeletesAnIndexEntryAndReportsItsPosition()
        {
            XMLWrapper index = new XMLWrapper();
            Assert.True(index.LoadXml("<reportlist><r file_name=\"a\" ID=\"1\" /><r file_name=\"b\" ID=\"2\" /><r file_name=\"c\" ID=\"3\" /></reportlist>"));
            int position = 0;
            Assert.False(index.DeleteChild("file_name", "x", ref position));
            Assert.True(index.DeleteChild("file_name", "b", ref position));
            Assert.Equal(2, position);
            Assert.Equal("c", index.GetChild(position - 1).GetAttrValue("file_name"));

            Assert.True(index.SearchForAttribute2(null, "r", "file_name", "c"));
            index.ClearCurrentChild("reportlist");
            Assert.Equal(1, index.NumChildren);
            Assert.False(index.LoadXml("not xml"));
        }
    }
}
