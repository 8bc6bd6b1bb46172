/*
 * Exports one shared module initializer through MEF, so importers from a container get the same
 * instance; Initialize only sets IsInitialized to true.
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;

namespace MetricsPhilatelistPL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MetricsModuleInit : IModuleInit
    {
        public void Initialize()
        {
            this.IsInitialized = true;
        }

        /// <summary>
        /// Has no body, so calling it changes no state.
        /// </summary>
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
