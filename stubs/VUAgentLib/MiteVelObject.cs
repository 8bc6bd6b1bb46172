// Stand-in for the update agent's COM type library (VUAgentLib), which is not here: the update
// agent is another program. It keeps the update settings it is given, one "Tag=value" line each,
// in the file the VUAGENT_SETTINGS_FILE variable names (VUAgentSettings.txt in the temp folder
// when it is unset), so a run can read what the tray sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VUAgentLib
{
    public enum UpdateSettingTag
    {
        NotifyNewInfoAtRegularIntervals,
        NotifyOnlyHighPriorityInformation,
        AutoInstallUpdates,
        AutoInstallOnlyCriticalUpdates,
        EnableSelfUpdate
    }

    public class MiteVelObject
    {
        public static string SettingsFile
        {
            get
            {
                return Environment.GetEnvironmentVariable("VUAGENT_SETTINGS_FILE") ?? Path.Combine(Path.GetTempPath(), "VUAgentSettings.txt");
            }
        }

        /// <summary>
        /// The "Tag=value" lines of the settings file (none when it is missing); of a tag given twice
        /// the last line counts.
        /// </summary>
        public static Dictionary<string, string> ReadSettings()
        {
            return File.Exists(SettingsFile)
                ? File.ReadAllLines(SettingsFile).Select(l => l.Split('=')).Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1])
                : new Dictionary<string, string>();
        }

        public void SetUpdateSetting(UpdateSettingTag tag, bool value)
        {
            Dictionary<string, string> settings = ReadSettings();
            settings[tag.ToString()] = value.ToString();
            File.WriteAllLines(SettingsFile, settings.Select(p => p.Key + "=" + p.Value));
        }
    }
}
