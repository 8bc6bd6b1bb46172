using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using MiteVel.Utilities.VCUtilities;

namespace OneClickCareBL
{
    /// <summary>
    /// The tune-up tools the user chose (ZalsaLiaTypes flags), kept as SystemTuneupOptions in the
    /// data folder's Config\SystemTuneupSetting.config, where the tray writes the installer's
    /// choice; all of them until a choice is saved.
    /// </summary>
    [Export(typeof(TuneupConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TuneupConfigSettingManager
    {
        private const string CONFIGURATION_FILE_NAME = "Config\\SystemTuneupSetting.config";

        public int GetSystemTuneupOptions()
        {
            string config = VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;
            if (File.Exists(config))
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(config);
                    XmlNode settings = document.DocumentElement == null ? null : document.DocumentElement.FirstChild;
                    XmlElement setting = settings == null ? null : settings["SystemTuneupOptions"];
                    int options;
                    if (setting != null && int.TryParse(setting.GetAttribute("value"), out options))
                    {
                        return options;
                    }
                }
                catch (XmlException)
                {
                }
            }
            return (int)(ZalsaLia.ZalsaLiaTypes.RecycleBinClean | ZalsaLia.ZalsaLiaTypes.DiskDefrag | ZalsaLia.ZalsaLiaTypes.RP | ZalsaLia.ZalsaLiaTypes.DD | ZalsaLia.ZalsaLiaTypes.DC);
        }
    }
}
