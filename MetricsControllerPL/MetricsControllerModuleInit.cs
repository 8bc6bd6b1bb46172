/*
 * Exports a module initializer through MEF; Initialize only sets IsInitialized to true.
 */
using WelbeLio.Plugins;
using WelbeLio;
using System.ComponentModel.Composition;

namespace MetricsControllerPL
{
    /// <summary>
    /// The Shared policy gives every importer the same instance, so they all see the same flag.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MetricsControllerModuleInit : IModuleInit
    {


        public void Initialize()
        {
            IsInitialized = true;
        }

        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
