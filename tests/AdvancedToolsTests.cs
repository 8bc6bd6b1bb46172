/*
 * Exercises the Diagnostics page's hardware diagnostic engine end to end: each test points
 * HWDIAG_DEVICES and DISKTEST_DEVICE at files in a per-test temp directory, builds a
 * HardwareDiagnostic over them, and checks detection, run results, the disk test with its report
 * export, and the fan support URL. Runs finish asynchronously, so results are taken from finish
 * events and awaited on ManualResetEvents with timeouts. The constructor prepares the test
 * environment and the work directory, and Dispose clears both variables and deletes the HDD
 * settings file and the directory. Environment variables and that settings file are process-wide,
 * and xUnit does not run tests of one collection in parallel.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using AdvancedToolsAPI;
using AdvancedToolsBL;
using AdvancedToolsPL.ViewModel;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.Localization;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The Diagnostics page's tests over the hardware test and disk-test stand-ins, whose devices
    /// these tests give them (HWDIAG_DEVICES, DISKTEST_DEVICE). The network page's auto-fix run is
    /// tested with the wizard (ConnectionSetupTests), over the same Wi-Fi stand-in and probe.
    /// </summary>
    [Collection("Framework")]
    public class AdvancedToolsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, named by a
        /// GUID in N format (32 hex digits, no dashes).
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "advancedtools-tests-" + Guid.NewGuid().ToString("N"));

        public AdvancedToolsTests()
        {
            // Called before the work directory or any engine object exists.
            TestEnvironment.Ensure();
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            // Both variables are cleared so the next test starts with no device list and no
            // disk-test device.
            Environment.SetEnvironmentVariable("HWDIAG_DEVICES", null);
            Environment.SetEnvironmentVariable("DISKTEST_DEVICE", null);
            // File.Delete does not complain when the file itself is absent. Removing the file
            // keeps one test's EnableAdvance value from reaching the next.
            File.Delete(HDDConfigSettingManager.ConfigFilePath);
            // Recursive delete also removes device lists, images, fan and LAN files and any
            // exported report.
            Directory.Delete(work, true);
        }

        private string WriteFile(string name, string text)
        {
            // Returns the full path so it can be embedded in a device entry or an environment
            // variable. An existing file of that name is replaced.
            string path = Path.Combine(work, name);
            File.WriteAllText(path, text);
            return path;
        }

        private HardwareDiagnostic Machine(params string[] devices)
        {
            // The variable holds the path of the list file, not the list. The file has one entry
            // per line, either a bare name or NAME=path. Machine() with no devices writes an empty
            // file.
            Environment.SetEnvironmentVariable("HWDIAG_DEVICES", WriteFile("devices.txt", string.Join("\n", devices)));
            // The variable is set before construction, so this engine sees the list just written.
            return new HardwareDiagnostic(new LocalizationService(), new HDDConfigSettingManager());
        }

        private static void WriteHDDSetting(bool enableAdvance)
        {
            // Only the value attribute of HDDSetting/EnableAdvance varies, written as the literal
            // text true or false. Overwriting the file is what raises the manager's change
            // notification in the first test.
            File.WriteAllText(HDDConfigSettingManager.ConfigFilePath, "<Settings><HDDSetting><EnableAdvance value=\"" + (enableAdvance ? "true" : "false") + "\" /></HDDSetting></Settings>");
        }

        [Fact]
        public void DetectedToolsFillTheNormalAndAdvancedListsAsTheTraysSettingAsks()
        {
            // The folder of the settings file may not exist yet. CreateDirectory does nothing when
            // it already does.
            Directory.CreateDirectory(Path.GetDirectoryName(HDDConfigSettingManager.ConfigFilePath));
            WriteHDDSetting(true);
            Environment.SetEnvironmentVariable("DISKTEST_DEVICE", WriteFile("disk.img", "data"));
            HardwareDiagnostic machine = Machine("CPU", "Speaker", "CPUFD=" + Path.Combine(work, "fan.txt"), "HD=" + Path.Combine(work, "disk.img"));
            ObservableCollection<Diagnostics> normal = new ObservableCollection<Diagnostics>();
            ObservableCollection<Diagnostics> advanced = new ObservableCollection<Diagnostics>();

            var detected = machine.GetHardwareDiagnosticTools(ref normal, ref advanced);

            // Sorted because the return order is not under test. Speaker is absent from the
            // detected names, and HD_ADVANCE appears with no device entry of its own. It
            // disappears once EnableAdvance is false, as the second half shows.
            Assert.Equal(new[] { HWDiagName.CPU, HWDiagName.CPUFD, HWDiagName.HD, HWDiagName.HD_ADVANCE }, detected.OrderBy(d => d).ToArray());
            // A test the page knows by no name of its own comes first and runs under its own name.
            Assert.Equal(new[] { "Speaker", "CPU", "HD" }, normal.Select(d => d.Parameters));
            // Paired position by position with the Parameters above: Speaker true, CPU and HD
            // false.
            Assert.Equal(new[] { true, false, false }, normal.Select(d => d.IsNeWDiag));
            // The advanced list holds the fan test and two disk variants, quick then extensive.
            // Detection reports both variants under the single name HD_ADVANCE.
            Assert.Equal(new[] { "CPUFD", "HD_ADVANCE_QUICK", "HD_ADVANCE_EXTENSIVE" }, advanced.Select(d => d.Parameters));

            // The tray turns the advanced disk tests off: the page hears of the change and no
            // longer lists them.
            ManualResetEvent changed = new ManualResetEvent(false);
            // A separate manager is subscribed before the file is rewritten, so its
            // OnConfigChanged sees the write. WaitOne returns false after 10 s with no event,
            // which fails the test.
            HDDConfigSettingManager settings = new HDDConfigSettingManager();
            settings.OnConfigChanged += () => changed.Set();
            WriteHDDSetting(false);
            Assert.True(changed.WaitOne(10000));
            // Cleared so the assertions below see only the second detection's entries.
            normal.Clear();
            advanced.Clear();
            // Built over the notified manager so the new setting is the one it reads.
            detected = new HardwareDiagnostic(new LocalizationService(), settings).GetHardwareDiagnosticTools(ref normal, ref advanced);
            Assert.DoesNotContain(HWDiagName.HD_ADVANCE, detected);
            // CPUFD stays listed: only the disk variants follow the setting.
            Assert.Equal(new[] { "CPUFD" }, advanced.Select(d => d.Parameters));
        }

        [Fact]
        public void ARunReportsItsResult()
        {
            string disk = WriteFile("disk.img", "data");
            // The USB path is never created. fan.txt holds one reading per line, 2400 and 2500.
            HardwareDiagnostic machine = Machine("HD=" + disk, "USB=" + Path.Combine(work, "missing"), "CPUFD=" + WriteFile("fan.txt", "2400\n2500\n"), "LAN=" + WriteFile("lan.txt", "x"));
            // Runs one start action and returns what the finish event reports. The handler is
            // attached before start so an early finish is not missed, and detached after so later
            // runs don't write into this result. Fail is only a placeholder, since a timeout fails
            // the assertion instead.
            Func<Action, HWDiagTestResult> run = start =>
            {
                HWDiagTestResult result = HWDiagTestResult.Fail;
                ManualResetEvent finished = new ManualResetEvent(false);
                HWDiagFinishEventHandler handler = r => { result = r; finished.Set(); };
                machine.HWDiagFinishEvent += handler;
                start();
                Assert.True(finished.WaitOne(10000));
                machine.HWDiagFinishEvent -= handler;
                return result;
            };

            Assert.Equal(HWDiagTestResult.Pass, run(() => machine.ExecuteHardwareDiagnosticTool(HWDiagName.HD)));
            // The USB entry's file does not exist, and the run reports Fail.
            Assert.Equal(HWDiagTestResult.Fail, run(() => machine.ExecuteHardwareDiagnosticTool(HWDiagName.USB)));
            // Both readings non-zero (2400, 2500) gives Fan1Pass.
            Assert.Equal(HWDiagTestResult.Fan1Pass, run(() => machine.ExecuteHardwareDiagnosticTool(HWDiagName.CPUFD)));
            File.WriteAllText(Path.Combine(work, "fan.txt"), "2400\n0\n");
            // The file is reread on each run. With the second reading 0 the result becomes
            // Fan2Pass.
            Assert.Equal(HWDiagTestResult.Fan2Pass, run(() => machine.ExecuteHardwareDiagnosticTool(HWDiagName.CPUFD)));
            // A hand-built Diagnostics with IsNeWDiag set is run by its Parameters name through
            // the overload that takes a Diagnostics.
            Assert.Equal(HWDiagTestResult.Pass, run(() => machine.ExecuteHardwareDiagnosticTool(new Diagnostics { Parameters = "LAN", IsNeWDiag = true })));
        }

        [Fact]
        public void DiskTestRunsAndExportsItsReport()
        {
            // 3 << 20 is 3,145,728 bytes, a 3 MiB image.
            Environment.SetEnvironmentVariable("DISKTEST_DEVICE", WriteFile("disk.img", new string('x', 3 << 20)));
            // The page's host loads the common plug-in, whose high-privilege functions check the free space.
            VCHostProcess host = AppCore.HostProcess;
            Features.Write("CommonPlugin");
            new HostBootstrapper(VCHostProcess.Unknown, new string[0]).Run();
            AppCore.HostProcess = host;
            HardwareDiagnostic machine = Machine();
            FinishStatus status = FinishStatus.UNABLE_INITIAL;
            string report = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            // One handler serves both runs; finished is reset between them.
            machine.SeagateFinishEvent += (s, fileRef) => { status = s; report = fileRef; finished.Set(); };

            Assert.True(machine.IsEnoughSpace());
            machine.StartSeagateHDDDiag(false);
            Assert.True(finished.WaitOne(30000));
            Assert.Equal(FinishStatus.SUCCESS, status);
            // The report's file name is DiskTest followed by the report number: DiskTest3, with
            // any extension, gives 3, the number the export call takes. InvariantCulture keeps the
            // parse independent of the current culture.
            int number = int.Parse(Path.GetFileNameWithoutExtension(report).Substring("DiskTest".Length), CultureInfo.InvariantCulture);
            string html = Path.Combine(work, "report.html");
            machine.ExportSeagateReportToHTML(number, html);
            Assert.True(File.Exists(html));

            // The image path is never created. The second run must finish with NO_DEVICE within 10
            // s rather than hang.
            Environment.SetEnvironmentVariable("DISKTEST_DEVICE", Path.Combine(work, "gone.img"));
            finished.Reset();
            machine.StartSeagateHDDDiag(true);
            Assert.True(finished.WaitOne(10000));
            Assert.Equal(FinishStatus.NO_DEVICE, status);
        }

        [Fact]
        public void FanSupportUrlIsBuiltFromTheRegionsContacts()
        {
            // The language path must contain langregion, matched case-insensitively. Its tail from
            // that word on names the region folder that holds Contacts.xml.
            string languagePath = new LocalizationSupport().GetLangPath();
            string contacts = VCPathManager.ContactXmlFilePath + "Contact\\" + languagePath.Substring(languagePath.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase)) + "\\Contacts.xml";
            // The path is built with backslashes, which are swapped for the platform separator
            // here to create the folder.
            Directory.CreateDirectory(Path.GetDirectoryName(contacts.Replace('\\', Path.DirectorySeparatorChar)));
            // The fan section sets Serial="true", a redirect and Category Fan1. The URL below is
            // expected to carry the serial and a category taken from the result passed in.
            File.WriteAllText(contacts, "<Contacts><CPUFDSection Serial=\"true\"><UrlValue>https://support.example/fan</UrlValue>"
                + "<Redirect>fancheck</Redirect><Category>Fan1</Category></CPUFDSection></Contacts>");
            // The schema is copied to the path the code validates against, so the malformed file
            // later is rejected.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contacts.xsd"), VCPathManager.ContactsXSDFilePath, true);
            string serial = string.Empty, model = string.Empty;
            // Read here so the expected URL carries this machine's serial and model.
            VCCommonFunc.Instance.GetSerialNumber(ref serial);
            VCCommonFunc.Instance.GetModelName(ref model);
            // GetUninitializedObject makes the view model without running its constructor. The
            // private GetFanURL is reached by reflection, which holds only while that method needs
            // no constructor-set field.
            object viewModel = FormatterServices.GetUninitializedObject(typeof(DiagnosticsViewModel));
            MethodInfo getFanUrl = typeof(DiagnosticsViewModel).GetMethod("GetFanURL", BindingFlags.NonPublic | BindingFlags.Instance);
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // fr-CA gives OSLanguage=fr (two-letter name) and OSLanguage1=fr-CA (full name).
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
            try
            {
                // Parameters come in the order Redirect, Region, OSLanguage, OSLanguage1,
                // ModelName, Category, Serial. Category is Fan2 though the file says Fan1, because
                // the Fan2Pass argument decides it.
                Assert.Equal("https://support.example/fan?Redirect=fancheck&Region=" + new LocalizationSupport().GetCurrentRegion()
                    + "&OSLanguage=fr&OSLanguage1=fr-CA&ModelName=" + model + "&Category=Fan2&Serial=" + serial,
                    getFanUrl.Invoke(viewModel, new object[] { HWDiagTestResult.Fan2Pass }));

                // A Contacts.xml its schema rejects gives no page.
                File.WriteAllText(contacts, "<Contact />");
                Assert.Equal(string.Empty, getFanUrl.Invoke(viewModel, new object[] { HWDiagTestResult.Fan1Pass }));
            }
            finally
            {
                // Restored in finally, so a failed assertion leaves neither fr-CA on this thread
                // nor the files behind.
                Thread.CurrentThread.CurrentUICulture = culture;
                File.Delete(contacts);
                File.Delete(VCPathManager.ContactsXSDFilePath);
            }
        }
    }
}
