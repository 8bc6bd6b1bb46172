/*
 * Checks that the software manager reads LearnList.xml from the language folder's Learn subfolder,
 * keeps only entries whose program exists, and raises ProgramFinishEvent when a launched program
 * exits.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using LearnAPI;
using LearnBL;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class LearnTests
    {
        public LearnTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void LearnListHoldsTheInstalledProgramsAndTellsWhenOneEnds()
        {
            string folder = VCCommonFunc.Instance.LanguagePath + "\\Learn\\";
            string listPath = folder + "LearnList.xml";
            Directory.CreateDirectory(folder);
            try
            {
                // /bin/true exists and /no/such/program does not, so only the first entry must
                // survive; its Description is a file name resolved against the Learn folder.
                File.WriteAllText(listPath, "<LearnList><Software Name=\"True\" Category=\"Tools\" Program=\"/bin/true\" Description=\"True.txt\" />"
                    + "<Software Name=\"Missing\" Category=\"Tools\" Program=\"/no/such/program\" /></LearnList>");
                ISoftwareManager manager = new SoftwareManager();
                ObservableCollection<SoftwareItem> software = new ObservableCollection<SoftwareItem>();
                manager.GetLearnSoftwareList(ref software);

                SoftwareItem item = software.Single();
                Assert.Equal("True", item.Name);
                Assert.Equal("Tools", item.SoftwareCategory[0].CategoryName);
                Assert.Equal(folder + "True.txt", item.PathLongDecription);
                // InstalledSize is the byte length of the program file itself.
                Assert.Equal(new FileInfo("/bin/true").Length, item.InstalledSize);
                // No help file is present, so LaunchHelpFile returns false.
                Assert.False(manager.LaunchHelpFile(item));

                ManualResetEvent finished = new ManualResetEvent(false);
                manager.ProgramFinishEvent += () => finished.Set();
                // /bin/true exits at once, so the finish event must arrive well within the
                // 10-second wait.
                manager.LaunchApp(item);
                Assert.True(finished.WaitOne(10000));
            }
            finally
            {
                File.Delete(listPath);
            }
        }
    }
}
