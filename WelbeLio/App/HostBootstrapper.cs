using System;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using WelbeLio.APIs;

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

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = this.hostProcess;
            this.Logger.SetLogName(this.hostProcess + ".log");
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
