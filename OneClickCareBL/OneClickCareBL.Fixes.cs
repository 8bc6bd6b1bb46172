/*
 * Carries out the repair and bookkeeping side of the checks: deleting saved reports, running a fix
 * for one check or for all of them, marking report entries as clicked, and cancelling work in
 * progress. Work that needs elevation goes out through a proxy to the admin service, which is
 * opened by tryOpenHost with a bounded retry. Other work runs in process, often on a background
 * thread. Report entries live in an AES-encrypted XML file. Each update decrypts the file, edits
 * one check element, saves it, encrypts it again in place, and then rebuilds the in-memory report
 * through GetOCCReport, or through ParseOCCReport when the host is the management console.
 */
#region using
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.Threading;
using System.Management;

using Microsoft.Win32;

using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.Logger;
using WelbeLio.Localization;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.PubSub;

using OneClickCareBL.Wcf;
using OneClickCareBL.IoloWcf;

using System.ComponentModel.Composition;

using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.ExternalStatus;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using System.ServiceModel;
using WelbeLio.App;
using ZalvaTec.KnownPath;
using System.Linq.Expressions;
using WelbeLio.StateManager;
#endregion

namespace OneClickCareBL {
    /// <summary>
    /// Manages all of the checks eseentially makes up the Business logic layer
    /// </summary>
    public partial class OneClickCareBL : IOneClickCare {
        #region public methods


