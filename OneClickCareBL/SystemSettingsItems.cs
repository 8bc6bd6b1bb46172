/*
 * Defines string identifiers for system-settings items as public constants, keeping each spelling
 * in one place.
 */
namespace OneClickCareBL
{
    public class SystemSettingsItems
    {
        public const string INTERNETCONNECTIVITY = "InternetConnectivity";
        public const string INTERNETSECURITYSETTINGS = "InternetSecuritySettings";
        /// <summary>
        /// This value and the next end in lowercase "settings", so a case-sensitive match must use
        /// that exact spelling.
        /// </summary>
        public const string WINDOWSAUTOMATICUPDATESETTINGS = "WindowsAutomaticUpdatesettings";
        public const string USERACCOUNTCONTROLSETTINGS = "UserAccountControlsettings";
        public const string WINDOWSRESTOREPOINT = "WindowsRestorePoint";
        public const string DEVICEMANAGER = "DeviceManager";
        /// <summary>
        /// The constant name and its value differ: BACKUPFILES holds "WindowsBackup".
        /// </summary>
        public const string BACKUPFILES = "WindowsBackup";
        public const string CREATERECOVERMEDIA = "CreateRecoveryDiscs";
    }
}
