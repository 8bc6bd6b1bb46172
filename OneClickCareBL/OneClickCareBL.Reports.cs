/*
 * Builds the care report shown to the user from the newest encrypted Report XML in the report
 * folder. It also maps battery health, dispatches fixes and turns stored reports into HTML.
 * GetOCCReport decrypts and parses the XML and sorts parsed items into named buckets. It then
 * merges them into performance, settings and security collections and publishes the result through
 * OccReport on the UI dispatcher. FixAll reads an integer from the registry and routes by FixType
 * flag bits to the fix helpers, and a separate performance helper publishes a tune-up event. The
 * export and view methods build HTML from a numbered Report XML and, when generation fails with a
 * nonzero space figure, show it in megabytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;
using OneClickCareAPI;
using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.PubSub;

namespace OneClickCareBL
{
    public partial class OneClickCareBL : IOneClickCare
    {
        /// <summary>
        /// Returns the OccReport field after the dispatcher delegate below has assigned a newly
        /// built report. When no Report*.xml exists, the new report has an empty SystemInfo and
        /// empty collections. When anything throws outside the per-node handlers, the field is not
        /// reassigned and its previous value is returned.
        /// </summary>
        public OCCReport GetOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemSettingsChecks, ObservableCollection<OCCItem> SecurityChecks)
        {
            // Resolved lazily from the application service on first use; later calls reuse the
            // cached instance.
            if (null == _highCommonFunc)
                _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

            // The SysMode registry value records the mode of the last run. In audit mode it is set
            // to Audit. Otherwise the previous value is read before it is overwritten with Normal,
            // because only that read shows that the program has just left audit mode.
            if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                _highCommonFunc.SetRegistryValue("SysMode", "Audit");
            }
            else
            {
                string strSysMode = MiteVel.Utilities.VCUtilities.VCCommonFunc.GetRegistryValue("SysMode");
                if (!string.IsNullOrEmpty(strSysMode) && strSysMode.Equals("Audit"))
                {
                    // On the first normal run after audit mode, the report folder is emptied, so
                    // reports produced during audit are not loaded below; it is the same folder
                    // later scanned for Report*.xml.
                    _highCommonFunc.DeleteFiles(MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath);
                }

                _highCommonFunc.SetRegistryValue("SysMode", "Normal");
            }

            // Fixed buckets keyed by category name. Parsing fills them, and they are later
            // appended to performance in the order listed here, which sets the order of those
            // items within performance. Any key indexed later in this method must be added here,
            // since a missing key makes the dictionary indexer throw.
            var resultList = new Dictionary<string, List<OCCItem>>();
            resultList.Add("iolo", new List<OCCItem>());
            resultList.Add("battery", new List<OCCItem>());
            resultList.Add("harddisk", new List<OCCItem>());
            resultList.Add("BootTime", new List<OCCItem>());
            resultList.Add("ShutdownTime", new List<OCCItem>());
            resultList.Add("TotalStartupApp", new List<OCCItem>());
            resultList.Add("batteryBCF", new List<OCCItem>());
            resultList.Add("network", new List<OCCItem>());
            resultList.Add("check", new List<OCCItem>());
            resultList.Add("mostInv", new List<OCCItem>());
            resultList.Add("busyProc", new List<OCCItem>());
            resultList.Add("mostBusyBack", new List<OCCItem>());
            resultList.Add("TotalCrashApp", new List<OCCItem>());
            resultList.Add("TotalWindowCrash", new List<OCCItem>());

            // Each field is set only while it is null, so the collections passed on the first call
            // are kept and the arguments of later calls are ignored for these fields.
            if (null == _performanceChecks)
            {
                _performanceChecks = performanceChecks;
            }
            if (null == _systemSettingChecks)
            {
                _systemSettingChecks = systemSettingsChecks;
            }
            if (null == _securityChecks)
            {
                _securityChecks = SecurityChecks;
            }

            // If the folder is missing or holds no matching file, isDataPresent stays false and
            // xmlDoc stays empty; the method still publishes a report, with empty collections.
            string curReportFolder = MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath;
            bool isDataPresent = false;
            var xmlDoc = new XmlDocument();
            var report = new OCCReport();

            try
            {
                if (Directory.Exists(curReportFolder))
                {
                    string[] reportFiles = Directory.GetFiles(curReportFolder, "Report*.xml",
                                                              SearchOption.TopDirectoryOnly);
                    if (reportFiles.Length > 0)
                    {
                        isDataPresent = true;

                        // After sorting with CompareFileByName, index 0 is taken as the newest
                        // report. Its name is kept in _theNewestReportName and its file creation
                        // time becomes the report time stamp.
                        CompareFileByName fileNameComparer = new CompareFileByName();
                        Array.Sort(reportFiles, fileNameComparer);
                        var newestFile = new FileInfo(reportFiles[0]);
                        _theNewestReportName = newestFile.Name;

                        report.TimeStamp = newestFile.CreationTime;

                        // Only a name starting with Report is decrypted. Otherwise xmlDoc stays
                        // empty while isDataPresent is true, so every SelectSingleNode below
                        // returns null and no items are added.
                        if (_theNewestReportName.StartsWith("Report"))
                        {
                            string strReportPath = Path.Combine(MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath,
                                                                _theNewestReportName);

                            // UpdateBatteryStatus is handed the path of the still-encrypted file
                            // before the decryption below.
                            UpdateBatteryStatus(strReportPath);

                            string strXmlText = string.Empty;
                            // Decrypts the whole file into one UTF-8 string. A decryption or XML
                            // parse failure jumps to the outer catch, which leaves OccReport at
                            // its previous value.
                            Aes.DecryptFileToString(strReportPath, ref strXmlText, Encoding.UTF8);
                            // With no resolver set, LoadXml does not fetch external DTDs or
                            // entities referenced by the document.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(strXmlText);
                        }
                    }
                }

                // Runs even when no file was loaded, in which case it is given an empty document.
                ReportXmlHelper.EnforceItemOrder(xmlDoc);

                report.System = new SystemInfo();
                var performance = new ObservableCollection<OCCItem>();
                var systemSettings = new ObservableCollection<OCCItem>();
                var security = new ObservableCollection<OCCItem>();

                // ESupport is set to an empty string here and nowhere else in this method.
                report.ESupport = string.Empty;
                if (isDataPresent)
                {
                    // Children of rootNode/VC are dispatched by element name, and names without a
                    // case are ignored. Each child has its own try block, so a missing attribute
                    // or an unparsable SortIndex skips and logs only that child.
                    XmlNode node = xmlDoc.SelectSingleNode("rootNode/VC");
                    if (node != null)
                    {
                        foreach (XmlNode xmlNode in node.ChildNodes)
                        {
                            XmlNode item = xmlNode;
                            try
                            {
                                var eXmlNode = item.Name;
                                switch (eXmlNode)
                                {
                                    case "ModelName":
                                        // A missing attribute yields an empty string instead of an
                                        // exception; the same holds for SerialNumber and STAG,
                                        // unlike most attributes read further down.
                                        report.System.ModelName = item.Attributes["Name"] == null
                                                                         ? string.Empty
                                                                         : item.Attributes["Name"].Value;

                                        break;
                                    case "SerialNumber":
                                        report.System.SerialNumber =
                                            item.Attributes["SNumber"] == null
                                                ? string.Empty
                                                : item.Attributes["SNumber"].Value;
                                        break;
                                    case "STAG":
                                        report.System.ServiceTag = item.Attributes["Stag"] == null
                                                                          ? string.Empty
                                                                          : item.Attributes["Stag"].Value;
                                        break;
                                    case "check":
                                        // Receives all three target collections and the bucket
                                        // dictionary by ref, so where each check item lands is
                                        // decided inside that helper.
                                        _commonFunc.SaveResultForCheckItem(item, ref performance,
                                                                           ref systemSettings,
                                                                           ref security, ref resultList);
                                        break;
                                    case "Network":
                                        // network info 
                                        string pingLabel = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "PingName");
                                        string available = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "08.21_Text_1");
                                        string gateWay = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_GateWay");
                                        string notAvailable;

                                        var macAttribute = item.Attributes["MAC"];
                                        if (macAttribute != null)
                                        {
                                            notAvailable = macAttribute.Value;
                                        }
                                        else
                                        {
                                            notAvailable = _localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_18c");
                                        }

                                        // IP, GW, PING and HelpTopic are read without null checks,
                                        // so a Network node lacking any of them throws and is
                                        // skipped. SortIndex falls back to -1 when absent, and
                                        // int.Parse throws on non-numeric text, which also skips
                                        // the node.
                                        resultList["network"].Add(new OCCItem()
                                            {
                                                Description =
                                                    "IP: " + item.Attributes["IP"].Value + "\n" +
                                                    gateWay + ": " + item.Attributes["GW"].Value + "\n" +
                                                    pingLabel + ": " +
                                                    item.Attributes["PING"].Value +
                                                    "\n" + available + " " + 
                                                    notAvailable,
                                                HelpTopic = item.Attributes["HelpTopic"].Value,
                                                Link = string.Empty,
                                                LinkParam = string.Empty,
                                                Result = CheckResult.Info,
                                                TaskId = "Network",
                                                TaskName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_networkinfo"),
                                                SortIndex = item.Attributes["SortIndex"]!=null?int.Parse(item.Attributes["SortIndex"].Value):-1                              
                                            });
                                        break;
                                    case "HardDisk":
                                        // The localized format string receives the Usage value as
                                        // its argument. TaskId appends the disk ID, for example ID
                                        // "C:" gives "HardDiskC:", so each disk gets its own id.
                                        string strUsageStatus = string.Format(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,
                                                                    "05.00_Tiles_UsagePercent"),
                                                                    item.Attributes["Usage"].Value);
                                        resultList["harddisk"].Add(new OCCItem()
                                        {
                                            Description = item.Attributes["ID"].Value + " " + strUsageStatus,
                                            HelpTopic = item.Attributes["HelpTopic"].Value,
                                            Link = string.Empty,
                                            LinkParam = string.Empty,
                                            Result = CheckResult.Info,
                                            TaskId = "HardDisk" + item.Attributes["ID"].Value,
                                            TaskName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_6_hddusage"),
                                            SortIndex = item.Attributes["SortIndex"]!=null?int.Parse(item.Attributes["SortIndex"].Value):-1,                          
                                        });
                                        break;
                                    case "BatteryHealth":
                                    case "InternalBatteryHealth":
                                        // A BatteryLife equal to the localized no-battery text or
                                        // to the literal "No battery" produces no item; this break
                                        // leaves the switch.
                                        if ((item.Attributes["BatteryLife"].Value.Equals(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_1n"))) || 
                                            (item.Attributes["BatteryLife"].Value.Equals("No battery")))
                                        {
                                            break;
                                        }

                                        // Status is first matched against the current-language
                                        // texts for good, notice, alarm and dead, in that order,
                                        // and stays Info if none match.
                                        var status = CheckResult.Info;

                                        if (item.Attributes["BatteryLife"].Value.Equals(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_1o")))
                                        {
                                            status = CheckResult.Good;
                                        }
                                        else if (item.Attributes["BatteryLife"].Value.Equals(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_1p")))
                                        {
                                            status = CheckResult.Notice;
                                        }
                                        else if (item.Attributes["BatteryLife"].Value.Equals(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_1q")))
                                        {
                                            status = CheckResult.Alarm;
                                        } else if(item.Attributes["BatteryLife"].Value.Equals(_localize.GetLocalizedResource<string>(CURRENT_BLNAME,"05.21_Report_1r")))
                                        {
                                            status = CheckResult.Dead;
                                        }

                                        // When no current-language text matched, the value is
                                        // checked against every language's version of the same
                                        // resource keys, so a report written under another UI
                                        // language still maps to the right status. If that also
                                        // fails, the item is shown as Info.
                                        if (status == CheckResult.Info)
                                        {
                                            var localizedGoodResults = _localize.GetAllLocalizedResource("OneClickCare", "05.21_Report_1o");
                                            var localizedNoticeResults = _localize.GetAllLocalizedResource("OneClickCare", "05.21_Report_1p");
                                            var localizedAlarmResults = _localize.GetAllLocalizedResource("OneClickCare", "05.21_Report_1q");
                                            var localizedDeadResults = _localize.GetAllLocalizedResource("OneClickCare", "05.21_Report_1r");

                                            if (localizedGoodResults.Contains(item.Attributes["BatteryLife"].Value))
                                            {
                                                status = CheckResult.Good;
                                            }
                                            else if (localizedNoticeResults.Contains(item.Attributes["BatteryLife"].Value))
                                            {
                                                status = CheckResult.Notice;
                                            }
                                            else if (localizedAlarmResults.Contains(item.Attributes["BatteryLife"].Value))
                                            {
                                                status = CheckResult.Alarm;
                                            }
                                            else if(localizedDeadResults.Contains(item.Attributes["BatteryLife"].Value))
                                            {
                                                status = CheckResult.Dead;
                                            }
                                        }

                                        string itemLink = string.Empty;

                                        // A fix link is set only for Dead or Alarm, and only when
                                        // IsShowBattFixthisIssue also returns true for that
                                        // status; otherwise Link stays empty.
                                        if ((status == CheckResult.Dead) || (status == CheckResult.Alarm))
                                        {
                                            // in backend there already has checking this item, here add double confirmation 
                                            if (IsShowBattFixthisIssue(status))
                                            {
                                                itemLink = "BatteryHealth";
                                            }
                                        }

                                        // TaskId takes the element name, so BatteryHealth and
                                        // InternalBatteryHealth items remain distinguishable.
                                        resultList["battery"].Add(new OCCItem()
                                        {
                                            Description = item.Attributes["Description"].Value,
                                            HelpTopic = item.Attributes["HelpTopic"].Value,
                                            Link = itemLink,
                                            LinkParam = string.Empty,
                                            Result = status,
                                            TaskId = item.Name,
                                            TaskName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1a"),
                                            SortIndex = item.Attributes["SortIndex"]!=null?int.Parse(item.Attributes["SortIndex"].Value):-1,                          
                                        });
                                        break;
                                    case "BatteryBCF":
                                        // Without a battery no battery-care item is added,
                                        // whatever the node holds.
                                        if (!_highCommonFunc.IsBatteryExist()) // does not support battery care
                                            break;

                                        // Link and Arg are read without null checks. An empty Link
                                        // adds nothing, and a missing Link or Arg throws, so the
                                        // node is logged and skipped.
                                        if (!string.IsNullOrEmpty(item.Attributes["Link"].Value))
                                        {
                                            resultList["batteryBCF"].Add(new OCCItem()
                                                {
                                                    Description = item.Attributes["Description"].Value,
                                                    HelpTopic = item.Attributes["HelpTopic"].Value,
                                                    Link = item.Attributes["Link"].Value,
                                                    LinkParam = item.Attributes["Arg"].Value,
                                                    Result = CheckResult.Warning,
                                                    TaskId = "Battery care function",
                                                    TaskName = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_2a"),
                                                    SortIndex = item.Attributes["SortIndex"]!=null?int.Parse(item.Attributes["SortIndex"].Value):-1                 
                                                });
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Per-node failures are logged at medium priority and parsing
                                // continues with the next child.
                                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                                logger.Log(ex.Message, Category.Exception, Priority.Medium);
                            }
                        } //end for each child node
                    }

                    // Performance results are parsed by the common helper, which receives both
                    // performance and the buckets before the buckets are merged below.
                    node = xmlDoc.SelectSingleNode("rootNode/Performance");
                    if (node != null)
                    {
                        _commonFunc.ParsePerformanceResult(node, ref performance, ref resultList);
                    }

                    // The buckets are appended one after another in the order they were declared,
                    // after whatever performance already holds at this point.
                    foreach (OCCItem item in resultList["iolo"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["battery"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["harddisk"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["BootTime"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["ShutdownTime"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["TotalStartupApp"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["batteryBCF"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["network"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["check"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["mostInv"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["busyProc"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["mostBusyBack"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["TotalCrashApp"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    foreach (OCCItem item in resultList["TotalWindowCrash"])
                    {
                        OCCItem element = item;
                        performance.Add(element);
                    }

                    // Each check child under rootNode/VHD becomes one performance item. The VHD
                    // node's HelpTopic, or an empty string, serves as TaskName for all of them.
                    node = xmlDoc.SelectSingleNode("rootNode/VHD");
                    if (node != null)
                    {
                        string commentString = string.Empty;
                        string overAllResult = string.Empty;
                        string vhdsProStr = node.Attributes["HelpTopic"] != null ? node.Attributes["HelpTopic"].Value : string.Empty;
                        foreach (XmlNode xmlNode in node.ChildNodes)
                        {
                            XmlNode item = xmlNode;
                            try
                            {
                                var eXmlNode = item.Name;

                                if (eXmlNode != null)
                                {
                                    switch (eXmlNode)
                                    {
                                        case "check":
                                            // Fail and Stopped both give Warning with the
                                            // need-attention text. Any other value, including a
                                            // missing attribute read as empty, gives Info with the
                                            // passed text. For example, Task "Scan" with
                                            // OverallResult "Stopped" yields the description
                                            // "Scan: " followed by the need-attention text.
                                            overAllResult = (item.Attributes["OverallResult"] == null) ? string.Empty : item.Attributes["OverallResult"].Value;

                                            CheckResult checkResult = CheckResult.Info;
                                            if (overAllResult.Equals("Fail"))
                                            {
                                                checkResult = CheckResult.Warning;
                                                commentString = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.30_VHD_NeedAttention");
                                            }
                                            else if (overAllResult.Equals("Stopped"))
                                            {
                                                checkResult = CheckResult.Warning;
                                                commentString = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.30_VHD_NeedAttention");
                                            }
                                            else
                                            {
                                                checkResult = CheckResult.Info;
                                                commentString = _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "5.30_VHD_passed");
                                            }

                                            // A missing Task attribute shows as "Unknown" in both
                                            // the description and TaskId.
                                            string strTask = (item.Attributes["Task"] != null)
                                                             ? item.Attributes["Task"].Value
                                                             : "Unknown";
                                            commentString = strTask + ": " + commentString;
                                            performance.Add(new OCCItem()
                                            {
                                                Description = commentString,
                                                HelpTopic = string.Empty,
                                                Link = string.Empty,
                                                LinkParam = string.Empty,
                                                Result = checkResult,
                                                TaskId = strTask,
                                                TaskName = vhdsProStr,
                                                SortIndex = item.Attributes["SortIndex"]!=null?int.Parse(item.Attributes["SortIndex"].Value):-1                 
                                            });
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                                //VHD function not support
                            }
                        }
                    }
                }

                // The finished collections and OccReport are assigned inside a delegate run by the
                // UI dispatcher at DataBind priority, so bound views see the change on the UI
                // thread.
                AppCore.UIDispatcher.Invoke((Delegate)(Action)delegate()
                {
                    report.PerformanceChecks = performance;
                    report.SystemSettingsChecks = systemSettings;
                    report.SecurityChecks = security;
                    OccReport = report;
                }, System.Windows.Threading.DispatcherPriority.DataBind);
            }
            catch
            {
            }

            // Returns the field rather than the local report, so after the outer catch the caller
            // gets whatever OccReport held before.
            return OccReport;
        }

        /// <summary>
        /// Maps the health reported for one battery to a CheckResult: Excellent gives Good, Medium
        /// gives Notice, Low gives Alarm and Unknown gives Dead. Anything else, including None,
        /// gives Info.
        /// </summary>
        private CheckResult GetBatteryStatus(BatteryType battType)
        {
            if (null == _highCommonFunc)
                _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

            // The driver count chooses the strategy. With one battery the type is ignored, and
            // with two the requested type picks the value. Any other count, or an empty health
            // dictionary, leaves loV at None and the result at Info.
            int batteryCount = 0;
            _highCommonFunc.GetBatteryDriverNum(ref batteryCount);

            var status = CheckResult.Info;
            BatterHealthStatusEnum loV = BatterHealthStatusEnum.None;
            BatterHealthStatusEnum loWireless = BatterHealthStatusEnum.None;
            BatterHealthStatusEnum loSlice = BatterHealthStatusEnum.None;
            var initHealth = new Dictionary<BatteryType, BatterHealthStatusEnum>();

            initHealth = _highCommonFunc.GetBatteryHealth();
            int n = initHealth.Count;
            if (n > 0)
            {
                if (batteryCount == 1)//For single battery icon, we will record life by no matter what battery type is contained.
                {
                    // Each entry overwrites loV, so the last enumerated entry wins if the
                    // dictionary holds more than one.
                    foreach (KeyValuePair<BatteryType, BatterHealthStatusEnum> item in initHealth)
                    {
                        loV = item.Value;
                    }
                }
                if (batteryCount == 2)
                {
                    foreach (KeyValuePair<BatteryType, BatterHealthStatusEnum> item in initHealth)
                    {
                        if (item.Key == BatteryType.BatterySetV)
                        {
                            loWireless = item.Value;
                        }
                        if (item.Key == BatteryType.BatterySetSlice)
                        {
                            loSlice = item.Value;
                        }
                    }

                    // A battType other than BatterySetSlice or BatterySetV leaves loV at None,
                    // giving Info; a requested type absent from the dictionary does the same.
                    if (BatteryType.BatterySetSlice == battType)
                    {
                        loV = loSlice;
                    }
                    else if (BatteryType.BatterySetV == battType)
                    {
                        loV = loWireless;
                    }
                }
            }
            switch (loV)
            {
                case BatterHealthStatusEnum.Excellent:
                    status = CheckResult.Good;
                    break;
                case BatterHealthStatusEnum.Medium:
                    status = CheckResult.Notice;
                    break;
                case BatterHealthStatusEnum.Low:
                    status = CheckResult.Alarm;
                    break;
                case BatterHealthStatusEnum.Unknown:
                    status = CheckResult.Dead;
                    break;
            }
            return status;
        }

        /// <summary>
        /// Resets _isAbort and _progressPercent before any fix starts. Every exception, including a
        /// registry access failure, is swallowed, so callers get no failure signal.
        /// </summary>
        public void FixAll(FixType type = FixType.All)
        {
            try
            {
                _isAbort = false;
                _progressPercent = 0;
                const string subkey = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
                // The key is opened read-only. A missing key, a missing value or non-numeric text
                // all give 0, and that number is passed to FixAllItems.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subkey, false);
                int value = 0;
                if (regKey != null)
                {
                    string temp = regKey.GetValue("MiteVel") as string;
                    regKey.Close();
                    if (!int.TryParse(temp, out value))
                        value = 0;
                }

                // Only the exact value All goes to FixAllItems. Any other value is tested bit by
                // bit, so Security | SystemSettings runs both, security first, and bits other than
                // these two do nothing here.
                if (type == FixType.All)
                {
                    FixAllItems(value);
                }
                else
                {
                    if ((type & FixType.Security) != 0)
                    {
                        //Security Items
                        FixSecurityItems();
                    }

                    if ((type & FixType.SystemSettings) != 0)
                    {
                        FixSystemSettingItems();
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Shows a save dialog prefilled with a name from the report number, then generates HTML
        /// from the matching Report XML. The fileName argument is replaced by the dialog's choice.
        /// Returns false on cancel, on a missing XML file or on failed generation.
        /// </summary>
        public bool ExportReportToHTML(int occReport, string fileName)
        {
            bool exportResult = false;
            var saveFileDlg = new SaveFileDialog();

            saveFileDlg.DefaultExt = ".html";
            saveFileDlg.Title = "PELVOVAN Care";
            saveFileDlg.Filter = "HTML|*.html";
            saveFileDlg.OverwritePrompt = true;
            saveFileDlg.InitialDirectory  = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // occReport is left-padded with zeros to five digits, for example 42 gives
            // Report00042.html here and Report00042.xml below.
            StringBuilder sbName = new StringBuilder("Report");
            sbName.Append(occReport.ToString().PadLeft(5, '0'));
            sbName.Append(".html");
            saveFileDlg.FileName = sbName.ToString();

            // Ensures the Documents folder exists so the dialog can open there; the call does
            // nothing if the folder is already present.
            System.IO.Directory.CreateDirectory(saveFileDlg.InitialDirectory);

            if (saveFileDlg.ShowDialog() != true)
                return exportResult;

            fileName = saveFileDlg.FileName;

            // The export click metric is logged only after the user confirms the dialog.
            MetricsController.LogItem("HTMLReport", "ExportButton", "Click");

            if (!string.IsNullOrEmpty(fileName))
            {
                StringBuilder sbRepName = new StringBuilder("Report");
                sbRepName.Append(occReport.ToString().PadLeft(5, '0'));
                sbRepName.Append(".xml");
                // The full path serves the existence check, while HTMLReport is given only the XML
                // file name.
                string strXmlPath = MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath + sbRepName.ToString();

                if (File.Exists(strXmlPath))
                {
                    Action actShowWindowHML = null;
                    var spaceRequire = (ulong) 0;
                    var html = new MiteVel.Utilities.VCUtilities.HTMLReport(fileName, sbRepName.ToString(), "");
                    if (html.GenerateHtml(true, ref spaceRequire))
                    {
                        exportResult = true;
                    }
                    else
                    {
                        // A nonzero spaceRequire from GenerateHtml is shown in megabytes by
                        // integer division, for example 5,500,000 / 1024 / 1024 = 5. A failure
                        // with zero required space shows no message.
                        if (spaceRequire != 0)
                        {
                            if (null == actShowWindowHML)
                                actShowWindowHML = () =>
                                {
                                    RadMessageBox.Show(null,
                                                       _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_ExportSpace_1a") +
                                                       spaceRequire/1024/ 1024 +
                                                       _localize.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_ExportSpace_1b") );
                                };
                            // The message box is shown on the UI thread through the dispatcher.
                            AppCore.UIDispatcher.Invoke((Delegate)actShowWindowHML, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    }
                }
            }
            return exportResult;
        }

        /// <summary>
        /// Performs the same generation as ExportReportToHTML but writes straight to fileName
        /// without a dialog, after first deleting every Report*.html in the report folder. An empty
        /// fileName still performs the deletion and returns false. Exceptions, such as a failed
        /// delete, are swallowed and give false.
        /// </summary>
        public bool ViewOCCReport(int occReport, string fileName)
        {
            bool generateResult = false;
            try
            {
                MetricsController.LogItem("HTMLReport", "ViewButton", "Click");
                if (Directory.Exists(MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath))
                {
                    string[] oldFiles = Directory.GetFiles(MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath, "Report*.html",
                                                           SearchOption.TopDirectoryOnly);
                    if (oldFiles.Length > 0)
                    {
                        foreach (string fileString in oldFiles)
                        {
                            File.Delete(fileString);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(fileName))
                {
                    StringBuilder sbReportName = new StringBuilder("Report");
                    sbReportName.Append(occReport.ToString().PadLeft(5, '0'));
                    sbReportName.Append(".xml");
                    string strXmlPath = MiteVel.Utilities.VCUtilities.VCPathManager.ReportFolderPath + sbReportName.ToString();

                    if (File.Exists(strXmlPath))
                    {
                        Action actShowWindowHML = null;
                        var sbSpaceRequire=(ulong)0;
                        var htmlReporter = new MiteVel.Utilities.VCUtilities.HTMLReport(fileName, sbReportName.ToString(), "");
                        // Both the success flag and the space figure come from this one call; true
                        // sets the result, false falls through to the space message.
                        if (htmlReporter.GenerateHtml(true, ref sbSpaceRequire))
                        {
                            generateResult = true;
                        }
                        else
                        {
                            // As in the export path, the figure is shown in whole megabytes after
                            // two integer divisions by 1024, and zero shows nothing.
                            if (sbSpaceRequire != 0)
                            {
                                if (null == actShowWindowHML)
                                    actShowWindowHML = () =>
                                                           {
                                                               RadMessageBox.Show(null,
                                                                                  _localize.
                                                                                      GetLocalizedResource<string>(
                                                                                          CURRENT_BLNAME,
                                                                                          "05.00_ExportSpace_1a") +
                                                                                  sbSpaceRequire / 1024 / 1024 +
                                                                                  _localize.
                                                                                      GetLocalizedResource<string>(
                                                                                          CURRENT_BLNAME,
                                                                                          "05.00_ExportSpace_1b"));
                                                           };
                                AppCore.UIDispatcher.Invoke((Delegate)actShowWindowHML, System.Windows.Threading.DispatcherPriority.Normal);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return generateResult;
        }

        private void FixAllItems(int itemID)
        {
        }

        private void FixSecurityItems()
        {
            SecurityWSCCheck(FixType.Security, true);
        }


        private void FixSystemSettingItems()
        {
            SystemSettingWSCCheck(FixType.SystemSettings, true);
        }

        /// <summary>
        /// Chooses a tune-up option value and publishes it as a SystemTuneupXME event with target
        /// oneclickcare and PUBLISHER_FIXALL as publisher. 119 is used only when IoloCommon exists,
        /// CanIoloRun is true and the system is older than Windows 10; every other case uses 7.
        /// </summary>
        private void FixPerformanceItems()
        {
            int fixOption = 0;
            if ((IoloCommon != null) && IoloCommon.CanIoloRun)
            {
                if (!MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.IsWin10orLaterSystem())
                {
                    fixOption = 119;
                }
                else
                {
                    fixOption = 7;
                }
            }
            else
            {
                fixOption = 7;
            }

            
            try
            {
                // A publishing failure is logged and not rethrown, so the method returns normally
                // either way.
                CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME() { EventTarget = "oneclickcare", Options = fixOption, EventPublisher = PUBLISHER_FIXALL });
            }
            catch (Exception ex)
            {
                _logger.Log(ex.Message, Category.Exception, Priority.Medium);
            }
        }
    }
}
