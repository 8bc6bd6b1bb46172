// Stand-in for the vendor's performance analyzer library (Analyzer), which is not here. An
// Interval reads the collector's samples of a span of time from the data folder (see Samples.cs)
// and answers the figures of that span: delivered disk and network bandwidth, background load,
// and the programs that were busy, started or running in the background. It writes the span for
// upload to <data folder>\UpldReports: its samples (samples.dat) when the configuration's
// SaveForUploadFlag is WriteDAT, and always its figures and the system information (report.xml),
// as SaveDatForUpload has no other value than WriteDAT. The summary tree (SaveDtreeFlag), the
// previous-week save (SaveAsPreviousFlag), peer reports (RequestPeerRept) and the configuration
// string are taken and not used: the product reads nothing they would write.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Analyzer
{
    public class Interval
    {
        public readonly DateTime intervalstart;
        public readonly DateTime intervalend;

        internal readonly List<Sample> Samples;

        public Interval(string dataFolder, DateTime start, DateTime stop, dtConfigInfo configInfo, dtSysInfo sysInfo)
        {
            intervalstart = start;
            intervalend = stop;
            Samples = Sample.ReadFolder(dataFolder).Where(s => start <= s.Time && s.Time <= stop).ToList();

            string uploadFolder = Path.Combine(dataFolder, "UpldReports");
            Directory.CreateDirectory(uploadFolder);
            if (configInfo.SaveForUpload == dtConfigInfo.SaveForUploadFlag.WriteDAT)
            {
                File.WriteAllLines(Path.Combine(uploadFolder, "samples.dat"), Samples.Select(s => s.ToString()));
            }
            Report(sysInfo).Save(Path.Combine(uploadFolder, "report.xml"));
        }

        /// <summary>
        /// How much of the span the samples cover: 0 none, 1 under a day, 2 under a week, 3 a week or more.
        /// </summary>
        private static int Confidence(double seconds)
        {
            return seconds <= 0 ? 0 : seconds < 86400 ? 1 : seconds < 7 * 86400 ? 2 : 3;
        }

        private double PerSecond(Func<Sample, double> value, out int confidence)
        {
            List<Sample> system = Samples.Where(s => !s.IsProcess).ToList();
            double seconds = system.Sum(s => s.Seconds);
            confidence = Confidence(seconds);
            return seconds > 0 ? system.Sum(value) / seconds : 0;
        }

        /// <summary>Bytes a second read from and written to the disks.</summary>
        public double DeliveredDiskBW(out int confidence)
        {
            return PerSecond(s => s.DiskBytes, out confidence);
        }

        /// <summary>Bytes a second received and sent over the network.</summary>
        public double DeliveredNetBW(out int confidence)
        {
            return PerSecond(s => s.NetBytes, out confidence);
        }

        /// <summary>The share (0..1) of the processors' time that background programs took.</summary>
        public double BackgroundLoad
        {
            get
            {
                int confidence;
                return PerSecond(s => s.BackgroundLoad * s.Seconds, out confidence);
            }
        }

        private List<SampleProcess> Processes()
        {
            return Samples.Where(s => s.IsProcess).GroupBy(s => s.Module, StringComparer.OrdinalIgnoreCase)
                .Select(g => new SampleProcess(Sample.Total(g.Key, g))).ToList();
        }

        /// <summary>Every program that took processor time, the busiest first.</summary>
        public IEnumerable<SampleProcess> AllIntenseProcesses()
        {
            return Processes().Where(p => p.Busytime > 0).OrderByDescending(p => p.Busytime).ToList();
        }

        /// <summary>The programs the user started (with a window), the most started first.</summary>
        public IEnumerable<SampleProcess> IntenseProcesses()
        {
            return Processes().Where(p => p.Foreground && p.nInvocations > 0).OrderByDescending(p => p.nInvocations).ToList();
        }

        /// <summary>The programs without a window that took processor time, the busiest first.</summary>
        public IEnumerable<SampleProcess> BackgroundProcesses()
        {
            return Processes().Where(p => !p.Foreground && p.Busytime > 0).OrderByDescending(p => p.Busytime).ToList();
        }

        private XElement Report(dtSysInfo sysInfo)
        {
            int diskConfidence, netConfidence;
            CultureInfo c = CultureInfo.InvariantCulture;
            return new XElement("Interval",
                new XAttribute("start", intervalstart.ToString("o", c)),
                new XAttribute("end", intervalend.ToString("o", c)),
                new XAttribute("diskBW", DeliveredDiskBW(out diskConfidence).ToString(c)),
                new XAttribute("diskConfidence", diskConfidence),
                new XAttribute("netBW", DeliveredNetBW(out netConfidence).ToString(c)),
                new XAttribute("netConfidence", netConfidence),
                new XAttribute("backgroundLoad", BackgroundLoad.ToString(c)),
                new XElement("System",
                    new XAttribute("productId", sysInfo.ProductId),
                    new XAttribute("language", sysInfo.Language),
                    new XAttribute("uiLanguage", sysInfo.UILanguage),
                    new XAttribute("oem", sysInfo.Oem),
                    new XAttribute("hardwareModel", sysInfo.HardwareModel),
                    new XAttribute("firstBoot", sysInfo.FirstBoot)),
                Processes().Select(p => new XElement("Process",
                    new XAttribute("module", p.MainModule == null ? string.Empty : p.MainModule.Name),
                    new XAttribute("description", p.ProcessDescription),
                    new XAttribute("busytime", p.Busytime),
                    new XAttribute("invocations", p.nInvocations),
                    new XAttribute("runtime", p.Runtime.TotalSeconds.ToString(c)),
                    new XAttribute("foreground", p.Foreground))));
        }

        /// <summary>What an interval writes besides answering its figures.</summary>
        public class dtConfigInfo
        {
            public enum SaveDtreeFlag
            {
                DTreeNoWrite,
                SaveDtreeAsPreviousWeek,
                DiscardMultipleWeeksSave
            }

            public enum SaveForUploadFlag
            {
                NoWriteDAT,
                WriteDAT
            }

            public enum SaveAsPreviousFlag
            {
                SavePrevious,
                NoWriteDAT
            }

            public enum SaveDatForUploadFlag
            {
                WriteDAT
            }

            public enum RequestPeerReptFlag
            {
                RequestPeerReports
            }

            internal readonly SaveForUploadFlag SaveForUpload;

            public dtConfigInfo(SaveDtreeFlag saveDtree, SaveForUploadFlag saveForUpload, SaveAsPreviousFlag saveAsPrevious, string configuration)
            {
                SaveForUpload = saveForUpload;
            }

            public SaveDatForUploadFlag SaveDatForUpload { get; set; }

            public RequestPeerReptFlag RequestPeerRept { get; set; }
        }

        /// <summary>The machine an interval's upload reports describe.</summary>
        public class dtSysInfo
        {
            internal readonly string ProductId, Language, UILanguage, Oem, HardwareModel, FirstBoot;

            public dtSysInfo(string productId, string language, string uiLanguage, string oem, string hardwareModel, string firstBoot)
            {
                ProductId = productId ?? string.Empty;
                Language = language ?? string.Empty;
                UILanguage = uiLanguage ?? string.Empty;
                Oem = oem ?? string.Empty;
                HardwareModel = hardwareModel ?? string.Empty;
                FirstBoot = firstBoot ?? string.Empty;
            }
        }
    }

    /// <summary>A program's executable.</summary>
    public class SampleModule
    {
        public string Name { get; internal set; }
    }

    /// <summary>One program's totals over an interval.</summary>
    public class SampleProcess
    {
        internal SampleProcess(Sample total)
        {
            MainModule = string.IsNullOrEmpty(total.Module) ? null : new SampleModule { Name = total.Module };
            ProcessDescription = total.Description;
            Busytime = total.BusyMs;
            Runtime = TimeSpan.FromSeconds(total.RunSeconds);
            nInvocations = total.Invocations;
            Foreground = total.Foreground;
        }

        /// <summary>The executable; null when the collector could not tell it.</summary>
        public SampleModule MainModule { get; private set; }

        public string ProcessDescription { get; private set; }

        /// <summary>Processor time, in milliseconds.</summary>
        public long Busytime { get; private set; }

        public TimeSpan Runtime { get; private set; }

        public int nInvocations { get; private set; }

        internal bool Foreground { get; private set; }
    }
}
