using System;
using System.Windows;

namespace ConnectionSetupUI
{
    /// <summary>ConnectionSetupUI.exe: the Wi-Fi setup wizard. It opens on the main menu.</summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new WindowMainFlow());
        }
    }
}
