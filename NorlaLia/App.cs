using System;
using System.Windows;

namespace NorlaLia
{
    /// <summary>
    /// NorlaLia.exe, the main window: runs NorlaLiaBootstrapper with the command line and ends
    /// when its main window closes, or at once when it shows none (DISPLAYEULA, or the EULA not
    /// accepted).
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Explicit, so that closing the EULA screen, the first window, does not end the program.
            App app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += (sender, e) =>
            {
                new NorlaLiaBootstrapper(e.Args).Run();
                if (app.MainWindow == null || !app.MainWindow.IsVisible)
                {
                    app.Shutdown();
                    return;
                }
                app.MainWindow.Closed += (window, closed) => app.Shutdown();
            };
            app.Run();
        }
    }
}
