namespace VCSystemTray.View
{
    using System.ComponentModel.Composition;
    using System.Windows;

    using WelbeLio.Logger;

    /// <summary>
    /// The tray program's main window: it has no visible content, and keeps the WPF application
    /// of the tray running. Resolved from the container by the bootstrapper's CreateShell.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        [Import]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Runs when the application exits: logs the exit and closes this window.
        /// </summary>
        public void AppClosing(object sender, ExitEventArgs e)
        {
            this.Logger.Log(string.Format("VCSystemTray exits with code {0}", e.ApplicationExitCode), Category.Info, Priority.Low);
            this.Close();
        }
    }
}
