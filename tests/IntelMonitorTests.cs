/*
 * Exercises the Intel monitoring feature in process, after a fixture has prepared event logs and
 * started the agent host once for the class. The fixture writes XML logs that are read through the
 * wevtutil found first on PATH. Their events sit at fixed ages from one captured Now, which the
 * tests also use, so their 30-day windows line up with those events. Each test resets the sample
 * folder or registry dates it needs, calls Intel, IntelMonitor or the collector toggles directly,
 * and checks the data folder, the registry and the metrics log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using IntelMonitorBL.WCF;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Metrics;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The agent host (VCAgentServer) with IntelMonitor, the metrics and the UnResolvedBIds feature
    /// enabled, run once; the event logs are wevtutil stand-in files of this run (on PATH from bin/System32).
    /// </summary>
    public class IntelAgentFixture
    {
        /// <summary>
        /// The logs sit under the shared ProgramData, one file per log name as wevtutil looks them
        /// up.
        /// </summary>
        public static readonly string Logs = Path.Combine(TestEnvironment.ProgramData, "EventLogs");
        /// <summary>
        /// Captured once, so the event ages and every test's date arithmetic share one clock.
        /// </summary>
        public static readonly DateTime Now = DateTime.Now;

        public IntelAgentFixture()
        {
            TestEnvironment.Ensure();
            Directory.CreateDirectory(Logs);
            // Both variables are set process-wide, so a wevtutil started from this process
            // inherits them and finds these logs.
            Environment.SetEnvironmentVariable("WEVTUTIL_LOGS", Logs);
            // Putting the product bin's System32 first makes its wevtutil the one found on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(MonitoringHostFixture.ProductBin, "System32") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Application: crashes reported 10 and 12 days ago, 45 days ago, 70 days ago (out of
            // both windows), and one from another provider.
            WriteLog("Application", WerCrash(10, "b10"), WerCrash(12, "b12"), WerCrash(45, "b45"), WerCrash(70, "b70"),
                Event("Application Error", 1001, 2, Now.AddDays(-5), "<EventData><Data>x</Data></EventData>"));
            // Two errors from the EventLog provider, 40 and 3 days ago; only the later one falls
            // within the last 30 days.
            WriteLog("System", Event("EventLog", 1003, 2, Now.AddDays(-40), string.Empty), Event("EventLog", 1003, 2, Now.AddDays(-3), string.Empty));
            // Startups: 30 s on the first boot's day; 100 s and a 700 s one (cut off) in the last 30 days.
            WriteLog("Microsoft-Windows-Diagnostics-Performance/Operational",
                Boot(100, Now.AddDays(-50), 5, 30000), Boot(100, Now.AddDays(-5), 5, 100000), Boot(100, Now.AddDays(-3), 5, 700000));
            Features.Write("IntelMonitor", "MetricsController", "UnResolvedBIds");
            new HostBootstrapper(VCHostProcess.VCAgentServer, new string[0]).Run();
        }

        private static void WriteLog(string name, params string[] events)
        {
            // The name is written with '/' as '%4', the form wevtutil reads.
            File.WriteAllText(Path.Combine(Logs, name.Replace("/", "%4") + ".xml"), "<Events>" + string.Concat(events) + "</Events>");
        }

        private static string Event(string provider, int id, int level, DateTime time, string data)
        {
            // TimeCreated is written in UTC with seven fraction digits and a trailing Z, and the
            // data markup is appended after System.
            return "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><Provider Name=\"" + provider + "\"/><EventID>" + id
                + "</EventID><Level>" + level + "</Level><Task>0</Task><Keywords>0x80000000000000</Keywords><TimeCreated SystemTime=\""
                + time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture) + "\"/></System>" + data + "</Event>";
        }

        private static string WerCrash(int daysAgo, string bucket)
        {
            // The bucket is the first Data value, and it is what the metrics later report as the
            // Result of UnresolvedIssues, as b12 shows.
            string[] data = { bucket, "1", "APPCRASH", "Not available", "0", "app.exe", "1.0", "0", "module.dll", "2.0" };
            return Event("Windows Error Reporting", 1001, 4, Now.AddDays(-daysAgo), "<EventData>" + string.Concat(data.Select(d => "<Data>" + d + "</Data>")) + "</EventData>");
        }

        /// <summary>A startup (100) diagnostics event, its duration at the Data index given.</summary>
        private static string Boot(int id, DateTime time, int durationIndex, int milliseconds)
        {
            // durationIndex + 1 zeros make sure the index exists. With index 5 there are six Data
            // values: [1] holds the time and [5] the milliseconds.
            string[] data = Enumerable.Repeat("0", durationIndex + 1).ToArray();
            data[1] = time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
            data[durationIndex] = milliseconds.ToString(CultureInfo.InvariantCulture);
            return Event("Microsoft-Windows-Diagnostics-Performance", id, 4, time, "<EventData>" + string.Concat(data.Select(d => "<Data>" + d + "</Data>")) + "</EventData>");
        }
    }

    [Collection("Framework")]
    public class IntelMonitorTests : IClassFixture<IntelAgentFixture>
    {
        private static readonly string DataFolder = VCPathManager.IntelDataFolderPath;
        private static readonly DateTime Now = IntelAgentFixture.Now;

        /// <summary>
        /// The collector's samples: each day of the last 60 an hour of system use, the network
        /// moving 1000 bytes a second 30-60 days ago and 1500 since, and a started program the
        /// collector could not name.
        /// </summary>
        private static void WriteSamples()
        {
            // Starts from an empty folder, so packages or reports left by an earlier test are not
            // counted.
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            Directory.CreateDirectory(DataFolder);
            List<string> lines = new List<string>();
            // Days 1 to 59 ago, with one S line and three P lines for each day.
            for (int day = 1; day < 60; day++)
            {
                string time = Now.AddDays(-day).ToString("o", CultureInfo.InvariantCulture);
                // The last field is bytes over the hour: 3600 × 1500 for days under 30 ago and
                // 3600 × 1000 from day 30 on, which is 1500 and 1000 bytes a second.
                lines.Add("S\t" + time + "\t3600\t0.2\t" + (3600L * 2000000) + "\t" + (3600 * (day < 30 ? 1500 : 1000)));
                // A named program with the largest figures, which the report should list as
                // Updater.
                lines.Add("P\t" + time + "\tupdater.exe\tUpdater\t5000\t3600\t0\t0");
                // This entry has no display name, so the report falls back to editor.exe.
                lines.Add("P\t" + time + "\teditor.exe\t\t100\t600\t1\t2");
                // An entry with neither an executable nor a name, which must not break the report.
                lines.Add("P\t" + time + "\t\t\t0\t60\t1\t1");
            }
            File.WriteAllLines(Path.Combine(DataFolder, "samples.dat"), lines);
        }

        private static int MetricLines(string function)
        {
            // Counts metrics log lines for one Function, or 0 when the log does not exist yet, so
            // tests can compare counts before and after a run.
            return File.Exists(MetricsLog.MetricsFilePath) ? File.ReadAllLines(MetricsLog.MetricsFilePath).Count(l => l.Contains("Function=\"" + function + "\"")) : 0;
        }

        [Fact]
        public void AgentRunsTheWeeklyPackageAndTheMonthlyReportWhenDue()
        {
            WriteSamples();
            // 8 days since the weekly package and 31 since the monthly report, so both are due.
            VCCommonFunc.SetRegistryValue("IntelPerfLastCollected", MetricsUtility.FormatDate(Now.AddDays(-8)));
            VCCommonFunc.SetRegistryValue("IntelDataLastCollected", MetricsUtility.FormatDate(Now.AddDays(-31)));
            // Taken before the run, because the log keeps the lines of earlier tests.
            int reports = MetricLines("NetworkBandwidth");

            // As the agent's Intel service is called.
            new Intel().PrepareIntelData(Now);

            // Weekly: the last 8 days' data packaged, encrypted, the working files gone.
            Assert.Equal(new[] { "performance.000.enc" }, Directory.GetFiles(DataFolder, "performance.*").Select(Path.GetFileName));
            // Working files such as UpldReports are removed once the package is written.
            Assert.False(Directory.Exists(Path.Combine(DataFolder, "UpldReports")));
            Assert.Equal(MetricsUtility.FormatDate(Now), VCCommonFunc.GetRegistryValue("IntelPerfLastCollected"));
            // Monthly: the report's figures and the unresolved crashes of the last 30 days to the metrics.
            Assert.Equal(reports + 1, MetricLines("NetworkBandwidth"));
            string[] metrics = File.ReadAllLines(MetricsLog.MetricsFilePath);
            // b12, 12 days old, is within 30 days and is reported; b45 falls outside that window.
            Assert.Contains(metrics, l => l.Contains("Function=\"UnresolvedIssues\"") && l.Contains("Result=\"b12\""));
            Assert.DoesNotContain(metrics, l => l.Contains("Result=\"b45\""));
            Assert.Equal(MetricsUtility.FormatDate(Now), VCCommonFunc.GetRegistryValue("IntelDataLastCollected"));

            // One monitor called again a week later stores that day, not the first one.
            IntelMonitorBL.IntelMonitor monitor = new IntelMonitorBL.IntelMonitor();
            // Reset so that the first call on this same instance is due again.
            VCCommonFunc.SetRegistryValue("IntelPerfLastCollected", MetricsUtility.FormatDate(Now.AddDays(-8)));
            monitor.PrepareIntelData(Now);
            monitor.PrepareIntelData(Now.AddDays(8));
            // The second call, 8 days later, must store its own date, so state kept in the
            // instance must not hold on to the first run's date.
            Assert.Equal(MetricsUtility.FormatDate(Now.AddDays(8)), VCCommonFunc.GetRegistryValue("IntelPerfLastCollected"));
        }

        [Fact]
        public void SummaryThatFailsRestartsTheCollectorItPaused()
        {
            // INTELMONITOR_DATA sends the collector's data to a folder of this test.
            string samples = Path.Combine(TestEnvironment.ProgramData, "collector");
            Environment.SetEnvironmentVariable("INTELMONITOR_DATA", samples);
            // The summary was last done 8 days ago, so Summarize has work to do.
            VCCommonFunc.SetRegistryValue("summarizeDate", Now.AddDays(-8).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            // A file where the summary is saved.
            File.WriteAllText(DataFolder, string.Empty);
            // With a plain file at DataFolder, nothing can be created beneath that path, so
            // Summarize meets an error.
            try
            {
                Assert.True(global::IntelMonitor.IntelMonitor.ToggleCollector(true));
                new IntelMonitorBL.IntelMonitor().Summarize(true);
                // The collector was running before Summarize, so it must be running again after
                // the failure.
                Assert.True(global::IntelMonitor.IntelMonitor.IsCollectorRunning());
            }
            finally
            {
                // Stops the collector and undoes the file and the variable whatever the outcome,
                // since the variable is process-wide and the file would block DataFolder for later
                // tests.
                global::IntelMonitor.IntelMonitor.ToggleCollector(false);
                File.Delete(DataFolder);
                Environment.SetEnvironmentVariable("INTELMONITOR_DATA", null);
            }
        }

        [Fact]
        public void ReportComparesTheLastThirtyDaysWithTheThirtyBefore()
        {
            WriteSamples();
            // A FirstBoot 50 days ago matches the 30 s startup event, which becomes the baseline.
            VCCommonFunc.SetRegistryValue("FirstBoot", Now.AddDays(-50).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            IntelMonitorBL.IntelMonitor monitor = new IntelMonitorBL.IntelMonitor();
            monitor.Initialize();
            // SetIntelData must succeed before the report can hold any figures.
            Assert.True(monitor.SetIntelData());
            XMLWrapper report = (XMLWrapper)monitor.ConstructReport(false);

            XMLWrapper network = Rows(report).First(r => r.GetAttrValue("HelpTopic") == "NetworkBandwidth");
            // 1000 and 1500 bytes a second appear as 1.00 and 1.50, and (1500 − 1000) / 1000 gives
            // the 50.
            Assert.Equal(new[] { "1.00", "1.50", "50" }, new[] { "Result1", "Result2", "Result3" }.Select(a => network.GetAttrValue(a).Trim()));
            // Startup 100 s now against 30 s at first boot, the 700 s one cut off: 30-90 s slower.
            Assert.Equal("1", Rows(report).Single(r => r.GetAttrValue("HelpTopic") == "WindowsStartupTime").GetAttrValue("result"));
            XMLWrapper crashes = Rows(report).Single(r => r.GetAttrValue("HelpTopic") == "ApplicationFailures");
            // The crashes at 10 and 12 days fall in the recent window and the one at 45 days in
            // the earlier one. The one at 70 days is in neither, and the Application Error event
            // is not counted, which gives 2, 1 and a difference of 1.
            Assert.Equal(new[] { "2", "1", "1" }, new[] { "crashNow", "crashBefore", "crashDiff" }.Select(crashes.GetAttrValue));
            // Only the EventLog error from 3 days ago is within the last 30 days.
            Assert.Equal("1", Rows(report).Single(r => r.GetAttrValue("HelpTopic") == "WindowsFailures").GetAttrValue("crashNow"));
            // Updater, the named program, ranks first by CPU, while editor.exe leads the used
            // applications under its executable name.
            Assert.Equal("Updater", Rows(report).First(r => r.GetAttrValue("HelpTopic") == "MostCPUIntensivePrograms").GetAttrValue("Name"));
            Assert.Equal("editor.exe", Rows(report).First(r => r.GetAttrValue("HelpTopic") == "MostFrequentlyUsedApplications").GetAttrValue("Name"));
        }

        private static IEnumerable<XMLWrapper> Rows(XMLWrapper report)
        {
            // GetRoot2 is called first, and the rows are then read as children 0 to NumChildren −
            // 1.
            report.GetRoot2();
            return Enumerable.Range(0, report.NumChildren).Select(report.GetChild);
        }

        [Fact]
        public void FirstReportUnderAnotherCultureReachesItsEnd()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Without FirstBoot, this run is treated as a first report.
            VCCommonFunc.DeleteRegistryValue("FirstBoot");
            // A day after the 12th, so that the day cannot be read as a month.
            DateTime runTime = new DateTime(Now.Year, Now.Month, 20, 10, 0, 0);
            // The weekly package is not due (last done at runTime), but the monthly report is
            // (last done 31 days before).
            VCCommonFunc.SetRegistryValue("IntelPerfLastCollected", MetricsUtility.FormatDate(runTime));
            VCCommonFunc.SetRegistryValue("IntelDataLastCollected", MetricsUtility.FormatDate(runTime.AddDays(-31)));
            int failures = MetricLines("WindowsFailure");
            try
            {
                // de-DE formats and parses dates differently from the invariant culture, and the
                // run must still succeed under it.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                new Intel().PrepareIntelData(runTime);
            }
            finally
            {
                // Restored because CurrentCulture belongs to the thread, which xUnit reuses for
                // other tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // One more WindowsFailure line shows that the monthly report got past its date
            // handling and reached its end.
            Assert.Equal(failures + 1, MetricLines("WindowsFailure"));
        }
    }
}
