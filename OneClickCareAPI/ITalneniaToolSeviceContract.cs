using System.ServiceModel;
using ZalsaLia;

namespace OneClickCareAPI.CrossProcessCommunication
{
    /// <summary>
    /// Duplex contract: any session using it needs a binding that supports callbacks, and results
    /// reach the client only through ITalneniaToolCallBack.
    /// </summary>
    [ServiceContract(CallbackContract=typeof(ITalneniaToolCallBack))]
    public interface ITalneniaToolSeviceContract
    {
        /// <summary>
        /// One-way, so the caller does not wait and scan failures never return as faults here.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartScan(ZalsaLiaTypes item);

        [OperationContract(IsOneWay = true)]
        void StartClean(ZalsaLiaTypes item, string publisher);

        [OperationContract(IsOneWay = true)]
        void StopScan();

        [OperationContract(IsOneWay = true)]
        void StopClean();

        /// <summary>
        /// Request-reply yet void, so the list itself must arrive through the callback.
        /// </summary>
        [OperationContract]
        void GetRescueList();

        [OperationContract]
        void RescueItem(int ID);

        [OperationContract]
        bool GetWinDefragStatus();

        [OperationContract]
        bool IsWindowDfgRunning();

        [OperationContract]
        void ToggleWinDefrag(bool turnOn);
    }
}
