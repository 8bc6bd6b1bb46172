/*
 * Tests three tray behaviours run in process. A command line sent to the tray's own host value is
 * published, and one sent to another host is not. The CheckForUpdatesNow switch is taken by a
 * Solve plug-in that the tray's bootstrapper loaded. A metrics file is uploaded only after the
 * settings file turns collection on. The tests that change AppCore.HostProcess restore it in
 * finally, so later tests in the collection see the original value.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using SolveBL;
using VCSystemTray.Wcf;
using WelbeLio.App;
using WelbeLio.Metrics;
using WelbeLio.PubSub;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class TrayTests
    {
        public TrayTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void SecondInstanceCommandLineIsPublishedInTheRunningTray()
        {
            string[] published = null;
            Action<CommandLineParametersXME> onCommandLine = m => published = m.CommandLineParameters;
            // The assertions read published straight after each SendCommand without waiting, so
            // delivery is asked for on the publishing thread.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(onCommandLine, DispatchThread.Publisher);
            VCHostProcess host = AppCore.HostProcess;
            try
            {
                // This process poses as the tray, so the sends below can be compared by their
                // target host.
                AppCore.HostProcess = VCHostProcess.VCSystemTray;
                string[] args = { @"C:\Program Files\VCSystemTray.exe", "/ShowHelp+care.chm+120" };
                // The command is addressed to a different host, so nothing may be published here.
                new CrossProcessCommunicationService().SendCommand(VCHostProcess.NorlaLia, args);
                Assert.Null(published);
                new CrossProcessCommunicationService().SendCommand(VCHostProcess.VCSystemTray, args);
                // Same checks reference identity: the subscriber receives the very array that was
                // sent.
                Assert.Same(args, published);
            }
            finally
            {
                AppCore.HostProcess = host;
                // Unsubscribing keeps later tests' messages from writing into this test's local
                // variable.
                CrossModuleCommunication<CommandLineParametersXME>.Unsubscribe(onCommandLine);
            }
        }

        [Fact]
        public void CheckForUpdatesNowSentToTheTrayIsTakenByItsSelfUpdateCheck()
        {
            VCHostProcess host = AppCore.HostProcess;
            try
            {
                // The tray's plug-ins loaded and initialized with its host value, as its WPF bootstrapper does.
                Features.Write("Solve");
                new HostBootstrapper(VCHostProcess.VCSystemTray, new string[0]).Run();
                string[] args = { SelfHeal.CheckUpdateNowSwitch };
                // The same array is passed, so the assertion below can see whether the first
                // element was emptied in place, which is how the switch shows it was taken.
                new CrossProcessCommunicationService().SendCommand(VCHostProcess.VCSystemTray, args);
                // Taken by Solve's handler, which runs CheckSelfUpdate(false); its thread needs WPF (README).
                Assert.Equal(string.Empty, args[0]);
            }
            finally
            {
                AppCore.HostProcess = host;
            }
        }

        [Fact]
        public void MetricsFileIsUploadedOnlyWhileCollectionIsEnabled()
        {
            string received = Path.Combine(TestEnvironment.ProgramData, "received");
            string config = VCPathManager.VCProgramDataPath + "Config\\MetricsSetting.config";
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            Directory.CreateDirectory(Path.GetDirectoryName(MetricsLog.MetricsFilePath));
            // The metric line must reach the server byte for byte unchanged.
            File.WriteAllText(MetricsLog.MetricsFilePath, "<Metric Area=\"Upload\" />\n");
            // The server gets the URL from app settings and the received folder, where the
            // assertions below expect exactly one uploaded file.
            using (new MetricsServer.MetricsServer(ConfigurationManager.AppSettings["MetricsServerUrl"], received))
            {
                // The template the tray's /transformsettings copies first (collection off), then
                // the setting written where the tray writes it.
                File.Copy(Path.Combine(MonitoringHostFixture.ProductBin, "langregion", "Default", "en-US", "Config", "MetricsSetting.config"), config, true);
                // The copied template has collection off, so Upload must return false.
                Assert.False(new MetricsUploadController().Upload());

                XmlDocument settings = new XmlDocument();
                settings.Load(config);
                // The root's first child holds the EnableMetricsCollect element, and its value
                // attribute is switched to "true".
                settings.DocumentElement.FirstChild["EnableMetricsCollect"].SetAttribute("value", "true");
                settings.Save(config);
                // A new controller is created so that it reads the settings just saved.
                Assert.True(new MetricsUploadController().Upload());
                // Single fails unless exactly one file arrived.
                Assert.Equal("<Metric Area=\"Upload\" />\n", File.ReadAllText(Directory.GetFiles(received).Single()));
                // After a successful upload the local metrics file is expected to be left empty,
                // not deleted.
                Assert.Equal(0, new FileInfo(MetricsLog.MetricsFilePath).Length);
            }
        }
    }
}
