/*
 * Specialises AbstractWcfHost for OneClickCare behind IOneClickCareServiceContract and adds no
 * members.
 */
using WelbeLio.WcfHelper;
using OneClickCareAPI.CrossProcessCommunication;

namespace OneClickCareBL.Wcf
{
    public class OneClickCareHost : AbstractWcfHost<OneClickCare, IOneClickCareServiceContract>
    {
    }
}
