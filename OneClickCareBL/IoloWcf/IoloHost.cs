/*
 * Declares the WCF host for Iolo behind ITalneniaToolSeviceContract; all hosting behavior comes
 * from the generic AbstractWcfHost base.
 */
using System.ComponentModel.Composition;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using WelbeLio.Localization;
using ZalsaLia;
using WelbeLio.WcfHelper;
using System.ServiceModel;
using System.Timers;

namespace OneClickCareBL.IoloWcf
{
    public class IoloHost : AbstractWcfHost<Iolo, ITalneniaToolSeviceContract>
    {
        public IoloHost()
            : base()
        {	
        }
    }
}
