/*
 * Runs ChangeConfigSetting.exe as a separate mono process against files the test prepares, then
 * checks what each command-line switch leaves behind. Each instance builds its own temporary root,
 * holding a program folder and a windir with schtasks.exe and a task store. The data folder lives
 * under the shared ProgramData and is emptied in Dispose; the Framework collection keeps xUnit
 * from running these tests in parallel. A test first writes its inputs (encrypted features files,
 * reports, tasks), then calls Run with one switch, then reads the results through Decrypt,
 * Attribute, Snapshot or the task store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// ChangeConfigSetting.exe run as the installer runs it, from a program folder of the test's
    /// own (with its langregion), on ProgramData and on a task store run by the schtasks and
    /// TaskScheduler stand-ins. Its paths are joined with '\', so under Mono it runs with
    /// MONO_IOMAP=all, which the test host itself does not have.
    /// </summary>
    [Collection("Framework")]
    public class ChangeConfigSettingTests : IDisposable
    {
        /// <summary>
        /// Plain features XML for each language folder: Metrics off, MetricsImprovement on, and the
        /// update plug-in on with its Auto and Notify options both true, so each switch's effect
        /// shows as a flipped value.
        /// </summary>
        private const string Features = "<Features><Plugin Name=\"Metrics\" Enabled=\"false\" /><Plugin Name=\"MetricsImprovement\" Enabled=\"true\" />"
            + "<Plugin Name=\"MiteVelUpdate\" Enabled=\"true\"><ConfigOptions><Option Name=\"Auto\" Value=\"true\" /><Option Name=\"Notify\" Value=\"true\" /></ConfigOptions></Plugin></Features>";

        /// <summary>
        /// A GUID-named folder per instance, so the program and windir copies of different runs
        /// never collide; Dispose removes it whole.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ccs-" + Guid.NewGuid().ToString("N"));
        private readonly string _program;
        private readonly string _langRegion;
        private readonly string _dataFolder;
        private readonly string _windir;
        private readonly string _taskStore;

        public ChangeConfigSettingTests()
        {
            TestEnvironment.Ensure();
            // This folder is under the shared ProgramData rather than _root, so anything written
            // here outlives the instance unless Dispose removes it.
            _dataFolder = Path.Combine(TestEnvironment.ProgramData, "Sony Corporation", "PELVOVAN Care");
            Directory.CreateDirectory(Path.Combine(_dataFolder, "report"));
            _program = Path.Combine(_root, "program");
            _langRegion = Path.Combine(_program, "langregion");
            _windir = Path.Combine(_root, "windir");
            Directory.CreateDirectory(_program);
            // The program, its config and the native task scheduler library are copied side by
            // side, so the process started in this working directory finds them together.
            foreach (string file in new[] { "ChangeConfigSetting.exe", "ChangeConfigSetting.exe.config", "libTaskScheduler.so" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_program, file));
            }
            Directory.CreateDirectory(Path.Combine(_windir, "System32"));
            // Run points windir at _windir, so a lookup of System32\schtasks.exe under windir
            // lands on this copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schtasks.exe"), Path.Combine(_windir, "System32", "schtasks.exe"));
            // Three tasks as path|state lines with no next run time. The two VKSvc tasks differ in
            // state (Running, Ready), so /disable is checked against both, and VCOneClick must
            // stay as it is.
            _taskStore = Path.Combine(_windir, "tasks.txt");
            File.WriteAllLines(_taskStore, new[]
            {
                "\\Sony Corporation\\PELVOVAN Care\\VKSvcMonitor|Running",
                "\\Sony Corporation\\PELVOVAN Care\\VKSvcCollect|Ready",
                "\\Sony Corporation\\PELVOVAN Care\\VCOneClick|Ready"
            });
        }

        /// <summary>
        /// The temp root goes whole, but only what tests write is removed from the shared data
        /// folder. File.Delete does not throw when Message.xml or features.xml was never created.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_root, true);
            Directory.Delete(Path.Combine(_dataFolder, "report"), true);
            File.Delete(Path.Combine(_dataFolder, "Message.xml"));
            File.Delete(Path.Combine(_dataFolder, "features.xml"));
        }

        private void Run(string option, string locale = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ChangeConfigSetting.exe " + option)
            {
                WorkingDirectory = _program,
                UseShellExecute = false
            };
            // MONO_PATH lets the child resolve assemblies from the test's bin folder, which are
            // not copied into _program.
            start.EnvironmentVariables["MONO_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["windir"] = _windir;
            // The schtasks program reads and rewrites the file named by this variable, so every
            // task change lands in _taskStore.
            start.EnvironmentVariables["TASK_STORE"] = _taskStore;
            if (locale != null)
            {
                // LC_ALL sets the child's locale, which the /vudisable tests use to choose the
                // machine's region; without it the child inherits the test host's locale.
                start.EnvironmentVariables["LC_ALL"] = locale;
            }
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                // Every switch, /unknown included, must exit with 0, so results are judged only by
                // the files.
                Assert.Equal(0, process.ExitCode);
            }
        }

        private string WriteFeatures(string folder)
        {
            // For example, Path.Combine("US", "en-US") gives
            // _program/langregion/US/en-US/features.xml.
            string path = Path.Combine(_langRegion, folder, "features.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Features);
            // The file is encrypted in place, and the returned path lets a test decrypt the
            // program's result later.
            Aes.EncryptFile(path, path);
            return path;
        }

        private static XmlDocument Decrypt(string path)
        {
            // Loading the raw file as XML must fail, which shows the program left it encrypted
            // instead of writing plain XML.
            Assert.Throws<XmlException>(() => new XmlDocument().Load(path));
            MemoryStream stream = new MemoryStream();
            Aes.DecryptFile(path, ref stream);
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            return doc;
        }

        private static string Attribute(XmlDocument doc, string xpath)
        {
            // SelectSingleNode returns null for an absent node, so a missing attribute fails the
            // test with a NullReferenceException rather than an assertion.
            return doc.SelectSingleNode(xpath).Value;
        }

        private string[] Snapshot()
        {
            // Each file becomes path:base64-of-its-bytes, the task lines are added, and everything
            // is sorted, so two snapshots are equal only when names, contents and task states all
            // match, whatever the enumeration order. Directory.GetFiles throws when langregion is
            // missing, so the caller must have written a features file first.
            return Directory.GetFiles(_dataFolder, "*", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(_langRegion, "*", SearchOption.AllDirectories))
                .Select(f => f + ":" + Convert.ToBase64String(File.ReadAllBytes(f)))
                .Concat(File.ReadAllLines(_taskStore)).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void MetricsEnablesMetricsAndDisablesImprovementInEveryFeaturesFile()
        {
            // There is one file per region and culture, so the switch must rewrite every features
            // file, not only the first one found.
            string[] files = { WriteFeatures(Path.Combine("US", "en-US")), WriteFeatures(Path.Combine("EU", "de-DE")) };

            Run("/METRICS");

            foreach (string file in files)
            {
                XmlDocument doc = Decrypt(file);
                // Metrics turns on and MetricsImprovement off, while the update plug-in and its
                // Auto option keep their true values.
                Assert.Equal("true", Attribute(doc, "//Plugin[@Name='Metrics']/@Enabled"));
                Assert.Equal("false", Attribute(doc, "//Plugin[@Name='MetricsImprovement']/@Enabled"));
                Assert.Equal("true", Attribute(doc, "//Plugin[@Name='MiteVelUpdate']/@Enabled"));
                Assert.Equal("true", Attribute(doc, "//Option[@Name='Auto']/@Value"));
            }
        }

        [Fact]
        public void DisableVaioUpdateTurnsOffTheFirstUpdateOption()
        {
            string file = WriteFeatures(Path.Combine("JP", "ja-JP"));

            Run("/disablevaioupdate");

            XmlDocument doc = Decrypt(file);
            // Only the Auto option turns false; Notify and the Metrics plug-in keep the values
            // they were written with.
            Assert.Equal("false", Attribute(doc, "//Option[@Name='Auto']/@Value"));
            Assert.Equal("true", Attribute(doc, "//Option[@Name='Notify']/@Value"));
            Assert.Equal("false", Attribute(doc, "//Plugin[@Name='Metrics']/@Enabled"));
        }

        [Fact]
        public void VuDisableReplacesTheProgramDataCopyWithTheFileOfTheMachinesRegion()
        {
            // Both a Default/en-US file and an EU/de-DE file exist; with LC_ALL de_DE.UTF-8 the EU
            // one must win, and "old" shows whether anything was replaced.
            WriteFeatures(Path.Combine("Default", "en-US"));
            string langFile = WriteFeatures(Path.Combine("EU", "de-DE"));
            File.WriteAllText(Path.Combine(_dataFolder, "features.xml"), "old");

            Run("/vudisable", "de_DE.UTF-8");

            // Byte equality shows the file is copied as it is, still encrypted, rather than
            // decrypted and rewritten.
            Assert.Equal(File.ReadAllBytes(langFile), File.ReadAllBytes(Path.Combine(_dataFolder, "features.xml")));
        }

        [Fact]
        public void VuDisableKeepsTheProgramDataCopyWhenNoLanguageFolderHasOne()
        {
            // No langregion folder is created in this test, so there is nothing to copy from.
            File.WriteAllText(Path.Combine(_dataFolder, "features.xml"), "old");

            Run("/vudisable", "de_DE.UTF-8");

            Assert.Equal("old", File.ReadAllText(Path.Combine(_dataFolder, "features.xml")));
        }

        [Fact]
        public void SecurityEncryptsPlainReportsAndMessageOnce()
        {
            // Four inputs: a plain numbered report, a numbered report encrypted in advance, a
            // plain file with another name, and a plain Message.xml.
            string report = Path.Combine(_dataFolder, "report", "Report00001.xml");
            string encrypted = Path.Combine(_dataFolder, "report", "Report00002.xml");
            string other = Path.Combine(_dataFolder, "report", "Other.xml");
            File.WriteAllText(report, "<Report Id=\"1\" />");
            File.WriteAllText(encrypted, "<Report Id=\"2\" />");
            Aes.EncryptFile(encrypted, encrypted);
            byte[] encryptedBefore = File.ReadAllBytes(encrypted);
            File.WriteAllText(other, "<Report Id=\"3\" />");
            File.WriteAllText(Path.Combine(_dataFolder, "Message.xml"), "<Messages />");

            Run("/security");

            string text = null;
            Aes.DecryptFileToString(report, ref text);
            Assert.Equal("<Report Id=\"1\" />", text);
            Aes.DecryptFileToString(Path.Combine(_dataFolder, "Message.xml"), ref text);
            Assert.Equal("<Messages />", text);
            // The bytes are the same as before the run, so an already encrypted report is not
            // encrypted a second time.
            Assert.Equal(encryptedBefore, File.ReadAllBytes(encrypted));
            // Other.xml stays plain text, so not every file in the report folder is encrypted.
            Assert.Equal("<Report Id=\"3\" />", File.ReadAllText(other));
        }

        [Fact]
        public void DisableEndsAndDisablesTheVKSvcTasks()
        {
            Run("/disable");

            // Both VKSvc tasks end Disabled, whether they started Running or Ready, and VCOneClick
            // keeps Ready. The schtasks program rewrites each line where it stands, so line order
            // is kept.
            Assert.Equal(new[]
            {
                "\\Sony Corporation\\PELVOVAN Care\\VKSvcMonitor|Disabled",
                "\\Sony Corporation\\PELVOVAN Care\\VKSvcCollect|Disabled",
                "\\Sony Corporation\\PELVOVAN Care\\VCOneClick|Ready"
            }, File.ReadAllLines(_taskStore));
        }

        [Fact]
        public void DeleteRemovesTheVKSvcTasks()
        {
            Run("/delete");

            // Only VCOneClick remains. The schtasks program deletes only when /F is passed, so an
            // empty result for the VKSvc tasks also shows that the switch passes it.
            Assert.Equal(new[] { "\\Sony Corporation\\PELVOVAN Care\\VCOneClick|Ready" }, File.ReadAllLines(_taskStore));
        }

        [Fact]
        public void UnknownSwitchChangesNothing()
        {
            WriteFeatures(Path.Combine("US", "en-US"));
            File.WriteAllText(Path.Combine(_dataFolder, "report", "Report00001.xml"), "<Report />");
            File.WriteAllText(Path.Combine(_dataFolder, "features.xml"), "old");
            // The snapshot is taken after all inputs are written, so any change made by the run,
            // including a task state, breaks equality.
            string[] before = Snapshot();

            Run("/unknown");

            Assert.Equal(before, Snapshot());
        }
    }
}
