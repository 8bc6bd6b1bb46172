using System;
using System.ComponentModel.Composition.Hosting;
using System.Resources;
using System.Threading;
using WelbeLio.APIs;
using WelbeLio.Localization;

namespace WelbeLio.App
{
    /// <summary>
    /// Starts a plug-in host process without a window (VCAgentServer, VCAdmin ...): the plug-ins
    /// act in it by its VCHostProcess value, and it runs until told to stop (Ctrl+C, or Stop).
    /// </summary>
    public class HostBootstrapper : Bootstrapper
    {
        private readonly VCHostProcess hostProcess;
        private readonly ManualResetEvent stopRequested = new ManualResetEvent(false);

        public HostBootstrapper(VCHostProcess hostProcess, string[] commandLineArguments)
            : base(commandLineArguments)
        {
            this.hostProcess = hostProcess;
        }

        /// <summary>
        /// The tray's notifications reach the tray over its command channel.
        /// </summary>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            aggregateCatalog.Catalogs.Add(new TypeCatalog(typeof(NotificationForwarder)));
        }

        /// <summary>
        /// The host's strings (those the plug-ins look up without a plug-in name) are those of the
        /// hosts without a window.
        /// </summary>
        protected override void ConfigureHost()
        {
            AppCore.HostProcess = this.hostProcess;
            this.Logger.SetLogName(this.hostProcess + ".log");
            AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().AssignResourcesForPlugin(null,
                new ResourceManager("WelbeLio.Properties.HostResources", typeof(HostBootstrapper).Assembly));
        }

        /// <summary>
        /// Runs the host, then keeps the process up until it is told to stop.
        /// </summary>
        public void RunUntilStopped()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                this.Stop();
            };
            this.Run();
            this.stopRequested.WaitOne();
        }

        public void Stop()
        {
            this.stopRequested.Set();
        }
    }
}
