/*
 * Keeps one ResourceManager per plug-in name, with the host's under the empty name, and answers
 * lookups in the culture last set. Every lookup goes through ManagersFor, which picks the
 * plug-in's manager and then, when no name is given or the scope is Host, the host's. Single
 * lookups take the first hit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Resources;

namespace WelbeLio.Localization
{
    [Export(typeof(ILocalizationService))]
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Names compare ignoring case, so "Care" and "care" share one entry.
        /// </summary>
        private readonly Dictionary<string, ResourceManager> resources = new Dictionary<string, ResourceManager>(StringComparer.OrdinalIgnoreCase);
        private CultureInfo culture = CultureInfo.CurrentUICulture;
        private LocalizationScope scope = LocalizationScope.Plugin;

        public void SetUICulture(CultureInfo culture)
        {
            this.culture = culture;
            // Also becomes the UI culture of threads that have not set their own.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager)
        {
            lock (this.resources)
            {
                // A null name is stored as the empty name, so it registers the host's resources; a
                // repeated name replaces its manager.
                this.resources[pluginName ?? string.Empty] = resourceManager;
            }
        }

        public LocalizationScope LocalizationScope
        {
            set { this.scope = value; }
        }

        /// <summary>
        /// Looks in the plug-in's resources first, then, once the host's are in scope, in the host's.
        /// </summary>
        public object GetLocalizedResource(string pluginName, string key)
        {
            foreach (ResourceManager manager in this.ManagersFor(pluginName))
            {
                object value = manager.GetObject(key, this.culture);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        public T GetLocalizedResource<T>(string pluginName, string key)
        {
            object value = this.GetLocalizedResource(pluginName, key);
            // A value of another type gives default(T), for example 0 for int, just as a missing
            // key does.
            return value is T ? (T)value : default(T);
        }

        public List<string> GetAllLocalizedResource(string pluginName, string key)
        {
            List<string> all = new List<string>();
            foreach (ResourceManager manager in this.ManagersFor(pluginName))
            {
                foreach (CultureInfo each in CultureInfo.GetCultures(CultureTypes.AllCultures))
                {
                    // With tryParents false, a culture without its own resource set does not
                    // repeat its parent's text; the Contains check drops values equal to one
                    // already found.
                    ResourceSet set = manager.GetResourceSet(each, true, false);
                    string value = set == null ? null : set.GetString(key);
                    if (value != null && !all.Contains(value))
                    {
                        all.Add(value);
                    }
                }
            }
            return all;
        }

        private IEnumerable<ResourceManager> ManagersFor(string pluginName)
        {
            // The managers are copied under the lock so callers enumerate them without holding it.
            // With scope Plugin and a name given, only the plug-in's manager comes back, so its
            // misses are not filled from the host's.
            List<ResourceManager> managers = new List<ResourceManager>();
            ResourceManager manager;
            lock (this.resources)
            {
                if (!string.IsNullOrEmpty(pluginName) && this.resources.TryGetValue(pluginName, out manager))
                {
                    managers.Add(manager);
                }
                if ((string.IsNullOrEmpty(pluginName) || this.scope == LocalizationScope.Host) && this.resources.TryGetValue(string.Empty, out manager))
                {
                    managers.Add(manager);
                }
            }
            return managers;
        }
    }
}
