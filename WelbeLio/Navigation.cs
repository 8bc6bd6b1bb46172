using System;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;

namespace WelbeLio
{
    /// <summary>
    /// The shell's page navigation.
    /// </summary>
    public interface INavigationManager
    {
        void NavigateTo(IPlugin plugin, object data = null);

        void NavigateToView(IPlugin plugin);

        /// <summary>
        /// Raised with the NavigationEventArgs of a back navigation the user asked for.
        /// </summary>
        event EventHandler AltNavigateBack;

        void SaveCurrentPluginState();

        void RestorePluginState();

        void SetContentPanelSize(ShellState state);
    }

    /// <summary>
    /// A breadcrumb entry: the title of a page and the page it was reached from.
    /// </summary>
    public class NavItem
    {
        public string ViewTitle { get; set; }

        public NavItem Parent { get; set; }

        public Lazy<IPlugin, IPluginMetadata> ParentPlugin { get; set; }
    }
}
