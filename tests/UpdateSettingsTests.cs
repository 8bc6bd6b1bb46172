using System;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using SolveAPI;
using SolvePL.Model;
using WelbeLio.Localization;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class UpdateSettingsTests
    {
        public UpdateSettingsTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// The update settings page's manager on the data folder's UpdateSetting.config: the
        /// shipped defaults on first use, Save kept for the next read, Cancel back to what was
        /// saved, Restore the defaults without saving them.
        /// </summary>
        [Fact]
        public void UpdateSettingsSaveCancelAndRestore()
        {
            string file = VCPathManager.VCProgramDataPath + "Config\\UpdateSetting.config";
            File.Delete(file);
            // The shipped defaults, in the language folder this test host reads.
            string language = new LocalizationSupport().GetLangPath() + "\\Config\\";
            Directory.CreateDirectory(language);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "langregion", "Default", "en-US", "Config", "UpdateSetting.config"), language + "UpdateSetting.config", true);
            SelfHealConfigSettingManager manager = new SelfHealConfigSettingManager();
            SelfHealConfigSettings settings = manager.GetConfigSetting();
            Assert.True(File.Exists(file));
            Assert.True(settings.AutoInstallUpdates && settings.EnableSelfUpdate && !settings.AutoInstallOnlyCriticalUpdates);

            // Only critical updates stays on when read back, though assigning AutoInstallUpdates clears it.
            settings.AutoInstallOnlyCriticalUpdates = true;
            settings.EnableSelfUpdate = false;
            manager.SaveConfigSetting(settings);
            SelfHealConfigSettings saved = new SelfHealConfigSettingManager().GetConfigSetting();
            Assert.True(saved.Equals(settings));

            saved.AutoInstallUpdates = false;
            Assert.True(manager.Cancel().Equals(settings));

            SelfHealConfigSettings defaults = manager.RestoreConfigSetting();
            Assert.True(defaults.AutoInstallUpdates && defaults.EnableSelfUpdate && !defaults.AutoInstallOnlyCriticalUpdates);
            Assert.True(manager.GetConfigSetting().Equals(settings));
        }
    }
}
