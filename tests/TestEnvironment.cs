using System;
using System.IO;

namespace Client.Tests
{
    /// <summary>
    /// Points the product's ProgramData folder at a folder of this test run, once for all tests,
    /// and removes it when the run ends.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(ProgramData);
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try
                {
                    Directory.Delete(ProgramData, true);
                }
                catch (IOException)
                {
                }
            };
        }

        public static void Ensure()
        {
        }
    }
}
