/*
 * Sets up the one-click care plug-in inside whichever host process loads it. Initialize subscribes
 * to command-line, configuration-query and tune-up messages. It then checks the host process kind
 * and, for three kinds, opens that host's WCF service hosts on a background thread and registers
 * them with the application core. The command-line handler reacts to -autocheck by logging battery
 * log entries as metrics and starting an automatic battery check. The query and tune-up handlers
 * hand off to the configuration manager and the shared business object. ConfigureLocalization is
 * separate from Initialize and registers the plug-in's resource strings.
 */
using System;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.PubSub;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Metrics;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// With the shared creation policy the container hands out one instance, so the subscriptions
    /// made in Initialize come from that one object.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IModuleInit))]
    public class OccModuleInit : IModuleInit
    {
        private bool _isInitialized;

        public void Initialize()
        {
            // The flag is set before any subscription or thread start, so it reads true even if a
            // later step throws.
            this.IsInitialized = true;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.Publisher);
            // IntelMonitor asks this plug-in whether the performance monitor runs ("RunIntelMonitor").
            CrossModuleCommunication<QueryConfigSettingXME>.SubscribeForQuery("OneClickCare", AnswerConfigQuery);
            // The performance fixes publish the tune-up; its dialogs are shown over the main window.
            CrossModuleCommunication<SystemTuneupXME>.Subscribe(RunSystemTuneup, DispatchThread.UIThread);
            
            // Each host kind gets its own test and starts its own named thread, and a host kind
            // that matches none starts nothing. Opening the hosts on background threads keeps
            // Initialize from waiting on them and keeps those threads from holding the process
            // open at exit.
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                Thread t = new Thread(new ThreadStart(this.StartVCAdminOccHosts));
                t.IsBackground = true;
                t.Name = "VCAdmin OCC Hosts Thread";
                t.Priority = ThreadPriority.Normal;
                t.Start();
            }
            
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                Thread t = new Thread(new ThreadStart(this.StartOccDataHost));
                t.IsBackground = true;
                t.Name = "NorlaLia OCC Data Host Thread";
                t.Priority = ThreadPriority.Normal;
                t.Start();            
            }
            
            if (AppCore.HostProcess == VCHostProcess.VCAgentServer)
            {
                Thread t = new Thread(new ThreadStart(this.StartVCAgentTaskHost));
                t.IsBackground = true;
                t.Name = "VCAgent Task Host Thread";
                t.Priority = ThreadPriority.Normal;
                t.Start();
            }
        }

        private void StartVCAdminOccHosts()
        {
            // Each host is opened and then registered under its key. The OCC host is registered
            // before the Iolo host is created.
            global::OneClickCareBL.Wcf.OneClickCareHost occHost = new global::OneClickCareBL.Wcf.OneClickCareHost();
            occHost.Open();
            AppCore.WcfHosts.RegisterHost("OCC", occHost);

            global::OneClickCareBL.IoloWcf.IoloHost ioloHost = new global::OneClickCareBL.IoloWcf.IoloHost();
            ioloHost.Open();            
            AppCore.WcfHosts.RegisterHost("Iolo", ioloHost);
        }

        private void StartOccDataHost()
        {
            global::OneClickCareBL.VCWcf.OneClickCareDataHost occHost = new global::OneClickCareBL.VCWcf.OneClickCareDataHost();
            occHost.Open();
            // This uses the same "OCC" key as the VCAdmin and agent branches, and only one branch
            // matches a given host kind. So the key names this process's OCC service whichever
            // host it is.
            AppCore.WcfHosts.RegisterHost("OCC", occHost); 
        }

        private void StartVCAgentTaskHost()
        {
            global::OneClickCareBL.WcfAgent.AgentTaskHost agentHost = new global::OneClickCareBL.WcfAgent.AgentTaskHost();
            agentHost.Open();
            AppCore.WcfHosts.RegisterHost("OCC", agentHost);
        }

        /// <summary>
        /// The plug-in's strings, under its BL name and under its plug-in name (OCC), the two names
        /// it looks them up by.
        /// </summary>
        public void ConfigureLocalization()
        {
            ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            ResourceManager strings = new ResourceManager("OneClickCareBL.Properties.Resources", typeof(OccModuleInit).Assembly);
            // Both names map to the same ResourceManager, so a lookup under either one reads
            // OneClickCareBL.Properties.Resources from this assembly.
            localizationService.AssignResourcesForPlugin(OneClickCareBL.CURRENT_BLNAME, strings);
            localizationService.AssignResourcesForPlugin(Constants.PLUGIN_NAME, strings);
        }

        public bool IsInitialized
        {
            get { return this._isInitialized; }
            set { this._isInitialized = value; }
        }

        /// <summary>
        /// The one-click care settings other plug-ins ask for: "RunIntelMonitor", the performance
        /// monitor setting (RunPerfMonitor, formerly RunIntelMonitor). Null for any other setting.
        /// </summary>
        private object AnswerConfigQuery(QueryConfigSettingXME query)
        {
            // EventTarget must match exactly and is case-sensitive. Any other target gets null.
            if (query.EventTarget != "RunIntelMonitor")
            {
                return null;
            }
            // The configuration file is parsed again on every query, so a changed file shows up
            // without a restart. The answer is its EnablePerfMonitor value.
            return new OCCConfigSettingMgr().ParseConfigurationFile().EnablePerfMonitor;
        }

        /// <summary>
        /// Runs the tune-up a performance fix asks for, with its tools and its publisher.
        /// </summary>
        private void RunSystemTuneup(SystemTuneupXME xme)
        {
            // The shared business object is resolved when the message arrives, and the message's
            // options and event publisher are passed straight through.
            AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>().BeginSystemTuneup(xme.Options, xme.EventPublisher);
        }

        /// <summary>
        /// Parse command line parameters to do the following things:
        /// Auto run OCC when -autocheck found.
        /// </summary>
        /// <param name="xme">this context includes command line parameters from the caller.</param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string parameterOld = xme.CommandLineParameters[i];
                // Parameters are lowered before matching, so "-AutoCheck" also takes the
                // -autocheck branch.
                string parameter = parameterOld.ToLowerInvariant();

                switch (parameter)
                {
                    case "-autocheck":
                        {
                            // Erase command to avoid performing again when Switch User
                            xme.CommandLineParameters[i] = string.Empty;
                            IHighPrivilegeCommonFunc hiPrivilege = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

                            // Get the battery log entries
                            List<string> startupOptions = hiPrivilege.BatteryModule("Log") as List<string>;
                            if (startupOptions != null && startupOptions.Count > 0)
                            {
                                // Each log entry is split on ':' and its first two parts become
                                // the metric's two values. For example, "a:b" logs "a" and "b",
                                // and any parts after the second are dropped. The first entry goes
                                // into tokenBootTime and every later entry into tokenPercent, all
                                // logged under "BatteryInformation".
                                string[] tokenBootTime = startupOptions[0].Split(':');
                                string buildVersion = VCCommonFunc.Instance.GetBuildVersion();
                                MetricsController.LogItem(WelbeLio.Metrics.ApplicationIDEnum.OneClickCare, buildVersion, "BatteryInformation", tokenBootTime[0], tokenBootTime[1]);

                                for (int j = 1; j < startupOptions.Count; j++)
                                {
                                    string[] tokenPercent = startupOptions[j].Split(':');
                                    MetricsController.LogItem(WelbeLio.Metrics.ApplicationIDEnum.OneClickCare, buildVersion, "BatteryInformation", tokenPercent[0], tokenPercent[1]);
                                }                                    
                            }
                            // The automatic battery check starts whether or not any log entries
                            // were found.
                            OneClickCareBL occBL = AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>();
                            occBL.BeginOneClickCare(FixType.Battery, CheckType.AutomaticUpgradeAlert);
                            break;
                        }
                    default:
                        {
                        }
                        break;
                }                
            }
        }
    }
}
