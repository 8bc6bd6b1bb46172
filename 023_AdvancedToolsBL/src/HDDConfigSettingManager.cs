using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Xml;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;

namespace AdvancedToolsBL
{
    /// <summary>
    /// The disk test's settings, in &lt;data folder&gt;Config\HDDDiagSetting.config
    /// (&lt;HDDDiagSetting RequiredFreeSpaceMB="100"/&gt;): the free space the test needs for its
    /// work and report files. OnConfigChanged is raised when the file changes.
    /// </summary>
    [Export(typeof(IHDDConfigSettingManager))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HDDConfigSettingManager : IHDDConfigSettingManager
    {
        public const long DefaultRequiredFreeSpaceMB = 100;

        private const string ConfigFileName = "HDDDiagSetting.config";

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
        /// The free space the disk test needs, in MB; the default when the file does not say.
        /// </summary>
        public long RequiredFreeSpaceMB
        {
            get
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(ConfigFilePath);
                    return long.Parse(document.DocumentElement.GetAttribute("RequiredFreeSpaceMB"), CultureInfo.InvariantCulture);
                }
                catch (System.Exception)
                {
                    return DefaultRequiredFreeSpaceMB;
                }
            }
        }

        /// <summary>
        /// Raised on the host's UI thread where there is one, as the page rebuilds its bound lists
        /// on it; the file watcher's own thread may not change them.
        /// </summary>
        private void RaiseConfigChanged()
        {
            System.Action raise = () =>
            {
                EventHandler changed = this.OnConfigChanged;
                if (changed != null)
                {
                    changed();
                }
            };
            if (AppCore.UIDispatcher != null)
            {
                AppCore.UIDispatcher.BeginInvoke(raise);
            }
            else
            {
                raise();
            }
        }
    }
}
