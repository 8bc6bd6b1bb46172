#region Header
/* Summary: SafetyInfo view */
#endregion

#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using AboutVAIOHubPL.ViewModel;
using WelbeLio.Localization;

#endregion

namespace AboutVAIOHubPL.View
{
    #region Plugin Attribute
    /// <summary>
    /// SafetyInfo plugin attribute for MEF
    /// </summary>

    [PluginExport(
                 "SafetyInfoView", /*Plugin Name */
                  "09.H_HubAreaTitle_6a",  /* Localization Key for View Title */
                  "09.H_HubAreaTitle_6a", /* Localization Key for View Tooltip */
                  PluginType.Page, /* Plugin Type */
                  "" /* Short Description */ ,
                  10,
                  "ABOUT_VAIO",
                  "",
                  "")]
    #endregion

    #region Part Creation Policy
    [PartCreationPolicy(CreationPolicy.Shared)]
    #endregion
    public partial class SafetyInfoView : Page, IPlugin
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
        /// MEF sets this import; the setter also makes the view model the page's DataContext for
        /// the XAML bindings.
        /// </summary>
        [Import]
        private SafetyInfoViewModel ViewModel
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
        private SafetyInfoViewModel _viewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public SafetyInfoView()
        {
            InitializeComponent();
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
            // The title key is the same one used for the export's title and tooltip.
            return _localizationService.GetLocalizedResource<string>(String.Empty, "09.H_HubAreaTitle_6a");
        }

        /// <summary>
        /// Gets the parent of the plugin.
        /// </summary>
        /// 
        /// <returns>Parent of the plugin.</returns>
        public NavItem GetParent()
        {
            // A parent exists only after SetParent has been called with a non-null value;
            // otherwise no breadcrumb parent is offered.
            if (_parentPlugin != null)
            {
                // Reading Value creates the parent plugin if it has not been created yet, so
                // asking for the parent can compose it.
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
            // The metric is recorded before navigation, so every call counts as a visit even if
            // navigation fails.
            MetricsController.LogItem("AboutVAIO", "SafetyInformation", "Click", null, new string[0]);
            _navigationManager.NavigateTo(this, null);
        }

        #endregion

        public ShellState RequestedSize
        {
            // Safety information uses the medium shell size, unlike the full-size introduction
            // page.
            get { return ShellState.MediumView; }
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
            // The help index for this page is 30500; each page in this area uses its own index.
            get { return 30500; }
        }

        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion
    }
}
