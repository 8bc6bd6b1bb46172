/*
 * A modal message box for the Diagnostics page. The caller sets Messege, which is the text of the
 * message element, before showing it, and OK closes it with a true result.
 */
using System.Windows;
using WelbeLio.App;
using WelbeLio.Localization;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// A message of the Diagnostics page with an OK button.
    /// </summary>
    public partial class DiagnosticMessegeDialog : Window
    {
        public DiagnosticMessegeDialog()
        {
            InitializeComponent();
            // The OK label is read from the AdvancedTools resources.
            ok.Content = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().GetLocalizedResource<string>("AdvancedTools", "ButtonOK");
        }

        public string Messege
        {
            get { return message.Text; }
            set { message.Text = value; }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
