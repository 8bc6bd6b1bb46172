/*
 * Checks that the administrator host's IHighPrivilegeCommonFunc writes registry values under the
 * product's HKLM key. The test reads the value straight back with the registry API and finally
 * removes it through VCCommonFunc.
 */
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class HighPrivilegeCommonFuncTests
    {
        public HighPrivilegeCommonFuncTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AdminHostStoresTheRecordNumberWhereTheCollectorReadsIt()
        {
            Features.Write("CommonPlugin");
            new HostBootstrapper(VCHostProcess.VCAdmin, new string[0]).Run();
            try
            {
                // In the administrator host the plug-ins reach the service itself, not its proxy.
                IHighPrivilegeCommonFunc func = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                Assert.True(func.SetRegistryValue("LastRecordNumber", "123"));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Sony Corporation\\PELVOVAN Care"))
                {
                    Assert.Equal("123", key.GetValue("LastRecordNumber"));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the value never outlives the test.
                VCCommonFunc.DeleteRegistryValue("LastRecordNumber");
            }
        }
    }
}
