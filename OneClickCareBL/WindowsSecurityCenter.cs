using System;
using System.Management;
using Microsoft.Win32;
using WelbeLio.App;
using WelbeLio.Localization;

namespace OneClickCareBL
{
    /// <summary>
    /// The security and system setting items of the report, read from this machine as Windows
    /// Security Center has them: the security products it knows (WMI root\SecurityCenter2), the
    /// Windows firewall, automatic update, Internet zone and user account control settings
    /// (registry) and the restore points (WMI root\default SystemRestore). Results are
    /// CheckResultCode values: GOOD, NOTMONITORED or POOR.
    /// </summary>
    public class WindowsSecurityCenter
    {
        // The items are the security center's provider bits; the restore point is an item of its own.
        public const int FIREWALL = 1;
        public const int AUTOUPDATE = 2;
        public const int ANTIVIRUS = Constants.WSC_SECURITY_PROVIDER_ANTIVIRUS;
        public const int ANTISPYWARE = 8;
        public const int INTERNETSETTINGS = 16;
        public const int USERACCOUNTCONTROL = 32;
        public const int RESTOREPOINT = 8192;

        private const string FirewallKey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile";
        private const string AutoUpdateKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
        private const string PoliciesSystemKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string InternetZoneKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
        // AUOptions 4: download and install automatically. Zone value 1A00 (logon) 0: automatic
        // logon with the current user name and password.
        private const int AutoInstall = 4;

        private static readonly int[] Items = { FIREWALL, ANTIVIRUS, ANTISPYWARE, AUTOUPDATE, INTERNETSETTINGS, USERACCOUNTCONTROL, RESTOREPOINT };

        private readonly ILocalizationService _localize = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

        /// <summary>
        /// The item's report key (its HelpTopic).
        /// </summary>
        public string GetWSCKey(int testItem)
        {
            switch (testItem)
            {
                case FIREWALL: return SecurityItems.FIREWALL;
                case ANTIVIRUS: return SecurityItems.ANTIVIRUS;
                case ANTISPYWARE: return SecurityItems.ANTISPYWARE;
                case AUTOUPDATE: return SystemSettingsItems.WINDOWSAUTOMATICUPDATESETTINGS;
                case INTERNETSETTINGS: return SystemSettingsItems.INTERNETSECURITYSETTINGS;
                case USERACCOUNTCONTROL: return SystemSettingsItems.USERACCOUNTCONTROLSETTINGS;
                case RESTOREPOINT: return SystemSettingsItems.WINDOWSRESTOREPOINT;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The item's name as the report shows it: the localized name of its key, else the key.
        /// </summary>
        public string GetWSCName(int testItem)
        {
            string key = GetWSCKey(testItem);
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            string name = _localize == null ? null : _localize.GetLocalizedResource<string>(OneClickCareBL.CURRENT_BLNAME, key);
            return string.IsNullOrEmpty(name) ? key : name;
        }

        public int GetWSCTestItem(string taskName)
        {
            foreach (int item in Items)
            {
                if (string.Equals(GetWSCName(item), taskName, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return 0;
        }

        public int GetWSCTestItemByHelptopic(string helpTopic)
        {
            foreach (int item in Items)
            {
                if (string.Equals(GetWSCKey(item), helpTopic, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks the item: its name, the description of its state, and the program (with its
        /// arguments) that lets the user change it.
        /// </summary>
        public int GetWSCForNormal(int testItem, ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            testName = GetWSCName(testItem);
            testArg = string.Empty;
            int result;
            switch (testItem)
            {
                case FIREWALL:
                    result = ProductState("FirewallProduct") == CheckResultCode.GOOD || RegistryDword(FirewallKey, "EnableFirewall") == 1 ? CheckResultCode.GOOD : CheckResultCode.POOR;
                    testCommand = "firewall.cpl";
                    break;
                case ANTIVIRUS:
                    result = ProductState("AntiVirusProduct");
                    testCommand = "wscui.cpl";
                    break;
                case ANTISPYWARE:
                    result = ProductState("AntiSpywareProduct");
                    testCommand = "wscui.cpl";
                    break;
                case AUTOUPDATE:
                    result = RegistryDword(AutoUpdateKey, "AUOptions") == AutoInstall ? CheckResultCode.GOOD : CheckResultCode.POOR;
                    testCommand = "control.exe";
                    testArg = "/name Microsoft.WindowsUpdate";
                    break;
                case INTERNETSETTINGS:
                    int logon = RegistryDword(InternetZoneKey, "1A00");
                    // An absent value (-1) is the zone's default: no automatic logon to the Internet.
                    result = logon == 0 ? CheckResultCode.POOR : CheckResultCode.GOOD;
                    testCommand = "inetcpl.cpl";
                    break;
                case USERACCOUNTCONTROL:
                    result = new WelbeLio.UserAccessControl.UserAccessControl().IsUACDisabled() ? CheckResultCode.POOR : CheckResultCode.GOOD;
                    testCommand = "UserAccountControlSettings.exe";
                    break;
                case RESTOREPOINT:
                    result = HasInstances("root\\default", "SystemRestore") ? CheckResultCode.GOOD : CheckResultCode.NOTMONITORED;
                    testCommand = "rstrui.exe";
                    break;
                default:
                    testCommand = string.Empty;
                    testDescription = string.Empty;
                    return CheckResultCode.NOTMONITORED;
            }
            testDescription = GetDescription(testItem, result);
            return result;
        }

        /// <summary>
        /// Fixes the item where a setting can be set back (firewall, automatic update, user
        /// account control), then checks it again and answers the new result.
        /// </summary>
        public int FixAIssue(int testItem, ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            switch (testItem)
            {
                case FIREWALL:
                    SetRegistryDword(FirewallKey, "EnableFirewall", 1);
                    break;
                case AUTOUPDATE:
                    SetRegistryDword(AutoUpdateKey, "AUOptions", AutoInstall);
                    break;
                case USERACCOUNTCONTROL:
                    SetRegistryDword(PoliciesSystemKey, "EnableLUA", 1);
                    break;
            }
            return GetWSCForNormal(testItem, ref testName, ref testDescription, ref testCommand, ref testArg);
        }

        /// <summary>
        /// The description of the item's state: the localized text of its key and result.
        /// </summary>
        private string GetDescription(int testItem, int result)
        {
            string key = GetWSCKey(testItem) + "_" + result;
            string text = _localize == null ? null : _localize.GetLocalizedResource<string>(OneClickCareBL.CURRENT_BLNAME, key);
            return text ?? string.Empty;
        }

        /// <summary>
        /// The best state of the security center's products of a class: GOOD when one is on and up
        /// to date (productState bit 0x1000 on, 0x10 off), POOR when none is, or none is known.
        /// </summary>
        private static int ProductState(string wmiClass)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(new ManagementScope("root\\SecurityCenter2"), new ObjectQuery("SELECT * FROM " + wmiClass)))
                {
                    foreach (ManagementBaseObject product in searcher.Get())
                    {
                        uint state = System.Convert.ToUInt32(product["productState"]);
                        if ((state & 0x1000) != 0 && (state & 0x10) == 0)
                        {
                            return CheckResultCode.GOOD;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return CheckResultCode.POOR;
        }

        private static bool HasInstances(string scope, string wmiClass)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery("SELECT * FROM " + wmiClass)))
                {
                    return searcher.Get().Count > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static int RegistryDword(string key, string name)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                object value = regKey == null ? null : regKey.GetValue(name);
                return value is int ? (int)value : -1;
            }
        }

        private static void SetRegistryDword(string key, string name, int value)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
            {
                regKey.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
