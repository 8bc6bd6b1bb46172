/*
 * Runs the care tool's check passes and writes their results into shared report state. A check
 * pass first gates on free disk space, hands the whole pass to VC_IPC_RunCoCheckIndividual when
 * hosted in NorlaLia, and otherwise runs Windows Update, UAC and third-party repair items before
 * the security checks, updating progress through SetProcessPercentAndText. The security and
 * system-setting loops query a WindowsSecurityCenter per item id, add or update report records,
 * log metrics and, in fix mode, raise retry dialogs. Other members run a ZalsaLia scan or clean,
 * rebuild Performance, VHD and battery sections in _tempReportXML and save them encrypted, copy a
 * received report into the observable collections, and wrap FixAll with tray-icon animation. The
 * _isAbort flag is polled between steps, and _progressPercent, _currentCheckItem and the report
 * XML fields are shared by all of them. A WCF callback class forwards fix-all completion to the
 * presentation layer and announces history changes.
 */
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.Metrics;
using System.ServiceModel;
using WelbeLio.HighPrivilegeCommonFunc;
using ZalsaLia;
using WelbeLio.PubSub;
using WelbeLio.APIs;
using System.Collections.ObjectModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.ComponentModel.Composition;

namespace OneClickCareBL
{
    public partial class OneClickCareBL : IOneClickCare
    {
        /// <summary>
        /// Check pass whose disk-space need is sized by _efficientFixs, which is also the divisor
        /// for per-item progress; it does not call Check_SHA1, unlike RunCoCheckIndividual.
        /// </summary>
        private void RunCoCheckIndividualleEC()
        {
            m2 = true;
            int percentBase = 0;
            WindowsSecurityCenter wsc = new WindowsSecurityCenter();

            fixFlg = false;
            _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "5.22_Heading_1a");
            SetProcessPercentAndText(0, titleDes, _currentCheckItem);
            // Required space in KB, e.g. 20 fixes with a _fileSize of 51200 give 20 * 51200 / 1024
            // = 1000, shown in the dialog as "1000KB".
            ulong spaceRequire = (ulong)_efficientFixs.Length * _fileSize / 1024;
            // The space test runs only when AppCore.IsCheckDiskSpace is set; on failure the method
            // returns in every host, but the error dialog is built only in the BE host.
            if (AppCore.IsCheckDiskSpace)
            {
                if (!_highCommonFunc.CheckFreeDiskSpace(spaceRequire))
                {
                    if (AppCore.HostProcess == VCHostProcess.BE)
                    {
                        try
                        {
                            // The dialog is created inside the lambda passed to ShowMessage; any
                            // exception from this is swallowed so the early return below still
                            // happens.
                            AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>().ShowMessage(null,
                                () =>
                                {
                                    TaskDialog spaceDialog = new TaskDialog();
                                    spaceDialog.Cancelable = true;
                                    spaceDialog.Icon = TaskDialogStandardIcon.Error;
                                    spaceDialog.StandardButtons = TaskDialogStandardButtons.Ok;
                                    spaceDialog.Caption = _localize.GetLocalizedResource<string>(TOOL_HEAD, "02.00_Logo_A");
                                    spaceDialog.Text = string.Format(_localize.GetLocalizedResource<string>(_dialogCommon, "InSufficientSpace"), spaceRequire.ToString() + "KB");
                                    spaceDialog.Show();
                                });
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return;
                }
            }
            // In the main window (NorlaLia) the work is forwarded over IPC and this process does none of the
            // checks itself. This comes after the disk-space test, so a short disk blocks the
            // forward too.
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                VC_IPC_RunCoCheckIndividual();
                return;
            }

            // Each _isAbort return leaves progress at its last value; the 100 percent update at
            // the end is reached only when no step was aborted.
            if (_isAbort)
            {
                return;
            }

            // Each collection is emptied just before the step that reports into it, so results
            // from an earlier pass do not mix with this one.
            _performanceChecks.Clear();
            GetWindowsUpdateReport(FixType.Normal);

            if (_isAbort)
            {
                return;
            }

            _systemSettingChecks.Clear();
            CheckUASetting(false);
            if (_isAbort)
            {
                return;
            }

            _securityChecks.Clear();

            if (_isAbort)
            {
                return;
            }

            //Get high level module
            _thirdRepairs = RepairEngine.ThirdRepairs;
            // Report sort indexes start 150 past the number of report IDs and grow by 10 per
            // recorded item, e.g. 5 IDs give 155, 165, 175.
            int indexCount = _ReportID.Length + 150;

            percentBase = 1;
            // Ids that RepairEngine cannot resolve are skipped before indexCount is advanced, so
            // the recorded items keep consecutive sort indexes.
            foreach (uint fixId in _thirdRepairs)
            {
                RepairItem Item = RepairEngine.GetRepairItembyId(fixId);
                if (Item == null)
                {
                    continue;
                }
                // Falls back to the item's DefaultName when the localized lookup returns null or
                // an empty string.
                string reportName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, Item.Name);
                if (string.IsNullOrEmpty(reportName))
                {
                    reportName = Item.DefaultName;
                }

                if (_isAbort)
                {
                    return;
                }

                //get the percentage, based on the default sequence
                percentBase = Item.SortIndex / 10 - (m_rt + m_ct + m_hotfix + m_ecFix);

                // Decimal division keeps the fraction before Convert.ToInt32 rounds it, e.g. a
                // SortIndex of 120 gives 12, minus an offset sum of 2 gives 10, and 10 of 40
                // efficient fixes gives 25.
                _progressPercent = Convert.ToInt32((decimal)percentBase / (decimal)_efficientFixs.Length * 100);
                // A null result array is reported as Undetermined; otherwise each code is
                // localized and followed by a space, so [3, 7] becomes the text for "3", a space,
                // the text for "7" and a trailing space.
                int[] repairResult = RepairEngine.RetrieveRepairResult(fixId);
                string result="";
                if (repairResult == null)
                {
                    result = Undetermined;
                }
                else
                {
                    string resultTran;
                    for (int i = 0; i < repairResult.Length; i++)
                    {
                        resultTran = repairResult[i].ToString();
                        result = result + _localize.GetLocalizedResource(CURRENT_BLNAME, resultTran) + " ";
                    }
                }
                _currentCheckItem = Item.Description;
                // The status text is blank here while _currentCheckItem carries the item
                // description into the report record below.
                SetProcessPercentAndText(_progressPercent, titleDes, "");
                // Adds one row under _rootReportXML with the item id, name, description, result
                // text, program path and arguments, and the running sort index.
                AddRecord_Click(_rootReportXML, Item.Id.ToString(), reportName, _currentCheckItem, result, Item.ProgramPath, Item.ProgramArgs, indexCount);

                percentBase++;
                indexCount += 10;
            }

