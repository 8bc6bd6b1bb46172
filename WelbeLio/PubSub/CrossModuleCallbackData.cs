/*
 * Pairs a plug-in's name with its reply to a query; Ask keeps one only for non-null replies, and
 * both values are fixed at construction.
 */
namespace WelbeLio.PubSub
{
    /// <summary>
    /// One plug-in's answer to CrossModuleCommunication.Ask.
    /// </summary>
    public class CrossModuleCallbackData
    {
        public CrossModuleCallbackData(string pluginName, object pluginReply)
        {
            this.PluginName = pluginName;
            this.PluginReply = pluginReply;
        }

        public string PluginName { get; private set; }

        public object PluginReply { get; private set; }
    }
}
