/*
 * Builds a performance report by comparing two windows of collected data and Windows event-log
 * results: the previous window (60 to 30 days ago) and the current one (the last 30 days). It also
 * writes matching metrics, packages collected data into an encrypted upload file, and runs weekly
 * summaries. Callers must run Initialize, which creates the report and the ignore list, and
 * SetIntelData, which builds both intervals, before ConstructReport. PrepareIntelData runs the
 * whole schedule in the agent host: Initialize, the weekly package, Summarize, then the monthly
 * report. Registry date stamps decide which steps are due. Every time window is derived from
 * _currentDateTime, and the diagnostic event-log output is cached per instance.
 */
namespace IntelMonitorBL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;

    using Analyzer;

    using IntelMonitorBL.WCF;

    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;

    using WelbeLio.APIs;
    using WelbeLio.App;
    using ZalvaTec.KnownPath;
    using WelbeLio.Localization;
    using WelbeLio.Metrics;
    using WelbeLio.PubSub;

    /// <summary>
    /// Exported as a shared MEF part, so a single instance serves every importer of IMonitor in a
    /// container, and all of them share the report, the intervals and the cached event XML held in
    /// the fields below.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMonitor))]
    public class IntelMonitor : IMonitor
    {
        #region Constants/Enums

        /// <summary>
        /// Picks which diagnostics query GetAvgTime and GetAvgTimeAll submit and which child index
        /// they read the duration from: Startup uses ID 100 and index 5, Shutdown uses ID 200 and
        /// index 3.
        /// </summary>
        private enum DiagnosticType
        {
            Startup,
            Shutdown
        }

        /// <summary>
        /// Selects the wevtutil query in SubmitQuery. Only the two Diagnostic kinds are cached
        /// between calls; the Application and System queries run again on every call.
        /// </summary>
        private enum QueryType
        {
            Application1001,
            System1003,
            Diagnostic100,
            Diagnostic200
        }

        /// <summary>
        /// Registry value stamped by SetDateIntelPerformanceLastCollected and read by
        /// GetDateIntelPerformanceLastCollected to decide when the weekly package is due.
        /// </summary>
        private const string RegistryvalueIntelperflastcollected = "IntelPerfLastCollected";

        /// <summary>
        /// Registry value stamped after a monthly report and read back to decide when the next one
        /// is due.
        /// </summary>
        private const string RegistryvalueInteldatalastcollected = "IntelDataLastCollected";

        /// <summary>
        /// Resource set name for every localized string here; IntelCollectionEnabled also matches
        /// it against plugin names.
        /// </summary>
        private const string OneClickCareBLRes = "OneClickCare";

        /// <summary>
        /// wevtutil arguments: qe queries a log, /rd:true returns newest events first, /f:xml emits
        /// XML, and /q applies the XPath filter.
        /// </summary>
        private const string Application1001EventsQuery =
            "qe Application /rd:true /f:xml /q:*[System[EventID=1001]]";

        /// <summary>
        /// Same shape as the application query, but limited to the System log and to events at
        /// level 2 with ID 1003.
        /// </summary>
        private const string System1003EventQuery =
            "qe System /rd:true /f:xml /q:*[System[(Level=2)][(EventID=1003)]]";

        /// <summary>
        /// The {0} placeholder is filled with 100 or 200 by SubmitQuery, depending on whether
        /// startup or shutdown times are wanted.
        /// </summary>
        private const string DiagnosticsQuery =
            "qe Microsoft-Windows-Diagnostics-Performance/Operational /rd:true /f:xml /q:*[System[(EventID={0})]]";

        #endregion

        #region Members

        /// <summary>
        /// Previous window, 60 to 30 days before _currentDateTime. It is set only by SetIntelData,
        /// and ConstructReport reads it without a null check.
        /// </summary>
        private Interval _intervalfirst;
        /// <summary>
        /// Current window, the last 30 days. ConstructReport takes process lists, bandwidth and the
        /// metric start and end ticks from it.
        /// </summary>
        private Interval _intervalsecond;

        /// <summary>
        /// Raw wevtutil output for diagnostic ID 100, already wrapped in a root node. Once filled,
        /// it is reused for the rest of the instance's life; nothing in this class clears it.
        /// </summary>
        private string _diagnostics100Events;

        /// <summary>
        /// Same cache for diagnostic ID 200 (shutdown). It lets ConstructReport compute two
        /// shutdown averages with a single wevtutil run.
        /// </summary>
        private string _diagnostics200Events;

        /// <summary>
        /// Report root tagged "Performance". Initialize replaces it, AddBasicEntry and AddTaskEntry
        /// append to it, and ConstructReport returns it.
        /// </summary>
        private XMLWrapper _xmlReport;

        /// <summary>
        /// Lowercased module names that WriteProcessList leaves out of the CPU and background
        /// lists. Duplicates are dropped when the list is loaded.
        /// </summary>
        private List<string> _ignoreList;

        /// <summary>
        /// Starts as the shared singleton. Initialize swaps in a new instance only when both a
        /// language path and a culture folder are given. CreateInterval uses it to read system
        /// details.
        /// </summary>
        private VCCommonFunc _vcCommon = VCCommonFunc.Instance;

        /// <summary>
        /// en-US culture used to format and parse the summarizeDate and FirstBoot registry strings,
        /// and to parse event timestamps, so results do not depend on the machine's culture.
        /// </summary>
        private readonly CultureInfo _culture = new CultureInfo("en-US");

        /// <summary>
        /// Fixed when the instance is created rather than read on each use. Every 30-, 60- and
        /// 7-day window is measured from it, and PrepareIntelData overwrites it with the caller's
        /// time.
        /// </summary>
        private DateTime _currentDateTime = DateTime.Now;

        /// <summary>
        /// Cache behind FormattedDateTime. PrepareIntelData sets it to null so it gets rebuilt from
        /// the new time.
        /// </summary>
        private string _formattedDateTime;
        #endregion

        #region Properties

        /// <summary>
        /// Formatted lazily, once per value of _currentDateTime. GetRegistryDate reads the stored
        /// text back with the "yyyy/MM/dd" pattern, so this format and that pattern have to agree
        /// or every stamp reads as missing.
        /// </summary>
        private string FormattedDateTime
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_formattedDateTime))
                {
                    _formattedDateTime = MetricsUtility.FormatDate(_currentDateTime);
                }

                return _formattedDateTime;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Do needed initialization
        /// </summary>
        /// <param name="languagePath">The language Path</param>
        /// <param name="cultureFolder">The culture info full path</param>
        public void Initialize(string languagePath = null, string cultureFolder = null)
        {
            // Both arguments are required together. With either one null, the current _vcCommon is
            // kept, including one built by an earlier call.
            if (languagePath != null && cultureFolder != null)
            {
                _vcCommon = new VCCommonFunc(languagePath, false) { CultureFolder = cultureFolder };
            }

            // A fresh root on every call, so each Initialize starts an empty report. Calling
            // ConstructReport again without Initialize appends a second set of entries to the same
            // root.
            _xmlReport = new XMLWrapper { Tag = "Performance" };
            LoadIgnoreList();
        }

        /// <summary>
        /// Gets all Intel data and constructs methods.
        /// </summary>
        /// <returns>True if the operation succeeded</returns>
        public bool SetIntelData()
        {
            // Stays false unless every step below finishes. An exception part-way can leave
            // _intervalsecond rebuilt while _intervalfirst still holds its old value.
            var returnValue = false;
            try
            {
                // The two configs differ only in their SaveAsPrevious flag: the previous window
                // gets SavePrevious.
                var first = new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.DTreeNoWrite, 
                    Interval.dtConfigInfo.SaveForUploadFlag.NoWriteDAT, Interval.dtConfigInfo.SaveAsPreviousFlag.SavePrevious,
                    string.Empty);

                var second = new Interval.dtConfigInfo(
                    Interval.dtConfigInfo.SaveDtreeFlag.DTreeNoWrite, Interval.dtConfigInfo.SaveForUploadFlag.NoWriteDAT,
                    Interval.dtConfigInfo.SaveAsPreviousFlag.NoWriteDAT, string.Empty);

                // System information is left empty here. CreateInterval, by contrast, fills it
                // when it is asked to write upload data.
                var sysinfo = new Interval.dtSysInfo(string.Empty, string.Empty, string.Empty, string.Empty, 
                    string.Empty, string.Empty);

                // The DAT-for-upload and peer-report flags are set after construction, on both
                // configs alike.
                first.SaveDatForUpload = Interval.dtConfigInfo.SaveDatForUploadFlag.WriteDAT;
                first.RequestPeerRept = Interval.dtConfigInfo.RequestPeerReptFlag.RequestPeerReports;
                second.SaveDatForUpload = Interval.dtConfigInfo.SaveDatForUploadFlag.WriteDAT;
                second.RequestPeerRept = Interval.dtConfigInfo.RequestPeerReptFlag.RequestPeerReports;

                // Example: with now at day 100, the current window runs from day 70 to day 100 and
                // the previous one from day 40 to day 70. Both windows share the day-70 boundary.
                var todaysdate = _currentDateTime;
                DateTime stop;
                DateTime start;

                stop = todaysdate;
                start = todaysdate.AddDays(-30);

                // The current window is built first. Both intervals read
                // VCPathManager.IntelDataFolderPath, and they are built before the XML files and
                // the upload folder there are removed.
                _intervalsecond = new Interval(VCPathManager.IntelDataFolderPath, start, stop, second, sysinfo);

                stop = todaysdate.AddDays(-30);
                start = todaysdate.AddDays(-60);

                _intervalfirst = new Interval(VCPathManager.IntelDataFolderPath, start, stop, first, sysinfo);

                // Clears leftover XML in the data folder once both intervals exist. Any failure
                // while deleting is swallowed inside DeleteMultipleFiles.
                DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.xml");

                // Removes the upload folder and everything in it, the same folder that
                // PackageIntelData archives.
                if (Directory.Exists(VCPathManager.IntelDataFolderPath + @"\UpldReports"))
                {
                    Directory.Delete(VCPathManager.IntelDataFolderPath + @"\UpldReports", true);
                }

                returnValue = true;
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Constructs an XML report from intel data
        /// </summary>
        /// <param name="constructForMetrics">A flag to indicate if the report is being constructed for 
        /// metrics only.
        /// </param>
        /// <returns>An XML report with intel data details.</returns>
        public object ConstructReport(bool constructForMetrics = false)
        {
            // The localization service may stay null. In that case every localized label, unit and
            // fallback name below is an empty string.
            ILocalizationService localization = null;
            var minutes = string.Empty;
            var seconds = string.Empty;
            var badProgramsDetected = string.Empty;

            #region Check

            // One try block covers all three bandwidth and CPU rows, so a failure in an earlier
            // row means the later rows are never added.
            try
            {
                // Get the localization service
                localization = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                var oldstr = string.Empty;
                var ullnewstr = string.Empty;
                var ulPctstr = string.Empty;

                var oldconf1 = 0;
                var oldconf2 = 0;

                // Previous
                var oldval = _intervalfirst.DeliveredDiskBW(out oldconf1);
                // The out values are confidences. Fmtrow prints "0" for any value whose confidence
                // is below 1.
                var oldval1 = _intervalfirst.DeliveredNetBW(out oldconf2);
                var oldval2 = _intervalfirst.BackgroundLoad;

                var newconf1 = 0;
                var newconf2 = 0;

                // Current
                var newval = _intervalsecond.DeliveredDiskBW(out newconf1);
                var newval1 = _intervalsecond.DeliveredNetBW(out newconf2);
                // The rows below scale network by 0.001 and disk by 0.000001 before formatting.
                // Example: previous network 2,000,000 and current 3,000,000 become "2000.00" and
                // "3000.00", with a change of (3000 - 2000) / 2000 = 0.5, shown as "50".
                var newval2 = _intervalsecond.BackgroundLoad;

                // Network
                Fmtrow(oldval1 * 0.001, oldconf2, newval1 * 0.001, newconf2, ref oldstr, ref ullnewstr, ref ulPctstr);

                // In metrics mode the network metric uses the current value only, tagged with the
                // current interval's start and end ticks so values can be averaged across reports.
                if (constructForMetrics)
                {
                    var bmEntry = new BaseMetricEntry()
                    {
                        Area = "MiteVel",
                        Function = "NetworkBandwidth",
                        AggregationType = AggregationType.Average,
                        StartTicks = _intervalsecond.intervalstart.Ticks,
                        EndTicks = _intervalsecond.intervalend.Ticks
                    };

                    try
                    {
                        double dvalue;
                        // The padded string from Fmtrow is parsed back into a number, and
                        // Convert.ToInt32 rounds half to even. Example: " 2.50" gives 2. A "0"
                        // caused by low confidence is logged as 0.
                        bmEntry.Value = double.TryParse(ullnewstr, out dvalue) ? Convert.ToInt32(dvalue) : 0;
                        // Wrapped in its own try, so a failure to log the metric still lets the
                        // network task row be written.
                        MetricsController.LogItem(bmEntry);
                    }
                    catch (Exception)
                    {
                    }
                }

                var taskStr = string.Empty;
                var kbStr = string.Empty;

                if (localization != null)
                {
                    taskStr = localization.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_networkband");
                    kbStr = localization.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_KB");
                }

                // The values are trimmed because Fmtrow pads them to width 6. Each value gets the
                // localized unit after a space, and the change is stored without a unit.
                AddTaskEntry("NetworkBandwidth", taskStr, oldstr.Trim() + " " + kbStr, ullnewstr.Trim() + " " + kbStr, ulPctstr.Trim(), "230");

                // Disk
                Fmtrow(oldval * 0.000001, oldconf1, newval * 0.000001, newconf1, ref oldstr, ref ullnewstr, ref ulPctstr);

                // Unlike the network and CPU metrics, disk bandwidth is logged as its trimmed
                // text, with no ticks and no aggregation type.
                if (constructForMetrics)
                {
                    MetricsController.LogItem("MiteVel", "DiskBandwidth", ullnewstr.Trim());
                }

                if (localization != null)
                {
                    taskStr = localization.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_diskband");
                    kbStr = localization.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_MB");
                }

                AddTaskEntry("DiskBandwidth", taskStr, oldstr.Trim() + " " + kbStr, ullnewstr.Trim() + " " + kbStr, ulPctstr.Trim(), "240");

                // CPU Availablity
                Fmtrow((1 - oldval2) * 100.0D, 3, (1 - newval2) * 100.0D, 3, ref oldstr, ref ullnewstr, ref ulPctstr);
                // The CPU row uses (1 - BackgroundLoad) × 100 with a fixed confidence of 3, so it
                // is always formatted. Example: loads of 0.25 and 0.40 give 75.00 and 60.00, and a
                // change of (60 - 75) / 75 = -20 percent.
                if (constructForMetrics)
                {
                    var cpuEntry = new BaseMetricEntry()
                    {
                        Area = "MiteVel",
                        Function = "CPUAvailable",
                        AggregationType = AggregationType.Average,
                        StartTicks = _intervalsecond.intervalstart.Ticks,
                        EndTicks = _intervalsecond.intervalend.Ticks
                    };

                    try
                    {
                        double dvalue;
                        cpuEntry.Value = double.TryParse(ullnewstr, out dvalue) ? Convert.ToInt32(dvalue) : 0;
                        MetricsController.LogItem(cpuEntry);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Cleared so the disk label cannot carry over to the CPU row. The CPU row gets a
                // percent sign instead of a unit.
                taskStr = string.Empty;
                if (localization != null)
                {
                    taskStr = localization.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_cpuavailable");
                }

                AddTaskEntry("CPUAvailable", taskStr, oldstr.Trim() + "%", ullnewstr.Trim() + "%", ulPctstr.Trim(), "250");
            }
            catch
            {
            }

            #endregion

            #region Most CPU Intensive Programs

            try
            {
                // This localized text becomes the Name of the fallback entries in this region and
                // the next two. If the lookup fails, the catch still adds a fallback, using the
                // empty value.
                badProgramsDetected = localization == null
                                  ? string.Empty
                                  : localization.GetLocalizedResource<string>(
                                      OneClickCareBLRes, "05.21_Report_18c");

                // If WriteProcessList throws after adding some entries, those entries stay and the
                // fallback entry is added after them.
                WriteProcessList(_intervalsecond.AllIntenseProcesses(), "busyproc", constructForMetrics);
            }
            catch
            {
                AddBasicEntry("busyproc", "MostCPUIntensivePrograms", badProgramsDetected, "270");
            }

            #endregion

            #region Most Frequently Used Apps

            try
            {
                // Lists the six most-launched programs. The catch below adds one fallback entry if
                // reading or writing the list fails.
                WriteMostLaunchProcess(_intervalsecond.IntenseProcesses());

                if (constructForMetrics)
                {
                    // IntenseProcesses is enumerated a second time here for metrics; a process
                    // without a main module is not logged.
                    foreach (var process in _intervalsecond.IntenseProcesses())
                    {
                        // Processes without a main module are skipped for metrics, because the
                        // module name is the metric key.
                        if (process.MainModule != null)
                        {
                            MetricsController.LogItem("MiteVel", "FrequentlyUsedApps", process.MainModule.Name,
                                process.nInvocations.ToString(), Math.Round(process.Runtime.TotalMinutes).ToString());
                        }
                    }
                }
            }
            catch
            {
                AddBasicEntry("mostInv", "MostFrequentlyUsedApplications", badProgramsDetected, "260");
            }

            #endregion

            #region Most Background Intensive Programs

            try
            {
                // Background programs go through the same ignore list, top-six ranking and
                // per-process metrics as the CPU list above.
                var processes = _intervalsecond.BackgroundProcesses();
                WriteProcessList(processes, "mostBusyBack", constructForMetrics);
            }
            catch (Exception)
            {
                AddBasicEntry("mostBusyBack", "MostIntensiveBackgroundPrograms", badProgramsDetected, "280");
            }

            #endregion

            #region Startup and Shutdown

            // FirstBoot marks the baseline for the "first" startup and shutdown times. When it is
            // absent, the current time is stored and used, so the baseline becomes the day just
            // before now.
            var localBootTime = VCCommonFunc.GetRegistryValue("FirstBoot");
            if (string.IsNullOrEmpty(localBootTime))
            {
                var currentdate = _currentDateTime;
                // Written as "yyyy/MM/dd HH:mm:ss" using zero-padded numbers. Convert.ToDateTime
                // with en-US parses this text back.
                var bootTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                         currentdate.Year, currentdate.Month,
                                         currentdate.Day, currentdate.Hour,
                                         currentdate.Minute, currentdate.Second);
                VCCommonFunc.SetRegistryValue("FirstBoot", bootTime);
                // The value just written is parsed below, as on later runs.
                localBootTime = bootTime;
            }

            // Fallback values, used if parsing FirstBoot fails before assignment. currentBootTime
            // is used again for the shutdown baseline.
            var currentBootTime = default(DateTime);
            var initialTime = TimeSpan.FromMilliseconds(0);
            // Counts of diagnostic events dropped because their duration exceeded the cutoff in
            // GetAvgTime. They are logged as metrics.
            var cutOffFirst = 0;
            var cutOffCurrent = 0;
            try
            {
                minutes = localization == null
                          ? string.Empty
                          : localization.GetLocalizedResource<string>(OneClickCareBLRes, "5.25_intelMonitor_minute");

                seconds = localization == null
                          ? string.Empty
                          : localization.GetLocalizedResource<string>(OneClickCareBLRes, "5.25_intelMonitor_second");

                // Throws on text that is not a date, which leads to the all-events average in the
                // catch.
                currentBootTime = Convert.ToDateTime(localBootTime, _culture);
                // Baseline startup time: the average over events dated within the day before the
                // recorded first boot.
                initialTime = GetAvgTime(currentBootTime.AddDays(-1), currentBootTime, DiagnosticType.Startup, ref cutOffFirst);

                // A zero average covers several cases: no events in that day, a query failure, or
                // only events above the cutoff. Each of them falls back to the average over every
                // event in the log.
                if (initialTime.TotalSeconds.ToString() == "0")
                {
                    initialTime = GetAvgTimeAll(DiagnosticType.Startup, ref cutOffFirst);
                }
            }
            catch
            {
                initialTime = GetAvgTimeAll(DiagnosticType.Startup, ref cutOffFirst);
            }

            // Current startup time: the average over the last 30 days, measured from
            // _currentDateTime.
            var currentTime = GetAvgTime(_currentDateTime.AddDays(-30), _currentDateTime, DiagnosticType.Startup, ref cutOffCurrent);

            // Only the Minutes and Seconds components are shown. Example: an average of 95,500 ms
            // is shown as "1 <minute> 35 <second>", and the 500 ms is dropped.
            var entry = AddBasicEntry("BootTime", "WindowsStartupTime", sortIndex: "180");
            entry.AddAttribute("time", currentTime.Minutes + " " + minutes + " " + currentTime.Seconds + " " + seconds);
            entry.AddAttribute("first", initialTime.Minutes + " " + minutes + " " + initialTime.Seconds + " " + seconds);

            // In metrics mode the baseline and both cutoff counts are logged as text. The current
            // time becomes an averaged entry whose value is Convert.ToInt32 of its whole seconds.
            if (constructForMetrics)
            {
                MetricsController.LogItem("MiteVel", "InitialStartupTime", initialTime.TotalSeconds.ToString());
                MetricsController.LogItem("MiteVel", "InitialStartupTimeCutoff", cutOffFirst.ToString());
                MetricsController.LogItem("MiteVel", "StartupTimeCutoff", cutOffCurrent.ToString());

                var startupEntry = new BaseMetricEntry()
                {
                    Area = "MiteVel",
                    Function = "StartupTime",
                    AggregationType = AggregationType.Average,
                    Value = Convert.ToInt32(currentTime.TotalSeconds),
                    StartTicks = _intervalsecond.intervalstart.Ticks,
                    EndTicks = _intervalsecond.intervalend.Ticks
                };

                MetricsController.LogItem(startupEntry);
            }

            // Result grading: under 30 seconds slower is 0, 30 to under 90 is 1, and 90 or more is
            // 2. Example: current 75 s against a baseline of 40 s gives 35 s, so "1". A faster
            // current time gives a negative delta and "0".
            var delta = currentTime.Subtract(initialTime);
            if (delta.TotalSeconds < 30)
            {
                entry.AddAttribute("result", "0");
            }

            if (delta.TotalSeconds >= 30 && delta.TotalSeconds < 90)
            {
                entry.AddAttribute("result", "1");
            }

            if (delta.TotalSeconds >= 90)
            {
                entry.AddAttribute("result", "2");
            }

            // Shutdown mirrors startup, reading diagnostic ID 200 from the cache filled by the
            // first shutdown query.
            var currentTimeShutDown = GetAvgTime(_currentDateTime.AddDays(-30), _currentDateTime, DiagnosticType.Shutdown, ref cutOffCurrent);
            // The baseline uses the day before currentBootTime, which is still its default value
            // if FirstBoot could not be parsed above.
            var initialTimeShutDown = GetAvgTime(currentBootTime.AddDays(-1), currentBootTime, DiagnosticType.Shutdown, ref cutOffFirst);

            // The same zero test and all-events fallback as for startup.
            if (initialTimeShutDown.TotalSeconds.ToString() == "0")
            {
                initialTimeShutDown = this.GetAvgTimeAll(DiagnosticType.Shutdown, ref cutOffFirst);
            }

            entry = AddBasicEntry("ShutdownTime", "WindowsShutdownTime", sortIndex: "190");
            entry.AddAttribute("time", currentTimeShutDown.Minutes + " " + minutes + " " + currentTimeShutDown.Seconds + " " + seconds);
            entry.AddAttribute("first", initialTimeShutDown.Minutes + " " + minutes + " " + initialTimeShutDown.Seconds + " " + seconds);

            if (constructForMetrics)
            {
                MetricsController.LogItem("MiteVel", "InitialShutdownTime", initialTimeShutDown.TotalSeconds.ToString());
                MetricsController.LogItem("MiteVel", "InitialShutdownTimeCutoff", cutOffFirst.ToString());
                MetricsController.LogItem("MiteVel", "ShutdownTimeCutoff", cutOffCurrent.ToString());

                var startupEntry = new BaseMetricEntry()
                {
                    Area = "MiteVel",
                    Function = "ShutdownTime",
                    Value = Convert.ToInt32(currentTimeShutDown.TotalSeconds),
                    AggregationType = AggregationType.Average,
                    StartTicks = _intervalsecond.intervalstart.Ticks,
                    EndTicks = _intervalsecond.intervalend.Ticks
                };

                MetricsController.LogItem(startupEntry);
            }

            // Shutdown uses the same thresholds: 30 and 90 seconds.
            delta = currentTimeShutDown.Subtract(initialTimeShutDown);
            if (delta.TotalSeconds < 30)
            {
                entry.AddAttribute("result", "0");
            }

            if (delta.TotalSeconds >= 30 && delta.TotalSeconds < 90)
            {
                entry.AddAttribute("result", "1");
            }

            if (delta.TotalSeconds >= 90)
            {
                entry.AddAttribute("result", "2");
            }

            // StartupProgramCount is called outside any try block, so a WMI failure propagates out
            // of ConstructReport.
            entry = AddBasicEntry("TotalStartupApp", "TotalStartupApplications", sortIndex: "200");
            entry.AddAttribute("apps", StartupProgramCount().ToString());
            #endregion

            #region Crashes/AppInterruptions

            // Recent counts the last 30 days and Previous the 30 days before that. Both come from
            // Windows Error Reporting events.
            var type = this.GetCrashListCount();

            // SortIndex is added through AddAttribute after creation, not through the sortIndex
            // argument. The result on the element is the same.
            entry = AddBasicEntry("TotalCrashApp", "ApplicationFailures");
            entry.AddAttribute("crashNow", type.Recent.ToString());
            entry.AddAttribute("SortIndex", "290");
            entry.AddAttribute("crashBefore", type.Previous.ToString());
            // Example: 5 recent and 2 previous crashes give "3". More crashes in the previous
            // window give a negative difference.
            entry.AddAttribute("crashDiff", (type.Recent - type.Previous).ToString());

            // Counts crashes only in the last 30 days. When no matching event is found, minidump
            // files are counted instead.
            var windowsCrashes = this.GetWindowsCrashListCount();

            entry = AddBasicEntry("TotalWindowCrash", "WindowsFailures", sortIndex: "300");
            entry.AddAttribute("crashNow", windowsCrashes.ToString());

            if (constructForMetrics)
            {
                MetricsController.LogItem("MiteVel", "WindowsFailure", windowsCrashes.ToString());
            }

            // The same wrapper instance held in _xmlReport, returned as object. Later appends
            // through this class therefore show up in it.
            return _xmlReport;
            #endregion
        }

        /// <summary>
        /// Packages the intel data in an encrypted file to be uploaded to the cloud.
        /// </summary>
        /// <param name="days">The number of days for which the intel data file should be packaged</param>
        public void PackageIntelData(int days)
        {
            // Files are archived from this folder and the resulting package is written to the data
            // folder above it.
            var uploadDir = string.Format(@"{0}\UpldReports", VCPathManager.IntelDataFolderPath);
            var intelDataFolder = new DirectoryInfo(VCPathManager.IntelDataFolderPath);

            // The number of .enc files already present gives the next package number. Example: two
            // existing files give "performance.002.enc", built from "performance.002.zip".
            var packageNumber = intelDataFolder.Exists ? intelDataFolder.GetFiles("*.enc").Length : 0;

            var uploadFile = string.Format("performance.{0:000}.enc", packageNumber);
            var uploadPackage = uploadFile.Replace(".enc", ".zip");
            // Every failure is swallowed. The caller cannot tell whether a package was produced.
            try
            {
                // Create the interval to include only data for the specified number of days.
                this.CreateInterval(
                    _currentDateTime.AddDays(-days),
                    _currentDateTime,
                    true);

                // The upload folder is checked only after CreateInterval has run with write set to
                // true. With no folder or no files, nothing is packaged.
                var files = Directory.Exists(uploadDir) ? Directory.GetFiles(uploadDir, "*.*") : new string[0];
                if (files.Length > 0)
                {
                    // Archive the files
                    var archiver = new GZip();
                    // Compresses only the top level of the upload folder into the .zip in the data
                    // folder. The final true is passed through to GZip.Compress.
                    var result = archiver.Compress(
                        uploadDir,
                        "*.*",
                        SearchOption.TopDirectoryOnly,
                        VCPathManager.IntelDataFolderPath,
                        uploadPackage,
                        true);

                    // Deleted whatever compression returned, so a failed archive does not keep its
                    // source files either.
                    Directory.Delete(uploadDir, true);

                    var sourcePath = string.Format(@"{0}\{1}", VCPathManager.IntelDataFolderPath, uploadPackage);
                    var destPath = string.Format(@"{0}\{1}", VCPathManager.IntelDataFolderPath, uploadFile);

                    // Encrypts only when there is no error flag, the result reports more than one
                    // file, and the .zip exists. Otherwise any .zip that was produced stays in the
                    // folder and nothing is encrypted.
                    if (!result.ErrorValue && result.FileCountValue > 1 && File.Exists(sourcePath))
                    {
                        var aes = Aes.CreateAESEncryptionObject();
                        var contents = File.ReadAllBytes(sourcePath);
                        // Each byte becomes the char with the same code (0–255), so the binary
                        // archive passes through Encrypt's string input one character per byte.
                        var data = new StringBuilder(contents.Length);
                        foreach (var b in contents)
                        {
                            data.Append((char)b);
                        }

                        // The encrypted text replaces the .zip, which is deleted afterwards. It is
                        // not deleted if the write throws.
                        File.WriteAllText(destPath, aes.Encrypt(data.ToString()));
                        File.Delete(sourcePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets unresolved BucketIds and adds to file for metrics
        /// </summary>
        public void AddUnResolvedBIdsToMetrics()
        {
            // Delegates to AddBucketIdToMetricsFile, which logs recent crash buckets and then
            // updates the metrics file.
            this.AddBucketIdToMetricsFile();
        }

        /// <summary>
        /// Make bootability, performance, and quality tables
        /// </summary>
        /// <param name="isEnableIntel">The flag to indicate if we need to run IntelMonitor</param>
        public void Summarize(bool isEnableIntel)
        {
            // When collection is disabled, nothing is read or written, including the summarizeDate
            // stamp.
            if (isEnableIntel)
            {
                var collectorIsRunning = false;
                // check if file exist or not
                try
                {
                    // On the first run there is no stamp, so one is written and no summary is
                    // made. Later runs summarize once at least 7 days have passed. Example:
                    // stamped on day 10, a call on day 17 at or after the stamp's time summarizes.
                    var checkDate = VCCommonFunc.GetRegistryValue("summarizeDate");
                    if (string.IsNullOrEmpty(checkDate))
                    {
                        var currentdate = _currentDateTime;
                        // Formatted with the en-US culture, so the Convert.ToDateTime calls below
                        // read it back the same way.
                        var date = string.Format(_culture, "{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                                 currentdate.Year, currentdate.Month,
                                                 currentdate.Day, currentdate.Hour,
                                                 currentdate.Minute, currentdate.Second);
                        VCCommonFunc.SetRegistryValue("summarizeDate", date);
                    }
                    else if (Convert.ToDateTime(checkDate, _culture).AddDays(7) <= _currentDateTime)
                    {
                        // The collector is stopped only if it was running. The flag makes sure
                        // only a collector stopped here gets restarted.
                        if (global::IntelMonitor.IntelMonitor.IsCollectorRunning())
                        {
                            collectorIsRunning = true;
                            global::IntelMonitor.IntelMonitor.ToggleCollector(false);
                        }

                        // write is false, so no upload data or system details are produced. The
                        // window runs from the last summary stamp to now.
                        var interval = CreateInterval(Convert.ToDateTime(checkDate, _culture), _currentDateTime, false);
                        Analyzer.Summarize.saveInterval(interval, VCPathManager.IntelDataFolderPath, true);

                        var currentdate = _currentDateTime;
                        var date = string.Format(_culture, "{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                                 currentdate.Year, currentdate.Month,
                                                 currentdate.Day, currentdate.Hour,
                                                 currentdate.Minute, currentdate.Second);
                        // The stamp moves to now only after saveInterval returns, so a failing
                        // save goes to the catch, which stamps the date anyway.
                        VCCommonFunc.SetRegistryValue("summarizeDate", date);

                        try
                        {
                            // Raw .dat and .xml files are removed after summarizing. A failure
                            // here does not stop the collector from being restarted.
                            DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.dat");
                            DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.xml");
                        }
                        catch
                        {
                        }

                        if (collectorIsRunning)
                        {
                            global::IntelMonitor.IntelMonitor.ToggleCollector(true);
                        }
                    }
                }
                catch
                {
                    // Any failure, including an unparsable summarizeDate, resets the stamp to now.
                    // The next attempt therefore waits another 7 days.
                    var currentdate = _currentDateTime;
                    var date = string.Format(_culture, "{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                             currentdate.Year, currentdate.Month,
                                             currentdate.Day, currentdate.Hour,
                                             currentdate.Minute, currentdate.Second);
                    VCCommonFunc.SetRegistryValue("summarizeDate", date);

                    // A failed summary still restarts the collector it paused.
                    if (collectorIsRunning)
                    {
                        global::IntelMonitor.IntelMonitor.ToggleCollector(true);
                    }
                }
            }
        }

        /// <summary>
        /// Starts or stops the performance data collector.
        /// </summary>
        /// <param name="on">True to start it, false to stop it</param>
        /// <returns>True when the collector is on or off as asked</returns>
        public bool ToggleCollector(bool on)
        {
            // Passes straight through to the static collector control and returns its result
            // unchanged.
            return global::IntelMonitor.IntelMonitor.ToggleCollector(on);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the Windows Crash List Count
        /// </summary>
        /// <returns>The number of Windows crashes</returns>
        private int GetWindowsCrashListCount()
        {
            // Level-2 System events with ID 1003 dated in the last 30 days are counted. When none
            // match, files in the minidump folder created in that window are counted instead. A
            // null query result returns 0 without that fallback.
            var crashCount = 0;

            var end = _currentDateTime;
            var start = end.AddDays(-30);
            try
            {
                var eventlogxml = SubmitQuery(QueryType.System1003);
                if (eventlogxml == null)
                {
                    return 0;
                }

                var numEvents = eventlogxml.NumChildren;
                for (var i = 0; i < numEvents; i++)
                {
                    var eEvent = eventlogxml.GetChild(i);
                    // Only events where both FirstChild2 and GetChild2(5) succeed are dated. The
                    // SystemTime attribute is then read from the element those calls reach.
                    if (eEvent.FirstChild2() && eEvent.GetChild2(5))
                    {
                        try
                        {
                            // The date is truncated to midnight. Example: with now at 15:00, an
                            // event at 18:00 on the day exactly 30 days back becomes midnight,
                            // which is before start, so it is not counted.
                            var value = ConvertToDate(eEvent.GetAttrValue("SystemTime"));
                            if (value.HasValue && start <= value.Value && value.Value <= end)
                            {
                                crashCount++;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // The fallback runs whenever no event matched, including when the log has events
                // that all lie outside the window.
                if (crashCount == 0)
                {
                    var knownPathManager = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                    var pathtoMinidumpFiles = string.Format(
                        @"{0}\minidump",
                        knownPathManager.GetKnownPath(KnownPathManager.PathEnum.CommonAppDataFolder));

                    var dictionary = new DirectoryInfo(pathtoMinidumpFiles);
                    var files = dictionary.GetFiles("*.*");
                    // The file count is added to zero. An exception anywhere in the fallback, such
                    // as a missing folder, returns the count so far, which is 0.
                    crashCount += files.Count(file => start <= file.CreationTime && file.CreationTime <= end);
                }
            }
            catch
            {
            }

            return crashCount;
        }

        /// <summary>
        /// Converts a string to date
        /// </summary>
        /// <param name="value">The string value to convert</param>
        /// <returns>A DateTime value corresponding to the conversion</returns>
        private DateTime? ConvertToDate(string value)
        {
            // Only the first 10 characters are kept, so a "yyyy-MM-ddTHH:mm:ss..." SystemTime
            // keeps its date part and drops the time and zone. A null or unparsable value gives
            // null, and callers skip that event.
            DateTime? returnValue = null;
            if (value != null)
            {
                if (value.Length > 10)
                {
                    value = value.Remove(10);
                }

                DateTime result;
                if (DateTime.TryParseExact(value, "yyyy-MM-dd", this._culture, DateTimeStyles.None, out result))
                {
                    returnValue = result;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Encapsulates the crash count
        /// </summary>
        private struct CrashCounts3060
        {
            /// <summary>
            /// Crashes from the last 30 days, up to and including now.
            /// </summary>
            public int Recent;
            /// <summary>
            /// Crashes dated at or after 60 days back that do not fall in the Recent range.
            /// </summary>
            public int Previous;
        }

        /// <summary>
        /// Gets the crash count for the periods 30-60 days back and 60 days back.
        /// </summary>
        //// 30 days back    60 days back
        ////  |                  |
        ////  ---recent---------Previous--->
        ////          ----30 days----        
        /// <returns> The number of Application Error (1001) crashes from list.</returns>
        private CrashCounts3060 GetCrashListCount()
        {
            // Window edges: Recent is [now - 30, now] and Previous starts at now - 60. The else-if
            // places the shared 30-day boundary in Recent.
            var returnValue = new CrashCounts3060 { Previous = 0, Recent = 0 };
            var end = _currentDateTime;
            var midUslend = end.AddDays(-30);
            var beginning = midUslend.AddDays(-30);

            try
            {
                var eventlogxml = SubmitQuery(QueryType.Application1001);
                if (eventlogxml == null)
                {
                    return returnValue;
                }

                // Each event is read inside its own try, so a missing System, Provider or
                // TimeCreated node drops only that event.
                for (var eEvent = eventlogxml.FirstChild(); eEvent != null; eEvent = eEvent.NextSibling())
                {
                    try
                    {
                        var eSystem = eEvent.FindChild("System");
                        var eNode = eSystem.FindChild("Provider");
                        var uName = eNode.GetAttrValue("Name");
                        // Only events from the Windows Error Reporting provider count as
                        // application crashes. Other sources of ID 1001 are ignored.
                        if (uName == "Windows Error Reporting")
                        {
                            var eTimeCreated = eSystem.FindChild("TimeCreated");
                            var value = ConvertToDate(eTimeCreated.GetAttrValue("SystemTime"));
                            if (value.HasValue && end >= value.Value && midUslend <= value.Value)
                            {
                                returnValue.Recent = returnValue.Recent + 1;
                            }
                            else if (value.HasValue && beginning <= value.Value)
                            {
                                returnValue.Previous = returnValue.Previous + 1;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Sorts a dictionary in descending order based on value
        /// </summary>
        /// <param name="data">The dictionary to be sorted</param>
        /// <returns>A dictionary</returns>
        private static IEnumerable<KeyValuePair<string, int>> SortDictionary(Dictionary<string, int> data)
        {
            // Copies the pairs into a list and sorts it by value, highest first. List.Sort is
            // unstable, so the order of equal values is not fixed.
            var sortedData = new List<KeyValuePair<string, int>>(data);
            sortedData.Sort((first, second) => second.Value.CompareTo(first.Value));
            return sortedData;
        }

        /// <summary>
        /// Sorts a Dictionary in descending order based on value
        /// </summary>
        /// <param name="data">The dictionary to be sorted</param>
        /// <returns>A dictionary</returns>
        private static IEnumerable<KeyValuePair<string, long>> SortDictionary(Dictionary<string, long> data)
        {
            // Same ordering for the long busy-time values used by WriteProcessList.
            var sortedData = new List<KeyValuePair<string, long>>(data);
            sortedData.Sort((first, second) => second.Value.CompareTo(first.Value));
            return sortedData;
        }

        /// <summary>
        /// Launches a native windows program
        /// </summary>
        /// <param name="command">The name of the program</param>
        /// <param name="cmdLine">Command line argument to pass to the program during
        /// launch.
        /// </param>
        /// <param name="startupPath">The Startup path to use during the launch</param>
        /// <param name="waitForWindow">Indicates whether to wait for child window. 1 to wait, 0 no-wait.</param>
        /// <returns>Whatever is returned by the program</returns>
        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            // Any failure to start or read the program yields an empty string. SubmitQuery then
            // wraps it into an empty root node.
            var returnValue = string.Empty;
            try
            {
                using (var process = new Process())
                {
                    // Standard output is redirected so the query's XML can be captured. An empty
                    // startup path falls back to the process's current directory.
                    var startInfo = new ProcessStartInfo(command)
                    {
                        WorkingDirectory = string.IsNullOrEmpty(startupPath) ? Directory.GetCurrentDirectory() : startupPath,
                        Arguments = cmdLine,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    process.StartInfo = startInfo;
                    process.Start();
                    // SubmitQuery passes false, so output is read right after start. ReadToEnd
                    // returns once the program closes its output.
                    if (waitForWindow)
                    {
                        process.WaitForExit();
                    }

                    returnValue = process.StandardOutput.ReadToEnd();
                }
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Formats one previous/current pair into three strings. A confidence below 1 prints "0"
        /// for that value and forces the change to "0". Values use width 6 with 2 decimals, and the
        /// change uses width 6 with no decimals.
        /// </summary>
        private static void Fmtrow(
            double oldval,
            int oldconf,
            double newval,
            int newconf,
            ref string oldstr,
            ref string newstr,
            ref string pctstr)
        {
            // Only oldstr is checked. Callers start all three strings as string.Empty, and they
            // are overwritten below.
            if (oldstr == null)
            {
                throw new ArgumentNullException("oldstr");
            }

            oldstr = oldconf < 1 ? "0" : string.Format("{0,6:F2}", oldval);
            newstr = newconf < 1 ? "0" : string.Format("{0,6:F2}", newval);
            if (oldconf < 1 || newconf < 1)
            {
                pctstr = "0";
                return;
            }

            // With a non-zero previous value the change is relative. With a previous value of
            // exactly zero, the current value itself is used. Example: 0 and 1.5 give 1.5 × 100,
            // so "150".
            var pctval = Math.Abs(oldval - 0) > double.Epsilon ? (newval - oldval) / oldval : newval;
            pctstr = string.Format("{0,6:F0}", pctval * 100);
        }

        /// <summary>
        /// Filters processes through the ignore list and names each by its description, or else its
        /// module name. Only the first occurrence of a name is kept, and the top six by busy time
        /// become entries in sectionName. An empty result writes one entry instead.
        /// </summary>
        private void WriteProcessList(
           IEnumerable<SampleProcess> blist,
           string sectionName, bool constructForMetrics)
        {
            // Used as the Name of the single entry written when no process survives filtering.
            var badProgramsDetected = string.Empty;
            try
            {
                // Get the localization service
                var localization = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                if (localization != null)
                {
                    badProgramsDetected = localization.GetLocalizedResource<string>(
                        OneClickCareBLRes, "05.21_Report_18c");
                }
            }
            catch (Exception)
            {
            }

            var processName = new Dictionary<string, long>();
            foreach (var process in blist)
            {
                // The ignore check always uses the lowercased module name, even when the
                // description is shown instead. Processes without a module are never ignored.
                if (process.MainModule != null && process.MainModule.Name != null && _ignoreList != null
                    && _ignoreList.Contains(process.MainModule.Name.ToLowerInvariant()))
                {
                    continue;
                }

                // Metrics are logged before de-duplication, so repeated processes are each logged.
                // Ignored ones have already been skipped.
                if (constructForMetrics && process.MainModule != null
                    && !string.IsNullOrEmpty(process.MainModule.Name))
                {
                    MetricsController.LogItem("MiteVel", sectionName,
                        process.MainModule.Name, process.nInvocations.ToString(),
                        Math.Round(process.Runtime.TotalMinutes).ToString());
                }

                // The description takes precedence over the module name. Processes with neither
                // are dropped.
                string name;
                if (!string.IsNullOrEmpty(process.ProcessDescription))
                {
                    name = process.ProcessDescription;
                }
                else if (process.MainModule != null && !string.IsNullOrEmpty(process.MainModule.Name))
                {
                    name = process.MainModule.Name;
                }
                else
                {
                    continue;
                }

                // A later process with the same name does not add to or replace the first one's
                // busy time.
                if (!processName.ContainsKey(name))
                {
                    processName.Add(name, Convert.ToInt64(process.Busytime));
                }
            }

            // With no names left, only one entry is written, with the localized text as its Name
            // and the HelpTopic for the two known sections.
            if (processName.Count == 0)
            {
                var entry = AddBasicEntry(sectionName, null, badProgramsDetected);
                if (sectionName.Equals("busyproc"))
                {
                    entry.AddAttribute("HelpTopic", "MostCPUIntensivePrograms");
                }
                else if (sectionName.Equals("mostBusyBack"))
                {
                    entry.AddAttribute("HelpTopic", "MostIntensiveBackgroundPrograms");
                }

                return;
            }

            var sortedData = SortDictionary(processName);

            var index = 0;
            foreach (var value in sortedData)
            {
                // At most six entries. Example: nine named processes give the six with the highest
                // busy time.
                if (index >= 6)
                {
                    break;
                }

                var entry = AddBasicEntry(sectionName, null, value.Key);
                if (sectionName.Equals("busyproc"))
                {
                    entry.AddAttribute("HelpTopic", "MostCPUIntensivePrograms");
                }
                else if (sectionName.Equals("mostBusyBack"))
                {
                    entry.AddAttribute("HelpTopic", "MostIntensiveBackgroundPrograms");
                }

                entry.AddAttribute("BusyTime", value.Value.ToString());

                index++;
            }
        }

        /// <summary>
        /// Appends an empty child element to the report root. Attributes are added only for
        /// non-null arguments, and the element is returned so callers can add more.
        /// </summary>
        private XMLWrapper AddBasicEntry(string nodeName, string helpTopic = null, string name = null, string sortIndex = null)
        {
            var entry = _xmlReport.NewChild(nodeName, string.Empty);
            if (helpTopic != null)
            {
                entry.AddAttribute("HelpTopic", helpTopic);
            }

            if (name != null)
            {
                entry.AddAttribute("Name", name);
            }
            
            if (sortIndex != null)
            {
                entry.AddAttribute("SortIndex", sortIndex);
            }

            return entry;
        }

        /// <summary>
        /// Writes one "check" row: Result1 is the previous value, Result2 the current value and
        /// Result3 the change. Every attribute is written even when empty.
        /// </summary>
        private void AddTaskEntry(string name, string task, string oldstr, string newstr, string changestr, string sortIndex)
        {
            var taskEntry = _xmlReport.NewChild("check", string.Empty);
            taskEntry.AddAttribute("HelpTopic", name);
            taskEntry.AddAttribute("Task", task);
            taskEntry.AddAttribute("Result1", oldstr);
            taskEntry.AddAttribute("Result2", newstr);
            taskEntry.AddAttribute("Result3", changestr);
            taskEntry.AddAttribute("SortIndex", sortIndex);           
        }

        /// <summary>
        /// Ranks programs by nInvocations and writes up to six "mostInv" entries with an Invocation
        /// attribute. Unlike WriteProcessList, it applies no ignore list and logs no metrics.
        /// </summary>
        private void WriteMostLaunchProcess(IEnumerable<SampleProcess> blist)
        {
            var badProgramsDetected = string.Empty;
            try
            {
                // Get the localization service
                var localization = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                if (localization != null) 
                {
                    badProgramsDetected = localization.GetLocalizedResource<string>(
                        OneClickCareBLRes, "05.21_Report_18c");
                }
            }
            catch (Exception)
            {
            }

            var processName = new Dictionary<string, int>();
            foreach (var process in blist)
            {
                string name;
                if (!string.IsNullOrEmpty(process.ProcessDescription))
                {
                    name = process.ProcessDescription;
                }
                else if (process.MainModule != null && !string.IsNullOrEmpty(process.MainModule.Name))
                {
                    name = process.MainModule.Name;
                }
                else
                {
                    continue;
                }

                // The first process with a given name fixes its count; duplicates do not add to
                // it.
                if (!processName.ContainsKey(name))
                {
                    processName.Add(name, Convert.ToInt32(process.nInvocations));
                }
            }

            var sortedData = SortDictionary(processName);

            var index = 0;
            // Sorting has already happened, but with no names only the fallback entry is written.
            if (processName.Count == 0)
            {
                this.AddBasicEntry("mostInv", "MostFrequentlyUsedApplications", badProgramsDetected);
                return;
            }

            foreach (var value in sortedData)
            {
                if (index >= 6)
                {
                    break;
                }

                var entry = this.AddBasicEntry("mostInv", "MostFrequentlyUsedApplications", value.Key);
                entry.AddAttribute("Invocation", value.Value.ToString());
                index++;
            }
        }

        /// <summary>
        /// Averages diagnostic durations for events dated within [start, end]. Durations above
        /// 600000 ms are counted in totalCutEventLog instead. Example: 40000, 50000 and 700000 give
        /// a cutoff count of 1 and (40000 + 50000) / 2 = 45000 ms, so 45 s. No usable events give
        /// zero.
        /// </summary>
        private TimeSpan GetAvgTime(DateTime start, DateTime end, DiagnosticType diagnosticType, ref int totalCutEventLog)
        {
            var time = 0;
            try
            {
                // The diagnostic ID and the child index holding the duration both follow from
                // diagnosticType.
                var queryType = diagnosticType == DiagnosticType.Startup ? QueryType.Diagnostic100 : QueryType.Diagnostic200;
                var indexNbr = diagnosticType == DiagnosticType.Startup ? 5 : 3;
                // Served from the per-instance cache after the first call for that ID, so repeated
                // calls do not rerun wevtutil.
                var eventMessages = this.SubmitQuery(queryType);
                if (eventMessages == null)
                {
                    return TimeSpan.FromMilliseconds(time);
                }

                var count = eventMessages.NumChildren;

                var totalTime = 0;
                var index = 0;

                // Reset only after the query has loaded. When SubmitQuery returns null, the
                // caller's value is left as it was.
                totalCutEventLog = 0;
                for (var i = 0; i < count; i++)
                {
                    var eventMessage = eventMessages.GetChild(i);
                    // Only events where LastChild2 succeeds are read. Child content at index 1 is
                    // the date and indexNbr is the duration.
                    if (eventMessage.LastChild2())
                    {
                        try
                        {
                            // Dates are truncated to midnight by ConvertToDate, so events early on
                            // the start day can fall before a start that has a time of day.
                            var value = ConvertToDate(eventMessage.GetChildContentByIndex(1));
                            if (value.HasValue && start <= value.Value && value.Value <= end)
                            {
                                var strTime = eventMessage.GetChildContentByIndex(indexNbr);
                                var intTime = int.Parse(strTime);
                                // 600000 ms (10 minutes) is the cutoff. Longer events are counted
                                // but left out of the average, and a non-numeric value throws and
                                // skips only that event.
                                if (intTime > 600000)
                                {
                                    totalCutEventLog++;
                                }
                                else
                                {                                   
                                    totalTime += int.Parse(strTime);
                                    index++;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Integer division truncates sub-millisecond remainders. With no kept events the
                // average stays 0.
                if (index != 0)
                {
                    time = totalTime / index;
                }
            }
            catch
            {
            }

            return TimeSpan.FromMilliseconds(time);
        }

        /// <summary>
        /// Gets the average time for the all buckets
        /// </summary>
        /// <param name="diagnosticType">The type of diagnostics - boot | shutdown</param>
        /// <param name="totalCutEventLog">A reference parameter to hold the total Event Log that is cut off.</param>
        /// <returns>The average time in milliseconds as TimeSpan object</returns>
        private TimeSpan GetAvgTimeAll(DiagnosticType diagnosticType, ref int totalCutEventLog)
        {
            var time = 0;
            try
            {
                // Same extraction as GetAvgTime without any date filter. ConstructReport uses it
                // when the one-day baseline average comes out as zero.
                var queryType = diagnosticType == DiagnosticType.Startup ? QueryType.Diagnostic100 : QueryType.Diagnostic200;
                var indexNbr = diagnosticType == DiagnosticType.Startup ? 5 : 3;
                var eventMessages = this.SubmitQuery(queryType);
                if (eventMessages == null)
                {
                    return TimeSpan.FromMilliseconds(time);
                }

                var count = eventMessages.NumChildren;

                var totalTime = 0;
                var index = 0;

                totalCutEventLog = 0;
                for (var i = 0; i < count; i++)
                {
                    var eventMessage = eventMessages.GetChild(i);
                    if (eventMessage.LastChild2())
                    {
                        try
                        {
                            var strTime = eventMessage.GetChildContentByIndex(indexNbr);
                            var intTime = int.Parse(strTime);
                            if (intTime > 600000)
                            {
                                totalCutEventLog++;
                            }
                            else
                            {
                                totalTime += intTime;
                                index++;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (index != 0)
                {
                    time = totalTime / index;
                }
            }
            catch
            {
            }

            return TimeSpan.FromMilliseconds(time);
        }

        /// <summary>
        /// Counts Win32_StartupCommand instances through WMI. The ManagementClass is disposed
        /// before the count is returned.
        /// </summary>
        private static int StartupProgramCount()
        {
            int count;
            using (var win32Process = new ManagementClass("Win32_StartupCommand"))
            {
                var instances = win32Process.GetInstances();
                count = instances.Count;
            }

            return count;
        }

        /// <summary>
        /// Rebuilds the list on every Initialize. A missing file or one that fails to load leaves
        /// it empty. Each child's content of the root is lowercased so it matches the lowercased
        /// module names in WriteProcessList.
        /// </summary>
        private void LoadIgnoreList()
        {
            _ignoreList = new List<string>();
            var path = VCPathManager.IgnoreListFilePath;
            if (File.Exists(path))
            {
                var ignorelist = new XMLWrapper();
                if (ignorelist.LoadXmlFile(path))
                {
                    ignorelist.GetRoot2();
                    for (var i = 0; i < ignorelist.NumChildren; i++)
                    {
                        if (!_ignoreList.Contains(ignorelist.GetChildContentByIndex(i).ToLowerInvariant()))
                        {
                            _ignoreList.Add(ignorelist.GetChildContentByIndex(i).ToLowerInvariant());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing folder is a no-op, and errors while listing are swallowed.
        /// </summary>
        private static void DeleteMultipleFiles(string path, string pattern)
        {
            try
            {
                var dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    var finfo = dirInfo.GetFiles(pattern);
                    DeleteFiles(finfo);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each delete has its own try, so one locked file does not stop the rest.
        /// </summary>
        private static void DeleteFiles(IEnumerable<FileInfo> fi)
        {
            foreach (var file in fi)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// write set to true saves the tree as the previous week and writes upload DAT files, and
        /// also fills system details from _vcCommon. write set to false discards multi-week saves
        /// and writes no DAT. PackageIntelData passes true and Summarize passes false.
        /// </summary>
        private Interval CreateInterval(DateTime start, DateTime stop, bool write)
        {
            var siProductsId = string.Empty;
            var siLanguage = string.Empty;
            var siOem = string.Empty;
            var siHardwareModel = string.Empty;

            var interval = new Interval.dtConfigInfo
                (
                    write ? Interval.dtConfigInfo.SaveDtreeFlag.SaveDtreeAsPreviousWeek : 
                    Interval.dtConfigInfo.SaveDtreeFlag.DiscardMultipleWeeksSave,
                    write ? 
                    Interval.dtConfigInfo.SaveForUploadFlag.WriteDAT : Interval.dtConfigInfo.SaveForUploadFlag.NoWriteDAT, 
                    Interval.dtConfigInfo.SaveAsPreviousFlag.SavePrevious, string.Empty
                );

            if (write)
            {
                this._vcCommon.GetVAIOInfo(ref siProductsId, ref siLanguage, ref siOem, ref siHardwareModel);
            }

            interval.SaveDatForUpload = Interval.dtConfigInfo.SaveDatForUploadFlag.WriteDAT;
            interval.RequestPeerRept = Interval.dtConfigInfo.RequestPeerReptFlag.RequestPeerReports;

            // FirstBoot is passed as-is. It may be empty if ConstructReport has never stored it.
            var bootFirstTime = VCCommonFunc.GetRegistryValue("FirstBoot");

            var sysInfo = new Interval.dtSysInfo(
                siProductsId,
                siLanguage,
                siLanguage,
                siOem,
                siHardwareModel,
                bootFirstTime);

            var interval1 = new Interval(
                VCPathManager.IntelDataFolderPath,
                start,
                stop,
                interval,
                sysInfo);

            // XML, plist and tdt files in the data folder are cleared after the interval is built,
            // before the caller uses it.
            DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.xml");
            DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.plist");
            DeleteMultipleFiles(VCPathManager.IntelDataFolderPath, "*.tdt");

            return interval1;
        }

        /// <summary>
        /// For each Windows Error Reporting event in the last 30 days, logs an "UnresolvedIssues"
        /// metric keyed by the event type at EventData index 2. Only APPCRASH, MoAppCrash and
        /// BlueScreen are logged. After the loop the metrics file is updated.
        /// </summary>
        private void AddBucketIdToMetricsFile()
        {
            var end = _currentDateTime;
            var start = end.AddDays(-30);
            try
            {
                var eventlogxml = SubmitQuery(QueryType.Application1001);
                // A failed query returns early, so the metrics file is not updated in that case.
                if (eventlogxml == null)
                {
                    return;
                }

                for (var eEvent = eventlogxml.FirstChild(); eEvent != null; eEvent = eEvent.NextSibling())
                {
                    try
                    {
                        var eSystem = eEvent.FindChild("System");

                        var eNode = eSystem.FindChild("Provider");
                        var uName = eNode.GetAttrValue("Name");
                        if (uName == "Windows Error Reporting")
                        {
                            var eTimeCreated = eSystem.FindChild("TimeCreated");
                            var timeCreatedValue = eTimeCreated.GetAttrValue("SystemTime");

                            var value = ConvertToDate(timeCreatedValue);
                            if (value.HasValue && start <= value.Value && value.Value <= end)
                            {
                                var eEventData = eEvent.FindChild("EventData");
                                // Any other event type logs nothing. Missing EventData throws and
                                // drops only that event.
                                var eventType = eEventData.GetChildContentByIndex(2);

                                // Unlike the window check, the full timestamp is parsed here, and
                                // its ToString output follows the current culture.
                                var eventTime = DateTime.Parse(timeCreatedValue, _culture);
                                if (eventType.Equals("APPCRASH"))
                                { // APPCRASH
                                    var bId = eEventData.GetChildContentByIndex(0);   // bucketId
                                    var aName = eEventData.GetChildContentByIndex(5);   // applicationName
                                    var aVer = eEventData.GetChildContentByIndex(6);   // applicationVersion
                                    var mName = eEventData.GetChildContentByIndex(8);   // moduleName
                                    var mVer = eEventData.GetChildContentByIndex(9);   // moduleVersion
                                    MetricsController.LogItem("MiteVel", "UnresolvedIssues", eventType,
                                        bId, eventTime.ToString(), aName, aVer, mName, mVer);
                                }
                                else if (eventType.Equals("MoAppCrash"))
                                { // Windows Store Crash
                                    var bId = eEventData.GetChildContentByIndex(0);   // bucketId
                                    var aName = eEventData.GetChildContentByIndex(5);   // applicationName
                                    var mName = eEventData.GetChildContentByIndex(7);   // moduleName
                                    var aStore = eEventData.GetChildContentByIndex(9);   // applicationstore
                                    var aStoreName = eEventData.GetChildContentByIndex(10);   // applicationstorename
                                    MetricsController.LogItem("MiteVel", "UnresolvedIssues", eventType,
                                        bId, eventTime.ToString(), aName, mName, aStore, aStoreName);
                                }
                                else if (eventType.Equals("BlueScreen"))
                                {  // BSOD
                                    var bId = eEventData.GetChildContentByIndex(0);   // bucketId
                                    MetricsController.LogItem("MiteVel", "UnresolvedIssues", eventType,
                                        bId, eventTime.ToString());
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                var metricsLog = AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                if (metricsLog != null)
                {
                    metricsLog.UpdateMetricsFile();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the query selected by queryType through wevtutil and loads the result. Output is
        /// wrapped in a single root element because wevtutil writes a series of Event elements with
        /// no common root.
        /// </summary>
        private XMLWrapper SubmitQuery(QueryType queryType)
        {
            string events = null;
            XMLWrapper eventMessages = null;
            try
            {
                string queryString;
                switch (queryType)
                {
                    case QueryType.Application1001:
                        queryString = Application1001EventsQuery;
                        break;
                    case QueryType.Diagnostic100:
                        queryString = string.Format(DiagnosticsQuery, 100);
                        events = this._diagnostics100Events;
                        break;
                    case QueryType.Diagnostic200:
                        queryString = string.Format(DiagnosticsQuery, 200);
                        events = this._diagnostics200Events;
                        break;
                    case QueryType.System1003:
                        queryString = System1003EventQuery;
                        break;
                    default:
                        queryString = System1003EventQuery;
                        break;
                }

                // For the diagnostic kinds, cached text skips the program launch. The other kinds
                // always have null here and always rerun.
                if (events == null)
                {
                    events =
                        string.Format(
                            "<rootNode>{0}</rootNode>",
                            IntelMonitor.LaunchProgram("wevtutil", queryString, string.Empty, false));
                }

                // The text is cached before loading, so output that fails to load is kept and
                // fails the same way on later calls.
                switch (queryType)
                {
                    case QueryType.Diagnostic100:
                        this._diagnostics100Events = events;
                        break;
                    case QueryType.Diagnostic200:
                        this._diagnostics200Events = events;
                        break;
                }

                eventMessages = new XMLWrapper();
                // A load failure returns null, and every caller treats that as no events.
                if (!eventMessages.LoadXml(events))
                {
                    eventMessages = null;
                }
            }
            catch (Exception)
            {
            }

            return eventMessages;
        }

        /// <summary>
        /// Runs only when the stored data date plus 30 days is before now. Example: a stamp read as
        /// day 10 at midnight allows a run any time after midnight on day 40. The report is built
        /// in metrics mode and discarded, and only then is the date stamped.
        /// </summary>
        private void CreateMonthlyIntelReport()
        {
            try
            {
                // create Monthly IntelData
                if (GetDateIntelDataLastCollected().AddDays(30) < _currentDateTime)
                {
                    SetIntelData();
                    // The returned report is not kept; this call is made for the metrics it logs.
                    // SetIntelData must run first because it builds both intervals.
                    ConstructReport(true);

                    var configurationManager = AppCore.ApplicationService.GetInstanceOf<IConfigurationMgr>();
                    // A null configuration manager throws here. The catch below skips the stamp,
                    // so the report is retried on the next call.
                    if (configurationManager.IsFeatureAvailable("UnResolvedBIds"))
                    {
                        AddUnResolvedBIdsToMetrics();
                    }

                    SetDateIntelDataLastCollected();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Packages the data gathered since the last weekly stamp. Example: a stamp read as day 10
        /// at midnight and now at day 17, 09:00 gives 7 whole days. The stamp is updated only if
        /// packaging returns.
        /// </summary>
        private void CreateWeeklyIntelReport()
        {
            try
            {
                // create weekly IntelPerformance
                var lastWeekExec = GetDateIntelPerformanceLastCollected();
                if (lastWeekExec.AddDays(7) < _currentDateTime)
                {
                    var days = (_currentDateTime - lastWeekExec).Days;
                    PackageIntelData(days);
                    SetDateIntelPerformanceLastCollected();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the formatted current date, which GetRegistryDate later parses as "yyyy/MM/dd".
        /// </summary>
        private void SetDateIntelPerformanceLastCollected()
        {
            VCCommonFunc.SetRegistryValue(RegistryvalueIntelperflastcollected, FormattedDateTime);
        }

        /// <summary>
        /// Asks other modules over cross-module communication whether collection is enabled. The
        /// flag is read right after Ask returns, so it is true only if a reply from the
        /// OneClickCareBLRes plugin was handled by then; otherwise it is false.
        /// </summary>
        private static bool IntelCollectionEnabled()
        {
            var isEnableIntelCollect = false;

            // Let anyone know that we would like to know if Intel is enabled if possiable.
            Action<CrossModuleCallbackData[]> replyHandler =
                (replyData) =>
                {
                    if (replyData.Length > 0)
                    {
                        // Find the first 
                        var intelMonitorReply = replyData.FirstOrDefault(
                            (e) => { return e.PluginName.Equals(OneClickCareBLRes); });

                        // Just grab the first reply
                        if (intelMonitorReply != null)
                        {
                            // The reply is cast directly to bool, so a non-bool reply throws out
                            // of the handler.
                            isEnableIntelCollect = (bool)intelMonitorReply.PluginReply;
                        }
                    }
                };

            var qcs = new QueryConfigSettingXME() { EventTarget = "RunIntelMonitor" };

            CrossModuleCommunication<QueryConfigSettingXME>.Ask(qcs, replyHandler);

            return isEnableIntelCollect;
        }

        /// <summary>
        /// Stamps the monthly report date in the same format as the weekly stamp.
        /// </summary>
        private void SetDateIntelDataLastCollected()
        {
            VCCommonFunc.SetRegistryValue(RegistryvalueInteldatalastcollected, FormattedDateTime);
        }

        /// <summary>
        /// With no stored or parsable date, it stamps now and returns now. The first run therefore
        /// only starts the 30-day clock and does not report.
        /// </summary>
        private DateTime GetDateIntelDataLastCollected()
        {
            var rtnDate = _currentDateTime;
            var value = GetRegistryDate(RegistryvalueInteldatalastcollected);
            if (!value.HasValue)
            {
                this.SetDateIntelDataLastCollected();
            }
            else
            {
                rtnDate = value.Value;
            }

            return rtnDate;
        }

        /// <summary>
        /// Same rule as the data date: a missing or unreadable stamp is reset to now, which delays
        /// the first weekly package by 7 days.
        /// </summary>
        private DateTime GetDateIntelPerformanceLastCollected()
        {
            var rtnDate = _currentDateTime;

            var value = GetRegistryDate(RegistryvalueIntelperflastcollected);
            if (!value.HasValue)
            {
                this.SetDateIntelPerformanceLastCollected();
            }
            else
            {
                rtnDate = value.Value;
            }

            return rtnDate;
        }

        /// <summary>
        /// Expects "yyyy/MM/dd", the shape FormattedDateTime stores; any other value gives null and
        /// the caller resets it.
        /// </summary>
        private DateTime? GetRegistryDate(string key)
        {
            // Parsed with the metrics utility's US culture. The result is midnight of the stored
            // day, so due checks count whole days.
            DateTime? result = null;

            var checkDate = VCCommonFunc.GetRegistryValue(key);
 
            DateTime returnDate;
            if (!string.IsNullOrEmpty(checkDate) && DateTime.TryParseExact(
                checkDate,
                "yyyy/MM/dd",
                MetricsUtility.USCulture,
                System.Globalization.DateTimeStyles.None,
                out returnDate))
            {
                result = returnDate;
            }

            return result;
        }

        /// <summary>
        /// Prepares intel data for OneClick Care incase the intel collector is running.
        /// </summary>
        /// <param name="currentDateTime">The current date and time to use</param>
        public void PrepareIntelData(DateTime currentDateTime)
        {
            // Every failure here, whether local or over WCF, is swallowed, and the caller gets no
            // result either way.
            try
            {
                // The work runs in process only in the agent host, where the Intel service is
                // hosted; other hosts forward the call to the agent service over WCF.
                if (AppCore.HostProcess == VCHostProcess.VCAgentServer)
                {
                    // The given time replaces the one captured at construction, so all windows and
                    // stored dates below use it, the formatted date too.
                    _currentDateTime = currentDateTime;
                    _formattedDateTime = null;
                    // Called without arguments, so any VCCommonFunc built by an earlier Initialize
                    // is kept. The report root and ignore list are rebuilt.
                    this.Initialize();
                    // The weekly package runs before Summarize, which can delete the .dat and .xml
                    // files, and the monthly report runs last.
                    this.CreateWeeklyIntelReport();

                    // When enablement is false or unanswered, Summarize does nothing.
                    var isEnableInCollect = IntelCollectionEnabled();
                    this.Summarize(isEnableInCollect);

                    this.CreateMonthlyIntelReport();
                }
                else
                {
                    // The agent service is opened first. If the proxy never signals readiness,
                    // nothing is forwarded and no error is raised.
                    VCCommonFunc.Instance.OpenVCAgentServic();
                    var proxy = new IntelProxy();
                    if (IntelProxy.WaitForEvent(ref proxy))
                    {
                        proxy.PrepareIntelData(currentDateTime);
                        proxy.Close();
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
