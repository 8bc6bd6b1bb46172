// Stand-in for the vendor's performance data collector (IntelMonitor.IntelMonitor), which is not
// here. Switched on, it samples this machine every INTELMONITOR_INTERVAL seconds (setting,
// environment variable; default 60) in the process that switched it on, and adds the samples to
// <folder>\<yyyyMMdd>.dat in the format of Samples.cs, the folder being named by the
// INTELMONITOR_DATA setting (unset, it cannot be switched on). A sample: the processor time each
// program took since the last one, whether it has a window, whether it started since; the bytes
// the network adapters moved; the disks' bytes from the PhysicalDisk counters (none where the
// platform has no such counters, as under Mono).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Analyzer;

namespace IntelMonitor
{
    public static class IntelMonitor
    {
        private static readonly object Sync = new object();
        private static Timer _timer;

        public static bool IsCollectorRunning()
        {
            lock (Sync)
            {
                return _timer != null;
            }
        }

        /// <returns>True when the collector is on or off as asked</returns>
        public static bool ToggleCollector(bool on)
        {
            lock (Sync)
            {
                string folder = Environment.GetEnvironmentVariable("INTELMONITOR_DATA");
                if (on && _timer == null && !string.IsNullOrEmpty(folder))
                {
                    int seconds;
                    if (!int.TryParse(Environment.GetEnvironmentVariable("INTELMONITOR_INTERVAL"), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) || seconds <= 0)
                    {
                        seconds = 60;
                    }
                    Sampler sampler = new Sampler(folder);
                    _timer = new Timer(state => sampler.Sample(), null, seconds * 1000, seconds * 1000);
                }
                else if (!on && _timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                return (_timer != null) == on;
            }
        }

        private class Sampler
        {
            private readonly string _folder;
            private readonly PerformanceCounter _diskBytes;
            private DateTime _last = DateTime.Now;
            private Dictionary<string, TimeSpan> _processorTimes = new Dictionary<string, TimeSpan>();
            private long _networkBytes;

            public Sampler(string folder)
            {
                _folder = folder;
                try
                {
                    _diskBytes = new PerformanceCounter("PhysicalDisk", "Disk Bytes/sec", "_Total", true);
                    _diskBytes.NextValue();
                }
                catch (Exception)
                {
                    _diskBytes = null;
                }
                Sample(false);
            }

            public void Sample()
            {
                // A sample that fails (the folder cannot be written ...) is lost; the next one runs.
                try
                {
                    Sample(true);
                }
                catch (Exception)
                {
                }
            }

            private void Sample(bool write)
            {
                DateTime now = DateTime.Now;
                double seconds = Math.Max((now - _last).TotalSeconds, 0.001);
                Dictionary<string, TimeSpan> processorTimes = new Dictionary<string, TimeSpan>();
                List<Sample> samples = new List<Sample>();
                double backgroundMs = 0;
                foreach (Process process in Process.GetProcesses())
                {
                    using (process)
                    {
                        try
                        {
                            DateTime started = process.StartTime;
                            string key = process.Id + ":" + started.Ticks;
                            TimeSpan total = process.TotalProcessorTime;
                            processorTimes[key] = total;
                            TimeSpan before;
                            bool isNew = started > _last;
                            if (!_processorTimes.TryGetValue(key, out before))
                            {
                                before = isNew ? TimeSpan.Zero : total;
                            }
                            long busy = (long)(total - before).TotalMilliseconds;
                            bool foreground = process.MainWindowHandle != IntPtr.Zero;
                            if (!foreground)
                            {
                                backgroundMs += busy;
                            }
                            if (busy > 0 || isNew || foreground)
                            {
                                ProcessModule module = process.MainModule;
                                samples.Add(new Sample
                                {
                                    IsProcess = true,
                                    Time = now,
                                    Module = module.ModuleName,
                                    Description = module.FileVersionInfo.FileDescription ?? string.Empty,
                                    BusyMs = busy,
                                    RunSeconds = (now - (isNew ? started : _last)).TotalSeconds,
                                    Foreground = foreground,
                                    Invocations = isNew ? 1 : 0
                                });
                            }
                        }
                        catch (Exception)
                        {
                            // A program that ended, or that this account may not read.
                        }
                    }
                }

                long networkBytes = NetworkBytes();
                samples.Insert(0, new Sample
                {
                    Time = now,
                    Seconds = seconds,
                    BackgroundLoad = Math.Min(1, backgroundMs / (seconds * 1000 * Environment.ProcessorCount)),
                    DiskBytes = _diskBytes == null ? 0 : _diskBytes.NextValue() * seconds,
                    NetBytes = Math.Max(0, networkBytes - _networkBytes)
                });
                _processorTimes = processorTimes;
                _networkBytes = networkBytes;
                _last = now;
                if (write)
                {
                    Directory.CreateDirectory(_folder);
                    File.AppendAllLines(Path.Combine(_folder, now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".dat"), samples.Select(s => s.ToString()));
                }
            }

            private static long NetworkBytes()
            {
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Sum(n => n.GetIPv4Statistics().BytesReceived + n.GetIPv4Statistics().BytesSent);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
    }
}
