using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;

namespace OneClickCareBL
{
    /// <summary>
    /// The tune-up tools the user chose (ZalsaLiaTypes flags), kept in the product's registry
    /// values; all of them until a choice is saved.
    /// </summary>
    [Export(typeof(TuneupConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TuneupConfigSettingManager
    {
        private const string REGISTRYVALUE_TUNEUPOPTIONS = "SystemTuneupOptions";

        public int GetSystemTuneupOptions()
        {
            int options;
            if (int.TryParse(VCCommonFunc.GetRegistryValue(REGISTRYVALUE_TUNEUPOPTIONS), out options))
            {
                return options;
            }
            return (int)(ZalsaLia.ZalsaLiaTypes.RecycleBinClean | ZalsaLia.ZalsaLiaTypes.DiskDefrag | ZalsaLia.ZalsaLiaTypes.RP | ZalsaLia.ZalsaLiaTypes.DD | ZalsaLia.ZalsaLiaTypes.DC);
        }
    }
}
