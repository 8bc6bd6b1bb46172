using System.ComponentModel.Composition;
using System.Xml;
using WelbeLio.App;

namespace WelbeLio
{
    /// <summary>
    /// The plug-ins' settings in features.xml: Plugin/ConfigOptions/Option elements.
    /// </summary>
    public interface IConfigManager
    {
        /// <summary>
        /// The Value of the option key of the plug-in section, or defaultValue when it has none.
        /// </summary>
        string GetConfig(string section, string key, string defaultValue);
    }

    /// <summary>
    /// Reads the options from the encrypted features.xml of the current language folder, which
    /// FeaturesLoader loads.
    /// </summary>
    [Export(typeof(IConfigManager))]
    public class ConfigManager : IConfigManager
    {
        public string GetConfig(string section, string key, string defaultValue)
        {
            XmlDocument document = FeaturesLoader.LoadFeatures();
            if (document == null)
            {
                return defaultValue;
            }
            XmlElement option = document.DocumentElement.SelectSingleNode(string.Format("Plugin[@Name='{0}']/ConfigOptions/Option[@Name='{1}']", section, key)) as XmlElement;
            return option != null && option.HasAttribute("Value") ? option.GetAttribute("Value") : defaultValue;
        }
    }
}
