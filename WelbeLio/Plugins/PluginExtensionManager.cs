/*
 * Collects, through MEF, every exported IPluginExtension with its metadata and returns those whose
 * ExtendedPlugin and ExtendedView both match the asked names, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace WelbeLio.Plugins
{
    [Export(typeof(IPluginExtensionManager))]
    public class PluginExtensionManager : IPluginExtensionManager
    {
        /// <summary>
        /// Starts empty, so a lookup before composition finds nothing; recomposition may replace
        /// the set later.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPluginExtension, IPluginExtensionMetadata>> extensions = Enumerable.Empty<Lazy<IPluginExtension, IPluginExtensionMetadata>>();

        public Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string extendedPlugin, string extendedView)
        {
            return this.extensions.Where(e => string.Equals(e.Metadata.ExtendedPlugin, extendedPlugin, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Metadata.ExtendedView, extendedView, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }
}