            // Security checks run last, after the repair items, and the collection is emptied
            // again right before them.
            _securityChecks.Clear();
            CheckSecurity(false);
            if (_isAbort)
            {
                return;
            }
            SetProcessPercentAndText(100, titleDes, _currentCheckItem);

            // Pauses 500 ms after reporting 100 percent before returning to the caller.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Check pass sized by PERF_NUM instead of _efficientFixs, which also runs Check_SHA1 after
        /// the UAC check and again after the security checks.
        /// </summary>
        private void RunCoCheckIndividual()
        {
            m2 = true;
            int percentBase = 0;
            WindowsSecurityCenter wsc = new WindowsSecurityCenter();
            fixFlg = false;
            _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "5.22_Heading_1a");
            SetProcessPercentAndText(0, titleDes, _currentCheckItem);
            // Same KB calculation as the EC variant, but driven by PERF_NUM, e.g. 30 * 51200 /
            // 1024 = 1500 KB.
            ulong spaceRequire = (ulong)PERF_NUM * _fileSize / 1024;
            if (AppCore.IsCheckDiskSpace)
            {
                if (!_highCommonFunc.CheckFreeDiskSpace(spaceRequire))
                {
                    if (AppCore.HostProcess == VCHostProcess.BE)
                    {
                        try
                        {
                            AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>().ShowMessage(null,
                                () =>
                                {
                                    TaskDialog spaceDialog = new TaskDialog();
                                    spaceDialog.Cancelable = true;
                                    spaceDialog.Icon = TaskDialogStandardIcon.Error;
                                    spaceDialog.StandardButtons = TaskDialogStandardButtons.Ok;
                                    spaceDialog.Caption = _localize.GetLocalizedResource<string>(TOOL_HEAD, "02.00_Logo_A");
                                    spaceDialog.Text = string.Format(_localize.GetLocalizedResource<string>(_dialogCommon, "InSufficientSpace"), spaceRequire.ToString() + "KB");
                                    spaceDialog.Show();
                                });
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return;
                }
            }
            // The space gate again comes before the NorlaLia forward, in the same order as the EC
            // variant.
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                VC_IPC_RunCoCheckIndividual();
                return;
            }

            if (_isAbort)
            {
                return;
            }
            //clear child nodes
            _performanceChecks.Clear();
            //call the method of Windows Update
            GetWindowsUpdateReport(FixType.Normal);

            if (_isAbort)
            {
                return;
            }

            _systemSettingChecks.Clear();
            //call the method of User account control
            CheckUASetting(false);

            // Check_SHA1 runs here after the UAC setting check and again after CheckSecurity near
            // the end of this pass.
            Check_SHA1();

            if (_isAbort)
            {
                return;
            }

            _securityChecks.Clear();
            if (_isAbort)
            {
                return;
            }

            //Get high level module 
            _thirdRepairs = RepairEngine.ThirdRepairs;
            int indexCount = _ReportID.Length + 150;
            // Progress for the repair items starts a third of the way into PERF_NUM, e.g. a
            // PERF_NUM of 30 gives 10, and rises by one per recorded item.
            percentBase = PERF_NUM / 3;

            foreach (uint fixId in _thirdRepairs)
            {
                RepairItem Item = RepairEngine.GetRepairItembyId(fixId);
                if (Item == null)
                {
                    continue;
                }
                string reportName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, Item.Name);
                if (string.IsNullOrEmpty(reportName))
                {
                    reportName = Item.DefaultName;
                }

                if (_isAbort)
                {
                    return;
                }

                int[] repairResult = RepairEngine.RetrieveRepairResult(fixId);
                string tranResult = "";
                if (repairResult == null)
                {
                    tranResult = Undetermined;
                }
                else
                {
                    string resultTran;
                    for (int i = 0; i < repairResult.Length; i++)
                    {
                        resultTran = repairResult[i].ToString();
                        tranResult = tranResult + _localize.GetLocalizedResource(CURRENT_BLNAME, resultTran) + " ";
                    }
                }

                _currentCheckItem = Item.Description;
                // Shows the percent computed at the end of the previous iteration; the first item
                // shows whatever the earlier steps left in _progressPercent.
                SetProcessPercentAndText(_progressPercent, titleDes, "");
                AddRecord_Click(_rootReportXML, Item.Id.ToString(), reportName, _currentCheckItem, tranResult, Item.ProgramPath, Item.ProgramArgs, indexCount);

                indexCount += 10;
                percentBase++;

                //Get percentage from Bar
                _progressPercent = Convert.ToInt32((decimal)(percentBase) / (decimal)_efficientFixs.Length * 100);
            }

