using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// The OnTheWeb links of Contacts.xml; a click opens the link.
    /// </summary>
    [PluginExport(Constant.PLUGIN_NAME_ONTHEWEB, "06.30_PageTitle_C", "06.30_PageTitle_C", PluginType.Page, "", 20, Constant.CONTACT_AND_SUPPORT, Constant.PLUGIN_NAME, "")]
    [Export(typeof(OnTheWebView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OnTheWebView : ContactAndSupportPage
    {
        public OnTheWebView()
        {
            InitializeComponent();
        }

        protected override string TitleKey
        {
            get { return "06.30_PageTitle_C"; }
        }

        protected override ContactType PageType
        {
            get { return ContactType.OnTheWeb; }
        }
    }
}
