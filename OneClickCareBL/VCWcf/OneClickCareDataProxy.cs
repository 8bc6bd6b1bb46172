/*
 * Client for IOneClickCareVCContract over a named pipe, at the endpoint address AbstractWcfHost
 * gives for OneClickCareData. Every method opens a fresh channel, makes one call and closes the
 * client. Any exception is swallowed, so callers never see a failure, and after a successful call
 * the client cannot be used again.
 */
using System.Collections.ObjectModel;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using System.ServiceModel;
using System.ComponentModel.Composition;
using WelbeLio.Localization;
using System;


using WelbeLio.WcfHelper;

namespace OneClickCareBL.VCWcf
{
    public class OneClickCareDataProxy : ClientBase<IOneClickCareVCContract>, IOneClickCareVCContract
    {
        /// <summary>
        /// TimeSpan.MaxValue send and receive timeouts mean a call on this binding never times out,
        /// however long the host takes.
        /// </summary>
        public OneClickCareDataProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                   AbstractWcfHost<OneClickCareData, IOneClickCareVCContract>.EndpointAddress())
        {
        }

        #region IOneClickCareVCContract 成员

        public void ParseOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemsettingChecks, ObservableCollection<OCCItem> securityChecks)
        {
            // If the call throws, Close is skipped and the client keeps whatever state the failure
            // left, such as Faulted, for ProxyIsBroken to inspect.
            try
            {
                // After Close the client is Closed and cannot be reopened, which is why
                // OneClickCareData replaces it before the next call.
                CreateChannel().ParseOCCReport(performanceChecks, systemsettingChecks, securityChecks);
                Close();
            }
            catch
            {
            }
        }

        public void RefreshHistory(int saveResult)
        {
            try
            {
                CreateChannel().RefreshHistory(saveResult);
                Close();
            }
            catch
            {
            }
        }

        public void ShowRetryDialog(int testResult, CheckReportField reportField, bool lastCheck)
        {
            try
            {
                CreateChannel().ShowRetryDialog(testResult, reportField, lastCheck);
                Close();
            }
            catch
            {
            }
        }

        public void NotifyPLUpdateUI(int checkResult, OCCOperation occOpration, FixType fixtype)
        {
            try
            {
                CreateChannel().NotifyPLUpdateUI(checkResult, occOpration, fixtype);
                Close();
            }
            catch
            {
            }
        }

        public void UpdateRecord_Click(CheckReportField reportField, bool updateClickStatus, int sortOrder = -1)
        {
            try
            {
                CreateChannel().UpdateRecord_Click(reportField, updateClickStatus, sortOrder);
                Close();
            }
            catch
            {
            }
        }

        #endregion
    }
}
