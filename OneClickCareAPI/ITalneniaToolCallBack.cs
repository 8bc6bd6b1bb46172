using System.ServiceModel;

namespace OneClickCareAPI.CrossProcessCommunication
{
    /// <summary>
    /// Callback side of ITalneniaToolSeviceContract: the service reports progress and results of
    /// the scan, clean and rescue operations through it.
    /// </summary>
    public interface ITalneniaToolCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgressCallBack(int progress);

        [OperationContract(IsOneWay = true)]
        void OnToolStartCallBack(string tool, bool IsScan);

        [OperationContract(IsOneWay = true)]
        void OnStatusCallBack(string status);

        [OperationContract(IsOneWay = true)]
        void OnScanFinishCallBack(string result);

        [OperationContract(IsOneWay = true)]
        void OnCleanFinishCallBack(string result);

        [OperationContract(IsOneWay = true)]
        void GetRescueListCallBack(string list);

        [OperationContract(IsOneWay = true)]
        void OnRescueFinishCallBack(int ID);
    }
}
