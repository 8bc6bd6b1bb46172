using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// A notification without arguments.
    /// </summary>
    public delegate void EventHandler();

    public delegate void HWDiagFinishEventHandler(HWDiagTestResult result);

    public delegate void SeagateFinishEventHandler(FinishStatus status, string fileRef);

    public delegate void SetProgressbarEventHandler(double percentValue);

    public delegate void SetStatusTextEventHandler(string statusText);

    public delegate void ShowDlgBoxEventHandler(string message);

    /// <summary>
    /// The hardware tests of the machine and the advanced disk test: which are there, running one,
    /// and its result through the events.
    /// </summary>
    public interface IHardwareDiagnostic
    {
        /// <summary>
        /// A hardware test ended.
        /// </summary>
        event HWDiagFinishEventHandler HWDiagFinishEvent;

        /// <summary>
        /// The disk test ended; fileRef names its report.
        /// </summary>
        event SeagateFinishEventHandler SeagateFinishEvent;

        event SetProgressbarEventHandler SetProgressbarEvent;

        event SetStatusTextEventHandler SetStatusTextEvent;

        /// <summary>
        /// A message of a running test for the user.
        /// </summary>
        event ShowDlgBoxEventHandler ShowDlgBoxEvent;

        /// <summary>
        /// Fills the two lists with the tests of the machine and returns the detected ones.
        /// </summary>
        List<HWDiagName> GetHardwareDiagnosticTools(ref ObservableCollection<Diagnostics> normalDiagnostics, ref ObservableCollection<Diagnostics> advancedDiagnostics);

        void ExecuteHardwareDiagnosticTool(HWDiagName diagName);

        /// <summary>
        /// Runs a test listed by its own name (Diagnostics.IsNeWDiag).
        /// </summary>
        void ExecuteHardwareDiagnosticTool(Diagnostics diagnostics);

        /// <summary>
        /// Whether the disk test has the free space it needs.
        /// </summary>
        bool IsEnoughSpace();

        void StartSeagateHDDDiag(bool isShortTest);

        void AbortSeagateDiagnostic();

        void ExportSeagateReportToHTML(int reportNumber, string htmlFilePath);
    }

    /// <summary>
    /// The settings of the disk test.
    /// </summary>
    public interface IHDDConfigSettingManager
    {
        event EventHandler OnConfigChanged;
    }
}
