// Stand-in for the task dialogs of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs),
// which no package registry here serves and which show through comctl32's TaskDialogIndirect.
// Only the members the product calls are here. The dialog is a plain WPF window: the caption as its
// title, the instruction and the text (with <a href="...">...</a> links when hyperlinks are
// enabled, raising HyperlinkClick), the command links, the custom and standard buttons and the
// footer check box. Show returns the button the user pressed; the close box answers Cancel.
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 0x0001,
        Yes = 0x0002,
        No = 0x0004,
        Cancel = 0x0008
    }

    [Flags]
    public enum TaskDialogStandardButtons
    {
        Ok = 0x0001,
        Yes = 0x0002,
        No = 0x0004,
        Cancel = 0x0008
    }

    public enum TaskDialogStandardIcon
    {
        Information,
        None,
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
    }

    /// <summary>
    /// A custom button; Click is raised when the user presses it. Its name is not read here.
    /// </summary>
    public class TaskDialogButton : TaskDialogControl
    {
        public TaskDialogButton(string name, string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            EventHandler click = Click;
            if (click != null)
            {
                click(this, EventArgs.Empty);
            }
        }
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
        private static readonly Regex Link = new Regex("<a href=\"([^\"]*)\">(.*?)</a>", RegexOptions.Singleline);

        private readonly Collection<TaskDialogControl> _controls = new Collection<TaskDialogControl>();
        private Window _window;
        private TaskDialogResult _result;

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
        /// Shows the dialog modally and returns how the user ended it: the standard button pressed,
        /// the result a button's Click closed it with, or Cancel for the close box.
        /// </summary>
        public TaskDialogResult Show()
        {
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            if (!string.IsNullOrEmpty(InstructionText))
            {
                content.Children.Add(new TextBlock { Text = InstructionText, FontWeight = FontWeights.Bold, FontSize = 14, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }
            if (!string.IsNullOrEmpty(Text))
            {
                content.Children.Add(TextBlockOf(Text));
            }

            WrapPanel buttons = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            foreach (TaskDialogControl control in _controls)
            {
                TaskDialogButton button = control as TaskDialogButton;
                if (button == null)
                {
                    continue;
                }
                Button shown = new Button { Content = button.Text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
                shown.Click += (sender, e) => button.RaiseClick();
                if (button is TaskDialogCommandLink)
                {
                    shown.HorizontalContentAlignment = HorizontalAlignment.Left;
                    content.Children.Add(shown);
                }
                else
                {
                    buttons.Children.Add(shown);
                }
            }
            foreach (TaskDialogStandardButtons standard in new[] { TaskDialogStandardButtons.Ok, TaskDialogStandardButtons.Yes, TaskDialogStandardButtons.No, TaskDialogStandardButtons.Cancel })
            {
                if ((StandardButtons & standard) != 0)
                {
                    TaskDialogResult result = (TaskDialogResult)(int)standard;
                    Button shown = new Button { Content = standard == TaskDialogStandardButtons.Ok ? "OK" : standard.ToString(), MinWidth = 75, Margin = new Thickness(4) };
                    shown.Click += (sender, e) => Close(result);
                    buttons.Children.Add(shown);
                }
            }

            CheckBox footer = null;
            if (!string.IsNullOrEmpty(FooterCheckBoxText))
            {
                footer = new CheckBox { Content = FooterCheckBoxText, IsChecked = FooterCheckBoxChecked, Margin = new Thickness(0, 8, 0, 0) };
            }
            content.Children.Add(buttons);
            if (footer != null)
            {
                content.Children.Add(footer);
            }

            _result = TaskDialogResult.Cancel;
            _window = new Window
            {
                Title = Caption,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 560,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = OwnerWindowHandle == IntPtr.Zero,
                WindowStartupLocation = StartupLocation == TaskDialogStartupLocation.CenterOwner && OwnerWindowHandle != IntPtr.Zero
                    ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (OwnerWindowHandle != IntPtr.Zero)
            {
                new WindowInteropHelper(_window).Owner = OwnerWindowHandle;
            }
            _window.Closing += (sender, e) =>
            {
                EventHandler<TaskDialogClosingEventArgs> closing = Closing;
                if (closing != null)
                {
                    closing(this, new TaskDialogClosingEventArgs());
                }
            };
            try
            {
                _window.ShowDialog();
            }
            finally
            {
                _window = null;
            }
            if (footer != null)
            {
                FooterCheckBoxChecked = footer.IsChecked;
            }
            return _result;
        }

        /// <summary>
        /// Ends the dialog being shown with Cancel.
        /// </summary>
        public void Close()
        {
            Close(TaskDialogResult.Cancel);
        }

        /// <summary>
        /// Ends the dialog being shown with the given result (from a button's Click).
        /// </summary>
        public void Close(TaskDialogResult closingResult)
        {
            if (_window == null)
            {
                throw new InvalidOperationException("The task dialog is not showing.");
            }
            _result = closingResult;
            _window.Close();
        }

        /// <summary>
        /// The text, with its links as hyperlinks that raise HyperlinkClick when they are enabled.
        /// </summary>
        private TextBlock TextBlockOf(string text)
        {
            TextBlock block = new TextBlock { TextWrapping = TextWrapping.Wrap };
            if (!HyperlinksEnabled)
            {
                block.Text = text;
                return block;
            }
            int at = 0;
            foreach (Match match in Link.Matches(text))
            {
                block.Inlines.Add(new Run(text.Substring(at, match.Index - at)));
                string href = match.Groups[1].Value;
                Hyperlink link = new Hyperlink(new Run(match.Groups[2].Value));
                link.Click += (sender, e) =>
                {
                    EventHandler<TaskDialogHyperlinkClickedEventArgs> clicked = HyperlinkClick;
                    if (clicked != null)
                    {
                        clicked(this, new TaskDialogHyperlinkClickedEventArgs(href));
                    }
                };
                block.Inlines.Add(link);
                at = match.Index + match.Length;
            }
            block.Inlines.Add(new Run(text.Substring(at)));
            return block;
        }
    }
}
