using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;

using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.StateManager;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using VAIOIntegrations.Tools;
using OneClickCareBL.IoloWcf;

namespace OneClickCareBL
{
    /// <summary>
    /// The state of the one-click care run: its services, the report being built, the check items
    /// and the run (CheckSystemStatus) that the other parts of this class take their steps from.
    /// One shared instance a process (the plug-in export).
    /// </summary>
    [Export(typeof(IOneClickCare))]
    [Export(typeof(OneClickCareBL))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OneClickCareBL
    {
        #region Constants

        public const string CURRENT_BLNAME = "OneClickCare";
        private const string PUBLISHER_FIXALL = "FixAll";
        private const string PUBLISHER_FIXITEMS = "FixItems";
        // The product's common strings (logo caption, low-space message) are the host's own.
        private const string TOOL_HEAD = "";
        private const string _dialogCommon = "";
        private const string Undetermined = "Undetermined";
        private const string REGISTRYVALUE_LASTDISKDEFRAG = "LastDiskDefrag";
        private const string REGISTRYVALUE_LASTREGISTRYDEFRAG = "LastRegistryDefrag";
        private const string REGISTRYVALUE_LASTONECLICKRUN = "LastOneClickRun";

        // Progress runs to PerformanceRange percent; the report's sort indexes of the security and
        // system setting checks start at their ranges (410.., 510..).
        private const int PerformanceRange = 100;
        private const int SecurityRange = 400;
        private const int SystemSettingRange = 500;
        private const double GBYTES = 1024 * 1024 * 1024;
        private const int PERF_NUM = 9;

        #endregion

        #region Fields

        private ILocalizationService _localize;
        private ILogger _logger;
        private INotification _notification;
        private IHighPrivilegeCommonFunc _highCommonFunc;
        private CommonFunction _commonFunc = new CommonFunction();
        private OCCProgressBar _occProcessBar = new OCCProgressBar();
        private ReportOperation _repOption = new ReportOperation();
        private IoloProxy _proxy;
        private IoloProxy _proxyUndo;

        private XMLWrapper _rootReportXML = new XMLWrapper();
        private XMLWrapper _tempReportXML = new XMLWrapper();

        private ObservableCollection<OCCItem> _performanceChecks;
        private ObservableCollection<OCCItem> _systemSettingChecks;
        private ObservableCollection<OCCItem> _securityChecks;

        private string _theNewestReportName = string.Empty;
        private bool _isAbort;
        private bool _doOccCheck;
        private bool _ioloFixFlg;
        private bool fixFlg;
        private bool m2;
        private FixType _ioloFixType = FixType.None;

        private int _progressPercent;
        private int _ioloCheckIndex;
        private int _diskdefragIssueNum;
        private int _driveNum;
        private int _systemSettingCheckIndex;
        // The result a tune-up item gets when it has something to offer but nothing is wrong.
        private int _informationMark = CheckResultCode.NOTMONITORED;
        private int m_rt, m_ct, m_hotfix, m_ecFix;

        private string _currentCheckItem = string.Empty;
        private string titleDes = string.Empty;
        private string _LocalizeDir;
        private string _currentCultureName;
        private string _langPath;

        // The Windows Security Center items (WindowsSecurityCenter ids) and the progress text of
        // each: the item's name.
        private int[] _SecurityItem = { WindowsSecurityCenter.FIREWALL, WindowsSecurityCenter.ANTIVIRUS, WindowsSecurityCenter.ANTISPYWARE };
        private string[] _SecurityItemCheckID = { SecurityItems.FIREWALL, SecurityItems.ANTIVIRUS, SecurityItems.ANTISPYWARE };
        private int[] _SystemSettingItem = { WindowsSecurityCenter.AUTOUPDATE, WindowsSecurityCenter.INTERNETSETTINGS, WindowsSecurityCenter.USERACCOUNTCONTROL, WindowsSecurityCenter.RESTOREPOINT };
        private string[] _SystemSettingItemCheckID = { SystemSettingsItems.WINDOWSAUTOMATICUPDATESETTINGS, SystemSettingsItems.INTERNETSECURITYSETTINGS, SystemSettingsItems.USERACCOUNTCONTROLSETTINGS, SystemSettingsItems.WINDOWSRESTOREPOINT };

        // The third-party repairs: the report ids before them, the ones that run, and the room one
        // record takes in the report.
        private string[] _ReportID = new string[0];
        private uint[] _efficientFixs = new uint[0];
        private ulong _fileSize = 1024;
        private IEnumerable<uint> _thirdRepairs = new uint[0];

        private OCCReport _occReport = new OCCReport();

        #endregion

        public OneClickCareBL()
        {
            _localize = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
            _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            ILocalizationSupport support = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            if (support != null)
            {
                _currentCultureName = support.GetCurrentCultureName();
                _langPath = support.GetLangPath();
                _LocalizeDir = _langPath;
            }
        }

        /// <summary>
        /// The newest report as GetOCCReport last read it.
        /// </summary>
        public OCCReport OccReport
        {
            get { return _occReport; }
            set { _occReport = value; }
        }

        /// <summary>
        /// The tune-up tool engine of this machine.
        /// </summary>
        public IoloCommon IoloCommon
        {
            get { return new IoloCommon(); }
        }

        #region The check run

        /// <summary>
        /// Runs the checks the type asks for and writes them as a new report: the security and
        /// system setting items, the tune-up scan, battery and hardware diagnostics, then the
        /// performance report. Battery (the scheduled -autocheck) runs the battery check alone.
        /// The run goes on a thread of its own and holds LockType.OCC until it ends.
        /// </summary>
        private void CheckSystemStatus(FixType type, CheckType check)
        {
            if (!AppCore.StateManager.RequestLock(this, LockType.OCC))
            {
                _doOccCheck = false;
                return;
            }

            new Thread(() =>
            {
                try
                {
                    RunChecks(type, check);
                }
                catch (Exception ex)
                {
                    _logger.Log("CheckSystemStatus exception:" + ex, Category.Exception, Priority.High);
                }
                finally
                {
                    AppCore.StateManager.ReleaseLock(LockType.OCC);
                    _doOccCheck = false;
                }
            }) { IsBackground = true }.Start();
        }

        private void RunChecks(FixType type, CheckType check)
        {
            _isAbort = false;
            fixFlg = false;
            _progressPercent = 0;
            bool batteryOnly = type == FixType.Battery;
            titleDes = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");
            MetricsController.LogItem("One click Care", "CheckStatus", check.ToString(), type.ToString());

            AnimateSystemTrayIcons(SystemStateIcon.FixInProgress, "14.01_TaskbarToolTip_9");
            _occProcessBar.StartProgressBar(this, titleDes);
            NotifyPLUpdateUI(0, OCCOperation.Started, type);

            // The new report: the machine (VC node), then the check records added under it.
            _tempReportXML = new XMLWrapper();
            _repOption.CreateXML(ref _rootReportXML, ref _tempReportXML, DateTime.Now);
            XMLWrapper vc = _rootReportXML;

            if (!batteryOnly)
            {
                WindowsSecurityCenter wsc = new WindowsSecurityCenter();
                int totalItem = _SecurityItem.Length + _SystemSettingItem.Length;
                int checkResult = 0;
                RunSecurityChecks(FixType.Custom, false, titleDes, wsc, totalItem, ref checkResult);
                _rootReportXML = vc;
                RunSystemSettingChecks(FixType.Custom, false, titleDes, wsc, totalItem);
                _rootReportXML = vc;

                _driveNum = GetDriveCount();
                IoloChecks(FixType.Custom, false, ZalsaLia.ZalsaLiaTypes.DD | ZalsaLia.ZalsaLiaTypes.DC | ZalsaLia.ZalsaLiaTypes.RP);
                _rootReportXML = vc;
            }

            BatteryCheck(type, false);
            Dictionary<string, string> vhdResult = new Dictionary<string, string>();
            if (!batteryOnly)
            {
                VHDAnalysis(type, false);
                vhdResult = _commonFunc.GetHWDHistory();
            }

            if (_isAbort)
            {
                _occProcessBar.EndProgressBar();
                RestoreSystemTrayIcon();
                NotifyPLUpdateUI(0, OCCOperation.End, type);
                return;
            }

            int saveResult = _repOption.SaveXML(ref _tempReportXML);

            // The newest report is this run's from here: the later steps add to it and save it.
            if (saveResult > 0)
            {
                _theNewestReportName = "Report" + saveResult.ToString().PadLeft(5, '0') + ".xml";
                if (vhdResult.Count > 0)
                {
                    CompareResultGetVHDReport(vhdResult);
                }
                if (!batteryOnly)
                {
                    PerfMonitorCheck(type, false);
                }
                BatchFetchBMReports();
                string runTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                if (AuditMode.InAudit())
                {
                    _lastOCCRunTime = runTime;
                }
                else
                {
                    VCCommonFunc.SetRegistryValue(REGISTRYVALUE_LASTONECLICKRUN, runTime);
                }
            }

            _occProcessBar.EndProgressBar();
            RestoreSystemTrayIcon();
            NotifyUpdateHistory(saveResult);
            NotifyPLUpdateUI(saveResult, OCCOperation.Finished, type);
            MetricsController.LogItem("One click Care", "CheckStatus", "End", saveResult.ToString());
        }

        /// <summary>
        /// Fix all of the management console: the items before the security update (the system
        /// settings), then the ones after it (the security items), each retried through the page.
        /// </summary>
        private void CheckFixAll(FixType type)
        {
            if (!AppCore.StateManager.RequestLock(this, LockType.FixInProgress))
            {
                return;
            }
            try
            {
                FixAll_AfterBCs(type == FixType.BeforeSecurityUpdate ? FixType.SystemSettings : FixType.Security);
            }
            finally
            {
                AppCore.StateManager.ReleaseLock(LockType.FixInProgress);
            }
        }

        private void SecurityWSCCheck(FixType type, bool fixFlg)
        {
            int checkResult = 0;
            titleDes = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");
            RunSecurityChecks(type, fixFlg, titleDes, new WindowsSecurityCenter(), _SecurityItem.Length, ref checkResult);
        }

        private void SystemSettingWSCCheck(FixType type, bool fixFlg)
        {
            titleDes = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");
            RunSystemSettingChecks(type, fixFlg, titleDes, new WindowsSecurityCenter(), _SystemSettingItem.Length);
        }

        /// <summary>
        /// After a fix: the tray shows whether Windows Security Center still reports a problem.
        /// </summary>
        private void CheckForSecurityCenterState(bool hasIssue)
        {
            AnimateSystemTrayIcons(hasIssue ? SystemStateIcon.OCC_Security : SystemStateIcon.Normal, "01.3.3_Heading_2");
        }

        private void CheckSecurity(bool fixFlg)
        {
            SecurityWSCCheck(FixType.Normal, fixFlg);
        }

        private void CheckUASetting(bool fixFlg)
        {
            SystemSettingWSCCheck(FixType.Normal, fixFlg);
        }

        /// <summary>
        /// Windows Update's record: the automatic update setting as Windows Security Center has it.
        /// </summary>
        private void GetWindowsUpdateReport(FixType type)
        {
            WindowsSecurityCenter wsc = new WindowsSecurityCenter();
            string name = string.Empty, description = string.Empty, command = string.Empty, arg = string.Empty;
            int result = wsc.GetWSCForNormal(WindowsSecurityCenter.AUTOUPDATE, ref name, ref description, ref command, ref arg);
            CheckReportField reportField = new CheckReportField { HelpTopic = wsc.GetWSCKey(WindowsSecurityCenter.AUTOUPDATE), TaskId = name, TaskName = name, Description = description, Link = command, LinkArgs = arg, Result = result.ToString() };
            UpdateRecord_Click(reportField, false, -1);
        }

        /// <summary>
        /// The certificate check (SHA-1 signed updates) has no item on this platform's security
        /// center: it keeps the record the report has.
        /// </summary>
        private void Check_SHA1()
        {
        }

        private void AddRecord_Click(XMLWrapper vc, string name, string task, string description, string result, string link, string arg, int sortIndex)
        {
            _repOption.AddRecord_Click(vc, name, task, description, result, link, arg, sortIndex);
        }

        /// <summary>
        /// The main window asks the one-click care service of the administrator host.
        /// </summary>
        private void VC_IPC_RunCoCheckIndividual()
        {
            if (VCCommonFunc.Instance.OpenVCAdminServic())
            {
                var proxy = new global::OneClickCareBL.Wcf.OneClickCareProxy();
                if (tryOpenHost(ref proxy))
                {
                    proxy.BeginOneClickCare(FixType.Custom, CheckType.None);
                    proxy.Close();
                }
            }
        }

        /// <summary>
        /// A run that resumes after a restart: the machine must not sleep or hibernate meanwhile.
        /// </summary>
        private void TimeToPowerBIWORunOnseResume()
        {
            _commonFunc.DisableStandbyHibernate(true);
        }

        private void VC_IPC_TimeToPowerBIWORunOnseResume()
        {
            VC_IPC_RunCoCheckIndividual();
        }

        /// <summary>
        /// The performance report of the monitor plug-in, added to this run's report.
        /// </summary>
        private void PerfMonitorRunProgram()
        {
            GetVAIOUMSReport(FixType.Normal);
        }

        #endregion

        #region Tune-up scan results

        private void ioloCheck_IoloProgressEvent(int percent)
        {
            _progressPercent = percent * PerformanceRange / 100;
            SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
        }

        /// <summary>
        /// One tool's analysis report of the scan becomes a check record of the report being built.
        /// </summary>
        private void ioloCheck_IoloStatusEvent(string result)
        {
            if (_isAbort || string.IsNullOrEmpty(result))
            {
                return;
            }
            _ioloCheckIndex++;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(result);
            XmlNode node = doc.SelectSingleNode("analysis_report/summary");
            if (node == null || node.Attributes["tool_id"] == null)
            {
                return;
            }

            int anomaly = 0;
            string figure = string.Empty;
            string title = string.Empty;
            string description = string.Empty;
            int iconStatus = (int)IconStatus.iconStateNormal;
            switch (node.Attributes["tool_id"].Value)
            {
                case "4":
                    anomaly = 1;
                    try
                    {
                        iconStatus = GetProgramAcceleratorStrings(node, out title, out description);
                    }
                    catch (Exception)
                    {
                        // The drive's details cannot be read (off Windows the drives have no
                        // letters): the record counts the fragmented files, as the recheck's does.
                        title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_diskdefrag");
                        figure = node.Attributes["fragmented_files_count"] != null ? node.Attributes["fragmented_files_count"].Value : "0";
                    }
                    break;
                case "3":
                    anomaly = 2;
                    title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_diskclean");
                    figure = node.Attributes["total_files"] != null ? node.Attributes["total_files"].Value : "0";
                    break;
                case "2":
                    anomaly = 4;
                    title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_regdefrag");
                    figure = node.Attributes["fragmentation_pct"] != null ? node.Attributes["fragmentation_pct"].Value : "0";
                    break;
                default:
                    return;
            }
            int issues;
            int.TryParse(figure, out issues);
            if (anomaly != 1 || string.IsNullOrEmpty(description))
            {
                description = title + ": " + figure + " " + _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloitems_des");
                iconStatus = DeterminePremimumToolIcon(issues > PerformanceRange);
            }
            int resultCode = iconStatus == (int)IconStatus.iconStateRecommended ? _informationMark : CheckResultCode.GOOD;
            string key = _commonFunc.GetAusKey(anomaly);
            // One record a tool: the disk defragmenter reports once a drive, the last one is kept.
            if (_rootReportXML.SearchForAttribute2(null, "check", "HelpTopic", key))
            {
                _rootReportXML.ClearCurrentChild();
            }
            _repOption.AddRecord_Click(_rootReportXML, key, title, description, resultCode.ToString(), "Auslogics", anomaly.ToString(), PerformanceRange + 10 * _ioloCheckIndex);
        }

        private int DeterminePremimumToolIcon(bool needsAttention)
        {
            return needsAttention ? (int)IconStatus.iconStateRecommended : (int)IconStatus.iconStateNormal;
        }

        /// <summary>
        /// The tool engine comes with the product: its licence is the product's.
        /// </summary>
        private IoloLicenseStatus GetIoloLicenseStatus()
        {
            return IoloCommon.CanIoloRun ? IoloLicenseStatus.VALID : IoloLicenseStatus.NOTAVAILABLE;
        }

        #endregion

        #region The presentation and the tray

        /// <summary>
        /// Tells the one-click care page that a step ended: in the main window directly, from any
        /// other host through the main window's data service.
        /// </summary>
        public void NotifyPLUpdateUI(int checkResult, OCCOperation operation, FixType type)
        {
            try
            {
                if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                {
                    new OneClickCareCallBack().UpdateFixAllResult(checkResult, operation, type);
                }
                else
                {
                    IOneClickCareVCContract page = AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>();
                    if (page != null)
                    {
                        page.NotifyPLUpdateUI(checkResult, operation, type);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log("NotifyPLUpdateUI: " + ex.Message, Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// A fix that failed: the page offers to retry it (FixAllCheckRetry); from another host the
        /// main window's data service asks its page.
        /// </summary>
        public void ShowRetryDialog(int testResult, CheckReportField reportField, bool lastCheck)
        {
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                CheckRetryEventHandler retry = FixAllCheckRetry;
                if (retry != null)
                {
                    retry(testResult, reportField, lastCheck);
                }
            }
            else
            {
                IOneClickCareVCContract page = AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>();
                if (page != null)
                {
                    page.ShowRetryDialog(testResult, reportField, lastCheck);
                }
            }
        }

        /// <summary>
        /// A new report was saved: the history page reloads.
        /// </summary>
        public void NotifyUpdateHistory(int saveRepResult)
        {
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                new OneClickCareCallBack().NotifyUpdateHistory(saveRepResult);
            }
            else if (saveRepResult > 0)
            {
                IOneClickCareVCContract page = AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>();
                if (page != null)
                {
                    page.RefreshHistory(saveRepResult);
                }
            }
        }

        private void AnimateSystemTrayIcons(SystemStateIcon icon, string key)
        {
            if (_notification != null)
            {
                _notification.SetSystemTrayIconAsync(icon);
                _notification.SetSystemTrayTooltipAsync(_localize.GetLocalizedResource<string>(CURRENT_BLNAME, key));
            }
        }

        private void RestoreSystemTrayIcon()
        {
            AnimateSystemTrayIcons(SystemStateIcon.Idle, "01.3.3_Heading_2");
        }

        #endregion
    }

    /// <summary>
    /// The tune-up tool's state on the disk tool's tile.
    /// </summary>
    public enum IconStatus
    {
        iconStateNormal,
        iconStateRecommended,
        iconStateUpgrade,
        iconStateBadgeOffline
    }
}
