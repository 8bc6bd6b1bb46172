namespace VCSystemTray
{
    using System;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// The tray program: runs VCSystemTrayBootstrapper with the command line, and lives until it
    /// is shut down explicitly (/haltall, or the shell).
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Global\VCSystemTray_Snyc_Event, which /haltall sets to stop every running instance.
        /// Held for the life of the process so that the named event stays open.
        /// </summary>
        public static EventWaitHandle _interProcessGlobalEvent;

        /// <summary>
        /// VCSystemTray_Snyc_Event, the single-instance event of the logon session; held for the
        /// life of the process.
        /// </summary>
        public static EventWaitHandle _interProcessEvent;

        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += (sender, e) => new VCSystemTrayBootstrapper(e.Args).Run();
            app.Run();
        }
    }
}
