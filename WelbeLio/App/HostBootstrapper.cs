using System;
using System.Threading;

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
