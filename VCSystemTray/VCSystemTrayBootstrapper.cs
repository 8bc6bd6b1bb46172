// <summary>
//    Bootstrapper class that extends WelbeLio.App.BaseBootstrapper class.
//    Additional behavior enhancements such as catalog creation, module loading etc
//    could be performed in this class.
// </summary>
namespace VCSystemTray
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Xml;

    using Microsoft.Win32;

    using MiteVel.Utilities;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;

    using WelbeLio.App;
    using WelbeLio.CrossProcessCommunication;
    using WelbeLio.Eula;
    using ZalvaTec.KnownPath;
    using WelbeLio.Logger;
    using WelbeLio.Localization;
    using WelbeLio.Metrics;
    using WelbeLio.PubSub;
    using WelbeLio.Utilities;

    using VCSystemTray.HelpPos;
    using VCSystemTray.Properties;
    using VCSystemTray.View;
    using VCSystemTray.Wcf;

    using VUAgentLib;

    /// <summary>
    /// Custom Bootstrapper class to initialize module specific settings
    /// </summary>
    public class VCSystemTrayBootstrapper : BaseBootstrapper
    {
        /// <summary>
        /// Enumerator of the setting config files
        /// </summary>
        private enum ConfigType
        {
            /// <summary>
            /// UpdateSetting
            /// </summary>
            UpdateSetting = 1,

            /// <summary>
            /// OneClickCareSetting
            /// </summary>
            OneClickCareSetting,

            /// <summary>
            /// SystemTuneupSetting
            /// </summary>
            SystemTuneupSetting,

            /// <summary>
            /// MetricsSetting
            /// </summary>
            MetricsSetting,

            /// <summary>
            /// HDDSetting
            /// </summary>
            HDDSetting
        }

        #region Mitevel support

        /// <summary>
        /// Vaio care registry optoin key
        /// </summary>
        private const string MITEVEL_OPTION_KEY = "SOFTWARE\\Sony Corporation\\PELVOVAN Care\\Options";

        /// <summary>
        /// Vaio care registry option path
        /// </summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = "SOFTWARE\\Sony Corporation\\PELVOVAN Care";

        /// <summary>
        /// Vaio care config path
        /// </summary>
        private const string VC_DATA_PATH = "\\Sony Corporation\\PELVOVAN Care\\";

        /// <summary>
        /// True string expression
        /// </summary>
        private const string STR_TRUE = "true";

        /// <summary>
        /// False string expression
        /// </summary>
        private const string STR_FALSE = "false";

        /// <summary>
        /// VUAgent setting: NotifyNewInfoAtRegularIntervals
        /// </summary>
        private const string NOTIFY_NEWINFO_ATREGULARINTERVALS = "NotifyNewInfoAtRegularIntervals";

        /// <summary>
        /// VUAgent setting: NotifyOnlyHighPriorityInformation
        /// </summary>
        private const string NOTIFY_ONLYHIGHPRIORITYINFORMATION = "NotifyOnlyHighPriorityInformation";

        /// <summary>
        /// VUAgent setting: AutoInstallUpdates
        /// </summary>
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";

        /// <summary>
        /// VUAgent setting: AutoInstallOnlyCriticalUpdates
        /// </summary>
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";

        /// <summary>
        /// VUAgent setting: EnableSelfUpdate
        /// </summary>
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";

        /// <summary>
        /// Value of VUAgent setting
        /// </summary>
        private const string VAULE = "value";

        /// <summary>
        /// The IMetricsUploadController instance
        /// </summary>
        private WelbeLio.APIs.IMetricsUploadController _metricsUploadController;

        /// <summary>
        /// Register system tray application.
        /// </summary>
        private const string RESTART_STR = "VCSystemTray";

        /// <summary>
        /// Start system tray application when user logon.
        /// </summary>
        /// <param name="strCommandLine">A specifies the command line to register for restart.</param>
        /// <param name="restartFlag">A combination of zero or more restart flags for restart conditions.</param>
        /// <returns>If the function succeeds, RegisterApplicationRestart returns S_OK, otherwise it returns a standard error code.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern uint RegisterApplicationRestart(string strCommandLine, RestartFlags restartFlag);

        /// <summary>
        /// Gets the session id of the active console session.
        /// </summary>
        /// <returns>The session id of the console session</returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint WTSGetActiveConsoleSessionId();

        #endregion

        /// <summary>
        /// Event signalled when the host plugins are loaded
        /// </summary>
        private static System.Threading.EventWaitHandle eventHandleNet;

        /// <summary>
        /// Flag indicating the EULA had to be displayed at launch
        /// </summary>
        private bool _EULAPopFlag = false;

        /// <summary>
        /// The command line arguments saved while the EULA is displayed
        /// </summary>
        private string[] _commandLine = null;

        /// <summary>
        /// Cached list of the valid features.xml paths
        /// </summary>
        private List<string> _featureFolderList = new List<string>();

        /// <summary>
        /// Restart flags enumerator
        /// </summary>
        public enum RestartFlags : int
        {
            /// <summary>
            /// ZERO
            /// </summary>
            ZERO = 0,

            /// <summary>
            /// Do not restart for crashes.
            /// </summary>
            RESTART_NO_CRASH = (1 << 0),

            /// <summary>
            /// Do not restart for hangs.
            /// </summary>
            RESTART_NO_HANG = (1 << 1),

            /// <summary>
            ///  Do not restart for patching or upgrade. This flag applies only to applications that are upgradeable.
            /// </summary>
            RESTART_NO_PATCH = (1 << 2),

            /// <summary>
            /// Do not restart for restart, shutdown, or log off.
            /// </summary>
            RESTART_NO_REBOOT = (1 << 3)
        }

        /// <summary>
        /// Initializes a new instance of the VCSystemTrayBootstrapper class.
        /// </summary>
        /// <param name="commandLineArguments">
        /// Hold commandLineArguments passed to the application
        /// </param>
        public VCSystemTrayBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)        /*base handles initializing the aggregate catalog in MEF*/
        {
            // subscribe to Command Publisher to catch Command-line parameters
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowHelpFromVC, DispatchThread.UIThread);

            // subscribe to launch VCAgentServer.exe
            CrossModuleCommunication<PluginLoadXME>.Subscribe(LogVCSystemTrayLaunch, DispatchThread.BackgroundExecute);
        }

        /// <summary>
        /// Open VCAgentServer.exe
        /// </summary>
        /// <param name="obj">PluginLoadXME object</param>
        private void LogVCSystemTrayLaunch(PluginLoadXME obj)
        {
            // PluginInitialization publishes two PluginLoadXME messages, and only the last one
            // carries both flags. The agent is therefore started after every plugin has loaded,
            // not on the ModuleInitializer message.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                this.OpenVCAgentServer();
            }
        }

        /// <summary>
        /// Configures all host catalogs added here would form the composite catalog. Here we explictly ask the MEF container
        /// to load the types exported in MOD Body. Although MOD Body is already referenced in MOD Shell it requests loading 
        /// only when main window is activated. So we explcitly load them here at launch time.
        /// </summary>
        /// <param name="aggregateCatalog">The catalog container that holds MEF types to be loaded</param>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            // This assembly's exports are added so that MainWindow can be resolved from the
            // container in CreateShell.
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MainWindow).Assembly));

            // The tray's notifications (INotification) are made here, so that those the other
            // hosts send over the command channel are taken from the start.
            AppCore.ApplicationService.GetInstanceOf<WelbeLio.APIs.INotification>();
        }

        /// <summary>
        /// ConfigureHost method is really common for the entire host to initialize host specific features like Multi-Threading, Database etc
        /// </summary>
        protected override void ConfigureHost()
        {
            // Register the application as a restart application
            RegisterApplicationRestart(RESTART_STR, RestartFlags.ZERO);

            //Initialize host process
            AppCore.HostProcess = VCHostProcess.VCSystemTray;

            //initialize host culture info
            ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            ILocalizationSupport hostCulture = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            // new CultureInfo throws for a name it does not recognise, which stops host
            // configuration.
            localizationService.SetUICulture(new CultureInfo(hostCulture.GetCurrentCultureName()));

            // initial host resource
            localizationService.AssignResourcesForPlugin(null, Resources.ResourceManager);
            // Resources registered with a null plugin are the host's own. The scope is set to Host
            // after they are registered.
            localizationService.LocalizationScope = LocalizationScope.Host;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalHostReady, DispatchThread.BackgroundExecute);
        }

        /// <summary>
        /// Set the event when Plugin Setup,Load,Initialize is over
        /// </summary>
        /// <param name="obj">Notify the information</param>
        private static void SignalHostReady(PluginLoadXME obj)
        {
            // A named manual-reset event lets other processes learn by name that plugin loading
            // has finished, and it stays signalled once set. Only the last PluginLoadXME, with
            // both flags, sets it. The static field keeps a handle referenced, so the named event
            // stays open while this process runs.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                eventHandleNet = new EventWaitHandle(false, EventResetMode.ManualReset, "vcsystemtraystateevent");
                eventHandleNet.Set();
            }
        }

        /// <summary>
        /// Configures Default services - these are services that run only at the VAIO Care orchestrator level and not at any module level
        /// </summary>
        protected override void ConfigureDefaultServices()
        {
            // The base call comes first so that Logger exists before the log name is set.
            base.ConfigureDefaultServices();

            // host logger specific settings
            this.Logger.SetLogName("VCSystemTray.log");

            // Open system tray service and save update setting with new thread.
            Thread serviceInitilization = new Thread(this.StartHosts) { Priority = ThreadPriority.BelowNormal, Name = "VAIO SystemTray Initialization Thread", IsBackground = true };
            // A background thread never keeps the process alive on exit. Startup continues without
            // waiting for the listener.
            serviceInitilization.Start();
        }

        /// <summary>
        /// To start WCF communication listener
        /// </summary>
        private void StartHosts()
        {
            //// Create and start Engin metrics data upload thread
            this._metricsUploadController = new MetricsUploadController();

            //// create WCF communication
            CrossProcessCommunicationHost listenerHost = new CrossProcessCommunicationHost();
            // The metrics controller is held in a field, so it stays referenced after this thread
            // ends.
            listenerHost.Open();
        }

        /// <summary>
        /// Start VCAgentServer.exe process and log event.
        /// </summary>
        /// <param name="firstAcceptEula">Whether the EULA has just been accepted</param>
        private void OpenVCAgentServer(bool firstAcceptEula = false)
        {
            // This runs off the caller's thread. All failures are swallowed, so a failed agent
            // start never reaches the plugin-load publisher.
            new Thread(() =>
            {
                try
                {
                    // If agreed EULA, launch VCAgentServer with -s parameter to start immediate check for update
                    if (VCCommonFunc.IsEUALAccepted())
                    {
                        LaunchProcess launchProcess = new LaunchProcess();

                        // LogVCSystemTrayLaunch passes no argument, so that path starts the agent
                        // with an empty parameter.
                        if (firstAcceptEula == true)
                        {
                            launchProcess.OpenVCAgentServic(true, "AcceptEULA");
                        }
                        else
                        {
                            launchProcess.OpenVCAgentServic(true, string.Empty);
                        }
                    }

                    // The launch is logged whether or not the EULA is accepted.
                    MetricsController.LogItem("MiteVelLaunch", "VCSystemTrayLaunch", "Start", null);
                }
                catch
                {
                  // Eat exception
                }
            }) { Priority = ThreadPriority.Normal, Name = "VAIO SystemTray Open VCAgent Thread", IsBackground = true }.Start();
        }

        /// <summary>
        /// Creates the shell for our application to run
        /// This method represents Template Method DP
        /// </summary>
        /// <returns>
        /// MainWindow - MOD loads MainWindow in workspace
        /// </returns>
        protected override Window CreateShell()
        {
            this.Logger.Log("Application Command Line Parameters:", Category.Info, Priority.Low);
            if (this.CommandLineArguments != null && this.CommandLineArguments.Length > 0)
            {
                // Aggregate throws on an empty sequence, which the Length check above prevents.
                // The arguments are joined with single spaces.
                this.Logger.Log(this.CommandLineArguments.Aggregate((sentence, next) => sentence + " " + next), Category.Info, Priority.High);
            }
            
            // This runs on every launch, before the EULA gate, so even launches that exit below
            // clear the folder.
            this.DeleteIntelData();

            bool isUserLogon = false;

            if (!VCCommonFunc.IsEUALAccepted())
            {
                this._EULAPopFlag = true;
                // If it's not console session, display none and exit
                if (Process.GetCurrentProcess().SessionId != (long)WTSGetActiveConsoleSessionId())
                {
                    // Application.Shutdown only requests the exit. Environment.Exit stops the
                    // process here, so none of the code below runs.
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }

                // The arguments are moved into _commandLine and the originals are blanked, so
                // nothing reading CommandLineArguments acts on them before the EULA is accepted.
                // PluginInitialization republishes the saved copy once acceptance is confirmed.
                if (this.CommandLineArguments != null && this.CommandLineArguments.Length > 0)
                {
                    this._commandLine = new string[this.CommandLineArguments.Length];
                    for (int i = 0; i < this.CommandLineArguments.Length; i++)
                    {
                        // The compare ignores case, so -userlogon and -UserLogon also count.
                        if (this.CommandLineArguments[i].ToUpperInvariant().Equals("-USERLOGON"))
                        {
                            isUserLogon = true;
                        }
                        this._commandLine[i] = this.CommandLineArguments[i];
                        this.CommandLineArguments[i] = string.Empty;
                    }
                }

                // While the EULA is unaccepted, only a launch carrying -USERLOGON may go on to
                // show it. Any other launch exits quietly.
                if (!isUserLogon)
                {
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }

                // The EULA is shown only from the console session, with no shell process running,
                // and when the first step was not answered No. Every other case exits.
                if (this.IsDisplayEULA() && !this.IsEULANotAccept())
                {
                    EulaBL eulaBL = new EulaBL();
                    eulaBL.CreateGloableEvent();

                    // Launch Shell with parameter to display EULA.
                    this.LaunchShellToDisplayEULA();
                    if (EulaBL._eulaAppceptedGlobalEvent != null)
                    {
                        // This blocks the UI thread with no timeout until the event is signalled.
                        // If the event was not created, there is no wait, and an unaccepted EULA
                        // ends the process at the check below.
                        EulaBL._eulaAppceptedGlobalEvent.WaitOne();
                    }

                    // Being woken does not by itself mean acceptance, so acceptance is read again.
                    // Anything other than acceptance ends the process.
                    if (!VCCommonFunc.IsEUALAccepted())
                    {
                        Application.Current.Shutdown();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            }
            else
            {
                 // EULA is already accepted, clear the EULA state flags.
                VCCommonFunc.DeleteSEULAFlag(EULAStateFlag.WaitingVCAgentServer);
                VCCommonFunc.DeleteSEULAFlag(EULAStateFlag.DisplayingEula);
            }

            // The main window is resolved from the MEF container. AppClosing is attached to
            // Application.Exit, so it runs on every normal shutdown.
            MainWindow mainWindow = this.Container.GetExportedValue<MainWindow>();
            Application.Current.Exit += mainWindow.AppClosing;
            return mainWindow;
        }

        /// <summary>
        /// Delete INTEL data folder will save in program data
        /// </summary>
        private void DeleteIntelData()
        {
            try
            {
                KnownPathManager knownPathManager = new KnownPathManager();
                string strIntelTelPath = knownPathManager.GetProgramDataPath();

                string releasePath = strIntelTelPath + "\\Sony Corporation\\PELVOVAN Care\\inteldata";
                if (Directory.Exists(releasePath))
                {
                    DirectoryInfo diInfo = new DirectoryInfo(releasePath);
                    DirectoryInfo[] subDirInfos = diInfo.GetDirectories();
                    FileInfo[] files = diInfo.GetFiles();
                    foreach (FileInfo f in files)
                    {
                        File.Delete(f.FullName);
                    }

                    FileInfo[] subfiles;
                    foreach (DirectoryInfo subDir in subDirInfos)
                    {
                        subfiles = subDir.GetFiles();
                        foreach (FileInfo subf in subfiles)
                        {
                            File.Delete(subf.FullName);
                        }

                        Directory.Delete(subDir.FullName, true);
                    }

                    // Files are removed before the recursive deletes. Any locked file throws, the
                    // catch ends the cleanup, and whatever remains is left as it is.
                    Directory.Delete(releasePath, true);
                }
            }
            catch
            {
                // Eat exception
            }
        }

        /// <summary>
        /// To judge weather we display the EULA or not from the current session env and current running shell process
        /// When VAIO Care is in the seesion0,we don't display it 
        /// When NorlaLia process is running, we don't display the EULA because we can't let NorlaLia as foreground window.
        /// </summary>
        /// <returns>True:Need display; False:Shoudn't display</returns>
        private bool IsDisplayEULA()
        {
            bool isDisplay = false;
            try
            {
                if (Process.GetCurrentProcess().SessionId != (long)WTSGetActiveConsoleSessionId())
                {
                    return isDisplay;
                }

                // Any running process with this name blocks the EULA, whichever session owns it.
                if (Process.GetProcessesByName("NorlaLia").Length > 0)
                {
                    return isDisplay;
                }

                isDisplay = true;
            }
            catch
            {
                // Any failure while querying sessions or processes counts as do not display.
                isDisplay = false;
            }

            return isDisplay;
        }

        /// <summary>
        /// Whether the step eula is it accpet.
        /// </summary>
        /// <returns>True: Not accpet; False: Accpet.</returns>
        private bool IsEULANotAccept()
        {
            bool result = false;
            EulaBL eula = new EulaBL();
            EULAResult step1State = eula.GetSEULAState();
            // Only an explicit No counts as not accepted. Any other state lets the EULA be shown.
            if (step1State == EULAResult.No)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Allows the specified process to set the foreground window.
        /// Launch NorlaLia with DisplayEULA parameter. Let the process to be foreground in NorlaLia. 
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processID);

        /// <summary>
        /// Launch shell to show EULA.
        /// </summary>
        private void LaunchShellToDisplayEULA()
        {
            try
            {
                // Call NorlaLia with "DISPLAYEULA" to display the EULA.  
                Process objProcess = Process.Start("norlalia.exe", "DISPLAYEULA");
                // The started process is allowed to bring its EULA window to the foreground, which
                // Windows otherwise restricts for a process started from the background.
                // Process.Start can return null when no new process is started. Id then throws,
                // and the catch logs it.
                AllowSetForegroundWindow(objProcess.Id);
            }
            catch (Exception ex)
            {
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start norlalia.exe to display the EULA: " + ex.Message, Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Check weather is the first instance of application
        /// </summary>
        /// <returns>The flag indicates if IsFirstInstance</returns>
        protected override bool ValidateRunningHostProcesses()
        {   
            bool isFirstInstance = true;
            
            // Create global sync event object
            bool isCreatedSElementFlag = false;
            bool isCreated = false;
            string[] arguments = Environment.GetCommandLineArgs();

            // Create or retrieve the global sync event.
            // 'Global\' prefix is for compatibility in the Terminal Sevices.
            App._interProcessGlobalEvent = GetEventHandle("Global\\VCSystemTray_Snyc_Event", out isCreatedSElementFlag);

            // GetCommandLineArgs puts the executable path at index 0, so the switch must be the
            // first real argument. The event is set only when it already existed. It is
            // manual-reset, so it stays signalled and releases the waiter in every running
            // instance. The halting process itself always exits here.
            if (arguments.Length > 1 && arguments[1].ToLowerInvariant().Equals("/haltall"))
            {
                // Stop all instance of application
                if (!isCreatedSElementFlag)
                {
                    if (App._interProcessGlobalEvent != null)
                    {
                        App._interProcessGlobalEvent.Set();
                    }
                }

                Environment.Exit(0);
            }
            
            // Create or retrieve the global sync event.
            // 'Local\' has several different levels of isolation including, accessible by parent and sub-processes
            // 'Local\' provides inter-process communication within a login session
            App._interProcessEvent = GetEventHandle("VCSystemTray_Snyc_Event", out isCreated);

            // The unprefixed name lives in the session-local namespace, so this check allows one
            // instance per logon session. A later instance forwards its full argument list, with
            // the executable path at index 0, and exits before any setup runs.
            if (!isCreated)
            {
                // Another instance is already running
                isFirstInstance = false;

                CrossProcessCommunicationProxy proxy = new CrossProcessCommunicationProxy();
                proxy.SendCommand(VCHostProcess.VCSystemTray, arguments);
                Environment.Exit(0);
            }

            // These run only in the first instance of the session. TransformSettings ends the
            // process for /transformsettings or /launchbyvcloader, so those modes never reach the
            // shell.
            this.HaltAllThreadStart();
            this.TransformSettings(arguments);
            return isFirstInstance;
        }

        /// <summary>
        /// Open new thread and check event status of interProcessGlobalEvent 
        /// </summary>
        private void HaltAllThreadStart()
        {
            // The watcher waits with no timeout. Shutdown is marshalled to the UI dispatcher
            // because the Application must be shut down from its own thread. If the dispatcher is
            // null when the signal arrives, nothing happens.
            new Thread(() =>
            {
                if (App._interProcessGlobalEvent != null)
                {
                    App._interProcessGlobalEvent.WaitOne();
                    if (AppCore.UIDispatcher != null)
                    {
                        Action action = () =>
                        {
                            Application.Current.Shutdown();
                        };

                        AppCore.UIDispatcher.Invoke(action);
                    }
                }
            })
            { Priority = ThreadPriority.Normal, IsBackground = true }.Start();
        }

        /// <summary>
        /// Get event handle for determin system tray process is only running one to read settings.
        /// </summary>
        /// <param name="ewhName">The name of event wait handle</param>
        /// <param name="isCreated">The event handle creeated flag</param>
        /// <returns>Return event wait handle</returns>
        private static EventWaitHandle GetEventHandle(string ewhName, out bool isCreated)
        {
            EventWaitHandle syncEvent = null;
            bool notExisting = false;
            bool unauthorized = false;
            bool createdNew = false;

            // There29 are three cases:
            // (1) The first instance of this application.
            // (2) Subsequent instances run by a user who has rights for the global event.
            // (3) Subsequent instances run by a user who does not have rights for the global event.
            try
            {
                // Open the global event (SyncEvent) if it already exists.
                syncEvent = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                notExisting = true;
            }
            catch (UnauthorizedAccessException)
            {
                unauthorized = true;
            }

            // Get the WorldSID
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // The access rules use the translated account name of the world SID, so they match the
            // local name of that group in any system language.
            NTAccount account = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
            string accountName = account.ToString();

            // Not existing
            if (notExisting)
            {
                try
                {
                    // If the global event (sync) does not exist, create it.
                    // Only if the user is running as administrator.
                    EventWaitHandleSecurity eventSecurity = new EventWaitHandleSecurity();

                    // Deny the WorldSID access to the Sync Event
                    EventWaitHandleAccessRule accessRule = new EventWaitHandleAccessRule(
                        accountName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Deny);

                    // Deny entries are checked ahead of allow entries, so later openers asking for
                    // default rights cannot wait on or set the event. Their OpenExisting fails
                    // with UnauthorizedAccessException, which sends them into the branch below.
                    // The creator keeps the handle it got at creation.
                    eventSecurity.AddAccessRule(accessRule);

                    // Allow the WorldSID access to read the permission of Sync Event
                    accessRule = new EventWaitHandleAccessRule(
                        accountName,
                        EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions,
                        AccessControlType.Allow);

                    eventSecurity.AddAccessRule(accessRule);

                    // Create the Sync Event.
                    syncEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out createdNew, eventSecurity);
                }
                catch
                {
                    syncEvent = null;
                }
            }
            else if (unauthorized)
            {
                try
                {
                    // Open an existing wait handle with rights to change the handle’s ACL, 
                    // but not to modify the state or wait on the handle.
                    syncEvent = EventWaitHandle.OpenExisting(
                        ewhName,
                        EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);

                    // Get the ACL for this wait handle.
                    EventWaitHandleSecurity security = syncEvent.GetAccessControl();

                    // Deny the world rights to do anymore than read or change the 
                    // ACL on this event handle.
                    EventWaitHandleAccessRule accessRule = new EventWaitHandleAccessRule(
                        accountName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Deny);

                    // Removing the deny entry and adding an allow entry for the same rights lets
                    // this and later openers wait on and set the event. The reopen with default
                    // rights below depends on that.
                    security.RemoveAccessRule(accessRule); // Remove the rule when we granted this global object to the WorldSID

                    // Allow the debugger to still sync up to the same wait handle.
                    accessRule = new EventWaitHandleAccessRule(
                        accountName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Allow);

                    security.AddAccessRule(accessRule);

                    // Save the new ACL on the wait handle.
                    syncEvent.SetAccessControl(security);

                    // Reopen the same wait handle for ourselves.
                    syncEvent = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (UnauthorizedAccessException)
                {
                    // A null handle from here or from the creation branch must be tolerated. The
                    // /haltall branch and HaltAllThreadStart both check for it and then do
                    // nothing.
                    syncEvent = null; // Failed to get a handle. The global event has been associated to another process.
                }
                catch
                { /* Eat exception */
                }
            }

            // isCreated is true only when this call created the event. Opening an existing event
            // through either branch leaves it false. A failed creation, which also returns null,
            // leaves it false too. The caller treats false as another instance already running.
            isCreated = createdNew;
            return syncEvent;
        }

        /// <summary>
        /// This process called by the CreateShell() method.
        /// When the module loads, the PluginInitialization passes in the catalog
        /// so the session initializer is able to load the module.
        /// </summary>
        /// <param name="aggregateCatalog">
        /// The composed catalog.
        /// The initializer passes this to the session service.
        /// </param>
        protected override void PluginInitialization(AggregateCatalog aggregateCatalog)
        {
            // This is a second EULA gate. Anything reaching plugin loading without acceptance ends
            // here, so no plugin is loaded while the EULA is unaccepted.
            if (!VCCommonFunc.IsEUALAccepted())
            {
                Application.Current.Shutdown();
                Environment.Exit(0);
            }

            DateTime nowTime = DateTime.Now;
            bool isWaited;
            FeaturesLoader loader = new FeaturesLoader(this.Logger);
            loader.PopulatePlugins();
            foreach (PluginDefinition plugin in loader.Plugins)
            {
                //// Flag used by logger to show how much time was waited in this user control's loader
                isWaited = false;
                if (AppCore.HostProcess == VCHostProcess.VCAgentServer || AppCore.HostProcess == VCHostProcess.VCSystemTray)
                {
                    // The start time is reset for each plugin, so the logged figure is the wait
                    // for this plugin only.
                    nowTime = DateTime.Now;
                    isWaited = true;

                    // If the MEF container is being loaded by another plugin running inside a separate thread
                    // we need to wait for that operation to complete, before the current thread can lock the MEF 
                    // container and proceed with loading the current plugin. This lock ensures MEF container is
                    // loaded one DLL at a time in a multi threaded load scenario
                    do
                    {
                        // WaitOne only waits for the lock to be released. LockMEFContainer(this)
                        // is what claims it, and a false return sends the loop back to wait. The
                        // lock is released after each plugin's assemblies are added, so the
                        // container is fed one plugin at a time.
                        AppCore.StateManager.MEFContainerLock.WaitOne();
                    }
                    while (!AppCore.StateManager.LockMEFContainer(this));
                }

                if (isWaited)
                {
                    this.Logger.Log(string.Format("Waited {0} ms in Loader", (DateTime.Now - nowTime).TotalMilliseconds), Category.Info, Priority.Medium);
                }

                // The BL assembly is loaded before the PL assembly. Each one is skipped on its own
                // when it is missing, unsigned or on the special list.
                if (this.IsAvailableAssembly(plugin.FullNameBL))
                {
                    this.LoadPluginAspect(plugin.FullNameBL, plugin.PluginName, aggregateCatalog);
                }

                if (this.IsAvailableAssembly(plugin.FullNamePL))
                {
                    this.LoadPluginAspect(plugin.FullNamePL, plugin.PluginName, aggregateCatalog);
                }

                //// release the MEF container lock
                AppCore.StateManager.LockMEFContainer(null);
            }

            // Order matters here. The ModuleInitializer message goes out first. Then comes the
            // message with both flags, which SignalHostReady and LogVCSystemTrayLaunch react to.
            CrossModuleCommunication<PluginLoadXME>.Publish(
                new PluginLoadXME()
                {
                    EventTarget = "ModuleInitializer",
                    LoadEvent = true
                });

            // Notify that PluginSetup, PluginLoad, PluginInitialize is over
            CrossModuleCommunication<PluginLoadXME>.Publish(
                new PluginLoadXME()
                {
                    LoadEvent = true,
                    InitializedEvent = true
                });

            // Only a launch that had to show the EULA and got it accepted publishes AcceptEULA
            // with -enableTask. It also replays the saved command line, so a help request made on
            // that launch still runs.
            if (this._EULAPopFlag && VCCommonFunc.IsEUALAccepted())
            {
                CrossPluginCommandXME crossCommand = new CrossPluginCommandXME()
                {
                    Data = null,
                    Command = "AcceptEULA",
                    Parameter = "-enableTask"
                };
                CrossModuleCommunication<CrossPluginCommandXME>.Publish(crossCommand);

                if (this._commandLine != null && this._commandLine.Length > 0)
                {
                    CommandLineParametersXME commandLineParamaters = new CommandLineParametersXME()
                    {
                        CommandLineParameters = this._commandLine
                    };
                    CrossModuleCommunication<CommandLineParametersXME>.Publish(commandLineParamaters);
                }
            }
        }

        /// <summary>
        /// To determine if plugin assembly exists in application folder
        /// </summary>
        /// <param name="pluginPath">The plugin assembly path</param>
        /// <returns>if the plugin assemebly availability</returns>
        protected bool IsAvailableAssembly(string pluginPath)
        {
            // A missing file is rejected before the signature check.
            if (!File.Exists(pluginPath))
            {
                return false;
            }

            bool isAvailable = false;

            // Check digital sign for plugin.
            if (ExtractHelper.VerifyDigitalSignature(pluginPath))
            {
                // A validly signed file is still refused when it is on the special list.
                if (!ExtractHelper.IsSpecialDLLs(pluginPath))
                {
                    isAvailable = true;
                }
            }
            else
            {
                return false;
            }

            return isAvailable;
        }

        /// <summary>
        /// Transfer settings from regsitry to local config files
        /// </summary>
        /// <param name="args">Argumnet keys which is for transfer from VAIO Care</param>
        private void TransformSettings(string[] args)
        {      
            // The list includes the executable path at index 0. The first recognised switch wins,
            // because both branches end the process.
            foreach (string strName in args)
            {
                if (strName.ToLowerInvariant().Equals("/transformsettings"))
                {
                    // The features file is refreshed even when the Options key is absent.
                    this.CopyFeaturesXml();
                    try
                    {
                        // The key is opened read-only for the migration. The parent key is
                        // reopened writable below only to delete Options.
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(MITEVEL_OPTION_KEY, false);
                        if (rk != null)
                        {
                            KnownPathManager knownP = new KnownPathManager();
                            string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                            string strConfigPath = strCommonAppdataPath + "Config";
                            // File.Copy in the save methods needs the Config folder to exist.
                            if (!Directory.Exists(strConfigPath))
                            {
                                Directory.CreateDirectory(strConfigPath);
                            }

                            // Each writer copies its template only when the target file is
                            // missing. Existing config files are kept, and only the migrated keys
                            // in them are overwritten.
                            this.SaveUpdateSetting(rk, "Config\\UpdateSetting.config");
                            this.SaveOCCSetting(rk, "Config\\OneClickCareSetting.config");
                            this.SaveSystemTuneSetting(rk, "Config\\SystemTuneupSetting.config");
                            this.SaveMetricsSetting(rk, "Config\\MetricsSetting.config");
                            this.SaveAdvanceSetting(rk, "Config\\HDDSetting.config");

                            // The read handle is closed before the parent key is opened for
                            // writing.
                            rk.Close();

                            // delete registry key MiteVel.
                            RegistryKey orkMiteVel = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                            if (orkMiteVel != null)
                            {
                                // DeleteSubKey throws if Options has child subkeys or if write
                                // access to the machine hive is denied. The catch swallows the
                                // exception, and the key stays.
                                orkMiteVel.DeleteSubKey("Options");
                                orkMiteVel.Close();
                            }
                        }
                    }
                    catch
                    {
                        // Eat exception
                    }

                    // Migration mode always ends the process here, whether or not the key existed.
                    Environment.Exit(0);
                }
                else if (strName.ToLowerInvariant().Equals("/launchbyvcloader"))
                {
                    this.SaveUpdateSettingToVU();
                    // This mode only sends the saved update preferences to the agent and never
                    // shows the tray.
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Copy feature.xml from correct locale path
        /// </summary>
        private void CopyFeaturesXml()
        {
            try
            {
                KnownPathManager knownP = new KnownPathManager();
                string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                string strConfigFile = strCommonAppdataPath + "features.xml";

                if (File.Exists(strConfigFile))
                {
                    // The old copy is deleted first because File.Copy does not overwrite. If the
                    // locale file is missing or not in the accepted list, nothing replaces it, and
                    // no features.xml remains.
                    File.Delete(strConfigFile);
                }

                ILocalizationSupport langPath = new LocalizationSupport();
                string strLocalePath = Path.Combine(langPath.GetLangPath(), "features.xml");
                string strOutCorrectFielPath = string.Empty;
                // The locale path must equal one of the accepted paths exactly, including case and
                // separators.
                if (this.IsCorrectFeaturesPath(strLocalePath, ref strOutCorrectFielPath))
                {
                    if (File.Exists(strLocalePath))
                    {
                        File.Copy(strOutCorrectFielPath, strConfigFile);
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Save update settings from registry to config file.
        /// </summary>
        /// <param name="rk">Registry key which VAIO Care stores</param>
        /// <param name="strConfig">The config file to save</param>
        private void SaveUpdateSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get value from registry.
                    object valueDlCritical = rk.GetValue("DLCritical");
                    string dlCritical = (valueDlCritical == null) ? "-1" : valueDlCritical.ToString();

                    object valueRecommend = rk.GetValue("DLRecommend");
                    string recommend = (valueRecommend == null) ? "-1" : valueRecommend.ToString();

                    object valueCheckForUpdate = rk.GetValue("OptionCheckForUpdates");
                    string checkForUpdate = (valueCheckForUpdate == null) ? "-1" : valueCheckForUpdate.ToString();

                    bool isExistUpdateSetting = false;
                    // "-1" stands for a missing value, so a value actually stored as -1 is also
                    // treated as absent. The install flags are migrated only when both DLCritical
                    // and DLRecommend are present. OptionCheckForUpdates is migrated on its own.
                    if (dlCritical != "-1" && recommend != "-1")
                    {
                        isExistUpdateSetting = true;
                    }

                    bool isExistNotifySetting = false;
                    if (checkForUpdate != "-1")
                    {
                        isExistNotifySetting = true;
                    }

                    // Checking the strConfig file exneeds. 
                    // Create UpdateSetting.config file if not exist.
                    if (isExistUpdateSetting || isExistNotifySetting)
                    {
                        KnownPathManager knownP = new KnownPathManager();
                        string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                        string strUpdateConfigFile = strCommonAppdataPath + strConfig;
                        // The template is copied only when the target is missing. Without a
                        // template, SetConfigSetting cannot load the file, and each write is
                        // silently dropped.
                        if (!File.Exists(strUpdateConfigFile))
                        {
                            ILocalizationSupport langPath = new LocalizationSupport();
                            string strUpdateLocalePath = Path.Combine(langPath.GetLangPath(), strConfig);
                            string strOutCorrectFielPath = string.Empty;
                            if (this.IsCorrectConfigPath(strUpdateLocalePath, ConfigType.UpdateSetting, ref strOutCorrectFielPath))
                            {
                                if (File.Exists(strUpdateLocalePath))
                                {
                                    File.Copy(strOutCorrectFielPath, strUpdateConfigFile);
                                }
                            }
                        }

                        // Write dlCritical and dlRecommend to UpdateSetting.strConfig
                        if (isExistUpdateSetting)
                        {
                            // Legacy pair (DLCritical, DLRecommend) maps as follows. (0,0) writes
                            // AutoInstallUpdates false and AutoInstallOnlyCriticalUpdates false.
                            // (1,0) writes true and true. Any other pair, such as (1,1) or (0,1),
                            // writes true and false.
                            if ("0" == dlCritical && "0" == recommend)
                            {
                                this.SetConfigSetting(strUpdateConfigFile, AUTO_INSTALL_UPDATES, STR_FALSE);
                            }
                            else
                            {
                                this.SetConfigSetting(strUpdateConfigFile, AUTO_INSTALL_UPDATES, STR_TRUE);
                            }

                            if ("1" == dlCritical && "0" == recommend)
                            {
                                this.SetConfigSetting(strUpdateConfigFile, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(strUpdateConfigFile, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, STR_FALSE);
                            }
                        }
                        
                        // Write OptionCheckForUpdates to strConfig
                        if (isExistNotifySetting)
                        {
                            // Any OptionCheckForUpdates value other than "1" writes false.
                            if ("1" == checkForUpdate)
                            {
                                this.SetConfigSetting(strUpdateConfigFile, "MiteVelUpdates", STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(strUpdateConfigFile, "MiteVelUpdates", STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Save OneClickCare settings from registry to config file.
        /// </summary>
        /// <param name="rk">Registry key which VAIO Care stores</param>
        /// <param name="strConfig">The config file to save</param>
        private void SaveOCCSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get OneClickCareSetting from registry.
                    object valueOptionOCC = rk.GetValue("OptionOneClick");
                    string valueOneClick = (valueOptionOCC == null) ? "-1" : valueOptionOCC.ToString();

                    object valueInterval = rk.GetValue("OptionOneRun");
                    string interval = (valueInterval == null) ? "-1" : valueInterval.ToString();

                    object valueWeekDay = rk.GetValue("OptionOneRunDay");
                    string weekDay = (valueWeekDay == null) ? "-1" : valueWeekDay.ToString();

                    object valueTime = rk.GetValue("OptionOneRunTime");
                    // OptionOneRunTime must be a DWORD. Any other type makes the cast throw, and
                    // the catch skips the whole OneClickCare migration, including OptionPerfCare.
                    int time = (valueTime == null) ? -1 : (int)valueTime;

                    // Get Performance OptionPerfCare from registry.
                    object valueOptionPerfCare = rk.GetValue("OptionPerfCare");
                    string valuePerfCare = (valueOptionPerfCare == null) ? "-1" : valueOptionPerfCare.ToString();
                    
                    bool isExistsOCCSetting = false;
                    // The OneClickCare keys are written only when all four values exist.
                    // OptionPerfCare is migrated on its own.
                    if ("-1" != valueOneClick && "-1" != interval && "-1" != weekDay && -1 != time)
                    {
                        isExistsOCCSetting = true;
                    }

                    bool isExistsPerfCareSetting = false;
                    if ("-1" != valuePerfCare)
                    {
                        isExistsPerfCareSetting = true;
                    }

                    // Checking the strConfig file exneeds. 
                    // Create OneClickCareSetting.config file if not exist.
                    if (isExistsOCCSetting || isExistsPerfCareSetting)
                    {
                        KnownPathManager knownP = new KnownPathManager();
                        string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                        string strOCCConfigFile = strCommonAppdataPath + strConfig;
                        if (!File.Exists(strOCCConfigFile))
                        {
                            ILocalizationSupport langPath = new LocalizationSupport();
                            string strOCCLocalePath = Path.Combine(langPath.GetLangPath(), strConfig);
                            string strOutCorrectFielPath = string.Empty;
                            if (this.IsCorrectConfigPath(strOCCLocalePath, ConfigType.OneClickCareSetting, ref strOutCorrectFielPath))
                            {
                                if (File.Exists(strOCCLocalePath))
                                {
                                    File.Copy(strOutCorrectFielPath, strOCCConfigFile);
                                }
                            }
                        }

                        // Write OneClickCareSetting keys to strConfig
                        if (isExistsOCCSetting)
                        {
                            if ("1" == valueOneClick)
                            {
                                this.SetConfigSetting(strOCCConfigFile, "RunStatusCheck", STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(strOCCConfigFile, "RunStatusCheck", STR_FALSE);
                            }

                            string sInterval = string.Empty;
                            // An interval other than "0", "1" or "2" writes an empty
                            // OptionInterval.
                            switch (interval)
                            {
                                case "0":
                                    sInterval = "Weekly";
                                    break;

                                case "1":
                                    sInterval = "BiWeekly";
                                    break;

                                case "2":
                                    sInterval = "Monthly";
                                    break;
                            }

                            this.SetConfigSetting(strOCCConfigFile, "OptionInterval", sInterval);
                            // The weekday is copied exactly as stored, with no mapping.
                            this.SetConfigSetting(strOCCConfigFile, "OptionOneRunDay", weekDay);
                            // The legacy hour is shifted forward by one and wrapped into 0-23, so
                            // 5 becomes 6 and 23 becomes 0. A missing OptionOneRunTime never gets
                            // here, because -1 keeps isExistsOCCSetting false.
                            this.SetConfigSetting(strOCCConfigFile, "OptionOneRunTime", ((time + 1) % 24).ToString());
                        }

                        // Write PerfromanceCare Settings to strConfig
                        if (isExistsPerfCareSetting)
                        {
                            if ("1" == valuePerfCare)
                            {
                                this.SetConfigSetting(strOCCConfigFile, "RunPerfMonitor", STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(strOCCConfigFile, "RunPerfMonitor", STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Save system tuneup setting from registry to config file
        /// </summary>
        /// <param name="rk">Registry key which VAIO Care stores</param>
        /// <param name="strConfig">The config file to save</param>
        private void SaveSystemTuneSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get OptionSystemCare from registry.
                    object valueSystemCare = rk.GetValue("OptionSystemCare");
                    if (valueSystemCare != null)
                    {
                        // OptionSystemCare must be stored as a DWORD. Any other registry type
                        // makes this cast throw, and the catch then skips the whole SystemTuneup
                        // migration. Only the low three bits are written, so 13 (binary 1101) is
                        // stored as 5.
                        int systemTune = (int)valueSystemCare;

                        // Check SystemTune.Config file exneeds. 
                        // Create SystemTune.config file if not exist.
                        KnownPathManager knownP = new KnownPathManager();
                        string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                        string strSTConfigFile = strCommonAppdataPath + strConfig;
                        if (!File.Exists(strSTConfigFile))
                        {
                            ILocalizationSupport langPath = new LocalizationSupport();
                            string strSTLocalePath = Path.Combine(langPath.GetLangPath(), strConfig);
                            string strOutCorrectFielPath = string.Empty;
                            if (this.IsCorrectConfigPath(strSTLocalePath, ConfigType.SystemTuneupSetting, ref strOutCorrectFielPath))
                            {
                                if (File.Exists(strSTLocalePath))
                                {
                                    File.Copy(strOutCorrectFielPath, strSTConfigFile);
                                }
                            }
                        }

                        // Write OptionSystemCare to strConfig
                        this.SetConfigSetting(strSTConfigFile, "SystemTuneupOptions", (systemTune & 7).ToString());
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Save metrics setting from registry to config file.
        /// </summary>
        /// <param name="rk">Registry key which VAIO Care stores</param>
        /// <param name="strConfig">The config file to save</param>
        private void SaveMetricsSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get OptionMetric from registry.
                    object valueOptionMetric = rk.GetValue("OptionMetric");
                    if (valueOptionMetric != null)
                    {
                        // Any OptionMetric value other than "1" writes EnableMetricsCollect false.
                        string sOptionMetric = valueOptionMetric.ToString();

                        // Check MetricsSetting.Config file exneeds. 
                        // Create MetricsSetting.config file if not exist.
                        KnownPathManager knownP = new KnownPathManager();
                        string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                        string strMetricsConfigFile = strCommonAppdataPath + strConfig;
                        if (!File.Exists(strMetricsConfigFile))
                        {
                            ILocalizationSupport langPath = new LocalizationSupport();
                            string strMetricsLocalePath = Path.Combine(langPath.GetLangPath(), strConfig);
                            string strOutCorrectFielPath = string.Empty;
                            if (this.IsCorrectConfigPath(strMetricsLocalePath, ConfigType.MetricsSetting, ref strOutCorrectFielPath))
                            {
                                if (File.Exists(strMetricsLocalePath))
                                {
                                    File.Copy(strOutCorrectFielPath, strMetricsConfigFile);
                                }
                            }
                        }

                        // Write OptionMetrics to strConfig
                        if ("1" == sOptionMetric)
                        {
                            this.SetConfigSetting(strMetricsConfigFile, "EnableMetricsCollect", STR_TRUE);
                        }
                        else
                        {
                            this.SetConfigSetting(strMetricsConfigFile, "EnableMetricsCollect", STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Save HddFullCare setting from registry to config file.
        /// </summary>
        /// <param name="rk">Registry key which VAIO Care stores</param>
        /// <param name="strConfig">The config file to save</param>
        private void SaveAdvanceSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get ShowAdvance from registry.
                    object valueOptionAdvance = rk.GetValue("ShowAdvance");
                    if (valueOptionAdvance != null)
                    {
                        // Any ShowAdvance value other than "1" writes EnableAdvance false.
                        string sOptionHDDFullCare = valueOptionAdvance.ToString();

                        // Check HDDSetting.Config file exneeds. 
                        // Create HDDSetting.config file if not exist.
                        KnownPathManager knownP = new KnownPathManager();
                        string strCommonAppdataPath = knownP.GetProgramDataPath() + VC_DATA_PATH;
                        string strHDDConfigFile = strCommonAppdataPath + strConfig;
                        if (!File.Exists(strHDDConfigFile))
                        {
                            ILocalizationSupport langPath = new LocalizationSupport();
                            string strHDDLocalePath = Path.Combine(langPath.GetLangPath(), strConfig);
                            string strOutCorrectFielPath = string.Empty;
                            if (this.IsCorrectConfigPath(strHDDLocalePath, ConfigType.HDDSetting, ref strOutCorrectFielPath))
                            {
                                if (File.Exists(strHDDLocalePath))
                                {
                                    File.Copy(strOutCorrectFielPath, strHDDConfigFile);
                                }
                            }
                        }

                        // Write ShowAdvance to strConfig
                        if ("1" == sOptionHDDFullCare)
                        {
                            this.SetConfigSetting(strHDDConfigFile, "EnableAdvance", STR_TRUE);
                        }
                        else
                        {
                            this.SetConfigSetting(strHDDConfigFile, "EnableAdvance", STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Modify config file
        /// </summary>
        /// <param name="strConfigFile">The config file will be modified</param>
        /// <param name="strSettingNode">The key need be modified</param>
        /// <param name="strValue">The value need be modified</param>
        private void SetConfigSetting(string strConfigFile, string strSettingNode, string strValue)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlNode xNode = null;

            try
            {
                // With no resolver, the loaded config cannot pull in external DTDs or entities.
                xDoc.XmlResolver = null;

                // Load Config file
                xDoc.Load(strConfigFile);
                // Settings are searched only among the children of the document element's first
                // child. If the node is not found, or it has no value attribute, a
                // NullReferenceException is caught and the file is not saved.
                xNode = xDoc.DocumentElement.FirstChild.FirstChild;

                // Find strSettingNode
                do
                {
                    // The first node with the matching name wins.
                    if (xNode.Name == strSettingNode)
                    {
                        break;
                    }

                    xNode = xNode.NextSibling;
                }
                while (xNode != null);

                // Set Node value
                XmlAttribute xAttribute = xNode.Attributes[VAULE];
                xAttribute.Value = strValue;

                // Save Cofing file
                xDoc.Save(strConfigFile);
            }
            catch (Exception)
            {
                // Eat exception
            }
        }

        /// <summary>
        /// Show help window form VAIO Care. 
        /// </summary>
        /// <param name="xme">The XME message of command line parameters</param>
        private void ShowHelpFromVC(CommandLineParametersXME xme)
        {
            string[] arguments = xme.CommandLineParameters;
            foreach (string strName in arguments)
            {
                // Contains is case-sensitive. The expected forms are "/ShowHelp+file" and
                // "/ShowHelp+file+topic". For example, "/ShowHelp+a.chm+120" splits into three
                // parts and opens topic 120. Other part counts are ignored, so a file name
                // containing '+' is never opened.
                if (strName.Contains("/ShowHelp"))
                {
                    string[] strhelpfile = strName.Split('+');

                    if (strhelpfile.Length == 2)
                    {
                        // This runs on the UI thread through the DispatchThread.UIThread
                        // subscription. The help window is then moved to the top-left of the
                        // primary screen's working area.
                        System.Windows.Forms.Help.ShowHelp(null, strhelpfile[1]);
                        System.Drawing.Rectangle uiequipInfo = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                        SetHelpPos.MoveHelpWindow(new System.Windows.Point(uiequipInfo.Left, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top));
                    }
                    else if (strhelpfile.Length == 3)
                    {
                        System.Windows.Forms.Help.ShowHelp(null, strhelpfile[1], System.Windows.Forms.HelpNavigator.TopicId, strhelpfile[2]);
                        System.Drawing.Rectangle uiequipInfo = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                        SetHelpPos.MoveHelpWindow(new System.Windows.Point(uiequipInfo.Left, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top));
                    }
                }
            }
        }

        /// <summary>
        /// Save update settings from config files to the update agent.
        /// </summary>
        private void SaveUpdateSettingToVU()
        {
             //// to Create VAIO update's Settings
             //// NotifyNewInfoAtRegularIntervals and NotifyOnlyHighPriorityInformation are not in the ManagaMyUpdate's ec_ini table before, so we'll do the compatible process in this code
             //// if ManageMyUpdate is enabled, open the NotificationSetting.config and UpdateSetting.config, save the 
             //// NotifyNewInfoAtRegularIntervals and NotifyOnlyHighPriorityInformation
             //// if needed, AutoInstallUpdates and AutoInstallOnlyCriticalUpdates and EnableSelfUpdate key will got from the UpdataSetting.config
             
            try
            {  
                ILocalizationSupport langPath = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                // If GetLangPath returns a rooted path, Path.Combine discards the base directory.
                string featuresFile = System.AppDomain.CurrentDomain.BaseDirectory;
                featuresFile = Path.Combine(featuresFile, langPath.GetLangPath());
                featuresFile = Path.Combine(featuresFile, "Features.xml");
                bool isManageMyUpdateExist = false;
                
                if (File.Exists(featuresFile))
                {
                    MemoryStream ms = new MemoryStream();
                    Aes.DecryptFile(featuresFile, ref ms);
                    StreamReader streamReader = new StreamReader(ms);
                    XmlReader xmlReader = XmlReader.Create(streamReader);
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == "Plugin")
                        {
                            try
                            {
                                string name = xmlReader["Name"];
                                // A missing Enabled attribute becomes "False", and the compare
                                // with "true" is case-sensitive. Only an exact lowercase "true"
                                // counts as enabled.
                                string sEnabled = xmlReader["Enabled"] ?? false.ToString();
                                
                                if (name.Equals("ManageMyUpdate") && sEnabled.Equals(STR_TRUE))
                                {
                                    isManageMyUpdateExist = true;
                                    break;
                                }
                            }
                            catch
                            {
                                // A Plugin node without a Name attribute throws here. It counts as
                                // not found, and the scan continues.
                                isManageMyUpdateExist = false;
                            }
                        }
                    }
                    
                    xmlReader.Close();
                    streamReader.Close();
                }

                // Without an enabled ManageMyUpdate entry, nothing is sent to the update agent.
                if (!isManageMyUpdateExist)
                {
                    return;
                }

                KnownPathManager knownP = new KnownPathManager();
                string strCommonAppdataPath = knownP.GetProgramDataPath();
                
                //// Get config file and config keys
                string strNotificationConfig = strCommonAppdataPath + Path.Combine(VC_DATA_PATH, "Config\\NotificationSetting.config");
                string strUpdateConfig = strCommonAppdataPath + Path.Combine(VC_DATA_PATH, "Config\\UpdateSetting.config");
                // These defaults apply when a config file exists but lacks the element. An element
                // with no value attribute reads as "False". bool.Parse ignores case but throws on
                // any other text, which aborts the method before any setting is sent.
                bool notifyNewInfo = true;
                bool notifyHighPriority = false;
                bool intallUpdates = true;
                bool installCritical = false;
                bool enableSelfUpdate = true;

                //// config file exist flag
                bool isExistNotifyConfig = false;
                bool isExistUpdateConfig = false;
                
                //// Open NotificationSetting.Config and get two values
                if (File.Exists(strNotificationConfig))
                {
                    isExistNotifyConfig = true;
                    StreamReader streamReader = new StreamReader(strNotificationConfig);
                    XmlReader xmlReader = XmlReader.Create(streamReader);
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == NOTIFY_NEWINFO_ATREGULARINTERVALS)
                        {
                            string sTemp = xmlReader[VAULE] ?? false.ToString();
                            notifyNewInfo = bool.Parse(sTemp);
                        }
                        
                        if (xmlReader.Name == NOTIFY_ONLYHIGHPRIORITYINFORMATION)
                        {
                            string sTemp = xmlReader[VAULE] ?? false.ToString();
                            notifyHighPriority = bool.Parse(sTemp);
                        }
                    }
                    
                    streamReader.Close();
                    xmlReader.Close();
                }

                //// Open UpdateSetting.Config and get three values
                if (File.Exists(strUpdateConfig))
                {
                    isExistUpdateConfig = true;
                    StreamReader streamReader = new StreamReader(strUpdateConfig);
                    XmlReader xmlReader = XmlReader.Create(streamReader);
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == AUTO_INSTALL_UPDATES)
                        {
                            string sTemp = xmlReader[VAULE] ?? false.ToString();
                            intallUpdates = bool.Parse(sTemp);
                        }

                        if (xmlReader.Name == AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                        {
                            string sTemp = xmlReader[VAULE] ?? false.ToString();
                            installCritical = bool.Parse(sTemp);
                        }

                        if (xmlReader.Name == ENABLE_SELF_UPDATE)
                        {
                            string sTemp = xmlReader[VAULE] ?? false.ToString();
                            enableSelfUpdate = bool.Parse(sTemp);
                        }
                    }
                    
                    streamReader.Close();
                    xmlReader.Close();
                }

                //// save it to ManageMyUpdate's ec_ini table if needed
                MiteVelObject objVCOM = null;
                // The agent object is created only when at least one file exists. Each file's
                // values are sent only when that file was read.
                if (isExistUpdateConfig || isExistNotifyConfig)
                {
                    objVCOM = new MiteVelObject();
                }

                if (isExistNotifyConfig)
                {
                    objVCOM.SetUpdateSetting(UpdateSettingTag.NotifyNewInfoAtRegularIntervals, notifyNewInfo);
                    objVCOM.SetUpdateSetting(UpdateSettingTag.NotifyOnlyHighPriorityInformation, notifyHighPriority);
                }

                if (isExistUpdateConfig)
                {
                    objVCOM.SetUpdateSetting(UpdateSettingTag.AutoInstallUpdates, intallUpdates);
                    objVCOM.SetUpdateSetting(UpdateSettingTag.AutoInstallOnlyCriticalUpdates, installCritical);
                    objVCOM.SetUpdateSetting(UpdateSettingTag.EnableSelfUpdate, enableSelfUpdate);
                }
            }
            catch
            {
                // Eat exception
            }
        }

        /// <summary>
        /// To decide wheather feature.xml path is correct path which can be used
        /// </summary>
        /// <param name="filePath">The determind path</param>
        /// <param name="checkedFileName">The correct path</param>
        /// <returns>The flag indicates if is correct path</returns>
        private bool IsCorrectFeaturesPath(string filePath, ref string checkedFileName)
        {
            bool isCorrectPath = false;

            // Files under Language region folder(langregion).
            // 1. AP\en-US\features.xml
            // 2. AP\fr-FR\features.xml
            // 3. AP\ko-KR\features.xml
            // 4. AP\th-TH\features.xml
            // 5. AP\tr-TR\features.xml
            // 6. AP\zh-CN\features.xml
            // 7. AP\zh-TW\features.xml
            // 8  CN\zh-CN\features.xml
            // 9. Default\en-US\features.xml
            // 10. EU\bg-BG\features.xml
            // 11. EU\cs-CZ\features.xml
            // 12. EU\de-DE\features.xml
            // 13. EU\el-GR\features.xml
            // 14. EU\en-GB\features.xml
            // 15. EU\es-ES\features.xml
            // 16. EU\fr-FR\features.xml
            // 17. EU\hu-HU\features.xml
            // 18. EU\it-IT\features.xml
            // 19. EU\nl-NL\features.xml
            // 20. EU\pl-PL\features.xml
            // 21. EU\ro-RO\features.xml
            // 22. EU\ru-RU\features.xml
            // 23. EU\sk-SK\features.xml
            // 24. EU\tr-TR\features.xml
            // 25. JP\ja-JP\features.xml
            // 26. US\en-CA\features.xml
            // 27. US\en-US\features.xml
            // 28. US\es-MX\features.xml
            // 29. US\fr-CA\features.xml
            // 30. US\pt-BR\features.xml
            if (this._featureFolderList.Count == 0)
            {
                // The list is built once and then reused. BaseDirectory ends with a separator, so
                // "{0}langregion" forms a valid path.
                string langsDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\en-US\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\fr-FR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\ko-KR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\th-TH\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\tr-TR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\zh-CN\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "AP\\zh-TW\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "CN\\zh-CN\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "Default\\en-US\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\bg-BG\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\cs-CZ\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\de-DE\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\el-GR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\en-GB\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\es-ES\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\fr-FR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\hu-HU\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\it-IT\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\nl-NL\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\pl-PL\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\ro-RO\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\ru-RU\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\sk-SK\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "EU\\tr-TR\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "JP\\ja-JP\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "US\\en-CA\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "US\\en-US\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "US\\es-MX\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "US\\fr-CA\\features.xml"));
                this._featureFolderList.Add(string.Format("{0}langregion\\{1}", langsDirectoryPath, "US\\pt-BR\\features.xml"));
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                for (int i = 0; i < this._featureFolderList.Count; i++)
                {
                    // The match is ordinal and case-sensitive. checkedFileName changes only when a
                    // match is found.
                    if (this._featureFolderList[i].Equals(filePath))
                    {
                        checkedFileName = this._featureFolderList[i];
                        isCorrectPath = true;
                        break;
                    }
                }
            }

            return isCorrectPath;
        }

        /// <summary>
        /// To decide wheather config file path is correct path which can be used
        /// </summary>
        /// <param name="filePath">The determind path</param>
        /// <param name="configType">Which config need to be genreated</param>
        /// <param name="checkedFileName">The correct path</param>
        /// <returns>The flag indicates if is correct path</returns>
        private bool IsCorrectConfigPath(string filePath, ConfigType configType, ref string checkedFileName)
        {
            bool isCorrectPath = false;
            string strConfingName = "confing";
            switch (configType)
            {
                case ConfigType.UpdateSetting:
                    strConfingName = "UpdateSetting.config";
                    break;

                case ConfigType.OneClickCareSetting:
                    strConfingName = "OneClickCareSetting.config";
                    break;

                case ConfigType.SystemTuneupSetting:
                    strConfingName = "SystemTuneupSetting.config";
                    break;

                case ConfigType.MetricsSetting:
                    strConfingName = "MetricsSetting.config";
                    break;

                case ConfigType.HDDSetting:
                    strConfingName = "HDDSetting.config";
                    break;

                default:
                    strConfingName = "confing";
                    break;
            }

            // Config files under the Config folder of each Language region folder(langregion).
            List<string> featuresFolder = new List<string>();
            string langsDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
            // This list is rebuilt on every call, with the requested file name appended to each
            // Config folder.
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\en-US\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\fr-FR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\ko-KR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\th-TH\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\tr-TR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\zh-CN\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "AP\\zh-TW\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "CN\\zh-CN\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "Default\\en-US\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\bg-BG\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\cs-CZ\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\de-DE\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\el-GR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\en-GB\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\es-ES\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\fr-FR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\hu-HU\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\it-IT\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\nl-NL\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\pl-PL\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\ro-RO\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\ru-RU\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\sk-SK\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "EU\\tr-TR\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "JP\\ja-JP\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "US\\en-CA\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "US\\en-US\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "US\\es-MX\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "US\\fr-CA\\Config", strConfingName));
            featuresFolder.Add(string.Format("{0}langregion\\{1}\\{2}", langsDirectoryPath, "US\\pt-BR\\Config", strConfingName));

            if (!string.IsNullOrEmpty(filePath))
            {
                for (int i = 0; i < featuresFolder.Count; i++)
                {
                    // The match is ordinal and case-sensitive. checkedFileName changes only when a
                    // match is found.
                    if (featuresFolder[i].Equals(filePath))
                    {
                        checkedFileName = featuresFolder[i];
                        isCorrectPath = true;
                        break;
                    }
                }
            }

            return isCorrectPath;
        }
    }
}
