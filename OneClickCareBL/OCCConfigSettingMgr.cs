/*
 * Loads, saves and resets the One Click Care settings kept as XML in the program data folder, and
 * keeps a Windows scheduled task in step with them. ParseConfigurationFile reads that file,
 * falling back to the language folder's shipped copy or to built-in defaults. GetConfigSetting and
 * SaveConfigSetting then call UpdateTaskScheduler, which deletes the task and, when the status
 * check is on, edits a task definition file and recreates the task with schtasks. GetRunOCCTime
 * builds the last and next run texts. In audit mode the settings are held in _configSettingsTemp
 * instead of the file, and all agent calls go through CallAgent.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Text;
using WelbeLio.Localization;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using WelbeLio.App;
using MiteVel.Utilities.VCUtilities;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using ZalvaTec.KnownPath;
using OneClickCareBL.WcfAgent;
using System.Threading;
using System.IO;
using System.Globalization;
namespace OneClickCareBL
{
    /// <summary>
    /// Shared part: the container gives every importer one instance, so ConfigSettings and the
    /// audit-mode cache are common to all of them.
    /// </summary>
    [Export(typeof(IOCCConfigSettingManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class OCCConfigSettingMgr : IOCCConfigSettingManager
    {
        #region Constants
        /// <summary>
        /// GetNextRunTime turns the result of this native call into a DateTime with FromOADate,
        /// treating -1 as no value.
        /// </summary>
        [DllImport("TaskScheduler.dll", EntryPoint = "GetTaskNextRunTime")]
        static extern double GetTaskNextRunTime();
        /// <summary>
        /// Relative path: _configFile resolves it under the program data folder, and
        /// GetDefaultConfigurationSettings resolves it under the language folder.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = "Config\\OneClickCareSetting.config";

        private const string ONE_CLICK_CARE_SETTING = "OneClickCareSetting";
        private const string RUN_STATUS_CHECK = "RunStatusCheck";
        private const string LAST_RUN_TIME = "LastRunTime";
        private const string NEXT_RUN_TIME = "NextRunTime";
        /// <summary>
        /// When read, both this older element name and RunPerfMonitor set EnablePerfMonitor;
        /// SaveSettingToFile renames this element to RunPerfMonitor.
        /// </summary>
        private const string RUN_Intel_Monitor = "RunIntelMonitor";
        private const string RUN_Perf_Monitor = "RunPerfMonitor";
        private const string OptionOne_Run_Day = "OptionOneRunDay";
        private const string OptionOne_Run_Time = "OptionOneRunTime";
        private const string OptionOne_Run_Interval = "OptionInterval";
        private const string CURRENT_BLNAME = "OneClickCare";
        /// <summary>
        /// Attribute that holds each setting element's value, both when parsing and when saving.
        /// </summary>
        private const string VAULE = "value";
        /// <summary>
        /// Shown in place of a run time that is empty or could not be parsed.
        /// </summary>
        private const string DASHES = "---";
        #endregion

        #region Properties
        private OCCConfigSettings _configSettings;
        public OCCConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set { _configSettings = value; }
        }
        /// <summary>
        /// In audit mode this holds the settings instead of the file. The first GetConfigSetting
        /// stores the parsed ones, SaveConfigSetting replaces them, and later gets return them.
        /// </summary>
        private OCCConfigSettings _configSettingsTemp = null;
        #endregion
        #region Fields
        /// <summary>
        /// Settings file in the program data folder. ParseConfigurationFile creates it from the
        /// shipped copy when it is missing, and SaveSettingToFile writes only when it exists.
        /// </summary>
        private string _configFile = Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FILE_NAME);
        /// <summary>
        /// Each method that uses these imports fetches them from AppCore.ApplicationService when
        /// the import left them null.
        /// </summary>
        [Import]
        private ILocalizationSupport _localSupport;
        [Import]
        private ILocalizationService _localService;
        /// <summary>
        /// Localized labels, refreshed by each GetRunOCCTime call and placed in front of the times.
        /// </summary>
        private string lastRunAutoOCC = string.Empty;
        private string nextRunAutoOCC = string.Empty;
        #endregion

        public OCCConfigSettingMgr()
        {
            this.ConfigSettings = new OCCConfigSettings();
        }

        #region methods
        /// <summary>
        /// Returns two display strings: [0] is the last-run label and time, and [1] is the next-run
        /// label and time, or only the NextRun_a text when the status check is off. Stored times
        /// are parsed as en-US text and shown in the current UI culture's full "F" pattern. A time
        /// that fails to parse becomes the calendar minimum and is shown as DASHES.
        /// </summary>
        private string[] GetRunOCCTime(OCCConfigSettings config)
        {
            string[] timeString = new string[2];

            if (null == _localSupport)
                _localSupport = AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationSupport>();
            timeString[0] = "";
            timeString[1] = "";
            if (null == _localService)
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            CultureInfo culture = new CultureInfo(_localSupport.GetCurrentCultureName());
            CultureInfo en_culture = new CultureInfo("en-US");
            DateTime lastTime = new DateTime();
            try
            {
                // In audit mode the last run comes from OneClickCareBL._lastOCCRunTime rather than
                // from the LastOneClickRun registry value.
                if (AuditMode.InAudit())
                {
                    lastTime = Convert.ToDateTime(OneClickCareBL._lastOCCRunTime, en_culture);
                }
                else
                {
                    lastTime = Convert.ToDateTime(MiteVel.Utilities.VCUtilities.VCCommonFunc.GetRegistryValue("LastOneClickRun"), en_culture);
                }
            }
            catch (Exception)
            {
                // The culture calendar's minimum marks "no value"; the comparisons below turn it
                // into DASHES.
                lastTime = culture.Calendar.MinSupportedDateTime;
            }

            DateTime nextTime = new DateTime();
            try
            {
                string NextRunTime = string.Empty;
                // If the agent cannot be reached, CallAgent runs nothing and NextRunTime stays
                // empty. Convert.ToDateTime then throws, so nextTime falls to the minimum.
                CallAgent(agent => NextRunTime = agent.GetNextRunTime());
                nextTime = Convert.ToDateTime(NextRunTime, en_culture);
            }
            catch (Exception)
            {
                nextTime = culture.Calendar.MinSupportedDateTime;
            }
            if (null == _localService)
                _localService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();


            lastRunAutoOCC = _localService.GetLocalizedResource<string>(CURRENT_BLNAME, "5.23_Config_LastRun");
            nextRunAutoOCC = _localService.GetLocalizedResource<string>(CURRENT_BLNAME, "5.23_Config_NextRun_b");

            // A negative Compare means lastTime is later than the minimum, so a real time was
            // found.
            if (DateTime.Compare(culture.Calendar.MinSupportedDateTime, lastTime) < 0)
            {
                timeString[0] = lastRunAutoOCC + " " + lastTime.ToString("F", culture);
            }
            else//万一culture解析不正确?
            {
                timeString[0] = lastRunAutoOCC + " " + DASHES;
            }

            // UpdateTaskScheduler creates the task only when this flag is set, so without the flag
            // the NextRun_a text replaces a time.
            if (config.EnableRunStatusCheck)//有自动清理资源的开关
            {

                if (DateTime.Compare(culture.Calendar.MinSupportedDateTime, nextTime) < 0)//万一culture解析不正确?
                {
                    timeString[1] = nextRunAutoOCC + " " + nextTime.ToString("F", culture);
                }
                else
                {
                    timeString[1] = nextRunAutoOCC + " " + DASHES;
                }
            }
            else//没有自动清理资源的开关
            {
                if (null != _localService)
                    timeString[1] = _localService.GetLocalizedResource<string>(CURRENT_BLNAME, "5.23_Config_NextRun_a");

            }
            return timeString;
        }

        /// <summary>
        /// Get configuration settings.
        /// </summary>
        /// <returns></returns>
        public OCCConfigSettings GetConfigSetting()
        {
            OCCConfigSettings configSettings = new OCCConfigSettings();

            // Reading the settings also rebuilds the scheduled task from them on each call.
            configSettings = ParseConfigurationFile();
            this.UpdateTaskScheduler(configSettings.OptionInterval, configSettings.OptionOneRunTime, configSettings.OptionOneRunDay, configSettings.EnableRunStatusCheck);
            // In audit mode the first call caches the parsed settings and later calls return that
            // cache, so later gets see the changes saved during audit. This branch sets no
            // run-time texts and leaves ConfigSettings unchanged.
            if (AuditMode.InAudit())
            {
                if (null == _configSettingsTemp)
                {
                    _configSettingsTemp = new OCCConfigSettings();
                    _configSettingsTemp = configSettings;
                }
                else
                {
                    configSettings = _configSettingsTemp;
                }
            }
            else
            {
                // Outside audit mode the parsed object becomes ConfigSettings, and its run texts
                // are recomputed rather than taken from the file. Because it is the same object,
                // the return value carries the texts too.
                this.ConfigSettings = configSettings;
                string[] timeS = this.GetRunOCCTime(configSettings);
                this.ConfigSettings.LastRunOCC = timeS[0];
                this.ConfigSettings.NextRunOCC = timeS[1];
            }

            return configSettings;
        }

        /// <summary>
        /// Save settings to file.
        /// </summary>
        /// <param name="configSettings"></param>
        public void SaveConfigSetting(OCCConfigSettings configSettings)
        {
            // The task is rebuilt before GetRunOCCTime asks the agent for the next run time.
            this.UpdateTaskScheduler(configSettings.OptionInterval, configSettings.OptionOneRunTime, configSettings.OptionOneRunDay, configSettings.EnableRunStatusCheck);

            string[] timeS = GetRunOCCTime(configSettings);
            configSettings.LastRunOCC = timeS[0];
            configSettings.NextRunOCC = timeS[1];
            this.ConfigSettings = configSettings;

            // Audit mode keeps the new settings only in memory, where later GetConfigSetting calls
            // find them.
            if (!AuditMode.InAudit())
            {
                this.SaveSettingToFile(configSettings);
            }
            else
            {
                if (_configSettingsTemp == null)
                {
                    _configSettingsTemp = new OCCConfigSettings();
                }
                _configSettingsTemp = configSettings;
            }
            // ToggleCollector runs on its own thread, so the caller does not wait on the agent
            // connection, which can retry for about 100 seconds. Any failure there is ignored, and
            // the toggle runs in audit mode as well.
            Thread t = new Thread(new ThreadStart(() =>//开新线程专门来解决切换开关的问题.
                {
                    try
                    {
                        CallAgent(agent => agent.ToggleCollector(configSettings.EnablePerfMonitor));
                    }
                    catch (Exception)
                    {
                    }
                }));
                t.Start();

        }

        /// <summary>
        /// reset configuration settings file
        /// </summary>
        public OCCConfigSettings RestoreConfigSetting()
        {
            OCCConfigSettings configSettings = new OCCConfigSettings();
            // Defaults come from the shipped language-folder file or from built-in values, with
            // fresh run-time texts. Nothing is saved, no file is copied because copyFlag is false,
            // and the task is left as it is; SaveConfigSetting does those things.
            configSettings = GetDefaultConfigurationSettings(false);
            string[] timeS = GetRunOCCTime(configSettings);
            configSettings.LastRunOCC = timeS[0];
            configSettings.NextRunOCC = timeS[1];
            return configSettings;
        }

        /// <summary>
        /// Reads defaults from the config file shipped in the language folder, using the same
        /// element rules as ParseConfigurationFile. With copyFlag set and no data-folder file yet,
        /// the shipped file is first copied there, creating the folder if needed. Without a shipped
        /// file, built-in values apply: status check and monitor on, day 0, hour 12, monthly.
        /// </summary>
        private OCCConfigSettings GetDefaultConfigurationSettings(bool copyFlag)
        {
            string configFileName = string.Empty;
            OCCConfigSettings configSettings = new OCCConfigSettings();
            if (null == _localSupport)
                _localSupport = AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationSupport>();

            configFileName = Path.Combine(_localSupport.GetLangPath(), CONFIGURATION_FILE_NAME);

            if (File.Exists(configFileName))
            {
                // The existence check keeps File.Copy, which does not overwrite, from throwing,
                // and leaves an existing data file intact.
                if (copyFlag && !File.Exists(_configFile))
                {
                    // Folder part of the data file path, up to its last backslash.
                    string dirPath = _configFile.Substring(0, _configFile.LastIndexOf("\\"));

                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    File.Copy(configFileName, _configFile);
                }

                string LastRunOCC = string.Empty;
                string NextRunOCC = string.Empty;
                string OptionOneRunDay = string.Empty;
                string OptionOneRunTime = string.Empty;
                // An interval element with an unrecognized word leaves this at Monthly.
                ScheduleInterval OptionInterval = ScheduleInterval.Monthly;
                StreamReader reader = new StreamReader(configFileName);
                XmlReader xmlReader = XmlReader.Create(reader);
                // Walks every node and matches settings by element name only, reading the value
                // attribute wherever the element sits. A parse error on one node, such as a bad
                // bool or int, is caught and skipped, leaving that setting as it was.
                while (xmlReader.Read())
                {
                    try
                    {
                        if (xmlReader.Name == RUN_STATUS_CHECK)
                        {
                            // A missing value attribute reads as false.
                            configSettings.EnableRunStatusCheck = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }

                        if (xmlReader.Name == LAST_RUN_TIME)
                        {
                            LastRunOCC = xmlReader[VAULE];

                            if (string.IsNullOrEmpty(LastRunOCC))
                            {
                                configSettings.LastRunOCC = DASHES;
                            }
                            else
                            {
                                configSettings.LastRunOCC = LastRunOCC;
                            }
                        }

                        if (xmlReader.Name == NEXT_RUN_TIME)
                        {
                            NextRunOCC = xmlReader[VAULE];

                            // An empty stored next-run value is filled in from the agent, and
                            // stays empty if the agent is unreachable.
                            if (string.IsNullOrEmpty(NextRunOCC))
                            {
                                string NextRunTime = string.Empty;
                                CallAgent(agent => NextRunTime = agent.GetNextRunTime());
                                configSettings.NextRunOCC = NextRunTime;
                            }
                            else
                            {
                                configSettings.NextRunOCC = NextRunOCC;
                            }
                        }
                        // RunPerfMonitor and the older RunIntelMonitor both set EnablePerfMonitor;
                        // if both appear, the later one in the file wins.
                        if (xmlReader.Name == RUN_Perf_Monitor)
                        {
                            configSettings.EnablePerfMonitor = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }
                        else if (xmlReader.Name == RUN_Intel_Monitor)
                        {
                            configSettings.EnablePerfMonitor = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }

                        if (xmlReader.Name == OptionOne_Run_Day)
                        {
                            OptionOneRunDay = xmlReader[VAULE];

                            // An empty day or hour means 0. UpdateTaskScheduler maps the day 0–6
                            // to Sunday–Saturday and takes the hour mod 24.
                            if (string.IsNullOrEmpty(OptionOneRunDay))
                            {
                                configSettings.OptionOneRunDay = 0;
                            }
                            else
                            {
                                configSettings.OptionOneRunDay = int.Parse(OptionOneRunDay);
                            }
                        }

                        if (xmlReader.Name == OptionOne_Run_Time)
                        {
                            OptionOneRunTime = xmlReader[VAULE];
                            if (string.IsNullOrEmpty(OptionOneRunTime))
                            {
                                configSettings.OptionOneRunTime = 0;
                            }
                            else
                            {
                                configSettings.OptionOneRunTime = int.Parse(OptionOneRunTime);
                            }
                        }

                        if (xmlReader.Name == OptionOne_Run_Interval)
                        {
                            // A missing value attribute makes Equals throw on null, which the
                            // catch below skips.
                            if (xmlReader[VAULE].Equals("Weekly"))
                            {
                                OptionInterval = ScheduleInterval.Weekly;
                            }
                            else if (xmlReader[VAULE].Equals("BiWeekly"))
                            {
                                OptionInterval = ScheduleInterval.BiWeekly;
                            }
                            else if (xmlReader[VAULE].Equals("Monthly"))
                            {
                                OptionInterval = ScheduleInterval.Monthly;
                            }
                            configSettings.OptionInterval = OptionInterval;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                reader.Close();
                xmlReader.Close();
            }
            else
            {
                configSettings.EnableRunStatusCheck = true;
                configSettings.EnablePerfMonitor = true;

                configSettings.OptionOneRunDay = 0;
                configSettings.OptionOneRunTime = 12;
                configSettings.OptionInterval = ScheduleInterval.Monthly;
            }

            return configSettings;
        }

        /// <summary>
        /// Parse configuration setting file.
        /// </summary>
        /// <returns></returns>
        public OCCConfigSettings ParseConfigurationFile()
        {
            // Reads the settings from the program data file with the same element-by-element rules
            // as GetDefaultConfigurationSettings. If that file is missing, the defaults are
            // returned, and the shipped copy, when present, is copied into place so
            // SaveSettingToFile later has a file to write.
            OCCConfigSettings configSettings = new OCCConfigSettings();
            if (File.Exists(_configFile))
            {
                string LastRunOCC = string.Empty;
                string NextRunOCC = string.Empty;
                string OptionOneRunDay = string.Empty;
                string OptionOneRunTime = string.Empty;
                ScheduleInterval OptionInterval = ScheduleInterval.Monthly;
                StreamReader reader = new StreamReader(_configFile);
                XmlReader xmlReader = XmlReader.Create(reader);
                while (xmlReader.Read())
                {
                    try
                    {
                        if (xmlReader.Name == RUN_STATUS_CHECK)
                        {
                            configSettings.EnableRunStatusCheck = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }

                        if (xmlReader.Name == LAST_RUN_TIME)
                        {
                            LastRunOCC = xmlReader[VAULE];

                            if (string.IsNullOrEmpty(LastRunOCC))
                            {
                                configSettings.LastRunOCC = DASHES;
                            }
                            else
                            {
                                configSettings.LastRunOCC = LastRunOCC;
                            }
                        }

                        if (xmlReader.Name == NEXT_RUN_TIME)
                        {
                            NextRunOCC = xmlReader[VAULE];

                            if (string.IsNullOrEmpty(NextRunOCC))
                            {
                                string NextRunTime = string.Empty;
                                // Stays empty when the agent cannot be reached, because CallAgent
                                // then runs nothing.
                                CallAgent(agent => NextRunTime = agent.GetNextRunTime());
                                configSettings.NextRunOCC = NextRunTime;
                            }
                            else
                            {
                                configSettings.NextRunOCC = NextRunOCC;
                            }
                        }

                        if (xmlReader.Name == RUN_Perf_Monitor)
                        {
                            configSettings.EnablePerfMonitor = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }
                        else if (xmlReader.Name == RUN_Intel_Monitor)
                        {
                            configSettings.EnablePerfMonitor = bool.Parse(xmlReader[VAULE] ?? false.ToString());
                        }

                        if (xmlReader.Name == OptionOne_Run_Day)
                        {
                            OptionOneRunDay = xmlReader[VAULE];
                            if (string.IsNullOrEmpty(OptionOneRunDay))
                            {
                                configSettings.OptionOneRunDay = 0;
                            }
                            else
                            {
                                configSettings.OptionOneRunDay = int.Parse(OptionOneRunDay);
                            }
                        }

                        if (xmlReader.Name == OptionOne_Run_Time)
                        {
                            OptionOneRunTime = xmlReader[VAULE];
                            if (string.IsNullOrEmpty(OptionOneRunTime))
                            {
                                configSettings.OptionOneRunTime = 0;
                            }
                            else
                            {
                                configSettings.OptionOneRunTime = int.Parse(OptionOneRunTime);
                            }
                        }

                        if (xmlReader.Name == OptionOne_Run_Interval)
                        {
                            if (xmlReader[VAULE].Equals("Weekly"))
                            {
                                OptionInterval = ScheduleInterval.Weekly;
                            }
                            else if (xmlReader[VAULE].Equals("BiWeekly"))
                            {
                                OptionInterval = ScheduleInterval.BiWeekly;
                            }
                            else if (xmlReader[VAULE].Equals("Monthly"))
                            {
                                OptionInterval = ScheduleInterval.Monthly;
                            }
                            configSettings.OptionInterval = OptionInterval;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                reader.Close();
                xmlReader.Close();
            }
            else
            {
                // copyFlag true puts the shipped file into the data folder, so the next call
                // parses that file instead.
                configSettings = GetDefaultConfigurationSettings(true);
            }

            return configSettings;
        }


        /// <summary>
        /// Writes the settings into the existing data file in two passes. First, XmlDocument
        /// renames an old RunIntelMonitor element to RunPerfMonitor in place and saves. Then
        /// XMLWrapper writes the values by position. When the file does not exist, nothing is
        /// written.
        /// </summary>
        public void SaveSettingToFile(OCCConfigSettings setting)
        {
            string LastRunOCC = string.Empty;
            // Flags are written as lowercase text, which bool.Parse reads back.
            string EnableRunStatusCheck = "true";
            string EnablePerfMonitor = "true";
            if (setting.EnableRunStatusCheck == false)
            {
                EnableRunStatusCheck = "false";
            }
            if (setting.EnablePerfMonitor == false)
            {
                EnablePerfMonitor = "false";
            }
            if (File.Exists(_configFile))//whether IDS need us to replace the xml element name from Intel to Perf?(8.2.20)
            {
                XmlDocument xmlSetting = new XmlDocument();
                // A null resolver stops Load from resolving external DTDs or entities.
                xmlSetting.XmlResolver = null;
                xmlSetting.Load(_configFile);

                XmlNodeList nodeList = xmlSetting.DocumentElement.GetElementsByTagName(ONE_CLICK_CARE_SETTING);
                foreach (XmlNode aa in nodeList)
                {
                    XmlElement OneClickCareNode = (XmlElement)aa;
                    XmlNodeList children = OneClickCareNode.ChildNodes;
                    foreach (XmlNode bb in children)
                    {
                        // The cast needs every child here to be an element; any other node type
                        // throws.
                        XmlElement node = (XmlElement)bb;
                        if (node.Name.Equals(RUN_Intel_Monitor))
                        {
                            XmlElement replaceNode = xmlSetting.CreateElement(RUN_Perf_Monitor);
                            XmlAttribute targetAttr = xmlSetting.CreateAttribute(VAULE);
                            // With more than one attribute, the old value and visible attributes
                            // are carried over; otherwise both are set to "true".
                            if (node.Attributes.Count > 1)
                            {
                                targetAttr.Value = node.Attributes[VAULE].Value;
                            }
                            else
                            {
                                targetAttr.Value = "true";
                            }
                            XmlAttribute extAttr = xmlSetting.CreateAttribute("visible");
                            if (node.Attributes.Count > 1)
                            {
                                extAttr.Value = node.Attributes["visible"].Value;
                            }
                            else
                            {
                                extAttr.Value = "true";
                            }
                            replaceNode.Attributes.Append(targetAttr);
                            replaceNode.Attributes.Append(extAttr);
                            // The new element takes the old one's place, which matters because the
                            // second pass writes values by position.
                            OneClickCareNode.InsertAfter(replaceNode, bb);
                            OneClickCareNode.RemoveChild(node);
                            // Leaves the loop right after the child list changed, so one element
                            // per setting node is renamed.
                            break;
                        }
                    }
                }
                xmlSetting.Save(_configFile);
            }
            XMLWrapper xml = new XMLWrapper();
            if (File.Exists(_configFile) && xml.LoadXmlFile(_configFile))
            {
                XMLWrapper child = xml.FindChild(ONE_CLICK_CARE_SETTING);
                // The seven values go to successive siblings starting from the wrapper's current
                // node, in this fixed order: status check, last run, next run, monitor, day, hour,
                // interval. Element names are not checked, so the file's child order must match.
                if (child != null && child.FirstChild2())
                {
                    // SetChildNodeVaule skips empty strings and keeps the file's value, but still
                    // moves on, so the later values stay aligned.
                    child = SetChildNodeVaule(child, EnableRunStatusCheck);
                    child = SetChildNodeVaule(child, setting.LastRunOCC);
                    child = SetChildNodeVaule(child, setting.NextRunOCC);
                    child = SetChildNodeVaule(child, EnablePerfMonitor);
                    child = SetChildNodeVaule(child, setting.OptionOneRunDay.ToString());
                    child = SetChildNodeVaule(child, setting.OptionOneRunTime.ToString());
                    // Written as the enum name, which the parsers match as Weekly, BiWeekly or
                    // Monthly.
                    child = SetChildNodeVaule(child, setting.OptionInterval.ToString());
                }
                xml.GetRoot2();
                xml.SaveXml(_configFile);
            }
        }

        /// <summary>
        /// Writes value into the current node's value attribute unless it is null or empty, then
        /// returns the next sibling. A null node comes back unchanged, so writes stop once
        /// NextSibling yields null.
        /// </summary>
        private XMLWrapper SetChildNodeVaule(XMLWrapper xml, string value)
        {
            if (xml != null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    xml.UpdateAttribute(VAULE, value);
                }
                xml = xml.NextSibling();
            }
            return xml;
        }

        #region address next run time

        /// <summary>
        /// Get next run time for OCC.
        /// </summary>
        /// <returns></returns>
        public string GetNextRunTime()
        {
            // Builds year/MM/dd HH:mm:ss text field by field, so the result does not depend on
            // culture date formats. A -1 from the native call leaves the calendar minimum, and any
            // exception, including a failed native load, gives an empty string.
            string nextTime = string.Empty;

            try
            {
                CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.ToString());
                DateTime lastEventTime = culture.Calendar.MinSupportedDateTime;
                double time = -1;
                time = GetTaskNextRunTime();
                if (time != -1)
                    lastEventTime = DateTime.FromOADate(time);

                nextTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", lastEventTime.Year, lastEventTime.Month,
                                        lastEventTime.Day, lastEventTime.Hour, lastEventTime.Minute, lastEventTime.Second);
            }
            catch
            {
                nextTime = string.Empty;
            }
            return nextTime;
        }

        /// <summary>
        /// Drops unsaved edits by reloading the settings as GetConfigSetting does, which also
        /// rebuilds the task.
        /// </summary>
        public OCCConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        /// <summary>
        /// Edits a Task Scheduler definition. StartBoundary under Triggers/CalendarTrigger gets the
        /// new hour, and for interval "1" or "2" ScheduleByWeek also gets that WeeksInterval and a
        /// single DaysOfWeek day. Interval "4" changes only the start time, and any other interval
        /// changes nothing. Returns false when anything throws, including a missing node.
        /// </summary>
        public bool updateXML(string taskFile, string hour, string weekday, string interval)
        {
            bool ismodifyXmlAccessed = true;
            try
            {
                XmlDocument xmldom = new XmlDocument();
                xmldom.XmlResolver = null;
                xmldom.Load(taskFile);
                XmlNode root = xmldom.DocumentElement;
                XmlNode daysOfWeek = null;
                XmlNode weeksInterval = null;
                XmlNode startBoundary = null;
                // A missing step makes the next GetChildWithTag return null. For "4",
                // ScheduleByWeek may be absent because only startBoundary is used, while a missing
                // StartBoundary throws below.
                root = GetChildWithTag("Triggers", root);
                root = GetChildWithTag("CalendarTrigger", root);
                startBoundary = GetChildWithTag("StartBoundary", root);
                root = GetChildWithTag("ScheduleByWeek", root);
                weeksInterval = GetChildWithTag("WeeksInterval", root);
                daysOfWeek = GetChildWithTag("DaysOfWeek", root);
                string timeStr = startBoundary.InnerText;
                if (!string.IsNullOrEmpty(timeStr))
                {
                    // Keeps the date and the 'T'. With hour "08:00" and a start of
                    // <date>T15:00:00, the result is <date>T08:00:00. Without a 'T', IndexOf gives
                    // -1 and the prefix is empty.
                    timeStr = timeStr.Substring(0, timeStr.IndexOf('T') + 1);
                    timeStr = timeStr + hour + ":00";
                }
                else
                {
                    //e.g. "2010-07-22T15:00:00"
                    timeStr = "2010-07-22T" + hour + ":00";
                }
                switch (interval)
                {
                    case "1":
                    case "2":
                        {
                            startBoundary.InnerText = timeStr;
                            // Created in the root's namespace so the saved element carries no
                            // empty xmlns.
                            XmlNode dayNode = xmldom.CreateElement(weekday, xmldom.DocumentElement.NamespaceURI);
                            // Clears any previous days, so exactly one weekday remains.
                            daysOfWeek.RemoveAll();
                            daysOfWeek.AppendChild(dayNode);
                            weeksInterval.InnerText = interval;

                            break;
                        }
                    case "4":
                        {
                            startBoundary.InnerText = timeStr;
                            break;
                        }

                    default: break;
                }

                xmldom.Save(taskFile);
            }
            catch (Exception)
            {
                ismodifyXmlAccessed = false;
            }
            return ismodifyXmlAccessed;
        }

        /// <summary>
        /// Returns the first direct child whose Name equals tag. Returns null when the parent is
        /// null, has no children or has no match; it does not search deeper.
        /// </summary>
        public XmlNode GetChildWithTag(string tag, XmlNode firstNode)
        {
            XmlNode result = null;
            if (firstNode != null && firstNode.HasChildNodes)
            {
                XmlNode childNode = firstNode.FirstChild;
                do
                {
                    if (childNode.Name == tag)
                    {
                        result = childNode;
                        break;
                    };
                    childNode = childNode.NextSibling;
                }
                while (childNode != null);
            }
            return result;
        }

        /// <summary>
        /// Maps 0–6 to Sunday–Saturday, the DaysOfWeek element names. Any other index gives an
        /// empty string, which makes CreateElement throw for a weekly interval, so updateXML
        /// returns false.
        /// </summary>
        public string getWeekString(int weekindex)
        {
            string resultString = string.Empty;
            switch (weekindex)
            {
                case 0:
                    {
                        resultString = "Sunday";
                        break;
                    }
                case 1:
                    {
                        resultString = "Monday";
                        break;
                    }
                case 2:
                    {
                        resultString = "Tuesday";
                        break;
                    }
                case 3:
                    {
                        resultString = "Wednesday";
                        break;
                    }
                case 4:
                    {
                        resultString = "Thursday";
                        break;
                    }
                case 5:
                    {
                        resultString = "Friday";
                        break;
                    }
                case 6:
                    {
                        resultString = "Saturday";
                        break;
                    }
                default: break;
            }
            return resultString;
        }
        #endregion


        /// <summary>
        /// The task definitions ship in the language folder; the data folder's copy, which the
        /// schedule is written into, is made from it on first use. The shipped definition names
        /// VCAdmin.exe alone: the copy names it in the program folder and runs it there.
        /// </summary>
        private void CopyTaskFile(string taskFile)
        {
            // An existing copy is kept, so the schedule that updateXML wrote into it survives.
            if (File.Exists(taskFile))
                return;
            if (null == _localSupport)
                _localSupport = AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationSupport>();
            // The shipped definition has the same file name, under the language folder's Config
            // subfolder.
            string shipped = Path.Combine(_localSupport.GetLangPath(), "Config\\" + taskFile.Substring(taskFile.LastIndexOf("\\") + 1));
            if (File.Exists(shipped))
            {
                Directory.CreateDirectory(taskFile.Substring(0, taskFile.LastIndexOf("\\")));
                XmlDocument definition = new XmlDocument();
                definition.Load(shipped);
                // Uses the first Exec element. Its Command must exist, while WorkingDirectory is
                // added if missing. VCProgramFilesPath is joined to the file name without a
                // separator.
                XmlNode exec = definition.GetElementsByTagName("Exec")[0];
                GetChildWithTag("Command", exec).InnerText = VCPathManager.VCProgramFilesPath + "VCAdmin.exe";
                XmlNode folder = GetChildWithTag("WorkingDirectory", exec) ?? exec.AppendChild(definition.CreateElement("WorkingDirectory", definition.DocumentElement.NamespaceURI));
                folder.InnerText = VCPathManager.VCProgramFilesPath;
                definition.Save(taskFile);
            }
        }

        /// <summary>
        /// Calls the agent's task service: in the agent host itself in process, from any other
        /// host through its proxy once the agent runs.
        /// </summary>
        private void CallAgent(Action<ITaskAgentServiceContract> call)
        {
            // Inside the agent host a new AgentTask is called directly, with no pipe.
            if (AppCore.HostProcess == VCHostProcess.VCAgentServer)
            {
                call(new AgentTask());
                return;
            }
            // If the agent service does not open or the proxy never opens, call is not run, so
            // callers keep their initial values, such as an empty next-run string. Each call gets
            // its own proxy, which is closed afterwards.
            if (VCCommonFunc.Instance.OpenVCAgentServic())
            {
                AgentTaskProxy agentProxy = new AgentTaskProxy();
                if (tryOpenAgentHost(ref agentProxy))
                {
                    call(agentProxy);
                    agentProxy.Close();
                }
            }
        }

        /// <summary>
        /// Tries up to 100 opens, one second apart, aborting and replacing the proxy after each
        /// failure; the ref parameter hands the working proxy back. Returns false after the 100th
        /// failure.
        /// </summary>
        private bool tryOpenAgentHost(ref AgentTaskProxy agentProxy)
        {
            bool isOpen = true;

            int count = 0;
            for (count = 0; count < 100; count++)
            {
                try
                {
                    agentProxy.Open();
                }
                catch
                {
                    agentProxy.Abort();
                    agentProxy = new AgentTaskProxy();
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            if (count == 100)
                isOpen = false;

            return isOpen;
        }
        /// <summary>
        /// Deletes the scheduled task through schtasks. Only when the status check is on does it
        /// copy and edit the definition file for the interval and recreate the task from it. Weekly
        /// and BiWeekly share one file, told apart by WeeksInterval 1 or 2, and Monthly uses its
        /// own. Any exception is swallowed.
        /// </summary>
        public void UpdateTaskScheduler(ScheduleInterval configInterval, int hourtime, int daytime, bool isonecheckboxchecked)
        {
            try
            {

                string hour = string.Empty;
                // Hour mod 24, zero-padded: 8 gives "08:00", and 27 gives "03:00".
                int timetrans = hourtime % 24;
                if (timetrans < 10)
                {
                    hour = "0" + timetrans.ToString() + ":00";//格式是"08:00"
                }
                else
                {
                    hour = timetrans.ToString() + ":00";
                }
                // /F deletes without asking for confirmation.
                string args = "/Delete /TN \"Sony Corporation\\VAIO Care\\VCOneClick\" /F";

                KnownPathManager knownpath = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                string s = knownpath.GetSystem32Path() + "\\schtasks.exe";

                //remove existed task
                // The full schtasks path is put in front of the arguments as well as passed as
                // the program; it runs in its own folder.
                string deleteArgs = s + " " + args;
                // The delete runs on every call, even when no task exists yet, and its outcome is
                // not checked.
                CallAgent(agent => agent.LaunchProgramByVCAgent(s, deleteArgs, knownpath.GetSystem32Path(), true));
                //只有开启状态检查才去修改管理计划任务
                if (isonecheckboxchecked)
                {
                    // /xml reads the task from the definition file whose quoted path is appended
                    // below.
                    StringBuilder sb = new StringBuilder("/Create /TN \"Sony Corporation\\VAIO Care\\VCOneClick\" /xml ");
                    switch (configInterval)
                    {
                        case ScheduleInterval.Weekly:
                            {
                                string zonepath = MiteVel.Utilities.VCUtilities.VCPathManager.VCOneClickWeeklyXmlFilePath;
                                CopyTaskFile(zonepath);
                                updateXML(zonepath, hour, getWeekString(daytime), "1");//1为weekly
                                args = sb.Append("\"").Append(zonepath).Append("\"").ToString();
                                break;
                            }
                        case ScheduleInterval.BiWeekly:
                            {
                                string zonepath = MiteVel.Utilities.VCUtilities.VCPathManager.VCOneClickWeeklyXmlFilePath;
                                CopyTaskFile(zonepath);
                                updateXML(zonepath, hour, getWeekString(daytime), "2");//2为bi-weekly
                                args = sb.Append("\"").Append(zonepath).Append("\"").ToString();
                                break;
                            }
                        case ScheduleInterval.Monthly:
                            {
                                string zonepath = MiteVel.Utilities.VCUtilities.VCPathManager.VCOneClickMonthlyXmlFilePath;
                                CopyTaskFile(zonepath);
                                // Monthly still passes a weekday, which updateXML ignores for "4".
                                updateXML(zonepath, hour, getWeekString(daytime), "4");//4为monthly
                                args = sb.Append("\"").Append(zonepath).Append("\"").ToString();
                                break;
                            }
                    }
                    // For an interval outside the three cases, args still holds the /Delete
                    // arguments.
                    string createArgs = s + " " + args;
                    CallAgent(agent => agent.LaunchProgramByVCAgent(s, createArgs, knownpath.GetSystem32Path(), true));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
