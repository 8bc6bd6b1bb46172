/*
 * Receives the tool service's duplex callbacks and passes most of them on unchanged to the
 * OneClickCareBL instance given to the constructor, which does the actual work.
 */
using System.Windows;
using System.ServiceModel;

using ZalsaLia;
using OneClickCareAPI.CrossProcessCommunication;


namespace OneClickCareBL
{
    /// <summary>
    /// Reentrant mode lets WCF deliver a callback while this client is itself busy in an outgoing
    /// call to the service.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class IoloCallBack : ITalneniaToolCallBack
    {

        /// <summary>
        /// Set once by the constructor; if it was given null, every forwarding method throws
        /// NullReferenceException.
        /// </summary>
        private OneClickCareBL _currentInstance = null;

        string checkItem = null;


        public IoloCallBack(OneClickCareBL instance)
        {
            _currentInstance = instance;
        }



        #region ITalneniaToolCallBack Members

        public void OnProgressCallBack(int progress)
        {
            _currentInstance.OnProgressCallBack(progress);

        }

        public void OnToolStartCallBack(string tool, bool IsScan)
        {
            _currentInstance.OnToolStartCallBack(tool, IsScan);

        }

        public void OnStatusCallBack(string status)
        {
            _currentInstance.OnStatusCallBack(status);

        }

        public void OnScanFinishCallBack(string result)
        {
            _currentInstance.OnScanFinishCallBack(result);

        }

        public void OnCleanFinishCallBack(string result)
        {
            _currentInstance.OnCleanFinishCallBack(result);

        }

        public void GetRescueListCallBack(string list)
        {
        }

        /// <summary>
        /// Hands the finished rescue's numeric ID straight through to the business-logic instance.
        /// </summary>
        public void OnRescueFinishCallBack(int ID)
        {
            _currentInstance.OnRescueFinishCallBack(ID); 
        }


        #endregion
    }
}
