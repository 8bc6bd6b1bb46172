using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.Plugins;

namespace IntelMonitorBL
{
    /// <summary>
    /// Exports Module Initialization.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Initializes this module.
        /// </summary>
        public void Initialize()
        {
            // Flags are set before the host check, so the module reports as initialized in every
            // host process, not only the agent.
            IsInitialized = true;
            IsPublished = false;
            // The service is hosted only inside the background agent; other processes reach it
            // through the proxy instead of opening their own host.
            if (AppCore.HostProcess == VCHostProcess.VCAgentServer)
            {
                WCF.IntelHost host = new WCF.IntelHost();
                // Open runs before registration, so if it throws, the host is never registered
                // under "Intel".
                host.Open();
                // Registering under a fixed key lets the suite look the host up later by the name
                // "Intel".
                AppCore.WcfHosts.RegisterHost("Intel", host);
            }
        }

        /// <summary>
        /// Configures the localization.
        /// </summary>
        public void ConfigureLocalization()
        {
            // Do Nothing.
        }

        /// <summary>
        /// Gets or sets a value indicating whether the instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is published.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is published; otherwise, <c>false</c>.
        /// </value>
        public bool IsPublished { get; set; }
    }
}
