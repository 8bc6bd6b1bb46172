// Stand-in for the task dialogs of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs),
// which no package registry here serves and which show through comctl32's TaskDialogIndirect.
// Only the members the product calls are here. No dialog can be shown: Show ends at once with the
// answer of a user who closes the dialog with its close box (Cancel), and the caller goes on down
// the path of that answer. The settings made before Show stay readable, as after a real dialog.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 0x0001,
        Yes = 0x0002,
        Cancel = 0x0008
    }

    [Flags]
    public enum TaskDialogStandardButtons
    {
        Ok = 0x0001,
        Yes = 0x0002,
        No = 0x0004
    }

    public enum TaskDialogStandardIcon
    {
        Information,
        Error
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    /// <summary>
    /// A control of a task dialog.
    /// </summary>
    public abstract class TaskDialogControl
    {
        protected TaskDialogControl(string name)
        {
        }
    }

    /// <summary>
    /// A custom button; Click is raised when the user presses it.
    /// </summary>
    public class TaskDialogButton : TaskDialogControl
    {
        public TaskDialogButton(string name, string text)
            : base(name)
        {
        }

        public event EventHandler Click;
    }

    /// <summary>
    /// A command link: a button shown as a link with its text.
    /// </summary>
    public class TaskDialogCommandLink : TaskDialogButton
    {
        public TaskDialogCommandLink(string name, string text)
            : base(name, text)
        {
        }
    }

    /// <summary>
    /// Raised as the dialog closes.
    /// </summary>
    public class TaskDialogClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised when the user clicks a link of the dialog's text; LinkText is its href.
    /// </summary>
    public class TaskDialogHyperlinkClickedEventArgs : EventArgs
    {
        public TaskDialogHyperlinkClickedEventArgs(string linkText)
        {
            LinkText = linkText;
        }

        public string LinkText { get; private set; }
    }

    public class TaskDialog
    {
        private readonly Collection<TaskDialogControl> _controls = new Collection<TaskDialogControl>();

        public Collection<TaskDialogControl> Controls
        {
            get { return _controls; }
        }

        public IntPtr OwnerWindowHandle { get; set; }

        public string Caption { get; set; }

        public string InstructionText { get; set; }

        public string Text { get; set; }

        public TaskDialogStandardIcon Icon { get; set; }

        public TaskDialogStartupLocation StartupLocation { get; set; }

        public TaskDialogStandardButtons StandardButtons { get; set; }

        public string FooterCheckBoxText { get; set; }

        /// <summary>
        /// The state of the footer check box: as set before Show, and after it as the user left it.
        /// </summary>
        public bool? FooterCheckBoxChecked { get; set; }

        public bool Cancelable { get; set; }

        public bool HyperlinksEnabled { get; set; }

        public event EventHandler<TaskDialogClosingEventArgs> Closing;

        public event EventHandler<TaskDialogHyperlinkClickedEventArgs> HyperlinkClick;

        /// <summary>
        /// Shows the dialog and returns how the user ended it: here always closed, so Closing is
        /// raised and Cancel returned.
        /// </summary>
        public TaskDialogResult Show()
        {
            EventHandler<TaskDialogClosingEventArgs> closing = Closing;
            if (closing != null)
            {
                closing(this, new TaskDialogClosingEventArgs());
            }
            return TaskDialogResult.Cancel;
        }

        /// <summary>
        /// Ends the dialog being shown. No dialog stays open here, so there is none to end.
        /// </summary>
        public void Close()
        {
            Close(TaskDialogResult.Cancel);
        }

        /// <summary>
        /// Ends the dialog being shown with the given result (from a button's Click). No dialog
        /// stays open here, so there is none to end.
        /// </summary>
        public void Close(TaskDialogResult closingResult)
        {
            throw new InvalidOperationException("The task dialog is not showing.");
        }
    }
}
