using System;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Windows;
using NorlaLia.Properties;
using NorlaLia.View;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Eula;
using WelbeLio.Localization;
using WelbeLio.PubSub;

namespace NorlaLia
{
    /// <summary>
    /// Starts the main window: the host value NorlaLia, the host's strings, the EULA gate, the
    /// plug-ins features.xml enables (the base loads them and then publishes the command line),
    /// and the MainWindow as the shell, which lists the pages once the plug-ins are initialized.
    /// </summary>
    public class NorlaLiaBootstrapper : BaseBootstrapper
    {
        private const string DisplayEula = "DISPLAYEULA";

        public NorlaLiaBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
        }

        /// <summary>
        /// The EULA gate. With DISPLAYEULA (the tray's first start) the EULA screen is all this
        /// process shows: its answer wakes the waiting tray. Otherwise an unanswered EULA is asked
        /// first, and the main window opens only once it is accepted.
        /// </summary>
        protected override bool ValidateRunningHostProcesses()
        {
            AppCore.HostProcess = VCHostProcess.NorlaLia;
            ConfigureLocalization();
            EulaViewModel eula = new EulaViewModel(EulaType.VC, true);
            if (this.CommandLineArguments.Any(a => string.Equals(a, DisplayEula, StringComparison.OrdinalIgnoreCase)))
            {
                eula.VerifyEula(true);
                return false;
            }
            return eula.VerifyEula(true);
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();
            this.Logger.SetLogName("NorlaLia.log");
        }

        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MainWindow).Assembly));
            // The tray's notifications (INotification, which the pages import) reach the tray as from
            // the window-less hosts.
            aggregateCatalog.Catalogs.Add(new TypeCatalog(typeof(NotificationForwarder)));
        }

        /// <summary>
        /// The MainWindow from the container; it fills its start page, help menu and settings from
        /// the plug-ins once they are loaded and initialized.
        /// </summary>
        protected override Window CreateShell()
        {
            MainWindow mainWindow = this.Container.GetExportedValue<MainWindow>();
            CrossModuleCommunication<PluginLoadXME>.Subscribe(message =>
            {
                if (message.LoadEvent && message.InitializedEvent)
                {
                    mainWindow.ShowPlugins(this.Container);
                }
            }, DispatchThread.UIThread);
            return mainWindow;
        }

        private static void ConfigureLocalization()
        {
            ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            ILocalizationSupport hostCulture = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            localizationService.SetUICulture(new CultureInfo(hostCulture.GetCurrentCultureName()));
            localizationService.AssignResourcesForPlugin(null, Resources.ResourceManager);
            localizationService.LocalizationScope = LocalizationScope.Host;
        }
    }
}
