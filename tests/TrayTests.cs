using System;
using System.Configuration;
using System.IO;
using System.Linq;
using MiteVel.Utilities.VCUtilities;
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
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(onCommandLine, DispatchThread.Publisher);
            VCHostProcess host = AppCore.HostProcess;
            try
            {
                AppCore.HostProcess = VCHostProcess.VCSystemTray;
                string[] args = { @"C:\Program Files\VCSystemTray.exe", "/ShowHelp+care.chm+120" };
                new CrossProcessCommunicationService().SendCommand(VCHostProcess.NorlaLia, args);
                Assert.Null(published);
                new CrossProcessCommunicationService().SendCommand(VCHostProcess.VCSystemTray, args);
                Assert.Same(args, published);
            }
            finally
            {
                AppCore.HostProcess = host;
                CrossModuleCommunication<CommandLineParametersXME>.Unsubscribe(onCommandLine);
            }
        }

        [Fact]
        public void MetricsFileIsUploadedOnlyWhileCollectionIsEnabled()
        {
            string received = Path.Combine(TestEnvironment.ProgramData, "received");
            string config = VCPathManager.VCProgramDataPath + "Config\\MetricsSetting.config";
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            Directory.CreateDirectory(Path.GetDirectoryName(MetricsLog.MetricsFilePath));
            File.WriteAllText(MetricsLog.MetricsFilePath, "<Metric Area=\"Upload\" />\n");
            using (new MetricsServer.MetricsServer(ConfigurationManager.AppSettings["MetricsServerUrl"], received))
            {
                File.WriteAllText(config, "<Settings><Metrics><EnableMetricsCollect value=\"false\" /></Metrics></Settings>");
                Assert.False(new MetricsUploadController().Upload());

                File.WriteAllText(config, "<Settings><Metrics><EnableMetricsCollect value=\"true\" /></Metrics></Settings>");
                Assert.True(new MetricsUploadController().Upload());
                Assert.Equal("<Metric Area=\"Upload\" />\n", File.ReadAllText(Directory.GetFiles(received).Single()));
                Assert.Equal(0, new FileInfo(MetricsLog.MetricsFilePath).Length);
            }
        }
    }
}
