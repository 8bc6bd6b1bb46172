using System.Diagnostics;
using System.IO;
using System.Threading;
using WelbeLio.APIs;
using WelbeLio.App;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class LaunchBrowserTests
    {
        public LaunchBrowserTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void PageOpensThroughTheShellOnlyWhenTheConnectionAllows()
        {
            Features.Write("LaunchBrowser");
            new HostBootstrapper(VCHostProcess.Update, new string[0]).Run();
            ILaunchBrowser browser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();

            // Without dialogs: allowed when this machine is online (not on dial-up), else refused.
            bool allowed = ConnectionProTests.HasDefaultRoute();
            Assert.Equal(allowed, browser.IsConnectionAllowed(false, false));
            if (!allowed)
            {
                return;
            }
            // The shell opens what it is handed; this page is a program that records its opening.
            string opened = Path.Combine(TestEnvironment.ProgramData, "opened.txt");
            string page = Path.Combine(TestEnvironment.ProgramData, "page.sh");
            File.WriteAllText(page, "#!/bin/sh\necho opened > '" + opened + "'\n");
            Process.Start("chmod", "+x " + page).WaitForExit();
            browser.LaunchBrowser(page);
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(opened));
        }
    }
}
