/*
 * Shows a fan test message in a dialog owned by the main window. The support address is shown as
 * link text that opens through the shell, and the OK label comes from the AdvancedTools resources.
 */
using System.Diagnostics;
using System.Windows;
using WelbeLio.App;
using WelbeLio.Localization;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// The result of the fan test with a link to its support page.
    /// </summary>
    public partial class DiagnosticMessageForCpuFD : Window
    {
        private readonly string _url;

        public DiagnosticMessageForCpuFD(string message, string url)
        {
            InitializeComponent();
            ok.Content = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().GetLocalizedResource<string>("AdvancedTools", "ButtonOK");
            Owner = Application.Current.MainWindow;
            this.message.Text = message;
            _url = url;
            linkText.Text = url;
        }

        private void OnLink(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the address with its default handler, since an
            // address is not an executable.
            Process.Start(new ProcessStartInfo(_url) { UseShellExecute = true });
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
