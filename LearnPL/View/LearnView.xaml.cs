/*
 * Shows the installed learn list as a shared page plugin and hands a chosen program on to the flow
 * page. NavigateToView reloads the list from ISoftwareManager into the bound Software collection,
 * then navigates to this page. A click on an item builds a SoftwareListHelper2 holding the names
 * of all listed programs plus the clicked one's name and first category, and passes it to
 * LearnFlowView as navigation data. The two field imports are filled by MEF only after the
 * constructor returns, so they can be used in the handlers but not in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using LearnAPI;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace LearnPL.View
{
    /// <summary>
    /// The learn page: the installed software of the learn list. A program opens the flow page,
    /// which goes through the whole list starting at it.
    /// </summary>
    [PluginExport("LearnView", "12.00_PageTitle_C", "12.00_PageTitle_C", PluginType.Page, "", 10, "", "", "")]
    [Export(typeof(LearnView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class LearnView : System.Windows.Controls.Page, IPlugin
    {
        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(INavigationManager))]
        private INavigationManager _navigationManager;

        private readonly ISoftwareManager _softwareManager;

        /// <summary>
        /// MEF supplies the shared ISoftwareManager here, so this page and any other importer use
        /// the same instance.
        /// </summary>
        [ImportingConstructor]
        public LearnView(ISoftwareManager softwareManager)
        {
            InitializeComponent();
            _softwareManager = softwareManager;
            // The collection is created once and only refilled later, because the XAML bindings
            // set up through DataContext stay attached to this instance.
            Software = new ObservableCollection<SoftwareItem>();
            DataContext = this;
        }

        public ObservableCollection<SoftwareItem> Software { get; private set; }

        private void Software_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the SoftwareItem of its item template.
            SoftwareItem selected = (SoftwareItem)((FrameworkElement)sender).DataContext;
            SoftwareListHelper2 helper = new SoftwareListHelper2
            {
                _softwareList = Software.Select(s => new LearnSelection { Application = s.Name }).ToList(),
                _selectedSoftwareName = selected.Name,
                _selectedCategory = selected.SoftwareCategory[0].CategoryName
            };
            _navigationManager.NavigateTo(AppCore.ApplicationService.GetInstanceOf<LearnFlowView>(), helper);
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>("LearnView", "12.00_PageTitle_C");
        }

        public NavItem GetParent()
        {
            return null;
        }

        public void SetData(object data)
        {
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        /// <summary>
        /// Reads the learn list again and shows the page.
        /// </summary>
        public void NavigateToView()
        {
            // Reading into a separate collection first means that, if loading the list throws,
            // Clear is never reached and the page keeps its previous items.
            ObservableCollection<SoftwareItem> software = new ObservableCollection<SoftwareItem>();
            _softwareManager.GetLearnSoftwareList(ref software);
            Software.Clear();
            foreach (SoftwareItem item in software)
            {
                Software.Add(item);
            }
            // The title is read again on each navigation, so a change of language shows up on the
            // next visit.
            _title.Text = GetTitle();
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.EditState; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_6"; }
        }

        public string HelpFilePath
        {
            get { return String.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 40300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion
    }
}
