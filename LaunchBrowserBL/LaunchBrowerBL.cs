/*
 * Decides whether the application may open a network connection and, if so, opens a URI with the
 * shell. IsConnectionAllowed checks for internet access and a pay-as-you-go dial-up link, asks
 * other modules for the pay-as-you-go setting, and may show task dialogs on the UI dispatcher. A
 * "don't ask again" checkbox answer is kept in an XML settings file under program data, or only in
 * memory while in audit mode. The settings file is seeded from a language-specific default copy
 * the first time it is read or written.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using System.Xml;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Interop;
using System.Windows.Threading;
using UpdateCheckAPI;

namespace LaunchBrowserBL
{
    /// <summary>
    /// Exported as a shared MEF part, so one container hands every importer the same instance, and
    /// _taskDialog and _configInAudit are shared by all its callers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILaunchBrowser))]
    public class LaunchBrowerBL : ILaunchBrowser
    {
        #region members
        private const string CONFIGURATION_FILE_NAME = @"Config\CheckboxSetting.config";
        private const string INTERNETNOTCONNECTEDCHECKSTATUS = "InternetNotConnectedCheckStatus";
        private const string ONAPAYCHECKSTATUS = "OnAPayCheckStatus";
        /// <summary>
        /// Holds the pay-as-you-go checkbox answer while in audit mode, in place of the settings
        /// file; it starts false and lasts only for this instance's lifetime.
        /// </summary>
        private bool _configInAudit;
        /// <summary>
        /// Built by plain concatenation, so the result depends on how VCProgramDataPath ends.
        /// </summary>
        private string _configFile = VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;
        /// <summary>
        /// Kept in a field so the button click handlers can close the dialog that is currently
        /// open.
        /// </summary>
        private TaskDialog _taskDialog;

        /// <summary>
        /// GetStringResource resolves this through AppCore when the import has not filled it.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        #endregion

        #region ILaunchBrowser
        /// <summary>
        /// The URI is opened only when IsConnectionAllowed returns true with both dialogs enabled,
        /// so the user may be prompted before anything is launched.
        /// </summary>
        public void LaunchBrowser(string uri)
        {
            if (false == IsConnectionAllowed(true, true))
                return;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
        }

        /// <summary>
        /// Returns true when online without dial-up, or on dial-up when the shared UsePayAsYouGo
        /// setting allows it, or when the user answers Yes or has already ticked the pay-as-you-go
        /// checkbox. Offline, it always returns false; the parameters only control whether prompts
        /// appear.
        /// </summary>
        public bool IsConnectionAllowed(bool bPopupInternetDialog = true, bool bPopupPayAsYouGoDialog = true)
        {
            bool bAllowed = false;
            if (true == IsInternetConnected())
            {
                if (true == IsOnAPayConnection())
                {
                    if (false == IsAllowConnectOnAPay())
                    {
                        if (bPopupPayAsYouGoDialog)
                        {
                            if (true == PopupOnAPayConnectionDialog())
                            {
                                bAllowed = true;
                            }
                        }
                        else
                        {
                            bAllowed = false;
                        }
                    }
                    else
                    {
                        bAllowed = true;
                    }
                }
                else
                {
                    bAllowed = true;
                }
            }
            else
            {
                // Whatever the user picks here, bAllowed stays false; the dialog only decides
                // whether troubleshooting help is started.
                if (bPopupInternetDialog) // para: whether need pop up internet dialog
                {
                    if (true == PopupInternetConnectionDialog())
                    {
                        // Troubleshooting differs by host: the Update process publishes a network
                        // diagnostics event, while the shell installer starts a helper executable
                        // from program data.
                        if (AppCore.HostProcess == VCHostProcess.Update)
                        {
                            SolveXME eventdata = new SolveXME
                            {
                                EventTarget = "NetworkDiagnostics"
                            };
                            CrossModuleCommunication<SolveXME>.Publish(eventdata);
                        }
                        else if (AppCore.HostProcess == VCHostProcess.ShellInstaller)
                        {
                            string filePath = VCUtilities.VCPathManager.VCProgramDataPath + "norlalia.exe";
                            string cmdArgs = "-nointernethelp";
                            VCUtilities.VCCommonFunc.Instance.LaunchProgram(filePath, cmdArgs, null, false);
                        }
                    }
                }
            }
            // Stays false unless one of the allowing branches above set it.
            return bAllowed;
        }
        #endregion

        #region private
        /// <summary>
        /// Asks other modules for the UsePayAsYouGo setting and reads the first reply; with no
        /// replies the answer is false.
        /// </summary>
        private bool IsAllowConnectOnAPay()
        {
            bool connectPayAsYouGo = false;
            Action<CrossModuleCallbackData[]> PayAsYouGoAction = (replyData) =>
            {
                if (replyData.Length > 0)
                {
                    // The callback assigns a captured local, so the result can be read only after
                    // Ask has run the callback, and that order is what the return below relies on.
                    connectPayAsYouGo = (bool)replyData[0].PluginReply;
                }
            };
            QueryConfigSettingXME eventData = new QueryConfigSettingXME
            {
                EventTarget = "UsePayAsYouGo"
            };
            CrossModuleCommunication<QueryConfigSettingXME>.Ask(eventData, PayAsYouGoAction);
            return connectPayAsYouGo;
        }

        private bool IsInternetConnected() {
            return CUpdateEnvironmentCheck.IsInternetAvailable();
        }

        private bool IsOnAPayConnection()
        {
            return CUpdateEnvironmentCheck.IsInternetTypeDUN();
        }

        /// <summary>
        /// Returns true for any result other than Ok. Troubleshoot closes with Yes, so it yields
        /// true, and Ok yields false.
        /// </summary>
        private bool PopupInternetConnectionDialog()
        {
            bool canBeContinued = false;
            TaskDialogResult result = TaskDialogResult.None;
            Action action = () =>
                {
                    _taskDialog = new TaskDialog();

                    TaskDialogButton tmpTroubleShooting = new TaskDialogButton("btnTroubleshoot", GetStringResource("01.6.02_Button_2"));
                    tmpTroubleShooting.Click += new EventHandler(btnTroubleshoot_click);
                    _taskDialog.Controls.Add(tmpTroubleShooting);

                    TaskDialogButton tmpOk = new TaskDialogButton("btnOk", GetStringResource("01.6.02_Button_3"));
                    tmpOk.Click += new EventHandler(btnOk_click);
                    _taskDialog.Controls.Add(tmpOk);
                    // Owned by the WPF main window so the dialog stays modal to it; this needs
                    // Application.Current.MainWindow to exist.
                    _taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    _taskDialog.InstructionText = string.Empty;
                    _taskDialog.Caption = GetStringResource("02.00_Logo_A"); ;
                    _taskDialog.Icon = TaskDialogStandardIcon.Information;
                    _taskDialog.Text = GetStringResource("01.6.02_Message_1");

                    _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterScreen;

                    result = _taskDialog.Show();
                };
            // Invoke blocks until the dialog closes on the UI thread, so result holds the user's
            // choice when it is checked below.
            AppCore.UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[] { });
            if (result != TaskDialogResult.Ok)
            {
                canBeContinued = true;
            }
            return canBeContinued;
        }
        /// <summary>
        /// Closing with Yes instead of Ok is what makes PopupInternetConnectionDialog return true.
        /// </summary>
        private void btnTroubleshoot_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.Yes);
            }
        }
        private void btnOk_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.Ok);
            }
        }

        /// <summary>
        /// Skips the dialog and returns true once the checkbox was saved as ticked; otherwise it
        /// returns true only when the user answers Yes.
        /// </summary>
        private bool PopupOnAPayConnectionDialog()
        {
            bool canBeContinued = false;
            // In audit mode the settings file is neither read nor written, and the in-memory field
            // is used.
            bool checkStatus = VCUtilities.AuditMode.InAudit() ? _configInAudit : GetConfigValue(ONAPAYCHECKSTATUS);

            if (false == checkStatus)
            {
                TaskDialog td = null;
                TaskDialogResult result = TaskDialogResult.None;
                Action action = () =>
                {
                    td = new TaskDialog();
                    td.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    td.StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
                    td.InstructionText = string.Empty;
                    td.Caption = GetStringResource("02.00_Logo_A");
                    td.Icon = TaskDialogStandardIcon.Information;
                    td.Text = GetStringResource("01.7.03_Message_1");
                    td.StartupLocation = TaskDialogStartupLocation.CenterScreen;

                    // Always starts unticked, since this point is reached only when checkStatus is
                    // false.
                    td.FooterCheckBoxChecked = checkStatus;
                    td.FooterCheckBoxText = GetStringResource("01.7.03_Text_4");
                    result = td.Show();
                };
                // td is read after this synchronous call, so the checkbox state is the one the
                // user left when closing.
                AppCore.UIDispatcher.Invoke(action, DispatcherPriority.Normal, new object[] { });
                if (result == TaskDialogResult.Yes)//Yes clicked
                {
                    // The checkbox answer is saved only on Yes, so answering No never stores
                    // "don't ask again".
                    if (!VCUtilities.AuditMode.InAudit())
                    {
                        // The explicit true and false checks leave the stored value unchanged if
                        // the property has no value.
                        if (td.FooterCheckBoxChecked == true)
                        {
                            SetConfigValue(ONAPAYCHECKSTATUS, true);
                        }
                        else if (td.FooterCheckBoxChecked == false)
                        {
                            SetConfigValue(ONAPAYCHECKSTATUS, false);
                        }
                    }
                    else
                    {
                        if (td.FooterCheckBoxChecked == true)
                        {
                            _configInAudit = true;
                        }
                        else if (td.FooterCheckBoxChecked == false)
                        {
                            _configInAudit = false;
                        }
                    }
                    canBeContinued = true;
                }
            }
            else
            {
                canBeContinued = true;
            }
            return canBeContinued;
        }

        /// <summary>
        /// Missing resources come back as the key in brackets, for example key "K" gives "[K]", so
        /// absent strings stay visible instead of failing.
        /// </summary>
        private string GetStringResource(string key)
        {
            if (null == _localizationService)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            object resourceStr = _localizationService.GetLocalizedResource("LaunchBrowserBL", key) ?? string.Format("[{0}]", key);
            return resourceStr.ToString();
        }

        /// <summary>
        /// Returns false when the file can't be created from the default copy or has no element
        /// with this tag name. Otherwise it parses the first match's value attribute, so "True" or
        /// "false" in any letter case becomes a bool.
        /// </summary>
        private bool GetConfigValue(string settingItem)
        {
            bool settingValue = false;
            // The default is taken from the current language folder, so a first run seeds the user
            // copy in that language.
            if (!File.Exists(_configFile))
            {
                ILocalizationSupport vls = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string defaultConfigFilePath = vls.GetLangPath() + @"\Config\CheckboxSetting.config";
                CopyDefaultFiles(defaultConfigFilePath, true);
            }
            if (File.Exists(_configFile))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(_configFile);
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName(settingItem);
                if (nodeList != null && nodeList.Count > 0)
                {
                    settingValue = Convert.ToBoolean(nodeList[0].Attributes["value"].Value);
                }
            }
            return settingValue;
        }
        /// <summary>
        /// The file is written back even when no matching element exists, and in that case its
        /// content is left as it was.
        /// </summary>
        private void SetConfigValue(string settingItem, bool itemValue)
        {
            if (!File.Exists(_configFile))
            {
                ILocalizationSupport vls = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string defaultConfigFilePath = vls.GetLangPath() + @"\Config\CheckboxSetting.config";
                CopyDefaultFiles(defaultConfigFilePath, true);
            }
            if (File.Exists(_configFile))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(_configFile);
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName(settingItem);
                if (nodeList != null && nodeList.Count > 0)
                {
                    // bool.ToString writes "True" or "False", which GetConfigValue's
                    // Convert.ToBoolean reads back.
                    nodeList[0].Attributes["value"].Value = itemValue.ToString();
                }
                xmlDocument.Save(_configFile);
            }
        }
        /// <summary>
        /// Copies only when the target is still missing, so an existing user file is never
        /// overwritten; copyFlag false makes the call do nothing.
        /// </summary>
        private void CopyDefaultFiles(string defaultConfigFilePath, bool copyFlag)
        {
            if (!File.Exists(_configFile))
            {
                if (copyFlag && File.Exists(defaultConfigFilePath))
                {
                    // Takes the folder part of the path up to the last backslash; for example,
                    // C:\Data\Config\CheckboxSetting.config gives C:\Data\Config, which is created
                    // before the copy.
                    string strPath = _configFile.Substring(0, _configFile.LastIndexOf(@"\"));
                    if (!Directory.Exists(strPath))
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    File.Copy(defaultConfigFilePath, _configFile);
                }
            }
        }

        #endregion
    }
}
