/*
 * Tests the plug-in host framework: booting hosts from a features list, metrics logging, the
 * threads on which the message bus delivers, and plug-in versus host string lookup. The Features
 * helper writes the encrypted features.xml that chooses which plug-ins load, so it is called
 * before any host boots. Tests then start a HostBootstrapper or use the services directly, and
 * they unsubscribe every handler from the static bus afterward.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Also used by the other test classes, each of which calls Write before booting a host.
    /// </summary>
    internal static class Features
    {
        /// <summary>
        /// Writes the encrypted features.xml of the current language folder, enabling the named plug-ins.
        /// </summary>
        public static void Write(params string[] enabledPlugins)
        {
            string folder = new LocalizationSupport().GetLangPath();
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "features.xml");
            // The list always ends with MetricsPhilatelist disabled after the named plug-ins.
            // Names are inserted unescaped, so they must be valid XML attribute text.
            File.WriteAllText(path, "<Features>" + string.Concat(enabledPlugins.Select(p => "<Plugin Name=\"" + p + "\" Enabled=\"true\" />"))
                + "<Plugin Name=\"MetricsPhilatelist\" Enabled=\"false\" /></Features>", Encoding.UTF8);
            // The plain file is encrypted in place, since source and target are the same path.
            Aes.EncryptFile(path, path);
        }
    }

    [Collection("Framework")]
    public class FrameworkTests
    {
        public FrameworkTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AgentHostLoadsEnabledPluginsAndDeliversItsCommandLine()
        {
            Features.Write("MetricsController");
            string[] delivered = null;
            bool initialized = false;
            ManualResetEvent ran = new ManualResetEvent(false);
            Action<CommandLineParametersXME> onCommandLine = m => { delivered = m.CommandLineParameters; ran.Set(); };
            // initialized ORs in every load message, so a single message with InitializedEvent set
            // is enough and later ones cannot clear it.
            Action<PluginLoadXME> onLoad = m => initialized |= m.InitializedEvent;
            // Handlers are subscribed before the host starts so that no message sent during boot
            // is missed.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(onCommandLine, DispatchThread.Publisher);
            CrossModuleCommunication<PluginLoadXME>.Subscribe(onLoad, DispatchThread.Publisher);
            HostBootstrapper host = new HostBootstrapper(VCHostProcess.VCAgentServer, new[] { "-s" });
            // RunUntilStopped blocks, so it runs on its own thread and ends only through
            // host.Stop.
            Thread running = new Thread(host.RunUntilStopped);
            try
            {
                running.Start();
                // The command line is the last thing the host hands on; it then keeps running.
                Assert.True(ran.WaitOne(30000));
                // Join(200) returning false shows the host is still running after delivering the
                // command line.
                Assert.False(running.Join(200));
                Assert.Equal(VCHostProcess.VCAgentServer, AppCore.HostProcess);
                IModuleInit module = AppCore.ApplicationService.GetInstanceOf<IModuleInit>();
                // With only MetricsController enabled, the host's IModuleInit must come from the
                // MetricsControllerPL assembly.
                Assert.Equal("MetricsControllerPL", module.GetType().Assembly.GetName().Name);
                Assert.True(module.IsInitialized);
                Assert.NotNull(AppCore.ApplicationService.GetInstanceOf<IMetrics>());
                Assert.True(initialized);
                Assert.Equal(new[] { "-s" }, delivered);
            }
            finally
            {
                // Stop must end RunUntilStopped within 5 seconds; the handlers are removed after
                // the join so no late message reaches them.
                host.Stop();
                Assert.True(running.Join(5000));
                CrossModuleCommunication<CommandLineParametersXME>.Unsubscribe(onCommandLine);
                CrossModuleCommunication<PluginLoadXME>.Unsubscribe(onLoad);
            }
        }

        [Fact]
        public void MetricsReachTheControllerAndTheMetricsFile()
        {
            Features.Write("MetricsController");
            // Run returns once the host has booted, leaving AppCore set up for the logging calls
            // below.
            new HostBootstrapper(VCHostProcess.VCAdmin, new string[0]).Run();

            MetricsController.LogItem("Area1", "Function1", "Action1", null, "key1");
            MarkedCaller.Log();

            // Both entries are read back as soon as the calls return, so logging must reach the
            // metrics file before LogItem returns.
            string[] lines = File.ReadAllLines(MetricsLog.MetricsFilePath);
            Assert.Contains(lines, l => l.Contains("Area=\"Area1\"") && l.Contains("Function=\"Function1\"") && l.Contains("<Key>key1</Key>"));
            // Blank fields come from the caller's Metrics markers, each from its own member.
            Assert.Contains(lines, l => l.Contains("ApplicationID=\"App2\"") && l.Contains("Action=\"Action2\"") && l.Contains("Area=\"Area2\""));
        }

        /// <summary>
        /// Supplies ApplicationID, Area, Function, Action and Result for entries logged by this
        /// class's members.
        /// </summary>
        [Metrics(ApplicationID = "App2", Area = "Area2", Function = "Function2", Action = "Action2", Result = "Result2")]
        private static class MarkedCaller
        {
            /// <summary>
            /// NoInlining keeps Log as its own stack frame, so the logging code can find this
            /// caller and its attribute.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static void Log()
            {
                MetricsController.LogItem(new BaseMetricEntry(), true);
            }
        }

        [Fact]
        public void MessagesReachSubscribersOnTheThreadAsked()
        {
            int publisher = Thread.CurrentThread.ManagedThreadId;
            var ui = new ManualResetEvent(false);
            Dispatcher dispatcher = null;
            // A background thread runs a WPF dispatcher loop. The event makes sure dispatcher is
            // assigned before it becomes AppCore's UI dispatcher.
            Thread uiThread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ui.Set(); Dispatcher.Run(); }) { IsBackground = true };
            uiThread.Start();
            ui.WaitOne();
            AppCore.UIDispatcher = dispatcher;

            int onPublisher = 0, onUI = 0, onBackground = 0;
            // Counts only the two asynchronous handlers; the publisher handler runs inside
            // Publish, so it is checked straight after.
            var done = new CountdownEvent(2);
            Action<CrossPluginCommandXME> publisherHandler = m => onPublisher = Thread.CurrentThread.ManagedThreadId;
            Action<CrossPluginCommandXME> uiHandler = m => { onUI = Thread.CurrentThread.ManagedThreadId; done.Signal(); };
            Action<CrossPluginCommandXME> backgroundHandler = m => { onBackground = Thread.CurrentThread.ManagedThreadId; done.Signal(); };
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(publisherHandler, DispatchThread.Publisher);
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(uiHandler, DispatchThread.UIThread);
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(backgroundHandler, DispatchThread.BackgroundExecute);
            try
            {
                CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "ND&T" });
                Assert.Equal(publisher, onPublisher);
                Assert.True(done.Wait(5000));
                Assert.Equal(uiThread.ManagedThreadId, onUI);
                // The background handler must run on a third thread, neither the publisher's nor
                // the UI thread.
                Assert.NotEqual(publisher, onBackground);
                Assert.NotEqual(uiThread.ManagedThreadId, onBackground);
            }
            finally
            {
                CrossModuleCommunication<CrossPluginCommandXME>.Unsubscribe(publisherHandler);
                CrossModuleCommunication<CrossPluginCommandXME>.Unsubscribe(uiHandler);
                CrossModuleCommunication<CrossPluginCommandXME>.Unsubscribe(backgroundHandler);
                // Clearing the UI dispatcher and shutting it down ends Dispatcher.Run, so the
                // background thread can finish.
                AppCore.UIDispatcher = null;
                dispatcher.InvokeShutdown();
            }
        }

        [Fact]
        public void LocalizedStringsComeFromThePluginThenTheHost()
        {
            ILocalizationService service = new LocalizationService();
            ResourceManager strings = new ResourceManager("Client.Tests.Resources.PluginStrings", typeof(FrameworkTests).Assembly);
            // Strings assigned under a plug-in name are found only for that name; a missing key or
            // a plug-in with no strings gives null.
            service.AssignResourcesForPlugin("NetworkDiagnostics", strings);

            Assert.Equal("Network check", service.GetLocalizedResource<string>("NetworkDiagnostics", "Title"));
            Assert.Null(service.GetLocalizedResource("NetworkDiagnostics", "Missing"));
            Assert.Null(service.GetLocalizedResource("OneClickCare", "Title"));

            // A null name with the Host scope makes these strings the host's, and a plug-in
            // without its own strings then falls back to them.
            service.AssignResourcesForPlugin(null, strings);
            service.LocalizationScope = LocalizationScope.Host;
            Assert.Equal("Network check", service.GetLocalizedResource("OneClickCare", "Title"));
        }
    }
}
