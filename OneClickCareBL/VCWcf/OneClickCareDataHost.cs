/*
 * Specialises AbstractWcfHost for OneClickCareData behind IOneClickCareVCContract and adds no
 * members.
 */
using WelbeLio.WcfHelper;
using OneClickCareAPI.CrossProcessCommunication;

namespace OneClickCareBL.VCWcf
{
    public class OneClickCareDataHost : AbstractWcfHost<OneClickCareData, IOneClickCareVCContract>
    {
    }
}
