/*
 * Checks what the build puts in its program folder. The shipped features.xml is decrypted to get
 * the enabled plug-in names, and two tests build on that list. One starts the background host
 * under mono on a data folder it has not used before, then polls the host's log until every
 * plug-in with a BL assembly reports loaded. The other checks the signature of each enabled
 * plug-in's BL and PL assemblies. A third test writes a plain, unencrypted features.xml and
 * expects no plug-ins from it and no decrypt path for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Utilities;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// What the build ships in the program folder (bin/): the encrypted features.xml and the signed
    /// plug-ins it enables; and a data file that is not encrypted.
    /// </summary>
    [Collection("Framework")]
    public class ShippedDataTests
    {
        public ShippedDataTests()
        {
            // Ensure is empty: calling it forces TestEnvironment's static constructor to run, so
            // ProgramData and MONO_REGISTRY_PATH point at the run's folders before any product
            // code runs.
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// The plug-ins the shipped features.xml enables.
        /// </summary>
        private static string[] ShippedPlugins()
        {
            // DecryptFile fills the stream passed by ref, and the assertion stops the test when
            // decryption fails.
            MemoryStream plain = new MemoryStream();
            Assert.True(Aes.DecryptFile(Path.Combine(MonitoringHostFixture.ProductBin, "langregion", "Default", "en-US", "features.xml"), ref plain));
            // A Plugin element counts only if its Enabled attribute is exactly "true", compared
            // case-sensitively; an element without the attribute casts to null and is left out.
            return XDocument.Load(plain).Root.Elements("Plugin").Where(p => (string)p.Attribute("Enabled") == "true").Select(p => (string)p.Attribute("Name")).ToArray();
        }

        /// <summary>
        /// For "Solve" this looks for SolveBL.dll and SolvePL.dll in the product bin and returns
        /// only those that exist, so the result has zero, one or two paths.
        /// </summary>
        private static string[] PluginAssemblies(string name)
        {
            return new[] { name + "BL.dll", name + "PL.dll" }.Select(f => Path.Combine(MonitoringHostFixture.ProductBin, f)).Where(File.Exists).ToArray();
        }

        [Fact]
        public void HostOnAFreshDataFolderLoadsThePluginsTheShippedFeaturesEnable()
        {
            // The pages (PL) are WPF, which Mono cannot load: each plug-in with a business side (BL) must load.
            string[] plugins = ShippedPlugins().Where(name => File.Exists(Path.Combine(MonitoringHostFixture.ProductBin, name + "BL.dll"))).ToArray();
            // The list must not be empty: Loaded on an empty array returns true, so the host test
            // would pass without loading anything.
            Assert.Contains("Solve", plugins);
            // ReadLog copes with this folder not existing until the host creates it.
            string programData = Path.Combine(TestEnvironment.ProgramData, "fresh");
            ProcessStartInfo start = new ProcessStartInfo("mono", "VCBackground.exe")
            {
                WorkingDirectory = MonitoringHostFixture.ProductBin,
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // This overrides the ProgramData value that the child would otherwise inherit from the
            // test process.
            start.EnvironmentVariables["ProgramData"] = programData;
            // The variable is declared outside the wait so that the last read is still there for
            // the final assertion's message after the host is killed.
            string log = string.Empty;
            using (Process host = Process.Start(start))
            {
                try
                {
                    // SpinUntil rereads the whole log on each poll and gives up after 30000 ms;
                    // its result is ignored, and the final assertion decides instead.
                    SpinWait.SpinUntil(() => Loaded(log = ReadLog(programData, "VCBackground.log"), plugins), 30000);
                }
                finally
                {
                    // The host is killed even after a timeout or exception, and WaitForExit makes
                    // sure it is gone before the next test starts.
                    host.Kill();
                    host.WaitForExit();
                }
            }
            Assert.True(Loaded(log, plugins), log);
        }

        [Fact]
        public void TraysSignatureCheckPassesOnTheShippedPlugins()
        {
            string[] assemblies = ShippedPlugins().SelectMany(PluginAssemblies).ToArray();
            // Assert.All passes on an empty sequence, so this guard keeps the signature test from
            // passing with no assemblies to check.
            Assert.NotEmpty(assemblies);
            Assert.All(assemblies, path => Assert.True(ExtractHelper.VerifyDigitalSignature(path), path));
        }

        [Fact]
        public void PlainDataFileIsNeitherAPluginListNorDecrypted()
        {
            string features = Path.Combine(new LocalizationSupport().GetLangPath(), "features.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(features));
            // UTF8Encoding(false) writes the file without a byte order mark.
            File.WriteAllText(features, "<Features><Plugin Name=\"Solve\" Enabled=\"true\"/></Features>\n", new UTF8Encoding(false));

            FeaturesLoader loader = new FeaturesLoader(null);
            loader.PopulatePlugins();
            // The file enables Solve, yet the loader must return nothing because the file is not
            // encrypted.
            Assert.Empty(loader.Plugins);
            Assert.Equal(string.Empty, new FileSecurityManager().GetDecryptFilePath(features));
        }

        private static bool Loaded(string log, string[] plugins)
        {
            // For example, with ["Solve"] the log must contain "Plugin Solve loaded from".
            return plugins.All(name => log.Contains("Plugin " + name + " loaded from"));
        }

        private static string ReadLog(string programData, string name)
        {
            // The search is recursive and takes the first match; the result is null when the
            // folder is missing or holds no log.
            string path = Directory.Exists(programData) ? Directory.GetFiles(programData, name, SearchOption.AllDirectories).FirstOrDefault() : null;
            if (path == null)
            {
                return string.Empty;
            }
            // Sharing ReadWrite and Delete lets the file open while the running host still holds
            // it open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
