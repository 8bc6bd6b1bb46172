/*
 * Drives the application's shared progress display during a system tune-up. The IProgressData
 * object is resolved once per instance. StartProgressBar shows it and subscribes OnCancel,
 * IncreaseProgress updates it, and EndProgressBar hides it and unsubscribes. Start must therefore
 * come first, and each Start should be matched by one End.
 */
using System;
using WelbeLio.PubSub;

using WelbeLio.ProgressBar;
using WelbeLio.App;

namespace OneClickCareBL
{
    public class SystemTuneUpProgressBar
    {
        private IProgressData _progress;
        private OneClickCareBL _currentInstance = null;

        public SystemTuneUpProgressBar()
        {
            _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
        }

        public void IncreaseProgress(int progress, string desc, string toolBranding=null)
        {
            _progress.Progress = progress;
            _progress.Description = desc;
            _progress.ToolBranding = toolBranding;
        }

        public void StartProgressBar(OneClickCareBL instance, string title, string desc, string toolBranding = null)
        {
            _currentInstance = instance;
            // Calling Start twice without End subscribes twice, so a single cancel request then
            // calls CancelSystemTuneup twice.
            _progress.CancelRequested += OnCancel;

            _progress.Progress = 0;
            _progress.Title = title;
            _progress.Description = desc;
            _progress.IsVisible = true;
            _progress.ToolBranding = toolBranding;
        }

        public void EndProgressBar()
        {
            _progress.CancelRequested -= OnCancel;

            _progress.Progress = 0;
            _progress.ToolBranding = string.Empty;
            _progress.IsVisible = false;
        }

        public void OnCancel(object sender, EventArgs eventArgs)
        {
            // Relies on StartProgressBar having set the instance.
            _currentInstance.CancelSystemTuneup();
        }
    }
}