            if (_isAbort)
            {
                return;
            }

            _securityChecks.Clear();
            //call the method of Security Setting
            CheckSecurity(false);

            Check_SHA1();
            if (_isAbort)
            {
                return;
            }

            SetProcessPercentAndText(100, titleDes, _currentCheckItem);

            // Pauses 200 ms after reporting 100 percent.
            Thread.Sleep(200);
        }

        /// <summary>
        /// Runs each id in _SecurityItem through wsc, using _SecurityItemCheckID at the same index
        /// for the status label. The fixFlg and titleDes parameters hide the class members of the
        /// same name inside this method. checkResult is set to 1 only on abort and is otherwise
        /// left as the caller passed it.
        /// </summary>
        private void RunSecurityChecks(FixType type, bool fixFlg, string titleDes, WindowsSecurityCenter wsc, int totalItem, ref int checkResult)
        {
            bool hasFailedItem = false;
            int lastFailedItem = 0;
            int testItem;
            int testResult;
            string testName;
            string testDescription;
            string testCommand;
            string testArg;
            string testKey;

            // In fix mode a first pass finds the last failing item, so that only that item's retry
            // dialog gets a true final argument.
            if (fixFlg)
            {
                testItem = _SecurityItem[0];
                testName = wsc.GetWSCName(testItem);
                // Reads index 0 of both arrays, so this path needs at least one security item; an
                // empty array throws IndexOutOfRangeException.
                _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, _SecurityItemCheckID[0]);
                SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
                foreach (int item in _SecurityItem)
                {
                    testItem = item;
                    testName = string.Empty;
                    testDescription = string.Empty;
                    testCommand = string.Empty;
                    testArg = string.Empty;
                    testKey = string.Empty;
                    testResult = wsc.GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
                    // Any nonzero result counts as a failure, and lastFailedItem ends as the last
                    // failing id in array order, e.g. results 0, 2, 0, 5 pick the fourth id.
                    if (testResult != 0)
                    {
                        hasFailedItem = true;
                        lastFailedItem = testItem;
                    }
                }
            }

