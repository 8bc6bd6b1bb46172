/*
 * Holds the progress state that background jobs set and that ProgressWindow shows by binding to
 * this object as its DataContext. Each setter raises PropertyChanged for the bound window.
 * IsVisible also posts ShowOrHide to the UI dispatcher, which alone creates and closes the window.
 * The window's Cancel button and close box come back through RequestCancel, which raises
 * CancelRequested.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.ProgressBar;

namespace NorlaLia.View
{
    /// <summary>
    /// The shell's IProgressData: what the plug-ins' long jobs set (from any thread) shows in the
    /// progress window, which IsVisible opens and closes over the main window.
    /// </summary>
    [Export(typeof(IProgressData))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgressData : BaseViewModel, IProgressData
    {
        private int _progress;
        private string _title;
        private string _description;
        private string _toolBranding;
        private bool _isVisible;
        private bool _isIndeterminateProgress;
        /// <summary>
        /// Touched only by ShowOrHide on the UI thread; null while hidden.
        /// </summary>
        private ProgressWindow _window;

        public event EventHandler CancelRequested;

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged("Progress"); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public string ToolBranding
        {
            get { return _toolBranding; }
            set { _toolBranding = value; OnPropertyChanged("ToolBranding"); }
        }

        public bool IsIndeterminateProgress
        {
            get { return _isIndeterminateProgress; }
            set { _isIndeterminateProgress = value; OnPropertyChanged("IsIndeterminateProgress"); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                // ShowOrHide reads _isVisible when it runs, not at queue time: setting true then
                // false quickly queues two calls that both see false with no window, so nothing
                // appears.
                AppCore.UIDispatcher.BeginInvoke(new Action(ShowOrHide));
            }
        }

        /// <summary>
        /// The window's Cancel: tells the job's subscribers.
        /// </summary>
        internal void RequestCancel()
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null call.
            EventHandler cancel = CancelRequested;
            if (cancel != null)
            {
                cancel(this, EventArgs.Empty);
            }
        }

        private void ShowOrHide()
        {
            // Setting true while the window is open, or false while none exists, changes nothing.
            if (_isVisible && _window == null)
            {
                _window = new ProgressWindow(this);
                // Owned by the main window only while that is visible; otherwise the progress
                // window stands alone.
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                {
                    _window.Owner = Application.Current.MainWindow;
                }
                _window.Show();
            }
            else if (!_isVisible && _window != null)
            {
                // By now IsVisible is false, so ProgressWindow.OnClosing lets this close through.
                _window.Close();
                _window = null;
            }
        }
    }
}
