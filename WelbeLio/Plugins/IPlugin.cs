/*
 * Declares the contract of a shell page and the metadata it is exported with. A page class carries
 * PluginExportAttribute, which exports it as IPlugin and, being a MEF metadata attribute, exposes
 * its constructor arguments through IPluginMetadata. Importers can therefore read them through
 * Lazy<IPlugin, IPluginMetadata> without creating the page.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.BaseClasses;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// Page is the only kind declared.
    /// </summary>
    public enum PluginType
    {
        Page
    }

    /// <summary>
    /// A page of the shell.
    /// </summary>
    public interface IPlugin
    {
        UIElement GetUIView();

        string GetTitle();

        NavItem GetParent();

        void SetData(object data);

        /// <summary>
        /// Takes the lazy export of the page this one was reached from, the same form that
        /// NavItem.ParentPlugin holds.
        /// </summary>
        void SetParent(Lazy<IPlugin, IPluginMetadata> plugin);

        void NavigateToView();

        ShellState RequestedSize { get; }

        string HubKey { get; }

        string HelpFilePath { get; }

        int HelpFileIndex { get; }

        bool SwitchPluginOnCreateBreadcrumb { get; }
    }

    /// <summary>
    /// What PluginExportAttribute says of a page.
    /// </summary>
    public interface IPluginMetadata
    {
        string Name { get; }

        string TitleKey { get; }

        string TooltipKey { get; }

        PluginType Type { get; }

        string ShortDescription { get; }

        int Order { get; }

        string Hub { get; }

        string Parent { get; }

        string Group { get; }
    }

    /// <summary>
    /// Exports a page as IPlugin with its metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExportAttribute : ExportAttribute, IPluginMetadata
    {
        /// <summary>
        /// Each argument is stored unchanged in the property of the same name. The base call fixes
        /// the contract type to IPlugin, and AllowMultiple false lets a class carry only one such
        /// export.
        /// </summary>
        public PluginExportAttribute(string name, string titleKey, string tooltipKey, PluginType type, string shortDescription, int order, string hub, string parent, string group)
            : base(typeof(IPlugin))
        {
            this.Name = name;
            this.TitleKey = titleKey;
            this.TooltipKey = tooltipKey;
            this.Type = type;
            this.ShortDescription = shortDescription;
            this.Order = order;
            this.Hub = hub;
            this.Parent = parent;
            this.Group = group;
        }

        public string Name { get; private set; }

        public string TitleKey { get; private set; }

        public string TooltipKey { get; private set; }

        public PluginType Type { get; private set; }

        public string ShortDescription { get; private set; }

        public int Order { get; private set; }

        public string Hub { get; private set; }

        public string Parent { get; private set; }

        public string Group { get; private set; }
    }
}
