using System;
using System.Windows;
using WelbeLio.App;

namespace ConnectionSetupUI
{
    /// <summary>
    /// ConnectionSetupUI.exe: the Wi-Fi setup wizard. It opens on the main menu, with the plug-ins
    /// features.xml enables loaded as in the product's other programs, among them the metrics
    /// service its pages log to.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            new HostBootstrapper(VCHostProcess.Unknown, new string[0]).Run();
            app.Run(new WindowMainFlow());
        }
    }
}
