using System.ComponentModel.Composition;
using System.Threading;
using ContactAndSupportAPI;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace ContactAndSupportBL
{
    /// <summary>
    /// The business side of contact and support: once every plug-in is initialized it reads the
    /// contacts on a background thread and tells the pages to load them ("loadcontactsinfo");
    /// until then it answers the pages' QueryParseContactsInfoXME with false. Once the pages have
    /// loaded them ("contactsinfoloaded") the manual can be shown: "VAIOManualMenuLoaded" has the
    /// pages open a manual asked for before.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ContactAndSupportBLModuleInit : IModuleInit
    {
        private const string PLUGIN_NAME = "ContactAndSupportBL";

        [Import]
        private IContactAndSupport _contactAndSupport;

        private volatile bool _parsed;

        public bool IsInitialized { get; set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<QueryParseContactsInfoXME>.SubscribeForQuery(PLUGIN_NAME, query => _parsed);
            CrossModuleCommunication<PluginLoadXME>.Subscribe(PluginsInitialized, DispatchThread.Publisher);
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(ContactsLoaded, DispatchThread.Publisher);
        }

        private void ContactsLoaded(LoadContactsInfoParametersXME xme)
        {
            if (xme.EventTarget == "contactsinfoloaded")
            {
                CrossModuleCommunication<LoadContactsInfoParametersXME>.Publish(new LoadContactsInfoParametersXME { EventTarget = "VAIOManualMenuLoaded" });
            }
        }

        private void PluginsInitialized(PluginLoadXME xme)
        {
            if (!xme.InitializedEvent)
            {
                return;
            }
            Thread thread = new Thread(() =>
            {
                _contactAndSupport.GetContactInformation();
                _parsed = true;
                CrossModuleCommunication<LoadContactsInfoParametersXME>.Publish(new LoadContactsInfoParametersXME { EventTarget = "loadcontactsinfo" });
            });
            thread.IsBackground = true;
            thread.Name = "Parse contacts";
            thread.Start();
        }
    }
}
