using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// The ContactSony links of Contacts.xml; a click opens the link.
    /// </summary>
    [PluginExport(Constant.PLUGIN_NAME_CONTACT, "06.20_PageTitle_C", "06.20_PageTitle_C", PluginType.Page, "", 10, Constant.CONTACT_AND_SUPPORT, Constant.PLUGIN_NAME, "")]
    [Export(typeof(ContactSonyView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ContactSonyView : ContactAndSupportPage
    {
        public ContactSonyView()
        {
            InitializeComponent();
        }

        protected override string TitleKey
        {
            get { return "06.20_PageTitle_C"; }
        }

        protected override ContactType PageType
        {
            get { return ContactType.ContactSony; }
        }
    }
}
