/*
 * Defines VCAgentInstance, a public class with no fields or methods beyond an empty parameterless
 * constructor.
 */
using System.Windows.Threading;
using WelbeLio.PubSub;
using WelbeLio.Localization;
using System.ComponentModel.Composition;
using OneClickCareAPI;
using WelbeLio.APIs;

using WelbeLio.App;

using System.ServiceModel;


namespace OneClickCareBL
{
    public class VCAgentInstance
    {
        public VCAgentInstance()
        {
        }
    }
}
