/*
 * Declares the WCF contract whose single operation prepares intel data for a given time.
 */
using System;
using System.ServiceModel;

namespace IntelMonitorBL
{
    [ServiceContract]
    public interface IIntelMonitorServiceContract
    {
        [OperationContract]
        void PrepareIntelData(DateTime currentDateTime);
    }
}
