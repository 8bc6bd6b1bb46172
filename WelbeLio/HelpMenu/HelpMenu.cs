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

    /// <summary>
    /// Exports a help menu entry as IHelpMenuItem with its metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpMenuExportAttribute : ExportAttribute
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
