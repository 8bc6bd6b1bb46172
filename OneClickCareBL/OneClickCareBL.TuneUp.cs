/*
 * Runs the one-click tune-up flow and turns per-tool scan reports into check records for the UI.
 * BeginSystemTuneup takes the FixInProgress lock, connects a WCF proxy, trims the requested tool
 * flags against the state of Windows defrag, asks the user to confirm and starts the clean.
 * RecheckDisk runs a scan whose status events reach Recheck_IoloStatusEvent, which parses each XML
 * summary into a CheckReportField before the full report is pulled and the UI refreshed. These
 * calls share _proxy, _isAbort, the running counters _ioloCheckIndex, _driveNum and
 * _diskdefragIssueNum, and the check lists handed to the report. Helpers show task dialogs,
 * publish history commands to other modules, read the installed version, and pick a validated
 * contacts file for the battery landing-page decision.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Resources;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using Microsoft.WindowsAPICodePack.Dialogs;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using WelbeLio.StateManager;

namespace OneClickCareBL
{
    public partial class OneClickCareBL : IOneClickCare
    {
        /// <summary>
        /// Static, so every instance shares one value; it starts empty.
        /// </summary>
        public static string _lastOCCRunTime = string.Empty;

        #region Notified by System Component


        /// <summary>
        /// Aync call, if you want to get response, please implement IOneClickCareSC/OCCScallback.
        /// </summary>
        /// <param name="options">option which specify the item need to be checked in IOLO.
        /// if it's 0, all the items will be checked</param>
        /// <param name="publisher">for non-VC user, a flag to indicate that OCC is started by non-VC user</param>
        public void BeginSystemTuneup(int options, string publisher)
        {
            // Any exception in the flow ends in the catch below, which restores power settings,
            // frees the lock and refreshes the UI, the same cleanup as the non-started path.
            try
            {
                // If the FixInProgress lock cannot be taken, the method does nothing at all: no
                // dialog, no proxy and no UI notification.
                if (AppCore.StateManager.RequestLock(this, LockType.FixInProgress))
                {
                    // Screen saver and standby stay off while the proxy is prepared and the clean
                    // is started. Every exit path turns them back on.
                    _commonFunc.DisableScreenSaver(true);
                    _commonFunc.DisableStandbyHibernate(true);

                    bool bInit = VCCommonFunc.Instance.OpenVCAdminServic();
                    string cpc_wait = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.22_Process_4");

                    // The callback object receives duplex messages from the service, and the
                    // InstanceContext wraps it so the proxy can route those calls back into this
                    // class.
                    IoloCallBack callback = new IoloCallBack(this);
                    InstanceContext site = new InstanceContext(callback);
                    _proxy = new IoloWcf.IoloProxy(site);
                    bool bAbort = false;

                    // Both conditions must hold before any tool selection happens. If the admin
                    // service did not open, or the WCF channel never becomes ready, control falls
                    // through with bAbort false and the cleanup path runs.
                    if (bInit && IoloWcf.IoloProxy.WaitForWcf(ref _proxy, site))
                    {
                        ///Pre System Tuneup: begin
                        ZalsaLia.ZalsaLiaTypes ScanItem = 0;
                        // options 0 means the user chose everything. The effective flags then come
                        // from the saved tune-up settings instead of the caller.
                        int options2 = 0;
                        TuneupConfigSettingManager tuneupCfgManager;
                        if (options == 0)
                        {
                            tuneupCfgManager = AppCore.ApplicationService.GetInstanceOf<TuneupConfigSettingManager>();
                            options2 = tuneupCfgManager.GetSystemTuneupOptions();
                            // The saved options are an int bit mask cast straight to the tool
                            // flags, so each bit selects one tool.
                            ScanItem = (ZalsaLia.ZalsaLiaTypes)options2;
                            //v142579: beginning
                            //Remove item RecycleBinClean
                            ScanItem &= ~ZalsaLia.ZalsaLiaTypes.RecycleBinClean;
                            //v142579: ending

                            if (ScanItem.HasFlag(ZalsaLia.ZalsaLiaTypes.DiskDefrag))
                            {
                                //check and disable defrag before deepclean
                                // step 1: check windef is running
                                bool WinDefRun=_proxy.IsWindowDfgRunning();
                                //step 2: check and disable windows defrag, make sure windef is not running
                                //the priority is: step1>step2
                                //v146348 beginning: 
                                if (WinDefRun)
                                {
                                    //popup dialog to user, windows defrag is running, try al;l again latter
                                    string msg = _localize.GetLocalizedResource<string>(CURRENT_BLNAME,"5.28_WinDefragIsRunning");
                                    this.ShowStandardTaskDialog(msg, TaskDialogStandardButtons.Ok);

                                    // Only disk defrag is removed; the other selected tools still
                                    // run. If disk defrag was the only flag, ScanItem becomes 0
                                    // and no confirmation or clean follows.
                                    ScanItem &= ~(ZalsaLia.ZalsaLiaTypes.DiskDefrag);

                                }
                                else
                                {
                                    // Windows defrag is not running, but if it is enabled it is
                                    // turned off before the tune-up runs its own defrag. The user
                                    // is told first, with the saved-options wording.
                                    bool status = _proxy.GetWinDefragStatus();
                                    if (status)
                                    {
                                        //display Disable Windows Defragmenter Dilaog
                                        //add a notification to let user input administrator password
                                        string message = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.28_sddComment");
                                        this.ShowStandardTaskDialog(message, TaskDialogStandardButtons.Ok);

                                        //disable windows defrag
                                        _proxy.ToggleWinDefrag(false);
                                    }
                                }
                                //v146348: end
                            }
                        }
                        else
                        {
                            //v146348 beginning: 
                            bool WinDefRun=_proxy.IsWindowDfgRunning();
                            // The caller's flags; a running Windows defrag drops only disk defrag
                            // from them, as on the saved-options path.
                            ScanItem = (ZalsaLia.ZalsaLiaTypes)options;
                            // Unlike the saved-options path, this check runs whether or not the
                            // caller asked for disk defrag, so the dialog can appear even when
                            // disk defrag is not in options.
                            if (WinDefRun)
                            {
                                //popup dialog to user, windows defrag is running, try al;l again latter
                                string msg = _localize.GetLocalizedResource<string>(CURRENT_BLNAME,"5.28_WinDefragIsRunning");
                                this.ShowStandardTaskDialog(msg, TaskDialogStandardButtons.Ok);

                                ScanItem &= ~(ZalsaLia.ZalsaLiaTypes.DiskDefrag);

                            }
                            else
                            {
                                // Same enable-then-disable step as above, but with the
                                // 5.28_disableWinDefrag message instead of 5.28_sddComment.
                                bool status = _proxy.GetWinDefragStatus();
                                if (status)
                                {
                                    //display Disable Windows Defragmenter Dilaog
                                    //add a notification to let user input administrator password
                                    string message = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.28_disableWinDefrag");
                                    this.ShowStandardTaskDialog(message, TaskDialogStandardButtons.Ok);

                                    //disable windows defrag
                                    _proxy.ToggleWinDefrag(false);
                                }
                            }
                            //v146348 end
                        }
                        ///Pre System Tuneup: end

                        //show dialog to user, check whether to continue or not
                        if (ScanItem != 0)
                        {
                            // The confirmation text depends on how the flags were chosen.
                            // Caller-given options get the hardware-cleanup message, and "all"
                            // gets 5.03_Message_1b, looked up with an empty module name.
                            string message = this._localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.28_HardwareCleanup");
                            //V169830 If selected all
                            if (0 == options)
                            {
                                message = _localize.GetLocalizedResource<string>("", "5.03_Message_1b");
                            }
                            // Yes / No task dialog. Any answer other than Yes, including closing
                            // it, leaves bAbort false, so the lock is released and the UI is told
                            // the check ended.
                            TaskDialogResult resultDlg = ShowStandardTaskDialog(message,
                                TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No);
                            if (resultDlg == TaskDialogResult.Yes)
                            {
                                // StartClean hands the flags and publisher to the service, and the
                                // proxy is then aborted right away. bAbort marks the clean as
                                // started, so the lock is not released here and the tray shows
                                // fix-in-progress.
                                _proxy.StartClean(ScanItem, publisher);
                                _proxy.Abort();
                                bAbort = true;
                                _commonFunc.DisableScreenSaver(false);
                                _commonFunc.DisableStandbyHibernate(false);
                            }
                        }
                    }

                    // Reached when nothing was started: service unavailable, no flags left, or the
                    // user declined.
                    if (bAbort == false)
                    {
                        _commonFunc.DisableScreenSaver(false);
                        _commonFunc.DisableStandbyHibernate(false);

                        // The lock is checked before release, so reaching this point without
                        // holding it does not call ReleaseLock.
                        if (AppCore.StateManager.IsLocked(LockType.FixInProgress)) AppCore.StateManager.ReleaseLock(LockType.FixInProgress);

                        NotifyPLUpdateUI(0, OCCOperation.DoOccCheck, FixType.IoloSystemSearch);
                    }
                    else
                    {
                        // After a started clean, the tray icon animates with the fix-in-progress
                        // tooltip. The FixInProgress lock is still held at this point.
                        AnimateSystemTrayIcons(SystemStateIcon.FixInProgress, "14.01_TaskbarToolTip_9"); 
                    }
                }
            }
            catch
            {
                // Cleanup matches the not-started path, so a failure anywhere above leaves power
                // settings restored and the lock free.
                _commonFunc.DisableScreenSaver(false);
                _commonFunc.DisableStandbyHibernate(false);

                if (AppCore.StateManager.IsLocked(LockType.FixInProgress)) AppCore.StateManager.ReleaseLock(LockType.FixInProgress);

                NotifyPLUpdateUI(0, OCCOperation.DoOccCheck, FixType.IoloSystemSearch);
            }
        }

        /// <summary>
        /// Cancel the async call of Systemtuneup
        /// </summary>
        public void CancelSystemTuneup()
        {
        }
        #endregion

        #region Iolo callbacks

        /// <summary>
        /// The callback function for doCheck
        /// </summary>
        /// <param name="progress"></param>
        public void OnProgressCallBack(int progress)
        {
        }

        /// <summary>
        /// This and the next three callbacks are empty, so tool-start, status, scan-finish and
        /// progress notifications from the service cause no action in this class.
        /// </summary>
        public void OnToolStartCallBack(string tool,bool IsScan)
        {
        }

        public void OnStatusCallBack(string status)
        {
        }

        public void OnScanFinishCallBack(string result)
        {
        }

        /// <summary>
        /// Runs a scan of the given tools and, unless the run was aborted, publishes the collected
        /// report and resets the tray.
        /// </summary>
        public void RecheckDisk(ZalsaLia.ZalsaLiaTypes recheckItem, ZalsaLia.ZalsaLia recheck)
        {
            // Removing before adding keeps exactly one subscription, so calling RecheckDisk again
            // on the same object does not make each status report be handled twice.
            recheck.IoloStatusEvent -= Recheck_IoloStatusEvent;
            recheck.IoloStatusEvent += Recheck_IoloStatusEvent;
            // The report step below runs after RunScan returns, so it relies on the status events
            // for this scan having already filled the check lists.
            recheck.RunScan(recheckItem);

            System.Threading.Thread.Sleep(1);

            // _isAbort gates both the report and the tray reset. An aborted run leaves the tray as
            // it was.
            if (_isAbort == false)
            {
                //Also task the result of checking
                if (AppCore.HostProcess == VCHostProcess.VCBackground)
                {
                    // In the background host the report is parsed and the UI notified through the
                    // IOneClickCareVCContract service. In other hosts this instance does both
                    // itself, with the same three check lists.
                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ParseOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI(0, OCCOperation.DoLastCheck, FixType.IoloSystemSearch);
                }
                else
                {
                    
                    GetOCCReport (_performanceChecks, _systemSettingChecks, _securityChecks);
                    NotifyPLUpdateUI(0, OCCOperation.DoLastCheck, FixType.IoloSystemSearch);
                }
                if (this._notification != null)
                {
                    // Tray updates are skipped when no notification service is set.
                    this._notification.SetSystemTrayIconAsync(SystemStateIcon.Normal);
                    string tooltip10 = this._localize.GetLocalizedResource<string>(OneClickCareBL.CURRENT_BLNAME, "01.3.3_Heading_2");
                    this._notification.SetSystemTrayTooltipAsync(tooltip10);
                }
            }
        }

        private void Recheck_IoloScanFinishEvent(string result)
        {

        }

        /// <summary>
        /// Handles one tool's XML status report and turns it into a CheckReportField. tool_id picks
        /// the tool, iAnomalyNum codes it (1 disk defrag, 2 disk clean, 4 registry defrag), and
        /// iResutln carries the result shown.
        /// </summary>
        private void Recheck_IoloStatusEvent(string result)
        {
            if (_isAbort == false)
            {
                // The index is bumped for every event while not aborted, even when result is empty
                // and no record is made.
                _ioloCheckIndex++;

                XmlDocument doc = new XmlDocument();

                // A null resolver stops the parser from fetching external entities or DTDs named
                // in the report.
                doc.XmlResolver = null;

                if (string.IsNullOrEmpty(result) == false)
                {
                    // Malformed XML throws here, and this handler does not catch it.
                    doc.LoadXml(result);

                    string toolid = string.Empty;
                    string title = string.Empty;
                    string description = string.Empty;
                    string strReportFigures = string.Empty;
                    string strSummaryDes = string.Empty;
                    int iAnomalyNum = 0;
                    int loadHealthAnomalyNum = 0;
                    int iResutln = 0;


                    var itemNode = doc.SelectSingleNode("analysis_report/summary");
                    // The returned flag sets isMoreThan30Days. When it is false, descriptions use
                    // the problems wording and results may be raised above 0. When true, results
                    // for these tools are forced to 0 below.
                    bool isMoreThan30Days = VCCommonFunc.Instance.IsRunInThirtyDays();

                    if (itemNode != null)
                    {
                        // A missing summary node or tool_id attribute leaves toolid empty, which
                        // falls to the default case: iAnomalyNum 0 and an empty title and
                        // description. A record is still sent with Result "0".
                        toolid = itemNode.Attributes["tool_id"] != null ? itemNode.Attributes["tool_id"].Value : string.Empty;
                        bool isSamllestIssueNum = false;

                        if (!isMoreThan30Days)
                        {
                            isSamllestIssueNum = true;
                            //fix issues
                            strSummaryDes = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloproblems_des");
                        }
                        else
                        {
                            //no issues
                            strSummaryDes = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloitems_des");
                        }
                        switch (toolid)
                        {

                            case "4":
                                // Each disk-defrag report counts down _driveNum and adds its
                                // fragmented-file count to _diskdefragIssueNum. The description
                                // shows the running total, so two drives reporting 10 and 5 files
                                // give 15 on the second record.
                                _driveNum--;
                                iAnomalyNum = 1;
                                title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_diskdefrag");
                                strReportFigures = itemNode.Attributes["fragmented_files_count"] != null ? itemNode.Attributes["fragmented_files_count"].Value : string.Empty;
                                // A missing or non-numeric attribute leaves loadHealthAnomalyNum
                                // at 0.
                                int.TryParse(strReportFigures, out loadHealthAnomalyNum);
                                this._diskdefragIssueNum += loadHealthAnomalyNum;
                                if (isSamllestIssueNum)
                                {
                                    // With the problems wording, the localized string is used as a
                                    // format with the count as {0}. Otherwise the count is put
                                    // before the summary text.
                                    description = title + ": " + string.Format(_localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloproblems_des"), this._diskdefragIssueNum.ToString());
                                    isSamllestIssueNum = false;
                                }
                                else
                                {
                                    description = title + ": " + this._diskdefragIssueNum.ToString() + " " + strSummaryDes;
                                }
                                break;
                            case "3":
                                iAnomalyNum = 2;
                                title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_diskclean");
                                // Disk clean shows the raw total_files text, and its parsed value
                                // drives the result grading below.
                                strReportFigures = itemNode.Attributes["total_files"] != null ? itemNode.Attributes["total_files"].Value : string.Empty;
                                int.TryParse(strReportFigures, out loadHealthAnomalyNum);
                                if (isSamllestIssueNum)
                                {
                                    description = title + ": " + string.Format(_localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloproblems_des"), strReportFigures);
                                    isSamllestIssueNum = false;
                                }
                                else
                                {
                                    description = title + ": " + strReportFigures + " " + strSummaryDes;
                                }
                                break;
                            case "2":
                                iAnomalyNum = 4;
                                title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_regdefrag");
                                // fragmentation_pct is shown as given. Its parsed value only
                                // decides whether the result is raised to _informationMark.
                                strReportFigures = itemNode.Attributes["fragmentation_pct"] != null ? itemNode.Attributes["fragmentation_pct"].Value : string.Empty;
                                int.TryParse(strReportFigures, out loadHealthAnomalyNum);
                                if (isSamllestIssueNum)
                                {
                                    description = title + ": " + string.Format(_localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloproblems_des"), strReportFigures);
                                    isSamllestIssueNum = false;
                                }
                                else
                                {
                                    description = title + ": " + strReportFigures + " " + strSummaryDes;
                                }
                                break;
                            default:
                                break;
                        }

                    }

                    //two cases no action and Information cases needed modify description. 
                    if (2 == iAnomalyNum)
                    {
                        // Disk-clean grading: forced to 0 when isMoreThan30Days. Otherwise, taking
                        // PerformanceRange as 100, 80 files gives 0, 150 gives _informationMark,
                        // and 250 gives 1.
                        if (isMoreThan30Days)
                        { 
                            iResutln=0;
                        }
                        else
                        {
                            if (loadHealthAnomalyNum <= PerformanceRange)
                            {
                                iResutln = 0;
                            }
                            else if (loadHealthAnomalyNum > PerformanceRange && loadHealthAnomalyNum <= PerformanceRange * 2) 
                            {
                                iResutln = _informationMark;
                            }
                            else
                            {
                                iResutln = 1;
                            }
                        }
                        if(iResutln==0)
                        {
                            // A result of 0 replaces whatever description was built with the
                            // no-action text.
                            description = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloNoAction_des");
                        }
                    }
                    //no action
                    if ((1 == iAnomalyNum || 4 == iAnomalyNum))
                    {
                        // Disk defrag and registry defrag never get result 1. The result is 0 when
                        // isMoreThan30Days, otherwise _informationMark if any count was parsed,
                        // else 0.
                        if (isMoreThan30Days)
                        {
                            iResutln = 0;
                            description = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloNoAction_des");
                        }
                        else
                        {
                            // A zero count leaves iResutln at 0 but keeps the figure-based
                            // description.
                            if (0 != loadHealthAnomalyNum)
                            {
                                iResutln = _informationMark;
                            }
                            string strValue = string.Empty;
                            string strLastDefrag = string.Empty;
                            //add day check when result is OK
                            if (1 == iAnomalyNum)
                            {
                                // The last run time is read from the registry so the description
                                // can note an overdue defrag.
                                strValue = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_LASTDISKDEFRAG);
                                strLastDefrag = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloDiskDrag_last");
                            }
                            else if (4 == iAnomalyNum)
                            {
                                strValue = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_LASTREGISTRYDEFRAG);
                                strLastDefrag = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.27_ioloRegDrag_last");
                            }

                            if (!string.IsNullOrEmpty(strValue))
                            {
                                try
                                {
                                    // The stored value is parsed with en-US rules whatever the
                                    // machine culture. A bad value throws and is swallowed below,
                                    // leaving the description unchanged.
                                    DateTime lastDefrag = System.Convert.ToDateTime(strValue, new System.Globalization.CultureInfo("en-US"));
                                    // Overdue means 90 or more days since the last disk defrag, or
                                    // 29 or more days since the last registry defrag. For example,
                                    // a disk defrag 100 days ago qualifies, and a registry defrag
                                    // 20 days ago does not.
                                    if (((lastDefrag.AddDays(90) <= DateTime.Now) && (1 == iAnomalyNum)) || ((lastDefrag.AddDays(29) <= DateTime.Now) && (4 == iAnomalyNum)))
                                    {
                                        if (!string.IsNullOrEmpty(description))
                                        {
                                            description = description.TrimEnd();

                                            // One trailing ASCII or full-width period is removed
                                            // so the appended note reads as one sentence. For
                                            // example, "Disk: 3 issues." becomes "Disk: 3 issues:
                                            // " followed by the last-defrag text.
                                            if (description.EndsWith(".") || description.EndsWith("。"))
                                            {
                                                description = description.Substring(0, description.Length - 1);
                                            }

                                            description = description + ": " + strLastDefrag;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // HelpTopic and LinkArgs both come from iAnomalyNum, so the front end
                    // identifies the tool by that code. TaskId reuses the localized title.
                    CheckReportField reporterRecord = new CheckReportField()
                    {
                        HelpTopic = _commonFunc.GetAusKey(iAnomalyNum),
                        TaskId = title, //the title is setting by front. 
                        TaskName = title,
                        Description = description,
                        Link = "Auslogics",
                        LinkArgs = iAnomalyNum.ToString(),
                        Result = iResutln.ToString(),
                    };
                    


                    // As in RecheckDisk, the background host routes the record through the
                    // contract service, and other hosts add it locally. The same arguments are
                    // used in both.
                    if (AppCore.HostProcess == VCHostProcess.VCBackground)
                    {
                        //Add un-Executed CheckType
                        AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().UpdateRecord_Click(reporterRecord, true, -1);
                    }
                    else
                    {
                        UpdateRecord_Click(reporterRecord, true, -1);
                    }
                }

            }
        }

        private void Recheck_IoloProgressEvent(int percent)
        {
        }


        public void OnCleanFinishCallBack(string result)
        {
        }


        /// <summary>
        /// Call back function when the tool support support the array response for backup script
        /// </summary>
        public void OnRescueFinishCallBack(int ID)
        {
            // Publishes a "-historydelete" command with work type "3" and the finished ID for
            // other modules to handle. The undo proxy is then dropped if its channel is still
            // open.
            string workType = 3.ToString();
            string[] parameters = { "-historydelete", workType, ID.ToString() };
            var commandLineParamesXME = new CommandLineParametersXME() { CommandLineParameters = parameters };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(commandLineParamesXME);

            // Only an Opened channel is aborted and cleared. In any other state _proxyUndo is left
            // as it is.
            if (_proxyUndo != null && _proxyUndo.State == CommunicationState.Opened)
            {
                _proxyUndo.Abort();
                _proxyUndo = null;
            }
        }

        #endregion

        #region Private functions

        /// <summary>Checks whether the installed major version is older than 8.</summary>
        private bool CurrentVCVer()
        {
            // Reads the first line of Version.txt and takes the text before the first dot as the
            // major version. For example, "7.5.2" gives 7, so the result is true. A missing file,
            // an unreadable line or a non-numeric part gives false.
            bool returnValue = false;
            string installVCVerFile = System.IO.Path.Combine(VCPathManager.VCProgramFilesPath, "Version.txt");

            try
            {
                if (!string.IsNullOrEmpty(installVCVerFile) && System.IO.File.Exists(installVCVerFile))
                {
                    FileStream fs    = new FileStream(installVCVerFile, FileMode.Open, FileAccess.Read);
                    StreamReader sr  = new StreamReader(fs);
                    string line      = sr.ReadLine();
                    int iVC7MajorVer = int.Parse(line.Split('.')[0]);

                    if (iVC7MajorVer < 8)
                    {
                        returnValue = true;
                    }
                }
            }
            catch
            { }
            
            return returnValue;
        }

        /// <summary>For using Microsoft.WindowsAPICodePack.Dialogs in Dot Net Framework 4.0 </summary>
        private TaskDialogResult ShowStandardTaskDialog(string message
            , TaskDialogStandardButtons buttons = TaskDialogStandardButtons.Ok)
        {
            // The dialog is owned by the application's main window and centered on it, so
            // Application.Current.MainWindow must exist on the calling thread. Show blocks until a
            // button is chosen and returns which one.
            var dialog = new TaskDialog
            {
                OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                Cancelable = true,
                StandardButtons = buttons,
                InstructionText = string.Empty,
                Caption = "PELVOVAN Care",
                Icon = TaskDialogStandardIcon.Information,
                Text = message,
                StartupLocation = TaskDialogStartupLocation.CenterOwner
            };

            return dialog.Show();
        }

        /// <summary>
        /// Sums the Capacity property, in bytes, of every Win32_PhysicalMemory instance. For
        /// example, two 8 GiB modules give 17179869184.
        /// </summary>
        private double GetTotalSystemMemory()
        {
            ObjectQuery wmiQuery = new ObjectQuery("select * from Win32_PhysicalMemory");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
            ManagementObjectCollection vals = searcher.Get();

            return vals.Cast<ManagementObject>().Sum(val => Convert.ToDouble(val.GetPropertyValue("Capacity")));
        }

        //Set this property ui triggerrequery of historY version number
        private void PublishInstalledUpdate()
        {
            // Publishes "-historychanged" with work type "0" to other modules through the
            // cross-module channel.
            string workType = 0.ToString();
            string[] paraArray = { "-historychanged", workType };
            var paras = new CommandLineParametersXME() { CommandLineParameters = paraArray };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(paras); 
        }

        /// <summary>
        /// The result is false when the log file is missing. RsocExternal is only consulted when no
        /// RsocInternal child is found under RSOC, and the chosen node must report at least one
        /// child.
        /// </summary>
        public bool IsBattLogDataExist()
        {
            bool isExist = false;

            if (System.IO.File.Exists(VCPathManager.RSOCLogFile))
            {
                MiteVel.Utilities.KeyUtilities.XMLWrapper xmlFile = new MiteVel.Utilities.KeyUtilities.XMLWrapper();
                xmlFile.LoadXmlFile(VCPathManager.RSOCLogFile);
                if (xmlFile.FindChild2("RSOC"))//"RSOC" Rsociso
                {
                    if (xmlFile.FindChild2("RsocInternal"))//"RsocInternal"
                    {
                        if (xmlFile.NumChildren > 0)
                            isExist = true;
                    }
                    else if (xmlFile.FindChild2("RsocExternal"))//"RsocExternal"
                    {
                        if (xmlFile.NumChildren > 0)
                            isExist = true;
                    }
                }
            }
            else
            {
                isExist = false;
            }

            return isExist;
        }

        #region Battery
        /// <summary>
        /// Returns the contacts file path for a language path, falling back in order to the region
        /// default and then the default language. The first file that passes validation against the
        /// contacts XSD is used.
        /// </summary>
        private string GetContactPath(string path)
        {
            string contactPath = string.Empty;
            try
            {
                contactPath = BuildContactPath(path);

                //to use Xsd schema validation
                var validation = new XsdValidation(contactPath, VCPathManager.ContactsXSDFilePath);
                // If schema validation fails, the current region's default language is tried next,
                // then the default language. The result is empty when even the last file
                // does not validate.
                if (!validation.Result)
                {
                    contactPath = BuildContactPath(VCCommonFunc.Instance.CurRegionDefLangPath);
                    validation = new XsdValidation(contactPath, VCPathManager.ContactsXSDFilePath);
                    if (!validation.Result)
                    {
                        contactPath = BuildContactPath(VCCommonFunc.Instance.DefaultLangPath);
                        validation = new XsdValidation(contactPath, VCPathManager.ContactsXSDFilePath);
                    }
                }
                if (!validation.Result)
                {
                    contactPath = string.Empty;
                }
            }
            catch (Exception e)
            {
            }

            return contactPath;
        }

        /// <summary>Builds the Contacts.xml path for a language path without validating it.</summary>
        private string BuildContactPath(string path)
        {
            string langRegionPath = string.Empty;

            // Everything from the last "langregion" on, matched case-insensitively, becomes the
            // subfolder. For example, a path ending in "\\LangRegion\\en-US" yields
            // Contact\\LangRegion\\en-US\\Contacts.xml under the program data folder. If the
            // marker is absent, the subfolder part is empty.
            int s = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (s != -1)
            {
                langRegionPath = path.Substring(s);
            }

            StringBuilder contactFile = new StringBuilder(VCPathManager.VCProgramDataPath);
            contactFile.Append("Contact\\");
            contactFile.Append(langRegionPath);
            contactFile.Append("\\Contacts.xml");

            return contactFile.ToString();
        }

        /// <summary>
        /// Returns the BatterySection element of the validated contacts file. It returns null when
        /// no file validates, the element is absent, or loading throws. As above, external
        /// resources are not resolved while loading.
        /// </summary>
        private XmlNode LoadLandingPageNode()
        {
            XmlNode node = null;
            try
            {
                VCCommonFunc commFunc = VCCommonFunc.Instance;
                string contactPath = GetContactPath(commFunc.LanguagePath);
                if (!string.IsNullOrEmpty(contactPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(contactPath);

                    node = doc.DocumentElement.SelectSingleNode("BatterySection");
                }
            }
            catch
            {
            }
            return node;
        }

        /// <summary>
        /// True only when the BatterySection node decrypts, yields a non-empty UrlValue, and
        /// supports the category matching the battery result.
        /// </summary>
        private bool IsShowBattFixthisIssue(CheckResult battRes)
        {
            bool isShow = false;
            XmlNode IssueNode = LoadLandingPageNode();

            if (null != IssueNode)
            {
                AnalyzeLandingPageNode analyzeNode = new AnalyzeLandingPageNode();

                // The node is passed by ref, so decryption may replace IssueNode, and the later
                // lookups read the decrypted node.
                if (analyzeNode.DecryptLandingPageNode(ref IssueNode))
                {
                    string Url = analyzeNode.GetLandingPageURL(IssueNode, "UrlValue");
                    string issueType = string.Empty;

                    if (!string.IsNullOrEmpty(Url))
                    {
                        // Dead maps to Batt1 and Alarm maps to Batt2 (the results the report
                        // gives). Any other result leaves issueType empty, and that is still
                        // passed to IsSupportCategory.
                        if (battRes == CheckResult.Dead) issueType = "Batt1"; else if (battRes == CheckResult.Alarm) issueType = "Batt2";
                        {
                            if (analyzeNode.IsSupportCategory(IssueNode, issueType))
                                isShow = true;
                        }
                    }
                }
            }
            return isShow;
        }

        #endregion
        #endregion
    }
}
