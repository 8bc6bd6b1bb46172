/*
 * Turns Windows System log events into down-to-up intervals and reports them one UTC day at a
 * time. Each AggregateData call starts a background thread that reads the last saved record number
 * and queries the log through WMI for three event pairs: 6006/6005, 6008/41 and 42/1. It pairs
 * each kind into SStateEntity intervals, merges them sorted by up time, and sends each finished
 * day's intervals through RecordToVI under an MD5 key built from system identifiers. The 6008/41
 * list is built first because the 6006/6005 pairing consults it. The highest record number
 * consumed is saved back to the registry so the next run's queries start after it, and the
 * callback is published whether the run succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

namespace VelteDor
{
    /// <summary>
    /// One interval. state is "1" for a 6006 paired with a 6005, "2" for a 42 paired with a resume
    /// event 1, "3" for a 6008 paired with a 41, "4" for a 42 whose end is taken from the
    /// neighbouring 42, and "t" for the marker added when a day overflows. downTime and upTime hold
    /// UTC, the Local fields hold the same instants in local time, and recordNum belongs to the
    /// event whose time became upTime.
    /// </summary>
    public class SStateEntity
    {
        public DateTime LocalDownTime;
        public DateTime LocalUpTime;
        public DateTime downTime;
        public DateTime upTime;
        public string state;
        public string recordNum;
    }

    /// <summary>
    /// One log record kept as strings. TimeWritten holds the InsertMark-converted write time,
    /// except for 6008 records, where it is replaced by the shutdown time read from the record's
    /// insertion strings, in UTC.
    /// </summary>
    public class EventInfo
    {
        public string EventId;
        public string TimeWritten;
        public string RecordNum;
    }

    /// <summary>
    /// SState observation plugin
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(VAIOKTToolkit.IKTPlugin))]
    public class SStateInfo : IKTPlugin
    {
        /// <summary>
        /// Returned from IsSupport and used as the key for both the thread watcher and the
        /// completion publish.
        /// </summary>
        private const string ASSEMBLYNAME = "VelteDor";
        /// <summary>
        /// Registry value holding the highest record number already reported; an empty value means
        /// no run has saved one yet.
        /// </summary>
        private const string REGISTRY_NAME = "LatestColNum";
        private const string APPLICATIONID = "PELVOVAN Care K";
        /// <summary>
        /// Per-day cap on reported intervals: the record after the cap becomes a single "t" marker
        /// and any further records that day are dropped.
        /// </summary>
        private const int sStateReportMaxSize = 50;

        /// <summary>
        /// Check the spec
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            // Only SleepState is supported; for any other parameter assebmlyName keeps the value
            // passed in and false is returned.
            bool isSupportResult = false;

            switch (parameter)
            {
                case ParameterEnum.SleepState:
                    assebmlyName = ASSEMBLYNAME;
                    isSupportResult = true;
                    break;
            }

            return isSupportResult;
        }

        /// <summary>
        /// Aggregate data
        /// </summary>
        /// <param name="callbackFunction"></param>
        public void AggregateData(Action<string> callbackFunction)
        {
            // The method returns as soon as the thread is started and registered; all querying,
            // reporting and the callback happen on that thread.
            Thread aggrThread = null;

            #region ### Aggregation thread ###

            aggrThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Retrieve the latest record number in each of the processing start
                    // At eath processing completion, record the latest record number in the registration
                    // The latest record number ,-1 if it is in the case of initial startup
                    string lastRecodeNumStrValue = CommonFunc.GetKTRegistryValue(REGISTRY_NAME);
                    int lastRecodeNum = 0;
                    // -1 tells the three query methods to read the whole log and stop instead at
                    // the seven-day cutoff.
                    if (string.IsNullOrEmpty(lastRecodeNumStrValue))
                    {
                        lastRecodeNum = -1;
                    }
                    else
                    {
                        // A non-numeric stored value throws here. The empty catch below swallows
                        // it, so nothing is reported, but the callback is still published.
                        lastRecodeNum = int.Parse(lastRecodeNumStrValue);
                    }

                    List<SStateEntity> shutdownInfo = new List<SStateEntity>();
                    List<SStateEntity> suspendInfo = new List<SStateEntity>();
                    List<SStateEntity> offotherInfo = new List<SStateEntity>();
                    List<SStateEntity> suspendbootInfo = new List<SStateEntity>();

                    // Must run before GetShutdownInfo, which drops a 6006 when an unexpected
                    // shutdown from offotherInfo falls between it and its candidate 6005.
                    GetOffotherInfo(lastRecodeNum, ref offotherInfo);
                    GetShutdownInfo(lastRecodeNum, ref shutdownInfo, offotherInfo);
                    GetSuspendInfo(lastRecodeNum, ref suspendInfo, ref suspendbootInfo);

                    string recordNum = "0";

                    // All four kinds are merged and sorted by UTC up time because GetEachDayRecord
                    // walks the list in order and stops at the first record past the day boundary.
                    shutdownInfo.AddRange(offotherInfo);
                    shutdownInfo.AddRange(suspendInfo);
                    shutdownInfo.AddRange(suspendbootInfo);
                    List<SStateEntity> bootInfo = shutdownInfo.OrderBy(item => item.upTime).ToList();
                    List<SStateEntity> curDayList = new List<SStateEntity>();
                    if (bootInfo.Count > 0)
                    {
                        // startTime is the midnight after the earliest up time, and upDateTime is
                        // today's UTC midnight. Example: up times D 08:00, D 22:00, D+1 09:00 and
                        // today 07:00. The first call uses boundary D+1 00:00 and takes both D
                        // records, the next uses D+2 00:00 and takes the D+1 one, and the loop
                        // ends once the boundary passes today's midnight, so the 07:00 record is
                        // never taken.
                        DateTime startTime = new DateTime(bootInfo[0].upTime.Year, bootInfo[0]
                            .upTime.Month, bootInfo[0].upTime.Day).AddDays(1);
                        DateTime tempTime = DateTime.UtcNow;
                        DateTime upDateTime = new DateTime(tempTime.Year, tempTime.Month, tempTime.Day);
                        int curIndex = 0;
                        // Stops either when the list is used up or when the boundary passes
                        // today's midnight.
                        while (curIndex < bootInfo.Count && startTime.CompareTo(upDateTime) <= 0)
                        {
                            // curIndex moves past every record taken, so no day takes a record
                            // twice. recordNum keeps the highest number seen across all days.
                            GetEachDayRecord(bootInfo, startTime, ref curDayList, ref curIndex, ref recordNum);
                            // Runs for every day in range, including days with no records; for
                            // those, nothing reaches RecordDataToVI.
                            LoadAndSubmittOutputData(curDayList);
                            startTime = startTime.AddDays(1);
                            // GetEachDayRecord appends to this same list, so without the Clear
                            // each day would be reported again with the next.
                            curDayList.Clear();
                        }
                    }

                    // Written only when at least one record was consumed, so a run that takes
                    // nothing keeps the previous value or the unset state.
                    if (!recordNum.Equals("0"))
                    {
                        CommonFunc.SetKTRegistryValue(REGISTRY_NAME, recordNum);
                    }
                }
                catch
                {
                }
                finally
                {
                    // The finally makes the callback go out once per run, after success or after
                    // any swallowed exception.
                    CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                }
            }));

            // A background thread doesn't keep the process alive at exit.
            aggrThread.IsBackground = true;
            aggrThread.Name = "VelteDor aggr thread";
            aggrThread.Priority = ThreadPriority.Normal;
            aggrThread.Start();
            #endregion
            // Register Aggregation thread The information to PluginThreadWatcher

            // 3,600,000ms = 1Hour
            PluginThreadEntity tempPluginThread = new PluginThreadEntity()
            {
                AggrThread = aggrThread,
                MillisecondsTimeout = 3600000,
                WaitForTimeout = true
            };
            // Registration follows Start, so the thread may already be working, or even finished,
            // when the watcher receives it.
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, tempPluginThread);            
        }
        
        /// <summary>
        /// Get Records in the Each per day
        /// </summary>
        /// <param name="rcrdList"></param>
        /// <param name="startTime"></param>
        /// <param name="curDayList"></param>
        /// <param name="curIndex"></param>
        /// <param name="recordNum"></param>
        private void GetEachDayRecord(List<SStateEntity> rcrdList,DateTime startTime,
            ref List<SStateEntity> curDayList,ref int curIndex,ref string recordNum)
        {
            // Counts every record taken for this day, including dropped ones, so the "t" marker is
            // added exactly once.
            int totalCount = 0;//record total count
            int tempStart = curIndex;
            int preRecordNum = 0;
            int curRecordNum = 0;

            // Any record below startTime belongs to this day, because earlier calls already
            // consumed everything before their own boundaries.
            for (int i = tempStart; i < rcrdList.Count; i++)
            {

                    if (rcrdList[i].upTime.CompareTo(startTime) < 0)
                    {
                        // curIndex moves past the record even when the cap drops it, so dropped
                        // records don't spill into the next day.
                        curIndex = i + 1;
                        totalCount += 1;
                        // With 53 records in one day, totals 1 to 50 are added unchanged, total 51
                        // adds a copy marked "t" with the same four times and no record number,
                        // and 52 and 53 are dropped.
                        if (totalCount < (sStateReportMaxSize + 1))
                        {
                            //Normal Record
                            curDayList.Add(rcrdList[i]);
                        }
                        else if (totalCount == (sStateReportMaxSize + 1))
                        {
                            //Total count is morethan 50

                            SStateEntity tempState = new SStateEntity();
                            tempState.state = "t";//Transition
                            tempState.LocalDownTime = rcrdList[i].LocalDownTime;
                            tempState.LocalUpTime = rcrdList[i].LocalUpTime;
                            tempState.downTime = rcrdList[i].downTime;
                            tempState.upTime = rcrdList[i].upTime;
                            curDayList.Add(tempState);
                        }
                        

                        // recordNum advances for dropped records too, so the saved number covers
                        // them and the next run doesn't read them again. Example: "0", then
                        // "1200", then "1187" leaves "1200"; a value that isn't a number on either
                        // side is skipped.
                        bool isNum = int.TryParse(recordNum, out preRecordNum);
                        isNum = isNum && int.TryParse(rcrdList[i].recordNum, out curRecordNum);
                        if (isNum && curRecordNum > preRecordNum)
                        {
                            recordNum = rcrdList[i].recordNum;
                        }
                        
                    }
                    else
                    {
                            // The first record at or past the boundary stays for the next day's
                            // call; if every remaining record was taken, curIndex ends at the list
                            // count and the outer loop stops.
                            curIndex = i;
                            break;
                    }
                }
        }
        
       /// <summary>
        /// Set the initial value of Latest column number
        /// </summary>
        private void SetLatestRecordNumber()
        {
            try
            {
                string latestBootUpValue = string.Empty;
                SelectQuery queryLatestBootUpInfo = new SelectQuery("Select RecordNumber From Win32_NTLogEvent Where Logfile = 'System'");
                ManagementObjectSearcher searcherLatestBootUpInfo = new ManagementObjectSearcher(queryLatestBootUpInfo);

                foreach (ManagementObject bootUp in searcherLatestBootUpInfo.Get())
                {
                    latestBootUpValue = bootUp.GetPropertyValue("RecordNumber").ToString();
                    break;
                }

                if (!string.IsNullOrEmpty(latestBootUpValue))
                {
                    CommonFunc.SetKTRegistryValue(REGISTRY_NAME, latestBootUpValue);
                }
            }
            catch (Exception)
            {
                // not writing any log in this throw (since this is a common scenario)
                return;
            }
        }

        /// <summary>
        /// Set the data to the output data list
        /// </summary>
        /// <param name='stateInfo'>information related to the PELVOVAN specification acquired</param>
        private void LoadAndSubmittOutputData(List<SStateEntity> stateInfo)
        {
            bool isEnable = RecordToVI.IsEnable();
            if (isEnable == true)
            {
                string schemaVer = "1.1.0";
                string schemaType = "eventsState";
                // One key per call, so all of one day's intervals share it; if GenerateKey fails,
                // its empty string is still sent.
                string key = GenerateKey();
                for(int i=0;i< stateInfo.Count;i++)
                {
                    // Payload order is schema version, schema type, local down time, local up
                    // time, then the state code; the UTC times travel separately as the record's
                    // start and stop.
                    string[] data = { 
                                    schemaVer,
                                    schemaType,
                                    stateInfo[i].LocalDownTime.ToString("yyyy/MM/dd HH:mm:ss"),
                                    stateInfo[i].LocalUpTime.ToString("yyyy/MM/dd HH:mm:ss"),
                                    stateInfo[i].state.ToString(),
                                }; 
                    
                    DateTime startTime = stateInfo[i].downTime;
                    DateTime stopTime = stateInfo[i].upTime;
                    // Both times are UTC: downTime and upTime were set through ToUniversalTime, or
                    // for state "3" the down time was parsed from a UTC string.
                    DateTimeKind kind = DateTimeKind.Utc;

                    RecordToVI.RecordDataToVI(key,
                       APPLICATIONID,
                       data,
                       startTime,
                       stopTime,
                       kind);
                }
            }
           
        }

        /// <summary>
        /// Generate User Key
        /// </summary>
        /// <returns>Key Value</returns>
        private string GenerateKey()
        {
            string result = string.Empty;
            try
            {
                // In order to make Sate Machine[TS330110]
                // MD5 was generated in 32 bytes, (common to the Cloud System) and from the three real value of the system information.
                StringBuilder strBuilder = new StringBuilder();
                CommonFunc cmnFunc = new CommonFunc();
                string name = cmnFunc.Name;
                string baseNumber = cmnFunc.IdentifyingNumber;                
                string uiidNumber = cmnFunc.UUID;

                // Each value is upper-cased and then passed through GetUpperString with its own
                // pattern; baseNumber's pattern lists only digits and the hyphen.
                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                baseNumber = CommonFunc.GetUpperString(baseNumber.ToUpperInvariant(), "[0-9|\\-]");
                uiidNumber = CommonFunc.GetUpperString(uiidNumber.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                byte[] inputBytes = { };
                // get MD5 CRYPT 32 bytes
                strBuilder.Append(name).Append(uiidNumber).Append(baseNumber);
                inputBytes = Encoding.ASCII.GetBytes(strBuilder.ToString());
                // Encrypted using the MD5 filter
                MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();
                inputBytes = md5Service.ComputeHash(inputBytes);

                // On a string basis hexadecimal value of type data
                StringBuilder s = new StringBuilder();
                for (int i = 0; i < inputBytes.Length; i++)
                {
                    // x2 writes each of the 16 digest bytes as two lowercase hex digits (0x0A
                    // becomes "0a"), so the key is 32 characters long.
                    s.AppendFormat("{0:x2}", inputBytes[i]);
                }
                result = s.ToString();

                md5Service.Clear();
                inputBytes = null;
            }
            catch
            {
                // Any exception, for example from a null property value reaching ToUpperInvariant,
                // yields an empty key.
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Get ShutdownInfo
        /// </summary>
        /// <param name="lastRecodeNum"></param>
        /// <param name="shutdownInfo"></param>
        /// <param name="offotherInfo"></param>
        private void GetShutdownInfo(int lastRecodeNum, ref List<SStateEntity> shutdownInfo,List<SStateEntity> offotherInfo)
        {
            List<EventInfo> shutdown6006EventList = new List<EventInfo>();
            List<EventInfo> restart6005EventList = new List<EventInfo>();

            // If the query fails midway, both lists keep whatever was added before the failure.
            ShutDownStartUpInfo(lastRecodeNum, ref shutdown6006EventList, ref restart6005EventList);

            int count6005 = restart6005EventList.Count;

            // Points at the next unused 6005; each 6006 that gets paired consumes one.
            int startIndex6005 = 0;

            SStateEntity sstate = null;

            DateTime dtDown = DateTime.Now;

            DateTime dt6005 = DateTime.Now;

            bool isNeed = false;

            foreach (EventInfo fivesixzeroeventinfo in shutdown6006EventList)
            {
                // A 6006 whose time doesn't parse is dropped, but still advances startIndex6005 at
                // the bottom.
                if (DateTime.TryParse(fivesixzeroeventinfo.TimeWritten, out dtDown))
                {
                    sstate = new SStateEntity();

                    sstate.state = "1";
                    sstate.LocalDownTime = dtDown.ToLocalTime();
                    sstate.downTime = dtDown.ToUniversalTime();

                    // When no 6005 is left, the 6006 is dropped.
                    if (startIndex6005 < count6005)
                    {
                        //Filter case
                        isNeed = this.FilterOffotherRestart(ref startIndex6005, dtDown, restart6005EventList, offotherInfo);
                        if (!isNeed)
                        {
                            // continue skips the increment below, so this 6005 is offered to the
                            // next 6006.
                            continue;
                        }

                        if (DateTime.TryParse(restart6005EventList[startIndex6005].TimeWritten, out dt6005))
                        {
                            sstate.LocalUpTime = dt6005.ToLocalTime();
                            sstate.upTime = dt6005.ToUniversalTime();
                            // The 6005's record number is stored, so the saved position counts the
                            // start event.
                            sstate.recordNum = restart6005EventList[startIndex6005].RecordNum;
                            shutdownInfo.Add(sstate);
                        }
                    }
                }

                startIndex6005++;
            }
        }

        /// <summary>
        /// Filter the case of offother
        /// </summary>
        /// <param name="curIndex"></param>
        /// <param name="dtDown"></param>
        /// <param name="restart6005EventList"></param>
        /// <param name="offotherInfo"></param>
        /// <returns></returns>
        private bool FilterOffotherRestart(ref int curIndex,DateTime dtDown,List<EventInfo> restart6005EventList,
            List<SStateEntity> offotherInfo)
        {
            bool isNeed = false;
            DateTime dtUp = DateTime.Now;
            // Unparseable 6005s are skipped. At the first parseable one not later than dtDown, the
            // scan ends with false and curIndex set there. A later one is taken (true, curIndex
            // set) unless an unexpected shutdown's down time lies strictly between the two, in
            // which case the scan moves on; if the list runs out, false is returned with curIndex
            // unchanged.
            int tempCurIndex = curIndex;

            for (int i = tempCurIndex; i < restart6005EventList.Count; i++)
            {
                
                if (DateTime.TryParse(restart6005EventList[i].TimeWritten, out dtUp))
                {
                    if (dtDown.CompareTo(dtUp) < 0)
                    {
                        //Just Find the equal one
                        bool isFindOffother = false;
                        // Example: shutdown at 10:00, unexpected down at 10:02, starts at 10:05
                        // and 12:00. Both windows contain 10:02, so neither start is taken, and
                        // false returns with curIndex unchanged.
                        for (int j = 0; j < offotherInfo.Count; j++)
                        {
                            // Both sides are compared in UTC; offotherInfo's downTime already
                            // holds a UTC value.
                            DateTime dtTemp = dtDown.ToUniversalTime();

                            //dtDown < OffotherDown
                            if (dtTemp.CompareTo(offotherInfo[j].downTime) < 0)
                            {
                                //OffOtherDown < dtUp
                                if (dtUp.ToUniversalTime().CompareTo(offotherInfo[j].downTime) > 0)
                                {
                                    isFindOffother = true;
                                    break;
                                }
                            }
                        }

                        if (isFindOffother)
                        {
                            continue;
                        }

                        curIndex = i;
                        isNeed = true;
                        break;
                    }
                    else
                    {
                        curIndex = i;
                        isNeed = false;
                        break;
                    }
                }
                else
                {
                    continue;
                }
            }

            return isNeed;
        }
 

        /// <summary>
        /// Get the vlaue of the Shutdown and Startup related records
        /// </summary>
        /// <param name="latestNum">The latest column in the previous processing</param>
        /// <param name="shutdown6006EventList">Shutdown record list (6006)</param>
        /// <param name="restart6005EventList">Startup record list (6005)</param>
        private void ShutDownStartUpInfo(int latestNum, ref List<EventInfo> shutdown6006EventList, ref List<EventInfo> restart6005EventList)
        {
            try
            {
                DateTime dtNow = DateTime.UtcNow;

                DateTime dtNowSevenDayBefore = dtNow.AddDays(-7);           

                // The cutoff is UTC midnight seven days back, so at 15:00 UTC the window reaches
                // back seven days and fifteen hours.
                DateTime dtFilter = new DateTime(dtNowSevenDayBefore.Year, dtNowSevenDayBefore.Month, dtNowSevenDayBefore.Day
                , 0,0,0,DateTimeKind.Utc);

                string strQuery = string.Empty;

                // With a saved record number, only newer records are queried and no time cutoff
                // applies.
                if (latestNum >= 0)
                {
                    strQuery = "Select EventCode,TimeWritten,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '6006') Or (EventCode = '6005')) And RecordNumber > " + latestNum;
                }
                else
                {
                    strQuery = "Select EventCode,TimeWritten,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '6006') Or (EventCode = '6005'))";
                }

                ManagementObjectSearcher mgrSearcher = new ManagementObjectSearcher(strQuery);

                // An exception anywhere ends the loop through the catch; records added before it
                // stay in the lists.
                foreach (ManagementBaseObject mgrObj in mgrSearcher.Get())
                {
                    EventInfo eventInfo = new EventInfo();
                    
                    eventInfo.EventId = mgrObj.GetPropertyValue("EventCode").ToString();

                    string tempTimeWritten = mgrObj.GetPropertyValue("TimeWritten").ToString();

                    // Rewrites the WMI timestamp as an ISO-style string with an offset, which
                    // DateTime.TryParse can read.
                    this.InsertMark(ref tempTimeWritten);

                    eventInfo.TimeWritten = tempTimeWritten;

                    eventInfo.RecordNum = mgrObj.GetPropertyValue("RecordNumber").ToString();


                    if (latestNum < 0)
                    {
                        #region only first run
                        DateTime jugDtNow;

                        // First run only: the scan stops at the first record older than the
                        // cutoff, so no later result is examined. A time that fails to parse
                        // leaves DateTime.MinValue, which also stops it.
                        DateTime.TryParse(tempTimeWritten, out jugDtNow);
                        if (jugDtNow.ToUniversalTime().CompareTo(dtFilter) < 0)
                        {
                            //out of the 7 days before shutdown record should jump out of circle
                            break;
                        }
                        #endregion
                    }

                    if (eventInfo.EventId.Equals("6006"))
                    {
                        shutdown6006EventList.Add(eventInfo);
                    }
                    else if (eventInfo.EventId.Equals("6005"))
                    {
                        restart6005EventList.Add(eventInfo);
                    }
                }
            }
            catch (Exception)
            {
                // not writing any log in this throw (since this is a common scenario)
                return;
            }
        }



        /// <summary>
        /// Get the vlaue of the unExcepted restart
        /// </summary>
        /// <param name="lastRecodeNum">The latest column in the previous processing</param>
        /// <param name="offotherInfo">unExcepted shutdown and restart list</param>
        private void GetOffotherInfo(int lastRecodeNum, ref List<SStateEntity> offotherInfo)
        {
            List<EventInfo> shutdown6008EventList = new List<EventInfo>();
            List<EventInfo> restart41EventList = new List<EventInfo>();

            UnExceptedRestartInfo(lastRecodeNum, ref shutdown6008EventList, ref restart41EventList);

            int count41 = restart41EventList.Count;
            int startIndex41 = 0;

            SStateEntity sstate = null;

            DateTime dt6008 = DateTime.Now;
            DateTime dt41 = DateTime.Now;

            foreach (EventInfo sixzeroeightinfo in shutdown6008EventList)
            {
                // The 6008 time is the UTC string built in UnExceptedRestartInfo. It parses with
                // no kind, which ToLocalTime treats as UTC, and downTime keeps it as it is.
                if (DateTime.TryParse(sixzeroeightinfo.TimeWritten, out dt6008))
                {
                    sstate = new SStateEntity();
                   
                    sstate.state = "3";
                    sstate.LocalDownTime = dt6008.ToLocalTime();
                    sstate.downTime = dt6008;

                    // When no 41 is left, the 6008 is dropped.
                    if (startIndex41 < count41)
                    {
                        

                        if (DateTime.TryParse(restart41EventList[startIndex41].TimeWritten, out dt41))
                        {
                            // Paired only when the 41 is later. Otherwise continue skips the
                            // increment, which drops this 6008 and offers the same 41 to the next
                            // one.
                            if (dt6008.CompareTo(dt41.ToUniversalTime()) < 0)
                            {
                                sstate.LocalUpTime = dt41.ToLocalTime();
                                sstate.upTime = dt41.ToUniversalTime();
                                sstate.recordNum = restart41EventList[startIndex41].RecordNum;                       
                                offotherInfo.Add(sstate);                          
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }

                // Reached after a match, after an unparseable time on either event, or when no 41
                // is left.
                startIndex41++;
            }
        }

        /// <summary>
        /// Get the value of the unExcepted restart information
        /// </summary>
        /// <param name="latestNum">The latest column in the previous processing</param>
        /// <param name="shutdown6008EventList">unExcepted shutdown record list(6008)</param>
        /// <param name="restart41EventList">unExcepted restart record list(41)</param>
        private void UnExceptedRestartInfo(int latestNum, ref List<EventInfo> shutdown6008EventList, ref List<EventInfo> restart41EventList)
        {
            try
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtNowSevenDayBefore = dtNow.AddDays(-7);
                DateTime dtFilter = new DateTime(dtNowSevenDayBefore.Year, dtNowSevenDayBefore.Month, dtNowSevenDayBefore.Day,
                    0,0,0,DateTimeKind.Utc);
               
                string strQuery = string.Empty;

                if (latestNum >= 0)
                {
                    // InsertionStrings is selected as well because each 6008 carries its shutdown
                    // time and date there.
                    strQuery = "Select EventCode,TimeWritten,InsertionStrings,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '6008') Or (EventCode = '41')) And RecordNumber > " + latestNum;
                }
                else
                {
                    strQuery = "Select EventCode,TimeWritten,InsertionStrings,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '6008') Or (EventCode = '41'))";
                }

                ManagementObjectSearcher mgrSearcher = new ManagementObjectSearcher(strQuery);

                foreach (ManagementBaseObject mgrObj in mgrSearcher.Get())
                {
                    EventInfo eventInfo = new EventInfo();
                    
                    eventInfo.EventId = mgrObj.GetPropertyValue("EventCode").ToString();

                    string tempTimeWritten = mgrObj.GetPropertyValue("TimeWritten").ToString();
                    //2017 01 28 15 06 02442919
                    this.InsertMark(ref tempTimeWritten);
                    //2017-01-28T15:06:02.0000002+00:00

                    eventInfo.TimeWritten = tempTimeWritten;

                    eventInfo.RecordNum = mgrObj.GetPropertyValue("RecordNumber").ToString();

                    // The cutoff check uses the record's write time, before a 6008's TimeWritten
                    // is replaced below.
                    if (latestNum < 0)
                    {
                        #region only first run
                        DateTime jugDtNow;
                        DateTime.TryParse(tempTimeWritten, out jugDtNow);
                        DateTime jugDt = jugDtNow.ToUniversalTime();
                        if (jugDt.CompareTo(dtFilter) < 0)
                        {
                            //out of the 7 days before  should jump out of circle
                            break;
                        }
                        #endregion
                    }

                    if (eventInfo.EventId.Equals("6008"))
                    {
                        string[] strInsertionStrings = (string[])mgrObj.GetPropertyValue("InsertionStrings");
                        // Index 0 is read as the time and index 1 as the date; a shorter array or
                        // a null value throws, which ends the whole scan.
                        string strWriteTime = strInsertionStrings[0];
                        string strWriteDate = strInsertionStrings[1];

                        //ex:strDate= "16/12/2016"
                        string newStrDate = new String(strWriteDate.Where(c => c < 128).ToArray());

                        // The date is read with the current culture's short date pattern and the
                        // invariant provider; a string that doesn't match throws and ends the
                        // scan.
                        DateTime tempdtdate = DateTime.ParseExact(newStrDate, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, 
                            CultureInfo.InvariantCulture);

                        // The time may carry direction marks too, and the culture's own AM/PM
                        // designators.
                        string newStrTime = new String(strWriteTime.Where(c => char.GetUnicodeCategory(c) != UnicodeCategory.Format).ToArray());
                        // Unlike the date, both the pattern and the provider here come from the
                        // current culture.
                        DateTime tempdttime = DateTime.ParseExact(newStrTime, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, 
                            CultureInfo.CurrentCulture);

                        // Joined as local time, so any fraction of a second is lost.
                        DateTime finalTime = new DateTime(tempdtdate.Year, tempdtdate.Month, tempdtdate.Day,
                                                            tempdttime.Hour, tempdttime.Minute, tempdttime.Second,
                                                            DateTimeKind.Local
                                                            );

                        

                        // The stored value is the shutdown time reported inside the 6008, not the
                        // record's write time. The default ToString format drops the offset, and
                        // GetOffotherInfo parses it back as UTC.
                        eventInfo.TimeWritten = finalTime.ToUniversalTime().ToString();
                        shutdown6008EventList.Add(eventInfo);

                    }
                    else if (eventInfo.EventId.Equals("41"))
                    {
                        restart41EventList.Add(eventInfo);
                    }
                }
            }
            catch (Exception)
            {
                // not writing any log in this throw (since this is a common scenario)
                return;
            }
        }

        /// <summary>
        /// Get the value of the suspend information
        /// </summary>
        /// <param name="lastRecodeNum">The latest column in the previous processing</param>
        /// <param name="suspendInfo">suspend and resume list</param>
        /// <param name="suspendbootInfo">suspend without resume list</param>
        private void GetSuspendInfo(int lastRecodeNum, ref List<SStateEntity> suspendInfo,ref List<SStateEntity> suspendbootInfo)
        {
            List<EventInfo> sleep42EventList = new List<EventInfo>();
            List<EventInfo> resume1EventList = new List<EventInfo>();

            SuspendInfo(lastRecodeNum, ref sleep42EventList, ref resume1EventList);

            int count1 = resume1EventList.Count;
            int startIndex1 = 0;

            SStateEntity sstate = null;

            DateTime dt42 = DateTime.Now;
            DateTime dt1 = DateTime.Now;

            // An indexed loop, because the 42 just before the current one (i - 1) may be needed.
            for (int i = 0; i < sleep42EventList.Count;i++)
            {
                EventInfo fourtytwoeventinfo = sleep42EventList[i];

                if (DateTime.TryParse(fourtytwoeventinfo.TimeWritten, out dt42))
                {
                    sstate = new SStateEntity();
                    
                    sstate.state = "2";
                    sstate.LocalDownTime = dt42.ToLocalTime();
                    sstate.downTime = dt42.ToUniversalTime();

                    // When no resume is left, the sleep is dropped.
                    if (startIndex1 < count1)
                    {
                        

                        if (DateTime.TryParse(resume1EventList[startIndex1].TimeWritten, out dt1))
                        {
                            // Paired only when the resume is later; only then is the resume used
                            // up.
                            if (dt42.CompareTo(dt1) < 0)
                            {
                                sstate.LocalUpTime = dt1.ToLocalTime();
                                sstate.upTime = dt1.ToUniversalTime();
                                sstate.recordNum = resume1EventList[startIndex1].RecordNum;                        
                                suspendInfo.Add(sstate);
                            }
                            else
                            {
                                // The first 42 has no neighbour, so it is dropped without using up
                                // the resume.
                                if (i <= 0)
                                {
                                    continue;
                                }
                                // The 42 just before this one in the list supplies the up time and
                                // record number, and the state becomes "4". The continue keeps
                                // startIndex1, so the same resume is offered to the next 42.
                                EventInfo eventInfo = sleep42EventList[i - 1];

                                DateTime preDT42 = DateTime.Now;

                                // If the neighbour's time doesn't parse, this sleep is dropped.
                                if (!DateTime.TryParse(eventInfo.TimeWritten, out preDT42))
                                {
                                    continue;
                                }

                                sstate.LocalUpTime = preDT42.ToLocalTime();
                                sstate.upTime = preDT42.ToUniversalTime();
                                sstate.state = "4";
                                sstate.recordNum = eventInfo.RecordNum;             
                                suspendbootInfo.Add(sstate);
                                continue;
                            }
                        }
                    }
                }

                // Reached after a match, after an unparseable time, or when no resume is left.
                startIndex1++;
            }
        }

        /// <summary>
        /// Get the value of the suspend information
        /// </summary>
        /// <param name="latestNum">The latest column in the previous processing</param>
        /// <param name="sleep42EventList">suspend request event list(42)</param>
        /// <param name="resume1EventList">suspend release event list(1)</param>
        private void SuspendInfo(int latestNum, ref List<EventInfo> sleep42EventList, ref List<EventInfo> resume1EventList)
        {
            try
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtNowSevenDayBefore = dtNow.AddDays(-7);
                DateTime dtFilter = new DateTime(dtNowSevenDayBefore.Year, dtNowSevenDayBefore.Month, dtNowSevenDayBefore.Day
                    ,0,0,0,DateTimeKind.Utc);

                string strQuery = string.Empty;

                if (latestNum >= 0)
                {
                    // Event 1 is limited to the Power-Troubleshooter source, while 42 comes from
                    // any source.
                    strQuery = "Select EventCode,TimeWritten,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42')) And RecordNumber > " + latestNum;
                }
                else
                {
                    strQuery = "Select EventCode,TimeWritten,RecordNumber From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42'))";
                }

                ManagementObjectSearcher mgrSearcher = new ManagementObjectSearcher(strQuery);
                foreach (ManagementBaseObject mgrObj in mgrSearcher.Get())
                {
                    EventInfo eventInfo = new EventInfo();
                    
                    eventInfo.EventId = mgrObj.GetPropertyValue("EventCode").ToString();

                    string tempTimeWritten = mgrObj.GetPropertyValue("TimeWritten").ToString();

                    this.InsertMark(ref tempTimeWritten);

                    eventInfo.TimeWritten = tempTimeWritten;

                    eventInfo.RecordNum = mgrObj.GetPropertyValue("RecordNumber").ToString();


                    if (latestNum < 0)
                    {
                        #region only first run
                        DateTime jugDtNow;
                        DateTime.TryParse(tempTimeWritten, out jugDtNow);
                        if (jugDtNow.ToUniversalTime().CompareTo(dtFilter) < 0)
                        {
                            //out of the 7 days before  should jump out of circle
                            break;
                        }
                        #endregion
                    }

                    if (eventInfo.EventId.Equals("1") )
                    {
                        resume1EventList.Add(eventInfo);
                    }
                    else if (eventInfo.EventId.Equals("42"))
                    {
                        sleep42EventList.Add(eventInfo);
                    }
                }
            }
            catch (Exception)
            {
                // not writing any log in this throw (since this is a common scenario)
                return;
            }
        }

        /// <summary>
        /// Time format conversion(2017 01 28 15 06 02442919->2017-01-28T15:06:02.0000002+00:00)
        /// </summary>
        /// <param name="source"></param>
        private void InsertMark(ref string source)
        {
            try
            {
                // Positions count the marks already inserted: year-month-day, then T,
                // hour:minute:second. The fraction gets seven digits, and the offset in minutes
                // becomes hours and minutes ("+480" to "+08:00"), as the clock time is the
                // offset's.
                source = source.Insert(4, "-");
                source = source.Insert(7, "-");
                source = source.Insert(10, "T");
                source = source.Insert(13, ":");
                source = source.Insert(16, ":");
                // The input is expected as 14 digits, a dot, six fraction digits and a signed
                // minute offset, so after the five inserts the offset starts at index 26. Example:
                // "...ss.123456+480" becomes "...ss.1234560+08:00", and an offset of -300 gives
                // "-05:00".
                int offset = int.Parse(source.Substring(26), CultureInfo.InvariantCulture);
                source = source.Substring(0, 26) + "0" + (offset < 0 ? "-" : "+") + TimeSpan.FromMinutes(Math.Abs(offset)).ToString(@"hh\:mm");
            }
            catch (Exception)
            {
                // On failure the string keeps the marks inserted before the exception, and the
                // caller's TryParse decides whether it can be used.
                return;
            }
        }
    }
}
