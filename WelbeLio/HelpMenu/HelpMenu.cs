using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelbeLio.HelpMenu
{
    /// <summary>
    /// An entry of the shell's help menu; the host assigns its MenuItem and Separator.
    /// </summary>
    public interface IHelpMenuItem
    {
        ICommand HelpItemCommand { get; }

        bool IsInitialized { get; }

        bool IsEnabled { get; }

        MenuItem MenuItem { get; set; }

        Separator Separator { get; set; }

        void Initialize();
    }

    public interface IHelpMenuMetadata
    {
        string PluginName { get; }

        string TitleKey { get; }

        int Order { get; }

        /// <summary>
        /// Whether a separator goes before the entry.
        /// </summary>
        bool HasSeparator { get; }
    }

    /// <summary>
    /// Exports a help menu entry as IHelpMenuItem with its metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpMenuExportAttribute : ExportAttribute, IHelpMenuMetadata
    {
        public HelpMenuExportAttribute(string pluginName, string titleKey, int order, bool hasSeparator)
            : base(typeof(IHelpMenuItem))
        {
            this.PluginName = pluginName;
            this.TitleKey = titleKey;
            this.Order = order;
            this.HasSeparator = hasSeparator;
        }

        public string PluginName { get; private set; }

        public string TitleKey { get; private set; }

        public int Order { get; private set; }

        public bool HasSeparator { get; private set; }
    }
}
