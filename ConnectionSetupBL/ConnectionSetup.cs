using System;
using System.IO;
using System.Linq;
using System.Threading;
using ConnectionProfile;
using Jalvonex.Utilities;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using Tracer;

namespace ConnectionSetupBL
{
    /// <summary>What the user chose on a page; the page posts it with UserInputAREvent.</summary>
    public enum UserSelection
    {
        None,
        ButtonCloseWindow, ButtonNext, WPS, NEXT, GUI, ACTION_SELECT_NONE, StartOver, COD, CoDHelp_Skipped, BACK, CHECKCABLE,
        ButtonStartOver, Cancel, PageSwitchWindowClosed, GOTO_SSID, GOTO_PUSH_BUTTON, GOTO_PIN_CONNECT,
        ButtonSetAsSecureNetwork, ButtonConnectNoSecurity, ButtonUpgradeSecurity, US_WantToConnectWithCable,
        ACTION_BACK_TO_MAIN, US_STARTOVER, US_None, ACTION_CANCEL_OPERATION, ACTION_PASSWORD_UNKNOW,
        ACTION_CANCEL_DONT_SAVE_PROFILE, ACTION_SAVE_UNSECURE_PROFILE,
        YesUpdateConfig, YesDontUpdateConfig, NoUpdateConfig, NoDontUpdateConfig, CopyrightContents
    }

    /// <summary>Where a flow starts from: the main menu, or a result page's "choose another network".</summary>
    public enum EntryPoint
    {
        ENTRY_CREATE_CONNECTION,
        EP_NetworkNotSupport,
        choosenetwork,
        EntryPointChooseAnotherNetwork
    }

    /// <summary>The state a page is asked to show (its SetUIState, setUIBaseOnQuestion, setUIColor).</summary>
    public enum Question
    {
        None,
        ERROR_KEYNOTOK_SSID_EXISTS,
        ConnectSuccess,
        ConnectSuccessButProblem,
        ERROR_INCORRECT_PIN,
        PBC_SUCCEED,
        UINextStepQueryPersonalKeyError,
        UINextStepOnLoseMyNetwork,
        PQ_P13,
        ERROR_ROUTER_NOT_FOUND
    }

    /// <summary>The status lines of the router access page.</summary>
    public enum Message
    {
        GA_ROUTER_INFO,
        GA_PASSWORD_CHECKING,
        GA_ACCESSING_ROUTER,
        GA_CONNECTING_ROUTER_INTERNET,
        GA_CONNECTION_SUCCEED,
        GA_CHECKING_INTERNET_CONNECTION
    }

    /// <summary>The wizard's pages, by their index in the wizard window.</summary>
    public static class WizardPages
    {
        public const int Blank = 0, MainMenu = 1, IntroOOBE = 2, ThankYou = 3, IntroAuto = 4, Cable = 5, NoThanks = 6,
            WaitForSystem = 7, Switch = 8, NoNetworkListFound = 9, NetworkList = 10, WPSConnecting = 11, WPSPinConnecting = 12,
            SecurityOptions = 13, SecurityKeyConnecting = 14, Congratulation = 15, NoInternet = 16, UnsecuredConnection = 17,
            Sorry = 18, EthernetCable = 19, RouterSelection = 20, NetworkListForExport = 21, EnterRouterInfo = 22,
            SearchingRouter = 23, GainingAccess = 24, SaveUnSecureProfile = 25, UnsecuredProfileConnection = 26,
            SecuredProfileConnection = 27, Count = 28;
    }

    /// <summary>
    /// The setup wizard's engine. CreateConnection starts a flow on its own thread; the flow asks
    /// the window to show pages (PageRequested) and waits on UserInputAREvent for what the user
    /// chose there (TheUserSelection), then connects through the WLAN service and moves on.
    /// </summary>
    public class ConnectionSetup
    {
        private const string SettingsKey = @"SOFTWARE\PELVOVAN\ConnectionSetup";

        /// <summary>A page to show, with the state it is to show (Question.None: as it comes).</summary>
        public event Action<int, Question> PageRequested;
        /// <summary>A status line for the router access page.</summary>
        public event Action<Message> AccessStatusChanged;
        /// <summary>The router access page is to log in to the router (its AccessRouter).</summary>
        public event Action RouterAccessRequested;

        public AutoResetEvent UserInputAREvent = new AutoResetEvent(false);

