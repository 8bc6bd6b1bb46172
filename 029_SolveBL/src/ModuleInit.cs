using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.Plugins;

namespace SolveBL
{
    /// <summary>
    /// Exports Module Initialization: the administrator host opens the Solve service.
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
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
    }
}
