using System;

namespace WelbeLio.ProgressBar
{
    /// <summary>
    /// The shell's shared progress window, which the plug-ins' long jobs drive.
    /// </summary>
    public interface IProgressData
    {
        int Progress { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        string ToolBranding { get; set; }

        bool IsVisible { get; set; }

        bool IsIndeterminateProgress { get; set; }

        /// <summary>
        /// Raised when the user cancels the job shown.
        /// </summary>
        event EventHandler CancelRequested;
    }
}
