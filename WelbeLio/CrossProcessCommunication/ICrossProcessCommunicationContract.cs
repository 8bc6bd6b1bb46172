using System.ServiceModel;
using WelbeLio.App;

namespace WelbeLio.CrossProcessCommunication
{
    /// <summary>
    /// Hands a command line to the running instance of a host process, which publishes it to its
    /// plug-ins as CommandLineParametersXME.
    /// </summary>
    [ServiceContract]
    public interface ICrossProcessCommunicationContract
    {
        [OperationContract(IsOneWay = true)]
        void SendCommand(VCHostProcess host, string[] args);
    }
}
