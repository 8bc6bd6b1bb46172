/*
 * Named-pipe client for IOneClickCareServiceContract, at the endpoint AbstractWcfHost gives for
 * OneClickCare, and each call is forwarded through Channel. Unlike OneClickCareDataProxy it
 * neither catches exceptions nor closes after a call. Failures therefore reach the caller, and the
 * caller owns closing the client.
 */
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using System;
using WelbeLio.WcfHelper;
using System.ServiceModel;

namespace OneClickCareBL.Wcf
{
    public class OneClickCareProxy : ClientBase<IOneClickCareServiceContract>, IOneClickCareServiceContract
    {
        /// <summary>
        /// Maximum send and receive timeouts mean no call on this binding times out.
        /// </summary>
        public OneClickCareProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                   AbstractWcfHost<OneClickCare, IOneClickCareServiceContract>.EndpointAddress())
        {
        }

        #region IOneClickCareService 成员

        public bool BeginOneClickCare(FixType type_fix, CheckType type_check)
        {
            return Channel.BeginOneClickCare(type_fix, type_check);
        }

        public void SetLanguageInformation(string langPathn, string currentCultureName)
        {
            // The service side throws NotSupportedException for this operation, so the call ends
            // in a fault.
            Channel.SetLanguageInformation(langPathn, currentCultureName);
        }

        public int FixAIssue(int testItem)
        {
            return Channel.FixAIssue(testItem);
        }

        public void BeginFixAll(FixType type)
        {
            Channel.BeginFixAll(type);
        }

        public bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return Channel.LaunchProgramByVCAdmin(command, cmdLine, startupPath, waitForWindow);
        }
        #endregion
    }
}
