/*
 * Tests the DeployCRMflag program in two ways. Two of its private static checks are called through
 * reflection. A full run is started as a separate mono process against a throw-away folder tree,
 * and the test checks that the run leaves a flag file in the profile of each account it lists.
 * Registry values and folders created here are removed in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class DeployCRMflagTests
    {
        /// <summary>
        /// Resolved once for the class; passing true makes GetType throw when the type is missing,
        /// which fails every test in the class at type initialization.
        /// </summary>
        private static readonly Type Process = Assembly.Load("DeployCRMflag").GetType("DeployCRMflag.Process", true);

        private static object Call(string method, params object[] args)
        {
            // Finds a non-public static method by name and invokes it. An unknown name makes
            // GetMethod return null and the call throw. Exceptions raised inside the method arrive
            // wrapped in TargetInvocationException.
            return Process.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Theory]
        [InlineData("8.4", true)]
        [InlineData("8.3.9", false)]
        [InlineData("not a version", false)]
        [InlineData(null, false)]
        public void VersionFileDecidesDeploy(string firstLine, bool deploy)
        {
            // No first line: no version file.
            string file = Path.GetTempFileName();
            if (firstLine == null)
            {
                // GetTempFileName creates the file, so it is deleted to leave a path with nothing
                // behind it.
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, firstLine + Environment.NewLine + "9.9");
            }
            try
            {
                Assert.Equal(deploy, (bool)Call("IsVCVersionHigherThan84", file));
            }
            finally
            {
                // Deleting a file that no longer exists does not throw, so cleanup is the same for
                // every row.
                File.Delete(file);
            }
        }

        [Fact]
        public void UpgradeFlagBlocksDeploy()
        {
            // CreateSubKey opens the key or creates it with any missing parents; the string values
            // "0" and "1" must read as false and true.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Care"))
            {
                try
                {
                    key.SetValue("UpgradeFlag", "0");
                    Assert.False((bool)Call("IsVA8UUpgrade"));
                    key.SetValue("UpgradeFlag", "1");
                    Assert.True((bool)Call("IsVA8UUpgrade"));
                }
                finally
                {
                    // Passing false suppresses the error if the value is already gone; the key
                    // itself stays.
                    key.DeleteValue("UpgradeFlag", false);
                }
            }
        }
    
        /// <summary>
        /// The program as the README runs it: the drive of its profile paths is the first letter of
        /// ProgramFiles, "/" for an absolute path, so the run's system drive is the folder "/:".
        /// </summary>
        [Fact]
        public void DeploysFlagForEachAccountOfTheAccountFile()
        {
            // A fresh run folder under "/:" for each run, and account names made of "crm" plus the
            // first 8 of the 32 hex digits of a new GUID, so repeated runs do not collide.
            string run = "/:/crm-" + Guid.NewGuid().ToString("N");
            string[] accounts = { "crm" + Guid.NewGuid().ToString("N").Substring(0, 8), "crm" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            try
            {
                // Both product folders get a Version.txt of 8.4.0; with these files in place the
                // run must deploy, as the assertions below require.
                foreach (string product in new[] { "PELVOVAN Care", "PELVOVAN Care Recovery" })
                {
                    Directory.CreateDirectory(Path.Combine(run, "Program Files", "Sony", product));
                    File.WriteAllText(Path.Combine(run, "Program Files", "Sony", product, "Version.txt"), "8.4.0");
                }
                // A passwd-format account list (name, password placeholder, user and group ids,
                // home, shell), pointed to by the NETAPI32_ACCOUNTS variable set below.
                File.WriteAllLines(Path.Combine(run, "passwd"), new[] { accounts[0] + ":x:1001:1001::/home/a:/bin/sh", accounts[1] + ":x:1002:1002::/home/b:/bin/sh" });

                // UseShellExecute must be false for EnvironmentVariables to reach the child
                // process. The program runs under mono from the test's own output folder.
                ProcessStartInfo start = new ProcessStartInfo("mono", "DeployCRMflag.exe")
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    UseShellExecute = false
                };
                // MONO_IOMAP=all makes mono accept backslashes and ignore case in Windows-style
                // paths; ProgramFiles and ProgramData point into the run folder.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["ProgramFiles"] = Path.Combine(run, "Program Files");
                start.EnvironmentVariables["ProgramData"] = Path.Combine(run, "ProgramData");
                start.EnvironmentVariables["NETAPI32_ACCOUNTS"] = Path.Combine(run, "passwd");
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
                {
                    // The wait has no time limit, and the exit code is not examined; only the
                    // files left behind decide the test.
                    process.WaitForExit();
                }

                foreach (string account in accounts)
                {
                    // Each listed account must end up with the flag file in its local app-data
                    // package folder on the "/:" drive.
                    Assert.True(File.Exists("/:/Users/" + account + "/AppData/Local/Packages/BD9B8345.MiteVel_05bme2bjq6sag/LocalState/CRMflag.vcmdat"));
                }
            }
            finally
            {
                Directory.Delete(run, true);
                foreach (string account in accounts)
                {
                    if (Directory.Exists("/:/Users/" + account))
                        Directory.Delete("/:/Users/" + account, true);
                }
                // "/:/Users" and "/:" are removed only when empty, so anything another run still
                // holds there is left alone.
                foreach (string folder in new[] { "/:/Users", "/:" })
                {
                    if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                        Directory.Delete(folder);
                }
            }
        }
    }
}
