/*
 * WCF service contract exposing one remote operation that returns a string.
 */
using System.ServiceModel;

namespace HistoryAPI.CrossProcessCommunication
{
    [ServiceContract()]
    public interface IHistoryVCAdminServiceContract
    {
        [OperationContract()]
        string GetRescueList();
    }
}
