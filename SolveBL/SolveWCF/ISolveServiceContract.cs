/*
 * Declares the one WCF operation, LaunchProgram, that both the service class Solve and the client
 * proxy SolveAdminProxy implement.
 */
using System.ServiceModel;

namespace SolveBL.SolveWCF
{
    /// <summary>
    /// WCFコントラクト
    /// </summary>
    [ServiceContract]
    public interface ISolveServiceContract
    {
        [OperationContract]
        bool LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist);
    }
}
