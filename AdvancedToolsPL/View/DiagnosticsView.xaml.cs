/*
 * Hosts the Diagnostics page as a shell plug-in. Composition supplies the navigation manager, the
 * localization service and the view model, and setting the view model also makes it the
 * DataContext that the XAML binds to. Start and cancel clicks are passed on to the view model, and
 * the IPlugin members give the shell the page's title, parent breadcrumb and medium size.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AdvancedToolsAPI;
using AdvancedToolsPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The Advanced Tools Diagnostics page: the tests of this machine, started one at a time.
    /// </summary>
    [PluginExport("AdvancedTools", "08.10_PageTitle_C", "08.10_PageTitle_C", PluginType.Page, "08.10_InstructionalText_C1", 10, "ADVANCED_TOOLS", "", "")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DiagnosticsView : Page, IPlugin
    {
        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private DiagnosticsViewModel _viewModel;

        public DiagnosticsView()
        {
            InitializeComponent();
            // The cancel label is read on Loaded rather than in the constructor, because the
            // imported localization service is only filled in after construction.
            Loaded += (sender, e) => cancel.Content = _localizationService.GetLocalizedResource<string>("AdvancedTools", "ButtonCancel");
        }

        [Import]
        private DiagnosticsViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>("AdvancedTools", "08.10_PageTitle_C");
        }

        public NavItem GetParent()
        {
            // Returns null until SetParent has been called. Reading Value creates the lazy parent
            // so that its title can be used.
            return _parentPlugin == null ? null : new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), ParentPlugin = _parentPlugin };
        }

        /// <summary>
        /// The page takes no navigation data, so SetData ignores it.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void NavigateToView()
        {
            // Passes no data, which matches SetData.
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.MediumView; }
        }

        public string HubKey
        {
            get { return string.Empty; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        /// <summary>
        /// A listed test: those known by name start through the page's command, the others by
        /// their own name.
        /// </summary>
        private void OnStart(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is the Diagnostics item of the clicked row. The cast throws
            // if the button is bound to anything else.
            Diagnostics diagnostic = (Diagnostics)((FrameworkElement)sender).DataContext;
            if (diagnostic.IsNeWDiag)
            {
                _viewModel.ExecuteDiagAction(diagnostic);
            }
            else if (_viewModel.StartDiagCommand.CanExecute(diagnostic.Parameters))
            {
                // Known tests go through the command with the tool name from Parameters, and only
                // when CanExecute allows it.
                _viewModel.StartDiagCommand.Execute(diagnostic.Parameters);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Passes the button's sender and arguments on unchanged.
            _viewModel.OnCancel(sender, e);
        }
    }
}
