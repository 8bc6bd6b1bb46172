/*
 * Runs the example monitoring host once over the product's bin folder and drives its collectors
 * and aggregators. It then checks the daily raw files, the weekly aggregate files and the records
 * the host writes. MonitoringHostFixture's constructor prepares everything the host reads before
 * building it: WMI instances, a generated System event log, vendor-library answers, WLAN data, a
 * record file and a registry path. The host and its loaded modules are shared by all
 * MonitoringTests through the "Monitoring" collection, so the tests run one after another against
 * one host and one data folder. Dispose deletes the raw files and the work folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using MonitorHost;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The example host run once over the product's output folder (bin/), as the README starts it:
    /// WMI instances from tests/Data/Monitoring/Wmi, the vendor library's answers from
    /// BravafenUtils.txt, records kept in a file of this run.
    /// </summary>
    public class MonitoringHostFixture : IDisposable
    {
        /// <summary>
        /// Resolved from the test binaries' folder: bin two levels up, and the Monitoring test data
        /// one level up under Data.
        /// </summary>
        public static readonly string ProductBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
        private static readonly string Data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Data", "Monitoring"));
        /// <summary>
        /// Prefixes of the daily raw files deleted before and after the run; every prefix the tests
        /// below write is in this list, so no raw file outlives the fixture.
        /// </summary>
        private static readonly string[] RawPrefixes = { "DTemp", "FRpm", "MonMem", "MonPsor", "MonNet", "MonDsk", "Rsoc", "USB", "WState", "WSignal", "WError" };

        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits) gives each fixture its own folder, so separate
        /// runs never share WMI copies or records.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "monitoring-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;
        public readonly List<IModuleInit> Modules;

        public MonitoringHostFixture()
        {
            // The WMI files are copied so the generated event log can sit beside them without
            // changing the checked-in data.
            string wmi = Path.Combine(Work, "Wmi");
            Directory.CreateDirectory(wmi);
            foreach (string file in Directory.GetFiles(Path.Combine(Data, "Wmi")))
            {
                File.Copy(file, Path.Combine(wmi, Path.GetFileName(file)));
            }
            // The System log (newest first): a shutdown and the startup after it, three days ago,
            // and a day later an unexpected shutdown, whose time and date (in the culture's forms,
            // the time after a direction mark) the restart's 6008 holds, and the restart (41).
            DateTime day = DateTime.UtcNow.Date.AddDays(-3);
            // The crash time is 11:00 UTC on the day after, shown in local time; the 41 and 6008
            // events are written at 12:00, an hour later.
            DateTime crash = day.AddDays(1).AddHours(11).ToLocalTime();
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            // Record numbers fall from 104 to 101 as the events get older; 104 is the value
            // SleepStateRecordsEachShutdownOnce expects in LatestColNum.
            File.WriteAllText(Path.Combine(wmi, "Win32_NTLogEvent.xml"), "<instances>"
                + Event(41, day.AddDays(1).AddHours(12), 104)
                + Event(6008, day.AddDays(1).AddHours(12), 103, "\u200E" + crash.ToString(format.LongTimePattern, format), crash.ToString(format.ShortDatePattern, format))
                + Event(6005, day.AddHours(10).AddMinutes(5), 102) + Event(6006, day.AddHours(10), 101) + "</instances>");
            // The host's layers find their data through these variables, so they must be set
            // before the Host is built below.
            Environment.SetEnvironmentVariable("WMI_INSTANCES", wmi);
            Environment.SetEnvironmentVariable("BRAVAFENUTILS_DATA", Path.Combine(Data, "BravafenUtils.txt"));
            Environment.SetEnvironmentVariable("RECORDTOVI_FILE", Path.Combine(Work, "records.txt"));
            // WLAN data is read from a copy in the work folder, leaving the checked-in file
            // untouched.
            File.Copy(Path.Combine(Data, "Wlan.txt"), Path.Combine(Work, "Wlan.txt"));
            Environment.SetEnvironmentVariable("WLANAPI_DATA", Path.Combine(Work, "Wlan.txt"));

            // What the vendor's installer does: register the library's path where the wrapper reads it.
            Type wrapper = Assembly.LoadFrom(Path.Combine(ProductBin, "SelbeNor.dll")).GetType("SelbeNor.BravafenUtilsWrapper");
            // The registry key name is read from the wrapper's private static field, so the path
            // is registered exactly where the wrapper looks.
            string key = (string)wrapper.GetField("SUDLL_DIR", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Registry.LocalMachine.CreateSubKey(key).SetValue("BravafenUtils.dll", Path.Combine(ProductBin, "libBravafenUtils.so"));
            // Clearing these two values makes aggregation and event-log reading start from nothing
            // on every run.
            CommonFunc.SetKTRegistryValue("LastRSOCAggr", string.Empty);
            CommonFunc.SetKTRegistryValue("LatestColNum", string.Empty);
            // Raw files left in the shared data folder by an earlier run would be counted by the
            // tests, so they go before the host starts.
            RemoveRawFiles();

            // Load returns the modules the host found and initialized;
            // HostValidatesAndInitializesTheModules checks them.
            Host = new Host(ProductBin);
            Modules = Host.Load();
        }

        public string[] Records
        {
            get
            {
                // Nothing recorded yet means no file, which yields an empty array instead of an
                // exception.
                string file = Path.Combine(Work, "records.txt");
                return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            }
        }

        /// <summary>The collector's shared instance, as the host composed it.</summary>
        public object Collector(string typeName)
        {
            // Reading Value composes each export; a part that throws becomes null and is skipped,
            // and First throws if no composed part has that full type name.
            return AppCore.ApplicationService.Container.GetExports<IPlugin>()
                .Select(e => { try { return e.Value; } catch (Exception) { return null; } })
                .First(c => c != null && c.GetType().FullName == typeName);
        }

        public static string RawFile(string prefix, DateTime day)
        {
            // The name is the prefix, then the day as eight invariant digits (year, month, day),
            // then ".dat"; callers pass UTC dates.
            return Path.Combine(CommonFunction.GetDataFolder(), prefix + day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".dat");
        }

        /// <summary>
        /// The aggregate file of that name in the KTData folder beside the collectors' VTData
        /// folder, in the one data folder, or null.
        /// </summary>
        public static string AggregateFile(string name)
        {
            // Every "VTData" in the data folder's path is replaced, and a missing file yields null
            // so tests can assert on it.
            string file = Path.Combine(CommonFunction.GetDataFolder().Replace("VTData", "KTData"), name);
            return File.Exists(file) ? file : null;
        }

        public void Dispose()
        {
            // Raw files go first, since they live in the shared data folder, not under Work; Work
            // is then deleted recursively.
            RemoveRawFiles();
            Directory.Delete(Work, true);
        }

        private static void RemoveRawFiles()
        {
            foreach (string prefix in RawPrefixes)
            {
                // Only files named prefix followed by anything and ".dat" are matched in the data
                // folder.
                foreach (string file in Directory.GetFiles(CommonFunction.GetDataFolder(), prefix + "*.dat"))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Builds one WMI instance as XML; TimeWritten uses the WMI datetime form
        /// yyyyMMddHHmmss.000000 with a zero offset, and each insertion string becomes one item, or
        /// none.
        /// </summary>
        private static string Event(int code, DateTime written, int recordNumber, params string[] insertionStrings)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "<instance Logfile=\"System\" SourceName=\"EventLog\" EventCode=\"{0}\" TimeWritten=\"{1:yyyyMMddHHmmss}.000000-000\" RecordNumber=\"{2}\"><InsertionStrings>{3}</InsertionStrings></instance>",
                code, written, recordNumber, string.Concat(insertionStrings.Select(s => "<item>" + s + "</item>")));
        }
    }

    /// <summary>
    /// One MonitoringHostFixture is created for the whole collection and disposed after its last
    /// test.
    /// </summary>
    [CollectionDefinition("Monitoring")]
    public class MonitoringCollection : ICollectionFixture<MonitoringHostFixture>
    {
    }

    [Collection("Monitoring")]
    public class MonitoringTests
    {
        private readonly MonitoringHostFixture _fixture;

        public MonitoringTests(MonitoringHostFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void HostValidatesAndInitializesTheModules()
        {
            string[] expected =
            {
                "BRITETRA.ModuleInit", "CalvoTra.ModuleInit", "CyvaVel.ModuleInit", "FenmeTix.ModuleInit", "GALNOTRA.GALNOTRAApp",
                "GARDETRA.ModuleInit", "GalsaTec.ModuleInit", "PrireNor.ModuleInit", "QuanoVex.ModuleInit", "RenlaBex.ModuleInit",
                "SelbeNor.ModuleInit", "TorleTor.ModuleInit", "VAIOKMonDisk.ModuleInit", "VAIOKMonNetwork.ModuleInit", "VAIOKMonProcessor.ModuleInit",
                "VelteDor.ModuleInit"
            };
            // Sorting by ordinal makes the check independent of load order; the list holds 16
            // names.
            Assert.Equal(expected, _fixture.Modules.Select(m => m.GetType().FullName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(_fixture.Modules, m => Assert.True(m.IsInitialized));
        }

        /// <summary>
        /// Each case gives the collector type, its raw-file prefix, the header the file must start
        /// with and a fragment of one sample row.
        /// </summary>
        [Theory]
        [InlineData("RenlaBex.DiskTemp", "DTemp", "timeStamp\ttemp\r\n", "\t38\r\n")]
        [InlineData("SelbeNor.FanRPM", "FRpm", "timeStamp\trpm\tpriority\r\n", "\t3500\t2\r\n")]
        [InlineData("CyvaVel.MonMemory", "MonMem", "timeStamp\ttotalMBytes\t", "\t8192\t")]
        [InlineData("FenmeTix.MonProcessor", "MonPsor", "timeStamp\tname\tpercentProcessorTime\r\n", "\tt\t")]
        public void CollectorWritesItsSamplesToTheDailyFile(string collector, string prefix, string header, string sample)
        {
            object plugin = _fixture.Collector(collector);
            // One tick of the collector's sampling timer, then the host's periodic save.
            plugin.GetType().GetMethod("CallbackFunction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null });
            _fixture.Host.SaveData(false);

            // The file is today's by UTC date, matching how RawFile is called everywhere.
            string text = File.ReadAllText(MonitoringHostFixture.RawFile(prefix, DateTime.UtcNow));
            Assert.StartsWith(header, text);
            Assert.Contains(sample, text);
        }

        [Fact]
        public void WiFiCollectorWritesTheConnectionAndItsSignalFromTheRadio()
        {
            // The variable is pointed at the work copy again before the collector reads the radio.
            Environment.SetEnvironmentVariable("WLANAPI_DATA", Path.Combine(_fixture.Work, "Wlan.txt"));
            object plugin = _fixture.Collector("ElneNia.ElneNia");
            // One tick of the sampling timer, then the host's periodic save; the connected state was
            // queued when the host created the collector.
            plugin.GetType().GetMethod("GetWIFIInfoPInList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null });
            _fixture.Host.SaveData(false);

            // The BSSID is stored hashed, so the expected value comes from the same hash rather
            // than the plain address.
            string bssid = Utilities.HashSrl.GetHashedSerial("00:1a:2b:3c:4d:5e", null);
            Assert.Contains("\t0\t" + bssid + "\tt\t7\t4\t80\r\n", File.ReadAllText(MonitoringHostFixture.RawFile("WState", DateTime.UtcNow)));
            Assert.Contains("\tn\t6\t2437\tt\t7\t4\t80\r\n", File.ReadAllText(MonitoringHostFixture.RawFile("WSignal", DateTime.UtcNow)));
        }

        [Fact]
        public void CollectorRetriesWhileTheDailyFileIsBusy()
        {
            object plugin = _fixture.Collector("RenlaBex.DiskTemp");
            plugin.GetType().GetMethod("CallbackFunction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null });
            string path = MonitoringHostFixture.RawFile("DTemp", DateTime.UtcNow);
            // FileShare.None keeps the host from opening the file while this stream holds it.
            FileStream busy = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            // Splitting on '\n' leaves '\r' on each line, hence "\t38\r"; ReadAllLines below
            // strips it, hence "\t38".
            int samples = new StreamReader(busy).ReadToEnd().Split('\n').Count(line => line.EndsWith("\t38\r"));

            // The file is freed 225 ms in: after the second attempt (150 ms), before the third.
            Thread release = new Thread(() =>
            {
                Thread.Sleep(225);
                busy.Dispose();
            });
            release.Start();
            // SaveData retries on this thread while the release thread frees the file; Join makes
            // sure the stream is closed before the file is read again.
            _fixture.Host.SaveData(false);
            release.Join();

            // The collectors' own timers may add a sample too; the one saved while the file was busy must be there.
            Assert.True(File.ReadAllLines(path).Count(line => line.EndsWith("\t38")) > samples);
        }

        [Fact]
        public void ClockChangeDropsWhatLiesAfterTheNewTime()
        {
            // Seconds since the Unix epoch, the timestamp form of the raw rows.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string today = MonitoringHostFixture.RawFile("FRpm", DateTime.UtcNow);
            string tomorrow = MonitoringHostFixture.RawFile("FRpm", DateTime.UtcNow.AddDays(1));
            // Of today's two rows, now-60 lies before the current time and stays, while now+3600
            // lies after it and must be dropped.
            File.WriteAllText(today, "timeStamp\trpm\tpriority\r\n" + (now - 60) + "\t3500\t2\r\n" + (now + 3600) + "\t3600\t2\r\n");
            // Tomorrow's file lies wholly after the current time, so it must be removed entirely.
            File.WriteAllText(tomorrow, "timeStamp\trpm\tpriority\r\n" + (now + 86400) + "\t3500\t2\r\n");

            _fixture.Host.ForwardTimeChange();

            Assert.Equal("timeStamp\trpm\tpriority\r\n" + (now - 60) + "\t3500\t2\r\n", File.ReadAllText(today));
            Assert.False(File.Exists(tomorrow));
        }

        public static IEnumerable<object[]> Weeks()
        {
            // parameter, raw files' prefix and rows (timestamp added), aggregate file, a row of it, the record's table
            yield return new object[] { ParameterEnum.BattInfo, "Rsoc", new[] { "0\t15", "0\t35", "0\t55" }, "RsocAggr", "0\t3\t35\t20\t1\t1\t1\t0\t0", "batteryrsoc" };
            // Example: DTemp readings 30 and 40 give 2 and 35, the count and mean; FRpm 1500 and
            // 4500 give 2, 6000 and 3000, the count, sum and mean.
            yield return new object[] { ParameterEnum.IS_DISK_TEMP, "DTemp", new[] { "30", "40" }, "DTempAggr", "2\t35\t", "diskTemperature" };
            yield return new object[] { ParameterEnum.FanRpm, "FRpm", new[] { "1500\t2", "4500\t2" }, "FRpmAggr", "2\t6000\t2\t3000\t", "fanRPM" };
            yield return new object[] { ParameterEnum.MONMEMUSAGE, "MonMem", new[] { "8192\t4096\t25", "8192\t2048\t75" }, "MonMemUsageAggr", "8192\t2\t50\t", "memoryUsage" };
            yield return new object[] { ParameterEnum.AggregateRS, "MonDsk", new[] { "Disk\th1\t0\tC:\t\t\t100\t300\t1000\t2000\t1.5", "Disk\th1\t0\tC:\t\t\t200\t400\t3000\t4000\t2.5" }, "MonDskAggr", "Disk\th1\t0\tC:\t\t\t4000\t6000\t", "monitorDisk" };
            yield return new object[] { ParameterEnum.NETWORK, "MonNet", new[] { "eth0\t\te\t100\t1000", "eth0\t\te\t200\t2000" }, "MonNetAggr", "eth0\t\te\t300\t3000", "monitorNetwork" };
            yield return new object[] { ParameterEnum.HWMonitorProcessor, "MonPsor", new[] { "t\t5", "t\t95" }, "MonPsorAggr", "t\t2\t50\t", "monitorProcessor" };
            yield return new object[] { ParameterEnum.Wifi, "WError", new[] { "3\t8\th3", "3\t8\th3" }, "WErrorAggr", "8\th3\t2", "wifiError" };
            yield return new object[] { ParameterEnum.USB, "USB", new[] { "0930\t6545\tMaker\tStick\th2\t08\tUSBSTOR", "0930\t6545\tMaker\tStick\th2\t08\tUSBSTOR" }, "USBAggr", "0930\t6545\tMaker\tStick\th2\t08\tUSBSTOR\t2", "connectedDevice" };
        }

        [Theory]
        [MemberData(nameof(Weeks))]
        public void AggregatorTurnsLastWeeksRawFilesIntoItsWeeklyAggregate(ParameterEnum parameter, string prefix, string[] rows, string aggregate, string aggregateRow, string table)
        {
            // The Sunday that starts last week; the raw file is dated the Monday after it, so the
            // whole week has ended.
            DateTime week = CommonFunc.GetTheWeekSunday(DateTime.UtcNow.Date).AddDays(-7);
            // Rows start at Monday 00:00 UTC in epoch seconds and are 60 s apart, one per row
            // index.
            long stamp = (long)(week.AddDays(1) - new DateTime(1970, 1, 1)).TotalSeconds;
            string raw = MonitoringHostFixture.RawFile(prefix, week.AddDays(1));
            File.WriteAllText(raw, "header\r\n" + string.Concat(rows.Select((row, i) => (stamp + 60 * i) + "\t" + row + "\r\n")));

            // Aggregate returns null on failure; a result means the parameter's aggregator ran.
            Assert.NotNull(_fixture.Host.Aggregate(parameter));

            // The aggregate's name uses the week's Sunday and the ".dat1" extension.
            string file = MonitoringHostFixture.AggregateFile(aggregate + week.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".dat1");
            Assert.NotNull(file);
            Assert.Contains("\r\n" + aggregateRow, File.ReadAllText(file));
            Assert.False(File.Exists(raw));
            // A record must name the week's start, version 1.1.0 and the table the parameter maps
            // to.
            Assert.Contains(_fixture.Records, r => r.Contains("\t" + week.ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture) + "\t") && r.Contains("\t1.1.0\t" + table + "\t"));
            // Deleting the fresh aggregate leaves only the stale file below for the second run to
            // judge.
            File.Delete(file);

            // Aggregates older than six months are pruned on every run.
            string stale = Path.Combine(Path.GetDirectoryName(file), aggregate + "20000102.dat1");
            // The name carries a date far older than six months, so the next run must prune it.
            File.WriteAllText(stale, "header");
            _fixture.Host.Aggregate(parameter);
            Assert.False(File.Exists(stale));
        }

        [Fact]
        public void SleepStateRecordsEachShutdownOnce()
        {
            // For SleepState, Aggregate returns the name of the module that handled it.
            Assert.Equal("VelteDor", _fixture.Host.Aggregate(ParameterEnum.SleepState));

            string[] states = _fixture.Records.Where(r => r.Contains("\t1.1.0\teventsState\t")).ToArray();
            // The generated log holds two shutdowns, the clean 6006 and the unexpected one
            // reported by 6008, so exactly two eventsState records are expected.
            Assert.Equal(2, states.Length);
            Assert.EndsWith("\t1", states[0]);
            Assert.EndsWith("\t3", states[1]);
            // The highest record number read from the log is kept, so a later run skips events
            // already counted.
            Assert.Equal("104", CommonFunc.GetKTRegistryValue("LatestColNum"));
        }
    }
}
