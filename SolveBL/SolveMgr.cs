namespace SolveBL
{
    /// <summary>
    /// The Solve job that the shared progress bar (OCAProgressBar) hands its cancel button to.
    /// No job in these files runs under it, so DoCancel has nothing to stop.
    /// </summary>
    class SolveMgr
    {
        public void DoCancel()
        {
        }
    }
}
