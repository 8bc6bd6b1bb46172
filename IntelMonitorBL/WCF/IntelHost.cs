/*
 * Hosts the Intel service through AgentWcfHost, typed by its implementation and contract.
 */
using IntelMonitorBL;
using WelbeLio.WcfHelper;

namespace IntelMonitorBL.WCF
{
    public class IntelHost : AgentWcfHost<Intel, IIntelMonitorServiceContract>
    {

    }
}
