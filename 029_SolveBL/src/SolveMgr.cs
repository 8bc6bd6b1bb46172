namespace SolveBL
{
    /// <summary>
    /// A Solve job that the shared progress bar shows (OCAProgressBar); the bar's cancel button
    /// asks it to stop.
    /// </summary>
    class SolveMgr
    {
        private volatile bool _isCancel;

        /// <summary>
        /// Whether the job was asked to stop; the job checks it between its steps.
        /// </summary>
        public bool IsCancel
        {
            get { return _isCancel; }
        }

        public void DoCancel()
        {
            _isCancel = true;
        }
    }
}
