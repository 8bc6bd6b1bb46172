/*
 * Hosts the common-function service on its contract through the shared agent host base.
 */
using WelbeLio.WcfHelper;

namespace CommonPluginBL.WCF
{
    public class HighPrivilegeCommonFuncHost : WelbeLio.WcfHelper.AgentWcfHost<HighPrivilegeCommonFunc, IHighPrivilegeCommonFuncServiceContract>
    {
    }
}
