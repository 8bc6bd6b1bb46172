using System;
using System.ComponentModel;

namespace NetworkDiagnosticsPL.ViewModel
{
    /// <summary>
    /// thread to run auto fix
    /// </summary>
    public class AutoFixBackgroundWorkers : IDisposable
    {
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
        }

        /// <summary>
        /// progress changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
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
