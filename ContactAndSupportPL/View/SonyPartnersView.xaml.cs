using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// The SonyPartners links of Contacts.xml; a click opens the link.
    /// </summary>
    [PluginExport(Constant.PLUGIN_NAME_MYVAIO, "06.40_PageTitle_C", "06.40_PageTitle_C", PluginType.Page, "", 30, Constant.CONTACT_AND_SUPPORT, Constant.PLUGIN_NAME, "")]
    [Export(typeof(SonyPartnersView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SonyPartnersView : ContactAndSupportPage
    {
        public SonyPartnersView()
        {
            InitializeComponent();
        }

        protected override string TitleKey
        {
            get { return "06.40_PageTitle_C"; }
        }

        protected override ContactType PageType
        {
            get { return ContactType.SonyPartners; }
        }
    }
}
