using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AdvancedToolsAPI;
using HardwareTests;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;

namespace AdvancedToolsBL
{
    /// <summary>
    /// The hardware tests of this machine, as its test tools list them, and the advanced disk
    /// test. A test runs on a thread of its own; its result comes through the events, on the
    /// host's UI thread where there is one. The disk test keeps its reports in
    /// &lt;data folder&gt;HDDDiag\.
    /// </summary>
    [Export(typeof(IHardwareDiagnostic))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HardwareDiagnostic : IHardwareDiagnostic
    {
        /// <summary>
        /// Each test: its tool's name, which is also the argument the page starts it with, and
        /// the resource key of its title. The advanced ones are listed apart.
        /// </summary>
        private static readonly Dictionary<HWDiagName, string[]> Tests = new Dictionary<HWDiagName, string[]>
        {
            { HWDiagName.CPU, new[] { "CPU", "08.10_Label_1a" } },
            { HWDiagName.Memory, new[] { "MEMORY", "08.10_Label_2a" } },
            { HWDiagName.Video, new[] { "VIDEO", "08.10_Label_5a" } },
            { HWDiagName.CDROM, new[] { "CDROM", "08.10_Label_6a" } },
            { HWDiagName.DVDROM, new[] { "DVDROM", "08.10_Label_7a" } },
            { HWDiagName.BDROM, new[] { "BDROM", "08.10_Label_8a" } },
            { HWDiagName.Memory_stick, new[] { "MEMORYSTICK", "08.10_Label_9a" } },
            { HWDiagName.USB, new[] { "USB", "08.10_Label_10a" } },
            { HWDiagName.LAN, new[] { "LAN", "08.10_Label_11a" } },
            { HWDiagName.PCMCIA, new[] { "PCMCIA", "08.10_Label_12a" } },
            { HWDiagName.ODD, new[] { "ODD", "08.10_Label_13a" } },
            { HWDiagName.MEDIAINFO, new[] { "MEDIAINFO", "08.10_Label_14a" } },
            { HWDiagName.CPUFD, new[] { "CPUFD", "08.10_Label_16a" } },
            { HWDiagName.Battery, new[] { "BATTERY", "08.10_Label_17a" } },
            { HWDiagName.HD, new[] { "HD", "08.10_Label_18a" } },
            { HWDiagName.SD, new[] { "SD", "08.10_Label_20a" } }
        };

        private static readonly HWDiagName[] Advanced = { HWDiagName.CPUFD, HWDiagName.ODD };

        private readonly ILocalizationService localizationService;
        private readonly HDDConfigSettingManager config;
        private TestTools tools = new TestTools();
        private readonly DiskTest diskTest;

        [ImportingConstructor]
        public HardwareDiagnostic(ILocalizationService localizationService, HDDConfigSettingManager config)
        {
            this.localizationService = localizationService;
            this.config = config;
            this.diskTest = new DiskTest(ReportFolder);
            this.diskTest.Progress += percent => Raise(() => this.SetProgressbarEvent, h => h(percent));
            this.diskTest.Finished += (status, reportNumber) => this.RaiseSeagateFinish(ToFinishStatus(status), reportNumber == 0 ? string.Empty : this.diskTest.ReportPath(reportNumber));
        }

        public event HWDiagFinishEventHandler HWDiagFinishEvent;

        public event SeagateFinishEventHandler SeagateFinishEvent;

        public event SetProgressbarEventHandler SetProgressbarEvent;

        public event SetStatusTextEventHandler SetStatusTextEvent;

        public event ShowDlgBoxEventHandler ShowDlgBoxEvent;

        public static string ReportFolder
        {
            get { return VCPathManager.VCProgramDataPath + "HDDDiag\\"; }
        }

        /// <summary>
        /// Asks the tools again which tests the machine has. Tests the tools list under a name of
        /// their own come first in the normal list, then the known ones; the fan, optical-drive and
        /// disk tests go to the advanced list. The disk test (HD_ADVANCE) is there when the
        /// disk-test library has a disk and the settings enable the advanced disk tests.
        /// </summary>
        public List<HWDiagName> GetHardwareDiagnosticTools(ref ObservableCollection<Diagnostics> normalDiagnostics, ref ObservableCollection<Diagnostics> advancedDiagnostics)
        {
            List<HWDiagName> detected = new List<HWDiagName>();
            this.tools = new TestTools();
            foreach (string test in this.tools.Tests.Where(t => !Tests.Values.Any(v => string.Equals(v[0], t, StringComparison.OrdinalIgnoreCase))))
            {
                normalDiagnostics.Add(new Diagnostics { Name = test, Description = string.Empty, IsNeWDiag = true, Parameters = test });
            }
            foreach (KeyValuePair<HWDiagName, string[]> test in Tests.Where(t => this.tools.Has(t.Value[0])))
            {
                detected.Add(test.Key);
                (Advanced.Contains(test.Key) ? advancedDiagnostics : normalDiagnostics).Add(this.Item(test.Value[0], test.Value[1]));
            }
            if (DiskTest.HasDevice && this.config.EnableAdvance)
            {
                detected.Add(HWDiagName.HD_ADVANCE);
                advancedDiagnostics.Add(this.Item("HD_ADVANCE_QUICK", "08.10_Label_3a"));
                advancedDiagnostics.Add(this.Item("HD_ADVANCE_EXTENSIVE", "08.10_Label_4a"));
            }
            return detected;
        }

        public void ExecuteHardwareDiagnosticTool(HWDiagName diagName)
        {
            string[] test;
            this.Run(Tests.TryGetValue(diagName, out test) ? test[0] : diagName.ToString());
        }

        public void ExecuteHardwareDiagnosticTool(Diagnostics diagnostics)
        {
            this.Run(diagnostics.Parameters);
        }

        /// <summary>
        /// Whether the drive of the disk test's report folder has the free space the test needs.
        /// </summary>
        public bool IsEnoughSpace()
        {
            return AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>().CheckFreeDiskSpace(HDDConfigSettingManager.RequiredFreeSpaceMB * 1024);
        }

        public void StartSeagateHDDDiag(bool isShortTest)
        {
            if (!this.IsEnoughSpace())
            {
                this.RaiseSeagateFinish(FinishStatus.HDDSPACE_NOT_ENOUGH, string.Empty);
                return;
            }
            this.diskTest.Start(isShortTest);
        }

        public void AbortSeagateDiagnostic()
        {
            this.diskTest.Abort();
        }

        public void ExportSeagateReportToHTML(int reportNumber, string htmlFilePath)
        {
            this.diskTest.ExportToHtml(reportNumber, htmlFilePath);
        }

        private Diagnostics Item(string parameter, string titleKey)
        {
            string title = this.localizationService.GetLocalizedResource<string>("AdvancedTools", titleKey);
            return new Diagnostics { Name = title ?? parameter, Description = string.Empty, IsNeWDiag = false, Parameters = parameter };
        }

        private void Run(string test)
        {
            Task.Factory.StartNew(() =>
            {
                HWDiagTestResult result;
                switch (this.tools.Run(test))
                {
                    case TestOutcome.Pass:
                        result = HWDiagTestResult.Pass;
                        break;
                    case TestOutcome.FanInRange:
                        result = HWDiagTestResult.Fan1Pass;
                        break;
                    case TestOutcome.FanOutOfRange:
                        result = HWDiagTestResult.Fan2Pass;
                        break;
                    default:
                        result = HWDiagTestResult.Fail;
                        break;
                }
                Raise(() => this.HWDiagFinishEvent, h => h(result));
            });
        }

        private void RaiseSeagateFinish(FinishStatus status, string fileRef)
        {
            Raise(() => this.SeagateFinishEvent, h => h(status, fileRef));
        }

        /// <summary>
        /// Calls the handlers of an event on the UI thread where the host has one.
        /// </summary>
        internal static void Raise<T>(Func<T> handlers, Action<T> call) where T : class
        {
            Action raise = () =>
            {
                T handler = handlers();
                if (handler != null)
                {
                    call(handler);
                }
            };
            if (AppCore.UIDispatcher != null)
            {
                AppCore.UIDispatcher.BeginInvoke(raise);
            }
            else
            {
                raise();
            }
        }

        private static FinishStatus ToFinishStatus(DiskTestStatus status)
        {
            switch (status)
            {
                case DiskTestStatus.AlreadyRunning:
                    return FinishStatus.ALREADY_RUNNING;
                case DiskTestStatus.NoDevice:
                    return FinishStatus.NO_DEVICE;
                case DiskTestStatus.Success:
                    return FinishStatus.SUCCESS;
                case DiskTestStatus.Canceled:
                    return FinishStatus.CANCELED;
                default:
                    return FinishStatus.UNABLE_INITIAL;
            }
        }
    }
}
