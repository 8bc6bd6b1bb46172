#region Header
/* Summary: SystemInfo view */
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
    /// SystemInfo plugin attribute for MEF
    /// </summary>

    [PluginExport(
                 "SystemInfoView", /*Plugin Name */
                  "09.00_NavBar_A",  /* Localization Key for View Title */
                  "09.00_NavBar_A", /* Localization Key for View Tooltip */
                  PluginType.Page, /* Plugin Type */
                  "" /* Short Description */,
                 10,
                  "ABOUT_VAIO",
                  "",
                  "")]
    #endregion

    #region Part Creation Policy
    [PartCreationPolicy(CreationPolicy.Shared)]
    #endregion
    public partial class SystemInfoView : Page, IPlugin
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
        #endregion

        #region Constructor
        /// <summary>
        /// This import has only a setter: the view model is kept solely as the DataContext, and
        /// nothing else in this class reads it.
        /// </summary>
        [Import]
        private SystemInfoViewModel ViewModel
        {
            set
            {
                DataContext = value;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public SystemInfoView()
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
            // The breadcrumb title uses a different localization key from the export's title and
            // tooltip key, so the breadcrumb text can differ from the navigation label.
            return _localizationService.GetLocalizedResource<string>(String.Empty, "09.00_Heading_C");
        }

        /// <summary>
        /// Gets the parent of the plugin.
        /// </summary>
        /// 
        /// <returns>Parent of the plugin.</returns>
        public NavItem GetParent()
        {
            // Without a parent set through SetParent, null is returned and the breadcrumb shows no
            // parent.
            if (_parentPlugin != null)
            {
                // Reading Value creates the parent plugin through the Lazy value if it has not
                // been created yet.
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
            // Unlike the safety page, opening this page records no metric.
            _navigationManager.NavigateTo(this, null);
        }

        #endregion

        public ShellState RequestedSize
        {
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
            // The help index for this page is 30100; each page in this area uses its own index.
            get { return 30100; }
        }

        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        #endregion
    }
}
