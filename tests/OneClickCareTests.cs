/*
 * Tests the one-click care plug-in in several hosts. In the administrator host it runs a check and
 * writes a numbered, encrypted report, fixes the firewall setting, runs a disk clean, and rates
 * the Internet zone and battery state. In the agent host it saves schedule settings and rebuilds
 * the scheduled task, and in the main-window host it hands a performance fix to the tune-up. Tests
 * arrange their inputs through files, HKLM keys and environment variables, boot a host with the
 * needed plug-ins, then read back reports, metrics or registry values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;
using OneClickCareBL;
using OneClickCareBL.IoloWcf;
using OneClickCareBL.VCWcf;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.PubSub;
using WelbeLio.StateManager;
using Xunit;
using ZalsaLia;

namespace Client.Tests
{
    [Collection("Framework")]
    public class OneClickCareTests
    {
        /// <summary>
        /// HKLM paths that the tests set and afterward remove: the standard firewall profile and
        /// Internet zone 3.
        /// </summary>
        private const string FirewallKey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile";
        private const string InternetZoneKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";

        public OneClickCareTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Boots the administrator host with OneClickCare, CommonPlugin and MetricsController
        /// enabled and returns its IOneClickCare; args become the host's command line, as
        /// "-autocheck" does below.
        /// </summary>
        private static IOneClickCare StartAdminHost(params string[] args)
        {
            Features.Write("OneClickCare", "CommonPlugin", "MetricsController");
            new HostBootstrapper(VCHostProcess.VCAdmin, args).Run();
            return AppCore.ApplicationService.GetInstanceOf<IOneClickCare>();
        }

        private static void WaitForRunEnd()
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 100 ms and stops once the OCC lock is released or two minutes have
            // passed; the test fails if the lock is still held by then.
            while (AppCore.StateManager.IsLocked(LockType.OCC) && watch.Elapsed < TimeSpan.FromMinutes(2))
            {
                Thread.Sleep(100);
            }
            Assert.False(AppCore.StateManager.IsLocked(LockType.OCC));
        }

        private static int NewestReportNumber()
        {
            int number;
            // A missing or non-numeric ReportNumber leaves number at 0, so the first report of a
            // clean environment is expected to be number 1.
            int.TryParse(VCCommonFunc.GetRegistryValue("ReportNumber"), out number);
            return number;
        }

        private static XmlDocument ReadReport(int number)
        {
            string text = string.Empty;
            // Reports are named Report plus the number padded to five digits, e.g. 42 gives
            // Report00042.xml. They are stored encrypted and decrypted as UTF-8 text before
            // parsing.
            Aes.DecryptFileToString(VCPathManager.ReportFolderPath + "Report" + number.ToString().PadLeft(5, '0') + ".xml", ref text, Encoding.UTF8);
            XmlDocument report = new XmlDocument();
            report.LoadXml(text);
            return report;
        }

        [Fact]
        public void AdminHostRunsTheCheckAndWritesAReportTheHtmlViewReads()
        {
            // The performance monitor's samples: the network moved 1000 bytes a second 30-60 days
            // ago and 1500 since.
            Directory.CreateDirectory(VCPathManager.IntelDataFolderPath);
            // 59 hourly samples, one per day from 1 to 59 days back, timestamped in the invariant
            // round-trip format. The last field is 3600 times the rate, e.g. day 10 gives 3600 *
            // 1500 = 5400000 bytes and day 40 gives 3600000.
            File.WriteAllLines(Path.Combine(VCPathManager.IntelDataFolderPath, "samples.dat"), Enumerable.Range(1, 59).Select(day =>
                "S\t" + DateTime.Now.AddDays(-day).ToString("o", System.Globalization.CultureInfo.InvariantCulture) + "\t3600\t0.2\t0\t" + (3600 * (day < 30 ? 1500 : 1000))));
            Features.Write("OneClickCare", "CommonPlugin", "IntelMonitor");
            new HostBootstrapper(VCHostProcess.VCAdmin, new string[0]).Run();
            IOneClickCare care = AppCore.ApplicationService.GetInstanceOf<IOneClickCare>();
            // Read before the run so the assertion can require exactly one new report.
            int before = NewestReportNumber();

            // In the administrator host the check runs there, not over the pipe to itself.
            Assert.True(care.BeginOneClickCare(FixType.All, CheckType.None));
            WaitForRunEnd();

            int number = NewestReportNumber();
            Assert.Equal(before + 1, number);
            XmlDocument report = ReadReport(number);
            // The report groups its checks under VC and Performance nodes, identified by
            // HelpTopic.
            Assert.NotNull(report.SelectSingleNode("rootNode/VC/check[@HelpTopic='Firewall']"));
            Assert.NotNull(report.SelectSingleNode("rootNode/VC/check[@HelpTopic='UserAccountControlsettings']"));
            Assert.NotNull(report.SelectSingleNode("rootNode/Performance/check[@HelpTopic='NetworkBandwidth']"));
            // The HTML index must list the new report's html file under the same padded name.
            Assert.Contains("Report" + number.ToString().PadLeft(5, '0') + ".html", File.ReadAllText(VCPathManager.HtmlIndexFilePath));

            string html = Path.Combine(TestEnvironment.ProgramData, "view.html");
            // ViewOCCReport is reached through the concrete class; it renders the numbered report
            // into the given html file.
            Assert.True(((OneClickCareBL.OneClickCareBL)care).ViewOCCReport(number, html));
            Assert.Contains("Firewall", File.ReadAllText(html));
            Directory.Delete(VCPathManager.IntelDataFolderPath, true);
        }

        [Fact]
        public void AdminHostFixesTheFirewallSetting()
        {
            IOneClickCare care = StartAdminHost();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FirewallKey))
            {
                // EnableFirewall = 0 as a DWORD marks the firewall as off before the fix runs.
                key.SetValue("EnableFirewall", 0, RegistryValueKind.DWord);
            }
            try
            {
                // The fix reports GOOD and writes EnableFirewall back as the integer 1.
                Assert.Equal(CheckResultCode.GOOD, care.FixAIssue(WindowsSecurityCenter.FIREWALL));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FirewallKey))
                {
                    Assert.Equal(1, key.GetValue("EnableFirewall"));
                }
            }
            finally
            {
                // CreateSubKey created every missing parent, so the whole SharedAccess tree is
                // deleted; false ignores a tree that is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\SharedAccess", false);
            }
        }

        /// <summary>
        /// The tune-up service of the administrator host, which has no progress window, runs a
        /// disk cleanup to its end and reports it: the metric of the clean and the run's result.
        /// </summary>
        [Fact]
        public void AdminHostTuneUpServiceRunsACleanAndReportsIt()
        {
            StartAdminHost();
            new Iolo().StartClean(ZalsaLiaTypes.DC, "SystemTuneup");

            // StartClean returns once the clean-finish handler has begun; the handler then logs
            // the clean and keeps its result.
            XmlDocument info = new XmlDocument();
            // SpinUntil retries for up to 10 seconds. Single() throws while the info file is
            // missing or duplicated, and any exception, including one from a file still being
            // written, counts as not done yet.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try
                {
                    info.Load(Directory.GetFiles(TestEnvironment.ProgramData, "SystemTuneupInfo.xml", SearchOption.AllDirectories).Single());
                    return File.ReadAllText(MetricsLog.MetricsFilePath).Contains("Area=\"SystemTuneUp\" Function=\"DiskClean\"")
                        && info.SelectSingleNode("RootNode/SystemTuneup/Info/@Result") != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }, 10000));
            // Once both the metric line and a Result attribute exist, the clean's result must be
            // Success.
            Assert.Equal("Success", info.SelectSingleNode("RootNode/SystemTuneup/Info/@Result").Value);
        }

        /// <summary>
        /// The Internet zone's logon setting (1A00) is poor only for automatic logon with the
        /// current user name and password (0); the default (no value) is good.
        /// </summary>
        [Fact]
        public void InternetZoneIsPoorOnlyWithAutomaticLogonAsTheCurrentUser()
        {
            StartAdminHost();
            WindowsSecurityCenter wsc = new WindowsSecurityCenter();
            string name = string.Empty, description = string.Empty, command = string.Empty, arg = string.Empty;
            try
            {
                // The ref strings receive the check's name, description, command and argument,
                // which this test does not use.
                Assert.Equal(CheckResultCode.GOOD, wsc.GetWSCForNormal(WindowsSecurityCenter.INTERNETSETTINGS, ref name, ref description, ref command, ref arg));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InternetZoneKey))
                {
                    key.SetValue("1A00", 0, RegistryValueKind.DWord);
                }
                Assert.Equal(CheckResultCode.POOR, wsc.GetWSCForNormal(WindowsSecurityCenter.INTERNETSETTINGS, ref name, ref description, ref command, ref arg));
            }
            finally
            {
                // Deleting the zone key undoes the CreateSubKey; false ignores its absence.
                Registry.LocalMachine.DeleteSubKeyTree(InternetZoneKey, false);
            }
        }

        [Fact]
        public void AutoCheckLogsTheBatteryAndRunsTheBatteryCheck()
        {
            string wmi = Path.Combine(TestEnvironment.ProgramData, "wmi-battery");
            Directory.CreateDirectory(wmi);
            // Two batteries: one at 94 % of its design capacity, one at 30 %.
            File.WriteAllText(Path.Combine(wmi, "BatteryStaticData.xml"), "<instances namespace=\"root\\WMI\"><instance InstanceName=\"BAT0\" DesignedCapacity=\"50000\" Capabilities=\"0\" />"
                + "<instance InstanceName=\"BAT1\" DesignedCapacity=\"40000\" Capabilities=\"0\" /></instances>");
            File.WriteAllText(Path.Combine(wmi, "BatteryFullChargedCapacity.xml"), "<instances namespace=\"root\\WMI\"><instance InstanceName=\"BAT0\" FullChargedCapacity=\"47000\" />"
                + "<instance InstanceName=\"BAT1\" FullChargedCapacity=\"12000\" /></instances>");
            File.WriteAllText(Path.Combine(wmi, "BatteryStatus.xml"), "<instances namespace=\"root\\WMI\"><instance InstanceName=\"BAT0\" RemainingCapacity=\"30000\" />"
                + "<instance InstanceName=\"BAT1\" RemainingCapacity=\"10000\" /></instances>");
            // Battery data is taken from XML files, one per WMI class, in the folder named by
            // WMI_INSTANCES. The variable is process-wide, so its previous value is restored in
            // finally.
            string previous = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            Environment.SetEnvironmentVariable("WMI_INSTANCES", wmi);
            try
            {
                int before = NewestReportNumber();
                // "-autocheck" makes the host start a check run as it boots; WaitForRunEnd then
                // waits out the OCC lock.
                StartAdminHost("-autocheck");
                WaitForRunEnd();

                // The automatic check also writes the battery information to the metrics file.
                Assert.Contains("BatteryInformation", File.ReadAllText(MetricsLog.MetricsFilePath));
                int number = NewestReportNumber();
                Assert.Equal(before + 1, number);
                XmlDocument report = ReadReport(number);
                // Unlike the full check above, the automatic check's report has no firewall entry.
                Assert.Null(report.SelectSingleNode("rootNode/VC/check[@HelpTopic='Firewall']"));
                // Each battery's entry tells its own state.
                XmlElement[] batteries = report.SelectNodes("rootNode/VC/*[@HelpTopic='BatteryHealth']").Cast<XmlElement>().ToArray();
                Assert.Equal(2, batteries.Length);
                foreach (string attribute in new[] { "BatteryLife", "Description" })
                {
                    Assert.All(batteries, battery => Assert.NotEqual(string.Empty, battery.GetAttribute(attribute).Trim()));
                    Assert.NotEqual(batteries[0].GetAttribute(attribute), batteries[1].GetAttribute(attribute));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_INSTANCES", previous);
            }
        }

        [Fact]
        public void SettingsAreSavedRereadAndTheTaskRebuilt()
        {
            // A private windir whose System32 holds the test copy of schtasks.exe, and a
            // TASK_STORE pointing to an empty file. The task tool records each task there as a
            // line of |-separated fields, which the end of the test reads.
            string windir = Path.Combine(TestEnvironment.ProgramData, "windir");
            Directory.CreateDirectory(Path.Combine(windir, "System32"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schtasks.exe"), Path.Combine(windir, "System32", "schtasks.exe"), true);
            string store = Path.Combine(windir, "tasks.txt");
            File.WriteAllText(store, string.Empty);
            string oldWindir = Environment.GetEnvironmentVariable("windir");
            string oldStore = Environment.GetEnvironmentVariable("TASK_STORE");
            Environment.SetEnvironmentVariable("windir", windir);
            Environment.SetEnvironmentVariable("TASK_STORE", store);
            try
            {
                // The shipped defaults and task definitions, in the test host's language folder.
                string config = Path.Combine(new LocalizationSupport().GetLangPath(), "Config");
                Directory.CreateDirectory(config);
                // Every shipped Config file is copied, so the settings manager starts from the
                // default Monthly interval asserted below.
                foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "langregion", "Default", "en-US", "Config")))
                {
                    File.Copy(file, Path.Combine(config, Path.GetFileName(file)), true);
                }

                // The agent host, where the settings manager reaches the task service in process.
                Features.Write("OneClickCare");
                new HostBootstrapper(VCHostProcess.VCAgentServer, new string[0]).Run();
                IOCCConfigSettingManager manager = AppCore.ApplicationService.GetInstanceOf<IOCCConfigSettingManager>();
                OCCConfigSettings settings = manager.GetConfigSetting();
                Assert.Equal(ScheduleInterval.Monthly, settings.OptionInterval);

                // Weekly on day 2 at hour 8; saving must both write the config file and rebuild
                // the task.
                settings.OptionInterval = ScheduleInterval.Weekly;
                settings.OptionOneRunDay = 2;
                settings.OptionOneRunTime = 8;
                manager.SaveConfigSetting(settings);

                // IntelMonitor's question to this plug-in: whether the performance monitor runs.
                CrossModuleCallbackData[] answers = null;
                // Ask collects the replies of every plug-in that handles the query; OneClickCare
                // must answer the boolean true.
                CrossModuleCommunication<QueryConfigSettingXME>.Ask(new QueryConfigSettingXME { EventTarget = "RunIntelMonitor" }, replies => answers = replies);
                Assert.Contains(answers, answer => answer.PluginName == "OneClickCare" && true.Equals(answer.PluginReply));

                // A new OCCConfigSettingMgr parses the file again, so the saved values must have
                // reached disk and not only the manager's memory.
                OCCConfigSettings reread = new OCCConfigSettingMgr().ParseConfigurationFile();
                Assert.Equal(ScheduleInterval.Weekly, reread.OptionInterval);
                Assert.Equal(2, reread.OptionOneRunDay);
                Assert.Equal(8, reread.OptionOneRunTime);

                // A single line means exactly one task is stored. Field 0 ends with VCOneClick,
                // and field 2 holds the next run time. Day 2 follows DayOfWeek numbering, where
                // Sunday is 0, so it must be a Tuesday at 08:00.
                string[] task = File.ReadAllLines(store).Single().Split('|');
                Assert.EndsWith("VCOneClick", task[0]);
                DateTime next = DateTime.Parse(task[2]);
                Assert.Equal(DayOfWeek.Tuesday, next.DayOfWeek);
                Assert.Equal(8, next.Hour);
            }
            finally
            {
                // Both variables are process-wide, so they are put back even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("windir", oldWindir);
                Environment.SetEnvironmentVariable("TASK_STORE", oldStore);
            }
        }

        /// <summary>
        /// The main window's host, whose page is told when a one-click care step ends.
        /// </summary>
        private class MainWindowHost : HostBootstrapper
        {
            public MainWindowHost()
                : base(VCHostProcess.NorlaLia, new string[0])
            {
            }

            /// <summary>
            /// Adds RecordingPresentation after the base catalogs, so it is the
            /// IOneClickCarePresentation export the plug-in receives.
            /// </summary>
            protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
            {
                base.ConfigureHostCatalogs(aggregateCatalog);
                aggregateCatalog.Catalogs.Add(new TypeCatalog(typeof(RecordingPresentation)));
            }
        }

        /// <summary>
        /// The shared creation policy gives one instance per container, so the test reads the same
        /// list the plug-in wrote to.
        /// </summary>
        [Export(typeof(IOneClickCarePresentation)), PartCreationPolicy(CreationPolicy.Shared)]
        private class RecordingPresentation : IOneClickCarePresentation
        {
            public readonly List<string> Completed = new List<string>();

            public void ShowMessage(object owner, Action show)
            {
            }

            public void UpdateCompletedOperation(int result, OCCOperation operation, FixType type)
            {
                // Each entry is the operation and fix type joined by a space, e.g. "DoOccCheck
                // IoloSystemSearch".
                Completed.Add(operation + " " + type);
            }
        }

        /// <summary>
        /// The performance fix hands the tune-up on; with no administrator service to run it (the
        /// test's folder holds no VCAdmin.exe to start),
        /// the fix lock is given back and the page is asked to check again.
        /// </summary>
        [Fact]
        public void PerformanceFixReachesTheTuneUpWhichAsksForACheckWithoutTheService()
        {
            Features.Write("OneClickCare");
            new MainWindowHost().Run();
            AppCore.ApplicationService.GetInstanceOf<IOneClickCare>().BeginFixAll(FixType.Performance);

            // The checks follow directly on BeginFixAll, so the hand-off, the request for a new
            // check and the release of the fix lock all happen before it returns.
            RecordingPresentation page = (RecordingPresentation)AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>();
            Assert.Contains("DoOccCheck IoloSystemSearch", page.Completed);
            Assert.False(AppCore.StateManager.IsLocked(LockType.FixInProgress));
        }

        [Fact]
        public void MainWindowDataServiceActsInItsOwnProcess()
        {
            Features.Write("OneClickCare");
            new HostBootstrapper(VCHostProcess.NorlaLia, new string[0]).Run();
            string[] published = null;
            Action<CommandLineParametersXME> handler = m => published = m.CommandLineParameters;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(handler, DispatchThread.Publisher);
            try
            {
                // In the main-window host, RefreshHistory(1) publishes a command line of
                // "-historychanged" followed by the number as text.
                new OneClickCareData().RefreshHistory(1);
                Assert.Equal(new[] { "-historychanged", "1" }, published);
            }
            finally
            {
                CrossModuleCommunication<CommandLineParametersXME>.Unsubscribe(handler);
            }
        }
    
        /// <summary>
        /// The battery check's fix link is offered for the results the check gives (Dead: Batt1,
        /// Alarm: Batt2) where the region's Contacts.xml lists that category.
        /// </summary>
        [Fact]
        public void BatteryFixLinkFollowsTheBatteryResults()
        {
            string languagePath = new LocalizationSupport().GetLangPath();
            // Built the same way as the region Contacts.xml path in ContactAndSupportTests;
            // backslashes become the platform separator only so that GetDirectoryName can split
            // the path.
            string contacts = VCPathManager.ContactXmlFilePath + "Contact\\" + languagePath.Substring(languagePath.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase)) + "\\Contacts.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(contacts.Replace('\\', Path.DirectorySeparatorChar)));
            File.WriteAllText(contacts, "<Contacts><BatterySection><UrlValue>https://support.example/battery</UrlValue><Category>Batt1</Category></BatterySection></Contacts>");
            // A permissive schema that accepts any children of Contacts is written only when no
            // schema exists, and in that case only it is deleted afterward.
            bool ownSchema = !File.Exists(VCPathManager.ContactsXSDFilePath);
            if (ownSchema)
            {
                File.WriteAllText(VCPathManager.ContactsXSDFilePath, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Contacts\"><xs:complexType>"
                    + "<xs:sequence><xs:any processContents=\"skip\" minOccurs=\"0\" maxOccurs=\"unbounded\" /></xs:sequence></xs:complexType></xs:element></xs:schema>");
            }
            // The private check is invoked on an instance whose constructor never ran, so the
            // check must work without constructor-set state.
            object occ = FormatterServices.GetUninitializedObject(typeof(global::OneClickCareBL.OneClickCareBL));
            MethodInfo isShown = typeof(global::OneClickCareBL.OneClickCareBL).GetMethod("IsShowBattFixthisIssue", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // Dead maps to Batt1, which the file lists, so the link is offered; Alarm maps to
                // Batt2, which it does not list.
                Assert.True((bool)isShown.Invoke(occ, new object[] { CheckResult.Dead }));
                Assert.False((bool)isShown.Invoke(occ, new object[] { CheckResult.Alarm }));
                // No language's Contacts.xml passes the schema: no link.
                File.WriteAllText(contacts, "<Other />");
                Assert.False((bool)isShown.Invoke(occ, new object[] { CheckResult.Dead }));
            }
            finally
            {
                File.Delete(contacts);
                if (ownSchema)
                {
                    File.Delete(VCPathManager.ContactsXSDFilePath);
                }
            }
        }
    }
}
