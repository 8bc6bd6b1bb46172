/*
 * Checks that the EULA counts as not accepted both when the SEULA folder has no State file and
 * when State holds "No"; the folder is deleted with its contents afterward.
 */
using System.IO;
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
        public void EulaIsNotAcceptedWithoutTheScreensAnswer()
        {
            string seula = VCPathManager.VCProgramDataPath + "SEULA\\";
            Directory.CreateDirectory(seula);
            try
            {
                Assert.False(VCCommonFunc.IsEUALAccepted());
                File.WriteAllText(seula + "State", "No");
                Assert.False(VCCommonFunc.IsEUALAccepted());
            }
            finally
            {
                Directory.Delete(seula, true);
            }
        }
    }
}