        private readonly object _lock = new object();
        private ManualResetEvent _stopFlow;
        private Thread _flow;
        private Guid _wlan;
        private volatile bool _pushButtonCancelled;

        public UserSelection TheUserSelection { get; set; }
        public NetworkProfile CurrentProfile { get; private set; }
        public NetworkProfile ConnectedProfile { get; private set; }
        /// <summary>Whether the automatic-setup question (page 8) came first; no flow of this engine shows it.</summary>
        public bool IsPage8Shown { get; private set; }

        /// <summary>Cleared as the push-button page shows; set when its connection is made.</summary>
        public bool WPSButtonPushed
        {
            set
            {
                NetworkProfile.WPSButtonPressed = value;
                _pushButtonCancelled = value;
            }
        }

        /// <summary>The mobile broadband tool, when installed; else null.</summary>
        public static string GetVMBSInstallPath()
        {
            string path = ReadSetting("VMBSPath") as string;
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
        }

        /// <summary>The product's main program (it offers network help with -nointernethelp), when installed; else null.</summary>
        public static string GetMiteVelInstallPath()
        {
            string path = VCPathManager.OneClickCareExePath;
            return File.Exists(path) ? path : null;
        }

        /// <summary>Starts a flow from the entry point; a flow still running ends.</summary>
        public void CreateConnection(EntryPoint entryPoint)
        {
            lock (_lock)
            {
                StopFlow();
                Log("Flow from " + entryPoint);
                UserInputAREvent.Reset();
                ManualResetEvent stop = new ManualResetEvent(false);
                _stopFlow = stop;
                _flow = new Thread(() => RunFlow(stop)) { IsBackground = true, Name = "ConnectionSetup" };
                _flow.Start();
            }
        }

        /// <summary>Ends the running flow, if any, and waits for it.</summary>
        public void StopFlow()
        {
            lock (_lock)
            {
                if (_stopFlow != null)
                {
                    _stopFlow.Set();
                    _pushButtonCancelled = true;
                    if (_flow != Thread.CurrentThread)
                    {
                        _flow.Join();
                    }
                    _stopFlow = null;
                }
            }
        }

        public void DisconnectCurrent()
        {
            foreach (Guid wlan in WlanApi.Interfaces())
            {
                WlanApi.Disconnect(wlan);
            }
        }

        /// <summary>A start over from a network's pages; no flow of this engine offers another network to turn off.</summary>
        public void SetDisableChooseDifferentNetwork()
        {
        }

        /// <summary>Start over from the cable page: the flow shows the main menu.</summary>
        public void callMessageEventMainMenu()
        {
            Post(UserSelection.StartOver);
        }

        /// <summary>Next on the cable page: true, and the flow goes on, when the internet is reached.</summary>
        public bool OnCableNextClicked()
        {
            if (!BravafenMiscUtils.Connection())
            {
                return false;
            }
            Post(UserSelection.NEXT);
            return true;
        }

        /// <summary>"No button" on the push-button page: the attempt ends.</summary>
        public void NoButton()
        {
            _pushButtonCancelled = true;
        }

        /// <summary>
        /// The push-button connection, run by the push-button page on a pool thread: waits for the
        /// router's button (then WPSButtonPressed) until the page gives up or the WPS walk time passes.
        /// </summary>
        public void ConnectUsingPBC(object state)
        {
            NetworkProfile profile = CurrentProfile;
            if (profile != null && WlanApi.WpsConnect(_wlan, profile.SSID, null, () => _pushButtonCancelled) == WlanApi.ERROR_SUCCESS)
            {
                NetworkProfile.WPSButtonPressed = true;
            }
        }

        /// <summary>The name of the network this machine is connected to, or "".</summary>
        public string SsidConnectedProfile()
        {
            WlanNetwork connection = WlanApi.Interfaces().Select(WlanApi.CurrentConnection).FirstOrDefault(c => c != null);
            return connection != null ? connection.Ssid : string.Empty;
        }

        /// <summary>The network the wizard set up last, or "".</summary>
        public string sGetNetworkName()
        {
            NetworkProfile profile = ConnectedProfile ?? CurrentProfile;
            return profile != null ? profile.SSID : string.Empty;
        }

