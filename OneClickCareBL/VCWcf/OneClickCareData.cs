/*
 * Implements IOneClickCareVCContract in two modes, chosen at construction. In the NorlaLia host
 * process there is no proxy, and each contract call goes straight to the OneClickCareBL instance
 * from the application service. In any other process each call is forwarded over a named-pipe
 * OneClickCareDataProxy. That proxy closes itself after every successful call, so the next call
 * finds it Closed, aborts it and builds a fresh one before forwarding.
 */
using System.Collections.ObjectModel;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using System.ServiceModel;
using System.ComponentModel.Composition;
using WelbeLio.Localization;
using WelbeLio.App;

namespace OneClickCareBL.VCWcf
{
    /// <summary>
    /// With CreationPolicy.Shared, a MEF container hands out a single instance for this export.
    /// </summary>
    [Export(typeof (IOneClickCareVCContract))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCareData : IOneClickCareVCContract
    {
        [Import]
        private ILocalizationService _localizationService;

        private OneClickCareDataProxy _proxy;
        public OperationContext Context;

        private OCCReport _report;

		public OneClickCareData ()
        {
            // Outside NorlaLia the proxy is created now; in NorlaLia _proxy stays null, and every
            // contract method uses that null to pick the in-process path.
            if (AppCore.HostProcess != VCHostProcess.NorlaLia)
            {
                _proxy = new OneClickCareDataProxy();
            }
            else
            {
                // When built during a WCF call, the current OperationContext is stored on the
                // shared component from the application service, which need not be this new
                // object.
                if (OperationContext.Current != null)
                {
                    IOneClickCareVCContract component = AppCore.ApplicationService.GetInstanceOf<IOneClickCareVCContract>();
                    (component as OneClickCareData).Context = OperationContext.Current;
                }
            }


        }

        #region IOneClickCareVCContract 成员

        public void ParseOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemsettingChecks, ObservableCollection<OCCItem> securityChecks)
        {
            // A null proxy means the NorlaLia process, so the collections are filled in-process by
            // OneClickCareBL.GetOCCReport.
            if (_proxy == null)
            {
                AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>().
                    GetOCCReport(performanceChecks, systemsettingChecks, securityChecks);
            }
            else
            {
                // Abort is used rather than Close because a faulted client cannot be closed
                // gracefully and a closed one cannot be reopened; the replacement starts in the
                // Created state.
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new OneClickCareDataProxy();
                }
                // The proxy swallows failures, so this returns normally even when nothing was
                // delivered.
                _proxy.ParseOCCReport(performanceChecks, systemsettingChecks, securityChecks);
            }
        }

        public void RefreshHistory(int saveResult)
        {
            if (_proxy == null)
                AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>()
                    .NotifyUpdateHistory(saveResult);
            else
            {
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new OneClickCareDataProxy();
                }
                _proxy.RefreshHistory(saveResult);
            }
        }

        public void ShowRetryDialog(int testResult, CheckReportField reportField, bool lastCheck)
        {
            if (_proxy == null)
                AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>()
                    .ShowRetryDialog(testResult, reportField, lastCheck);
            else
            {
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new OneClickCareDataProxy();
                }
                _proxy.ShowRetryDialog(testResult, reportField, lastCheck);
            }
        }

        public void NotifyPLUpdateUI(int checkResult, OCCOperation occOpration, FixType fixtype)
        {
            if (_proxy == null)
                AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>()
                    .NotifyPLUpdateUI(checkResult, occOpration, fixtype);
            else
            {
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new OneClickCareDataProxy();
                }
                _proxy.NotifyPLUpdateUI(checkResult, occOpration, fixtype);
            }
        }

        /// <summary>
        /// sortOrder defaults to -1 and is passed through unchanged on both paths.
        /// </summary>
        public void UpdateRecord_Click(CheckReportField reportField, bool updateClickStatus, int sortOrder = -1)
        {
            if (_proxy == null)
                AppCore.ApplicationService.GetInstanceOf<OneClickCareBL>()
                    .UpdateRecord_Click(reportField, updateClickStatus, sortOrder);
            else
            {
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new OneClickCareDataProxy();
                }
                _proxy.UpdateRecord_Click(reportField, updateClickStatus, sortOrder);
            }
        }

        #endregion

        #region private method

        /// <summary>
        /// Created, Opening and Opened count as usable; only Closed, Closing and Faulted make the
        /// caller replace the proxy.
        /// </summary>
        private bool ProxyIsBroken()
        {
            bool rval = ((_proxy.State == CommunicationState.Closed) ||
                         (_proxy.State == CommunicationState.Closing) ||
                         (_proxy.State == CommunicationState.Faulted));
            return rval;
        }

        #endregion
    }
}