        /// <summary>
        /// This method if for delete the specific record in the OCC report
        /// </summary>
        /// <param name="occReport">selected Occ report index</param>
        /// <returns>result of deleting the occ report</returns>
        public bool DeleteOCCReport(int occReport) {
            // res only becomes false when an exception is thrown. A missing report folder, or a
            // report file that does not exist, still returns true.
            bool res = true;
            // The file name is built from the index padded to five digits. For example, 42 gives
            // "Report00042.xml", and the matching HTML page is "Report00042.html". PadLeft does
            // not handle the sign, so -5 gives "000-5".
            StringBuilder reportfileName = new StringBuilder("Report");
            reportfileName.Append(occReport.ToString().PadLeft(5, '0'));
            reportfileName.Append(".xml");

            MiteVel.Utilities.KeyUtilities.XMLWrapper xmlw =
                new MiteVel.Utilities.KeyUtilities.XMLWrapper();
            // Nothing is deleted and nothing is refreshed unless the report folder exists.
            if (Directory.Exists(VCPathManager.ReportFolderPath)) {
                try {
                    #region delete occ report xml file
                    //Delete the report
                    string reportPath = VCPathManager.ReportFolderPath + reportfileName.ToString();
                    if (File.Exists(reportPath)) {
                        // The index update and the publish below run only when the XML report was
                        // actually there to delete. The HTML page further down is removed either
                        // way.
                        File.Delete(reportPath);
                        
                        // publish to management console to process report information
                        string indexReportXML = 1.ToString();
                        // Tells the other modules which history entry went away. The second
                        // element is the fixed string "1", and the third is the raw index without
                        // padding.
                        string[] cmdparams = new string[] { "-historydelete", indexReportXML, occReport.ToString() };
                        CommandLineParametersXME parameters = new CommandLineParametersXME() { CommandLineParameters = cmdparams };
                        CrossModuleCommunication<CommandLineParametersXME>.Publish(parameters);

                        //Delete the index
                        if (File.Exists(VCPathManager.HtmlIndexFilePath)) {
                            int index = 0;
                            xmlw.LoadXmlFile(VCPathManager.HtmlIndexFilePath);
                            // DeleteChild reports through index where the removed entry was.
                            // Starting one position before that, every later child's ID attribute
                            // is decremented by one, so the IDs stay contiguous. If an ID is
                            // missing or not numeric, int.Parse throws, the outer catch runs, and
                            // the method returns false.
                            if (xmlw.DeleteChild("file_name", reportfileName.ToString().Split('.')[0] + ".html", ref index)) {
                                xmlw.GetRoot2();
                                index--;
                                for (; index < xmlw.NumChildren; index++) {
                                    int id = int.Parse(xmlw.GetChild(index).GetAttrValue("ID"));
                                    id = id - 1;
                                    xmlw.GetChild(index).UpdateAttribute("ID", id.ToString());
                                }
                            }
                            // The index file is written back even when no entry matched.
                            xmlw.SaveXmlForUpdate(VCPathManager.HtmlIndexFilePath);
                        }
                    }

                    //Delete the Html File
                    if (File.Exists(VCPathManager.HtmlReportFolderPath +
                        reportfileName.ToString().Split('.')[0] + ".html"))
                        System.IO.File.Delete(VCPathManager.HtmlReportFolderPath +
                            reportfileName.ToString().Split('.')[0] + ".html");
                    #endregion

                    // update the report for PL. 
                    if (AppCore.HostProcess == VCHostProcess.VCManagementConsole) {
                        // The in-memory report is rebuilt through the contract when running in the
                        // management console, and locally otherwise. This keeps the check lists in
                        // step with the deleted files.
                        AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ParseOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
                    } else {
                        GetOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
                    }
                } catch {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Launches the given program through the admin service
        /// </summary>
        /// <param name="cmdAppName">program to launch</param>
        /// <param name="cmdParameter">parameters of the program</param>
        public void FixIssue(string cmdAppName, string cmdParameter) {
            // If the admin service cannot be opened, or the proxy fails to connect, the launch is
            // silently skipped and the caller gets no result.
            bool res = VCCommonFunc.Instance.OpenVCAdminServic();
            if (res) {
                OneClickCareProxy occProxy = new OneClickCareProxy();
                if (tryOpenHost(ref occProxy)) {
                    occProxy.LaunchProgramByVCAdmin(cmdAppName, cmdParameter, "", false);
                    occProxy.Close();
                }
            }
        }

        /// <summary>
        /// Common method to open host service
        /// </summary>
        /// <param name="occProxy"></param>
        /// <returns></returns>
        private bool tryOpenHost(ref OneClickCareProxy occProxy) {

            // attempt PerformanceRange times to open Host
            // Otherwise return error.
            bool isSuccess = true;
            int count = 0;
            count = 0;
            // Tries to open the proxy up to PerformanceRange times. After each failure the faulted
            // proxy is aborted and replaced with a new one, because a failed proxy cannot be
            // reopened, and the loop waits one second. A successful Open leaves the loop before
            // count++, so count stays below PerformanceRange. For example, with PerformanceRange =
            // 3 and three failures, count reaches 3 and the method returns false. A
            // PerformanceRange of zero or less makes no attempt at all.
            while (count < PerformanceRange) {
                try {
                    occProxy.Open();
                    break;
                } catch {
                    occProxy.Abort();
                    // The new proxy goes back to the caller through the ref parameter, so the
                    // caller must use and close the instance returned here, not the one it passed
                    // in.
                    occProxy = new OneClickCareProxy();
                    Thread.Sleep(1000);
                }
                count++;
            }
            if (count == PerformanceRange) {
                isSuccess = false;
            }

            return isSuccess;
        }
        /// <summary>
        /// This method is for Invoke the Environment A fix actions
        /// </summary>
        /// <param name="testItem">testItem value of the test needs to execute</param>
        /// <returns>result of the test corresponding to testItem</returns>
        public int FixAIssue(int testItem) {
            // Returns 0 when nothing ran, when the run was cancelled, or when the proxy could not
            // be opened. A non-zero value comes from the security-center fix.
            int res = 0;

            // for non management console version, other than the admin service itself.
            if (AppCore.HostProcess != VCHostProcess.VCManagementConsole && AppCore.HostProcess != VCHostProcess.VCAdmin) {
                // Hosts other than the management console and the admin service do not run the fix
                // themselves. They forward the test item to the host through the proxy, and only
                // when CheckUserGroup passes.
                bool isUserGroup = _commonFunc.CheckUserGroup();
                if (isUserGroup) {
                    OneClickCareProxy occProxy = new OneClickCareProxy();
                    if (tryOpenHost(ref occProxy)) {
                        res = occProxy.FixAIssue(testItem);
                        occProxy.Close();
                    }
                }
            } else {
                // using WSC API to take care of this.
                try {
                    WindowsSecurityCenter wsc = new WindowsSecurityCenter();

                    // not ncessary import from PL. This fetch from XML only.
                    string testName, testDescription, testCommand, testArg;
                    // These out values are required by the FixAIssue signature, but this method
                    // does not use them afterwards.
                    testName = testDescription = testCommand = testArg = string.Empty;
                    // res is written on the worker thread and read here only after the thread has
                    // stopped running or the abort path has reset it. CheckForSecurityCenterState
                    // is told whether the fix returned non-zero.
                    Thread runWSC = new Thread(() => {
                        res = wsc.FixAIssue(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
                        CheckForSecurityCenterState(res != 0);
                    });

                    // run as separate thread to support cancel.
                    runWSC.IsBackground = true;
                    runWSC.Start();

                    // The loop watches _isAbort, which DoCancelWork sets, and aborts the worker
                    // when it is set. The wait between polls is PerformanceRange times 10
                    // milliseconds.
                    while (runWSC.IsAlive) {
                        // if cancel occurs, immediately quits
                        if (_isAbort) {
                            runWSC.Abort();
                            break;
                        }
                        // poll every second
                        Thread.Sleep(PerformanceRange*10);
                    }

                    // A cancelled run reports 0, whatever the worker may already have written to
                    // res.
                    if (_isAbort) {
                        // act as if the test was not processed at all. 
                        res = 0;

                        return res;
                    }

                    // if there is error. needs to update the status and proceed with the next checks.
                    if (res != 0) {
                        return res;
                    }
                }
                catch (Exception) {
                }
            }

            return res;
        }

        /// <summary>
        /// Event raised to retry a check
        /// </summary>
        public event CheckRetryEventHandler FixAllCheckRetry;

        /// <summary>
        /// Cancels a run in progress. It sets _isAbort, which the polling loops check, shows the
        /// localized cancelling text at the current percentage, and frees the MainScreenProcessing
        /// lock. The flag and the text change only once, and not after the progress bar has started
        /// ending. The lock is released on both the normal path and the exception path, so the main
        /// screen is not left locked even when the UI update throws.
        /// </summary>
        public void DoCancelWork() {
            try {
            // update the progress bar UI
            if (!_isAbort && !_occProcessBar.isEnding) {
                _isAbort = true;
                _currentCheckItem = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_4");
                SetProcessPercentAndText(_progressPercent, "", _currentCheckItem);
            }

            // release lock.
            if (AppCore.StateManager.IsLocked(LockType.MainScreenProcessing)) {
                AppCore.StateManager.ReleaseLock(LockType.MainScreenProcessing);
            }
            } catch (Exception ex) {
                _logger.Log("Unable to cancel virus scan. Message: " + ex.Message, Category.Exception, Priority.High);
                // release lock.
                if (AppCore.StateManager.IsLocked(LockType.MainScreenProcessing)) {
                    AppCore.StateManager.ReleaseLock(LockType.MainScreenProcessing);
                }
            }
        }

        /// <summary>
        /// This method is for invoke the fix all functionlaity
        /// </summary>
        /// <param name="type">type of fix all functionality</param>
        public void BeginFixAll(FixType type = FixType.All) {
            

                // The Performance bit takes priority. If it is set, only FixPerformanceItems runs,
                // even when other bits are set too. Any exception on the caller's thread is
                // swallowed.
                try {
                    // Collect diagnostic check.
                    if ((type & FixType.Performance) != 0) {
                        FixPerformanceItems();
                    } else {

                        // Outside the management console and the admin service, the whole request
                        // is forwarded to the host through the proxy with the same flags.
                        if (AppCore.HostProcess != VCHostProcess.VCManagementConsole && AppCore.HostProcess != VCHostProcess.VCAdmin) {
                            bool res = VCCommonFunc.Instance.OpenVCAdminServic();
                            if (res) {
                                OneClickCareProxy occProxy = new OneClickCareProxy();
                                if (tryOpenHost(ref occProxy)) {
                                    occProxy.BeginFixAll(type);
                                    occProxy.Close();
                                }
                            } else {

                                // When the admin service cannot be opened, the tray icon is reset
                                // and a Finished notification with progress 0 is sent. This takes
                                // the UI out of its fixing state even though nothing ran.
                                if (_notification != null) {
                                    _notification.SetSystemTrayIconAsync(SystemStateIcon.VCNormal);

                                    string item = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.3.3_Heading_2");

                                    _notification.SetSystemTrayTooltipAsync(item);
                                }

                                // simulate Admin notify: the main window through its data service.
                                if (AppCore.HostProcess == VCHostProcess.NorlaLia) {
                                    // The NorlaLia host sends the notification through the
                                    // contract interface. Other hosts call NotifyPLUpdateUI
                                    // directly.
                                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI(0, OCCOperation.Finished, type);
                                } else {
                                    NotifyPLUpdateUI(0, OCCOperation.Finished, type);
                                }

                            }
                            
                        }
                        // Management console
                        else {
                            // In the management console and the admin service, the two phases run
                            // in order on a background thread, so the caller does not wait. The
                            // one-second pause lets the security update card refresh its model
                            // before the second phase reads it.
                            new Thread(() => {

                                // first execute all the items before security update
                                CheckFixAll(FixType.BeforeSecurityUpdate);

                                // wait for SecurityUpdate card to update its model before executing next taskitems.
                                Thread.Sleep(1000);

                                // then execute all items after security update
                                CheckFixAll(FixType.AfterSecurityUpdate);

                            }) { IsBackground = true }.Start();
                        }
                    }
                } 
                catch  {
                }
        }
        /// <summary>
        /// This method is for doing  fix check
        /// </summary>
        /// <param name="helpTopic">helptopic needs to be specified while invoking wsc test</param>
        /// <param name="taskId">task id of the check</param>
        /// <param name="cmdAppName">command needs to execute to retrive the check</param>
        /// <param name="cmdParameter">command parameter needs to set while invoking the command</param>
        private void FixCheck(string helpTopic, string taskId, string cmdAppName, string cmdParameter) {
            // destPath is the working folder passed to the admin launch. It stays empty for direct
            // launches.
            string destPath = string.Empty;
            string cmdAppNameLower = cmdAppName.ToLowerInvariant();
            // The updater executable name is matched case-insensitively. If the given path exists
            // it is launched as it is. Otherwise the start path is looked up and launched with no
            // parameters, but only after its digital signature verifies.
            if (cmdAppNameLower.Contains("PELVOVANUpdt.exe".ToLowerInvariant())) {
                if ((!string.IsNullOrEmpty(cmdAppName)) && File.Exists(cmdAppName)) {
                    VCCommonFunc.Instance.LaunchProgram(cmdAppName, cmdParameter, "");
                } else {
                    VU5Update.PELVOVANUpdate objPELVOVANUpdate = new VU5Update.PELVOVANUpdate();
                    cmdAppName = objPELVOVANUpdate.GetVUStartPath();

                    if (WelbeLio.Utilities.ExtractHelper.VerifyDigitalSignature(cmdAppName)) {

                        cmdParameter = "";
                        if (!string.IsNullOrEmpty(cmdAppName)) {
                            VCCommonFunc.Instance.LaunchProgram(cmdAppName, cmdParameter, "");
                        } else {
                            // This message box appears only when the signature check passed but
                            // the looked-up path is empty.
                            string message = _localize.GetLocalizedResource<string>("OCC", "05.00_Message_12");
                            MessageBox.Show(message, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            } else {
                // The code "MITEVELCODE" launches nothing. With "-CREATE_DISC" it publishes the
                // lower-case "-create_disc" request to the other modules. Any other parameter does
                // nothing before CheckNext runs.
                if (cmdAppName == "MITEVELCODE") {
                    if (cmdParameter == "-CREATE_DISC") {
                        string[] cmdparams = new string[] { "-create_disc" };
                        CommandLineParametersXME parameters = new CommandLineParametersXME() { CommandLineParameters = cmdparams };
                        CrossModuleCommunication<CommandLineParametersXME>.Publish(parameters);
                    }
                } else {
                    if (!string.IsNullOrEmpty(cmdAppName)) {
                        string newCmdParameter = string.Empty;
                        // These three executables, matched case-sensitively anywhere in the path,
                        // run elevated through the admin service. The path and the arguments are
                        // joined into one parameter for the decrypted batch file, and the working
                        // folder is the executable's parent. For example,
                        // "C:\Windows\System32\rstrui.exe" with parameter "" gives
                        // "C:\Windows\System32\rstrui.exe " and the folder "C:\Windows\System32".
                        if ((cmdAppName.IndexOf("rstrui.exe") != -1) || (cmdAppName.IndexOf("MyMemoryCenter.exe") != -1) || (cmdAppName.IndexOf("sdclt.exe") != -1)) {
                            newCmdParameter = cmdAppName + " " + cmdParameter;
                            destPath = Directory.GetParent(cmdAppName).ToString();
                           
                            bool res = VCCommonFunc.Instance.OpenVCAdminServic();
                            if (res) {
                                OneClickCareProxy occProxy = new OneClickCareProxy();
                                if (tryOpenHost(ref occProxy)) {
                                    ExternalStatus.SetExternalFlag(true);
                                    FileSecurityManager encFileManager=new FileSecurityManager();
                                    // The launch batch file is stored encrypted. A decrypted copy
                                    // is made for this launch and deleted after the admin service
                                    // has been asked to run it. No launch happens if the decrypted
                                    // path comes back empty.
                                    string filePath=encFileManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                                    if(!string.IsNullOrEmpty(filePath))
                                    {
                                        occProxy.LaunchProgramByVCAdmin(filePath, newCmdParameter, destPath, true);
                                        ExternalStatus.SetExternalFlag(false);
                                        occProxy.Close();
                                        encFileManager.DeleteDecryptFile(filePath);
                                    }
                                }
                            }
                        }
                        else if (cmdAppName.IndexOf("mmc") != -1) {
                            // Any name that contains "mmc" is treated as a bare name under the
                            // hard-coded System32 folder, with ".exe" appended. For example, "mmc"
                            // becomes "C:\Windows\System32\mmc.exe", and that path is placed in
                            // front of the parameters.
                            string path = @"C:\Windows\System32\" + cmdAppName + ".exe";
                            destPath = Directory.GetParent(path).ToString();
                            newCmdParameter = path + " " + cmdParameter;
                            bool res = VCCommonFunc.Instance.OpenVCAdminServic();
                            if (res) {
                                OneClickCareProxy occProxy = new OneClickCareProxy();
                                if (tryOpenHost(ref occProxy)) {
                                    ExternalStatus.SetExternalFlag(true);
                                    FileSecurityManager encFileManager = new FileSecurityManager();
                                    string filePath = encFileManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                                    if (!string.IsNullOrEmpty(filePath)) {
                                        occProxy.LaunchProgramByVCAdmin(filePath, newCmdParameter, destPath, true);
                                        ExternalStatus.SetExternalFlag(false);
                                        occProxy.Close();
                                        encFileManager.DeleteDecryptFile(filePath);
                                    }
                                }
                            }
                        }
                        else {
                            // All other programs are launched directly, with the external flag set
                            // for the duration of the launch.
                            ExternalStatus.SetExternalFlag(true);
                            // need to localize rundll32.exe if it is alone.
                            if (cmdAppName.ToUpperInvariant().Equals("RUNDLL32.EXE"))
                            {
                                // Only the bare name rundll32.exe, compared case-insensitively, is
                                // resolved to the System32 folder. Names that already contain a
                                // path are left unchanged.
                                KnownPathManager kpManager = new KnownPathManager();
                                string app = kpManager.GetSystem32Path();
                                cmdAppName = Path.Combine(app, cmdAppName);
                            }
                            // The parameter string begins with the application path, in the same
                            // way as the admin-launched branches above.
                            cmdParameter = cmdAppName + " " + cmdParameter;     
                            VCCommonFunc.Instance.LaunchProgram(cmdAppName, cmdParameter, "", true);
                            ExternalStatus.SetExternalFlag(false);
                        }

                    }
                }
            }

            // CheckNext runs after every branch, even when nothing was launched. It re-scores the
            // check and marks it as clicked in the report.
            CheckNext(helpTopic, taskId);
        }

    

        /// <summary>
        /// Writes one check's fields into the newest report file. With the default sortIndex of -1,
        /// the element is found by its Task attribute and then, failing that, by HelpTopic. A
        /// sortIndex of 0 or more finds it by SortIndex alone.
        /// </summary>
        public void UpdateRecord_Click(CheckReportField reportField, bool updateClickStatus, int sortIndex = -1) {
            // search until first task name match is achieved.
            bool isExist;

            string filePath = string.Empty;

            // The path is set only for names that begin with "Report". Otherwise it stays empty,
            // File.Exists fails, and the method returns without changes.
            if (_theNewestReportName.StartsWith("Report")) {
             filePath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);

            }

            if (!File.Exists(filePath) || reportField == null || string.IsNullOrEmpty(reportField.TaskName)) {
                return;
            }

            MiteVel.Utilities.KeyUtilities.XMLWrapper xmlw =
               new MiteVel.Utilities.KeyUtilities.XMLWrapper();
            string strData = string.Empty;
            // The report is stored AES-encrypted, so it is decrypted to a string before parsing
            // and encrypted again in place after saving.
            MiteVel.Utilities.KeyUtilities.Aes.DecryptFileToString(filePath, ref strData, Encoding.UTF8);
            xmlw.LoadXml(strData);
            // Backslashes are removed from the task name before searching. This changes the
            // caller's reportField object.
            reportField.TaskName = reportField.TaskName.Replace("\\","");

            if (sortIndex < 0) {
                isExist = xmlw.SearchForAttribute2(null, "check", "Task", reportField.TaskName);
                if (!isExist) {
                    isExist = xmlw.SearchForAttribute2(null, "check", "HelpTopic", reportField.HelpTopic);
                }
            } else {
                isExist = xmlw.SearchForAttribute2(null, "check", "SortIndex", sortIndex.ToString());
            }

            // The attribute updates go to the element found by the search. If nothing matched, no
            // attributes change, but the file is still saved and encrypted again.
            if (isExist) {
                //update the description
                xmlw.UpdateAttribute("Description", reportField.Description);

                //update the Result
                xmlw.UpdateAttribute("Result", reportField.Result);

                // update the Link
                xmlw.UpdateAttribute("Link", reportField.Link);

                // update the arg
                xmlw.UpdateAttribute("Arg", reportField.LinkArgs);

                // Clicked is stored as "1" or "0". MarkItemAsClicked and MarkFixItemAsClicked only
                // ever set "1".
                if (updateClickStatus) {
                    //update the Clicked
                    xmlw.UpdateAttribute("Clicked", "1");
                }
                else {
                    xmlw.UpdateAttribute("Clicked", "0");
                }
            }

            // GetRoot2 is called before SaveXml, as in every report-writing method here.
            xmlw.GetRoot2();

            if (_theNewestReportName.StartsWith("Report")) {

                var indPath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
                xmlw.SaveXml(indPath);
                MiteVel.Utilities.KeyUtilities.Aes.EncryptFile(indPath, indPath, Encoding.UTF8);

            }
        }
        /// <summary>
        /// Marks the check with the given SortIndex string as clicked, rebuilds the report locally,
        /// and asks the UI to refresh its title frame. An empty or non-matching index still
        /// rewrites the file unchanged.
        /// </summary>
        public void MarkItemAsClicked(string sortIndex) {
            string filePath = string.Empty;
            if (_theNewestReportName.StartsWith("Report")) {
              filePath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
            }
             

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) {
                return;
            }

            MiteVel.Utilities.KeyUtilities.XMLWrapper xmlw =
               new MiteVel.Utilities.KeyUtilities.XMLWrapper();
            string strData = string.Empty;
            MiteVel.Utilities.KeyUtilities.Aes.DecryptFileToString(filePath, ref strData, Encoding.UTF8);
            xmlw.LoadXml(strData);
            bool isExist = xmlw.SearchForAttribute2(null, "check", "SortIndex", sortIndex);
            if (isExist) {
                xmlw.UpdateAttribute("Clicked", "1");
            }

            xmlw.GetRoot2();
            if (_theNewestReportName.StartsWith("Report")) {
                var indPath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
                xmlw.SaveXml(indPath);
                MiteVel.Utilities.KeyUtilities.Aes.EncryptFile(indPath, indPath, Encoding.UTF8);
            }

            GetOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
            NotifyPLUpdateUI(0, OCCOperation.PLUpdateTitleFrame, FixType.Performance);
        }

        /// <summary>
        /// Marks the check whose Task attribute equals the title, with backslashes removed, as
        /// clicked and rebuilds the report. Unlike MarkItemAsClicked, it sends no UI notification.
        /// </summary>
        public void MarkFixItemAsClicked(string title) {
            string filePath = string.Empty;
            if (_theNewestReportName.StartsWith("Report")) {
                filePath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
            }


            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) {
                return;
            }

            MiteVel.Utilities.KeyUtilities.XMLWrapper xmlw =
               new MiteVel.Utilities.KeyUtilities.XMLWrapper();
            string strData = string.Empty;
            MiteVel.Utilities.KeyUtilities.Aes.DecryptFileToString(filePath, ref strData, Encoding.UTF8);
            xmlw.LoadXml(strData);
            title = title.Replace("\\", "");
            bool isExist = xmlw.SearchForAttribute2(null, "check", "Task", title);
            if (isExist) {
                xmlw.UpdateAttribute("Clicked", "1");
            }

            xmlw.GetRoot2();
            if (_theNewestReportName.StartsWith("Report")) {
                var indPath = Path.Combine(VCPathManager.ReportFolderPath, _theNewestReportName);
                xmlw.SaveXml(indPath);
                MiteVel.Utilities.KeyUtilities.Aes.EncryptFile(indPath, indPath, Encoding.UTF8);
            }

            GetOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
        }

        /// <summary>
        /// The basic virus check is matched case-insensitively against its localized tile name and
        /// is only marked as clicked. Every other task is re-scored through the security center and
        /// written back as clicked.
        /// </summary>
        public void CheckNext(string helpTopic, string taskId) {
            if(taskId.ToLowerInvariant() == _localize.GetLocalizedResource<string>("OCC","05.01_Tiles_6_basicviruscheck").ToLowerInvariant())
            {
                MarkFixItemAsClicked(taskId);
            }
            else
            {
                string resultTaskId = string.Empty;
                string resultDescription = string.Empty;
                string resultLink = string.Empty;
                string resultLinkArgs = string.Empty;

                // create the check score
                WindowsSecurityCenter wsc = new WindowsSecurityCenter();
                // Looks up the test item by task id first. A result of 0 means no match, so the
                // help topic is tried next.
                int testItem = wsc.GetWSCTestItem(taskId);
                if (testItem == 0) {
                    testItem = wsc.GetWSCTestItemByHelptopic(helpTopic);
                }
            

                // The score and the refreshed texts come from the security center. The returned
                // task id fills both TaskId and TaskName, so UpdateRecord_Click searches by that
                // id.
                int score = wsc.GetWSCForNormal(testItem, ref resultTaskId, ref resultDescription, ref resultLink, ref resultLinkArgs);

                CheckReportField reportField = new CheckReportField() {
                    HelpTopic = helpTopic,
                    TaskId = resultTaskId,
                    TaskName = resultTaskId,
                    Description = resultDescription,
                    Link = resultLink,
                    LinkArgs = resultLinkArgs,
                    Result = score.ToString()
                };

                if (AppCore.HostProcess == VCHostProcess.VCManagementConsole) {
                    // UpdateRecord_Click runs with the default sortIndex, so the search is by task
                    // and then by help topic.
                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().UpdateRecord_Click(reportField, true);

                } else {
                    UpdateRecord_Click(reportField, true);
                }

            }


            // get the report.
            if (AppCore.HostProcess == VCHostProcess.VCManagementConsole) {
                AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().ParseOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
            } else {
                GetOCCReport(_performanceChecks, _systemSettingChecks, _securityChecks);
            }
        }

        /// <summary>
        /// Same routing as FixCheck, with three differences. The updater name is matched
        /// case-sensitively and launched as given, with no existence or signature check. The
        /// external flag is never set. CheckNext does not run afterwards.
        /// </summary>
        public void CheckLaunchApplication(string appName, string appArgs) {
            string destPath = string.Empty;
            if (appName.Contains("PELVOVANUpdt.exe")) {
                  VCCommonFunc.Instance.LaunchProgram(appName, appArgs, "");
            }
            else {
                if (appName == "MITEVELCODE") {
                if (appArgs == "-CREATE_DISC") {
                    string[] cmdparams = new string[] { "-create_disc" };
                    CommandLineParametersXME parameters = new CommandLineParametersXME() { CommandLineParameters = cmdparams };
                    CrossModuleCommunication<CommandLineParametersXME>.Publish(parameters);
                }
            }
                else {
            if (!string.IsNullOrEmpty(appName)) {
                string newappArgs = string.Empty;
                // These three executables are launched elevated through the decrypted batch file.
                // The launch parameter is the full path followed by the arguments, and the working
                // folder is the executable's parent.
                if ((appName.IndexOf("MyMemoryCenter.exe") != -1) || (appName.IndexOf("rstrui.exe") != -1) || (appName.IndexOf("sdclt.exe") != -1)) {
                    newappArgs = appName + " " + appArgs;
                    destPath = Directory.GetParent(appName).ToString();

                    bool res = VCCommonFunc.Instance.OpenVCAdminServic();
                    if (res) {
                        OneClickCareProxy occProxy = new OneClickCareProxy();
                        if (tryOpenHost(ref occProxy)) {
                            FileSecurityManager encFileManager = new FileSecurityManager();
                            string filePath=encFileManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                            if (!string.IsNullOrEmpty(filePath)) {
                                occProxy.LaunchProgramByVCAdmin(filePath, newappArgs, destPath, true);
                                occProxy.Close();
                                encFileManager.DeleteDecryptFile(filePath);
                            }
                        }
                    }
                }
                else if (appName.IndexOf("mmc") != -1) {
                    // As in FixCheck, any name containing "mmc" gets the System32 prefix and
                    // ".exe". For example, "mmc" becomes "C:\Windows\System32\mmc.exe".
                    string path = @"C:\Windows\System32\" + appName + ".exe";
                    destPath = Directory.GetParent(path).ToString();

                    newappArgs = path + " " + appArgs;
                    bool res = VCCommonFunc.Instance.OpenVCAdminServic();
                    if (res) {
                        OneClickCareProxy occProxy = new OneClickCareProxy();
                        if (tryOpenHost(ref occProxy)) {
                            FileSecurityManager encFileManager = new FileSecurityManager();
                            string filePath=encFileManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                             if (!string.IsNullOrEmpty(filePath)) {
                                occProxy.LaunchProgramByVCAdmin(filePath, newappArgs, destPath, true);
                                occProxy.Close();
                                encFileManager.DeleteDecryptFile(filePath);
                            }
                        }
                    }
                }
                else {
                    // need to localize rundll32.exe if it is alone.
                    if (appName.ToUpperInvariant().Equals("RUNDLL32.EXE")) {
                        KnownPathManager kpManager = new KnownPathManager();
                        string app = kpManager.GetSystem32Path();
                        appName = Path.Combine(app, appName);
                    }
                    appArgs = appName + " " + appArgs;
                    // This direct launch uses the three-argument LaunchProgram, without the extra
                    // true flag that FixCheck passes.
                    VCCommonFunc.Instance.LaunchProgram(appName, appArgs,"");
                }

            }
                }
            }
        }

        /// <summary>
        /// Restores the cleaned item with the given index
        /// </summary>
        public void UndoCleaning(int cleanIndex) {
            // The proxy is created with a callback bound to this instance and stored in
            // _proxyUndo, so it stays alive after the method returns and can still receive
            // callbacks. WaitForWcf may replace the proxy through its ref parameter. The rescue is
            // requested only if the connection succeeds, and nothing happens if the admin service
            // cannot be opened.
            bool res = VCCommonFunc.Instance.OpenVCAdminServic();
            if (res) {
                IoloCallBack callback = new IoloCallBack(this);
                InstanceContext instanceContext = new InstanceContext(callback);
                _proxyUndo = new IoloProxy(instanceContext);
                if (IoloProxy.WaitForWcf(ref _proxyUndo, instanceContext)) {
                    _proxyUndo.RescueItem(cleanIndex);
                }
            }
        }

       
        #endregion
        #region Private Methods

        /// <summary>
        /// Starts the fix of a single check
        /// </summary>
        /// <param name="HelpTopic"></param>
        /// <param name="taskId"></param>
        /// <param name="cmdAppName"></param>
        /// <param name="cmdParameter"></param>
        public void BeginFixCheck(string HelpTopic, string taskId, string cmdAppName, string cmdParameter) {
            // Option values "1", "2", "4", "16", "32" and "64" are published to the tuneup module
            // as the matching Options number, tagged with PUBLISHER_FIXITEMS. Any value not
            // listed, including null, goes to FixCheck instead.
            switch (cmdParameter) {
                case "1":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 1, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                case "2":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 2, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                case "4":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 4, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                case "8":
                    // "8" publishes nothing. It only shows an "unsupported" dialog, and only when
                    // CurrentVCVer returns true. Invoke runs the dialog on the UI thread and waits
                    // for it to close before this method continues.
                    if (CurrentVCVer()) {
                        AppCore.UIDispatcher.Invoke((Delegate)new Action(() => {
                            ShowStandardTaskDialog("This function is not supported.", TaskDialogStandardButtons.Ok);
                        }), DispatcherPriority.DataBind);
                    }
                    break;

                case "16":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 16, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                case "32":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 32, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                case "64":
                    CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = 64, EventPublisher = PUBLISHER_FIXITEMS });
                    break;

                default:
                    FixCheck(HelpTopic, taskId, cmdAppName, cmdParameter);
                    break;
            }

            // Every path ends in a notification. The management console sends Started through the
            // contract, and other hosts send PLUpdateTitleFrame locally, both with progress 0 and
            // FixType.All.
            if (AppCore.HostProcess == VCHostProcess.VCManagementConsole) {
                AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI(0, OCCOperation.Started, FixType.All);
            } else {
                NotifyPLUpdateUI(0, OCCOperation.PLUpdateTitleFrame, FixType.All);
            }
        }
        #endregion
    }
}
