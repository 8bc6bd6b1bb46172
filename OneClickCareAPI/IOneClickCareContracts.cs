/*
 * Declares the WCF contracts that the shell, the administrator host and the agent host call one
 * another through. Request-reply operations block the caller until the other side returns, while
 * the one-way callbacks do not wait.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace OneClickCareAPI.CrossProcessCommunication
{
    /// <summary>The one-click care service of the administrator host.</summary>
    [ServiceContract]
    public interface IOneClickCareServiceContract
    {
        /// <summary>
        /// Request-reply: the caller waits for the bool and receives any fault the service raises.
        /// </summary>
        [OperationContract]
        bool BeginOneClickCare(FixType type_fix, CheckType type_check);

        [OperationContract]
        void SetLanguageInformation(string langPathn, string currentCultureName);

        [OperationContract]
        int FixAIssue(int testItem);

        [OperationContract]
        void BeginFixAll(FixType type);

        [OperationContract]
        bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow);
    }

    public interface IOneClickCareCallBack
    {
        /// <summary>
        /// One-way: the sender continues at once and gets neither a result nor a fault from the
        /// handler.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateFixAllResult(int result, OCCOperation op, FixType type);

        [OperationContract(IsOneWay = true)]
        void NotifyUpdateHistory(int saveRepResult);
    }

    /// <summary>The shell's one-click care data service: report, history and page updates.</summary>
    [ServiceContract]
    public interface IOneClickCareVCContract
    {
        /// <summary>
        /// The collections are serialized into the message, so the receiver fills its own copies,
        /// not the sender's instances.
        /// </summary>
        [OperationContract]
        void ParseOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemsettingChecks, ObservableCollection<OCCItem> securityChecks);

        [OperationContract]
        void RefreshHistory(int saveResult);

        [OperationContract]
        void ShowRetryDialog(int testResult, CheckReportField reportField, bool lastCheck);

        [OperationContract]
        void NotifyPLUpdateUI(int checkResult, OCCOperation occOpration, FixType fixtype);

        /// <summary>
        /// -1 is the default sort index, the same value the report parser assigns when none is
        /// given.
        /// </summary>
        [OperationContract]
        void UpdateRecord_Click(CheckReportField reportField, bool updateClickStatus, int sortIndex = -1);
    }

    /// <summary>The agent host's task service.</summary>
    [ServiceContract]
    public interface ITaskAgentServiceContract
    {
        [OperationContract]
        bool LaunchProgramByVCAgent(string command, string cmdLine, string startupPath, bool waitForWindow);

        [OperationContract]
        string GetNextRunTime();

        [OperationContract]
        bool ToggleCollector(bool OnOrOff);
    }
}
