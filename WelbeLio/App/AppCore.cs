using System.Collections.Generic;
using System.Windows.Threading;

namespace WelbeLio.App
{
    /// <summary>
    /// Process-wide state of a framework host: which host this is, its services, its UI thread,
    /// its locks and its WCF hosts.
    /// </summary>
    public static class AppCore
    {
        private static readonly IDictionary<string, object> propertyBag = new Dictionary<string, object>();
        private static readonly StateManagerService stateManager = new StateManagerService();
        private static readonly WcfHostRegistry wcfHosts = new WcfHostRegistry();

        static AppCore()
        {
            ApplicationService = new ApplicationService();
        }

        /// <summary>
        /// The process the plug-ins are loaded in; set by the host's bootstrapper.
        /// </summary>
        public static VCHostProcess HostProcess { get; set; }

        /// <summary>
        /// Resolves the services and plug-in exports of this process.
        /// </summary>
        public static ApplicationService ApplicationService { get; internal set; }

        /// <summary>
        /// The dispatcher of the host's UI thread; null in a host without a window.
        /// </summary>
        public static Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// Whether a run checks the free disk space its report needs before it starts.
        /// </summary>
        public static bool IsCheckDiskSpace { get; set; }

        public static StateManagerService StateManager
        {
            get { return stateManager; }
        }

        public static IDictionary<string, object> PropertyBag
        {
            get { return propertyBag; }
        }

        public static WcfHostRegistry WcfHosts
        {
            get { return wcfHosts; }
        }
    }
}
