/*
 * A WPF user control, shared as a single MEF part, shows the self-heal update settings page inside
 * a configuration host through IConfig. MEF assigns ViewModel, which links the view model back to
 * this view and makes it the DataContext. The imported localization service supplies the checkbox
 * and button captions once the control loads. Save, restore and cancel are passed to the view
 * model's setting manager, and restore and cancel replace the view model's ConfigSettings with
 * what the manager returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.Configuration;
using WelbeLio;
using WelbeLio.Localization;
using System.ComponentModel.Composition;
using SolvePL.ViewModel;
using SolveAPI;

namespace SolvePL.View
{
    /// <summary>
    /// Interaction logic for SelfHealConfigView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ConfigExportAttribute("01.5.0_MenuOption_1", "UpdateConfig", "Solve", 10, "ManageMyUpdate.EnableGURU", "false")]
    public partial class SelfHealConfigView : UserControl, IConfig
    {

        #region [Variable ]
        #region [MEF Imports ]
        private SelfHealConfigViewModel _viewModel;

        [Import]
        private ILocalizationService _localizationService;

        #endregion
        #endregion
        #region [Constructor ]
        public SelfHealConfigView()
        {
            InitializeComponent();
            // Captions are filled on Loaded rather than directly in the constructor because MEF
            // sets imported fields such as _localizationService only after the constructor has
            // run.
            Loaded += (sender, e) =>
            {
                cbEnableAutoUpdate.Content = _localizationService.GetLocalizedResource<string>(null, "AutoInstallUpdates");
                cbEnablelOnlyCriticalUpdates.Content = _localizationService.GetLocalizedResource<string>(null, "AutoInstallOnlyCriticalUpdates");
                btnCheckForUpdatesNow.Content = _localizationService.GetLocalizedResource<string>(null, "CheckForUpdatesNow");
            };
        }
        #endregion
        #region [MEF Imports and Exports]
        [Import]
        public SelfHealConfigViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // The back-reference lets the view model use ParentWindow as the owner of its task
                // dialogs.
                _viewModel.ConfigView = this;
                // Setting the DataContext to the view model lets the XAML bindings resolve against
                // it.
                DataContext = value;
            }
        }

        public System.Windows.UIElement GetConfigView()
        {
            SelfHealConfigSettings configSettings = _viewModel._configSettingMgr.GetConfigSetting();
            // The host displays the control itself as the settings page.
            return (this);
        }

        public void SaveConfigView(Window configurationWindow)
        {
            // Persists whatever ConfigSettings the view model currently holds.
            _viewModel._configSettingMgr.SaveConfigSetting(_viewModel.ConfigSettings);
        }

        public void RestoreConfigView()
        {
            // Assigning through the ConfigSettings setter raises PropertyChanged, so bound
            // controls pick up the restored values.
            _viewModel.ConfigSettings = _viewModel._configSettingMgr.RestoreConfigSetting();
        }

        public void Cancel()
        {
            // Cancel replaces the settings object with the one the manager returns, again
            // notifying bindings.
            _viewModel.ConfigSettings = _viewModel._configSettingMgr.Cancel();
        }

        public string HelpFilePath
        {
            get { return "";}
        }

        public Int32 HelpFileIndex
        {
            get { return 10212; }
        }

        public Window ParentWindow { get; set; }
        #endregion
    }
}
