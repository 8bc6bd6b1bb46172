/*
 * Hosts the shell's page navigation and plug-in menus as one shared MEF part. ShowPlugins must run
 * first: it stores the ExportProvider that the start page, help menu and Settings read. NavigateTo
 * records each view with its plug-in in _pages before navigating, so that PageRegion_Navigated can
 * find the plug-in again to build the breadcrumb. PageRegion_Navigating stores the navigation
 * mode, which the following Navigated call uses to resize the window and to raise AltNavigateBack
 * on back navigations. _currentState and _savedState hold the window sizing that
 * SaveCurrentPluginState and RestorePluginState copy and reapply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.HelpMenu;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Plugins;

namespace NorlaLia.View
{
    /// <summary>
    /// The main window: the page region (a Frame, whose journal is the back navigation) with its
    /// breadcrumb, the start page that lists the plug-ins' pages, the help menu and the settings
    /// window. It is the shell's INavigationManager.
    /// </summary>
    [Export]
    [Export(typeof(INavigationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : Window, INavigationManager
    {
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        /// <summary>
        /// View to plug-in, keyed by the view object; entries are never removed, and a view
        /// returned again maps to the plug-in that last navigated to it.
        /// </summary>
        private readonly Dictionary<object, IPlugin> _pages = new Dictionary<object, IPlugin>();
        /// <summary>
        /// Null until ShowPlugins runs; Settings_Click does nothing until then.
        /// </summary>
        private ExportProvider _exports;
        private UIElement _startPage;
        private ShellState _currentState = ShellState.NotMaximized;
        private ShellState _savedState = ShellState.NotMaximized;
        /// <summary>
        /// Written by PageRegion_Navigating and read by PageRegion_Navigated for the same
        /// navigation.
        /// </summary>
        private NavigationMode _navigationMode;

        [ImportingConstructor]
        public MainWindow(ILocalizationService localizationService, ILogger logger)
        {
            _localizationService = localizationService;
            _logger = logger;
            InitializeComponent();
            Title = Localized(null, "02.00_Logo_A");
            settingsMenu.Header = Localized(null, "MenuSettings");
            helpMenu.Header = Localized(null, "MenuHelp");
            backButton.Content = Localized(null, "ButtonBack");
        }

        /// <summary>
        /// Raised with the NavigationEventArgs of a back navigation the user asked for.
        /// </summary>
        public event EventHandler AltNavigateBack;

        /// <summary>
        /// Fills the start page and the help menu from the loaded plug-ins and shows the start page.
        /// </summary>
        public void ShowPlugins(ExportProvider exports)
        {
            _exports = exports;
            _startPage = CreateStartPage();
            // The start page is not in _pages, so its breadcrumb shows only the Home crumb.
            pageRegion.Navigate(_startPage);
            CreateHelpMenu();
        }

        public void NavigateTo(IPlugin plugin, object data = null)
        {
            if (data != null)
            {
                // With no data the plug-in keeps whatever data it already had.
                plugin.SetData(data);
            }
            UIElement view = plugin.GetUIView();
            // Must be recorded before Navigate, since the Navigated handler looks the view up
            // here.
            _pages[view] = plugin;
            SetContentPanelSize(plugin.RequestedSize);
            pageRegion.Navigate(view);
        }

        public void NavigateToView(IPlugin plugin)
        {
            NavigateTo(plugin);
        }

        public void SaveCurrentPluginState()
        {
            // Only copies the state; RestorePluginState reapplies it, and it starts as
            // NotMaximized.
            _savedState = _currentState;
        }

        public void RestorePluginState()
        {
            SetContentPanelSize(_savedState);
        }

        /// <summary>
        /// Sizes the window for the page: the full views take the whole screen.
        /// </summary>
        public void SetContentPanelSize(ShellState state)
        {
            _currentState = state;
            // For example FullView or FullState maximizes the window, while NotMaximized or any
            // other state returns it to Normal.
            WindowState = state == ShellState.FullView || state == ShellState.FullState ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// The pages without a parent, grouped by hub in the order of their exports, each with the
        /// pages that name it as parent beneath it. Titles are the page's plug-in strings (the
        /// export's name), else the host's.
        /// </summary>
        private UIElement CreateStartPage()
        {
            // Materialized once, because the list is searched again for each top-level page's
            // children.
            List<Lazy<IPlugin, IPluginMetadata>> pages = _exports.GetExports<IPlugin, IPluginMetadata>().ToList();
            StackPanel start = new StackPanel { Margin = new Thickness(16) };
            // GroupBy keeps groups in order of their first member and members in Order, so pages
            // (X,1), (none,2), (X,3) give hub X with pages 1 and 3, then the hubless group with 2;
            // a null Hub joins the empty key and gets no header.
            foreach (IGrouping<string, Lazy<IPlugin, IPluginMetadata>> hub in pages.Where(p => string.IsNullOrEmpty(p.Metadata.Parent))
                .OrderBy(p => p.Metadata.Order).GroupBy(p => p.Metadata.Hub ?? string.Empty))
            {
                if (hub.Key.Length > 0)
                {
                    // The header is localized with the hub's first page's Name as plug-in name.
                    start.Children.Add(new TextBlock { Text = Localized(hub.First().Metadata.Name, hub.Key), FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 12, 0, 4) });
                }
                foreach (Lazy<IPlugin, IPluginMetadata> page in hub)
                {
                    start.Children.Add(PageLink(page, null, 0));
                    // Only one level is listed: a child's own children, and pages whose Parent
                    // names no top-level page, do not appear.
                    foreach (Lazy<IPlugin, IPluginMetadata> child in pages.Where(p => p.Metadata.Parent == page.Metadata.Name).OrderBy(p => p.Metadata.Order))
                    {
                        start.Children.Add(PageLink(child, page, 20));
                    }
                }
            }
            return start;
        }

        private UIElement PageLink(Lazy<IPlugin, IPluginMetadata> page, Lazy<IPlugin, IPluginMetadata> parent, double indent)
        {
            // An empty or null TitleKey gives empty text, since Localized returns the empty string
            // for it.
            Hyperlink link = new Hyperlink(new Run(Localized(page.Metadata.Name, page.Metadata.TitleKey)));
            link.ToolTip = Localized(page.Metadata.Name, page.Metadata.TooltipKey);
            // page.Value creates the plug-in on its first click; any exception is logged and the
            // page stays as it is.
            link.Click += (sender, e) =>
            {
                try
                {
                    if (parent != null)
                    {
                        page.Value.SetParent(parent);
                    }
                    page.Value.NavigateToView();
                }
                catch (Exception exception)
                {
                    _logger.Log("Page not opened: " + exception, Category.Exception, Priority.High);
                }
            };
            return new TextBlock(link) { Margin = new Thickness(indent, 4, 0, 4) };
        }

        /// <summary>
        /// The help menu entries in their export order; an entry with a separator starts a group.
        /// The host hands each entry its MenuItem and Separator.
        /// </summary>
        private void CreateHelpMenu()
        {
            // Order is cast while sorting, outside the try below, so a missing or mistyped Order
            // stops ShowPlugins; the other metadata casts fail only their own entry.
            foreach (Lazy<IHelpMenuItem, IDictionary<string, object>> export in _exports.GetExports<IHelpMenuItem, IDictionary<string, object>>()
                .OrderBy(e => (int)e.Metadata["Order"]))
            {
                try
                {
                    IHelpMenuItem item = export.Value;
                    if ((bool)export.Metadata["HasSeparator"])
                    {
                        // The separator goes in before the entry's MenuItem, so it starts the
                        // entry's group.
                        item.Separator = new Separator();
                        helpMenu.Items.Add(item.Separator);
                    }
                    item.MenuItem = new MenuItem
                    {
                        Header = Localized((string)export.Metadata["PluginName"], (string)export.Metadata["TitleKey"]),
                        Command = item.HelpItemCommand
                    };
                    helpMenu.Items.Add(item.MenuItem);
                    if (!item.IsInitialized)
                    {
                        item.Initialize();
                    }
                    // IsEnabled is read after Initialize; a disabled entry stays in the menu
                    // collapsed, while its separator stays visible.
                    item.MenuItem.Visibility = item.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception exception)
                {
                    _logger.Log("Help menu entry not added: " + exception, Category.Exception, Priority.High);
                }
            }
        }

        private void PageRegion_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            _navigationMode = e.NavigationMode;
        }

        /// <summary>
        /// The breadcrumb of the page shown: the start page, its parents from GetParent() and its
        /// GetTitle(). A back navigation is handed to the pages through AltNavigateBack.
        /// </summary>
        private void PageRegion_Navigated(object sender, NavigationEventArgs e)
        {
            // Follows the Frame's journal, so it is off on the first page shown.
            backButton.IsEnabled = pageRegion.CanGoBack;
            breadcrumb.Children.Clear();
            // Home starts a new forward navigation to the start page rather than going back.
            breadcrumb.Children.Add(Crumb(Localized(null, "Home"), () => pageRegion.Navigate(_startPage)));
            IPlugin plugin;
            if (e.Content != null && _pages.TryGetValue(e.Content, out plugin))
            {
                List<NavItem> parents = new List<NavItem>();
                // Walks up from the nearest parent, inserting at the front: a parent P1 whose
                // Parent is P2 gives crumbs P2, P1, then the page's own title.
                for (NavItem parent = plugin.GetParent(); parent != null; parent = parent.Parent)
                {
                    parents.Insert(0, parent);
                }
                foreach (NavItem parent in parents)
                {
                    NavItem item = parent;
                    // A parent without ParentPlugin shows as plain text.
                    breadcrumb.Children.Add(Crumb(item.ViewTitle, item.ParentPlugin == null ? (Action)null : () => item.ParentPlugin.Value.NavigateToView()));
                }
                breadcrumb.Children.Add(Crumb(plugin.GetTitle(), null));
                if (_navigationMode == NavigationMode.Back)
                {
                    // On back navigation NavigateTo does not run, so the returning page's
                    // RequestedSize is applied here.
                    SetContentPanelSize(plugin.RequestedSize);
                }
            }
            if (_navigationMode == NavigationMode.Back && AltNavigateBack != null)
            {
                // Raised for every back navigation, including one to the start page, with the
                // NavigationEventArgs passed as plain EventArgs.
                AltNavigateBack(this, e);
            }
        }

        private UIElement Crumb(string title, Action open)
        {
            Inline text = new Run(title);
            if (open != null)
            {
                Hyperlink link = new Hyperlink(text);
                link.Click += (sender, e) => open();
                text = link;
            }
            TextBlock crumb = new TextBlock(text) { Margin = new Thickness(0, 0, 6, 0) };
            // The count is taken before this crumb is added, so every crumb but Home gets the "> "
            // prefix.
            if (breadcrumb.Children.Count > 0)
            {
                crumb.Inlines.InsertBefore(crumb.Inlines.FirstInline, new Run("> "));
            }
            return crumb;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (pageRegion.CanGoBack)
            {
                pageRegion.GoBack();
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (_exports != null)
            {
                // A new modal window on each click, owned by this window.
                new ConfigWindow(_exports, _localizationService) { Owner = this }.ShowDialog();
            }
        }

        private string Localized(string pluginName, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            // A missing resource shows the key itself, e.g. "MenuHelp" when no string is found.
            return _localizationService.GetLocalizedResource<string>(pluginName, key) ?? key;
        }
    }
}
