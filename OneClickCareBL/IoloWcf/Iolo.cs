/*
 * Runs ZalsaLia scan, clean and rescue work for one WCF session on worker threads, shows its
 * progress in the shell's progress window and reports results through tray notifications and
 * callbacks. StartClean resets the shared flags, subscribes the handlers, starts the clean thread
 * and then blocks, polling once a second until a handler, the cancel path or a failure sets a
 * flag. The ZalsaLia event handlers write those instance fields and drive the progress value, the
 * description and the final notification. After a clean it may rewrite a BootExecute registry
 * entry and record the run's outcome in an XML file. Helper methods also read, detect and toggle
 * the Windows scheduled defrag.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using MiteVel.Utilities.VCUtilities;
using ZalvaTec.KnownPath;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.ProgressBar;
using WelbeLio.StateManager;
using WelbeLio.Metrics;

namespace OneClickCareBL.IoloWcf
{
    // Note: the ConcurrencyMode MUST be set as Reentrant to support the service instance calling itself during RescueList operation.
    [System.ServiceModel.ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IncludeExceptionDetailInFaults = true)]
    public class Iolo : ITalneniaToolSeviceContract
    {
        /// <summary>
        /// The publisher strings are compared by exact value. FixItems and FixAll select the
        /// clean-then-recheck path; FixAll and SystemTuneup are the only publishers whose outcome
        /// is written to the run-time log.
        /// </summary>
        private const string PUBLISHER_FIXITEMS = "FixItems";
        private const string PUBLISHER_FIXALL = "FixAll";
        private const string PUBLISHER_SYSTEMTUNEUP = "SystemTuneup";
        /// <summary>
        /// Resource section name passed to most localization lookups. Lookups that pass an empty
        /// section use a different resource set.
        /// </summary>
        private const string CURRENT_BLNAME = "OneClickCare";
        // A host without the shell's progress window (the window-less VCAdmin) has none: then
        // the clean runs and nothing is shown, as in OCCProgressBar.
        private IProgressData _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
        /// <summary>
        /// Either service may be absent from the container. Every use of _notification is guarded
        /// by a null check, but _localize is used without one.
        /// </summary>
        private ILocalizationService _localize = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        private INotification _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();

        /// <summary>
        /// The ZalsaLia instance for the current operation. It is replaced by each StartScan,
        /// StartClean, GetRescueList and RescueItem call, and the stop and cancel methods act on
        /// whichever instance is stored at that moment.
        /// </summary>
        private ZalsaLia.ZalsaLia _iolo;
        /// <summary>
        /// Set by the scan-finish handler. It moves non-check progress from the 0–50 half of the
        /// bar into the 50–100 half.
        /// </summary>
        private bool _bScanFinish = false;
        /// <summary>
        /// _bCleanFinish, _bReCheckFinish and _isCancelTuneup are the exit conditions of the wait
        /// loop in StartClean. They are written from event and cancel threads and read by that
        /// loop.
        /// </summary>
        private bool _bCleanFinish = false;
        private bool _bReCheckFinish = false;
        private bool _isCancelTuneup = false;
        /// <summary>
        /// The publisher of the current StartClean. The finish handlers use it to choose which
        /// notification to show.
        /// </summary>
        private string _publisher = string.Empty;
        private CommonFunction _commonFunc = new CommonFunction();
        /// <summary>
        /// True for FixItems/FixAll runs. It switches progress to the three-band mapping and leaves
        /// the scan/clean finish handlers unsubscribed, so only the recheck can end the run
        /// normally.
        /// </summary>
        private bool _isOCCCheck = false;
        private int _ioloInOCCPercent = 0;    // Save the current percentage value because _iolo also calls this function. FOR VCSTD ONLY
        /// <summary>
        /// Second ZalsaLia instance used only for the post-clean recheck. StopScan and
        /// CancelSystemTuneup stop it together with _iolo.
        /// </summary>
        private ZalsaLia.ZalsaLia _recheck = null;
        /// <summary>
        /// The last percentage sent to the bar in non-check mode, kept within 0–100 by the halving
        /// in the progress handler.
        /// </summary>
        private int _ioloProgress = 0;
        /// <summary>
        /// Guards the wait loop's flag test and the non-check progress write. A progress value
        /// therefore cannot be written in the middle of a loop pass that is deciding to exit.
        /// </summary>
        private object _cleanLocker = new object();

        /// <summary>
        /// Native query of the Windows scheduled defrag. GetWinDefragStatus treats a return of 1 as
        /// enabled.
        /// </summary>
        [DllImport("TaskScheduler.dll")]
        private static extern int GetScheduledDefragInformation();

        /// <summary>
        /// Returns at once. The scan runs on its own thread, and any exception there is swallowed,
        /// so callers learn of completion only through the subscribed events.
        /// </summary>
        public void StartScan(ZalsaLia.ZalsaLiaTypes item)
        {
            // The new instance is stored in _iolo before RunScan, so StopScan and
            // CancelSystemTuneup can reach it while the scan runs.
            Thread scan_thred = new Thread(delegate()
            {
                try
                {
                    _iolo = new ZalsaLia.ZalsaLia();
                    _iolo.IoloProgressEvent += _iolo_IoloProgressEvent;
                    _iolo.IoloToolStartEvent += _iolo_IoloToolStartEvent;
                    _iolo.IoloStatusEvent += _iolo_IoloStatusEvent;
                    _iolo.IoloScanFinishEvent += _iolo_IoloScanFinishEvent;
                    _iolo.RunScan(item);

                    // Temp solution for IOLO: After IOLO fires the finish event, need to wait IOLO exec completely. //
                    Thread.Sleep(1000);
                }
                catch
                {
                }
            });

            scan_thred.Start();
        }

        /// <summary>
        /// Blocks the caller until the clean ends, the recheck finishes, the user cancels or the
        /// worker throws. Screen saver and standby stay off for the whole run and are turned back
        /// on at the end.
        /// </summary>
        public void StartClean(ZalsaLia.ZalsaLiaTypes item, string publisher)
        {
            _commonFunc.DisableScreenSaver(true);
            _commonFunc.DisableStandbyHibernate(true);

            // Written by the worker's catch block and read by the polling loop below. It is the
            // only signal that the worker failed.
            bool bException = false;
            // Every progress and finish flag is reset before the worker starts. Otherwise a value
            // left from the last run would end the new wait loop at once.
            _ioloProgress = 0;
            _ioloInOCCPercent = 0;
            _bScanFinish = false;
            _isCancelTuneup = false;
            _bCleanFinish = false;
            _bReCheckFinish = false;
            // Default window title. FixItems/FixAll runs replace it with their own heading.
            var title = _localize.GetLocalizedResource<string>("", "7.20_Heading_1");
            if (publisher == PUBLISHER_FIXITEMS || publisher == PUBLISHER_FIXALL)
            {
                title = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Heading_1a");
                _isOCCCheck = true;        // If MiteVel calls this function, recheck after clean.
            }
            else
            {
                _isOCCCheck = false;
            }
            var description = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.22_Process_4");
            // The progress window must be shown, with its cancel handler attached, before the
            // worker starts, so early progress and tool-start events land in a visible window.
            StartProgressBar(title, description, _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "7.20_LinkedText_7"));

            _publisher = publisher;

            _iolo = new ZalsaLia.ZalsaLia();
            _iolo.IoloProgressEvent += _iolo_IoloProgressEvent;
            _iolo.IoloToolStartEvent += _iolo_IoloToolStartEvent;
           
            _iolo.IoloStatusEvent += _iolo_IoloStatusEvent;
            // In check mode the scan/clean finish handlers stay unsubscribed. Completion then
            // comes only from Recheck_IoloScanFinishEvent, and progress follows the three-band
            // mapping instead of the scan/clean halves.
            if (!_isOCCCheck)
            {
                _iolo.IoloScanFinishEvent += _iolo_IoloScanFinishEvent;
                _iolo.IoloCleanFinishEvent += _iolo_IoloCleanFinishEvent;
            }

            // The worker runs the clean and, in check mode, the recheck. Only an exception changes
            // state that the waiting thread reads directly.
            Thread clean_thred = new Thread(delegate()
            {
                try
                {
                    _iolo.RunClean(item);
                    if (_isOCCCheck)        // If this function is called by MiteVel Plugin, do recheck after clean.
                    {
                        // The recheck uses a fresh ZalsaLia instance whose scan-finish goes to the
                        // recheck handler. That handler is what sets _bReCheckFinish and releases
                        // the lock.
                        var Blogic = AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>();
                        _recheck = new ZalsaLia.ZalsaLia();
                        // Each handler is removed before it is added, so the instance never holds
                        // a handler twice.
                        _recheck.IoloProgressEvent -= _iolo_IoloProgressEvent;
                        _recheck.IoloProgressEvent += _iolo_IoloProgressEvent;
                        _recheck.IoloScanFinishEvent -= Recheck_IoloScanFinishEvent;
                        _recheck.IoloScanFinishEvent += Recheck_IoloScanFinishEvent;
                        // A cancel that arrives during the clean skips the recheck. The wait loop
                        // then exits through _isCancelTuneup.
                        if (!_isCancelTuneup)
                        {
                            Blogic.RecheckDisk(item, _recheck);
                        }
                    }

                    // Temp solution for IOLO: After IOLO fires the finish event, need to wait IOLO exec completely. //
                    Thread.Sleep(1000);
                }
                catch
                {
                    // Power settings are restored here because the loop's own restore runs only
                    // after it notices bException, up to a second later.
                    _commonFunc.DisableScreenSaver(false);
                    _commonFunc.DisableStandbyHibernate(false);
                    bException = true;
                }
               
            });
            clean_thred.Start();

            // Polls once a second. In every pass the exception check comes first, then the
            // completion flags. As long as nothing has finished, it re-shows a progress window
            // that was hidden.
            while (true)
            {
                lock (_cleanLocker)
                {
                    if (bException)
                    {
                        break;
                    }
                    if (_isCancelTuneup || _bCleanFinish || _bReCheckFinish)
                    {
                        break;
                    }

                    // Bring the progress window to front if it is hidden
                    if (_progress != null && !_progress.IsVisible)
                    {
                        _progress.IsVisible = true;
                        
                    }
                }
                Thread.Sleep(1000);
            }

            // Clear the state manager when an exception occurs
            if (bException)
            {
                // The lock is released only if it is still held. The finish and cancel paths may
                // already have released it.
                if (AppCore.StateManager.IsLocked(LockType.OCC))
                {
                    AppCore.StateManager.ReleaseLock(LockType.OCC);
                }
                EndProgressBar(); // Clicked the [Maintenance(PremiumTUNEUP)] button, and Maintenance failed, the progressbar should be ended.
                // The ScanError notification to the VCAdmin host is sent only for non-SystemTuneup
                // publishers.
                if (publisher != PUBLISHER_SYSTEMTUNEUP)
                {
                    if(AppCore.HostProcess == VCHostProcess.VCAdmin)
                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI((int)OCCScanStatus.ScanError, OCCOperation.FullScan, FixType.AllFix);
                }
            }

            // Enable startup Item in windows 8.
            WorkaroundForIOLO();

            // Exactly one outcome is logged, checked in this order: Cancel, then Success, then
            // ReCheck. A run that failed through an exception logs nothing.
            if (publisher == PUBLISHER_FIXALL || publisher == PUBLISHER_SYSTEMTUNEUP)
            {
                // logging last run time of System tuenup
                // User manual stops the tuenup
                if (_isCancelTuneup)
                {
                    CollectLastRunTime(publisher, "Cancel");
                }
                // User continued( click OK button to end processing) after successfully tuenup.
                else if (_bCleanFinish)
                {
                    CollectLastRunTime(publisher, "Success");
                }
                else if (_bReCheckFinish)
                {
                    CollectLastRunTime(publisher, "ReCheck");
                }
            }
            _commonFunc.DisableScreenSaver(false);
            _commonFunc.DisableStandbyHibernate(false);
        }

        /// <summary>
        /// Patches the boot-time registry entry only on 64-bit Windows 6.2 or later. Any failure,
        /// including lack of registry access, is ignored.
        /// </summary>
        private void WorkaroundForIOLO()
        {
            // Workaround for following issue:
            // Enabled startup item in IOLO will forcely induce MiteVel or OCCEXEC launch again.
            // This issue could be restored on VCSTD only
            try
            {
                // Windows 8+
                if (System.Environment.Is64BitOperatingSystem)
                {
                    Version osVer = System.Environment.OSVersion.Version;
                    Version win8 = new Version("6.2");
                    if (osVer >= win8)
                    {
                        ModifySessionManager();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Iolo.exe will add a plugin named iolorgdf32.dll in the lower ASCII character sequence(32 characters each line) in the registry.
        // However the plugin will not work correctly. Must use format as iolorgdf64.dll
        private bool ModifySessionManager()
        {
            // Returns true only if an entry was rewritten and saved. A missing key, a missing
            // value or no matching entry all return false.
            bool bRet = false;
            string regPath = @"SYSTEM\CurrentControlSet\Control\Session Manager";
            string regKeyName = @"BootExecute";
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (null != regKey)
                {
                    // BootExecute is read as a multi-string value. A value of another type gives
                    // null here and is left alone.
                    string[] bootExecute = regKey.GetValue(regKeyName) as string[];
                    if (null != bootExecute && bootExecute.Length > 0)
                    {
                        for (int index = 0; index < bootExecute.Length; index++)
                        {
                            // Only the first entry containing the 32 marker (in any case) is
                            // changed. The loop stops after saving it.
                            if (bootExecute[index].ToLowerInvariant().Contains("iolorgdf32"))
                            {
                                // The token between the first and second space is replaced. For
                                // example "cmd iolorgdf32.dll x" becomes "cmd iolorgdf64 x". An
                                // entry without a second space makes Remove throw, the catch
                                // swallows the error, and the value stays unchanged.
                                int firstBlank = bootExecute[index].IndexOf(' ');
                                int secondBlank = bootExecute[index].IndexOf(' ', firstBlank + 1);
                                bootExecute[index] = bootExecute[index].Remove(firstBlank + 1, secondBlank - firstBlank - 1);
                                bootExecute[index] = bootExecute[index].Insert(firstBlank + 1, "iolorgdf64");
                                regKey.SetValue(regKeyName, bootExecute, Microsoft.Win32.RegistryValueKind.MultiString);
                                bRet = true;
                                break;
                            }
                        }
                    }
                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        #region // logging last run time of System Tuneup //

        /// <summary>
        /// Writes the last run time, the publisher and the outcome into SystemTuneupInfo.xml under
        /// ProgramData. Returns true when the save succeeds. An IOException is retried at once, up
        /// to four attempts in total. Any other exception ends the attempts. If any attempt failed,
        /// the file is deleted at the end.
        /// </summary>
        private bool CollectLastRunTime(string type, string status)
        {
            bool bRet = false;
            bool clearLogFile = false;
            int retryCount = 0;
            KnownPathManager manger = new KnownPathManager();
            var filePath = manger.GetProgramDataPath() + @"\Sony Corporation\VAIO Care\PremiumTools\";
            var fileName = filePath + @"SystemTuneupInfo.xml";

            while (retryCount < 4)
            {
                try
                {
                    // When the file is missing, its folder is created if needed and a new document
                    // is built from an XML declaration and an empty RootNode.
                    XmlDocument xml = new XmlDocument();
                    if (System.IO.File.Exists(fileName))
                    {
                        xml.Load(fileName);
                    }
                    else
                    {
                        if (!System.IO.Directory.Exists(filePath))
                        {
                            System.IO.Directory.CreateDirectory(filePath);
                        }
                        XmlDeclaration xMLDeclaration = xml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                        xml.XmlResolver = null;
                        xml.LoadXml("<RootNode/>");
                        XmlElement root = xml.DocumentElement;
                        xml.InsertBefore(xMLDeclaration, root);
                    }

                    XmlNode rootNode = xml.DocumentElement;
                    // A root with children is expected to hold a SystemTuneup element. If it does
                    // not, indexing gives null, the access throws, the generic catch runs and the
                    // file is deleted.
                    if (rootNode.HasChildNodes)
                    {
                        var parentNode = xml.GetElementsByTagName(PUBLISHER_SYSTEMTUNEUP)[0];
                        if (parentNode.HasChildNodes)
                        {
                            // Only the first child of SystemTuneup is updated, and only its
                            // attributes named LastRunTime, Type and Result. Other attributes are
                            // left unchanged.
                            var infoNode = parentNode.FirstChild;
                            XmlAttributeCollection infoAttrs = infoNode.Attributes;
                            for (int i = 0; i < infoAttrs.Count; i++)
                            {
                                switch (infoAttrs[i].Name)
                                {
                                    case "LastRunTime":
                                        // The invariant culture keeps the stored timestamp format,
                                        // such as 2000/01/31 13:05:09, the same on every locale.
                                        infoAttrs[i].Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                        break;
                                    case "Type":
                                        infoAttrs[i].Value = type;
                                        break;
                                    case "Result":
                                        infoAttrs[i].Value = status;
                                        break;
                                }
                            }
                        }
                        // First user to run System Tuneup
                        else
                        {
                            // An empty SystemTuneup element receives the new Info node as its
                            // first child.
                            var infoNode = CreateInfoNode(xml, type, status);
                            parentNode.PrependChild(infoNode);
                        }
                    }
                    // User never runs OCC after fresh installation
                    else
                    {
                        // An empty root receives a new SystemTuneup element wrapping a new Info
                        // node.
                        var parentNode = xml.CreateElement(PUBLISHER_SYSTEMTUNEUP);
                        var infoNode = CreateInfoNode(xml, type, status);
                        parentNode.AppendChild(infoNode);
                        xml.DocumentElement.AppendChild(parentNode);
                    }

                    // Save SystemTuneupInfo.xml
                    xml.Save(fileName);
                    bRet = true;
                }
                // file is read only
                catch (System.IO.IOException)
                {
                    // Read-only or locked files land here. The loop retries immediately, without a
                    // delay, until retryCount reaches 4.
                    bRet = false;
                    clearLogFile = true;
                    retryCount++;
                    continue;
                }
                catch 
                {
                    // A non-IO failure breaks out through the break below after a single attempt.
                    bRet = false;
                    clearLogFile = true;
                }
                break;
            }
            if (clearLogFile)
            {
                DeleteFile(fileName);
            }

            return bRet;
        }

        /// <summary>
        /// Deletes the file if it exists and ignores any error, so a failure while clearing the log
        /// never reaches the caller.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            try
            {
                if (System.IO.File.Exists(fileName))
                    System.IO.File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an Info element with the three attributes read by the update branch. The
        /// timestamp uses the same invariant format, so later updates keep the file consistent.
        /// </summary>
        private XmlNode CreateInfoNode(XmlDocument xml, string type, string status)
        {
            XmlNode infoNode = xml.CreateElement("Info");
            XmlAttribute re_Attr = xml.CreateAttribute("LastRunTime");
            re_Attr.Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            XmlAttribute re_Type = xml.CreateAttribute("Type");
            re_Type.Value = type;
            XmlAttribute re_Result = xml.CreateAttribute("Result");
            re_Result.Value = status;
            infoNode.Attributes.Append(re_Attr);
            infoNode.Attributes.Append(re_Type);
            infoNode.Attributes.Append(re_Result);
            return infoNode;
        }

        #endregion // logging last run time of System Tuneup //

        #region // Scan Event (Only for Recheck after clean)//
        /// <summary>
        /// Ends a check-mode run. It fills the bar, sets _bReCheckFinish to release the wait loop,
        /// restores power settings, notifies the user, releases the lock and hides the window.
        /// FixItems gets no message, and FixAll gets the localized completion message.
        /// </summary>
        private void Recheck_IoloScanFinishEvent(string result)
        {
            if (_progress != null)
                _progress.Progress = 100;
            _bReCheckFinish = true;
            _commonFunc.DisableScreenSaver(false);
            _commonFunc.DisableStandbyHibernate(false);
            if (null != _notification)
            {
                if(_publisher == PUBLISHER_FIXITEMS)
                {
                }
                else if (_publisher == PUBLISHER_FIXALL)
                {
                    var msg = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_5");
                    _notification.NotifyUserAsync(false, msg, "-performance");
                }
                _notification.SetSystemTrayIconAsync(SystemStateIcon.Default);
                var tooltipText = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.3.3_Heading_2");
                _notification.SetSystemTrayTooltipAsync(tooltipText);
            }
            if (AppCore.StateManager.IsLocked(LockType.OCC))
            {
                AppCore.StateManager.ReleaseLock(LockType.OCC);
            }
            EndProgressBar();
        }
        #endregion // Scan Event //

        /// <summary>
        /// Waits up to five one-second polls for an instance to appear, so a stop sent just after a
        /// start can still reach it. If _iolo exists, both it and any recheck are stopped.
        /// </summary>
        public void StopScan()
        {
            for (int i = 0; i < 5; i++)
            {
                if (_iolo != null)
                {
                    _iolo.StopScanning();
                    if (_recheck != null)
                    {
                        _recheck.StopScanning();
                    }
                    return;
                }
                else if (_recheck != null)
                {
                    _recheck.StopScanning();
                    return;
                }

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Like StopScan, it polls up to five times. It stops only _iolo and leaves any recheck
        /// instance alone.
        /// </summary>
        public void StopClean()
        {
            for (int i = 0; i < 5; i++)
            {
                if (_iolo != null)
                {
                    _iolo.StopCleaning();
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The WCF callback channel of the latest GetRescueList or RescueItem call. The worker
        /// threads use this field because OperationContext.Current exists only on the service
        /// call's own thread.
        /// </summary>
        private ITalneniaToolCallBack _callBack;
        /// <summary>
        /// Returns at once. The rescue list string comes back later through GetRescueListCallBack,
        /// sent from the worker thread.
        /// </summary>
        public void GetRescueList()
        {
            _callBack = OperationContext.Current.GetCallbackChannel<ITalneniaToolCallBack>();
            Thread getRescueList_thred = new Thread(delegate()
            {
                _iolo = new ZalsaLia.ZalsaLia();
                string result = _iolo.GetRescueList();
                _callBack.GetRescueListCallBack(result);
                Thread.Sleep(1000);
            });

            getRescueList_thred.Start();
        }

        /// <summary>
        /// Restores one rescue item on a worker thread, then reports its ID through
        /// OnRescueFinishCallBack. The callback is sent when RescueItem returns normally.
        /// </summary>
        public void RescueItem(int ID)
        {
             _callBack = OperationContext.Current.GetCallbackChannel<ITalneniaToolCallBack>();
            Thread rescueItem_thread = new Thread(delegate()
            {
                
                _iolo = new ZalsaLia.ZalsaLia();
                _iolo.RescueItem(ID);
                _callBack.OnRescueFinishCallBack(ID);

                Thread.Sleep(1000);
            });

            rescueItem_thread.Start();
        }

        // To test the connect
        public void TryToCommunication()
        {
        }
        #region // Iolo Result //
        /// <summary>
        /// Sets the flag that moves non-check progress into the second half of the bar.
        /// </summary>
        void _iolo_IoloScanFinishEvent(string result)
        {
            _bScanFinish = true;
        }

        /// <summary>
        /// Ends a non-check clean. It sets _bCleanFinish first so StartClean's loop can exit, hides
        /// the bar, builds a result summary from the XML result and notifies the user. If parsing
        /// fails, the finally block still notifies, and the lock is released afterwards.
        /// </summary>
        void _iolo_IoloCleanFinishEvent(string result)
        {
            _bCleanFinish = true;
            EndProgressBar();

            string ioloInfo = string.Empty;
            try
            {
                _commonFunc.DisableScreenSaver(false);
                _commonFunc.DisableStandbyHibernate(false);
                XmlDocument xmld = new XmlDocument();
                xmld.XmlResolver = null;
                xmld.LoadXml(result);
                // Expects an Iolo element whose children are tool results. If there is none, the
                // [0] access throws, the catch runs, and the finally block still sends whatever
                // summary was built.
                XmlNodeList ioloGUI = xmld.GetElementsByTagName("Iolo");
                var buildVersion = VCCommonFunc.Instance.GetBuildVersion();
                foreach (XmlNode tool in ioloGUI[0].ChildNodes)
                {
                    switch (tool.Name)
                    {
                        case "PCCleanup":
                            {
                                // When IsRunInThirtyDays is true, zero is reported instead of the
                                // tool's value. A non-integer value makes ToInt32 throw, and the
                                // summary is cut off at that tool.
                                string savedDisk = VCCommonFunc.Instance.IsRunInThirtyDays() ? "0" : tool.InnerXml;
                                int savedDiskMB = System.Convert.ToInt32(savedDisk);
                                // Exactly 1 MB uses a singular message. Every other value,
                                // including 0, goes into the formatted message.
                                if (1 == savedDiskMB)
                                {
                                    ioloInfo = ioloInfo + _localize.GetLocalizedResource<string>("", "7.20_Results_5b1") + "\r\n";   // Disk Cleaner freed up 1 MB of disk space.
                                }
                                else
                                {
                                    ioloInfo = ioloInfo + string.Format(_localize.GetLocalizedResource<string>("", "7.20_Results_5b"), savedDisk) + "\r\n";
                                }
                                WelbeLio.Metrics.MetricsController.LogItem(ApplicationIDEnum.CareDesktop, buildVersion, "SystemTuneUp", "DiskClean");
                            }
                            break;
                        case "DiskDefrag":
                            {
                                string defragInfo = VCCommonFunc.Instance.IsRunInThirtyDays() ? "0" : tool.InnerXml;
                                string spaceString = defragInfo;
                                // Keeps at most the first four characters, for example "12.345"
                                // becomes "12.3". A value that reduces to exactly "0.00" (such as
                                // "0.004") is shown as "0".
                                if (defragInfo.Length > 3)
                                {
                                    spaceString = defragInfo.Substring(0, 4);
                                }
                                if (spaceString.Equals("0.00"))
                                {
                                    spaceString = "0";
                                }
                                ioloInfo = ioloInfo + string.Format(_localize.GetLocalizedResource<string>("", "7.20_Results_5a"), spaceString) + "\r\n";
                                WelbeLio.Metrics.MetricsController.LogItem(ApplicationIDEnum.CareDesktop, buildVersion, "SystemTuneUp", "DiskDefrag");
                            }
                            break;
                        case "RegistryDefrag":
                            {
                                ioloInfo = ioloInfo +
                                           _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_regdefrag") +
                                           ": " +
                                           _localize.GetLocalizedResource<string>(CURRENT_BLNAME,
                                                                                  "5.28_RegistryDefragWindowbootup") +
                                           "\r\n";
							   WelbeLio.Metrics.MetricsController.LogItem("SystemTuneUp", "RegistryDefrag");
                            }
                            break;
                        default:
                            // Unknown task found
                            break;
                    }
                }

                // An Iolo element with no children replaces the summary with the localized no-task
                // text.
                if (0 == ioloGUI[0].ChildNodes.Count)
                {
                    ioloInfo = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.5.4_Title_2");
                    ioloInfo = ioloInfo + ": " + _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.6.06_Message_1a");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (null != _notification)
                {
                    // The summary text is shown only for other publishers, such as SystemTuneup,
                    // and only if it is not empty. FixAll shows a fixed message, and FixItems
                    // shows none. The tray icon and tooltip are reset in every case.
                    if (_publisher == PUBLISHER_FIXITEMS)
                    {
                    }
                    else if (_publisher == PUBLISHER_FIXALL)
                    {
                        var msg = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_5");
                        _notification.NotifyUserAsync(false, msg, "-performance");
                    }
                    else
                    {
                        // Notify to System Tray, If it is system tuenup
                        if(ioloInfo != string.Empty)
                        _notification.NotifyUserAsync(false, ioloInfo, string.Empty);
                    }
                    
                    _notification.SetSystemTrayIconAsync(SystemStateIcon.Default);
                    var tooltipText = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.3.3_Heading_2");
                    _notification.SetSystemTrayTooltipAsync(tooltipText);
                }
            }
            if (AppCore.StateManager.IsLocked(LockType.OCC))
            {
                AppCore.StateManager.ReleaseLock(LockType.OCC);
            }
        }

        /// <summary>
        /// Sets the progress description for the tool that is starting. The scan and clean sets use
        /// different resource keys, and the last four tools get a localized branding prefix. An
        /// unknown tool name gives an empty description.
        /// </summary>
        public void _iolo_IoloToolStartEvent(string tool, bool IsScan)
        {
            var dispStr = string.Empty;
            var branding = string.Empty;
            if (IsScan)
            {
                branding = (string)_localize.GetLocalizedResource("", "05.20_Text_5");
                switch (tool)
                {
                    case "DiskDefrag":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_DiskDefragmenter_2");
                        break;
                    case "PCCleanup":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_DiskCleaner_2");
                        break;
                    case "RegistryCompactor":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_RegistryDef_2");
                        break;
                    case "RegistryCleaner":
                        dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "05.00_Tiles_6_regclean");
                        break;
                    case "MemCompact":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_3a");
                        break;
                    case "NetBooster":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_1a");
                        break;
                    case "ProgramAccelerator":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_2a");
                        break;
                    default:
                        // Unknown task found
                        break;
                }
            }
            else
            {
                branding = (string)_localize.GetLocalizedResource("", "05.20_Text_18");
                switch (tool)
                {
                    case "DiskDefrag":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_DiskDefragmenter_1");
                        break;
                    case "PCCleanup":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_DiskCleaner_1");
                        break;
                    case "RegistryCompactor":
                        dispStr = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_RegistryDef_1");
                        break;
                    case "RegistryCleaner":
                       dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "05.00_Tiles_6_regclean");
                        break;
                    case "MemCompact":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_3a");
                        break;
                    case "NetBooster":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_1a");
                        break;
                    case "ProgramAccelerator":
                    	dispStr = branding + " " + (string)_localize.GetLocalizedResource("", "08.40_LinkedName_2a");
                        break;
                    default:
                        // Unknown task found
                        break;
                }
            }

            // The description is not changed once cancel has begun, so the cancel message set by
            // CancelSystemTuneup stays on screen.
            if(!_isCancelTuneup && _progress != null)
                _progress.Description = dispStr;
        }

        /// <summary>
        /// Maps a tool's 0–100 progress onto the whole bar. Outside check mode, the scan fills the
        /// first half and the clean the second: 40 shows as 20 before scan-finish and as 70 after
        /// it.
        /// </summary>
        void _iolo_IoloProgressEvent(int progress)
        {
            if (_isOCCCheck)
            {
                // Check mode splits the bar into three bands of 33, one per phase. In the first
                // band, 60 gives 20. Once a phase reaches 99 or 100 (which gives 33), the next
                // event moves into the next band, so 30 then shows 43.
                var exceptDiskCleanProgress = progress / 3;
                if (_ioloInOCCPercent < 33)
                {
                    _ioloInOCCPercent = exceptDiskCleanProgress;
                }

                else if ((33 <= _ioloInOCCPercent) && (_ioloInOCCPercent < 66))
                {
                    // At an exact band boundary, a repeated full-scale report (33) is ignored.
                    // Without this, a second 100 would jump straight from 33 to 66 and skip the
                    // middle phase.
                    if (!(33 == _ioloInOCCPercent && 33 == exceptDiskCleanProgress))
                        _ioloInOCCPercent = exceptDiskCleanProgress + 33;
                }

                else if (66 <= _ioloInOCCPercent && 99 > _ioloInOCCPercent)
                {
                    // At 99 or more no branch matches, so the value stays at 99. For example, 100
                    // in the last band gives 33+66=99, and later events are ignored.
                    if (!(66 == _ioloInOCCPercent && 33 == exceptDiskCleanProgress))
                        _ioloInOCCPercent = exceptDiskCleanProgress + 66;
                }
                if (!_isCancelTuneup && _progress != null)
                {
                    _progress.Progress = _ioloInOCCPercent;
                }
            }
            else
            {
                if (_bScanFinish)
                {
                    _ioloProgress = 50 + progress / 2;
                }
                else
                {
                    _ioloProgress = progress / 2;
                }
                // This write is taken under the lock, so it cannot overlap a wait-loop pass that
                // is re-showing or leaving the window.
                lock (_cleanLocker)
                {
                    if (!_isCancelTuneup && _progress != null)
                    {
                        _progress.Progress = _ioloProgress;
                    }
                }
            }          
        }

        void _iolo_IoloStatusEvent(string curentTool)
        {
        }

        #endregion // Iolo Result //
        /// <summary>
        /// Resets and shows the progress window. The handler is removed before it is added, so
        /// repeated starts leave OnCancel attached once. Without a progress service it does
        /// nothing.
        /// </summary>
        public void StartProgressBar(string title, string desc, string toolBranding = null)
        {
            if (_progress == null)
                return;
            _progress.CancelRequested -= OnCancel;
            _progress.CancelRequested += OnCancel;
            _progress.Progress = 0;
            _progress.Title = title;
            _progress.Description = desc;
            _progress.IsVisible = true;
            _progress.ToolBranding = toolBranding;
        }
        /// <summary>
        /// Detaches the cancel handler and hides the window. A later cancel click therefore no
        /// longer reaches this session.
        /// </summary>
        public void EndProgressBar()
        {
            if (_progress == null)
                return;
            _progress.CancelRequested -= OnCancel;
            _progress.ToolBranding = String.Empty;
            _progress.IsVisible = false;
        }

        public void OnCancel(object sender, EventArgs eventArgs)
        {
            CancelSystemTuneup();
        }

        #region // CancelSystemTuenup //       

        /// <summary>
        /// Sets the cancel flag first. The StartClean loop exits within about a second, and
        /// progress and description updates stop. It then releases the lock, resets the tray and
        /// shows the cancelling text.
        /// </summary>
        public void CancelSystemTuneup()
        {
            _isCancelTuneup = true;

            if (AppCore.StateManager.IsLocked(LockType.OCC))
            {
                AppCore.StateManager.ReleaseLock(LockType.OCC);
            }
            if (null != _notification)
            {
                _notification.SetSystemTrayIconAsync(SystemStateIcon.Default);
                var tooltipText = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "01.3.3_Heading_2");
                _notification.SetSystemTrayTooltipAsync(tooltipText);
            }

            if (_progress != null)
                _progress.Description = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.20_Text_4");
            // The background thread stops both instances and waits a second for them to wind down
            // before hiding the window. The caller is never blocked by this wait.
            new Thread(delegate()
            {
                try
                {
                    _commonFunc.DisableScreenSaver(false);
                    _commonFunc.DisableStandbyHibernate(false);
                    if (_iolo != null)
                    {                        
                        _iolo.StopScanning();                        
                    }

                    if (_recheck != null)
                    {
                        _recheck.StopScanning();
                    }
                }
                catch
                {
                }
                // If 9 CFU interacts with IOLO and 9 runs cancel-calling, more likely 9 crashes.
                // Must make sure the Cancel-calling could wait IOLO complete ending.
                Thread.Sleep(1000);
                EndProgressBar();
                if (AppCore.HostProcess == VCHostProcess.VCAdmin)
                    AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>().NotifyPLUpdateUI((int)OCCScanStatus.ScanError, OCCOperation.FullScan, FixType.AllFix);
            }) { IsBackground = true }.Start();
        }

        #endregion // CancelSystemTuenup //

        /// <summary>
        /// Returns true only when the native query returns 1. Any other code counts as disabled.
        /// </summary>
        public bool GetWinDefragStatus()
        {
            bool isEnabled = false;
            int errCode = GetScheduledDefragInformation();

            if (errCode == 1)
            {
                isEnabled = true;
            }

            return isEnabled;
        }

        /// <summary>
        /// Compares each process's main module name, ignoring case, with either defrag executable.
        /// Processes whose module can't be read throw and are skipped, so a defrag process in that
        /// state is not detected.
        /// </summary>
        public bool IsWindowDfgRunning()
        {
            bool isDefragRunning = false;
            string processNameWin8 = "dfrgui";
            string processNameWin7 = "defrag";
            Process[] processesAll = Process.GetProcesses();

            for (int i = 0; i < processesAll.Length; i++)
            {
                Process tempProcess = processesAll[i];

                try
                {
                    if (tempProcess.MainModule.ModuleName.ToLowerInvariant().Equals(processNameWin8 + ".exe") ||
                        tempProcess.MainModule.ModuleName.ToLowerInvariant().Equals(processNameWin7 + ".exe"))
                    {
                        isDefragRunning = true;
                        break;
                    }
                }
                catch
                { }


            }

            return isDefragRunning;
        }

        /// <summary>
        /// Runs schtasks through LaunchProgram to enable or disable the Windows ScheduledDefrag
        /// task. The outcome of the command is not checked.
        /// </summary>
        public void ToggleWinDefrag(bool turnOn)
        {
            KnownPathManager pathManager = new KnownPathManager();
            string pathSchtasks = pathManager.GetSystem32Path() + @"\schtasks.exe";
            string scriptCommand = string.Empty;

            if (turnOn)
            {
                scriptCommand = pathSchtasks + " /change /TN \"Microsoft\\Windows\\Defrag\\ScheduledDefrag\" /enable";
                VCCommonFunc.Instance.LaunchProgram(pathSchtasks, scriptCommand, string.Empty, true);
            }
            else
            {
                scriptCommand = pathSchtasks + " /change /TN \"Microsoft\\Windows\\Defrag\\ScheduledDefrag\" /disable";
                VCCommonFunc.Instance.LaunchProgram(pathSchtasks, scriptCommand, string.Empty, true);
            }
        }
    }
}
