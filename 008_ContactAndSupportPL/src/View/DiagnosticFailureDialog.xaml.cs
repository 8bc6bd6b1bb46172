using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// Tells that a hardware test failed and offers the contact page.
    /// </summary>
    [Export(typeof(DiagnosticFailureDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DiagnosticFailureDialog : Window
    {
        public DiagnosticFailureDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The test that failed.
        /// </summary>
        public string TestName
        {
            get { return _testName.Text; }
            set { _testName.Text = value; }
        }

        private void ContactSupport_Click(object sender, RoutedEventArgs e)
        {
            Close();
            CrossModuleCommunication<ContactSonyXME>.Publish(new ContactSonyXME { EventTarget = Constant.PLUGIN_NAME });
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
