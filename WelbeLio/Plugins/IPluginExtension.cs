using System;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// A part one plug-in offers on a page of another: the page lists it by its title and
    /// description and opens its content.
    /// </summary>
    public interface IPluginExtension
    {
        /// <summary>
        /// What the page shows of the extension beside its title; null for nothing.
        /// </summary>
        Visual GetPluginExtensionVisual { get; }

        void NavigateToContent();
    }

    /// <summary>
    /// What PluginExtensionExportAttribute says of an extension: the plug-in it comes from (whose
    /// resources hold its title and description keys) and the page of another plug-in it extends.
    /// </summary>
    public interface IPluginExtensionMetadata
    {
        string PluginName { get; }

        string TitleKey { get; }

        string DescriptionKey { get; }

        string ExtendedPlugin { get; }

        string ExtendedView { get; }
    }

    /// <summary>
    /// Exports an extension as IPluginExtension with its metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExtensionExportAttribute : ExportAttribute, IPluginExtensionMetadata
    {
        public PluginExtensionExportAttribute(string pluginName, string titleKey, string descriptionKey, string extendedPlugin, string extendedView)
            : base(typeof(IPluginExtension))
        {
            this.PluginName = pluginName;
            this.TitleKey = titleKey;
            this.DescriptionKey = descriptionKey;
            this.ExtendedPlugin = extendedPlugin;
            this.ExtendedView = extendedView;
        }

        public string PluginName { get; private set; }

        public string TitleKey { get; private set; }

        public string DescriptionKey { get; private set; }

        public string ExtendedPlugin { get; private set; }

        public string ExtendedView { get; private set; }
    }

    /// <summary>
    /// The extensions the loaded plug-ins offer on a page.
    /// </summary>
    public interface IPluginExtensionManager
    {
        Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string extendedPlugin, string extendedView);
    }
}
