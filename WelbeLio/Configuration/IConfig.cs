using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace WelbeLio.Configuration
{
    /// <summary>
    /// A page of the settings window.
    /// </summary>
    public interface IConfig
    {
        UIElement GetConfigView();

        void SaveConfigView(Window configurationWindow);

        void RestoreConfigView();

        void Cancel();

        string HelpFilePath { get; }

        int HelpFileIndex { get; }

        /// <summary>
        /// The settings window; the host sets it.
        /// </summary>
        Window ParentWindow { get; set; }
    }

    /// <summary>
    /// Exports a settings page as IConfig with its metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigExportAttribute : ExportAttribute
    {
        public ConfigExportAttribute(string titleKey, string name, string group, int order, string configKey, string configValue)
            : base(typeof(IConfig))
        {
            this.TitleKey = titleKey;
            this.Name = name;
            this.Group = group;
            this.Order = order;
            this.ConfigKey = configKey;
            this.ConfigValue = configValue;
        }

        public string TitleKey { get; private set; }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public int Order { get; private set; }

        public string ConfigKey { get; private set; }

        public string ConfigValue { get; private set; }
    }

    /// <summary>
    /// The settings window's navigation between its pages.
    /// </summary>
    public interface IConfigNavigationManager
    {
        /// <summary>
        /// The view of the settings page chosen in the window; null while none is.
        /// </summary>
        UIElement CurrentConfigView { get; }

        /// <summary>
        /// Raised when another settings page is chosen.
        /// </summary>
        event EventHandler CurrentConfigChanged;
    }

    /// <summary>
    /// The detail page of the settings window.
    /// </summary>
    public interface IConfigNavigationPage
    {
        object GetView();

        void SetConfigNavigationManager(IConfigNavigationManager manager);
    }
}
