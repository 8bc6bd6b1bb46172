using System;
using System.IO;

namespace Client.Tests
{
    /// <summary>
    /// Points the product's ProgramData folder at a folder of this test run, once for all tests.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(ProgramData);
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
        }

        public static void Ensure()
        {
        }
    }
}
