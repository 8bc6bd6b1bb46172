using System;
using System.ComponentModel;
using System.Threading;
using Jalvonex.Utilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using ZalvaTec.KnownPath;

namespace NetworkDiagnosticsPL.ViewModel
{
    /// <summary>
    /// thread to run auto fix: the Wi-Fi radio on, the adapters' addresses renewed, the Wi-Fi
    /// network reconnected, then the internet checked; each step is reported by its string key
    /// (autoFixStep1-4) through ProgressChanged.
    /// </summary>
    public class AutoFixBackgroundWorkers : IDisposable
    {
        /// <summary>
        /// How often the internet is probed after the reconnect, as the new connection's address
        /// may come a little after it.
        /// </summary>
        private const int InternetChecks = 3;

        /// <summary>
        /// thread to run auto fix
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// thread status
        /// </summary>
        private Status status;

        /// <summary>
        /// Current thread status
        /// </summary>
        public Status CurrentStatus
        {
            get { return status; }
        }

        /// <summary>
        /// Whether the completed run found the internet: the connectivity is restored.
        /// </summary>
        public bool Restored { get; private set; }

        /// <summary>
        /// A step begins: its string key is the UserState.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// dispose BackgroundWorker
        /// </summary>
        public void Dispose()
        {
            if (bw != null)
            {
                bw.Dispose();
            }

            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// start autofix thread
        /// </summary>
        public void StartAutoFix()
        {
            // The status is reset first so that an exception during creation shows up as Error,
            // not as the result of a previous run.
            this.status = Status.Undefined;
            Restored = false;
            try
            {
                // A new worker is created on every start and the old one is dropped without
                // Dispose, so only the last worker can be cancelled or disposed.
                this.CreateBackgroundworker();
                //start the thread
                if (!bw.IsBusy)
                {
                    // InProgress is set before RunWorkerAsync so that a quick completion callback
                    // cannot be overwritten.
                    status = Status.InProgress;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                this.status = Status.Error;
            }

        }

        /// <summary>
        /// create background worker
        /// </summary>
        private void CreateBackgroundworker()
        {
            //create thread
            bw = new BackgroundWorker();
            //set parameters
            bw.WorkerReportsProgress = true;
            // This must stay true; CancelUpdatesInstallation checks it before calling CancelAsync.
            bw.WorkerSupportsCancellation = true;

            //subscribe to events
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }

        /// <summary>
        /// background worker does the work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (this.Step(worker, e, 1))
            {
                return;
            }
            foreach (Guid wlan in WlanApi.Interfaces())
            {
                WlanApi.SetRadioState(wlan, true);
            }

            if (this.Step(worker, e, 2))
            {
                return;
            }
            // Renewing the addresses takes the administrator's rights: the high-privilege service runs ipconfig.
            string system32 = new KnownPathManager().GetSystem32Path();
            AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>().CreateProcessInConsoleSession(system32 + "\\ipconfig.exe", "/renew", system32, true);

            if (this.Step(worker, e, 3))
            {
                return;
            }
            foreach (Guid wlan in WlanApi.Interfaces())
            {
                // The network of the current connection, else the saved profiles in their order.
                WlanNetwork current = WlanApi.CurrentConnection(wlan);
                foreach (string profile in current != null ? new[] { current.ProfileName } : WlanApi.ProfileNames(wlan).ToArray())
                {
                    if (WlanApi.Connect(wlan, profile) == WlanApi.ERROR_SUCCESS)
                    {
                        break;
                    }
                }
            }

            if (this.Step(worker, e, 4))
            {
                return;
            }
            bool online = BravafenMiscUtils.Connection();
            for (int check = 1; !online && check < InternetChecks && !worker.CancellationPending; check++)
            {
                Thread.Sleep(2000);
                online = BravafenMiscUtils.Connection();
            }
            e.Result = online;
        }

        /// <summary>
        /// Reports the step, unless the run is to stop: then it is marked cancelled and true returned.
        /// </summary>
        private bool Step(BackgroundWorker worker, DoWorkEventArgs e, int step)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return true;
            }
            worker.ReportProgress((step - 1) * 25, "autoFixStep" + step);
            return false;
        }

        /// <summary>
        /// progress changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler changed = ProgressChanged;
            if (changed != null)
            {
                changed(this, e);
            }
        }

        /// <summary>
        /// finished, update the result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //update status
            if (e.Cancelled)
            {
                // Cancelled is checked first because a cancelled run reports no result, and it
                // should not be taken as an error.
                status = Status.Cancelled;
                return;
            }
            if (e.Error != null)
            {
                status = Status.Error;
                return;
            }
            // This is reached only when the run was neither cancelled nor failed.
            Restored = (bool)e.Result;
            status = Status.Completed;
        }

        /// <summary>
        /// cancel
        /// </summary>
        public void CancelUpdatesInstallation()
        {
            // A null worker means StartAutoFix was never called, so there is nothing to cancel.
            // CancelAsync only asks for a stop, and the status changes only when
            // RunWorkerCompleted runs.
            if (bw != null && bw.WorkerSupportsCancellation)
            {
                bw.CancelAsync();
            }
        }
    }
}
