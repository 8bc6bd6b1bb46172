/*
 * Declares the report-export operations: reading model details, getting a link for a report
 * number, recording a report check and starting disk maintenance.
 */
namespace HistoryAPI
{
    /// <summary>
    /// Export Report
    /// </summary>
    public interface IExportReport
    {
        /// <summary>
        /// All four strings are passed by ref, so an implementation may overwrite the caller's
        /// variables.
        /// </summary>
        void GetModelInformation(ref string modelName, ref string serialNumber, ref string stag, ref string _versionVC);
        string GetSeagateUrl(int reportNumber);
        void UpdateReportCheck(string reportFileName, string link, string arg, string disk);
        void BeginDiskDefragmenter(string volumeLetter);
        void BeginDiskCleaner();
    }
}
