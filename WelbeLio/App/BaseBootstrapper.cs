using System.Windows;
using System.Windows.Threading;

namespace WelbeLio.App
{
    /// <summary>
    /// Starts a WPF host: the steps of Bootstrapper, with the shell window CreateShell returns
    /// made the application's main window. Constructed on the UI thread.
    /// </summary>
    public abstract class BaseBootstrapper : Bootstrapper
    {
        protected BaseBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
            AppCore.UIDispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// The host's main window, resolved from the container; null for none.
        /// </summary>
        protected virtual Window CreateShell()
        {
            return null;
        }

        protected override void InitializeShell()
        {
            Window shell = this.CreateShell();
            if (shell != null)
            {
                Application.Current.MainWindow = shell;
                shell.Show();
            }
        }
    }
}
