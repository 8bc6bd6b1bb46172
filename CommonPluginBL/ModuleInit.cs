using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.Plugins;

namespace CommonPluginBL
{
    /// <summary>
    /// Opens the high-privilege service in the administrator host; the other processes reach it
    /// through its proxy.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        public void Initialize()
        {
            IsInitialized = true;
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                WCF.HighPrivilegeCommonFuncHost host = new WCF.HighPrivilegeCommonFuncHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("HighPrivilegeCommonFunc", host);
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
    }
}
