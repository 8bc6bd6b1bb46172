using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Logger;

namespace WelbeLio.ConfigurationManager
{
    /// <summary>
    /// Answers from features.xml: a feature is on when an entry of its name there is enabled, as a
    /// plug-in is.
    /// </summary>
    [Export(typeof(IConfigurationMgr))]
    public class ConfigurationMgr : IConfigurationMgr
    {
        public bool IsFeatureAvailable(string featureName)
        {
            FeaturesLoader features = new FeaturesLoader(AppCore.ApplicationService.GetInstanceOf<ILogger>());
            features.PopulatePlugins();
            return features.Plugins.Any(p => p.PluginName == featureName);
        }
    }
}
