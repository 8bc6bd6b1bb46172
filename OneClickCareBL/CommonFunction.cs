using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;
using WelbeLio.App;
using WelbeLio.UserAccountCheck;

namespace OneClickCareBL
{
    /// <summary>
    /// The functions the one-click care logic shares: waits, the report's check records as the
    /// page shows them, the machine's network, power and user state.
    /// </summary>
    public class CommonFunction
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        private static readonly string[] SecurityKeys = { SecurityItems.FIREWALL, SecurityItems.ANTIVIRUS, SecurityItems.ANTISPYWARE, SecurityItems.WINDOWSUPDATE, SecurityItems.VAIOUPDATE, SecurityItems.ANTIMALWARE };
        private static readonly string[] SystemSettingKeys = { SystemSettingsItems.INTERNETCONNECTIVITY, SystemSettingsItems.INTERNETSECURITYSETTINGS, SystemSettingsItems.WINDOWSAUTOMATICUPDATESETTINGS, SystemSettingsItems.USERACCOUNTCONTROLSETTINGS, SystemSettingsItems.WINDOWSRESTOREPOINT, SystemSettingsItems.DEVICEMANAGER, SystemSettingsItems.BACKUPFILES, SystemSettingsItems.CREATERECOVERMEDIA };

        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// The hardware diagnostics' test history (test, overall result). The diagnostics program
        /// is not part of this product, so there is none.
        /// </summary>
        public Dictionary<string, string> GetHWDHistory()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// The diagnostics' recommended fixes for the history above: none without it.
        /// </summary>
        public void GetRecommendedFixes()
        {
        }

        /// <summary>
        /// A report's check record as the page shows it: the security and system setting items go
        /// to their groups, the tune-up tools' records to "iolo", the others to "check".
        /// </summary>
        public void SaveResultForCheckItem(XmlNode item, ref ObservableCollection<OCCItem> performance, ref ObservableCollection<OCCItem> systemSettings, ref ObservableCollection<OCCItem> security, ref Dictionary<string, List<OCCItem>> resultList)
        {
            string helpTopic = Attribute(item, "HelpTopic");
            int result;
            int.TryParse(Attribute(item, "Result"), out result);
            int sortIndex;
            OCCItem occItem = new OCCItem
            {
                HelpTopic = helpTopic,
                TaskId = Attribute(item, "Task"),
                TaskName = Attribute(item, "Task"),
                Description = Attribute(item, "Description"),
                Link = Attribute(item, "Link"),
                LinkParam = Attribute(item, "Arg"),
                Result = ToCheckResult(result),
                SortIndex = int.TryParse(Attribute(item, "SortIndex"), out sortIndex) ? sortIndex : -1
            };

            if (SecurityKeys.Contains(helpTopic, StringComparer.OrdinalIgnoreCase))
            {
                security.Add(occItem);
            }
            else if (SystemSettingKeys.Contains(helpTopic, StringComparer.OrdinalIgnoreCase))
            {
                systemSettings.Add(occItem);
            }
            else if (occItem.Link == "Auslogics")
            {
                resultList["iolo"].Add(occItem);
            }
            else
            {
                resultList["check"].Add(occItem);
            }
        }

        /// <summary>
        /// The performance monitor's part of the report: each entry to the list of its name, its
        /// attributes as the description.
        /// </summary>
        public void ParsePerformanceResult(XmlNode node, ref ObservableCollection<OCCItem> performance, ref Dictionary<string, List<OCCItem>> resultList)
        {
            foreach (XmlNode entry in node.ChildNodes)
            {
                if (entry.Attributes == null)
                {
                    continue;
                }
                int sortIndex;
                int result;
                int.TryParse(Attribute(entry, "result"), out result);
                OCCItem occItem = new OCCItem
                {
                    HelpTopic = Attribute(entry, "HelpTopic"),
                    TaskId = entry.Name,
                    TaskName = string.IsNullOrEmpty(Attribute(entry, "Task")) ? entry.Name : Attribute(entry, "Task"),
                    Description = string.Join("\n", entry.Attributes.Cast<XmlAttribute>().Where(a => a.Name != "HelpTopic" && a.Name != "SortIndex").Select(a => a.Name + ": " + a.Value)),
                    Link = string.Empty,
                    LinkParam = string.Empty,
                    Result = ToCheckResult(result),
                    SortIndex = int.TryParse(Attribute(entry, "SortIndex"), out sortIndex) ? sortIndex : -1
                };
                List<OCCItem> list;
                if (resultList.TryGetValue(entry.Name, out list))
                {
                    list.Add(occItem);
                }
                else
                {
                    performance.Add(occItem);
                }
            }
        }

        /// <summary>
        /// Whether the user may have the administrator host fix: any account but a guest.
        /// </summary>
        public bool CheckUserGroup()
        {
            IUserAccountCheck account = AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck>();
            return account == null || !account.IsGuestAccount();
        }

        public void DisableScreenSaver(bool disable)
        {
            SetExecutionState(disable ? ES_CONTINUOUS | ES_DISPLAY_REQUIRED : ES_CONTINUOUS);
        }

        public void DisableStandbyHibernate(bool disable)
        {
            SetExecutionState(disable ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
        }

        /// <summary>
        /// The report key of a tune-up tool by its anomaly code (1 disk defrag, 2 disk cleanup,
        /// 4 registry defrag).
        /// </summary>
        public string GetAusKey(int anomaly)
        {
            switch (anomaly)
            {
                case 1: return PerformanceItems.DISKDEFRAGMENTER;
                case 2: return PerformanceItems.DISKCLEANER;
                case 4: return PerformanceItems.REGISTRYDEFRAGMENTER;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// IP address, gateway, the gateway's answer to a ping and MAC address of the connected
        /// network interface, in that order (SystemInformationWrapper.GetIPAddress).
        /// </summary>
        public void GetIPAddress(ref List<string> ipList)
        {
            string ip = string.Empty, gateway = string.Empty, ping = string.Empty, mac = string.Empty;
            if (SystemInformationWrapper.GetIPAddress(ref ip, ref gateway, ref ping, ref mac))
            {
                ipList.Add(ip);
                ipList.Add(gateway);
                ipList.Add(ping);
                ipList.Add(mac);
            }
        }

        private static void SetExecutionState(uint flags)
        {
            try
            {
                SetThreadExecutionState(flags);
            }
            catch (Exception)
            {
                // No power management of the platform (off Windows): nothing to keep awake.
            }
        }

        private static CheckResult ToCheckResult(int result)
        {
            switch (result)
            {
                case CheckResultCode.GOOD: return CheckResult.Good;
                case CheckResultCode.NOTMONITORED: return CheckResult.Notice;
                case CheckResultCode.POOR: return CheckResult.Alarm;
                default: return CheckResult.Info;
            }
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }
    }
}
