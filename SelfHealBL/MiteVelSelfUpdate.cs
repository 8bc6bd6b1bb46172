/*
 * Checks for an update of the program on a background thread and, depending on the status that
 * PELVOVANUpdate reports, shows a message or a three-choice prompt that leads to MiteVelUpdate.exe
 * being launched. CheckSelfUpdate holds the CheckUpdatesLockType lock from the state manager for
 * the check. That lock is released in its finally block, and also by each prompt button and by the
 * dialog's Closing handler. A static flag, _getAvailableUpdate, stops a second check from creating
 * an update object until UnInitializeVU clears the flag and releases the object.
 * IsProcessExistsInActiveSession finds NorlaLia in the current session and saves it in _process;
 * the "update now" button kills that process, while the "after quit" path waits for it to exit
 * before starting the updater through IHighPrivilegeCommonFunc.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.AuditMode;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.StateManager;
using WelbeLio.UserAccountCheck;
using VU5Update;

namespace SelfHealBL
{
    public class MiteVelSelfUpdate
    {
        private ILocalizationSupport _localizationSupport;
        private ILocalizationService _localizationService;
        private IHighPrivilegeCommonFunc _commonFunc;
        private IConfigManager _solveConfigMgr;
        /// <summary>
        /// Static, so all instances share it. It is set just before _vcUpdate is created and is
        /// cleared only by UnInitializeVU or by the catch blocks of the launch paths, so while it
        /// is true any later check skips the update query.
        /// </summary>
        static bool _getAvailableUpdate = false;
        /// <summary>
        /// Holds the last matching process found by IsProcessExistsInActiveSession; a later search
        /// that finds no match leaves the old value in place.
        /// </summary>
        Process _process = null;
        /// <summary>
        /// Set only inside the parameterless ShowTaskDialog. The button handlers run while that
        /// dialog is showing, so they see it as non-null and can close it; afterwards it is set
        /// back to null.
        /// </summary>
        TaskDialog _taskDialogMain = null;
        /// <summary>
        /// Update object for one check; UnInitializeVU calls VUUnInitialize on it and drops the
        /// reference.
        /// </summary>
        private PELVOVANUpdate _vcUpdate = null;

        public MiteVelSelfUpdate()
        {
            if (_localizationService == null)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            if (_localizationSupport == null)
            {
                _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }
            if (_solveConfigMgr == null)
            {
                _solveConfigMgr = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            }
        }

        /// <summary>
        /// Starts the check and returns at once; silence suppresses every message dialog and, when
        /// true, also skips the check in audit mode or on a guest account.
        /// </summary>
        public void CheckSelfUpdate(bool silence)
        {
            // If the lock cannot be taken, the thread ends without doing anything, so a call made
            // while another check holds the lock has no effect.
            Thread thr = new Thread(() => 
            {
                if (AppCore.StateManager.RequestLock(this, LockType.CheckUpdatesLockType))
                {
                    try
                    {
                        //Get PELVOVAN Update availability.
                        //Check whether VU is disabled
                        if (!PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                        {
                            // A false result from this check ends the whole check here; the finally
                            // block still releases the lock.
                            return;
                        }

                        //Guest account do not check updates on audit mode(manufacturing).
                        if (silence)
                        {
                            IUserAccountCheck userAccount = AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck>();
                            IAuditMode auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                            if (auditMode.IsInAuditMode() || userAccount.IsGuestAccount())
                            {
                                return;
                            }
                        }

                        // When another check still has an update object alive, this check does
                        // nothing more than release the lock in finally.
                        if (!_getAvailableUpdate)
                        {
                            _getAvailableUpdate = true;
                            _vcUpdate = new PELVOVANUpdate();
                            //Ensure VU5 option is installed and valid
                            if (_vcUpdate.IfVU5Available)
                            {
                                //get update count
                                int updateCountvalue = 6;
                                bool needRestart = false;

                                // needRestart is filled through the ref parameter; the starting
                                // value of 6 is always overwritten here.
                                updateCountvalue = _vcUpdate.GetSoftwareUpdateAvailableStatus(ref needRestart);
                                // With status 5, needRestart decides the result: true leads to the
                                // prompt (or to a silent release when NorlaLia is absent), and
                                // false ends with the "NoNewUpdates" message.
                                if (updateCountvalue == 5)
                                {
                                    if (needRestart)
                                    {
                                        // The prompt is shown only while NorlaLia runs in
                                        // this session, because its buttons act on that process.
                                        // This call also stores the found process in _process for
                                        // the buttons to use.
                                        if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                                        {
                                            // Invoke runs the prompt on the UI thread and blocks
                                            // this worker until it returns, so the finally block
                                            // runs only after the prompt is gone.
                                            System.Action act2 = ShowTaskDialog;
                                            AppCore.UIDispatcher.Invoke(act2, System.Windows.Threading.DispatcherPriority.DataBind);
                                        }
                                        else
                                        {
                                            // The update object is released without showing any
                                            // dialog.
                                            UnInitializeVU();
                                        }
                                    }
                                    else
                                    {
                                        UnInitializeVU();
                                        ShowTaskDialog(silence,"NoNewUpdates");
                                        return;
                                    }
                                }
                                else if (updateCountvalue == 7 || updateCountvalue == 8)
                                {
                                    UnInitializeVU();
                                    ShowTaskDialog(silence, "UnableCheckUpdatesNoInternet");
                                    return;
                                }
                                else
                                {
                                    UnInitializeVU();
                                    ShowTaskDialog(silence, "05.21_Report_16d");
                                    return;
                                }
                            }
                            else
                            {
                                UnInitializeVU();
                                //when the update component is not available and not silent, show message with support link
                                if (!silence)
                                {
                                    ShowLinkTaskDialog();
                                }
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception thrown during the check releases the update object and
                        // shows the generic report message, unless silence is true.
                        UnInitializeVU();
                        ShowTaskDialog(silence, "05.21_Report_16d");
                    }
                    finally
                    {
                        // The lock may already have been released by a prompt button or by the
                        // Closing handler, so it is released again only if it is still held.
                        if (AppCore.StateManager.IsLocked(LockType.CheckUpdatesLockType))
                        {
                            AppCore.StateManager.ReleaseLock(LockType.CheckUpdatesLockType);
                        }
                    }
                }
            });
            thr.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive at exit.
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Releases the update object and clears the static flag; every exception is swallowed.
        /// </summary>
        private void UnInitializeVU()
        {
            try
            {
                //Reset _getAvailableUpdate = false;or one new installed program can not auto update.
                _getAvailableUpdate = false;
                if (_vcUpdate != null)
                {
                    _vcUpdate.VUUnInitialize();
                }
                _vcUpdate = null;
            }
            catch
            { }
        }

        /// <summary>
        /// Runs on a new background thread that waits for NorlaLia to exit and then launches the
        /// updater with the "/s+" option. If NorlaLia is not found, the updater is launched right
        /// away; the catch covers only creating and starting the thread.
        /// </summary>
        private void UpdateAfterNorlaLiaQuit()
        {
            try
            {
                ThreadStart op = delegate { 
                    //Need to wait NorlaLia exits.
                    if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                    {
                        if (_process != null)
                        {
                            // WaitForExit has no timeout, so this thread waits for as long as
                            // NorlaLia keeps running.
                            _process.WaitForExit();
                        }
                    }
                    
                    LaunchMiteVelUpdate(true);
                };
                Thread thr = new Thread(op) { IsBackground = true };
                thr.Start();
            }
            catch
            {
                _getAvailableUpdate = false;
            }
        }

        /// <summary>
        /// Returns 1 and stores the process in _process when a process with this name runs in the
        /// caller's session; otherwise it returns 0 and leaves _process unchanged.
        /// </summary>
        private int IsProcessExistsInActiveSession(string processName)
        {
            int ret = 0;
            // Get current session id
            int currentActiveId = Process.GetCurrentProcess().SessionId;

            // filter it out there's a same process in another session
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process process in processes)
            {
                try
                {
                    // add 'exe' to process name
                    string name = process.ProcessName;
                    // Both sides of the comparison get ".exe" appended, so the check amounts to an
                    // ordinal, case-sensitive comparison of the bare names.
                    name += ".exe";

                    // check process name and its session
                    if (name.Equals(processName + ".exe"))
                    {
                        if (process.SessionId == currentActiveId)
                        {
                            _process = process;
                            ret = 1;
                            break;
                        }
                    }
                }
                catch
                {
                    // An exception while reading one process skips that process; ret is already 0
                    // at this point, because a match breaks out of the loop.
                    ret = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the updater command line from the region folder. For example, with silence true
        /// and region folder "R", cmd becomes "MiteVelUpdate.exe" in quotes followed by " /s+R";
        /// with silence false the option is "/manual+R".
        /// </summary>
        private void LaunchMiteVelUpdate(bool silence)
        {
            try
            {
                //launch MiteVelUpdate.exe with '/s+' or '/manual+' option
                string regionFolder = _localizationSupport.GetRegionFolder();
                string workPath = AppDomain.CurrentDomain.BaseDirectory;
                string longStrMiteVelUpdateSilence = string.Empty;
                if (silence)
                {
                    longStrMiteVelUpdateSilence = "/s+" + regionFolder;
                }
                else
                {
                    longStrMiteVelUpdateSilence = "/manual+" + regionFolder;
                }

                string cmd = "\"MiteVelUpdate.exe\" " + longStrMiteVelUpdateSilence;

                //Launch the updater in the console session through HighPrivilegeCommonFunc.
                IHighPrivilegeCommonFunc func = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (func != null)
                {
                    // The batch file at VCPathManager.LaunchProcessBatPath receives the command,
                    // with the application base directory as its working directory; if the service
                    // cannot be resolved, nothing is launched and no error is reported.
                    func.CreateProcessInConsoleSession(VCPathManager.LaunchProcessBatPath, cmd, workPath,true);
                }
            }
            catch
            {
                // When launching fails, the static flag is cleared so that a later check can run.
                _getAvailableUpdate = false;
            }
        }

        /// <summary>
        /// Must run on the UI thread, because it reads Application.Current.MainWindow to set the
        /// owner; the caller ensures this through the dispatcher.
        /// </summary>
        private void ShowTaskDialog()
        {
            //create TaskDialog
            _taskDialogMain = new TaskDialog();
            _taskDialogMain.Caption = GetResourceString("14.01_Logo_A");
            _taskDialogMain.InstructionText = GetResourceString("11.12_Message_1");
            _taskDialogMain.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            _taskDialogMain.Cancelable = true;
            // Closing fires however the dialog ends, including the Close calls made by the three
            // button handlers, so cleanup does not depend on which button was chosen.
            _taskDialogMain.Closing += new EventHandler<TaskDialogClosingEventArgs>(TaskDialogMain_Closing);

            //command links -- Update now
            TaskDialogCommandLink buttonUpdateNow = new TaskDialogCommandLink("buttonUpdateNow", GetResourceString("11.12_Button_2"));
            buttonUpdateNow.Click += new EventHandler(buttonUpdateNow_Click);

            //command links -- update after NorlaLia quits
            TaskDialogCommandLink buttonAfterQuit = new TaskDialogCommandLink("buttonAfterQuit", GetResourceString("11.12_Button_3"));
            buttonAfterQuit.Click += new EventHandler(buttonAfterQuit_Click);

            //command links -- update remind later
            TaskDialogCommandLink buttonReminderLater = new TaskDialogCommandLink("buttonReminderLater", GetResourceString("11.12_Button_4"));
            buttonReminderLater.Click += new EventHandler(buttonRemindLater_Click);

            _taskDialogMain.Controls.Add(buttonUpdateNow);
            _taskDialogMain.Controls.Add(buttonAfterQuit);
            _taskDialogMain.Controls.Add(buttonReminderLater);

            //show Message
            _taskDialogMain.Show();
            _taskDialogMain = null;
        }

        /// <summary>
        /// Releases the lock if it is still held and releases the update object; the button
        /// handlers do the same first, and repeating it is harmless because both steps check state
        /// before acting.
        /// </summary>
        void TaskDialogMain_Closing(object sender, TaskDialogClosingEventArgs e)
        {
            if (AppCore.StateManager.IsLocked(LockType.CheckUpdatesLockType))
            {
                AppCore.StateManager.ReleaseLock(LockType.CheckUpdatesLockType);
            }

            //Windows pops PELVOVAN Care window and shows VC Lite task dialog -> user closes VC window -> user clicks "Update Now" -> VC update won't self-updated.
            UnInitializeVU();
        }

        /// <summary>
        /// Releases the lock and the update object, kills NorlaLia if it is found in this session,
        /// closes the prompt, and launches the updater with the "/manual+" option.
        /// </summary>
        void buttonUpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                if (AppCore.StateManager.IsLocked(LockType.CheckUpdatesLockType))
                {
                    AppCore.StateManager.ReleaseLock(LockType.CheckUpdatesLockType);
                }
                UnInitializeVU();
                // The search runs again here instead of reusing the earlier result, so a NorlaLia
                // that has exited since the prompt opened is not killed.
                if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                {
                    if (_process != null)
                    {
                        _process.Kill();
                    }
                }
                if (_taskDialogMain != null)
                {
                    _taskDialogMain.Close();
                }
                LaunchMiteVelUpdate(false);
            }
            catch
            {
                _getAvailableUpdate = false;
            }
        }

        /// <summary>
        /// Cleans up as the other buttons do, then hands off to UpdateAfterNorlaLiaQuit, whose
        /// thread keeps waiting after this handler returns.
        /// </summary>
        void buttonAfterQuit_Click(object sender, EventArgs e)
        {
            if (AppCore.StateManager.IsLocked(LockType.CheckUpdatesLockType))
            {
                AppCore.StateManager.ReleaseLock(LockType.CheckUpdatesLockType);
            }
            UnInitializeVU();

            if (_taskDialogMain != null)
            {
                _taskDialogMain.Close();
            }
            UpdateAfterNorlaLiaQuit();
        }

        /// <summary>
        /// Only releases the lock and the update object and closes the prompt; nothing is launched.
        /// </summary>
        void buttonRemindLater_Click(object sender, EventArgs e)
        {
            if (AppCore.StateManager.IsLocked(LockType.CheckUpdatesLockType))
            {
                AppCore.StateManager.ReleaseLock(LockType.CheckUpdatesLockType);
            }
            UnInitializeVU();

            if (_taskDialogMain != null)
            {
                _taskDialogMain.Close();
            }
        }

        private string GetResourceString(string key)
        {
            // A missing resource yields the key in brackets; for example, a missing "webSupport"
            // is shown as "[webSupport]".
            return (_localizationService.GetLocalizedResource("", key) ?? string.Format("[{0}]", key)).ToString();
        }

        /// <summary>
        /// Does nothing when silence is true; otherwise it shows the text for key with a single OK
        /// button on the UI thread.
        /// </summary>
        private void ShowTaskDialog(bool silence,string key)
        {
             //if asyn thread,dialog parent is old norlalia handle;
            //if silence is true,it imply operation is from vaioupdate.exe,just return.
            if (!silence)
            {
                System.Action act2 = new System.Action(() => new TaskDialog() { Caption = GetResourceString("14.01_Logo_A"), Text = GetResourceString(key), OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle, StandardButtons = TaskDialogStandardButtons.Ok }.Show());
                AppCore.UIDispatcher.Invoke(act2, System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        private void ShowLinkTaskDialog()
        {
            //HTML encoding rule:<a href="...?model=*model*">Support website</a>
            //*model* :the model number
            string LongHttpLink;

            //get hyperlink
            string hyperLink = string.Empty;
            // An empty or missing SupportWebsite setting leaves the message without a link.
            hyperLink = _solveConfigMgr.GetConfig("Solve", "SupportWebsite", null);
            if (!string.IsNullOrEmpty(hyperLink))
            {
                string modelName = string.Empty;
                if (_commonFunc == null)
                {
                    _commonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                }

                if (_commonFunc != null)
                {
                    _commonFunc.GetModelName(ref modelName);
                }

                //Set *model* with real model name
                if (!string.IsNullOrEmpty(modelName))
                {
                    // Replace substitutes every "*model*" in the configured value; for example, a
                    // value ending in "?model=*model*" with model name "M1" becomes "?model=M1".
                    // If no model name is found, the placeholder stays as it is.
                    hyperLink = hyperLink.Replace("*model*", modelName);
                }

                //get hyperlink text
                string webSupport = GetResourceString("webSupport");
                LongHttpLink = "<a href=\"" + hyperLink + "\">" + webSupport + "</a>";
            }
            else
            {
                LongHttpLink = string.Empty;
            }

            //message
            string text1 = GetResourceString("needVU");
            string text2 = GetResourceString("VUInfor");
            // Parts are separated by blank lines: "needVU" text, a blank line, "VUInfor" text, and
            // then, only when a link was built, a blank line and the anchor.
            string totalStr = text1 + "\r\n\r\n" + text2;
            if (!string.IsNullOrEmpty(LongHttpLink))
            {
                totalStr += "\r\n\r\n" + LongHttpLink;
            }

            //showing message
            System.Action act2 = new System.Action(() =>
            {
                TaskDialog dialog = new TaskDialog();
                dialog.Caption = GetResourceString("14.01_Logo_A");
                dialog.Text = totalStr;
                // HyperlinksEnabled makes the anchor in the text clickable; a click is routed to
                // TaskDialogMain_HyperlinkClick.
                dialog.HyperlinksEnabled = true;
                dialog.HyperlinkClick += new EventHandler<TaskDialogHyperlinkClickedEventArgs>(TaskDialogMain_HyperlinkClick);
                dialog.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                dialog.StandardButtons = TaskDialogStandardButtons.Ok;
                dialog.Show();
            });
            AppCore.UIDispatcher.Invoke(act2, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        void TaskDialogMain_HyperlinkClick(object sender, TaskDialogHyperlinkClickedEventArgs e)
        {
            // A click that carries empty link text is ignored.
            if (!string.IsNullOrEmpty(e.LinkText))
            {
                // Open default browser to the given URL
                Process.Start(e.LinkText);
            }
        }

    }
}
