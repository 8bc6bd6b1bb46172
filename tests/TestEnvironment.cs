using System;
using System.IO;
using WelbeLio.Localization;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("Client.Tests.TestRun", "Client.Tests")]

namespace Client.Tests
{
    /// <summary>
    /// Points the product's ProgramData folder and the machine registry at folders of this test run,
    /// once for all tests, and removes them when the run ends.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(ProgramData);
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(ProgramData, "registry"));
        }

        public static void Ensure()
        {
        }

        /// <summary>
        /// Removes the run's folders: its ProgramData and the language folder the tests write
        /// beside the test host's program folder.
        /// </summary>
        internal static void Remove()
        {
            string languages = new LocalizationSupport().GetLangPath();
            languages = languages.Substring(0, languages.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase) + "langregion".Length);
            foreach (string folder in new[] { ProgramData, languages })
            {
                // The built language folder (bin/langregion) stays.
                if (Directory.Exists(folder) && !Path.GetFullPath(folder).StartsWith(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    /// <summary>
    /// xunit's test framework, which sets the test environment up before the first test and
    /// removes it after the last, before the test host ends (it runs no exit handlers).
    /// </summary>
    public class TestRun : XunitTestFramework, IDisposable
    {
        public TestRun(IMessageSink messageSink)
            : base(messageSink)
        {
            TestEnvironment.Ensure();
        }

        void IDisposable.Dispose()
        {
            TestEnvironment.Remove();
            Dispose();
        }
    }
}
