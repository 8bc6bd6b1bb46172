// Example host for the monitoring plug-ins (030-048), standing in for the monitoring toolkit's
// host program, which is not part of this product. It does the host's part and no more: loads
// the plug-in assemblies of its folder through MEF, validates and initializes each module,
// publishes the plug-ins-loaded message, forwards a clock change as the system event, has the
// collectors save on a period and at exit, and runs each aggregator for its parameter.
//
// mono MonitorHost.exe [seconds]   runs until Ctrl+C, or for that many seconds.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Log;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.Utility;
using VAIOKTToolkit;

namespace MonitorHost
{
    public class Host
    {
        private const int WM_TIMECHANGE = 0x001E;

        private readonly CompositionContainer _container;
        private readonly List<IPlugin> _collectors = new List<IPlugin>();

        /// <summary>Composes the plug-ins of the folder: the assemblies built against the toolkits.</summary>
        public Host(string pluginFolder)
        {
            AggregateCatalog catalog = new AggregateCatalog();
            foreach (string file in Directory.GetFiles(pluginFolder, "*.dll").Where(IsPlugin))
            {
                catalog.Catalogs.Add(new AssemblyCatalog(file));
            }
            _container = new CompositionContainer(catalog);
            AppCore.ApplicationService.Container = _container;
        }

        public static int Main(string[] args)
        {
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 0;
            Host host = new Host(AppDomain.CurrentDomain.BaseDirectory);
            host.Load();
            foreach (ParameterEnum parameter in Enum.GetValues(typeof(ParameterEnum)))
            {
                TmLog.Write(parameter + ": aggregated by " + (host.Aggregate(parameter) ?? "no plug-in"));
            }

            int saveInterval = new ParseConfig().GetConfigInterval("SaveDataInterval", 60000);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            Stopwatch running = Stopwatch.StartNew();
            Stopwatch sinceSave = Stopwatch.StartNew();
            Stopwatch sinceCheck = Stopwatch.StartNew();
            DateTime clockAtCheck = DateTime.UtcNow;
            while (!stop.WaitOne(1000) && (seconds == 0 || running.Elapsed.TotalSeconds < seconds))
            {
                // The wall clock moved other than the time that passed: the clock was changed.
                if (Math.Abs(((DateTime.UtcNow - clockAtCheck) - sinceCheck.Elapsed).TotalSeconds) > 2)
                {
                    TmLog.Write("clock changed");
                    host.ForwardTimeChange();
                }
                clockAtCheck = DateTime.UtcNow;
                sinceCheck.Restart();

                if (sinceSave.ElapsedMilliseconds >= saveInterval)
                {
                    host.SaveData(false);
                    sinceSave.Restart();
                }
            }
            host.SaveData(true);
            return 0;
        }

        /// <summary>
        /// Validates and initializes each module (no main window: a zero handle), tells the
        /// plug-ins they are loaded, and takes the collectors. Returns the modules initialized.
        /// </summary>
        public List<IModuleInit> Load()
        {
            List<IModuleInit> modules = new List<IModuleInit>();
            AntiTamper antiTamper = new AntiTamper();
            foreach (Lazy<IModuleInit> export in _container.GetExports<IModuleInit>())
            {
                string name = "module";
                try
                {
                    IModuleInit module = export.Value;
                    name = module.GetType().FullName;
                    string challenge = Guid.NewGuid().ToString("N");
                    if (module.ValidateModule(challenge) != antiTamper.Encrypt(challenge))
                    {
                        TmLog.Write(name + ": failed validation, not loaded");
                        continue;
                    }
                    module.Initialize(IntPtr.Zero);
                    modules.Add(module);
                    TmLog.Write(name + ": initialized");
                }
                catch (Exception e)
                {
                    TmLog.Write(name + ": " + Describe(e));
                }
            }

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true, LoadEvent = true });

            foreach (Lazy<IPlugin> export in _container.GetExports<IPlugin>())
            {
                try
                {
                    _collectors.Add(export.Value);
                    TmLog.Write(export.Value.GetType().FullName + ": collecting");
                }
                catch (Exception e)
                {
                    TmLog.Write("collector: " + Describe(e));
                }
            }
            return modules;
        }

        /// <summary>Republishes a clock change (WM_TIMECHANGE) to the plug-ins that asked for it.</summary>
        public void ForwardTimeChange()
        {
            if (AppCore.MessageList.Contains(WM_TIMECHANGE))
            {
                CrossModuleCommunication<EventPublishXME>.Publish(new EventPublishXME { EventTarget = "SystemEvent", Msg = WM_TIMECHANGE });
            }
        }

        /// <summary>Has every collector write what it sampled.</summary>
        public void SaveData(bool shutdown)
        {
            foreach (IPlugin collector in _collectors)
            {
                try
                {
                    collector.SaveData(shutdown);
                }
                catch (Exception e)
                {
                    TmLog.Write(collector.GetType().FullName + ": " + Describe(e));
                }
            }
        }

        /// <summary>
        /// Runs the aggregator that supports the parameter and waits until it reports completion;
        /// returns its name, or null when no plug-in supports the parameter.
        /// </summary>
        public string Aggregate(ParameterEnum parameter)
        {
            foreach (Lazy<IKTPlugin> export in _container.GetExports<IKTPlugin>())
            {
                string name = null;
                if (!export.Value.IsSupport(parameter, ref name))
                {
                    continue;
                }

                ManualResetEvent done = new ManualResetEvent(false);
                export.Value.AggregateData(finished => done.Set());
                if (!done.WaitOne(3600000))
                {
                    TmLog.Write(name + ": did not finish");
                }
                return name;
            }
            return null;
        }

        private static bool IsPlugin(string file)
        {
            try
            {
                return Assembly.ReflectionOnlyLoadFrom(file).GetReferencedAssemblies()
                    .Any(a => a.Name == "PELVOVANTmToolkit" || a.Name == "VAIOKTToolkit");
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Describe(Exception e)
        {
            CompositionException composition;
            while (e.InnerException != null
                || ((composition = e as CompositionException) != null && composition.Errors.Count > 0 && composition.Errors[0].Exception != null))
            {
                e = e.InnerException ?? ((CompositionException)e).Errors[0].Exception;
            }
            return e.GetType().Name + ": " + e.Message.Split('\n')[0];
        }
    }
}
