using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportAPI;
using ContactAndSupportPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// What the contact and support pages share: the shell's page members, the shared view model
    /// as data context, and opening a link the user clicks (a button whose data is a Contact).
    /// </summary>
    public class ContactAndSupportPage : Page, IPlugin
    {
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private ContactAndSupportViewModel _viewModel;

        [Import]
        protected INavigationManager NavigationManager { get; set; }

        [Import]
        protected ILocalizationService LocalizationService { get; set; }

        [Import]
        public ContactAndSupportViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        /// <summary>
        /// The key of the page's title in the ContactAndSupport resources.
        /// </summary>
        protected virtual string TitleKey
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The page whose links this page lists; the view model's titles follow it.
        /// </summary>
        protected virtual ContactType PageType
        {
            get { return ContactType.MyVAIO; }
        }

        protected void Contact_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ExecuteContactAction(((FrameworkElement)sender).DataContext as Contact);
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return LocalizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, TitleKey);
        }

        public NavItem GetParent()
        {
            if (_parentPlugin == null)
            {
                return null;
            }
            return new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), ParentPlugin = _parentPlugin };
        }

        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void NavigateToView()
        {
            ViewModel.ContactViewType = PageType;
            // The pages share the view model, whose title and contacts tell no change: bound
            // again, the page shows its own title and the contacts read since it was made.
            DataContext = null;
            DataContext = ViewModel;
            NavigationManager.NavigateTo(this, null);
        }

        public virtual ShellState RequestedSize
        {
            get { return ShellState.MediumView; }
        }

        public string HubKey
        {
            get { return Constant.CONTACT_AND_SUPPORT; }
        }

        public string HelpFilePath
        {
            get { return string.Empty; }
        }

        public virtual int HelpFileIndex
        {
            get { return 0; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
    }
}
