using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.Localization;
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
        [Import]
        private ILocalizationService _localizationService;

        public DiagnosticFailureDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                contactSupport.Content = _localizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, "06.20_PageTitle_C");
                ok.Content = _localizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, "ButtonOK");
            };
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
