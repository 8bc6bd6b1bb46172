#region Header
/* Summary: Implementation for NewPC Introduction View */
#endregion

#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;
using AboutVAIOHubPL.ViewModel;
using WelbeLio.Localization;

#endregion

namespace AboutVAIOHubPL.View
{
    #region Plugin Attribute
    /// <summary>
    /// Introduction plugin attribute for MEF
    /// </summary>
    [PluginExport(
                 "IntroductionView", /*Plugin Name */
                  "09.H_HubAreaTitle_11a1",  /* Localization Key for View Title */
                  "09.H_HubAreaTitle_11a1", /* Localization Key for View Tooltip */
                  PluginType.Page, /* Plugin Type */
                  "" /* Short Description */ ,
                  10,
                  "",
                  "",
                  "")]
    #endregion

    #region Part Creation Policy
    [PartCreationPolicy(CreationPolicy.Shared)]
    #endregion
    public partial class IntroductionView : Page, IPlugin
    {
        #region Private Members
        /// <summary>
        /// Parent plugin reference
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        #endregion

        #region Imports
        /// <summary>
        /// Import \the NavigationManager instance from shell
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Import the Localization instance from shell
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// MEF sets this import when the shared part is composed, and the setter also makes the
        /// view model the page's DataContext, so XAML bindings depend on this import succeeding.
        /// </summary>
        [Import]
        private IntroductionViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        #endregion

        #region Constructor
        private IntroductionViewModel _viewModel;
        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public IntroductionView()
        {
            InitializeComponent();
            // This static event handler holds a reference to the page and is never removed; with
            // the shared creation policy there is one such subscription per container.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;
            
        }
        #endregion

        #region Private Methods
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // This runs on the SystemEvents notification; it relies on the view model import
            // having been satisfied, otherwise _viewModel is null here.
            _viewModel.ChangeLayout();

        }
        #endregion

        #region Public Methods
        #region IPlugin Members
        /// <summary>
        /// Gets the UI associated with the plugin.
        /// </summary>
        /// 
        /// <returns>UI associated with the plugin</returns>
        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        ///Gets the title of the plugin.
        /// </summary>
        /// 
        /// <returns>Title to be displayed in the breadcrumb.</returns>
        ///
        public string GetTitle()
        {
            // The title uses the same localization key as the export's title and tooltip, so the
            // breadcrumb matches the navigation label.
            return _localizationService.GetLocalizedResource<string>(String.Empty, "09.H_HubAreaTitle_11a1");
        }

        /// <summary>
        /// Gets the parent of the plugin.
        /// </summary>
        /// 
        /// <returns>Parent of the plugin.</returns>
        public NavItem GetParent()
        {
            // Without a parent set through SetParent, no breadcrumb parent exists and null is
            // returned.
            if (_parentPlugin != null)
            {
                // The parent title is resolved here, which creates the parent plugin through the
                // Lazy value if it has not been created yet.
                return new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            }
            return null;
        }

        /// <summary>
        /// Sets the parent for the plugin.
        /// </summary>
        /// 
        /// <param name="plugin">Parent for the plugin</param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Sets the data that is to be displayed in the view.
        /// </summary>
        /// 
        /// <param name="data">Data to be displayed in the view.</param>
        public void SetData(object data)
        {
            // Not Implemented.  Leave blank to support.
        }

        /// <summary>
        /// Navigates to the this view in shell.
        /// </summary>
        /// 
        /// <remarks>
        /// Should be invoked when the view needs to show itself.
        /// </remarks>         
        public void NavigateToView()
        {
            // Navigation passes no data, which matches SetData ignoring its argument.
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            // The introduction alone requests the full shell size; the other two pages in this
            // area request the medium size.
            get { return ShellState.FullView; }
        }
        
        public string HubKey
        {
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath
        {
            get { return String.Empty; }
        }

        public int HelpFileIndex
        {
            // The help index differs per page in this area: 30600 here, 30500 for safety
            // information and 30100 for system information.
            get { return 30600; }
        }

        /// <summary>
        /// All three pages in this area return true.
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion
        #endregion
    }
}
