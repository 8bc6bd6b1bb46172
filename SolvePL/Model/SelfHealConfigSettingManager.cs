using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using SolveAPI;
using WelbeLio.Localization;

namespace SolvePL.Model
{
    /// <summary>
    /// The update settings in the data folder's Config\UpdateSetting.config, the file the tray
    /// migrates the registry options into and hands to the update agent. The language folder's
    /// copy holds the defaults: it becomes the user's file on first use and is what Restore reads.
    /// </summary>
    [Export(typeof(ISelfHealConfigSettingManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class SelfHealConfigSettingManager : ISelfHealConfigSettingManager
    {
        private const string CONFIGURATION_FOLDER = "Config";
        private const string CONFIGURATION_FILE_NAME = "Config\\UpdateSetting.config";
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";
        private const string MITEVEL_UPDATES = "MiteVelUpdates";
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";
        private const string VAULE = "value";

        private readonly string _configFile = Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FILE_NAME);

        private static string DefaultConfigFile
        {
            get { return Path.Combine(new LocalizationSupport().GetLangPath(), CONFIGURATION_FILE_NAME); }
        }

        /// <summary>
        /// The saved settings; the defaults are first copied in when there are none yet.
        /// </summary>
        public SelfHealConfigSettings GetConfigSetting()
        {
            if (!File.Exists(_configFile) && File.Exists(DefaultConfigFile))
            {
                Directory.CreateDirectory(Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FOLDER));
                File.Copy(DefaultConfigFile, _configFile);
            }
            return ReadSettings(_configFile);
        }

        public void SaveConfigSetting(SelfHealConfigSettings configSettings)
        {
            GetConfigSetting();
            XmlDocument document = new XmlDocument { XmlResolver = null };
            if (File.Exists(_configFile))
            {
                document.Load(_configFile);
            }
            else
            {
                document.LoadXml("<Settings><UpdateSetting /></Settings>");
            }
            SetValue(document, AUTO_INSTALL_UPDATES, configSettings.AutoInstallUpdates);
            SetValue(document, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, configSettings.AutoInstallOnlyCriticalUpdates);
            SetValue(document, MITEVEL_UPDATES, configSettings.MiteVelUpdates);
            SetValue(document, ENABLE_SELF_UPDATE, configSettings.EnableSelfUpdate);
            Directory.CreateDirectory(Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FOLDER));
            document.Save(_configFile);
        }

        /// <summary>
        /// The default settings, for the page to show; nothing is saved until SaveConfigSetting.
        /// </summary>
        public SelfHealConfigSettings RestoreConfigSetting()
        {
            return ReadSettings(DefaultConfigFile);
        }

        /// <summary>
        /// The saved settings again, dropping what the page changed.
        /// </summary>
        public SelfHealConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        /// <summary>
        /// Reads the four settings; what the file lacks keeps the tray's defaults (automatic
        /// installation and self-update on, critical-only off). AutoInstallUpdates is assigned
        /// first, since assigning it clears AutoInstallOnlyCriticalUpdates.
        /// </summary>
        private static SelfHealConfigSettings ReadSettings(string configFile)
        {
            Dictionary<string, bool> values = new Dictionary<string, bool>
            {
                { AUTO_INSTALL_UPDATES, true },
                { AUTO_INSTALL_ONLY_CRITICAL_UPDATES, false },
                { MITEVEL_UPDATES, true },
                { ENABLE_SELF_UPDATE, true }
            };
            if (File.Exists(configFile))
            {
                using (XmlReader reader = XmlReader.Create(configFile))
                {
                    while (reader.Read())
                    {
                        bool value;
                        if (reader.NodeType == XmlNodeType.Element && values.ContainsKey(reader.Name) && bool.TryParse(reader[VAULE], out value))
                        {
                            values[reader.Name] = value;
                        }
                    }
                }
            }
            SelfHealConfigSettings settings = new SelfHealConfigSettings();
            settings.AutoInstallUpdates = values[AUTO_INSTALL_UPDATES];
            settings.AutoInstallOnlyCriticalUpdates = values[AUTO_INSTALL_ONLY_CRITICAL_UPDATES];
            settings.MiteVelUpdates = values[MITEVEL_UPDATES];
            settings.EnableSelfUpdate = values[ENABLE_SELF_UPDATE];
            return settings;
        }

        /// <summary>
        /// Sets the value of the setting's element under the settings section, adding it when missing.
        /// </summary>
        private static void SetValue(XmlDocument document, string name, bool value)
        {
            XmlElement section = (XmlElement)document.DocumentElement.FirstChild;
            XmlElement element = section.SelectSingleNode(name) as XmlElement;
            if (element == null)
            {
                element = document.CreateElement(name);
                section.AppendChild(element);
            }
            element.SetAttribute(VAULE, value ? "true" : "false");
        }
    }
}
