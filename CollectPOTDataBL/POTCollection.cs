using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using Microsoft.Win32;
using System.Management;
using System.Threading;

namespace CollectPOTDataBL
{
    /// <summary>
    /// Reads kernel power-on (12) and shutdown (13) events newer than the record number stored in
    /// the registry, and pairs each shutdown with its power-on. It subtracts sleep, hibernate, fast
    /// startup and connected standby spans taken from power events, then saves each period's
    /// totals.
    /// </summary>
    public class POTCollection
    {
        /// <summary>
        /// This structure save the info of event log.
        /// </summary>
        public struct EventLogInfo
        {
            public string EventCode;
            public string DetailsNumber;
            public string CurRecordNumber;
            public DateTime InfoTime;
        }

        /// <summary>
        /// Add time item to list. Shutdown time or Poweron time
        /// </summary>
        private void AddItemToList(string recordNum, string detailsNumber, string createTime, int classification)
        {
            try
            {
                EventLogInfo item = new EventLogInfo();

                //For other country condition, Jaja and Chinese is not support.
                CultureInfo cul = new CultureInfo("en-US");
                // The time string comes from InsertMark in ISO form such as
                // "2014-03-05T08:00:00.0000000+08:00". Parsing with en-US keeps it independent of
                // the user's culture.
                DateTime time = DateTime.Parse(createTime, cul);
                                              
                item.CurRecordNumber = recordNum;
                item.DetailsNumber = detailsNumber;
                item.InfoTime = time;
                // Classification 0 means shutdown and 1 means power-on. Any other value drops the
                // item. A parse failure also drops it silently.
                switch (classification)
                {
                    case 0:
                        {
                            _shutDownTimeList.Add(item);
                        }
                        break;
                    case 1:
                        {
                            _powerOnTimeList.Add(item);
                        }
                        break;
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Check whether the os is win8.
        /// </summary>
        /// <returns></returns>
        private static bool IsOSWin8()
        {
            Version myOS = new Version();
            Version win8 = new Version();
            try
            {
                OperatingSystem os = Environment.OSVersion;
                string version = os.Version.Major.ToString() + "." + os.Version.Minor.ToString();
                myOS = new Version(version);
                win8 = new Version("6.2");
            }
            catch{}
            
            // If version parsing throws, both versions stay as the default and compare equal, so
            // the check returns true.
            return (myOS >= win8) ? true : false;
        }
        /// <summary>
        /// This method is to calculate the length between sourseTime and targetTime.
        /// </summary>
        /// <param name="sourseTime"></param>
        /// <param name="targetTime"></param>
        private TimeSpan CalculateLength(DateTime sourseTime, DateTime targetTime)
        {
            // The result is the first argument minus the second, so the later time must come first
            // for a positive span.
            TimeSpan length = sourseTime - targetTime;
            return length;
        }
        /// <summary>
        /// Determine the last recordnumber exist in the registry
        /// </summary>
        private bool IsLastRecordNumberExistReg()
        {
           bool returnValue = false;
           RegistryKey key = null;
           try
           {
               key = Registry.LocalMachine.OpenSubKey("Software\\Sony Corporation\\PELVOVAN Care");
               if (key != null)
               {
                   // A value that is missing, empty or not a string counts as absent.
                   // CalculateAndSave then only seeds the registry and collects nothing this run.
                   _lastNodeHasCollected = key.GetValue("LastRecordNumber") as string;

                   if (!string.IsNullOrEmpty(_lastNodeHasCollected))
                   {
                       returnValue = true;
                   }
                   key.Close();
               }
           }
           catch
           { }
           return returnValue;
        }
        
        private void SetRegForLastRecordNum(string lastRecordNum)
        {
            IHighPrivilegeCommonFunc hpCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            if (hpCommonFunc != null)
            {
                hpCommonFunc.SetRegistryValue("LastRecordNumber", lastRecordNum);
            }
        }
        /// <summary>
        /// this function is used to compare record numbers given as text
        /// </summary>
        /// <param name="sourseA">sourse string</param>
        /// <param name="sourseB">compared string</param>
        /// <returns>if sourseA > sourseB, return true else return false</returns>
        private bool StringCMP(string sourseA, string sourseB)
        {
            bool result = false;
            //a number of more digits is the greater one; of as many digits, the one greater as text
            if (sourseA.Length != sourseB.Length ? sourseA.Length > sourseB.Length : string.CompareOrdinal(sourseA, sourseB) > 0)
            {
                result = true;
            }

            return result;
        }

        private void InsertMark(ref string source)
        {
            try
            {
                // Each insert shifts later positions, so this order is required. It turns WMI text
                // like "20140305080000.000000+480" into "2014-03-05T08:00:00.0000000+08:00": the
                // clock time is the offset's, given in minutes. A string too short makes it stop
                // midway and leaves the text partly converted.
                source = source.Insert(4, "-");
                source = source.Insert(7, "-");
                source = source.Insert(10, "T");
                source = source.Insert(13, ":");
                source = source.Insert(16, ":");
                int offset = int.Parse(source.Substring(26), CultureInfo.InvariantCulture);
                source = source.Substring(0, 26) + "0" + (offset < 0 ? "-" : "+") + TimeSpan.FromMinutes(Math.Abs(offset)).ToString(@"hh\:mm");
            }
            catch
            { }

        }

        private void CollectEventDetailFromEventLog(ManagementBaseObject time, out string createTime, out string recordNum)
        {
            createTime = time.GetPropertyValue("TimeWritten").ToString();
            recordNum = time.GetPropertyValue("RecordNumber").ToString();
            InsertMark(ref createTime);
        }


        /// <summary>
        /// change TimeSpan to string
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        private string ChangeTimeSpanToString(TimeSpan temp)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", 
                (temp.Days * 24 + temp.Hours), temp.Minutes, temp.Seconds );            
        }
        /// <summary>
        /// get the fist computer startup's event log's record number
        /// </summary>
        private void GetFisrtPowerOnTimeRecordNumber()
        {                        
            try
            {
                SelectQuery query = new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                // Only the first matching event returned is stored as the starting record number.
                foreach (ManagementBaseObject time in searcher.Get())
                {
                    string sourceName = time.GetPropertyValue("SourceName").ToString();

                    if (sourceName.Equals("Microsoft-Windows-Kernel-General"))
                    {
                        string createTime = string.Empty;
                        string recordNum = string.Empty;

                        CollectEventDetailFromEventLog(time, out createTime, out recordNum);

                        SetRegForLastRecordNum(recordNum);
                        break;
                    }                    

                }
            }
            catch{}
        }

        /// <summary>
        /// get the information of computer st up time from event log.
        /// </summary>
        private void GetPowerOnTimeInfo()
        {
            try
            {
                SelectQuery query = new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                foreach (ManagementBaseObject time in searcher.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    
                    CollectEventDetailFromEventLog(time, out createTime, out recordNum);

                    // Skips events numbered above the newest shutdown record seen this run. The
                    // loop stops at the first record at or below the last one collected.
                    if (StringCMP(recordNum, _lastNodeToCollected))
                    {
                        continue;
                    }

                    // Unlike the other queries, the record equal to the stored number is still
                    // kept.
                    if (StringCMP(_lastNodeHasCollected, recordNum))
                    {
                        break;
                    }
                    
                    string sourceName = time.GetPropertyValue("SourceName").ToString();

                    //if SourceName is right, add the item to list.
                    if (sourceName.Equals("Microsoft-Windows-Kernel-General"))
                    {
                        AddItemToList(recordNum,
                            "12", createTime, 1);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// get the information of computer shut down time from event log.
        /// </summary>
        private void GetShutDownTimeInfo()
        {
            try
            {
                SelectQuery query = new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '13'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                int count = 0;
                foreach (ManagementBaseObject time in searcher.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    
                    CollectEventDetailFromEventLog(time, out createTime, out recordNum);

                    // The first shutdown returned is taken as the newest one. It is saved to the
                    // registry before any filtering, so the next run starts from it even if this
                    // run fails later.
                    if (0 == count)
                    {
                        _lastNodeToCollected = recordNum;
                        SetRegForLastRecordNum(recordNum);
                        count++;
                    }

                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    string sourceName = time.GetPropertyValue("SourceName").ToString();

                    //if SourceName is right, add the item to list.
                    if (sourceName.Equals("Microsoft-Windows-Kernel-General"))
                    {
                        AddItemToList(recordNum,
                            "13", createTime, 0);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// get the resume and suspend event log infomation between specified periods.
        /// </summary>
        /// <param name="shutdownInfo">this is used to get the writtern time for shutdown event.</param>
        /// <param name="poweronInfo">this is used to get the writtern time for poweron event.</param>
        /// <param name="eventInfoList">the resume and suspend event list to filter.</param>
        /// <returns>return the resume and suspend which ditected in eventInfoList and between startInfo and resumeInfo.</returns>
        private List<EventLogInfo> GetResumeAndSuspendInfoList(EventLogInfo shutdownInfo, EventLogInfo poweronInfo, List<EventLogInfo> eventInfoList)
        {
            List<EventLogInfo> resultList = new List<EventLogInfo>();
            try
            {
                if (eventInfoList == null || eventInfoList.Count == 0)
                {
                    return resultList;
                }
                // Keeps events whose record number is above the power-on and not above the
                // shutdown, and whose time lies strictly between the two.
                resultList = eventInfoList.Where(item => (!string.IsNullOrEmpty(item.CurRecordNumber) &&
                    !string.IsNullOrEmpty(poweronInfo.CurRecordNumber) &&
                    !string.IsNullOrEmpty(shutdownInfo.CurRecordNumber) &&
                    StringCMP(item.CurRecordNumber, poweronInfo.CurRecordNumber) &&
                    !StringCMP(item.CurRecordNumber, shutdownInfo.CurRecordNumber) &&
                    DetectWrittenTime(shutdownInfo.InfoTime, poweronInfo.InfoTime, item.InfoTime)                
                )).ToList();
            }
            catch 
            {

            }

            return resultList;
        }

        /// <summary>
        /// get the resume and suspend information from event log
        /// </summary>
        private List<EventLogInfo> GetResumeAndSuspendInfo()
        {
            List<EventLogInfo> eventInfoList = new List<EventLogInfo>();
            try
            {
                EventLogInfo info = new EventLogInfo();
                // Event 1 from Power-Troubleshooter marks a resume and event 42 marks a sleep
                // entry. On 6.2 and later, events 506 and 507 are added for connected standby.
                string queryInfo = "Select EventCode,TimeWritten,RecordNumber,InsertionStrings From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42'))";
                if (IsOSWin8())
                {
                    queryInfo = "Select EventCode,TimeWritten,RecordNumber,InsertionStrings From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42') Or (EventCode = '507') Or (EventCode = '506'))";
                }
                
                SelectQuery query = new SelectQuery(queryInfo);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                foreach (ManagementBaseObject eventLogInfo in searcher.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    
                    CollectEventDetailFromEventLog(eventLogInfo, out createTime, out recordNum);

                    if (StringCMP(recordNum, _lastNodeToCollected))
                    {
                        continue;
                    }

                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    string eventCode = eventLogInfo.GetPropertyValue("EventCode").ToString();

                    if (eventCode == "42")
                    {
                        object strCollection = eventLogInfo.GetPropertyValue("InsertionStrings");
                        // This array is replaced by the cast, so its size has no effect. An event
                        // without insertion strings, as one of another source, is skipped.
                        string[] strArr = new string[5];
                        strArr = (string[])(strCollection);
                        if (strArr == null || strArr.Length < 1)
                        {
                            continue;
                        }
                        string details = strArr[0];

                        if (details.Equals("4") || details.Equals("5") || details.Equals("6"))
                        {
                            info = GetEventLogItem(eventCode, recordNum, details, createTime);
                        }                        
                    }
                    else if (eventCode == "1")
                    {
                        object strCollection = eventLogInfo.GetPropertyValue("InsertionStrings");
                        string[] strArr = new string[20];
                        strArr = (string[])(strCollection);
                        if (strArr == null || strArr.Length < 13)
                        {
                            continue;
                        }

                        string sleepReason = strArr[10];
                        string sleepReason2 = strArr[12];
                        // A resume whose reason fields are "0" and "3" is counted as the same
                        // category as "4".
                        if (sleepReason.Equals("4") || (sleepReason.Equals("0") && sleepReason2.Equals("3")))
                        {
                            info = GetEventLogItem(eventCode, recordNum, "4", createTime);
                        }

                        if (sleepReason.Equals("5") || sleepReason.Equals("6"))
                        {
                            info = GetEventLogItem(eventCode, recordNum, sleepReason, createTime);
                        }
                    }
                    else if (eventCode == "506" || eventCode == "507")
                    {
                        info = GetEventLogItem(eventCode, recordNum, "7", createTime);
                    }

                    // info is declared outside the loop, so an event that matches no branch adds
                    // the previous event's info again. That entry is a duplicate, not a new one.
                    if (!string.IsNullOrEmpty(info.EventCode) && !string.IsNullOrEmpty(info.CurRecordNumber) && 
                        !string.IsNullOrEmpty(info.DetailsNumber) && !string.IsNullOrEmpty(createTime))
                    {
                        eventInfoList.Add(info);
                    }
                }
                
            }
            catch
            {
            }

            return eventInfoList;
        }

        /// <summary>
        /// Get info from event log.
        /// </summary>
        /// <param name="eventCode">EventCode</param>
        /// <param name="recordNum">RecordNumber</param>
        /// <param name="detailsNumber">Details Number</param>
        /// <param name="createTime">Event log time.</param>
        /// <returns></returns>
        private EventLogInfo GetEventLogItem(string eventCode, string recordNum, string detailsNumber, string createTime)
        {
            EventLogInfo info = new EventLogInfo();

            try
            {
                if (!string.IsNullOrEmpty(createTime))
                {
                    //For other country condition, Jaja and Chinese is not support.
                    CultureInfo cul = new CultureInfo("en-US");
                    DateTime time = DateTime.Parse(createTime, cul);
                    info.InfoTime = time;
                }
                
                info.CurRecordNumber = recordNum;
                info.DetailsNumber = detailsNumber;
                info.EventCode = eventCode;
            }
            catch
            {

            }
            return info;
        }

        /// <summary>
        /// whether the written in eventlog time is valid
        /// </summary>
        private bool DetectWrittenTime(DateTime showdownTime, DateTime poweronTime, DateTime writtenTime)
        {
            bool result = false;
            // Both bounds are exclusive, so an event stamped exactly at power-on or shutdown is
            // left out.
            if (DateTime.Compare(showdownTime, writtenTime) > 0 &&
                    DateTime.Compare(poweronTime, writtenTime) < 0)
            {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// calculate the awake, sleep, standby, fast startup and hibernate time and save them
        /// </summary>
        private void CalculateAndSave()
        {
            try
            {
                //If the reg about last node collected is null, try to the first record
                //for computer, then exit.
                if (!IsLastRecordNumberExistReg())
                {
                    GetFisrtPowerOnTimeRecordNumber();
                    return;
                }

                GetShutDownTimeInfo();

                GetPowerOnTimeInfo();

                List<EventLogInfo> eventInfoList = GetResumeAndSuspendInfo();

                foreach (EventLogInfo shutdownInfo in _shutDownTimeList)
                {
                    EventLogInfo match = new EventLogInfo();
                    foreach (EventLogInfo poweronInfo in _powerOnTimeList)
                    {
                        // A power-on pairs with a shutdown only when its record number is lower.
                        // The first such power-on in list order is used.
                        if (StringCMP(shutdownInfo.CurRecordNumber, poweronInfo.CurRecordNumber))
                        {
                            //match is a tag to know whether to delete the node from power on list.
                            match = poweronInfo;
                            // A matched power-on later than the shutdown is still removed from the
                            // list, but nothing is saved for that pair.
                            if (DateTime.Compare(shutdownInfo.InfoTime, poweronInfo.InfoTime) < 0)
                            {
                                break;
                            }

                            List<EventLogInfo> resetAndSuspendInfoList = GetResumeAndSuspendInfoList(shutdownInfo, poweronInfo, eventInfoList);

                            TimeSpan awakeLength = CalculateLength(shutdownInfo.InfoTime, poweronInfo.InfoTime);

                            TimeSpan fastStartUpTime = new TimeSpan();
                            TimeSpan hibernateTime = new TimeSpan();
                            TimeSpan csByTime = new TimeSpan();
                            TimeSpan sleepTime = new TimeSpan();
                            
                            CalculateSleepTimeLength(resetAndSuspendInfoList, ref sleepTime, ref hibernateTime, ref csByTime, ref fastStartUpTime);

                            // Awake time is the period minus every low-power span. Total length
                            // keeps sleep and standby. For example a 10h period with 2h sleep and
                            // 1h hibernate gives awake 07:00:00 and total 09:00:00.
                            TimeSpan lengthTime = awakeLength - sleepTime - hibernateTime - fastStartUpTime - csByTime;
                            TimeSpan totalLengthTime = awakeLength - hibernateTime - fastStartUpTime;

                            // The fixed yyyy/MM/dd HH:mm:ss form is what UploadList later parses
                            // back with Convert.ToDateTime.
                            string infoTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", poweronInfo.InfoTime.Year,
                                poweronInfo.InfoTime.Month, poweronInfo.InfoTime.Day, poweronInfo.InfoTime.Hour, poweronInfo.InfoTime.Minute, poweronInfo.InfoTime.Second);
                            String fastStartUpTimeString = ChangeTimeSpanToString(fastStartUpTime);
                            String csByTimeString = ChangeTimeSpanToString(csByTime);
                            String sleepTimeString = ChangeTimeSpanToString(sleepTime);
                            String hibernateTimeString = ChangeTimeSpanToString(hibernateTime);
                            String awakeTimeString = ChangeTimeSpanToString(lengthTime);
                            String totalLengthTimeString = ChangeTimeSpanToString(totalLengthTime);

                            _saveDataToXML.SaveXMLFile(infoTime, awakeTimeString, sleepTimeString, csByTimeString, 
                                fastStartUpTimeString, hibernateTimeString, totalLengthTimeString);
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(match.CurRecordNumber))
                    {
                        _powerOnTimeList.Remove(match);
                    }
                }
                
            }
            catch
            {}
        }
        /// <summary>
        /// Calcute the sleep time, hibernate time, CS time and fast start up time
        /// </summary>
        /// <returns></returns>
        private bool CalculateSleepTimeLength(List<EventLogInfo> eventInfoList, ref TimeSpan sleepTime, 
            ref TimeSpan hibernateTime, ref TimeSpan csByTime, ref TimeSpan fastStartUpTime)
        {
            bool returnValue = true;
            try
            {
                if (eventInfoList == null || eventInfoList.Count == 0)
                {
                    returnValue = false;
                    return returnValue;
                }

                
                // Each entry i pairs with the next j that has the matching code: 1 with 42, or 507
                // with 506. A later entry with the same code as i, or any other code, ends the
                // search for i.
                for (int i = 0; i < eventInfoList.Count - 1; i++)
                {
                    int j = i + 1;
                    while (j < eventInfoList.Count)
                    {
                        if (eventInfoList[i].EventCode == eventInfoList[j].EventCode)
                        {

                            break;
                        }
                        else if ((eventInfoList[i].EventCode == "1" && eventInfoList[j].EventCode != "42") || 
                            (eventInfoList[i].EventCode == "507" && eventInfoList[j].EventCode != "506"))
                        {
                            j++;
                            continue;
                        }
                        else if ((eventInfoList[i].EventCode == "1" && eventInfoList[j].EventCode == "42") ||
                            (eventInfoList[i].EventCode == "507" && eventInfoList[j].EventCode == "506"))
                        {
                            CalculateSleepTime(eventInfoList[i], eventInfoList[j], ref sleepTime, ref hibernateTime, ref csByTime, ref fastStartUpTime);
                            break;
                        }
                        else                        
                        {
                            break;
                        }
                        
                    }
                }
            }
            catch
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// calculate the reason of the sleep status
        /// </summary>
        /// <param name="resumeInfo"></param>
        /// <param name="sleepInfo"></param>
        /// <param name="sleepTime"></param>
        /// <param name="hibernateTime"></param>
        /// <param name="csByTime"></param>
        /// <param name="fastStartUpTime"></param>
        private void CalculateSleepTime(EventLogInfo resumeInfo, EventLogInfo sleepInfo, ref TimeSpan sleepTime, 
            ref TimeSpan hibernateTime, ref TimeSpan csByTime, ref TimeSpan fastStartUpTime)
        {            
            // The category comes from the first event of the pair. An empty DetailsNumber, or any
            // value other than 4 to 7, adds nothing.
            switch (resumeInfo.DetailsNumber)
            {
                case "4":
                    {
                        sleepTime = (CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime)) + sleepTime;
                    }
                    break;
                case "5":
                    {
                        hibernateTime = (CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime)) + hibernateTime;
                    }
                    break;
                case "6":
                    {
                        fastStartUpTime = (CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime)) + fastStartUpTime;
                    }
                    break;
                case "7":
                    {
                        csByTime = (CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime)) + csByTime;
                    }
                    break;
            }
        }
        /// <summary>
        /// start thread to collect the current time info and save to file.
        /// </summary>
        public void StartThreadForPOT()
        {
            try
            {
                _potCollection = new Thread(CalculateAndSave);
                _potCollection.IsBackground = true;
                _potCollection.Priority = ThreadPriority.BelowNormal;
                _potCollection.Name = "POTCollectionStart";
                // Setting ApartmentState directly is obsolete, but it still has effect while the
                // thread has not started.
                _potCollection.ApartmentState = ApartmentState.STA;
                _potCollection.Start();
            }
            catch
            { }
        }

        /// <summary>
        /// list save the poweron item.
        /// </summary>
        private List<EventLogInfo> _powerOnTimeList = new List<EventLogInfo>();
        /// <summary>
        /// list save the shutdown item.
        /// </summary>
        private List<EventLogInfo> _shutDownTimeList = new List<EventLogInfo>();
        private CollectPOTDataXML _saveDataToXML = new CollectPOTDataXML();
        /// <summary>
        /// the last node info that is lastest in all event log, it also the first collect node, this infomation will save to reg in this time.
        /// </summary>
        private string _lastNodeToCollected = string.Empty;
        /// <summary>
        /// The last node info saved in reg which collected in last time.
        /// </summary>
        private string _lastNodeHasCollected = string.Empty;

        /// <summary>
        /// thread is used to read the data from the log file and analyse the data.
        /// </summary>
        private Thread _potCollection = null;
    }
}
