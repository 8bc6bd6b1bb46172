/*
 * Drives a shared progress display during a solve run and forwards cancel requests from it to a
 * SolveMgr. StartProgressBar must be called first: it stores the manager, clears the cancel flag
 * and subscribes OnCancel to CancelRequested. OnCancel then sets IsCancel and calls the stored
 * manager. Display updates are skipped when no progress service was resolved.
 */
using System;
using System.Windows.Shell;
using WelbeLio.ProgressBar;
using WelbeLio.App;
using System.Windows;

namespace SolveBL
{
    class OCAProgressBar
    {
        WelbeLio.ProgressBar.IProgressData _progressData;
        SolveMgr _solveMgr;
        private bool _bIsCancel;

        public bool IsCancel
        {
            get { return _bIsCancel; }
        }
        #region OCAProgressBar()
        public OCAProgressBar()
        {
            // Resolved once at construction and may be null, which each display method checks.
            _progressData = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
        }
        #endregion

        #region IncreaseProgress(int progress, string title, string desc)
        public void IncreaseProgress(int progress, string title, string desc)
        {
            if (_progressData != null)
            {
                _progressData.Progress = progress;
                _progressData.Title = title;
                _progressData.Description = desc;
            }
        }
        #endregion

        #region IncreaseProgress(string title, string desc)
        /// <summary>
        /// Leaves Progress at its current value and changes only the texts.
        /// </summary>
        public void IncreaseProgress(string title, string desc)
        {
            if (_progressData != null) 
            {
                _progressData.Title = title;
                _progressData.Description = desc;
            }
        } 
        #endregion

        #region StartProgressBar(string title, string desc, SolveMgr solveMgr)
        public void StartProgressBar(string title, string desc, SolveMgr solveMgr)
        {
            _solveMgr = solveMgr;
            _bIsCancel = false;
            if (_progressData != null)
            {
                _progressData.Progress = 0;
                _progressData.Title = title;
                _progressData.Description = desc;
                _progressData.IsVisible = true;
                // Removing before adding keeps a single subscription when this instance is started
                // repeatedly, so one cancel request calls DoCancel once.
                _progressData.CancelRequested -= OnCancel;
                _progressData.CancelRequested += OnCancel;
            }
        } 
        #endregion

        #region EndProgressBar()
        /// <summary>
        /// Leaves OnCancel subscribed and IsCancel unchanged, so callers can still read whether the
        /// run was cancelled.
        /// </summary>
        public void EndProgressBar()
        {
            if (_progressData != null)
            {
                _progressData.IsVisible = false;
                _progressData.Progress = 0;
            }
        }
        #endregion

        public void OnCancel(object sender, EventArgs eventArgs)
        {
            // Set before DoCancel so IsCancel already reads true if DoCancel fails.
            // StartProgressBar clears it for the next run.
            _bIsCancel = true;
            // Uses the manager stored by the latest StartProgressBar call.
            _solveMgr.DoCancel();
        }
    }
}
