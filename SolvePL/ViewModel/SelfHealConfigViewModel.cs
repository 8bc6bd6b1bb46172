/*
 * The view model behind the self-heal update settings page. MEF builds it with a setting manager
 * and a localization service, and it loads the current settings immediately so bindings have
 * values from the start. It exposes two commands: one to start an update check and one to react to
 * the auto-install option changing. Both commands use ConfigView.ParentWindow as the dialog owner,
 * so the view's ViewModel setter must have assigned ConfigView before either command runs. The
 * ISelfHeal service is created only when an update check actually proceeds.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio;
using SolveAPI;
using WelbeLio.BaseClasses;
using static WelbeLio.App.AppCore;
using WelbeLio.Configuration;
using WelbeLio.StateManager;
using WelbeLio.UserAccountCheck;
using WelbeLio.Localization;
using WelbeLio.AuditMode;

namespace SolvePL.ViewModel
{
    #region ViewModel
    [Export]
    public class SelfHealConfigViewModel : INotifyPropertyChanged
    {
        #region [Variable ]
        #region [MEF Imports ]
        [Import]
        public ISelfHealConfigSettingManager _configSettingMgr;
        #endregion
        /// <summary>
        /// Backing field for ConfigSettings, replaced as a whole when settings are restored or
        /// cancelled.
        /// </summary>
        SelfHealConfigSettings _configSettings;
        ILocalizationService _localizationService;
        /// <summary>
        /// The Lazy import defers creating the ISelfHeal service until CheckForUpdatesNow first
        /// reads Value.
        /// </summary>
        [Import(typeof (ISelfHeal))]
        private Lazy<ISelfHeal> _iSelfHeal;
        #endregion
        #region [Property ]
        public IConfig ConfigView { get; set; }

        public ICommand CheckForUpdatesNowCommand { get; private set; }

        public DelegateCommand EnableAutoUpdateCommand { get; set; }

        #endregion
        [ImportingConstructor]
        public SelfHealConfigViewModel(ISelfHealConfigSettingManager manager, ILocalizationService localizationService)
        {
            _configSettingMgr = manager;
            // Loading here means ConfigSettings is non-null before the view first binds to it.
            _configSettings = _configSettingMgr.GetConfigSetting();
            _localizationService = localizationService;
            EnableAutoUpdateCommand = new WelbeLio.BaseClasses.DelegateCommand(() => EnableAutoUpdateClicked());
            CheckForUpdatesNowCommand = new WelbeLio.BaseClasses.DelegateCommand(() => CheckForUpdatesNow());

        }

        #region [Private Methods]
        private void CheckForUpdatesNow()
        {
            IUserAccountCheck userAccounCheck = ApplicationService.GetInstanceOf<IUserAccountCheck>();
            WelbeLio.AuditMode.IAuditMode auditMode = ApplicationService.GetInstanceOf<WelbeLio.AuditMode.IAuditMode>();
            // In audit mode or under a guest account, no check is started and an informational
            // dialog is shown instead.
            if ((auditMode.IsInAuditMode()) || (userAccounCheck.IsGuestAccount()))
            {
                Utility.ShowTaskDialog(GetL10nResource(null, "01.3.3_Heading_2"), GetL10nResource(null, "05.21_Report_16d"), string.Empty, 1, TaskDialogStandardIcon.Information, ConfigView.ParentWindow);
            }
            else
            {
                _iSelfHeal.Value.CheckMiteVelUpdateNow();
            }
        }
        private void EnableAutoUpdateClicked()
        {
            // Acts only when AutoInstallUpdates is now false; if the user answers No in the
            // dialog, the setting is put back to true.
            if (!ConfigSettings.AutoInstallUpdates)
            {
                if (Utility.ShowTaskDialog(GetL10nResource("P-GURUK", "02.00_Logo_A"), GetL10nResource("P-GURUK", "01.5.6_Message_1"), string.Empty, 6, TaskDialogStandardIcon.Information, ConfigView.ParentWindow) == TaskDialogResult.No)
                {
                    ConfigSettings.AutoInstallUpdates = true;
                }
            }
        }
        #endregion
        #region [Public Methods]

        public SelfHealConfigSettings ConfigSettings
        {
            get
            {
                return _configSettings;
            }
            set
            {
                _configSettings = value;
                // The null check skips notification when no binding has subscribed yet.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private string GetL10nResource(string pluginname, string key)
        {
            // A missing resource falls back to the key in brackets, so the key
            // "CheckForUpdatesNow" would display as "[CheckForUpdatesNow]".
            var resource = _localizationService.GetLocalizedResource(pluginname, key) ?? string.Format("[{0}]", key);
            return resource.ToString();
        }
        #endregion
    }
    #endregion
}
