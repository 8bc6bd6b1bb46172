using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class DeployCRMflagTests
    {
        private static readonly Type Process = Assembly.Load("DeployCRMflag").GetType("DeployCRMflag.Process", true);

        private static object Call(string method, params object[] args)
        {
            return Process.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Theory]
        [InlineData("8.4", true)]
        [InlineData("8.3.9", false)]
        [InlineData("not a version", false)]
        public void VersionFileDecidesDeploy(string firstLine, bool deploy)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, firstLine + Environment.NewLine + "9.9");
            try
            {
                Assert.Equal(deploy, (bool)Call("IsVCVersionHigherThan84", file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingVersionFileRefusesDeploy()
        {
            Assert.False((bool)Call("IsVCVersionHigherThan84", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")));
        }

        [Fact]
        public void UpgradeFlagBlocksDeploy()
        {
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
                    key.DeleteValue("UpgradeFlag", false);
                }
            }
        }
    }
}