            for (int index = 0; index < _SecurityItem.Length; index++)
            {
                // Sort indexes follow SecurityRange in steps of 10, e.g. index 0 gives
                // SecurityRange + 10 and index 2 gives SecurityRange + 30.
                int sortIndex = SecurityRange + (index + 1) * 10;
                testItem = _SecurityItem[index];
                testName = string.Empty;
                testDescription = string.Empty;
                testCommand = string.Empty;
                testArg = string.Empty;
                testKey = string.Empty;
                testResult = 1;
                wsc.GetWSCName(testItem);
                _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, _SecurityItemCheckID[index]);
                SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
                // GetWSCForNormal fills name, description, command and arguments through the ref
                // parameters, and its return value is the item's result code.
                testResult = wsc.GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
                testKey = wsc.GetWSCKey(testItem);

                CheckReportField reportField;
                // In fix mode every item raises a retry dialog, through the IPC contract when
                // hosted in NorlaLia and locally otherwise.
                if (fixFlg)
                {
                    reportField = new CheckReportField { HelpTopic = testKey, TaskId = testName, TaskName = testName, Description = testDescription, Link = testCommand, LinkArgs = testArg };
                    if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                    {
                        AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ShowRetryDialog(testResult, reportField, hasFailedItem && lastFailedItem == testItem);
                    }
                    else
                    {
                        ShowRetryDialog(testResult, reportField, hasFailedItem && lastFailedItem == testItem);
                    }
                }

                // The report is touched only when both the name and the help key came back
                // non-empty.
                if (!string.IsNullOrEmpty(testName) && !string.IsNullOrEmpty(testKey))
                {
                    // Custom runs add a new record with this item's sort index, while other types
                    // update an existing record by key, passing -1 as the index.
                    if (type == FixType.Custom)
                    {
                        _repOption.AddRecord_Click(_rootReportXML, testKey, testName, testDescription, testResult.ToString(), testCommand, testArg, sortIndex);
                    }
                    else
                    {
                        reportField = new CheckReportField { HelpTopic = testKey, TaskId = testName, TaskName = testName, Description = testDescription, Link = testCommand, LinkArgs = testArg, Result = testResult.ToString() };
                        if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                        {
                            AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().UpdateRecord_Click(reportField, fixFlg, -1);
                        }
                        else
                        {
                            UpdateRecord_Click(reportField, fixFlg, -1);
                        }
                    }
                }

                // Metrics are logged for every item, with a publisher that separates fix runs from
                // plain status checks.
                string publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                MetricsController.LogItem("Security", publisher, testKey, testResult.ToString());
                // On abort, checkResult is set to 1 after the current item has been logged and
                // before progress is advanced.
                if (_isAbort)
                {
                    checkResult = 1;
                    return;
                }

