/*
 * Runs the check steps of a one-click care pass and builds a drive-status description for a tool
 * entry. BeginOneClickCare either hands the request to the admin host through a proxy or, inside
 * the viewer or admin host, calls CheckSystemStatus once. The check steps each start their work on
 * a background thread and poll the shared _isAbort flag. When it is set they stop or abort that
 * thread, and meanwhile they move the shared _progressPercent and _currentCheckItem forward
 * through the progress bar. UpdateBatteryStatus decrypts a saved report, rebuilds its battery
 * sections and encrypts it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Windows;
using System.ComponentModel.Composition;

using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;

//VC PL APIs
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Metrics;
using WelbeLio.PubSub;
using WelbeLio.ConfigurationManager;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.StateManager;
using VU5Update;

//Utilities namespace
using MiteVel.Utilities.KeyUtilities;
using ZalsaLia;
using VAIOIntegrations.Tools;
using MiteVel.Utilities.VCUtilities;
using System.Xml.Serialization;

namespace OneClickCareBL
{
    public partial class OneClickCareBL : IOneClickCare
    {
        #region Private Functions

        /// <summary>
        /// Builds a localized description from the drive attributes of a report node and returns
        /// the icon status used to pick the status text. The result is the status line, then drive
        /// letter, total size, free space, and whichever entropy, misalignment and fragmentation
        /// lines could be parsed. The returned value comes from DeterminePremimumToolIcon, with the
        /// flag set by the entropy and fragmentation thresholds.
        /// </summary>
        private int GetProgramAcceleratorStrings(XmlNode node, out string tool_name, out string description)
        {
            double value, size;
            double fragmentationPercent = 0, entropyPercent = 0;
            int iconStatus = 0;

            tool_name = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_ToolName_6a"); //name

            // A missing attribute becomes an empty string, so the matching double.TryParse below
            // fails and that line is left out of the description rather than throwing.
            string driveLetter = (node.Attributes["volume_letter"] != null) ? node.Attributes["volume_letter"].Value : string.Empty;
            string freeSpaceStr = (node.Attributes["volume_free_space"] != null) ? node.Attributes["volume_free_space"].Value : string.Empty;
            string filesFragStr = (node.Attributes["fragmented_files_count"] != null) ? node.Attributes["fragmented_files_count"].Value : string.Empty;
            string filesFragBytesStr = (node.Attributes["fragmented_files_size"] != null) ? node.Attributes["fragmented_files_size"].Value : string.Empty;
            string fragmentationStr = (node.Attributes["fragmentation_pct"] != null) ? node.Attributes["fragmentation_pct"].Value : string.Empty;
            string misalignStr = (node.Attributes["misaligned_files_count"] != null) ? node.Attributes["misaligned_files_count"].Value : string.Empty;
            string misalignBytesStr = (node.Attributes["misaligned_files_size"] != null) ? node.Attributes["misaligned_files_size"].Value : string.Empty;
            string entropyStr = (node.Attributes["entropy_pct"] != null) ? (node.Attributes["entropy_pct"].Value) : (string.Empty);

            string driveInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveLetter_9");
            string entropyInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveEntropy_9c");
            string misalignInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveMisaligned_9d");
            string fragmentationInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveFragmentation_9e");
            string sizeInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveTotalSize_9a");
            string freeInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_driveFreeSpace_9b");
            string fragFilesInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.55_driveFragFiles_2f");

            // Total size and free space are read from the live drive named by volume_letter, not
            // from the node's attributes.
            DriveInfo drvInfo = new DriveInfo(driveLetter);
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(driveInfo + "\n", driveLetter);
            sb.AppendFormat(sizeInfo + "\n", drvInfo.TotalSize / GBYTES);
            // Free space as a fraction of total size, passed as the second format argument. For
            // example, 50 GB free of 200 GB gives 0.25. A zero TotalSize gives NaN here rather
            // than an exception, because both operands are doubles.
            double freeRatio = (double)drvInfo.TotalFreeSpace / (double)drvInfo.TotalSize;

            sb.AppendFormat(freeInfo + "\n", drvInfo.TotalFreeSpace / GBYTES, freeRatio);

            if (double.TryParse(entropyStr, out value))
            {
                // The attribute holds a percent, and the resource string gets a fraction: "12"
                // becomes 0.12. The raw percent is kept in entropyPercent for the icon threshold
                // below.
                sb.AppendFormat(entropyInfo + "\n", value / 100);
                entropyPercent = value;
            }

            if (double.TryParse(misalignStr, out value) && double.TryParse(misalignBytesStr, out size))
            {
                // Both counts must parse or the line is skipped. The byte size is divided by
                // 1024^3, which still fits in an int, and the division is floating point because
                // size is double: 2147483648 bytes gives 2.
                sb.Append(string.Format(misalignInfo + "\n", value, size / (1024 * 1024 * 1024)));
            }

            if (double.TryParse(fragmentationStr, out value))
            {
                sb.Append(string.Format(fragmentationInfo + "\n", value / 100));
                fragmentationPercent = value;
            }

            if (double.TryParse(filesFragStr, out value) && double.TryParse(filesFragBytesStr, out size))
            {
                // Appended without a trailing newline because it is the last possible line of the
                // description.
                sb.Append(string.Format(fragFilesInfo, value, size / (1024 * 1024 * 1024)));
            }
            string statusStr = string.Empty;

            // Either threshold alone is enough, and both compare raw percents. Entropy 12 with
            // fragmentation 5 passes true. Entropy 10 with fragmentation 8 passes false, since the
            // comparisons are strict. A value that failed to parse stays 0 and never triggers.
            iconStatus = ((entropyPercent > 10) || (fragmentationPercent > 8)) ? DeterminePremimumToolIcon(true) : DeterminePremimumToolIcon(false);
            // determine the status text
            VAIOIntegrations.Tools.IoloLicenseStatus licenseStatus = GetIoloLicenseStatus();
            // With a valid license only the recommended state gets its own text, and every other
            // icon status shares one text.
            if (licenseStatus == IoloLicenseStatus.VALID)
            {
                if (iconStatus == (int)IconStatus.iconStateRecommended)
                {
                    statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7g");
                }
                else
                {
                    statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7f");
                }
            }
            else
            {
                // A null IoloCommon falls into the else branch just like a tool that can run. Icon
                // statuses not listed in either switch leave statusStr empty, so the description
                // then starts with a bare newline.
                if (IoloCommon != null && !IoloCommon.CanIoloRun)
                {
                    switch (iconStatus)
                    {
                        case (int)IconStatus.iconStateUpgrade:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7a");
                            break;

                        case (int)IconStatus.iconStateRecommended:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7b");
                            break;

                        case (int)IconStatus.iconStateBadgeOffline:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7a");
                            break;
                    }
                }
                else
                {
                    switch (iconStatus)
                    {
                        case (int)IconStatus.iconStateUpgrade:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7d");
                            break;

                        case (int)IconStatus.iconStateRecommended:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7e");
                            break;

                        case (int)IconStatus.iconStateBadgeOffline:
                            statusStr = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.50_Status_7d");
                            break;
                    }
                }
            }

            description = statusStr + "\n" + sb.ToString();
            return iconStatus;
        }

        /// <summary>
        /// Clears the fix state once a scan completes. After an abort the fields keep their values,
        /// so they still show what was running when the user cancelled.
        /// </summary>
        public void ioloCheck_IoloScanFinishEvent(string result)
        {
            if (_isAbort == false)
            {
                _ioloFixType = FixType.None;
                _ioloFixFlg = false;
                _ioloCheckIndex = 0;
                _diskdefragIssueNum = 0;
            }
        }

        private int GetDriveCount()
        {
            // Counts only fixed drives that report ready, so a fixed drive that cannot be read yet
            // is not counted.
            return DriveInfo.GetDrives().Count(drive => drive.DriveType == DriveType.Fixed && drive.IsReady);
        }

        /// <summary>
        /// Runs one scan pass with a new scanner object and handlers attached for this call only.
        /// The caller is blocked until the scan thread ends or an abort is seen. On abort,
        /// StopScanning is requested and the loop exits without waiting for the thread to finish.
        /// The try block only covers starting the thread and polling, so exceptions thrown inside
        /// the scan thread are not caught here.
        /// </summary>
        private void IoloChecks(FixType type, bool fixFlg, ZalsaLia.ZalsaLiaTypes checkItemsValue)
        {
            string publisher = string.Empty;

            if (_isAbort == false)
            {
                publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                MetricsController.LogItem("Performance", publisher, "IoloTuneup", null);

                // Held in fields while the scan runs. ioloCheck_IoloScanFinishEvent resets them to
                // None and false when the scan ends without an abort.
                _ioloFixType = type;
                _ioloFixFlg = fixFlg;

                var iolo = new ZalsaLia.ZalsaLia();
                iolo.IoloProgressEvent += new ZalsaLia.ZalsaLia.IoloProgressEventHandle(ioloCheck_IoloProgressEvent);
                iolo.IoloScanFinishEvent += new ZalsaLia.ZalsaLia.IoloScanFinishEventHandle(ioloCheck_IoloScanFinishEvent);
                iolo.IoloStatusEvent += new ZalsaLia.ZalsaLia.IoloStatusEventHandle(ioloCheck_IoloStatusEvent);

                try
                {
                    // Marked background so a scan still running does not keep the process alive on
                    // exit.
                    Thread iolothread = new Thread(() => iolo.BeginIoloScanning(fixFlg, checkItemsValue)) { IsBackground = true };
                    iolothread.Start();
                    while (iolothread.IsAlive)
                    {
                        if (_isAbort)
                        {
                            iolo.StopScanning();
                            break;
                        }
                        _commonFunc.Sleep(5);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log("IoloCheck exception:" + ex.Message, WelbeLio.Logger.Category.Debug, WelbeLio.Logger.Priority.High);
                }
            }
        }       

        /// <summary>
        /// Runs the battery module's check on a background thread while the progress bar shows the
        /// battery text. Progress then moves to 75 when a fix follows or 90 for a check only. The
        /// battery state is exported only if nothing was aborted along the way.
        /// </summary>
        private void BatteryCheck(FixType type, bool fixFlg)
        {
            string checkTitle = string.Empty;

            if (_isAbort == false)
            {
                string publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                MetricsController.LogItem("Performance", publisher, "BatteryCheck", null);

                var battery = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                checkTitle = _localize.GetLocalizedResource<String>(CURRENT_BLNAME, "5.22_Heading_1a");
                _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_8");
                SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                // The short sleeps give the progress bar time to show each text before the next
                // step replaces it.
                _commonFunc.Sleep(1);

                // Battery Health information start
                Thread batteryThread = new Thread(() => battery.BatteryModule("Check")) { IsBackground = true };
                batteryThread.Start();
                while (batteryThread.IsAlive)
                {
                    if (_isAbort)
                    {
                        // The module call has no stop method here, so the thread itself is aborted
                        // and the cancel text replaces the battery text.
                        batteryThread.Abort();
                        _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "5.20_Text_4");
                        SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                        break;
                    }
                    _commonFunc.Sleep(1);
                }

                if (_isAbort == false)
                {
                    _commonFunc.Sleep(1);

                    // A fix run leaves room for later fix steps, so progress stops lower: a fix
                    // type gives 75, and FixType.None gives 90.
                    if (type != FixType.None)
                    {
                        _progressPercent = 75;
                    }
                    else
                    {
                        _progressPercent = 90;
                    }
                    _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_9");
                    SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);

                    _commonFunc.Sleep(1);
                }

                if (_isAbort == false)
                {
                    // Checked again because _isAbort can be set by another thread during the
                    // sleeps above.
                    _repOption.ExportBatteryState();
                }
            }
        }

        /// <summary>
        /// Asks for recommended fixes only when _commonFunc.GetHWDHistory returned entries. In both
        /// branches progress ends at 90 for a fix run or 95 for a check only.
        /// </summary>
        private void VHDAnalysis(FixType type, bool fixFlg)
        {
            string checkTitle = string.Empty;

            if (_isAbort == false)
            {
                string publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                MetricsController.LogItem("Performance", publisher, "VHDAnalysis", null);

                //VHD collection start

                var vhdResult = new Dictionary<string, string>();
                vhdResult = _commonFunc.GetHWDHistory();
                checkTitle = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");

                // With no history the else branch only moves the percent. It redraws the bar with
                // whatever _currentCheckItem the previous step left.
                if (vhdResult.Count > 0)
                {
                    _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_10");
                    SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                    _commonFunc.Sleep(1);

                    Thread vhdThread = new Thread(() => _commonFunc.GetRecommendedFixes()) { IsBackground = true };
                    vhdThread.Start();
                    while (vhdThread.IsAlive)
                    {
                        if (_isAbort)
                        {
                            // As in BatteryCheck, the call cannot be stopped cooperatively, so the
                            // thread is aborted and the cancel text is shown.
                            vhdThread.Abort();
                            _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "5.20_Text_4");
                            SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                            break;
                        }
                        _commonFunc.Sleep(1);
                    }

                    if (_isAbort == false)
                    {
                        if (type != FixType.None)
                        {
                            _progressPercent = 90;
                        }
                        else
                        {
                            _progressPercent = 95;
                        }
                        _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_12");
                        SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                        _commonFunc.Sleep(1);
                    }
                }

                else
                {
                    if (type != FixType.None)
                    {
                        _progressPercent = 90;
                    }
                    else
                    {
                        _progressPercent = 95;
                    }
                    SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);
                }
            }
        }

        /// <summary>
        /// Final step of the pass. It either runs the performance monitor or records in the
        /// temporary report that the monitor is off. Either way progress is set to
        /// PerformanceRange. When a fix type is given it then closes the progress bar, resets
        /// progress to 0 and shows a completion toast. GC.Collect runs at the end whether or not
        /// the step was skipped or aborted.
        /// </summary>
        private void PerfMonitorCheck(FixType type, bool fixFlg)
        {
            string checkTitle = string.Empty;

            if (_isAbort == false)
            {
                String notificationTitle = string.Empty;
                checkTitle = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");

                // The setting is read fresh from the configuration manager on every call, so a
                // change takes effect on the next pass.
                var configManager = new OCCConfigSettingMgr();
                OneClickCareAPI.OCCConfigSettings settings = configManager.GetConfigSetting();

                //If Intel Monitor is selected
                if (settings.EnablePerfMonitor)
                {
                    string publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                    MetricsController.LogItem("Performance", publisher, "IntelMonitor", null);

                    _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_13");
                    SetProcessPercentAndText(_progressPercent, checkTitle, _currentCheckItem);

                    Thread monitorThread = new Thread(() => PerfMonitorRunProgram()) { IsBackground = true };
                    monitorThread.Start();
                    while (monitorThread.IsAlive)
                    {
                        if (_isAbort)
                        {
                            _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "5.20_Text_4");
                            // The progress bar's cancel handler is called before the thread is
                            // aborted, while the UI is still being driven by this step.
                            _occProcessBar.OnCancel(null, null);
                            monitorThread.Abort();
                            break;
                        }
                        _commonFunc.Sleep(1);
                    }

                    // Set after the loop whether it ended normally or by abort, so the abort text
                    // assigned above is overwritten.
                    _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_14");
                    _progressPercent = PerformanceRange;
                }
                else
                {
                    // _rootReportXML is repointed to a new empty Performance element under the
                    // temporary report. An empty TurnOn child is added beneath it.
                    _rootReportXML = _tempReportXML.NewChild("Performance", String.Empty);
                    XMLWrapper tempXML = _rootReportXML.NewChild("TurnOn", String.Empty);
                    _progressPercent = PerformanceRange;
                }

                // Only runs that carry a fix type close the progress bar here. With FixType.None
                // the bar is left open for the caller.
                if (type != FixType.None)
                {
                    _occProcessBar.EndProgressBar();
                    _progressPercent = 0;
                    try
                    {
                        notificationTitle = string.Empty;   // reset message text
                        // fixFlg chooses between the two completion texts, one for a fix-all run
                        // and one for a check.
                        if (fixFlg)
                        {
                            notificationTitle = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_5");
                        }
                        else
                        {
                            notificationTitle = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Text_5");
                        }

                        // No tray reset or toast after an abort or when no notification service is
                        // present. Failures while notifying are swallowed so they cannot escape
                        // the check.
                        if (!_isAbort && _notification != null)
                        {
                            _notification.SetSystemTrayIconAsync(SystemStateIcon.Idle);
                            var trayTooltip = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.3.3_Heading_2");

                            _notification.SetSystemTrayTooltipAsync(trayTooltip);
                            _notification.NotifyUserAsync(
                                false,
                                notificationTitle,
                                "-performance",                 // Displaying the "Details" button
                                NotificationType.Information,
                                ToastDuration.Long
                            );
                        }
                    }
                    catch
                    {
                    }
                }
            }
            GC.Collect();
        }
        #endregion

        /// <summary>
        /// Every step reports progress through this one call, so the bar always receives the
        /// percent, heading and item text together.
        /// </summary>
        private void SetProcessPercentAndText(int percent, string checkTitle, string checkItem)
        {
            _occProcessBar.IncreaseProgress(percent, checkTitle, checkItem);
        }

        #region IOneClickCare Members

        /// <summary>
        /// Returns true unless an exception occurs or the remote call returns false. When the OCC
        /// lock is held nothing runs and true is still returned. If tryOpenHost fails, nothing is
        /// done and the result stays true.
        /// </summary>
        public bool BeginOneClickCare(FixType type, CheckType check)
        {
            bool result = true;

            try
            {
                if (!AppCore.StateManager.IsLocked(LockType.OCC))
                {
                    // Outside the viewer process and the admin service the check is handed to the
                    // admin service over WCF; inside them the check runs locally.
                    if (AppCore.HostProcess != VCHostProcess.VCViewer && AppCore.HostProcess != VCHostProcess.VCAdmin)
                    {
                        // Registered before the host is contacted, so a cancel failure reported
                        // during the remote run can reset the tray and release the lock on the UI
                        // thread.
                        CrossModuleCommunication<FailedCancelingProgressCommandXme>.Subscribe(
                            StopCheckingWhenFailedToCancelProgress, DispatchThread.UIThread);

                        // If the admin service cannot be opened, no check runs. The tray is
                        // returned to idle and the UI is told the operation ended at 0 percent, so
                        // it does not wait for progress.
                        bool isHostRunning = VCCommonFunc.Instance.OpenVCAdminServic();

                        if (isHostRunning)
                        {
                            var oneClickCareProxy = new global::OneClickCareBL.Wcf.OneClickCareProxy();
                            if (tryOpenHost(ref oneClickCareProxy))
                            {
                                MetricsController.LogItem("One click Care", "CheckStatus", "Begin");
                                result = oneClickCareProxy.BeginOneClickCare(type, check);
                                // The proxy is closed only after the remote BeginOneClickCare
                                // returns, so this call blocks for the remote part of the work.
                                oneClickCareProxy.Close();
                            }
                        }
                        else
                        {
                            //GUI2508089: Balloon notification is not removed 
                            if (_notification != null)
                            {
                                _notification.SetSystemTrayIconAsync(SystemStateIcon.Idle);
                                var trayTooltip = _localize.GetLocalizedResource<String>(CURRENT_BLNAME, "01.3.3_Heading_2");
                                _notification.SetSystemTrayTooltipAsync(trayTooltip);
                            }

                            // The main window tells its page through its data service.
                            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                            {
                                var vcPL = AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>();
                                vcPL.NotifyPLUpdateUI(0, OCCOperation.End, type);
                            }
                            else
                            {
                                NotifyPLUpdateUI(0, OCCOperation.End, type);
                            }
                        }
                    }
                    else
                    {
                        // While _doOccCheck is true, further requests return true without starting
                        // a second check.
                        if (this._doOccCheck == false)
                        {
                            this._doOccCheck = true; // GUI2157213 : Avoid multiple incoming requests from background and attached processes.
                            CheckSystemStatus(type, check);
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including one from the proxy, is reported only as false, and its
                // details are dropped.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Acts only on the FAILED_TO_CANCEL_PROGRESS target. It returns the tray to idle, notifies
        /// the UI at 0 percent, and releases the OCC lock if it is held, so a later
        /// BeginOneClickCare is not refused.
        /// </summary>
        private void StopCheckingWhenFailedToCancelProgress(FailedCancelingProgressCommandXme commandXME)
        {
            if (commandXME != null && !String.IsNullOrEmpty(commandXME.EventTarget) && commandXME.EventTarget.Equals("FAILED_TO_CANCEL_PROGRESS"))
            {
                if (_notification != null)
                {
                    _notification.SetSystemTrayIconAsync(SystemStateIcon.Idle);
                    var trayTooltip = _localize.GetLocalizedResource<String>(CURRENT_BLNAME, "01.3.3_Heading_2");
                    _notification.SetSystemTrayTooltipAsync(trayTooltip);
                }

                //GUI2500950: Balloon notification remains behind
                NotifyPLUpdateUI(0, OCCOperation.Begin, FixType.None);

                if (AppCore.StateManager.IsLocked(LockType.OCC))
                {
                    AppCore.StateManager.ReleaseLock(LockType.OCC);
                }
            }
        }

        #endregion

        /// <summary>
        /// Rewrites the battery and BCF sections of an encrypted report file in place, using fresh
        /// battery module output.
        /// </summary>
        private void UpdateBatteryStatus(string lastReportName)
        {
            var battery = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            // The cast uses as, so a result that is not a List<string> reaches the report builders
            // as null.
            var batteryStatus = battery.BatteryModule("Check") as List<string>;
            // Modify xml
            var newXML = new XMLWrapper();
            var lastReportXml = new XMLWrapper();
            string encryptOutput = string.Empty; // Decrypt last report
            // The report is stored encrypted, so it has to be decrypted into a string before
            // LoadXml can parse it.
            Aes.DecryptFileToString(lastReportName, ref encryptOutput);
            lastReportXml.LoadXml(encryptOutput);
            _repOption.ConstructBatteryReport(ref newXML, ref lastReportXml, batteryStatus);
            _repOption.ConstructBCFReport(ref newXML, ref lastReportXml, batteryStatus);
            // xml , battery health information
            lastReportXml.SaveXmlForUpdate(lastReportName);
            Aes.EncryptFile(lastReportName, lastReportName);
        }
    }
}
