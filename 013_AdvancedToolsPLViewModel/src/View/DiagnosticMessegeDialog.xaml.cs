using System.Windows;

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
