using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL
{
    /// <summary>
    /// The disk test's settings, in &lt;data folder&gt;Config\HDDSetting.config, where the tray
    /// writes them (&lt;Settings&gt;&lt;HDDSetting&gt;&lt;EnableAdvance value="true"/&gt;): whether the
    /// advanced disk tests are offered. OnConfigChanged is raised when the file changes.
    /// </summary>
    [Export(typeof(IHDDConfigSettingManager))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HDDConfigSettingManager : IHDDConfigSettingManager
    {
        /// <summary>
        /// The free space the disk test needs for its work and report files, in MB.
        /// </summary>
        public const ulong RequiredFreeSpaceMB = 100;

        private const string ConfigFileName = "HDDSetting.config";

        private readonly FileSystemWatcher watcher;

        public HDDConfigSettingManager()
        {
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (Directory.Exists(folder))
            {
                this.watcher = new FileSystemWatcher(folder, ConfigFileName);
                this.watcher.Changed += (sender, e) => this.RaiseConfigChanged();
                this.watcher.Created += (sender, e) => this.RaiseConfigChanged();
                this.watcher.EnableRaisingEvents = true;
            }
        }

        public event EventHandler OnConfigChanged;

        public static string ConfigFilePath
        {
            get { return VCPathManager.VCProgramDataPath + "Config\\" + ConfigFileName; }
        }

        /// <summary>
        /// Whether the advanced disk tests are offered; false, the template's default, when the
        /// file does not say.
        /// </summary>
        public bool EnableAdvance
        {
            get
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(ConfigFilePath);
                    return bool.Parse(((XmlElement)document.SelectSingleNode("/Settings/HDDSetting/EnableAdvance")).GetAttribute("value"));
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Raised on the host's UI thread where there is one, as the page rebuilds its bound lists
        /// on it; the file watcher's own thread may not change them.
        /// </summary>
        private void RaiseConfigChanged()
        {
            HardwareDiagnostic.Raise(() => this.OnConfigChanged, changed => changed());
        }
    }
}
