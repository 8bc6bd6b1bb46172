/*
 * Runs the ConnectionPro program's private static Main by reflection with a chosen
 * NETWORK_COST_TYPE and checks its exit code. The code is -1 unless the cost is Fixed and the
 * argument is exactly PAYASYOUGO, and then 0 only when the machine has a default route.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Client.Tests
{
    public class ConnectionProTests
    {
        private static int Run(string cost, params string[] args)
        {
            Environment.SetEnvironmentVariable("NETWORK_COST_TYPE", cost);
            try
            {
                MethodInfo main = Assembly.Load("ConnectionPro").GetType("ConnectionPro.Program", true)
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                return (int)main.Invoke(null, new object[] { args });
            }
            finally
            {
                // Cleared in finally, so a throwing Main leaves no cost type set.
                Environment.SetEnvironmentVariable("NETWORK_COST_TYPE", null);
            }
        }

        /// <summary>Whether this machine has a default route, read from the kernel's table.</summary>
        internal static bool HasDefaultRoute()
        {
            // Columns are tab-separated, interface first and destination in hex second. A
            // destination of 00000000 on any interface but lo is a default route. The header line
            // is skipped, and without the file the result is false.
            return File.Exists("/proc/net/route") && File.ReadAllLines("/proc/net/route").Skip(1)
                .Select(l => l.Split('\t')).Any(f => f.Length > 2 && f[1] == "00000000" && f[0] != "lo");
        }

        [Fact]
        public void PayAsYouGoIsMeteredInternetProfile()
        {
            Assert.Equal(-1, Run("Fixed"));
            Assert.Equal(-1, Run("Unrestricted", "PAYASYOUGO"));
            Assert.Equal(-1, Run("Fixed", "payasyougo"));
            int expected = HasDefaultRoute() ? 0 : -1;
            Assert.Equal(expected, Run("Fixed", "PAYASYOUGO"));
        }
    }
}
