/*
 * Keeps a history of per-session power durations in TimeRemain.xml under the program data path,
 * and turns that history into metric entries. SaveXMLFile loads or rebuilds the document in the
 * shared _xmlwrap field, calling CreateFile or DeleteXmlFile as needed, then puts a new TimeLength
 * record at the front of TimeInfo. WriteLogItem later reads the same file through XmlDocument and
 * passes its first root child to UploadList. UploadList gives each record a span between adjacent
 * StartUpDate values and logs six values, each changed from "H:MM:SS" text to seconds by
 * CultureTimeLength.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using Microsoft.Win32;
using System.Management;
using System.Xml;
using WelbeLio.Metrics;
using WelbeLio.APIs;

namespace CollectPOTDataBL
{
    /// <summary>
    /// Methods that touch the file share one path built from VCPathManager.VCProgramDataPath and
    /// "TimeRemain.xml", so they must agree on it.
    /// </summary>
    public class CollectPOTDataXML
    {
        /// <summary>
        /// create a new xml file
        /// </summary>
        private bool CreateFile()
        {
            // Any exception from the wrapper leaves this false, so callers can tell that the
            // skeleton was not built.
            bool result = false;
            try
            {
                // Clearing first drops whatever a failed load or an earlier save left in the
                // shared wrapper before the root is defined again.
                _xmlwrap.Clear();
                _xmlwrap.Tag = "TimeNode";
                _xmlwrap.Encoding = "utf-8";
                _xmlwrap.Standalone = true;
                _xmlwrap.AddAttribute("version", "1.0");

                // The empty TimeInfo element is the container that SaveXMLFile fills with
                // TimeLength records.
                _xmlwrap.NewChild("TimeInfo", "");
                // This ends the way the load path in SaveXMLFile ends, with TimeInfo located,
                // before SaveXMLFile adds a record.
                _xmlwrap.FirstChild2();
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// save time to xml
        /// </summary>
        /// <param name="collectDate">The time when the AwakeTime is recorded.</param>
        /// <param name="awakeTime">awake time</param>
        /// <param name="sleepTime">sleep time</param>
        public bool SaveXMLFile(string collectDate, string awakeTime, string sleepTime, string csBy,
            string fastStartUpTime, string hibernateTime, string totalLength)
        {
            // This stays false unless the final SaveXml reports success, so a failure at any
            // earlier step, thrown or not, returns false.
            bool result = false;
            string pathFile = VCPathManager.VCProgramDataPath;
            try
            {
                // The directory is created on demand, so the first save on a machine also works.
                if (!Directory.Exists(pathFile))
                {
                    Directory.CreateDirectory(pathFile);
                }

                string filePath = Path.Combine(pathFile, "TimeRemain.xml");
                bool create = true;
                if (File.Exists(filePath))
                {
                    // A file that exists but will not load is deleted and a fresh wrapper is used,
                    // so one corrupt file does not block every later save.
                    if (!_xmlwrap.LoadXmlFile(filePath))
                    {                        
                        DeleteXmlFile();
                        // The wrapper is replaced because the failed load may have left it in a
                        // partial state.
                        _xmlwrap = new XMLWrapper();
                    }
                    else
                    {
                        create = false;
                        // A readable file that lacks TimeInfo gets the element added back, so the
                        // record below still has a parent.
                        if (!_xmlwrap.FindChild2("TimeInfo"))
                        {
                            _xmlwrap.NewChild("TimeInfo", "");
                            _xmlwrap.FindChild2("TimeInfo");
                        }
                    }
                }

                if (create)
                {
                    // This runs when there was no file, or when an unreadable one was just
                    // deleted.
                    CreateFile();
                }

                // Inserting at the front keeps records newest first, the order that UploadList
                // depends on.
                _xmlwrap.NewChildToFirst("TimeLength", "");
                _xmlwrap.FindChild2("TimeLength");
                // StartUpDate is stored exactly as the caller formats it, for example "2014/03/05
                // 08:00:00", and UploadList later parses it with Convert.ToDateTime.
                _xmlwrap.AddAttribute("StartUpDate", collectDate);
                
                // The four power-on durations go on one child element, and the two power-off
                // durations go on a sibling below.
                XMLWrapper timeNode = _xmlwrap.NewChild("PowerOnTime", "");
                timeNode.FindChild2("PowerOnTime");
                timeNode.AddAttribute("AwakeTime", awakeTime);
                timeNode.AddAttribute("SleepTime", sleepTime);
                timeNode.AddAttribute("ConnectedStandBy", csBy);
                timeNode.AddAttribute("TotalLength", totalLength);

                XMLWrapper offTimeNode = _xmlwrap.NewChild("PowerOffTime", "");

                offTimeNode.FindChild2("PowerOffTime");
                offTimeNode.AddAttribute("FastStartUpTime", fastStartUpTime);
                offTimeNode.AddAttribute("HibernateTime", hibernateTime);

                // The whole document is rewritten on each call, so every earlier record is written
                // again along with the new one.
                if (_xmlwrap.SaveXml(filePath))
                {
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// delete a file
        /// </summary>
        public void DeleteXmlFile()
        {
            // Errors are swallowed, so a locked or missing file leaves this silent.
            try
            {
                string filePath = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// log the saved items to metrics
        /// </summary>
        public void WriteLogItem()
        {
            try
            {
                string filePath = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
                if (!File.Exists(filePath))
                {
                    return;
                }

                // The file is read with a separate XmlDocument rather than _xmlwrap, so a save in
                // progress has no effect on what is read here.
                System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
                // A malformed file throws here, and the catch below turns that into logging
                // nothing.
                xdoc.Load(filePath);
                System.Xml.XmlElement rootNode = xdoc.DocumentElement;
                if (rootNode == null)
                {
                    return;
                }
                // Only the first child of the root is examined, and UploadList does nothing unless
                // its name is TimeInfo.
                System.Xml.XmlNode childNode = rootNode.FirstChild;
                UploadList(childNode);
               
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Each TimeLength child spans from its own StartUpDate to the previous (newer) sibling's
        /// StartUpDate, or to now for the first child. Six metrics are logged for that span, one
        /// per stored duration.
        /// </summary>
        private void UploadList(System.Xml.XmlNode node)
        {
            try
            {
                // The name check ignores case, so "timeinfo" also matches.
                if (node.Name.ToUpperInvariant().Equals("TIMEINFO"))
                {
                    string preStartUpDate = string.Empty;
                    string curStartUpDate = string.Empty;
                    // These start at the current moment, so a first record without attributes
                    // spans roughly no time at all.
                    DateTime preTime = DateTime.Now;
                    DateTime preUTCTime = DateTime.UtcNow;
                    DateTime curTime = DateTime.Now;
                    DateTime curUTCTime = DateTime.UtcNow;
                    // The build version is read once and used as Area for every entry.
                    string area = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetBuildVersion();
                    int count = node.ChildNodes.Count;
                    for (int i = 0; i < count; i++)
                    {
                        System.Xml.XmlNode itemNode = node.ChildNodes[i];
                        // A record with no attributes keeps the start time of the record before
                        // it.
                        if (itemNode.Attributes.Count != 0)
                        {
                            preStartUpDate = itemNode.Attributes["StartUpDate"].Value;
                            // Convert.ToDateTime parses with the current culture, so StartUpDate
                            // must be in a form that this culture accepts.
                            preTime = Convert.ToDateTime(preStartUpDate);
                            // The wall-clock fields are relabelled as UTC without any conversion,
                            // and milliseconds are dropped. For example, a local 08:00:00 becomes
                            // 08:00:00 UTC.
                            preUTCTime = new DateTime(preTime.Year, preTime.Month, preTime.Day, preTime.Hour,
                                preTime.Minute, preTime.Second, DateTimeKind.Utc);
                        }

                        if (i == 0)
                        {
                            // For the newest record curTime is left alone and only curUTCTime moves
                            // to now. The order check below then compares against whatever curTime
                            // held before.
                            curUTCTime = DateTime.UtcNow;
                        }
                        else
                        {
                            
                            // Index i - 1 holds the newer neighbour. With records A (03/06 09:00)
                            // and B (03/05 08:00), A spans 03/06 09:00 to now and B spans 03/05
                            // 08:00 to 03/06 09:00.
                            System.Xml.XmlNode nextNode = node.ChildNodes[i - 1];
                            if (nextNode.Attributes.Count != 0)
                            {
                                curStartUpDate = nextNode.Attributes["StartUpDate"].Value;
                                curTime = Convert.ToDateTime(curStartUpDate);
                                curUTCTime = new DateTime(curTime.Year, curTime.Month, curTime.Day, curTime.Hour,
                                    curTime.Minute, curTime.Second, DateTimeKind.Utc);
                            }
                        }
               
                        // The file is newest first, so the previous sibling is normally newer. Only
                        // an out-of-order record, whose span end is earlier than its start, stops
                        // the loop.
                        if (curTime < preTime)
                        {
                            break;
                        }
                    
                        // All six entries share one span and differ only in Action, which names
                        // the stored attribute whose value they carry.
                        BaseMetricEntry metricEntry1 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "AwakeTime",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };

                        BaseMetricEntry metricEntry2 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "SleepTime",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };

                        BaseMetricEntry metricEntry3 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "ConnectedStandBy",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };

                        BaseMetricEntry metricEntry4 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "TotalLength",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };


                        BaseMetricEntry metricEntry5 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "FastStartUpTime",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };

                        BaseMetricEntry metricEntry6 = new BaseMetricEntry()
                        {
                            NewApplicationID = "VAIO Care",
                            Area = area,
                            Function = "CollectData",
                            Action = "HibernateTime",
                            AggregationType = AggregationType.LATEST,
                            StartTicks = preUTCTime.Ticks,
                            EndTicks = curUTCTime.Ticks,
                            ResolutionInSeconds = 2592000,
                        };

                        // The skip flag is set only by CultureTimeLength when a value contains
                        // "-".
                        bool skip = false;

                        // A missing attribute throws NullReferenceException. That ends the loop
                        // over all remaining records, while metrics already logged remain logged.
                        foreach (System.Xml.XmlNode child in itemNode.ChildNodes)
                        {
                            string value = child.Name;
                            switch (value)
                            {
                                case "PowerOnTime":
                                    {
                                        // A child with no attributes is passed over, and the loop
                                        // continues with the next child.
                                        if (0 == child.Attributes.Count)
                                        {
                                            continue;
                                        }

                                        // Only AwakeTime is checked. A negative AwakeTime skips
                                        // all four power-on metrics, while later negative values
                                        // are logged as 0 seconds.
                                        skip = false;
                                        metricEntry1.Value = CultureTimeLength(child.Attributes["AwakeTime"].Value, ref skip);
                                        if (skip)
                                        {
                                            continue;
                                        }
                                        MetricsController.LogItem(metricEntry1, false);

                                        metricEntry2.Value = CultureTimeLength(child.Attributes["SleepTime"].Value, ref skip);
                                        MetricsController.LogItem(metricEntry2, false);

                                        metricEntry3.Value = CultureTimeLength(child.Attributes["ConnectedStandBy"].Value, ref skip);
                                        MetricsController.LogItem(metricEntry3, false);

                                        metricEntry4.Value = CultureTimeLength(child.Attributes["TotalLength"].Value, ref skip);
                                        MetricsController.LogItem(metricEntry4, false);
                                    }
                                    break;

                                case "PowerOffTime":
                                    {
                                        // As with PowerOnTime, an attribute-less element is
                                        // skipped. Here, however, skip is not checked, so a
                                        // negative value is logged as 0.
                                        if (0 == child.Attributes.Count)
                                        {
                                            continue;
                                        }

                                        metricEntry5.Value = CultureTimeLength(child.Attributes["FastStartUpTime"].Value, ref skip);
                                        MetricsController.LogItem(metricEntry5, false);

                                        metricEntry6.Value = CultureTimeLength(child.Attributes["HibernateTime"].Value, ref skip);
                                        MetricsController.LogItem(metricEntry6, false);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts "H:MM:SS" text into a number of seconds. For example, "27:05:09" gives 27*3600
        /// + 5*60 + 9 = 97509.
        /// </summary>
        private int CultureTimeLength(string value, ref bool skip)
        {
            int result = 0;

            // An empty or null value gives 0 and leaves skip unchanged.
            if (string.IsNullOrEmpty(value))
            { }
            else if (value.IndexOf("-") >= 0)
            {
                // Any "-" anywhere marks the value as negative. The result stays 0, and the caller
                // decides whether to drop it.
                skip = true;
            }
            else
            {
                // Text without a colon yields one part, so "90" counts as 90 hours. Any parts
                // after the third are ignored.
                string[] timeInfoArr = value.Split(new char[] { ':' });
                if (timeInfoArr.Length != 0)
                {
                    int hour = 0;
                    int min = 0;
                    int second = 0;

                    // A part that does not parse or is not positive adds nothing, so "x:10:05"
                    // gives 605.
                    if (int.TryParse(timeInfoArr[0], out hour))
                    {
                        if (hour > 0)
                        {
                            result = hour * 60 * 60;
                        }
                    }

                    if (timeInfoArr.Length > 1 && int.TryParse(timeInfoArr[1], out min))
                    {
                        if (min > 0)
                        {
                            result += min * 60;
                        }
                    }

                    if (timeInfoArr.Length > 2 && int.TryParse(timeInfoArr[2], out second))
                    {
                        if (second > 0)
                        {
                            result += second;
                        }
                    }
                }
            }

            // The sum is built in int, so the hour part is multiplied by 3600 without an overflow
            // check.
            return result;
        }

        /// <summary>
        /// This is shared by CreateFile and SaveXMLFile. It holds the last loaded or built document
        /// between calls and is replaced when a load fails.
        /// </summary>
        private XMLWrapper _xmlwrap = new XMLWrapper();
    }
}
