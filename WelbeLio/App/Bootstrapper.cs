using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using WelbeLio.AuditMode;
using WelbeLio.ConfigurationManager;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.UserAccountCheck;
using ZalvaTec.KnownPath;

namespace WelbeLio.App
{
    /// <summary>
    /// Starts a framework host without a window: the plug-ins features.xml lists are loaded into
    /// one MEF container, their modules initialized, and the command line published to them.
    /// BaseBootstrapper adds the shell window of a WPF host.
    /// </summary>
    public abstract class Bootstrapper
    {
        private const string ModuleInitializerTarget = "ModuleInitializer";

        private readonly AggregateCatalog aggregateCatalog;

        /// <summary>
        /// Builds the catalog and the container over it, with the framework's default services,
        /// so that subscriptions and services work as soon as the host is constructed; Run does
        /// the rest.
        /// </summary>
        protected Bootstrapper(string[] commandLineArguments)
        {
            this.CommandLineArguments = commandLineArguments ?? new string[0];
            this.aggregateCatalog = new AggregateCatalog(new TypeCatalog(typeof(FileLogger), typeof(LocalizationService), typeof(LocalizationSupport), typeof(MetricsLog), typeof(ConfigurationMgr),
                typeof(ConfigManager), typeof(AuditModeService), typeof(UserAccountService)));
            this.aggregateCatalog.Catalogs.Add(new TypeCatalog(typeof(PluginExtensionManager), typeof(UserAccessControl.UserAccessControl)));
            this.Container = new CompositionContainer(this.aggregateCatalog);
            this.Container.ComposeExportedValue(new KnownPathManager());
            AppCore.ApplicationService = new ApplicationService(this.Container);
        }

        protected ILogger Logger { get; private set; }

        /// <summary>
        /// The command line, published to the plug-ins once they are loaded.
        /// </summary>
        protected string[] CommandLineArguments { get; private set; }

        protected CompositionContainer Container { get; private set; }

        /// <summary>
        /// Runs the host's steps in order; nothing is set up when this is not the instance that
        /// should run.
        /// </summary>
        public void Run()
        {
            if (!this.ValidateRunningHostProcesses())
            {
                return;
            }
            this.ConfigureDefaultServices();
            this.ConfigureHost();
            this.ConfigureHostCatalogs(this.aggregateCatalog);
            this.InitializeShell();
            this.PluginInitialization(this.aggregateCatalog);
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = this.CommandLineArguments });
        }

        /// <summary>
        /// Whether this process goes on as the host; every instance does unless the host says otherwise.
        /// </summary>
        protected virtual bool ValidateRunningHostProcesses()
        {
            return true;
        }

        /// <summary>
        /// The logger, and the initializer that answers the "ModuleInitializer" message.
        /// </summary>
        protected virtual void ConfigureDefaultServices()
        {
            this.Logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.InitializeModules, DispatchThread.Publisher);
        }

        protected virtual void ConfigureHost()
        {
        }

        protected virtual void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
        }

        /// <summary>
        /// Shows the host's window; a host without one has nothing to show.
        /// </summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Loads the BL and PL assemblies of each plug-in features.xml enables, then tells the
        /// module initializer and, once it is done, every plug-in.
        /// </summary>
        protected virtual void PluginInitialization(AggregateCatalog aggregateCatalog)
        {
            FeaturesLoader featuresLoader = new FeaturesLoader(this.Logger);
            featuresLoader.PopulatePlugins();
            foreach (PluginDefinition plugin in featuresLoader.Plugins)
            {
                foreach (string assemblyPath in new[] { plugin.FullNameBL, plugin.FullNamePL })
                {
                    if (File.Exists(assemblyPath))
                    {
                        this.LoadPluginAspect(assemblyPath, plugin.PluginName, aggregateCatalog);
                    }
                }
            }
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { EventTarget = ModuleInitializerTarget, LoadEvent = true });
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { LoadEvent = true, InitializedEvent = true });
        }

        /// <summary>
        /// Adds one assembly of a plug-in to the catalog; one that cannot be loaded is logged and left out.
        /// </summary>
        protected void LoadPluginAspect(string assemblyPath, string pluginName, AggregateCatalog catalog)
        {
            try
            {
                catalog.Catalogs.Add(new AssemblyCatalog(assemblyPath));
                this.Logger.Log(string.Format("Plugin {0} loaded from {1}", pluginName, assemblyPath), Category.Info, Priority.Low);
            }
            catch (Exception exception)
            {
                this.Logger.Log(string.Format("Plugin {0} not loaded from {1}: {2}", pluginName, assemblyPath, exception.Message), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Configures the localization of each module not yet initialized, then initializes it.
        /// </summary>
        private void InitializeModules(PluginLoadXME message)
        {
            if (message.EventTarget != ModuleInitializerTarget || !message.LoadEvent)
            {
                return;
            }
            foreach (Lazy<IModuleInit> module in this.Container.GetExports<IModuleInit>())
            {
                try
                {
                    if (!module.Value.IsInitialized)
                    {
                        module.Value.ConfigureLocalization();
                        module.Value.Initialize();
                    }
                }
                catch (Exception exception)
                {
                    this.Logger.Log("Module not initialized: " + exception, Category.Exception, Priority.High);
                }
            }
        }
    }
}
