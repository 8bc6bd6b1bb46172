using System.ComponentModel.Composition;
using System.Windows.Threading;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using NetworkDiagnosticsPL.View;
using NetworkDiagnosticsPL.Properties;


namespace NetworkDiagnosticsPL
{
    /// <summary>
    /// Network Diagnostics and Troubleshooting Plugin
    /// </summary>
#pragma warning disable 108
    [Export( typeof( IModuleInit ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class NetworkDiagnosticsPlugin : IModuleInit
    {
        #region IModule Members

        /// <summary>
        /// Module initialization
        /// </summary>
        public void Initialize()
        {
            // Set before subscribing, so the flag is already true when the first message arrives.
            IsInitialized = true;

            // Subscription to CommandLineParametersXME on active thread
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe( ( xme ) =>
                {
                    // Runs on the publishing thread; ShowPage marshals to the UI thread itself, so
                    // no dispatch is needed here.
                    ParseCommandLine( xme );
                }, DispatchThread.Publisher );

            // Messages from another instance are only handled in the main-window program; other
            // hosts get only the command-line subscription.
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                // Subscribe to command from another instance
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(
                    xme =>
                    {
                        // Delivered on the UI thread, so the synchronous Invoke in ShowPage runs
                        // inline.
                        ParseCommandLine2(xme);
                    }, DispatchThread.UIThread);
        }

        /// <summary>
        /// Subscription on CrossPluginCommandXME referred to parsing
        /// command line parameters in second instance
        /// </summary>
        /// <param name="xme">CrossPluginCommandXME</param>
        /// <example>
        /// -networkdiagnostics - launch Network Diagnostics And Troubleshooting page
        /// </example>
        private void ParseCommandLine2( CrossPluginCommandXME xme )
        {
            // Parse command line parameters of second instance
            if( xme.Command.Equals( "ND&T" ) )
            {
                // Only a single parameter is checked here, unlike the list in ParseCommandLine; it
                // is matched case-insensitively, for example "-NetworkDiagnostics" also opens the
                // page. A null Parameter throws.
                switch( xme.Parameter.ToLowerInvariant() )
                {
                    // Launch Network Diagnostics And Troubleshooting page
                    case "-networkdiagnostics":
                        ShowPage<NetworkDiagnosticsView>();
                        var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        // The message names only the handler, not the parameter, since the only
                        // case that logs is this one.
                        logger.Log( "ParseCommandLine2", Category.Info, Priority.High );
                        break;

                    // Unknown switches are ignored so that other plugins can handle them.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Configure localization
        /// </summary>
        public void ConfigureLocalization()
        {
            // Get localization service
            var localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            // Add plugin resource manager
            localizationService.AssignResourcesForPlugin( "NetworkDiagnostics", Resources.ResourceManager );
        }

        /// <summary>
        /// Is initialized
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Subscription on CommandLineParametersXME referred to parsing
        /// command line parameters in first instance
        /// </summary>
        /// <param name="xme">CommandLineParametersXME</param>
        /// <example>
        /// -networkdiagnostics - launch Network Diagnostics And Troubleshooting page
        /// </example>
        private void ParseCommandLine( CommandLineParametersXME xme )
        {
            // Each matching switch opens the page again, so a repeated "-networkdiagnostics"
            // navigates twice.
            foreach( var commandLineParameter in xme.CommandLineParameters )
            {
                // Parse command line parameters of first instance
                switch( commandLineParameter.ToLowerInvariant() )
                {
                    // Launch Network Diagnostics And Troubleshooting page; -nointernethelp is
                    // how programs that found no internet start the main window for help.
                    case "-networkdiagnostics":
                    case "-nointernethelp":
                        // The page opens before logging, so a failing logger lookup cannot stop
                        // navigation.
                        ShowPage<NetworkDiagnosticsView>();
                        var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log( "ParseCommandLine " + commandLineParameter, Category.Info, Priority.High );
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Show specified page
        /// </summary>
        /// <typeparam name="T">IPlugin</typeparam>
        private void ShowPage<T>() where T : IPlugin
        {
            // Invoke blocks the caller until navigation is done. DataBind priority runs it after
            // higher-priority work that is already queued, such as rendering.
            AppCore.UIDispatcher.Invoke(
                (System.Action)( () => { AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView(); } )
                , DispatcherPriority.DataBind );
        }
    }
#pragma warning restore 108
}
