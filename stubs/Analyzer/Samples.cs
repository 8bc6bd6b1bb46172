// Part of the performance analyzer stand-in (stubs/Analyzer): the collector's sample files, which
// the analyzer reads. The collector writes <data folder>\<yyyyMMdd>.dat, Summarize.saveInterval
// the day totals of what it summarized to summary.sum; one sample a line, tab-separated:
//   S <time> <seconds> <background load 0..1> <disk bytes> <network bytes>
//       what the whole system did in the <seconds> up to <time>
//   P <time> <module> <description> <busy ms> <run seconds> <foreground 0|1> <invocations>
//       one program in the same span: processor time, time running, whether it had a window,
//       how many times it was started
// Times are local, in the round-trip ("o") form; numbers use the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Analyzer
{
    internal class Sample
    {
        public bool IsProcess;
        public bool Summarized;
        public DateTime Time;
        public double Seconds;
        public double BackgroundLoad;
        public double DiskBytes;
        public double NetBytes;
        public string Module;
        public string Description;
        public long BusyMs;
        public double RunSeconds;
        public bool Foreground;
        public int Invocations;

        public const string SummaryFileName = "summary.sum";

        /// <summary>The samples of a data folder's .dat and summary files; lines that are not samples are skipped.</summary>
        public static List<Sample> ReadFolder(string folder)
        {
            List<Sample> samples = new List<Sample>();
            if (!Directory.Exists(folder))
            {
                return samples;
            }
            foreach (string file in Directory.GetFiles(folder, "*.dat").Concat(Directory.GetFiles(folder, "*.sum")))
            {
                bool summarized = file.EndsWith(".sum", StringComparison.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(file))
                {
                    Sample sample = Parse(line);
                    if (sample != null)
                    {
                        sample.Summarized = summarized;
                        samples.Add(sample);
                    }
                }
            }
            return samples;
        }

        public static Sample Parse(string line)
        {
            string[] f = line.Split('\t');
            CultureInfo c = CultureInfo.InvariantCulture;
            try
            {
                if (f[0] == "S" && f.Length >= 6)
                {
                    return new Sample
                    {
                        Time = DateTime.Parse(f[1], c, DateTimeStyles.RoundtripKind),
                        Seconds = double.Parse(f[2], c),
                        BackgroundLoad = double.Parse(f[3], c),
                        DiskBytes = double.Parse(f[4], c),
                        NetBytes = double.Parse(f[5], c)
                    };
                }
                if (f[0] == "P" && f.Length >= 8)
                {
                    return new Sample
                    {
                        IsProcess = true,
                        Time = DateTime.Parse(f[1], c, DateTimeStyles.RoundtripKind),
                        Module = f[2],
                        Description = f[3],
                        BusyMs = long.Parse(f[4], c),
                        RunSeconds = double.Parse(f[5], c),
                        Foreground = f[6] == "1",
                        Invocations = int.Parse(f[7], c)
                    };
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return null;
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            string time = Time.ToString("o", c);
            return IsProcess
                ? string.Join("\t", "P", time, Module, Description, BusyMs.ToString(c), RunSeconds.ToString(c), Foreground ? "1" : "0", Invocations.ToString(c))
                : string.Join("\t", "S", time, Seconds.ToString(c), BackgroundLoad.ToString(c), DiskBytes.ToString(c), NetBytes.ToString(c));
        }

        /// <summary>
        /// The samples' totals a day: one system sample, and one sample a program, each at the
        /// time of that day's first sample.
        /// </summary>
        public static IEnumerable<Sample> DayTotals(IEnumerable<Sample> samples)
        {
            foreach (var day in samples.GroupBy(s => s.Time.Date).OrderBy(g => g.Key))
            {
                List<Sample> system = day.Where(s => !s.IsProcess).ToList();
                if (system.Count > 0)
                {
                    double seconds = system.Sum(s => s.Seconds);
                    yield return new Sample
                    {
                        Time = system.Min(s => s.Time),
                        Seconds = seconds,
                        BackgroundLoad = seconds > 0 ? system.Sum(s => s.BackgroundLoad * s.Seconds) / seconds : 0,
                        DiskBytes = system.Sum(s => s.DiskBytes),
                        NetBytes = system.Sum(s => s.NetBytes)
                    };
                }
                foreach (var program in day.Where(s => s.IsProcess).GroupBy(s => s.Module, StringComparer.OrdinalIgnoreCase))
                {
                    yield return Total(program.Key, program);
                }
            }
        }

        /// <summary>One program's samples added up.</summary>
        public static Sample Total(string module, IEnumerable<Sample> samples)
        {
            List<Sample> list = samples.ToList();
            return new Sample
            {
                IsProcess = true,
                Time = list.Min(s => s.Time),
                Module = module,
                Description = list.Select(s => s.Description).FirstOrDefault(d => !string.IsNullOrEmpty(d)) ?? string.Empty,
                BusyMs = list.Sum(s => s.BusyMs),
                RunSeconds = list.Sum(s => s.RunSeconds),
                Foreground = list.Any(s => s.Foreground),
                Invocations = list.Sum(s => s.Invocations)
            };
        }
    }
}
