using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// The contact and support hub: the machine's own links (manual, warranty, others) and the
    /// way to the contact, on-the-web and other-links pages. Shown instead of a page whose list
    /// is empty.
    /// </summary>
    [PluginExport(Constant.PLUGIN_NAME, "09.04_PageTitle_C", "09.04_PageTitle_C", PluginType.Page, "", Constant.CONTACT_MENU_INDEX, Constant.CONTACT_AND_SUPPORT, "", "")]
    [Export(typeof(ContactAndSupportHubView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ContactAndSupportHubView : ContactAndSupportPage
    {
        public ContactAndSupportHubView()
        {
            InitializeComponent();
            // The buttons read the titles of the pages they open.
            Loaded += (sender, e) =>
            {
                contactSony.Content = LocalizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, "06.20_PageTitle_C");
                onTheWeb.Content = LocalizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, "06.30_PageTitle_C");
                sonyPartners.Content = LocalizationService.GetLocalizedResource<string>(Constant.PLUGIN_NAME, "06.40_PageTitle_C");
            };
        }

        protected override string TitleKey
        {
            get { return ViewModel.MyVAIOWarrantyContact == null ? "09.04_PageTitle_C" : "09.04_PageTitle_C1"; }
        }

        private void ContactSony_Click(object sender, RoutedEventArgs e)
        {
            ContactAndSupportModuleInit.ShowPage<ContactSonyView>();
        }

        private void OnTheWeb_Click(object sender, RoutedEventArgs e)
        {
            ContactAndSupportModuleInit.ShowPage<OnTheWebView>();
        }

        private void SonyPartners_Click(object sender, RoutedEventArgs e)
        {
            ContactAndSupportModuleInit.ShowPage<SonyPartnersView>();
        }
    }
}
