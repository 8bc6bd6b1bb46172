/*
 * Drives a hardware diagnostics page: it lists the tests that can run, starts the one the user
 * picks and reports each result in a modal dialog. Detection fills NormalDiagnostics and
 * AdvancedDiagnostics through the hardware service, then inserts plugin extension entries into the
 * normal list. A configuration-change event re-detects while restoring the normal list from a
 * saved snapshot. Starting a test clears IsDiagsEnabled, and the service's finish events set it
 * back, so StartDiags refuses a second start until a result arrives. Flags set at start time
 * (_isCPUFDTest, _isVideoTest, IsIgnoreTestResult, CurrentTestName) tell the finish handler which
 * message, fan landing-page link or cross-module event to produce.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using System.Windows.Input;
using System.Xml;
using AdvancedToolsAPI;
using AdvancedToolsPL.Model;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;
using WelbeLio.Eula;
using WelbeLio.ExternalStatus;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.PubSub;
using WelbeLio.StateManager;
using WelbeLio.UserAccessControl;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.Plugins;
using AdvancedToolsPL.View;
using WelbeLio.HighPrivilegeCommonFunc;
using MiteVel.Utilities.VCUtilities;
using System.Text;
using WelbeLio.ProgressBar;

namespace AdvancedToolsPL.ViewModel
{
    /// <summary>
    /// This is the ViewModel associated with the Diagnostics View of VAIO Care Advanced Tools
    /// </summary>
    [Export]
    public class DiagnosticsViewModel : BaseViewModel
    {
        #region Imports
        
        /// <summary>
        /// Provides an instance of Notification for this module.
        /// </summary>
        [Import]
        INotification _notification;

        /// <summary>
        /// Provides an instance of UAC for this module.
        /// </summary>
        [Import]
        Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// Imported the Localization interface used to grab resources or language resource
        /// </summary>
        [Import]
        ILocalizationSupport _localSupoport;

        /// <summary>
        /// Provides the navigation manager for this module.
        /// </summary>
        [Import]
        WelbeLio.INavigationManager _navigationManager;

        #endregion Imports
        
        /// <summary>
        /// Hardware service that detects tests and runs them. It raises the finish, dialog,
        /// progress and status events that the constructor subscribes to.
        /// </summary>
        private readonly IHardwareDiagnostic _HWDiagnostics;
        /// <summary>
        /// Built-in tests plus plugin extension entries. GetHardwareDiagnosticTools receives this
        /// field by ref, so the service may fill this instance or store a new one here.
        /// </summary>
        ObservableCollection<Diagnostics> _normalDiagnostics = new ObservableCollection<Diagnostics>();
        /// <summary>
        /// List shown under the advanced label. When it is non-empty, SetAvailableNewDiags turns
        /// IsAdvDiagLabelEnabled on.
        /// </summary>
        ObservableCollection<Diagnostics> _advancedDiagnostics = new ObservableCollection<Diagnostics>();
        private readonly IPluginExtensionManager _extensionManager;
        private ILocalizationService _localizationService;
        private ILogger _logger;
        /// <summary>
        /// True only while the test started by the "CPUFD" key is current. StartDiags resets it on
        /// every start, and the finish handler uses it to choose the fan messages and landing-page
        /// link instead of the generic result text.
        /// </summary>
        bool _isCPUFDTest = false;
        /// <summary>
        /// Copy of the last isSettingchanged argument given to RefreshDetectedDiags. While it is
        /// true, AddExtensions and AddBatteryAndNetwork change nothing. It stays set until the next
        /// RefreshDetectedDiags call, so GetDetectedDiags sees it too.
        /// </summary>
        bool _isSettingchanged = false;
        /// <summary>
        /// Snapshot of the normal list taken by a plain refresh. A configuration-change refresh
        /// rebuilds NormalDiagnostics from it instead of from detection.
        /// </summary>
        List<Diagnostics> _saveNormalDiagnostics = new List<Diagnostics>();
        /// <summary>
        /// Set when the video test starts. The finish handler clears it and turns off the shared
        /// "IsVideoTestActive" property-bag flag.
        /// </summary>
        bool _isVideoTest;
        [Import]
        IHighPrivilegeCommonFunc _HighPrivilege;
        /// <summary>
        /// Test kinds reported by the last detection. SetAvailableDiags walks this list to log each
        /// kind and enable controls.
        /// </summary>
        List<HWDiagName> _lstDetectedDiags;
        string _quickSeagateDescription;
        string _extentSeagateDescription;
        bool _isAdvDiagLabelEnabled;
        /// <summary>
        /// Settings source whose OnConfigChanged event triggers a refresh that keeps the saved
        /// normal list.
        /// </summary>
        private IHDDConfigSettingManager _iConfig;

        #region Properties

        /// <summary>
        /// Command to start diagnostics
        /// </summary>
        public ICommand StartDiagCommand { get; set; }

        /// <summary>
        /// to Enable the Start Button in UI 
        /// </summary>
        private bool _isDiagsEnabled;
        /// <summary>
        /// Gate for starting tests: StartDiags returns at once while it is false. It is cleared
        /// when a test starts. It is set back by the finish handlers, and by SetAvailableDiags when
        /// detection finds any test.
        /// </summary>
        public bool IsDiagsEnabled
        {
            get { return _isDiagsEnabled; }
            set
            {
                _isDiagsEnabled = value;
                OnPropertyChanged("IsDiagsEnabled");
            }
        }
        /// <summary>
        /// When true, the next hardware finish event shows no result dialog. The handler only
        /// re-enables starting and restores the plugin state, then resets this flag. The battery,
        /// memory and media-info tests set it.
        /// </summary>
        private bool IsIgnoreTestResult { get ; set; }

        /// <summary>
        /// Bound list of tests. The setter raises change notification, but detection writes the
        /// field directly through ref.
        /// </summary>
        public ObservableCollection<Diagnostics> NormalDiagnostics
        {
            get
            {
                return _normalDiagnostics;
            }
            set
            {
                _normalDiagnostics = value;
                OnPropertyChanged("NormalDiagnostics");
            }
        }

        public ObservableCollection<Diagnostics> AdvancedDiagnostics
        {
            get
            {
                return _advancedDiagnostics;
            }
            set
            {
                _advancedDiagnostics = value;
                OnPropertyChanged("AdvancedDiagnostics");
            }
        }

        /// <summary>
        /// Set once in the constructor from localized text. The setter raises no change
        /// notification, so a binding won't see later assignments.
        /// </summary>
        public string QuickSeagateDescription
        {
            get
            {
                return _quickSeagateDescription;
            }
            set
            {
                _quickSeagateDescription = value;
            }
        }

        /// <summary>
        /// Built the same way as the quick-test description, from a different leading resource and
        /// the same suffix.
        /// </summary>
        public string ExtentSeagateDescription
        {
            get
            {
                return _extentSeagateDescription;
            }
            set
            {
                _extentSeagateDescription = value;
            }
        }

        /// <summary>
        /// Controls whether the advanced-tests label shows. Detection resets it to false, after
        /// which SetAvailableDiags and SetAvailableNewDiags can only turn it on.
        /// </summary>
        public bool IsAdvDiagLabelEnabled
        {
            get
            {
                return _isAdvDiagLabelEnabled;
            }
            set
            {
                _isAdvDiagLabelEnabled = value;
                OnPropertyChanged("IsAdvDiagLabelEnabled");
            }
        }

        /// <summary>
        /// Localized title read once in the constructor. Neither it nor FilterPluginDescription
        /// raises change notification.
        /// </summary>
        public string FilterPluginTitle { get; set; }

        public string FilterPluginDescription { get; set; }

        /// <summary>
        /// Contains the current test's name
        /// </summary>
        private string CurrentTestName { get; set; }

        #endregion Properties

        #region Extensions
        /// <summary>
        /// extension collection for Diagnostic plugins
        /// </summary>
        public ObservableCollection<DiagnosticsExtensionItem> DiagnosticExtensions { get; private set; }


        #endregion


        #region Constructor
        /// <summary>
        /// Default Constructor this will intialize HWDiagnostics nad register for events
        /// </summary>
        [ImportingConstructor]
        public DiagnosticsViewModel(IHardwareDiagnostic ihw,
            IPluginExtensionManager extensionManager,
            IHDDConfigSettingManager iConfig,
            ILocalizationService localizationService,
            ILogger logger,
            IProgressData progressData)
        {
            // Service fields are assigned before GetDetectedDiags below, because detection reads
            // _HWDiagnostics, _extensionManager, _localizationService and _logger. The [Import]
            // fields such as _navigationManager and _userAccessControl are filled by composition
            // only after this constructor returns, so nothing here may use them.
            _logger = logger;
            _HWDiagnostics = ihw;
            
            _iConfig = iConfig;
            // Each configuration change re-runs detection in settings-changed mode, which keeps
            // the saved normal list.
            _iConfig.OnConfigChanged += new AdvancedToolsAPI.EventHandler(_iConfig_OnConfigChanged);
            // Handlers are attached before detection so that finish events raised later reach this
            // instance. Progress and status events are received but have empty handlers.
            _HWDiagnostics.HWDiagFinishEvent += _HWDiagnostics_HWDiagFinishEvent;
            _HWDiagnostics.SeagateFinishEvent += _HWDiagnostics_SeagateFinishEvent;
            _HWDiagnostics.SetProgressbarEvent += _HWDiagnostics_SetProgressbarEvent;
            _HWDiagnostics.SetStatusTextEvent += _HWDiagnostics_SetStatusTextEvent;
            _HWDiagnostics.ShowDlgBoxEvent += _HWDiagnostics_ShowDlgBoxEvent;

            _localizationService = localizationService;

            DiagnosticExtensions = new ObservableCollection<DiagnosticsExtensionItem>();
            _extensionManager = extensionManager;

            // The command receives a test key string such as "CPU" or "VIDEO" and dispatches it
            // through StartDiags.
            StartDiagCommand = new DelegateCommand<string>(StartDiags, LockType.ResourceIntensive);

            _isVideoTest = false;

            // Fills both lists and enables the start button if the service detected anything.
            GetDetectedDiags();

            SetSeagateDescription();

            FilterPluginTitle = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_PageTitle_C").ToString();
            FilterPluginDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_InstructionalText_C1").ToString();
 
        }
        /// <summary>
        /// Does not look at what changed; it always refreshes with isSettingchanged true.
        /// </summary>
        void _iConfig_OnConfigChanged()
        {
            RefreshDetectedDiags(true);
        }

        /// <summary>
        /// Both descriptions end with a shared localized suffix joined by one space. For example,
        /// leading text "A" and suffix "B" give "A B".
        /// </summary>
        private void SetSeagateDescription()
        {
            string str = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_plus").ToString();

            _quickSeagateDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_3b").ToString() + " " + str;
            _extentSeagateDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_4b").ToString() + " " + str;
        }


        #endregion Constructor


        #region Event handlers
        /// <summary>
        /// Logs a message requested by the hardware service and shows it as a modal dialog, which
        /// blocks until the user closes it.
        /// </summary>
        private void _HWDiagnostics_ShowDlgBoxEvent(string message)
        {
            string loginfo = string.Format("[Diag] dialog msg: {0}", message);
            _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
            ShowMessage(message);
        }

        private void _HWDiagnostics_SetStatusTextEvent(string statustext)
        {
            
        }

        private void _HWDiagnostics_SetProgressbarEvent(double precentvalue)
        {
            
        }

        /// <summary>
        /// Maps the disk test's finish status to a localized message and re-enables starting.
        /// CANCELED, as reported after OnCancel, is logged with no dialog. A status not listed here
        /// leaves the message empty while show stays true, so an empty dialog still appears.
        /// IsDiagsEnabled is set back in every case.
        /// </summary>
        private void _HWDiagnostics_SeagateFinishEvent(FinishStatus e, string fileRef)
        {
            string message = string.Empty;
            string logStatus = string.Empty;
            bool show = true;
            if (e == FinishStatus.ALREADY_RUNNING)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1c").ToString();
                logStatus = "ALREADY_RUNNING";
            }
            else if (e == FinishStatus.UNABLE_INITIAL)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1d").ToString();
                logStatus = "UNABLE_INITIAL";
            }
            else if (e == FinishStatus.HDDSPACE_NOT_ENOUGH)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1e").ToString();
                logStatus = "HDDSPACE_NOT_ENOUGH";
            }
            else if (e == FinishStatus.NO_DEVICE)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1f").ToString();
                logStatus = "NO_DEVICE";
            }
            else if (e == FinishStatus.SUCCESS)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1g").ToString();
                logStatus = "SUCCESS";
            }
            else if (e == FinishStatus.CANCELED)
            {
                logStatus = "CANCELED";
                show = false;
            }

            string loginfo = string.Format("[Diag] seagate finished: {0}", logStatus);
            _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);

            if (show)
                ShowMessage(message);
            IsDiagsEnabled = true;
        }

        /// <summary>
        /// Builds the contact XML path from the part of the language path that starts at its last
        /// "langregion", matched without regard to case. For a path ending in "\LangRegion_X", the
        /// result is ContactXmlFilePath + "Contact\LangRegion_X\Contacts.xml". When the marker is
        /// absent, the middle part is empty and the path ends in "Contact\\Contacts.xml".
        /// </summary>
        private string GetRegionAndLanguage(string path)
        {
            string contactXmlPath = string.Empty;
            string regionAndLanguage = string.Empty;   // region and language
            int npos = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);

            if (npos != -1)
            {
                regionAndLanguage = path.Substring(npos);
            }
            StringBuilder strBuilder = new StringBuilder(VCPathManager.ContactXmlFilePath);

            strBuilder.Append(@"Contact\");
            strBuilder.Append(regionAndLanguage);
            strBuilder.Append(@"\Contacts.xml");

            contactXmlPath = strBuilder.ToString();
            return contactXmlPath;

        }

        /// <summary>
        /// Tries three language paths in turn: LanguagePath, then CurRegionDefLangPath, then
        /// DefaultLangPath. It returns the first contact file path that passes validation against
        /// ContactsXSDFilePath, or an empty string when none does.
        /// </summary>
        private string GetContactXMLFilePath()
        {
            string contactXmlPath = string.Empty;   // The whole path

            string path;
            path = VCCommonFunc.Instance.LanguagePath;


            contactXmlPath = GetRegionAndLanguage(path);

            //validate the contact.xml file path can find out
            XsdValidation xsv = new XsdValidation(contactXmlPath, VCPathManager.ContactsXSDFilePath);
            if (!xsv.Result)
            {
                path = VCCommonFunc.Instance.CurRegionDefLangPath;
                contactXmlPath = GetRegionAndLanguage(path);
                //validate the contact.xml file path can find out
                xsv = new XsdValidation(contactXmlPath, VCPathManager.ContactsXSDFilePath);
                if (!xsv.Result)
                {
                    path = VCCommonFunc.Instance.DefaultLangPath;
                    contactXmlPath = GetRegionAndLanguage(path);
                    //validate the contact.xml file path can find out
                    xsv = new XsdValidation(contactXmlPath, VCPathManager.ContactsXSDFilePath);
                }
            }
            // This checks the result of the last validation that ran, so reaching it as false
            // means none of the candidates validated.
            if (!xsv.Result)
            {
                contactXmlPath = string.Empty;
            }
            return contactXmlPath;
        }

        /// <summary>
        /// Returns the fan landing-page URL, or an empty string when the contact file, its fan
        /// section or the decrypted "UrlValue" is missing. The node is decrypted in place through
        /// ref before it is read. The query from GetFanURLParameter is appended after a "?", so
        /// base text U becomes "U?Redirect=...". If the parameter builder fails, the result is U
        /// followed by a bare "?".
        /// </summary>
        private string GetFanURL(HWDiagTestResult TestResult)
        {
            string landingPageURL = string.Empty;
            XmlNode node = LoadLandingPageNode();

            if (null != node)
            {
                AnalyzeLandingPageNode analyzeNode = new AnalyzeLandingPageNode();
                if (analyzeNode.DecryptLandingPageNode(ref node))
                {
                    landingPageURL = analyzeNode.GetLandingPageURL(node, "UrlValue");
                }

                if (!string.IsNullOrEmpty(landingPageURL))
                {
                    landingPageURL = landingPageURL + "?" + GetFanURLParameter(node,TestResult);
                }

            }

            return landingPageURL;
        }

        /// <summary>
        /// Reports whether the decrypted fan section supports the given category, which callers
        /// here pass as "Fan1" or "Fan2". A missing file, a failed decryption or any exception
        /// yields false.
        /// </summary>
        private bool IsSupportFanDiagnostics(string categoryName)
        {
            bool isSupport = false;
            try
            {
                XmlNode node = LoadLandingPageNode();
                if (null != node)
                {
                    AnalyzeLandingPageNode analyzeNode = new AnalyzeLandingPageNode();
                    if (analyzeNode.DecryptLandingPageNode(ref node))
                    {
                        isSupport = analyzeNode.IsSupportCategory(node, categoryName);
                    }
                }
            }
            catch (Exception)
            {

            }
            return isSupport;
        }

        /// <summary>
        /// Builds the query string from the serial number, model name, region, UI culture and the
        /// section's "Redirect" child. Any exception resets the whole result to empty, so callers
        /// get either all parameters or none.
        /// </summary>
        private string GetFanURLParameter(XmlNode node, HWDiagTestResult TestResult)
        {
            string fanURLParameters = string.Empty;
            string destURL = string.Empty;
            string serialNumber = string.Empty;
            string modelName = string.Empty;
            string country = string.Empty;
            string countryCode = string.Empty;
            string language = string.Empty;
            string serverAgentID = string.Empty;

            try
            {
                VCCommonFunc.Instance.GetSerialNumber(ref serialNumber);

                VCCommonFunc.Instance.GetModelName(ref modelName);

                LocalizationSupport loc = new LocalizationSupport();
                country = loc.GetCurrentRegion();

                string strLanguage = System.Globalization.CultureInfo.CurrentUICulture.ToString();
                // countryCode takes the text before the first hyphen of the culture name, for
                // example "en" from "en-US", while language keeps the full "en-US". A culture name
                // with no hyphen makes Substring throw, and the catch then returns an empty
                // result.
                countryCode = strLanguage.Substring(0, strLanguage.IndexOf(@"-"));
                language = System.Globalization.CultureInfo.CurrentUICulture.ToString();
                // Only the two fan results give a category. For any other result the Category
                // parameter is sent with an empty value.
                if (TestResult == HWDiagTestResult.Fan1Pass)
                {
                    serverAgentID = "Fan1";
                }
                if (TestResult == HWDiagTestResult.Fan2Pass)
                {
                    serverAgentID = "Fan2";
                }
                


                XmlNodeList subNodeList = null;
                XmlElement elementNode= null;
                if (null != node)
                {
                    AnalyzeLandingPageNode analyzeNode = new AnalyzeLandingPageNode();
                    elementNode = (XmlElement)node;
                    subNodeList = node.ChildNodes;
                    if (elementNode != null && null != subNodeList)
                    {
                        //add Redirect URL
                        destURL = analyzeNode.GetChildContent(node, "Redirect");
                        // Values are inserted as they stand, in this order, e.g.
                        // "Redirect=R&Region=C&OSLanguage=en&OSLanguage1=en-US&ModelName=M&Category=Fan1".
                        fanURLParameters = "Redirect=" + destURL + "&"
                        + "Region=" + country + "&"
                        + "OSLanguage=" + countryCode + "&"
                        + "OSLanguage1=" + language + "&"
                        + "ModelName=" + modelName + "&"
                        + "Category=" + serverAgentID;

                        string productCode = string.Empty;

                        // ProductCode is appended only when the element flags it. It holds the
                        // first eight characters of the serial number, or stays empty when no
                        // serial was read. A serial shorter than eight characters makes Substring
                        // throw, which empties the whole result.
                        if (analyzeNode.IsPostArgbyProperty(elementNode, "ProductCode"))
                        {
                            if (!string.IsNullOrEmpty(serialNumber))
                            {
                                productCode = serialNumber.Substring(0, 8);
                            }
                            fanURLParameters = fanURLParameters + "&"
                             + "ProductCode=" + productCode;
                        }

                        // The full serial number is appended only when the element flags Serial.
                        // If both flags are set, it comes after ProductCode.
                        if (analyzeNode.IsPostArgbyProperty(elementNode, "Serial"))
                        {
                                fanURLParameters = fanURLParameters + "&"
                                 + "Serial=" + serialNumber;
                        }
                    }

                }
            }
            catch
            {
                fanURLParameters = string.Empty;
            }


            return fanURLParameters;
        }

        /// <summary>
        /// Loads the contact file chosen by GetContactXMLFilePath and returns the "CPUFDSection"
        /// child of its root. It returns null when no file validated, the section is absent or
        /// loading throws.
        /// </summary>
        private XmlNode LoadLandingPageNode()
        {
            XmlNode node = null;
            
            try
            {
                VCCommonFunc instance = VCCommonFunc.Instance;
                string loadpath = GetContactXMLFilePath();
                if (!string.IsNullOrEmpty(loadpath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With a null resolver, loading does not fetch external resources such as DTDs
                    // or entities that the file references.
                    doc.XmlResolver = null;
                    doc.Load(loadpath);
                    node = doc.DocumentElement.SelectSingleNode("CPUFDSection");
                }
            }
            catch
            {

            }
            return node;
        }
        


        /// <summary>
        /// Turns a hardware test result into user feedback, then restores the shell. Pass and Fail
        /// pick the generic messages. Fan2Pass from a test other than the fan test is published to
        /// the contact-and-support module instead of being shown. In the fan test, Fan1Pass shows
        /// the success text and any other non-Fail result shows the failure text, plus a launch
        /// link when the landing page supports the category.
        /// </summary>
        private void _HWDiagnostics_HWDiagFinishEvent(HWDiagTestResult HWDiagResult)
        {
            bool needTestHD = false;
            string message = string.Empty;

            if (HWDiagResult == HWDiagTestResult.Pass)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1a").ToString();
            }
            else if (HWDiagResult == HWDiagTestResult.Fail)
            {
                message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1b").ToString();
            }
            else if (HWDiagResult == HWDiagTestResult.Fan2Pass)
            {
                needTestHD = true;
            }

            // Ignored results end here without a dialog. The video-flag cleanup at the end of this
            // handler is not reached on this path.
            if (IsIgnoreTestResult)
            {
                IsDiagsEnabled = true;
                IsIgnoreTestResult = false;
                _navigationManager.RestorePluginState();

                return;
            }


            // Fan2Pass outside the fan test: the failure event carries CurrentTestName, and no
            // dialog is shown.
            if (needTestHD && (!_isCPUFDTest))
            {
                _logger.Log("[Diag] hw failed.", Category.Default, Priority.High);
                CrossModuleCommunication<DiagnosticsFailureXME>.Publish(new DiagnosticsFailureXME() { EventTarget = "ContactAndSupport", TestName = CurrentTestName });
            }
            else
            {
                // If the chosen text contains "{0}", it is replaced with the test name stored when
                // the test started.
                message = message.Replace("{0}", CurrentTestName);
                if (_isCPUFDTest && HWDiagResult != HWDiagTestResult.Fail)
                {
                    if (HWDiagResult == HWDiagTestResult.Fan1Pass)
                    {
                        message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_success").ToString();
                    }
                    else
                    {
                        message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_fail").ToString();
                    }
                    // The dialog with the launch link needs both a non-empty URL and support for
                    // the category. Otherwise the plain message is shown. A Pass result in the fan
                    // test is checked under category "Fan2", while its URL carries an empty
                    // Category.
                    string fanURL = GetFanURL(HWDiagResult);

                    if (!string.IsNullOrEmpty(fanURL))
                    {
                        string categoryName = string.Empty;
                        if (HWDiagResult == HWDiagTestResult.Fan1Pass)
                        {
                            categoryName = "Fan1";
                        }
                        else
                        {
                            categoryName = "Fan2";
                        }

                        if (IsSupportFanDiagnostics(categoryName))
                        {
                            string addMessage = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_launch").ToString();
                            message = message + "\n" + addMessage;
                            ShowCPUFDMessage(message, fanURL);
                        }
                        else
                        {
                            ShowMessage(message);
                        }
                    }
                    else
                    {
                        ShowMessage(message);
                    }
                }
                else
                {
                    ShowMessage(message);
                }
                string loginfo = string.Format("[Diag] hw finished: {0}", message);
                _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
            }

            // Pairs with the SaveCurrentPluginState call made when the test started, and
            // re-enables starting for the next test.
            _navigationManager.RestorePluginState();
            IsDiagsEnabled = true;
            if (_isVideoTest)
            {
                _isVideoTest = false;
                // The shared flag is cleared only when the bag exists and holds it as true, so
                // other readers of the bag see the video test as ended.
                if (AppCore.PropertyBag != null && AppCore.PropertyBag.ContainsKey("IsVideoTestActive") && (bool)AppCore.PropertyBag["IsVideoTestActive"])
                {
                    AppCore.PropertyBag["IsVideoTestActive"] = false;
                }
            }


        }

        /// <summary>
        /// Shows the fan result text together with the landing-page URL in a modal dialog that
        /// blocks until closed.
        /// </summary>
        private void ShowCPUFDMessage(string message, string fanURL)
        {
            DiagnosticMessageForCpuFD diagnosticsMsgCpu = new DiagnosticMessageForCpuFD(message, fanURL);
            diagnosticsMsgCpu.ShowDialog();
        }

        /// <summary>
        /// Shows a modal message centred on the main window. The call blocks until the user closes
        /// the dialog, so the handlers that call it continue only afterwards.
        /// </summary>
        private void ShowMessage(string message)
        {
            // A local, so that the view model holds no window and loads where WPF does not.
            DiagnosticMessegeDialog _diagnosticsMsg = new DiagnosticMessegeDialog();

            _diagnosticsMsg.Messege = message;
            _diagnosticsMsg.Owner = Application.Current.MainWindow;
            _diagnosticsMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _diagnosticsMsg.ShowDialog();
        }

        #endregion Event handlers

        #region Methods
        /// <summary>
        /// Full detection: clears both lists, asks the service to fill them, inserts plugin
        /// extension entries, then recomputes the label and start-button flags. The label is reset
        /// to false first because the later steps can only set it to true.
        /// </summary>
        public void GetDetectedDiags()
        {
            if (_normalDiagnostics != null)
            {
                _normalDiagnostics.Clear();
            }

            if (_advancedDiagnostics != null)
            {
                _advancedDiagnostics.Clear();
            }

            // The lists are passed by ref, so the service may add to these instances or store new
            // ones in the fields.
            _lstDetectedDiags = this._HWDiagnostics.GetHardwareDiagnosticTools(ref _normalDiagnostics, ref _advancedDiagnostics);

            AddExtensions(_extensionManager.GetExtensions("AdvancedTools", "Diagnostics"));

            IsAdvDiagLabelEnabled = false;

            SetAvailableDiags();
            SetAvailableNewDiags();
        }
        /// <summary>
        /// Re-detects tests. With isSettingchanged false, it works like GetDetectedDiags and then
        /// snapshots the normal list into _saveNormalDiagnostics. With true, extensions are skipped
        /// and the normal list is rebuilt from that snapshot, so its contents match the last plain
        /// refresh. Any exception is swallowed, leaving the lists as far as they got.
        /// </summary>
        public void RefreshDetectedDiags(bool isSettingchanged = false)
        {
            try
            {
                if (!isSettingchanged)
                {
                    if (_normalDiagnostics != null)
                    {
                        _normalDiagnostics.Clear();
                    }
                }

                if (_advancedDiagnostics != null)
                {
                    _advancedDiagnostics.Clear();
                }

                _lstDetectedDiags = this._HWDiagnostics.GetHardwareDiagnosticTools(ref _normalDiagnostics, ref _advancedDiagnostics);
                // Must be stored before AddExtensions runs, because that method reads this flag to
                // decide whether to rebuild the extension entries.
                _isSettingchanged = isSettingchanged;

                AddExtensions(_extensionManager.GetExtensions("AdvancedTools", "Diagnostics"));
                Diagnostics testDiag;
                if (isSettingchanged)
                {
                    if (_normalDiagnostics != null)
                    {
                        _normalDiagnostics.Clear();
                    }
                    // Restored items are the same object references held in the snapshot, not
                    // copies.
                    foreach (var item in _saveNormalDiagnostics)
                    {
                        testDiag = item;
                        _normalDiagnostics.Add(testDiag);
                    }
                }
                else
                {
                    // Replaces the snapshot with the current normal list, which by now already
                    // contains the extension entries.
                    if (_saveNormalDiagnostics != null)
                    {
                        _saveNormalDiagnostics.Clear();
                    }
                    foreach (var item in _normalDiagnostics)
                    {
                        testDiag = item;
                        _saveNormalDiagnostics.Add(testDiag);
                    }
                }
                IsAdvDiagLabelEnabled = false;
                SetAvailableDiags();
                SetAvailableNewDiags();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds DiagnosticExtensions and adds one normal-list entry per extension, and does
        /// nothing while _isSettingchanged is true. Title and description come from each plugin's
        /// own localized resources. Reading extension.Value creates the plugin instance, and each
        /// command navigates to that plugin's content when run.
        /// </summary>
        private void AddExtensions(Lazy<IPluginExtension, IPluginExtensionMetadata>[] extensions)
        {
            if (!_isSettingchanged)
            {
                DiagnosticExtensions.Clear();
                Diagnostics tempItem;

                foreach (Lazy<IPluginExtension, IPluginExtensionMetadata> extension in extensions)
                {
                    tempItem = new Diagnostics();
                    var extensionItem = new DiagnosticsExtensionItem();
                    extensionItem.Title = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.TitleKey);
                    tempItem.Name = extensionItem.Title;
                    extensionItem.Description = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.DescriptionKey);
                    tempItem.Description = extensionItem.Description;
                    tempItem.IsNeWDiag = false;
                    extensionItem.Visual = extension.Value.GetPluginExtensionVisual;
                    extensionItem.ExecuteDiagnosticCommand = new DelegateCommand(() => extension.Value.NavigateToContent(), LockType.ResourceIntensive);
                    DiagnosticExtensions.Add(extensionItem);
                    AddBatteryAndNetwork(tempItem);
                    string loginfo = string.Format("[Diag] extension item added: {0}", extensionItem.Title);
                    _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
                }

                // Appends every current normal entry to the snapshot. On a plain refresh,
                // RefreshDetectedDiags clears and refills the snapshot after this call.
                foreach (Diagnostics item in _normalDiagnostics)
                {
                    _saveNormalDiagnostics.Add(item);
                }
            }
        }
        #endregion Methods

        /// <summary>
        /// Inserts an extension entry just before the first entry whose IsNeWDiag is false, or at
        /// the end when there is none. For [newA, newB, oldC], entry X lands at index 2, giving
        /// [newA, newB, X, oldC]. A second entry Y also lands at index 2, so extensions end up in
        /// reverse order of arrival. Nothing is inserted while _isSettingchanged is true.
        /// </summary>
        private void AddBatteryAndNetwork(Diagnostics tempItem)
        {
            int iIndexInsert = -1;
            for (int i = 0; i < _normalDiagnostics.Count; i++)
            {
                if (!_normalDiagnostics[i].IsNeWDiag)
                {
                    iIndexInsert = i;
                    break;
                }
            }
            if (iIndexInsert < 0)
            {
                iIndexInsert = _normalDiagnostics.Count;
            }

            if (!_isSettingchanged)
            {
                // Every extension entry gets the "ND" key, so selecting any of them through
                // ExecuteDiagAction reaches the "ND" case of StartDiags.
                tempItem.Parameters = "ND";
                tempItem.ImagePath = "advancedTool.png";
                _normalDiagnostics.Insert(iIndexInsert, tempItem);
            }
        }

        #region Private methods
        /// <summary>
        /// Logs each detected test kind and sets IsDiagsEnabled to true when the list has at least
        /// one entry. An empty list leaves that flag unchanged. CPUFD, HD_ADVANCE and ODD also turn
        /// on the advanced label.
        /// </summary>
        private void SetAvailableDiags()
        {
            string loginfo;
            for (int i = 0; i < _lstDetectedDiags.Count; i++)
            {
                switch (_lstDetectedDiags[i])
                {
                    case HWDiagName.BDROM:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "BDROM");
                        break;
                    case HWDiagName.CDROM:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "CDROM");
                        break;
                    case HWDiagName.CPU:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "CPU");
                        break;
                    case HWDiagName.CPUFD:
                        IsAdvDiagLabelEnabled = true;
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "CPUFD");
                        break;
                    case HWDiagName.DVDROM:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "DVDROM");
                        break;
                    case HWDiagName.HD:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "HD");
                        break;
                    case HWDiagName.HD_ADVANCE:
                        IsAdvDiagLabelEnabled = true;
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "HD_ADVANCE");
                        break;
                    case HWDiagName.LAN:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "LAN");
                        break;
                    case HWDiagName.Memory:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "MEMORY");
                        break;
                    case HWDiagName.Memory_stick:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "MEMORYSTICK");
                        break;
                    case HWDiagName.PCMCIA:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "PCMCIA");
                        break;
                    case HWDiagName.USB:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "USB");
                        break;
                    case HWDiagName.Video:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "VIDEO");
                        break;
                    case HWDiagName.ODD:
                        IsAdvDiagLabelEnabled = true;
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "ODD");
                        break;
                    case HWDiagName.MEDIAINFO:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "MEDIAINFO");
                        break;
                    case HWDiagName.SD:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "SD");
                        break;
                    case HWDiagName.SelfHeal:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "SelfHeal");
                        break;
                    default:
                        loginfo = string.Format("[Diag] Setting detected diag: {0}", "UNKNOWN");
                        break;
                }
                _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
                IsDiagsEnabled = true;
            }
        }

        /// <summary>
        /// Turns the advanced label on when the advanced list has entries; it never turns the label
        /// off.
        /// </summary>
        private void SetAvailableNewDiags()
        {
            string loginfo = string.Empty;
            
            if (_advancedDiagnostics != null && _advancedDiagnostics.Count != 0)
            {
                IsAdvDiagLabelEnabled = true;

            }
        }

        #endregion Private methods


        #region Command to start diagnostics
        /// <summary>
        /// Public method to start perticular diagnostics
        /// </summary>
        /// <param name="arg"></param>
        public void StartDiags(string arg)
        {
            // Refuses a start while another test is in progress, that is, while the finish event
            // has not yet re-enabled starting.
            if (!IsDiagsEnabled) return;
            string loginfo = string.Format("[Diag] Starting diag: {0}", arg);
            _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
            
            // Both flags are reset so a previous test's settings don't reach this test's finish
            // handler. HWDiagName.Count means no hardware test to run, so keys handled in place
            // skip the service call at the end.
            IsIgnoreTestResult = false;
            _isCPUFDTest = false;
            HWDiagName diag = HWDiagName.Count;

            switch (arg)
            {
                case "BATTERY":
                    MetricsController.LogItem("Diagnostic", "BATTERY", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_17a").ToString();
                    diag = HWDiagName.Battery;
                    // The finish handler shows no dialog for this test. The memory and media-info
                    // keys do the same.
                    IsIgnoreTestResult = true;
                    break;
                case "BDROM":
                    MetricsController.LogItem("Diagnostic", "BDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_8a").ToString();
                    diag = HWDiagName.BDROM;

                    // The prompt is modal, so the test starts only after the user closes it. CDROM
                    // and DVDROM do the same with their own prompts.
                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1c").ToString());
                    break;
                case "CDROM":
                    MetricsController.LogItem("Diagnostic", "CDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_6a").ToString();
                    diag = HWDiagName.CDROM;

                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1a").ToString());
                    break;
                case "CPU":
                    MetricsController.LogItem("Diagnostic", "CPU", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_1a").ToString();
                    diag = HWDiagName.CPU;
                    break;
                case "CPUFD":
                    MetricsController.LogItem("Diagnostic", "CPUFD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_16a").ToString();
                    diag = HWDiagName.CPUFD;
                    _isCPUFDTest = true;
                    break;
                case "DVDROM":
                    MetricsController.LogItem("Diagnostic", "DVDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_7a").ToString();
                    diag = HWDiagName.DVDROM;
                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1b").ToString());
                    break;
                case "HD":
                    MetricsController.LogItem("Diagnostic", "HD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_18a").ToString();
                    diag = HWDiagName.HD;
                    break;
                // The two disk tests go through RunHddTest, which makes its own UAC, license and
                // space checks. diag stays Count here, so no plugin state is saved for them.
                case "HD_ADVANCE_QUICK":
                    MetricsController.LogItem("Diagnostic", "HD_ADVANCE_QUICK", "Click");
                    RunHddTest(true);
                    break;
                case "HD_ADVANCE_EXTENSIVE":
                    MetricsController.LogItem("Diagnostic", "HD_ADVANCE_EXTENSIVE", "Click");
                    RunHddTest(false);
                    break;
                case "LAN":
                    MetricsController.LogItem("Diagnostic", "LAN", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_11a").ToString();
                    diag = HWDiagName.LAN;
                    break;
                case "MEMORY":
                    MetricsController.LogItem("Diagnostic", "MEMORY", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_2a").ToString();
                    diag = HWDiagName.Memory;
                    IsIgnoreTestResult = true;
                    break;
                case "MEMORYSTICK":
                    MetricsController.LogItem("Diagnostic", "MEMORYSTICK", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_9a").ToString();
                    diag = HWDiagName.Memory_stick;
                    break;
                case "PCMCIA":
                    MetricsController.LogItem("Diagnostic", "PCMCIA", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_12a").ToString();
                    diag = HWDiagName.PCMCIA;
                    break;
                case "USB":
                    MetricsController.LogItem("Diagnostic", "USB", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_10a").ToString();
                    diag = HWDiagName.USB;
                    break;
                case "VIDEO":
                    MetricsController.LogItem("Diagnostic", "VIDEO", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_5a").ToString();
                    diag = HWDiagName.Video;
                    _isVideoTest = true;
                    // The flag is added on first use and overwritten after that. The finish
                    // handler resets it when the test ends.
                    if (!AppCore.PropertyBag.ContainsKey("IsVideoTestActive"))
                    {
                        AppCore.PropertyBag.Add("IsVideoTestActive", true);
                    }
                    else
                    {
                        AppCore.PropertyBag["IsVideoTestActive"] = true;
                    }
                    break;
                case "ODD":
                    MetricsController.LogItem("Diagnostic", "ODD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_13a").ToString();
                    diag = HWDiagName.ODD;
                    break;
                case "SD":
                    MetricsController.LogItem("Diagnostic", "SD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_20a").ToString();
                    diag = HWDiagName.SD;
                    break;
                case "MEDIAINFO":
                    MetricsController.LogItem("Diagnostic", "MEDIAINFO", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_14a").ToString();
                    diag = HWDiagName.MEDIAINFO;
                    IsIgnoreTestResult = true;
                    break;
                case "SELFHEAL":
                    MetricsController.LogItem("Diagnostic", "SELFHEAL", "Click");
                    // Self-heal is refused with a notice when UAC is disabled. Otherwise the
                    // plugin state is saved, the panel leaves maximized mode and the request is
                    // published for another module to handle.
                    if (_userAccessControl.Value.IsUACDisabled())
                    {
                        string noticeTitle = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                        string Logo = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                        MessageBox.Show(noticeTitle, Logo);
                    }
                    else
                    {
                        _navigationManager.SaveCurrentPluginState();
                        _navigationManager.SetContentPanelSize(ShellState.NotMaximized);
                        PublishToSolve(_navigationManager);
                    }
                    break;
                case "ND":
                    // Navigates to the first extension whose plugin name is exactly
                    // "NetworkDiagnostics". If none matches, nothing happens.
                    Lazy<IPluginExtension, IPluginExtensionMetadata>[] extensions = _extensionManager.GetExtensions("AdvancedTools", "Diagnostics");
                    if (extensions.Length > 0)
                    {
                        foreach (Lazy<IPluginExtension, IPluginExtensionMetadata> item in extensions)
                        {
                            if (item.Metadata.PluginName.Equals("NetworkDiagnostics"))
                            {
                                item.Value.NavigateToContent();
                                break;
                            }
                        }
                    }
                    break;

                // Asks for confirmation first and runs the tool only when the user answers Yes.
                case "CalibrationTool":
                    MetricsController.LogItem("Diagnostic", "CALIBRATIONTOOL", "Click");
                    ShowDiagtoStartTool();
                    break;
                default:
                    break;
            }
            // Starting is blocked first, then the service runs the test, then the plugin state is
            // saved and the content panel leaves maximized mode. The finish handler restores that
            // state.
            if (diag != HWDiagName.Count)
            {
                IsDiagsEnabled = false;
                _HWDiagnostics.ExecuteHardwareDiagnosticTool(diag);
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(ShellState.NotMaximized);
            }
        }
        #endregion Command to start diagnostics

        /// <summary>
        /// Shows a Yes/Cancel task dialog owned by the main window. Yes runs the calibration tool
        /// with the "StartCalibrationTool" argument. Any exception, including one from the dialog
        /// itself, is swallowed.
        /// </summary>
        private void ShowDiagtoStartTool()
        {
            try
            {

                TaskDialogResult result = new TaskDialog()
                {
                    OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                    Cancelable = true,
                    StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.Cancel,
                    InstructionText = string.Empty,
                    Caption = "VAIO Care",
                    Icon = TaskDialogStandardIcon.None,
                    Text = _localizationService.GetLocalizedResource<string>(null, "08.10_Message_21c"),
                    StartupLocation = TaskDialogStartupLocation.CenterScreen,

                }.Show();

                if (result == TaskDialogResult.Yes)
                {
                    StartCalibrationTool("StartCalibrationTool");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs the calibration executable from the application base folder with the given
        /// argument, or with none when method is null or empty. Nothing runs when the file is
        /// missing. The external flag is set for the run and cleared after exit or on any
        /// exception.
        /// </summary>
        public void StartCalibrationTool(string method)
        {
            string argMethod = string.Empty;
            if (!string.IsNullOrEmpty(method))
            {
                argMethod = method;
            }

            try
            {
                // BaseDirectory normally ends with a path separator, so the file name is appended
                // directly.
                string strUserDetailsExe = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "BatteryCalibrationTool.exe";
                if (File.Exists(strUserDetailsExe))
                {
                    ExternalStatus.SetExternalFlag(true);
                    System.Diagnostics.Process strCalibrationProcess = new System.Diagnostics.Process();
                    strCalibrationProcess.StartInfo.FileName = strUserDetailsExe;
                    strCalibrationProcess.StartInfo.Arguments = argMethod;
                    strCalibrationProcess.StartInfo.CreateNoWindow = true;
                    strCalibrationProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    strCalibrationProcess.StartInfo.UseShellExecute = false;
                    strCalibrationProcess.StartInfo.RedirectStandardOutput = true;
                    strCalibrationProcess.Start();
                    StreamReader reader = strCalibrationProcess.StandardOutput;
                    // WaitForExit blocks the calling thread, so when this is reached from the
                    // command, the UI waits until the tool exits.
                    strCalibrationProcess.WaitForExit();
                    ExternalStatus.SetExternalFlag(false);
                }
            }
            catch (Exception)
            {
                ExternalStatus.SetExternalFlag(false);
            }
        }


        /// <summary>
        /// Runs a detected test entry directly through the service, using its Name as the test name
        /// in the finish message. Unlike the string overload, it leaves IsIgnoreTestResult
        /// unchanged.
        /// </summary>
        public void StartDiags(Diagnostics diag)
        {
            if (!IsDiagsEnabled) return;
            string loginfo = string.Format("[Diag] Starting diag: {0}", diag.Name);
            _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
            
            _isCPUFDTest = false;
            CurrentTestName = diag.Name;
            IsDiagsEnabled = false;
            _HWDiagnostics.ExecuteHardwareDiagnosticTool(diag);
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(ShellState.NotMaximized);
        }

        /// <summary>
        /// Publishes a self-heal request that carries the navigation manager, so the module
        /// handling it can work with this shell's navigation.
        /// </summary>
        public void PublishToSolve(WelbeLio.INavigationManager navigationManager)
        {
            SolveSelfHealXME e = new SolveSelfHealXME();
            e.NavigationManager = navigationManager;
            e.EventTarget = "-launchSefHeal";
            CrossModuleCommunication<SolveSelfHealXME>.Publish(e);
        }

        /// <summary>
        /// Dispatch point for list selections. Entries with IsNeWDiag false start through the
        /// string overload using their Parameters key; other entries start as objects. A null entry
        /// is ignored.
        /// </summary>
        public void ExecuteDiagAction(Diagnostics diag)
        {
            if (diag != null)
            {
                if (!diag.IsNeWDiag)
                {
                    StartDiags(diag.Parameters);
                }
                else
                {
                    StartDiags(diag);
                }

            }
        }

        /// <summary>
        /// Starts the disk test after three checks: UAC must be enabled, EulaViewModel.VerifyEula
        /// must return true, and the service must report enough space. A failed UAC or space check
        /// shows a notice; the space notice is the same message the finish handler uses for
        /// HDDSPACE_NOT_ENOUGH. On success, starting stays blocked until the disk-test finish
        /// event.
        /// </summary>
        public void RunHddTest(bool isShortTest)
        {
            string loginfo = string.Format("[Diag] Starting HDD diag (short?): {0}", isShortTest);
            _logger.Log(loginfo, WelbeLio.Logger.Category.Default, Priority.High);
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string noticeTitle = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string Logo = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                MessageBox.Show(noticeTitle, Logo);
                return;
            }

            EulaViewModel Eula = new EulaViewModel(EulaType.HardwareDiagForVSC, false);
            if (!Eula.VerifyEula(true))
                return;

            string loginfoName = isShortTest ? _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_3a").ToString() : _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_4a").ToString();

            // Space is checked before starting, so a shortage is reported here without running the
            // service at all.
            if (this._HWDiagnostics.IsEnoughSpace())
            {
                IsDiagsEnabled = false;
                this._HWDiagnostics.StartSeagateHDDDiag(isShortTest);
            }
            else
            {
                string message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1e").ToString();
                string loginfoss = string.Format("[Diag] seagate can not start: {0}", "HDDSPACE_NOT_ENOUGH");
                _logger.Log(loginfoss, WelbeLio.Logger.Category.Default, Priority.High);

                ShowMessage(message);
            }
        }

        /// <summary>
        /// Event for seageate to cancel the test
        /// ++Event handler for Cancel button in UI layer
        /// </summary>
        public void OnCancel(System.Object sender, System.EventArgs eventArgs)
        {
            // Only asks the service to abort. IsDiagsEnabled is restored when the finish event
            // reports CANCELED, with no dialog shown.
            _logger.Log("[Diag] Canceling HDD diag test", WelbeLio.Logger.Category.Default, Priority.High);
            this._HWDiagnostics.AbortSeagateDiagnostic();
        }


        /// <summary>
        /// Forwards the report number and target HTML path from the event object to the service.
        /// </summary>
        public void ExportHtmlReport(ExportReportXME exportReport)
        {
            _HWDiagnostics.ExportSeagateReportToHTML(exportReport.reportNumber, exportReport.htmlFilePath);
        }

    }
}
