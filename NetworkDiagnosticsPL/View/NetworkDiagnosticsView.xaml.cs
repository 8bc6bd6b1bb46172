/*
 * Shows this device's network state and runs the auto-fix from a WPF page plug-in. ShowConnection
 * fills every label from localized strings and the first active network interface. It runs on each
 * Loaded and again after a run ends. OnRepair creates the AutoFixBackgroundWorkers and a 500 ms
 * DispatcherTimer, and both stay in fields. OnCancel and ShowAutoFixStatus act on that worker, so
 * they need OnRepair to have run first. ShowAutoFixStatus polls the worker's status until the run
 * ends, then restores the buttons and shows the result.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MiteVel.Utilities.VCUtilities;
using NetworkDiagnosticsPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace NetworkDiagnosticsPL.View
{
    /// <summary>
    /// The Network Diagnostics and Troubleshooting page: this device's connection (name, address,
    /// connected or not, internet or not), a recommendation, and the auto-fix run with its steps
    /// and the result it found.
    /// </summary>
    [PluginExport("NetworkDiagnostics", "NDTitle", "NDTitle", PluginType.Page, "", 20, "ADVANCED_TOOLS", "AdvancedTools", "")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class NetworkDiagnosticsView : Page, IPlugin
    {
        /// <summary>
        /// The resource set that Text looks up keys in, passed as the plug-in name to the
        /// localization service.
        /// </summary>
        private const string PluginName = "NetworkDiagnostics";

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Null until SetParent is called, and GetParent returns null in that case.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private AutoFixBackgroundWorkers _autoFix;
        private DispatcherTimer _autoFixTimer;

        public NetworkDiagnosticsView()
        {
            InitializeComponent();
            // Loaded can fire each time the page joins the visual tree, so the texts and
            // connection data are refilled on every navigation to it.
            Loaded += (sender, e) => ShowConnection();
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return Text("NDTitle");
        }

        public NavItem GetParent()
        {
            return _parentPlugin == null ? null : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), ParentPlugin = _parentPlugin };
        }

        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.MediumView; }
        }

        public string HubKey
        {
            get { return string.Empty; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        private string Text(string key)
        {
            return _localizationService.GetLocalizedResource<string>(PluginName, key);
        }

        private void ShowConnection()
        {
            // Takes the first interface, in the order the system lists them, that is up and not
            // loopback. Connected is null when there is none.
            NetworkInterface connected = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            bool online = SystemInformationWrapper.IsInternertConnected();
            title.Text = Text("NDTitle");
            analysis.Text = Text("TroubleShootingString1");
            mapComputer.Text = Text("MapComputer");
            computerNameLabel.Text = Text("MapComputerName");
            computerName.Text = Environment.MachineName;
            ipv4Label.Text = Text("MapComputerIPv4");
            ipv4.Text = connected == null ? string.Empty : string.Join(", ", connected.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString()));
            // The connect state reflects an active interface only. Internet access is shown
            // separately on the next line.
            connectState.Text = Text(connected != null ? "MapComputerConnectState" : "MapComputerDisconnectState");
            internet.Text = Text("MapInternet") + ": " + Text(online ? "MapComputerConnectState" : "MapComputerDisconnectState");
            recommendations.Text = Text("Recommendations");
            suggestion.Text = Text(online ? "AdvancedToolDescription" : "SuggestionOther");
            repair.Content = Text("ButtonRepair");
            cancel.Content = Text("ButtonCancel");
        }

        private void OnRepair(object sender, RoutedEventArgs e)
        {
            _autoFix = new AutoFixBackgroundWorkers();
            // The worker's UserState is a resource key, and its localized text is followed by the
            // cancel hint.
            _autoFix.ProgressChanged += (s, args) => autoFixStatus.Text = Text((string)args.UserState) + " " + Text("autoFixCancel");
            _autoFix.StartAutoFix();
            // Covers the time before the worker's first progress report.
            autoFixStatus.Text = Text("autoFixStatus0") + " " + Text("autoFixCancel");
            repair.IsEnabled = false;
            cancel.IsEnabled = true;
            // DispatcherTimer ticks on the UI thread, so ShowAutoFixStatus can touch the controls
            // directly.
            _autoFixTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _autoFixTimer.Tick += (s, args) => ShowAutoFixStatus();
            _autoFixTimer.Start();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _autoFix.CancelUpdatesInstallation();
        }

        private void ShowAutoFixStatus()
        {
            Status status = _autoFix.CurrentStatus;
            // Undefined and InProgress keep polling. Error, Cancelled and Completed end the run.
            if (status == Status.InProgress || status == Status.Undefined)
            {
                return;
            }
            // The timer is stopped before Dispose, so no later tick reads the disposed worker.
            _autoFixTimer.Stop();
            _autoFix.Dispose();
            repair.IsEnabled = true;
            cancel.IsEnabled = false;
            // Refreshes the labels so they show the connection state after the fix, before the
            // result text replaces the status.
            ShowConnection();
            // autoFixStatus2 is shown only when the run completed and Restored is true. Error,
            // Cancelled, or Completed without Restored all show autoFixStatus1.
            autoFixStatus.Text = Text(status == Status.Completed && _autoFix.Restored ? "autoFixStatus2" : "autoFixStatus1");
        }
    }
}
