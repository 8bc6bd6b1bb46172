/*
 * Starts VCService64Bit.exe as a mono process in a program folder of its own. The first run
 * collects power-on periods from System log records, served from the WMI_INSTANCES folder, into
 * TimeRemain.xml; the second uploads the stored periods as CollectData lines in the metrics log.
 * Each RunHost call polls a condition on those files and kills the host once it holds or after 30
 * seconds. State crosses the processes through the LastRecordNumber registry value, TimeRemain.xml
 * under the product's ProgramData path and the metrics log, and Dispose clears all of them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.Metrics;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// VCService64Bit.exe run with -getcollectdata, then -uploaddata, from a program folder of the
    /// test's own where features.xml enables the collector (002) and the metrics plug-ins, on a
    /// System event log that the WMI stand-in answers.
    /// </summary>
    [Collection("Framework")]
    public class CollectPOTDataTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "pot-" + Guid.NewGuid().ToString("N"));
        private readonly string _program;
        private readonly string _wmi;
        private readonly string _timeRemain;

        public CollectPOTDataTests()
        {
            TestEnvironment.Ensure();
            _timeRemain = VCPathManager.VCProgramDataPath + "TimeRemain.xml";
            _program = Path.Combine(_root, "program");
            _wmi = Path.Combine(_root, "wmi");
            string language = Path.Combine(_program, "langregion", "Default", "en-US");
            Directory.CreateDirectory(language);
            Directory.CreateDirectory(_wmi);
            // Everything the host loads is copied from the product bin folder, so it runs entirely
            // from _program.
            foreach (string file in new[] { "VCService64Bit.exe", "WelbeLio.dll", "MiteVel.Utilities.dll", "ZalvaTec.KnownPath.dll", "ZalvaTec.KnownPath.dll.config", "libShell32.so", "System.Management.StandIn.dll",
                "CollectPOTDataBL.dll", "MetricsControllerBL.dll", "MetricsControllerPL.dll" })
            {
                File.Copy(Path.Combine(MonitoringHostFixture.ProductBin, file), Path.Combine(_program, file));
            }
            // This text comes back as the Area of each uploaded CollectData line.
            File.WriteAllText(Path.Combine(_program, "Version.txt"), "8.4.1.0");
            string features = Path.Combine(language, "features.xml");
            // Enables the collector and the metrics controller in the Default/en-US features file,
            // encrypted as the product's own files are.
            File.WriteAllText(features, "<Features><Plugin Name=\"CollectPOTData\" Enabled=\"true\" /><Plugin Name=\"MetricsController\" Enabled=\"true\" /></Features>");
            Aes.EncryptFile(features, features);
        }

        public void Dispose()
        {
            // The registry value, TimeRemain.xml and the metrics log live outside _root, so they
            // are removed here to keep runs apart; File.Delete ignores files that are absent.
            VCCommonFunc.DeleteRegistryValue("LastRecordNumber");
            File.Delete(_timeRemain);
            File.Delete(MetricsLog.MetricsFilePath);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ServiceHostCollectsThePowerOnPeriodsAfterTheLastRecordAndUploadsThem()
        {
            // Newest first, as the event log answers, on the clock of a zone an hour east of UTC: a
            // day from 08:00 to 18:00 UTC with two hours of sleep (and a 42 of another source,
            // without insertion strings), and an earlier start at or before the record the last
            // run stopped at (998: record numbers compare as numbers, also across a change of
            // their digit count).
            File.WriteAllText(Path.Combine(_wmi, "Win32_NTLogEvent.xml"), "<instances>"
                + Event(13, "Kernel-General", "20240305190000.000000+060", 1006, null)
                + Event(42, "Other", "20240305160000.000000+060", 1005, null)
                + Event(1, "Power-Troubleshooter", "20240305150000.000000+060", 1004, new[] { "", "", "", "", "", "", "", "", "", "", "4", "", "0" })
                + Event(42, "Kernel-Power", "20240305130000.000000+060", 1003, new[] { "4" })
                + Event(12, "Kernel-General", "20240305090000.000000+060", 1001, null)
                + Event(12, "Kernel-General", "20240301090000.000000+060", 990, null)
                + "</instances>");
            // Records up to 998 count as already read, so only 1001 to 1006 are new. Compared as
            // strings, "1001" would sort before "998" and the whole day would be lost; 990 is
            // excluded either way.
            VCCommonFunc.SetRegistryValue("LastRecordNumber", "998");

            // Collection counts as done once TimeRemain.xml exists and parses; Load returns null
            // until then.
            RunHost("-getcollectdata", () => Load(_timeRemain) != null);
            // There is exactly one TimeLength, because the start at record 990 is not newer than
            // the last record and gives no period of its own.
            XElement period = Load(_timeRemain).Root.Element("TimeInfo").Elements("TimeLength").Single();
            // Parsing a Z-suffixed string yields local time, so the expected StartUpDate is 08:00
            // UTC written in the test host's zone. The events' +060 offset is in minutes, so their
            // 09:00 is also 08:00 UTC.
            DateTime start = DateTime.Parse("2024-03-05T08:00:00.0000000Z", new CultureInfo("en-US"));
            Assert.Equal(start.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), (string)period.Attribute("StartUpDate"));
            XElement on = period.Element("PowerOnTime");
            // From 08:00 to 18:00 UTC is 10 hours. The Kernel-Power 42 at 12:00 UTC and the
            // Power-Troubleshooter record at 14:00 UTC are 2 hours apart, which matches SleepTime,
            // and 10 − 2 gives 8 hours of AwakeTime.
            Assert.Equal(new[] { "08:00:00", "02:00:00", "00:00:00", "10:00:00" },
                new[] { "AwakeTime", "SleepTime", "ConnectedStandBy", "TotalLength" }.Select(a => (string)on.Attribute(a)));

            // Upload counts as done once the host has removed TimeRemain.xml.
            RunHost("-uploaddata", () => !File.Exists(_timeRemain));
            string[] logged = File.ReadAllLines(MetricsLog.MetricsFilePath).Where(l => l.Contains("Function=\"CollectData\"")).ToArray();
            // There is one CollectData line per figure, in this order: the four power-on values,
            // then the two power-off values.
            Assert.Equal(new[] { "AwakeTime", "SleepTime", "ConnectedStandBy", "TotalLength", "FastStartUpTime", "HibernateTime" },
                logged.Select(l => XElement.Parse(l).Attribute("Action").Value));
            Assert.All(logged, l => Assert.Contains("Area=\"8.4.1.0\"", l));
        }

        [Fact]
        public void EachStoredPeriodIsUploadedUntilTheNextNewerStart()
        {
            // Newest first, as each collection stores its period.
            Directory.CreateDirectory(Path.GetDirectoryName(_timeRemain));
            // Two stored periods, the newer one first.
            File.WriteAllText(_timeRemain, "<TimeNode version=\"1.0\"><TimeInfo>" + Period("2024/03/05 08:00:00") + Period("2024/03/01 08:00:00") + "</TimeInfo></TimeNode>");

            RunHost("-uploaddata", () => !File.Exists(_timeRemain));
            XElement[] logged = File.ReadAllLines(MetricsLog.MetricsFilePath).Select(XElement.Parse).Where(l => (string)l.Attribute("Action") == "TotalLength").ToArray();
            // Only TotalLength lines are counted, which gives one per stored period.
            Assert.Equal(2, logged.Length);
            // logged[1] is the older period. It starts at its own StartUpDate read as UTC and ends
            // at the newer period's start, not at the end of its own length.
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc).Ticks, (long)logged[1].Attribute("StartTicks"));
            Assert.Equal(new DateTime(2024, 3, 5, 8, 0, 0, DateTimeKind.Utc).Ticks, (long)logged[1].Attribute("EndTicks"));
        }

        /// <summary>
        /// A TimeLength in the layout a collection writes, with fixed durations and the given
        /// StartUpDate.
        /// </summary>
        private static string Period(string startUpDate)
        {
            return "<TimeLength StartUpDate=\"" + startUpDate + "\"><PowerOnTime AwakeTime=\"08:00:00\" SleepTime=\"02:00:00\" ConnectedStandBy=\"00:00:00\" TotalLength=\"10:00:00\" />"
                + "<PowerOffTime FastStartUpTime=\"00:00:00\" HibernateTime=\"00:00:00\" /></TimeLength>";
        }

        /// <summary>
        /// Runs the host with one option until the job is done, then stops it.
        /// </summary>
        private void RunHost(string option, Func<bool> done)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "VCService64Bit.exe " + option)
            {
                WorkingDirectory = _program,
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["ProgramData"] = TestEnvironment.ProgramData;
            start.EnvironmentVariables["WMI_INSTANCES"] = _wmi;
            using (Process host = Process.Start(start))
            {
                try
                {
                    // SpinUntil polls done until it returns true or 30000 ms pass; a false result
                    // fails the test.
                    Assert.True(SpinWait.SpinUntil(done, 30000));
                }
                finally
                {
                    // The kill is in finally, so a timed-out or failed wait does not leave the
                    // host running; WaitForExit makes sure it has exited before the next run or
                    // Dispose.
                    host.Kill();
                    host.WaitForExit();
                }
            }
        }

        private static XDocument Load(string path)
        {
            try
            {
                // Any read or parse failure, such as while the host is still writing, is treated
                // as the file not being there yet.
                return File.Exists(path) ? XDocument.Load(path) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Event(int code, string source, string written, int recordNumber, string[] insertionStrings)
        {
            // Builds one System-log Win32_NTLogEvent instance. Null insertion strings give no
            // InsertionStrings element; otherwise each string becomes an item, in order.
            return string.Format(CultureInfo.InvariantCulture,
                "<instance Logfile=\"System\" SourceName=\"Microsoft-Windows-{0}\" EventCode=\"{1}\" TimeWritten=\"{2}\" RecordNumber=\"{3}\">{4}</instance>",
                source, code, written, recordNumber,
                insertionStrings == null ? string.Empty : "<InsertionStrings>" + string.Concat(insertionStrings.Select(s => "<item>" + s + "</item>")) + "</InsertionStrings>");
        }
    }
}
