using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace WelbeLio.Localization
{
    /// <summary>
    /// Localized strings and resources of the host and of each plug-in, in the host's UI culture.
    /// </summary>
    public interface ILocalizationService
    {
        void SetUICulture(CultureInfo culture);

        /// <summary>
        /// Registers a plug-in's resources; a null or empty name stands for the host's own.
        /// </summary>
        void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager);

        LocalizationScope LocalizationScope { set; }

        /// <summary>
        /// The resource of the key, or null when neither the plug-in nor the host has it.
        /// </summary>
        object GetLocalizedResource(string pluginName, string key);

        T GetLocalizedResource<T>(string pluginName, string key);

        /// <summary>
        /// The string resource of the key in every culture the resources hold.
        /// </summary>
        List<string> GetAllLocalizedResource(string pluginName, string key);
    }
}
