/*
 * Drives the Wi-Fi setup wizard's engine through whole flows without its pages. PageRequested
 * events are queued, Expect takes them in order, and Post answers as a page would. The Wi-Fi state
 * is a tab-separated text file named by WLANAPI_DATA; tests write networks and profiles into it
 * and read it back to see what was connected and saved. An HttpListener on a random localhost port
 * serves the internet probe, whose address goes into the NlaSvc registry values, and a router page
 * behind Basic authentication. The _internet flag switches the probe between its Connected body
 * and a 404.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ConnectionProfile;
using ConnectionSetupBL;
using MetricsLogging;
using Microsoft.Win32;
using NetworkDiagnosticsPL;
using NetworkDiagnosticsPL.ViewModel;
using WelbeLio.App;
using WelbeLio.Metrics;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The setup wizard's engine driven as its pages drive it: each page shown is recorded, and the
    /// test posts what the page would post (TheUserSelection + UserInputAREvent). The Wi-Fi device is
    /// the wlanapi stand-in over a file of the test; the internet probe and the router are pages of
    /// a local HTTP server. In a collection that runs alone: 048's tests share the stand-in's setting,
    /// and the wizard's start sets up the framework's services of the process. Network diagnostics'
    /// repair (014) runs over the same Wi-Fi device and probe.
    /// </summary>
    [CollectionDefinition("ConnectionSetup", DisableParallelization = true)]
    public class ConnectionSetupCollection
    {
    }

    /// <summary>
    /// Each test gets a fresh instance: a new engine, page queue, data file and server on its own
    /// port. The registry probe values and WLANAPI_DATA are process-wide, and this collection runs
    /// without parallelism.
    /// </summary>
    [Collection("ConnectionSetup")]
    public class ConnectionSetupTests : IDisposable
    {
        /// <summary>
        /// First line of every data file: one adapter with radio and switch on and an empty
        /// connected= field. The tests read the connected SSID back from that field.
        /// </summary>
        private const string Interface = "interface\t{6f1b3c2a-9d4e-4b7a-8c11-2e5f6a7b8c9d}\tWireless adapter\tradio=on\tswitch=on\tconnected=\n";
        /// <summary>
        /// The engine's internet check reads the probe host, path and expected content from these
        /// values.
        /// </summary>
        private const string ProbeKey = @"SYSTEM\CurrentControlSet\Services\NlaSvc\Parameters\Internet";

        private readonly string _data = Path.Combine(Path.GetTempPath(), "wlan-" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly ConnectionSetup _setup = new ConnectionSetup();
        /// <summary>
        /// Pages raised on the engine's threads are taken in order by the test thread, with a
        /// timeout.
        /// </summary>
        private readonly BlockingCollection<Tuple<int, Question>> _pages = new BlockingCollection<Tuple<int, Question>>();
        /// <summary>
        /// Access-status messages in the order raised; the router test checks the last one.
        /// </summary>
        private readonly List<ConnectionSetupBL.Message> _status = new List<ConnectionSetupBL.Message>();
        private readonly HttpListener _server = new HttpListener();
        private readonly string _serverAddress;
        /// <summary>
        /// Read by the server thread on every probe request.
        /// </summary>
        private bool _internet = true;

        public ConnectionSetupTests()
        {
            Random random = new Random();
            while (true)
            {
                // Random.Next's upper bound is exclusive, so ports run from 20000 to 39999.
                _serverAddress = "localhost:" + random.Next(20000, 40000);
                try
                {
                    _server.Prefixes.Add("http://" + _serverAddress + "/");
                    _server.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    // When Start fails, for example on a taken port, the prefix is cleared so the
                    // next try registers only the new port.
                    _server.Prefixes.Clear();
                }
            }
            // Paths under /router are challenged for Basic credentials; everything else, the probe
            // included, is anonymous.
            _server.AuthenticationSchemeSelectorDelegate = request => request.Url.AbsolutePath.StartsWith("/router", StringComparison.Ordinal) ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
            // Background thread, so a Serve blocked in GetContext does not keep the process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            using (RegistryKey probe = Registry.LocalMachine.CreateSubKey(ProbeKey))
            {
                // Host includes the port; the path has no leading slash. The content must equal
                // the probe page's body, Connected.
                probe.SetValue("ActiveWebProbeHost", _serverAddress);
                probe.SetValue("ActiveWebProbePath", "ncsi.txt");
                probe.SetValue("ActiveWebProbeContent", "Connected");
            }
            Environment.SetEnvironmentVariable("WLANAPI_DATA", _data);
            // Every page request is queued together with its question.
            _setup.PageRequested += (page, question) => _pages.Add(Tuple.Create(page, question));
            _setup.AccessStatusChanged += message => _status.Add(message);
            // What the router access page does (Page55GainingAccess.AccessRouter).
            _setup.RouterAccessRequested += () => Post(new Router().RetrieveRouterInfo(IntPtr.Zero) == 0 ? UserSelection.ACTION_CANCEL_OPERATION : UserSelection.ACTION_PASSWORD_UNKNOW);
        }

        public void Dispose()
        {
            // The flow is stopped first. Closing the server then makes GetContext throw, which
            // ends Serve.
            _setup.StopFlow();
            _server.Close();
            File.Delete(_data);
        }

        /// <summary>The probe page (while the internet is up) and the router's page behind its login admin/router-pw.</summary>
        private void Serve()
        {
            // Loops until Close. A throwing GetContext ends the thread.
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = null;
                // The probe answers only while _internet is true; otherwise it falls through to
                // 404 below.
                if (context.Request.Url.AbsolutePath == "/ncsi.txt" && _internet)
                {
                    body = "Connected";
                }
                else if (context.Request.Url.AbsolutePath.StartsWith("/router", StringComparison.Ordinal))
                {
                    // context.User is set only where Basic authentication applied. HttpListener
                    // passes the decoded name and password in HttpListenerBasicIdentity.
                    HttpListenerBasicIdentity user = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
                    if (user != null && user.Name == "admin" && user.Password == "router-pw")
                    {
                        body = "<html><head><title>Test Router 100</title></head></html>";
                    }
                    else
                    {
                        // Missing or wrong credentials get 401 with a Basic challenge, so a client
                        // can retry with a login.
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"router\"");
                    }
                }
                // Anything unanswered becomes 404; an existing 401 is kept.
                if (body == null && context.Response.StatusCode != 401)
                {
                    context.Response.StatusCode = 404;
                }
                // The response is always written and closed, even when empty, so no client is left
                // waiting.
                byte[] bytes = Encoding.ASCII.GetBytes(body ?? string.Empty);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private void WriteWlanData(string networksAndProfiles)
        {
            // Every write starts with the interface line, so tests supply only network and profile
            // lines.
            File.WriteAllText(_data, Interface + networksAndProfiles);
        }

        private void Post(UserSelection selection)
        {
            // Set before the event so the engine, once woken, reads this answer.
            _setup.TheUserSelection = selection;
            _setup.UserInputAREvent.Set();
        }

        /// <summary>The next page the engine shows (past the please-wait page), in the state asked.</summary>
        private void Expect(int page, Question question = Question.None)
        {
            Tuple<int, Question> shown;
            do
            {
                // Waits up to 15 s for each page. WaitForSystem pages are skipped unless that page
                // is the one expected.
                Assert.True(_pages.TryTake(out shown, 15000), "no page shown; expected " + page);
            }
            while (shown.Item1 == WizardPages.WaitForSystem && page != WizardPages.WaitForSystem);
            // Page and question are compared together; the question defaults to None.
            Assert.Equal(Tuple.Create(page, question), shown);
        }

        /// <summary>The user picks the network on the network list page and clicks Connect.</summary>
        private void ChooseNetwork(string ssid)
        {
            // A new flow starts at the create-connection entry.
            _setup.CreateConnection(EntryPoint.ENTRY_CREATE_CONNECTION);
            Expect(WizardPages.NetworkList);
            // Marked in the shared list manager's single instance. Single throws if the SSID is
            // missing or listed twice.
            AvailableNetworkListManager.GetInstance().NetworkList.Single(n => n.SSID == ssid).IsSelected = true;
            Post(UserSelection.ButtonNext);
        }

        private string Store()
        {
            // The data file as the engine last wrote it.
            return File.ReadAllText(_data);
        }

        [Fact]
        public void SecurityKeyIsAskedAgainWhenRefusedAndConnects()
        {
            // A WPA-Personal network with TKIP: the profile takes its own security. The stand-in ends
            // each attempt after WlanConnect has returned, as the platform does.
            WriteWlanData("network\tHomeNet\tbssid=00:1a:2b:3c:4d:5e\tsignal=80\tchannel=6\tfrequency=2437000\tphy=7\tkey=secret-key\tauth=WPAPSK\tcipher=TKIP\n"
                + "network\tWeak\tbssid=00:1a:2b:3c:4d:60\tsignal=20\tchannel=1\tfrequency=2412000\tphy=6\tkey=other\n");
            ChooseNetwork("HomeNet");
            // Both networks are listed, HomeNet first.
            Assert.Equal(new[] { "HomeNet", "Weak" }, AvailableNetworkListManager.GetInstance().NetworkList.Select(n => n.SSID));
            Expect(WizardPages.SecurityKeyConnecting, Question.UINextStepOnLoseMyNetwork);

            // The key is typed into the selected profile object itself, as the page's field would.
            AvailableNetworkListManager.GetInstance().GetSelectedProfile().SecurityKey = "wrong-key";
            Post(UserSelection.NEXT);
            // A refused key brings back the same page with the key-error question.
            Expect(WizardPages.SecurityKeyConnecting, Question.UINextStepQueryPersonalKeyError);
            // No profile line is written for a key that failed.
            Assert.DoesNotContain("profile\tHomeNet", Store());

            AvailableNetworkListManager.GetInstance().GetSelectedProfile().SecurityKey = "secret-key";
            Post(UserSelection.NEXT);
            Expect(WizardPages.Congratulation);
            Assert.Contains("connected=HomeNet", Store());
            // The saved profile keeps the network's auth and cipher alongside the key.
            Assert.Contains("profile\tHomeNet\tkey=secret-key\tauth=WPAPSK\tcipher=TKIP", Store());
            Assert.Equal("HomeNet", _setup.SsidConnectedProfile());
        }

        [Fact]
        public void WpsPushButtonConnectsWhenTheRoutersButtonIsPressed()
        {
            // button=pressed makes the network's WPS button read as pressed. The pin makes the
            // flow open on the PIN page.
            WriteWlanData("network\tRouterNet\tbssid=00:1a:2b:3c:4d:70\tsignal=70\tchannel=11\tfrequency=2462000\tphy=7\tkey=wps-key\tpin=49226874\tbutton=pressed\n");
            ChooseNetwork("RouterNet");
            Expect(WizardPages.WPSPinConnecting);
            // GOTO_PUSH_BUTTON switches from the PIN page to the push-button page.
            Post(UserSelection.GOTO_PUSH_BUTTON);
            Expect(WizardPages.WPSConnecting);

            // What the push-button page does as it shows, and when its poll sees the button pressed.
            _setup.WPSButtonPushed = false;
            // ConnectUsingPBC runs on the pool with the engine as its state. The loop below polls
            // the static flag up to 100 times at 100 ms, about 10 s.
            ThreadPool.QueueUserWorkItem(_setup.ConnectUsingPBC, _setup);
            for (int i = 0; i < 100 && !NetworkProfile.WPSButtonPressed; i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(NetworkProfile.WPSButtonPressed);
            // Closing the page window lets the flow go on to success.
            Post(UserSelection.PageSwitchWindowClosed);
            Expect(WizardPages.Congratulation);
            Assert.Contains("connected=RouterNet", Store());
            Assert.Contains("profile\tRouterNet\tkey=wps-key", Store());
        }

        [Fact]
        public void WpsPinIsRefusedWhenWrongAndConnectsWhenRight()
        {
            WriteWlanData("network\tRouterNet\tbssid=00:1a:2b:3c:4d:70\tsignal=70\tchannel=11\tfrequency=2462000\tphy=7\tkey=wps-key\tpin=49226874\n");
            ChooseNetwork("RouterNet");
            Expect(WizardPages.WPSPinConnecting);

            // A different PIN: the page comes back with ERROR_INCORRECT_PIN and nothing is
            // connected.
            _setup.CurrentProfile.PIN = "12345670";
            Post(UserSelection.GOTO_PIN_CONNECT);
            Expect(WizardPages.WPSPinConnecting, Question.ERROR_INCORRECT_PIN);
            Assert.Contains("connected=\n", Store());

            _setup.CurrentProfile.PIN = "49226874";
            Post(UserSelection.GOTO_PIN_CONNECT);
            Expect(WizardPages.Congratulation);
            Assert.Contains("connected=RouterNet", Store());
        }

        [Fact]
        public void CableWithoutWirelessNetworksGoesOnOnlyWithInternetAndIsLogged()
        {
            // The wizard's start (App.Main) loads the metrics service as the other programs do.
            Features.Write("MetricsController");
            // Loads the metrics service in this process, so the logged calls reach the metrics
            // file read at the end.
            new HostBootstrapper(VCHostProcess.Unknown, new string[0]).Run();
            // Only the interface line remains: no networks and no profiles.
            WriteWlanData(string.Empty);
            _setup.CreateConnection(EntryPoint.ENTRY_CREATE_CONNECTION);
            Expect(WizardPages.NoNetworkListFound);
            // Function="60" comes from this call; at the end the log, filtered to the WiFiSetup
            // area, is checked for it and for Function="31".
            VECMetricsLogging.PhilatelistCall(60, null);
            Post(UserSelection.CHECKCABLE);
            Expect(WizardPages.Cable);

            _internet = false;
            // With the probe failing, Next on the cable page returns false and no other page
            // follows.
            Assert.False(_setup.OnCableNextClicked());
            _internet = true;
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.PostCabled_Next);
            Assert.True(_setup.OnCableNextClicked());
            Expect(WizardPages.Congratulation, Question.ConnectSuccessButProblem);
            string[] logged = File.ReadAllLines(MetricsLog.MetricsFilePath).Where(l => l.Contains("Area=\"WiFiSetup\"")).ToArray();
            Assert.Contains(logged, l => l.Contains("Function=\"60\""));
            Assert.Contains(logged, l => l.Contains("Function=\"31\""));
        }

        [Fact]
        public void RouterIsSetUpThroughItsLoginAfterAWrongPassword()
        {
            // An open network, with no key, auth or cipher, leads to SecurityOptions.
            WriteWlanData("network\tCafe\tbssid=00:1a:2b:3c:4d:80\tsignal=60\tchannel=1\tfrequency=2412000\tphy=7\n");
            ChooseNetwork("Cafe");
            Expect(WizardPages.SecurityOptions);
            Post(UserSelection.ButtonUpgradeSecurity);
            Expect(WizardPages.EthernetCable);
            Post(UserSelection.NEXT);
            Expect(WizardPages.RouterSelection);

            // The router selection page writes the chosen manufacturer and model.
            Router.myRouterInfo = new RouterInfo { RouterManName = Router.GetDefaultRouterManufacturer() };
            // First model of the default manufacturer; First throws if there are none.
            Router.myRouterInfo.RouterModel = Router.GetRouterModel(Router.myRouterInfo.RouterManName).First();
            Post(UserSelection.ACTION_SELECT_NONE);
            Expect(WizardPages.EnterRouterInfo);
            // After selection the username is admin, the login the local router page accepts.
            Assert.Equal("admin", Router.myRouterInfo.RouterUsername);

            // The router info page writes what the user types.
            Router.myRouterInfo.RouterURL = "http://" + _serverAddress + "/router";
            Router.myRouterInfo.RouterPassword = "wrong";
            Post(UserSelection.US_None);
            Expect(WizardPages.SearchingRouter);
            Expect(WizardPages.GainingAccess);
            // The 401 from the wrong password sends the flow back to router info with PQ_P13.
            Expect(WizardPages.EnterRouterInfo, Question.PQ_P13);

            Router.myRouterInfo.RouterPassword = "router-pw";
            Post(UserSelection.US_None);
            Expect(WizardPages.SearchingRouter);
            Expect(WizardPages.GainingAccess);
            Expect(WizardPages.Congratulation, Question.ConnectSuccess);
            // The name matches the router page's title element.
            Assert.Equal("Test Router 100", Router.myRouterInfo.RouterName);
            Assert.Equal(ConnectionSetupBL.Message.GA_CONNECTION_SUCCEED, _status.Last());
        }

        [Fact]
        public void SavedProfileConnectsAndWithoutInternetShowsTheNoInternetPage()
        {
            // The probe fails from the start. The saved profile's key matches the network, so no
            // key page comes before NoInternet.
            _internet = false;
            WriteWlanData("network\tHomeNet\tbssid=00:1a:2b:3c:4d:5e\tsignal=80\tchannel=6\tfrequency=2437000\tphy=7\tkey=secret-key\n"
                + "profile\tHomeNet\tkey=secret-key\n");
            ChooseNetwork("HomeNet");
            Expect(WizardPages.NoInternet);
            Assert.Contains("connected=HomeNet", Store());
        }

        /// <summary>
        /// Network diagnostics' repair, as its page runs it: each step it reports, and whether it
        /// found the connectivity restored. The high-privilege service runs in process, as in the
        /// administrator host; the platform's ipconfig is the stand-in's, in windir.
        /// </summary>
        private bool Repair()
        {
            // The bootstrapper runs as VCAdmin so the high-privilege service is in process. The
            // finally block restores both windir and the host identity.
            VCHostProcess host = AppCore.HostProcess;
            Features.Write("CommonPlugin");
            new HostBootstrapper(VCHostProcess.VCAdmin, new string[0]).Run();
            // windir is redirected to a folder under the test ProgramData whose System32 holds the
            // ipconfig.exe copied from the test output.
            string windir = Path.Combine(TestEnvironment.ProgramData, "windir");
            Directory.CreateDirectory(Path.Combine(windir, "System32"));
            // Overwrite is on so repeated repairs replace the copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ipconfig.exe"), Path.Combine(windir, "System32", "ipconfig.exe"), true);
            string previous = Environment.GetEnvironmentVariable("windir");
            Environment.SetEnvironmentVariable("windir", windir);
            ConcurrentQueue<string> steps = new ConcurrentQueue<string>();
            try
            {
                using (AutoFixBackgroundWorkers repair = new AutoFixBackgroundWorkers())
                {
                    // Each progress report's UserState is the step's name.
                    repair.ProgressChanged += (sender, e) => steps.Enqueue((string)e.UserState);
                    repair.StartAutoFix();
                    // Waits up to 60 s until the repair has left InProgress and all four steps
                    // were reported. Progress can trail the status change, so both are awaited.
                    Assert.True(SpinWait.SpinUntil(() => repair.CurrentStatus != Status.InProgress && steps.Count == 4, 60000));
                    Assert.Equal(Status.Completed, repair.CurrentStatus);
                    // Reported from the pool, as the test host has no UI thread, so in any order.
                    Assert.Equal(new[] { "autoFixStep1", "autoFixStep2", "autoFixStep3", "autoFixStep4" }, steps.OrderBy(step => step));
                    // Whether the repair found connectivity restored after its steps.
                    return repair.Restored;
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", previous);
                AppCore.HostProcess = host;
            }
        }

        [Fact]
        public void NetworkRepairReconnectsTheSavedNetworkOrFindsNoResolution()
        {
            // Radio off, a saved HomeNet profile and internet up: the repair turns the radio on,
            // connects HomeNet and reports restored.
            File.WriteAllText(_data, Interface.Replace("radio=on", "radio=off")
                + "network\tHomeNet\tbssid=00:1a:2b:3c:4d:5e\tsignal=80\tchannel=6\tfrequency=2437000\tphy=7\tkey=secret-key\n"
                + "profile\tHomeNet\tkey=secret-key\n");
            Assert.True(Repair());
            Assert.Contains("radio=on\tswitch=on\tconnected=HomeNet", Store());

            // Connected, without internet: the network is reconnected with its own profile.
            _internet = false;
            Assert.False(Repair());
            Assert.Contains("connected=HomeNet", Store());
        }

        [Fact]
        public void SavedProfilesAreListedAndExportedThroughTheProfileDialog()
        {
            WriteWlanData(string.Empty);
            // With no profile lines, RefreshList returns false.
            Assert.False(SavedProfileManager.GetInstance().RefreshList());

            WriteWlanData("profile\tHomeNet\tkey=secret-key\nprofile\tOffice\tkey=office-key\n");
            Assert.True(SavedProfileManager.GetInstance().RefreshList());
            // Profiles are listed in the file's order.
            Assert.Equal(new[] { "HomeNet", "Office" }, SavedProfileManager.GetInstance().ProfileList.Select(p => p.SSID));

            AutoResetEvent finished = new AutoResetEvent(false);
            // Pairs the profile name with the event the export signals when its dialog closes. It
            // is an AutoResetEvent, so one WaitOne consumes the signal.
            ConnectionSetup.ExportProfileThreadInfo info = new ConnectionSetup.ExportProfileThreadInfo("Office", finished);
            _setup.ShowWindowsExportProfileDialog(info, "Wireless Network Properties", "Connection");
            // The export page waits on the event until the dialog is closed.
            Assert.True(finished.WaitOne(10000));
        }
    }
}
