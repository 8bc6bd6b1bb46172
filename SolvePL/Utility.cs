using System.Windows;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace SolvePL
{
    /// <summary>
    /// The settings page's message boxes.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Shows a task dialog owned by the window and returns the button the user pressed.
        /// </summary>
        /// <param name="buttons">The TaskDialogStandardButtons as a number: 1 OK, 6 Yes and No</param>
        public static TaskDialogResult ShowTaskDialog(string caption, string text, string instructionText, int buttons, TaskDialogStandardIcon icon, Window owner)
        {
            TaskDialog dialog = new TaskDialog
            {
                Caption = caption,
                Text = text,
                InstructionText = instructionText,
                StandardButtons = (TaskDialogStandardButtons)buttons,
                Icon = icon
            };
            if (owner != null)
            {
                dialog.OwnerWindowHandle = new WindowInteropHelper(owner).Handle;
            }
            return dialog.Show();
        }
    }
}
