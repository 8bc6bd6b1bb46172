using System;
using System.ComponentModel.Composition;
using SolveAPI;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace SolveBL
{
    /// <summary>
    /// Exports Module Initialization: the administrator host opens the Solve service; the tray takes
    /// the check for updates the other hosts send it.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        public void Initialize()
        {
            IsInitialized = true;
            // Only the administrator host serves; other processes reach it through SolveAdminProxy.
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                SolveWCF.SolveAdminHost host = new SolveWCF.SolveAdminHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("Solve", host);
            }
            else if (AppCore.HostProcess == VCHostProcess.VCSystemTray)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(CheckUpdateNow, DispatchThread.Publisher);
            }
        }

        /// <summary>
        /// The check for updates sent over the tray's command channel (SelfHeal.CheckMiteVelUpdateNow
        /// in another host) runs here, in the tray.
        /// </summary>
        private void CheckUpdateNow(CommandLineParametersXME xme)
        {
            string[] args = xme.CommandLineParameters;
            if (args != null && args.Length > 0 && string.Equals(args[0], SelfHeal.CheckUpdateNowSwitch, StringComparison.OrdinalIgnoreCase))
            {
                args[0] = string.Empty;
                AppCore.ApplicationService.GetInstanceOf<ISelfHeal>().CheckMiteVelUpdateNow();
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
    }
}
