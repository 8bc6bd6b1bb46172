/*
 * Drives the host's shared progress window for a one-click care run. StartProgressBar resets and
 * shows the window and sends its cancel button to the business object passed in. IncreaseProgress
 * updates the percent and text as work advances, and EndProgressBar clears and hides the window.
 * When the host supplies no progress window, those three calls do nothing visible and only set
 * isEnding.
 */
using System;
using WelbeLio.App;
using WelbeLio.PubSub;
using WelbeLio.ProgressBar;
using WelbeLio.Localization;


namespace OneClickCareBL
{
    class OCCProgressBar
    {
        private IProgressData _progress;

        OneClickCareBL _occBL = null;

        /// <summary>
        /// StartProgressBar sets this to false and EndProgressBar sets it to true, even when there
        /// is no progress window, so callers can tell whether the current run has been ended.
        /// </summary>
        public Boolean isEnding = false;

        public OCCProgressBar()
        {
            // A host without the shell's progress window (the window-less VCAdmin) has none:
            // then nothing is shown.
            _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            if (_progress == null)
                return;
            _progress.IsIndeterminateProgress = false;
            _progress.IsVisible = false;
        }
        public Boolean IndeterminateProgress
        {
            set
            {
                _progress.IsIndeterminateProgress = value;
            }
            get
            {
               return  _progress.IsIndeterminateProgress;
            }
                
        }
        public int Percent
        {
            set
            {
                _progress.Progress = value;
            }
            get
            {
                return _progress.Progress;
            }
        }
        public void IncreaseProgress(int progress, string title, string desc, string toolBranding = null)
        {
            if (_progress == null)
                return;
            _progress.Progress = progress;
            _progress.Title = title;
            _progress.Description = desc;
            // A null branding keeps whatever the window already shows.
            if (toolBranding != null)
                _progress.ToolBranding = toolBranding;
        }

        public void StartProgressBar(OneClickCareBL occBL, string des, string toolBranding = null)
        {
            _occBL = occBL;
            isEnding = false;
            if (_progress == null)
                return;
            _progress.IsIndeterminateProgress = false;
            // Removing the handler before adding it keeps a single subscription when
            // StartProgressBar runs again for a later run. Without this, one cancel would call
            // DoCancelWork once for each earlier start.
            _progress.CancelRequested -= OnCancel;
            _progress.CancelRequested += new EventHandler(OnCancel);

            _progress.Progress = 0;
            _progress.Title = "";
            _progress.Description = des;
            _progress.IsVisible = true;
            // Unlike IncreaseProgress, this assigns the branding even when it is null.
            _progress.ToolBranding = toolBranding;
        }

        public void EndProgressBar()
        {
          isEnding = true;
          if (_progress == null)
              return;
          _progress.Progress = 0;
          _progress.Description = string.Empty;
          _progress.ToolBranding = string.Empty;
          _progress.IsVisible = false;    
        }

        /// <summary>
        /// Forwards the window's cancel request to the business object recorded by the most recent
        /// StartProgressBar.
        /// </summary>
        public void OnCancel(object sender, EventArgs eventArgs)
        {
          _occBL.DoCancelWork();
        }
    }
}