                if (type == FixType.Custom)
                {
                    // Custom progress weighs each item 3 of totalItem * 10 parts of
                    // PerformanceRange, e.g. with totalItem 10 and a PerformanceRange of 60, index
                    // 1 gives 6 / 100 * 60 = 3.6, rounded to 4.
                    _progressPercent = Convert.ToInt32((decimal)(3 * (index + 1)) / (decimal)(totalItem * 10) * PerformanceRange);
                }
                else
                {
                    // Other types spread PerformanceRange evenly over the security items, e.g. 4
                    // items put index 0 at a quarter of the range.
                    _progressPercent = Convert.ToInt32((decimal)(index + 1) / (decimal)_SecurityItem.Length * PerformanceRange);
                }
                SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
            }
        }

        /// <summary>
        /// Works like RunSecurityChecks over _SystemSettingItem, with these differences: id 8192 is
        /// never tracked as a failure, index 2 is skipped in fix mode, the record needs only a
        /// non-empty name, metrics are logged only when a record is written, and Custom progress
        /// continues after the security items.
        /// </summary>
        private void RunSystemSettingChecks(FixType type, bool fixFlg, string titleDes, WindowsSecurityCenter wsc, int totalItem)
        {
            bool hasFailedItem = false;
            int lastFailedItem = 0;
            int testItem;
            int testResult;
            string testName;
            string testDescription;
            string testCommand;
            string testArg;
            string testKey;

            if (fixFlg)
            {
                testItem = _SystemSettingItem[0];
                testName = wsc.GetWSCName(testItem);
                _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, _SystemSettingItemCheckID[0]);
                SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
                for (int i = 0; i < _SystemSettingItem.Length; i++)
                {
                    testItem = _SystemSettingItem[i];
                    testName = string.Empty;
                    testDescription = string.Empty;
                    testCommand = string.Empty;
                    testArg = string.Empty;
                    testKey = string.Empty;
                    testResult = wsc.GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
                    // Failures on item 8192 are ignored, so that item can never be the one whose
                    // retry dialog gets a true final argument.
                    if (testResult != 0 && testItem != 8192)
                    {
                        hasFailedItem = true;
                        lastFailedItem = testItem;
                    }
                }
            }

            // The loop counter is the field _systemSettingCheckIndex, so it stays readable after
            // the loop: it equals the array length on completion or the aborted index on abort.
            for (_systemSettingCheckIndex = 0; _systemSettingCheckIndex < _SystemSettingItem.Length; _systemSettingCheckIndex++)
            {
                int sortIndex = SystemSettingRange + (_systemSettingCheckIndex + 1) * 10;
                // In fix mode the third item is skipped entirely, including its dialog, record,
                // metrics and progress update.
                if (fixFlg && _systemSettingCheckIndex == 2)
                {
                    continue;
                }

                testItem = _SystemSettingItem[_systemSettingCheckIndex];
                testName = string.Empty;
                testDescription = string.Empty;
                testCommand = string.Empty;
                testArg = string.Empty;
                testKey = string.Empty;
                testName = wsc.GetWSCName(testItem);
                // The status label changes only for items that have a name, but GetWSCForNormal
                // below is called either way.
                if (!string.IsNullOrEmpty(testName))
                {
                    _currentCheckItem = (string)_localize.GetLocalizedResource(CURRENT_BLNAME, _SystemSettingItemCheckID[_systemSettingCheckIndex]);
                    SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
                }
                testResult = wsc.GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
                testKey = wsc.GetWSCKey(testItem);

                CheckReportField reportField;
                if (fixFlg)
                {
                    reportField = new CheckReportField { HelpTopic = testKey, TaskId = testName, TaskName = testName, Description = testDescription, Link = testCommand, LinkArgs = testArg };
                    if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                    {
                        AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ShowRetryDialog(testResult, reportField, hasFailedItem && lastFailedItem == testItem);
                    }
                    else
                    {
                        ShowRetryDialog(testResult, reportField, hasFailedItem && lastFailedItem == testItem);
                    }
                }

                if (!string.IsNullOrEmpty(testName))
                {
                    if (type == FixType.Custom)
                    {
                        _repOption.AddRecord_Click(_rootReportXML, testKey, testName, testDescription, testResult.ToString(), testCommand, testArg, sortIndex);
                    }
                    else
                    {
                        reportField = new CheckReportField { HelpTopic = testKey, TaskId = testName, TaskName = testName, Description = testDescription, Link = testCommand, LinkArgs = testArg, Result = testResult.ToString() };
                        if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                        {
                            AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().UpdateRecord_Click(reportField, fixFlg, -1);
                        }
                        else
                        {
                            UpdateRecord_Click(reportField, fixFlg, -1);
                        }
                    }
                    string publisher = fixFlg ? PUBLISHER_FIXALL : "CheckStatus";
                    MetricsController.LogItem("SystemSettings", publisher, testKey, testResult.ToString());
                }

                if (_isAbort)
                {
                    return;
                }

                if (type == FixType.Custom)
                {
                    // Adds _SecurityItem.Length so Custom progress carries on from where the
                    // security items left off, e.g. with 4 security items and totalItem 10, index
                    // 0 gives 15 / 100 of PerformanceRange.
                    _progressPercent = Convert.ToInt32((decimal)(3 * (_systemSettingCheckIndex + 1 + _SecurityItem.Length)) / (decimal)(totalItem * 10) * PerformanceRange);
                }
                else
                {
                    _progressPercent = Convert.ToInt32((decimal)(_systemSettingCheckIndex + 1) / (decimal)_SystemSettingItem.Length * PerformanceRange);
                }
                SetProcessPercentAndText(_progressPercent, titleDes, _currentCheckItem);
            }
        }

        /// <summary>
        /// Runs a ZalsaLia scan, or a clean when fixFlg is set, over the flags in checkItemsValue,
        /// and after a clean that was not aborted reloads the three check collections from the
        /// resulting report.
        /// </summary>
        private void RunCoCheckItems(ZalsaLiaTypes checkItemsValue, bool fixFlg)
        {
            if (_isAbort)
            {
                return;
            }
            string percentBaseText = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.22_Heading_1a");
            ZalsaLia.ZalsaLia iolo = new ZalsaLia.ZalsaLia(_LocalizeDir);
            iolo.Language = _currentCultureName;
            // When RebootNeedResumeFix returns false, the executable is registered through
            // SetRunOnce and the resume step runs over IPC in NorlaLia or directly otherwise.
            if (!OCHelper.RebootNeedResumeFix(_localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_21")))
            {
                OCHelper.SetRunOnce(VCPathManager.OneClickCareExePath, titleDes);
                if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                {
                    VC_IPC_TimeToPowerBIWORunOnseResume();
                }
                else
                {
                    TimeToPowerBIWORunOnseResume();
                }
            }
            // Only the RP, DD and DC flags trigger the drive count and the disk-specific status
            // text.
            if (((checkItemsValue & ZalsaLiaTypes.RP) == ZalsaLiaTypes.RP) ||
                    ((checkItemsValue & ZalsaLiaTypes.DD) == ZalsaLiaTypes.DD) ||
                    ((checkItemsValue & ZalsaLiaTypes.DC) == ZalsaLiaTypes.DC))
            {
                _driveNum = GetDriveCount();
                _currentCheckItem = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.02_Tiles_6_DiskDefragmenter_2");
                bool isSSD = false;
                // _highCommonFunc is resolved from the application service on first need and then
                // reused.
                if (null == _highCommonFunc) _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                // When IsSSD fails or reports false for disk 0, the defragmenter label chosen
                // above is kept.
                if (_highCommonFunc.IsSSD(0, ref isSSD))
                {
                    if (isSSD)
                    {
                        _currentCheckItem = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.02_Tiles_6_DiskCleaner_2");
                    }
                }
            }

            _occProcessBar.IncreaseProgress(_progressPercent, percentBaseText, _currentCheckItem, _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "7.20_LinkedText_7"));

            if (fixFlg)
            {
                iolo.RunClean(checkItemsValue);
            }
            else
            {
                iolo.RunScan(checkItemsValue);
            }

            Thread.Sleep(1);

            // Scans do not parse the report here; only a completed clean fills the three
            // collections, through the contract when hosted in NorlaLia.
            if (!_isAbort)
            {
                if (fixFlg)
                {
                    if (AppCore.HostProcess == VCHostProcess.NorlaLia)
                    {
                        AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ParseOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
                    }
                    else
                    {
                        GetOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the monitor report and merges it into _tempReportXML; any exception anywhere in
        /// the method is swallowed, leaving the report as it was at that point.
        /// </summary>
        private void GetVAIOUMSReport(FixType type)
        {
            try
            {
                IMonitor monitor = AppCore.ApplicationService.GetInstanceOf<IMonitor>();
                monitor.Initialize(_langPath, _currentCultureName);
                monitor.SetIntelData();
                XMLWrapper item = (XMLWrapper)monitor.ConstructReport(false);


                // Custom runs append the new tree without removing an earlier one, while other
                // types clear a found Performance child first and then save.
                if (type == FixType.Custom)
                {
                    _tempReportXML.AddChildTree(item);
                }
                else
                {
                    if (_tempReportXML.FindChild2("Performance"))
                    {
                        _tempReportXML.ClearCurrentChild();
                    }

                    _tempReportXML.AddChildTree(item);
                    //Save report

                    if (_theNewestReportName.StartsWith("Report"))
                    {
                        String repPath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
                        _tempReportXML.SaveXml(repPath);
                        Aes.EncryptFile(repPath, repPath, Encoding.UTF8);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The instance collections are the targets and the parameters are the sources: each
        /// non-null target is emptied and refilled in source order, while a null source argument
        /// throws when enumerated.
        /// </summary>
        private void ApplyOCCReport(OCCReport report, ObservableCollection<OCCItem> performance, ObservableCollection<OCCItem> systemSettings, ObservableCollection<OCCItem> security)
        {
            OccReport.ESupport = report.ESupport;
            OccReport.System = report.System;
            OccReport.TimeStamp = report.TimeStamp;
            if (_performanceChecks != null)
            {
                _performanceChecks.Clear();
                foreach (OCCItem item in performance)
                {
                    _performanceChecks.Add(item);
                }
            }
            if (_securityChecks != null)
            {
                _securityChecks.Clear();
                foreach (OCCItem item in security)
                {
                    _securityChecks.Add(item);
                }
            }
            if (_systemSettingChecks != null)
            {
                _systemSettingChecks.Clear();
                foreach (OCCItem item in systemSettings)
                {
                    _systemSettingChecks.Add(item);
                }
            }
        }

        /// <summary>
        /// res is assigned only when the item has a name, so for a nameless item the caller's value
        /// comes back unchanged.
        /// </summary>
        private void CheckWSCItem(WindowsSecurityCenter wsc, int testItem, ref int res)
        {
            string testDescription = null;
            string testCommand = null;
            string testArg = null;
            string testName = wsc.GetWSCName(testItem);
            if (!string.IsNullOrEmpty(testName))
            {
                res = wsc.GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
            }
        }

        #region Fix All

        /// <summary>
        /// The battery module's "Check" output is cast with as, so anything other than a
        /// List&lt;string&gt; arrives at both report builders as null.
        /// </summary>
        private void BatchFetchBMReports()
        {
            IHighPrivilegeCommonFunc battery = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            List<string> array = battery.BatteryModule("Check") as List<string>;
            // Both XML fields are passed by ref, so the builders may replace the objects the
            // fields point to.
            _repOption.ConstructBatteryReport(ref _rootReportXML, ref _tempReportXML, array);
            _repOption.ConstructBCFReport(ref _rootReportXML, ref _tempReportXML, array);
            if (!string.IsNullOrEmpty(_theNewestReportName))
            {
                // Here the folder and name are joined by plain concatenation rather than
                // Path.Combine, so no separator is inserted between them.
                string repPath = VCPathManager.ReportFolderPath + _theNewestReportName;
                _tempReportXML.SaveXml(repPath);
                Aes.EncryptFile(repPath, repPath, Encoding.UTF8);
            }

        }

        /// <summary>
        /// Replaces the VHD section of _tempReportXML with one check child per dictionary entry,
        /// and leaves _rootReportXML pointing at the new VHD node for later record calls.
        /// </summary>
        private void CompareResultGetVHDReport(Dictionary<string, string> vhdResult)
        {
            if (_tempReportXML.FindChild2("VHD"))
            {
                _tempReportXML.ClearCurrentChild();
            }
            _rootReportXML = _tempReportXML.NewChild("VHD", string.Empty);
            _rootReportXML.AddAttribute("HelpTopic", (string)_localize.GetLocalizedResource(CURRENT_BLNAME, "05.20_Text_11"));

            XMLWrapper childXml = new XMLWrapper();
            // Sort indexes start at 0x136 and step by 10, e.g. the first two entries get 310 and
            // 320, following the dictionary's enumeration order.
            int indexCount = 0x136;
            foreach (KeyValuePair<string, string> pair in vhdResult)
            {
                childXml = _rootReportXML.NewChild("check", string.Empty);
                childXml.AddAttribute("Task", pair.Key.ToString());
                childXml.AddAttribute("OverallResult", pair.Value.ToString());
                childXml.AddAttribute("SortIndex", indexCount.ToString());
                indexCount += 10;
            }

            if (_theNewestReportName.StartsWith("Report"))
            {
                String repPath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
                _tempReportXML.SaveXml(repPath);
                Aes.EncryptFile(repPath, repPath, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Animates the tray icon, runs FixAll, then restores the icon, notifies the UI with result
        /// 0 and logs an "End" metric.
        /// </summary>
        private void FixAll_AfterBCs(FixType type)
        {
            SystemStateIcon stateIcon = default(SystemStateIcon);
            // The first matching flag wins in the order Internet, Security, Performance, e.g.
            // Security together with Performance gives OCC_Security; with none of them the default
            // icon value is used.
            if ((type & FixType.Internet) == FixType.Internet)
            {
                stateIcon = SystemStateIcon.OCC_Internet;
            }
            else if ((type & FixType.Security) == FixType.Security)
            {
                stateIcon = SystemStateIcon.OCC_Security;
            }
            else if ((type & FixType.Performance) == FixType.Performance)
            {
                stateIcon = SystemStateIcon.OCC_Performance;
            }

            AnimateSystemTrayIcons(stateIcon, "14.01_TaskbarToolTip_8");
            FixAll(type);

            RestoreSystemTrayIcon();
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI(0, OCCOperation.FixAll, type);
            }
            else
            {
                NotifyPLUpdateUI(0, OCCOperation.FixAll, type);
            }
            MetricsController.LogItem(type.ToString(), PUBLISHER_FIXALL, "End");
        }
        #endregion

    }

    /// <summary>
    /// Reentrant mode lets WCF dispatch into this callback object while it is making an outgoing
    /// call, one thread at a time.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    class OneClickCareCallBack : IOneClickCareCallBack
    {
        private IOneClickCarePresentation _presentation = null;
        private IOneClickCareCallBack _callBack;

        /// <summary>
        /// The presentation service is resolved on the first call and cached for later calls.
        /// </summary>
        public void UpdateFixAllResult(int result, OCCOperation op, FixType type)
        {
            if (null == _presentation)
            {
                _presentation = AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>();
            }
            _presentation.UpdateCompletedOperation(result, op, type);
        }

        /// <summary>
        /// Publishes only for a positive save result, sending the argument pair "-historychanged"
        /// and "1" to other modules as command line parameters.
        /// </summary>
        public void NotifyUpdateHistory(int saveRepResult)
        {
            if (saveRepResult > 0)
            {
                string pValue = string.Format("{0}", 1);
                string[] temp = { "-historychanged", pValue };
                CommandLineParametersXME para = new CommandLineParametersXME { CommandLineParameters = temp };
                CrossModuleCommunication<CommandLineParametersXME>.Publish(para);
            }
        }
    }
}
