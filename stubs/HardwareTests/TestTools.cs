// Stand-in for the machine's hardware test tools, a device maker's programs that are not here.
// The devices are what a run gives: the file named by the HWDIAG_DEVICES environment variable,
// one device a line, "<test>" or "<test>=<path>" (for example "CPU", "HD=/dev/sda",
// "CPUFD=/tmp/fan.txt"); a test not listed there is not on this machine. A test reads what it is
// given: a path is read to its end (a missing or unreadable one fails); the fan test (CPUFD)
// reads the fan speeds in its file, one a line, and passes when each is within
// FanMinimumRpm..FanMaximumRpm; CPU and MEMORY without a path check the processor's arithmetic
// and a memory block's patterns in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HardwareTests
{
    public enum TestOutcome
    {
        Pass,
        Fail,
        FanInRange,
        FanOutOfRange
    }

    public class TestTools
    {
        public const int FanMinimumRpm = 1000;

        public const int FanMaximumRpm = 7000;

        private readonly Dictionary<string, string> devices = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TestTools()
        {
            string list = Environment.GetEnvironmentVariable("HWDIAG_DEVICES");
            if (string.IsNullOrEmpty(list) || !File.Exists(list))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(list).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                int equal = line.IndexOf('=');
                this.devices[equal < 0 ? line : line.Substring(0, equal).Trim()] = equal < 0 ? null : line.Substring(equal + 1).Trim();
            }
        }

        /// <summary>
        /// The tests of this machine, in the order they are listed.
        /// </summary>
        public IEnumerable<string> Tests
        {
            get { return this.devices.Keys; }
        }

        public bool Has(string test)
        {
            return this.devices.ContainsKey(test);
        }

        /// <summary>
        /// Runs a test on its device; a test not on this machine fails.
        /// </summary>
        public TestOutcome Run(string test)
        {
            string path;
            if (!this.devices.TryGetValue(test, out path))
            {
                return TestOutcome.Fail;
            }
            try
            {
                if (string.Equals(test, "CPUFD", StringComparison.OrdinalIgnoreCase))
                {
                    int[] speeds = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => int.Parse(l.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    return speeds.Length > 0 && speeds.All(s => s >= FanMinimumRpm && s <= FanMaximumRpm) ? TestOutcome.FanInRange : TestOutcome.FanOutOfRange;
                }
                if (path != null)
                {
                    return ReadToEnd(path) ? TestOutcome.Pass : TestOutcome.Fail;
                }
                if (string.Equals(test, "MEMORY", StringComparison.OrdinalIgnoreCase))
                {
                    return MemoryPatterns() ? TestOutcome.Pass : TestOutcome.Fail;
                }
                return Arithmetic() ? TestOutcome.Pass : TestOutcome.Fail;
            }
            catch (Exception)
            {
                return test.Equals("CPUFD", StringComparison.OrdinalIgnoreCase) ? TestOutcome.FanOutOfRange : TestOutcome.Fail;
            }
        }

        private static bool ReadToEnd(string path)
        {
            byte[] buffer = new byte[1 << 16];
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            return true;
        }

        private static bool MemoryPatterns()
        {
            byte[] block = new byte[16 << 20];
            foreach (byte pattern in new byte[] { 0x00, 0xFF, 0x55, 0xAA })
            {
                for (int i = 0; i < block.Length; i++)
                {
                    block[i] = pattern;
                }
                if (block.Any(b => b != pattern))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Arithmetic()
        {
            long sum = 0;
            double product = 1;
            for (int i = 1; i <= 100000; i++)
            {
                sum += i;
                product *= 1.0000001;
            }
            return sum == 5000050000L && Math.Abs(product - Math.Exp(100000 * Math.Log(1.0000001))) < 1e-6;
        }
    }
}