        /// <summary>Switches the connection-watch service's pages on or off (kept for that service).</summary>
        public void SetVGCServiceState(bool enabled)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                key.SetValue("VGCService", enabled ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>The export page's choice: a saved profile, and the event to set when its dialog ends.</summary>
        public class ExportProfileThreadInfo
        {
            public ExportProfileThreadInfo(string ssid, AutoResetEvent finished)
            {
                SSID = ssid;
                FinishedEvent = finished;
            }

            public string SSID { get; private set; }
            public AutoResetEvent FinishedEvent { get; private set; }
            /// <summary>The dialog's result (0: it was shown and closed).</summary>
            public uint Result { get; set; }
        }

        /// <summary>
        /// Opens the platform's properties dialog of the saved profile on its Connection page (the
        /// one that copies the profile to a flash drive), on a thread of its own, and sets the
        /// event when it is closed. The page hands in the dialog's title and tab as they read.
        /// </summary>
        public void ShowWindowsExportProfileDialog(ExportProfileThreadInfo info, string dialogTitle, string connectionTab)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Guid wlan = WlanApi.Interfaces().FirstOrDefault();
                    info.Result = WlanApi.EditProfile(wlan, info.SSID);
                    Log("Export: \"" + info.SSID + " " + dialogTitle + "\", page " + connectionTab + ": " + info.Result);
                }
                finally
                {
                    info.FinishedEvent.Set();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        #region The flows

        /// <summary>Raised where a flow is stopped while it waits.</summary>
        private class FlowStopped : Exception
        {
        }

        private void RunFlow(ManualResetEvent stop)
        {
            try
            {
                Wireless(stop);
            }
            catch (FlowStopped)
            {
            }
            catch (Exception e)
            {
                Log("Flow: " + e);
                Show(WizardPages.Sorry);
            }
        }

        private void Post(UserSelection selection)
        {
            TheUserSelection = selection;
            UserInputAREvent.Set();
        }

        private void Show(int page, Question question = Question.None)
        {
            Action<int, Question> handler = PageRequested;
            if (handler != null)
            {
                handler(page, question);
            }
        }

        private void Status(Message message)
        {
            Action<Message> handler = AccessStatusChanged;
            if (handler != null)
            {
                handler(message);
            }
        }

        /// <summary>Waits for the page's post; UserSelection.None when the time given passes first.</summary>
        private UserSelection WaitForUser(ManualResetEvent stop, int milliseconds = Timeout.Infinite)
        {
            int signalled = WaitHandle.WaitAny(new WaitHandle[] { stop, UserInputAREvent }, milliseconds);
            if (signalled == 0)
            {
                throw new FlowStopped();
            }
            return signalled == WaitHandle.WaitTimeout ? UserSelection.None : TheUserSelection;
        }

        /// <summary>Wireless setup: the radio, the networks in range, the chosen network's way of connecting.</summary>
        private void Wireless(ManualResetEvent stop)
        {
            if (!WaitForRadio(stop))
            {
                return;
            }
            Show(WizardPages.WaitForSystem);
            AvailableNetworkListManager networks = AvailableNetworkListManager.GetInstance();
            if (!networks.RefreshList(_wlan))
            {
                Show(WizardPages.NoNetworkListFound);
                while (true)
                {
                    switch (WaitForUser(stop))
                    {
                        case UserSelection.BACK:
                            Show(WizardPages.MainMenu);
                            return;
                        case UserSelection.CHECKCABLE:
                            Cable(stop);
                            return;
                    }
                }
            }
            while (true)
            {
                networks.ClearSelection();
                Show(WizardPages.NetworkList);
                UserSelection selection = WaitForUser(stop);
                if (selection == UserSelection.ButtonStartOver)
                {
                    Show(WizardPages.MainMenu);
                    return;
                }
                CurrentProfile = networks.GetSelectedProfile();
                if (selection == UserSelection.ButtonNext && CurrentProfile != null && SetUpNetwork(stop, CurrentProfile))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the wireless interface; while its radio or switch is off, shows the switch page
        /// until it is on (true) or the user goes elsewhere (false). Without one, the search finds
        /// no network (true).
        /// </summary>
        private bool WaitForRadio(ManualResetEvent stop)
        {
            bool shown = false;
            while (true)
            {
                _wlan = WlanApi.Interfaces().FirstOrDefault();
                if (_wlan == Guid.Empty || BravafenMiscUtils.IsWLANRadioOn())
                {
                    return true;
                }
                if (!shown)
                {
                    Show(WizardPages.Switch);
                    shown = true;
                }
                switch (WaitForUser(stop, 1000))
                {
                    case UserSelection.StartOver:
                        Show(WizardPages.MainMenu);
                        return false;
                    case UserSelection.COD:
                        Cable(stop);
                        return false;
                }
            }
        }

        /// <summary>Connects to the chosen network; false to choose another one from the list.</summary>
        private bool SetUpNetwork(ManualResetEvent stop, NetworkProfile network)
        {
            if (network.HasProfile && Connect(network.SSID))
            {
                Connected(stop, network, Question.None);
                return true;
            }
            if (!network.SecurityEnabled)
            {
                return OpenNetwork(stop, network);
            }
            return WlanApi.SupportsWps(_wlan, network.SSID) ? WpsPin(stop, network) : SecurityKey(stop, network);
        }

        private bool SecurityKey(ManualResetEvent stop, NetworkProfile network)
        {
            Question question = Question.UINextStepOnLoseMyNetwork;
            while (true)
            {
                Show(WizardPages.SecurityKeyConnecting, question);
                switch (WaitForUser(stop))
                {
                    case UserSelection.BACK:
                        return false;
                    case UserSelection.NEXT:
                        WlanApi.SetProfile(_wlan, network.SSID, network.SecurityKey, network.Authentication, network.Cipher);
                        if (Connect(network.SSID))
                        {
                            Connected(stop, network, Question.None);
                            return true;
                        }
                        // A key the network refused is not kept.
                        WlanApi.DeleteProfile(_wlan, network.SSID);
                        if (!InRange(network.SSID))
                        {
                            Show(WizardPages.Sorry);
                            return true;
                        }
                        question = Question.UINextStepQueryPersonalKeyError;
                        break;
                }
            }
        }

        private bool WpsPin(ManualResetEvent stop, NetworkProfile network)
        {
            Show(WizardPages.WPSPinConnecting);
            while (true)
            {
                switch (WaitForUser(stop))
                {
                    case UserSelection.GOTO_SSID:
                        return false;
                    case UserSelection.GOTO_PUSH_BUTTON:
                        return PushButton(stop, network);
                    case UserSelection.GOTO_PIN_CONNECT:
                        if (WlanApi.WpsConnect(_wlan, network.SSID, network.PIN, () => false) == WlanApi.ERROR_SUCCESS)
                        {
                            Connected(stop, network, Question.None);
                            return true;
                        }
                        Show(WizardPages.WPSPinConnecting, Question.ERROR_INCORRECT_PIN);
                        break;
                }
            }
        }

        private bool PushButton(ManualResetEvent stop, NetworkProfile network)
        {
            Show(WizardPages.WPSConnecting);
            try
            {
                while (true)
                {
                    switch (WaitForUser(stop))
                    {
                        case UserSelection.PageSwitchWindowClosed:
                            Connected(stop, network, Question.None);
                            return true;
                        case UserSelection.Cancel:
                            return SecurityKey(stop, network);
                        case UserSelection.StartOver:
                            Show(WizardPages.MainMenu);
                            return true;
                    }
                }
            }
            finally
            {
                _pushButtonCancelled = true;
            }
        }

        private bool OpenNetwork(ManualResetEvent stop, NetworkProfile network)
        {
            Show(WizardPages.SecurityOptions);
            while (true)
            {
                switch (WaitForUser(stop))
                {
                    case UserSelection.ButtonStartOver:
                        Show(WizardPages.MainMenu);
                        return true;
                    case UserSelection.ButtonSetAsSecureNetwork:
                    case UserSelection.ButtonUpgradeSecurity:
                        SetUpRouter(stop);
                        return true;
                    case UserSelection.ButtonConnectNoSecurity:
                        Show(WizardPages.WaitForSystem);
                        WlanApi.SetProfile(_wlan, network.SSID, null, network.Authentication, network.Cipher);
                        if (!Connect(network.SSID))
                        {
                            WlanApi.DeleteProfile(_wlan, network.SSID);
                            Show(WizardPages.Sorry);
                            return true;
                        }
                        ConnectedProfile = network;
                        Show(WizardPages.SaveUnSecureProfile);
                        UserSelection save;
                        while ((save = WaitForUser(stop)) != UserSelection.ACTION_SAVE_UNSECURE_PROFILE && save != UserSelection.ACTION_CANCEL_DONT_SAVE_PROFILE)
                        {
                        }
                        if (save == UserSelection.ACTION_CANCEL_DONT_SAVE_PROFILE)
                        {
                            WlanApi.DeleteProfile(_wlan, network.SSID);
                        }
                        if (BravafenMiscUtils.Connection())
                        {
                            Show(WizardPages.UnsecuredConnection);
                        }
                        else
                        {
                            NoInternet(stop);
                        }
                        return true;
                }
            }
        }

        /// <summary>Connected: the result page, or the no-internet page when the internet is not reached.</summary>
        private void Connected(ManualResetEvent stop, NetworkProfile network, Question question)
        {
            ConnectedProfile = network;
            if (BravafenMiscUtils.Connection())
            {
                Show(WizardPages.Congratulation, question);
            }
            else
            {
                NoInternet(stop);
            }
        }

        private void NoInternet(ManualResetEvent stop)
        {
            Show(WizardPages.NoInternet);
            while (WaitForUser(stop) != UserSelection.US_WantToConnectWithCable)
            {
            }
            Cable(stop);
        }

        /// <summary>Connecting by cable: the page's Next goes on only when the internet is reached.</summary>
        private void Cable(ManualResetEvent stop)
        {
            Show(WizardPages.Cable);
            while (true)
            {
                switch (WaitForUser(stop))
                {
                    case UserSelection.NEXT:
                        Show(WizardPages.Congratulation, Question.ConnectSuccessButProblem);
                        return;
                    case UserSelection.StartOver:
                        Show(WizardPages.MainMenu);
                        return;
                }
            }
        }

        /// <summary>Setting up the router by cable: its model, its address and login, then the internet through it.</summary>
        private void SetUpRouter(ManualResetEvent stop)
        {
            Question cableQuestion = Question.None;
            while (true)
            {
                Show(WizardPages.EthernetCable, cableQuestion);
                if (WaitForUser(stop) != UserSelection.NEXT)
                {
                    Show(WizardPages.MainMenu);
                    return;
                }
                Show(WizardPages.RouterSelection);
                if (WaitForUser(stop) != UserSelection.ACTION_SELECT_NONE)
                {
                    Show(WizardPages.MainMenu);
                    return;
                }
                Router.ApplyModelDefaults();
                Question question = Question.None;
                while (true)
                {
                    Show(WizardPages.EnterRouterInfo, question);
                    if (WaitForUser(stop) != UserSelection.US_None)
                    {
                        Show(WizardPages.MainMenu);
                        return;
                    }
                    Show(WizardPages.SearchingRouter);
                    if (!Router.IsReachable())
                    {
                        cableQuestion = Question.ERROR_ROUTER_NOT_FOUND;
                        break;
                    }
                    Show(WizardPages.GainingAccess);
                    Status(Message.GA_ACCESSING_ROUTER);
                    Action access = RouterAccessRequested;
                    if (access != null)
                    {
                        access();
                    }
                    Status(Message.GA_PASSWORD_CHECKING);
                    if (WaitForUser(stop) != UserSelection.ACTION_CANCEL_OPERATION)
                    {
                        question = Question.PQ_P13;
                        continue;
                    }
                    Status(Message.GA_ROUTER_INFO);
                    Status(Message.GA_CONNECTING_ROUTER_INTERNET);
                    Status(Message.GA_CHECKING_INTERNET_CONNECTION);
                    if (BravafenMiscUtils.Connection())
                    {
                        Status(Message.GA_CONNECTION_SUCCEED);
                        Show(WizardPages.Congratulation, Question.ConnectSuccess);
                    }
                    else
                    {
                        NoInternet(stop);
                    }
                    return;
                }
            }
        }

        /// <summary>Connects with the saved profile of that name; true when the connection is made.</summary>
        private bool Connect(string ssid)
        {
            return WlanApi.Connect(_wlan, ssid) == WlanApi.ERROR_SUCCESS;
        }

        private bool InRange(string ssid)
        {
            return WlanApi.AvailableNetworks(_wlan).Any(n => n.Ssid == ssid);
        }

        #endregion

        private static object ReadSetting(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static void Log(string message)
        {
            Logger logger = Logger.GetInstance();
            logger.StartLog();
            logger.Write(TLogSeverity.sInformational, message);
            logger.EndLog();
        }
    }
}
