/*
 * Enables Solve in the features file and runs the admin host's bootstrapper in process, then
 * checks that an ISelfHeal instance was registered. It then calls Solve's LaunchProgram directly.
 * A shell command that writes "done" to a file must succeed, and a program path that does not
 * exist must return false.
 */
using System.IO;
using SolveAPI;
using SolveBL.SolveWCF;
using WelbeLio.App;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class SolveTests
    {
        public SolveTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AdminHostLoadsSolveWhoseServiceStartsPrograms()
        {
            Features.Write("Solve");
            new HostBootstrapper(VCHostProcess.VCAdmin, new string[0]).Run();
            Assert.NotNull(AppCore.ApplicationService.GetInstanceOf<ISelfHeal>());

            // The service the host opens, called in process (named pipes do not run under Mono).
            string done = Path.Combine(TestEnvironment.ProgramData, "solve.txt");
            // The single quotes keep the shell from splitting the target path if the temp folder
            // contains spaces.
            Assert.True(new Solve().LaunchProgram("/bin/sh", "-c \"echo done > '" + done + "'\"", TestEnvironment.ProgramData, true));
            Assert.Equal("done", File.ReadAllText(done).Trim());
            Assert.False(new Solve().LaunchProgram(Path.Combine(TestEnvironment.ProgramData, "missing"), string.Empty, string.Empty, false));
        }
    }
}
