/*
 * Turns weekly raw battery charge-level logs into per-battery summaries, saves each week's summary
 * as a tab-separated file, submits it through RecordToVI, and prunes old summary files.
 * AggregateRSOCData is the only public method: it sets the day and folder fields, gets the weekly
 * raw-file list from CommonFunc, lets AddNoBattInfo append weeks that have no file, and hands the
 * list to AnalyzeWeekData. For each finished week, GetRawDataToList parses the raw lines into a
 * map from battery index to readings, AggregatingRSOCData reduces that map, ExportFile writes the
 * result and LoadAndSubmittOutputData sends it. A week's raw files are deleted only after its
 * summary file exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using VAIOKTToolkit.Utilities;

namespace TorleTor
{
    public class BattRSOCAggr
    {
        private const string WMI_NAMESPACE_ROOT_WMI = @"ROOT\WMI";
        private const string WQL_QUERY_DESIGNEDCAPACITY = "SELECT * FROM BatteryStaticData";

        private const string APPLICATIONID = "PELVOVAN Care K";
        private const string RAWDATA_FILENAME = @"Rsoc*.dat";
        private const string AGGRDATA_FILENAME = @"RsocAggr*.dat";
        private const string FILE_FILTER = "RsocAggr";
        private const string COMPLEX_AGGRDATA_FILENAME = @"RsocAggr*.dat1";
        /// <summary>
        /// Size limit passed to RemoveLocalFileLarger for aggregate files: 10485760 bytes is 10 ×
        /// 1024 × 1024.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760; // 10M

        /// <summary>
        /// Both folders are set by AggregateRSOCData and stay empty until it runs.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Midnight of the current UTC date, reset by AggregateRSOCData before AnalyzeWeekData
        /// reads it, so the week cutoff comes from the run's own day.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        public void AggregateRSOCData()
        {
            SmartBattData sbd = new SmartBattData();
            int batteryNum = 0;
            // Nothing is read, written or deleted unless the driver count call succeeds and
            // reports at least one battery.
            bool getCount = sbd.GetBatteryDriverNum(ref batteryNum);

            if (getCount && batteryNum > 0)
            {
                DateTime utcNow = DateTime.UtcNow;
                // The time part is dropped, so 17:45 UTC becomes 00:00 of the same day; this value
                // drives both AnalyzeWeekData's cutoff and the expiry date below.
                _utcToday = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0);

                _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
                _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");
               
                //week rawdata file list
                List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                // Fills weeklyFileList with WeeklyFileInfo entries whose FileNameList holds the
                // raw files matching Rsoc*.dat for that week.
                CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weeklyFileList);

                // Order matters: gap weeks must be in the list before AnalyzeWeekData runs, so
                // that weeks without raw files still get a no_battery record.
                AddNoBattInfo(utcNow, ref weeklyFileList);
                AnalyzeWeekData(weeklyFileList);

                // remove expire aggregate file
                DateTime expireDate = _utcToday.AddMonths(-6);
                // Aggregate files dated more than six months before today's midnight are removed,
                // then RemoveLocalFileLarger is called with the size limit.
                CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, expireDate);
                CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);
            }
        }

        /// <summary>
        /// Appends an entry for each week that has no raw-file entry yet, covering the span from
        /// the last recorded run (or the first raw-file week) up to the current week boundary. It
        /// then stores that boundary in the registry value LastRSOCAggr so the next run starts from
        /// it. Added entries only get begin and end dates, seven days apart.
        /// </summary>
        private void AddNoBattInfo(DateTime utcNow, ref List<WeeklyFileInfo> weeklyFileList)
        {
            // current date
            DateTime theWeekSunday = CommonFunc.GetTheWeekSunday(new DateTime(utcNow.Year, utcNow.Month, utcNow.Day));

            string retValue = CommonFunc.GetKTRegistryValue("LastRSOCAggr");
            if (string.IsNullOrEmpty(retValue))
            {
                // First run with no raw files: a single entry for the seven days ending at
                // theWeekSunday is added.
                if (weeklyFileList.Count == 0)
                {
                    WeeklyFileInfo weeklyFileInfo = new WeeklyFileInfo();
                    weeklyFileInfo.EndAggrDateTime = theWeekSunday;
                    weeklyFileInfo.BeginAggrDateTime = theWeekSunday.AddDays(-7);
                    weeklyFileList.Add(weeklyFileInfo);
                }
                else
                {
                    // Steps in 7-day jumps from the first entry's begin date while still below
                    // theWeekSunday. For example, a begin date 21 days before it checks three
                    // weeks and adds any that no entry already starts on.
                    for (DateTime monday = weeklyFileList[0].BeginAggrDateTime; monday < theWeekSunday; monday = monday.AddDays(7))
                    {
                        if (!IsInWeeklyFileInfo(monday, weeklyFileList))
                        {
                            WeeklyFileInfo weeklyFileInfo = new WeeklyFileInfo();
                            weeklyFileInfo.EndAggrDateTime = monday.AddDays(7);
                            weeklyFileInfo.BeginAggrDateTime = monday;
                            weeklyFileList.Add(weeklyFileInfo);
                        }
                    }
                }
            }
            else
            {
                DateTime aggrDateTime = DateTime.UtcNow;
                // If the stored text does not parse in this exact format, no weeks are added, yet
                // the registry value is still overwritten below.
                bool isOK = CommonFunc.StringToDateTime(retValue, "yyyy/MM/dd HH:mm:ss", ref aggrDateTime);
                // Same 7-day walk as above, but starting at the stored boundary, so weeks since
                // the previous run are filled in; a stored boundary equal to theWeekSunday adds
                // nothing.
                if (isOK)
                {
                    // lastTime and currentTime
                    for (DateTime monday = aggrDateTime; monday < theWeekSunday; monday = monday.AddDays(7))
                    {
                        if (!IsInWeeklyFileInfo(monday, weeklyFileList))
                        {
                            WeeklyFileInfo weeklyFileInfo = new WeeklyFileInfo();
                            weeklyFileInfo.EndAggrDateTime = monday.AddDays(7);
                            weeklyFileInfo.BeginAggrDateTime = monday;
                            weeklyFileList.Add(weeklyFileInfo);
                        }
                    }

                }
            }

            // Written with the invariant culture in the same format parsed above, so the value
            // round-trips whatever the machine's regional settings are.
            CommonFunc.SetKTRegistryValue("LastRSOCAggr", theWeekSunday.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// True when an entry's begin date equals begionDate exactly, to the tick; an entry that
        /// differs only in time of day does not match.
        /// </summary>
        private bool IsInWeeklyFileInfo(DateTime begionDate, List<WeeklyFileInfo> weeklyFileList)
        {
            bool isTrue = false;

            foreach (WeeklyFileInfo info in weeklyFileList)
            {
                if (begionDate.CompareTo(info.BeginAggrDateTime) == 0)
                {
                    isTrue = true;
                    break;
                }
            }

            return isTrue;
        }


        /// <summary>
        /// Processes every week whose begin date is earlier than the week boundary computed from
        /// _utcToday, so the current week is left for a later run. A null list does nothing. Each
        /// week has its own try/catch, so a failure in one week does not stop the rest.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                DateTime theWeekStart = CommonFunc.GetTheWeekSunday(_utcToday);

                // Reused across weeks and cleared before each week's raw files are read, so
                // readings never mix between weeks.
                Dictionary<int, List<int>> RSOCRawDataList = new Dictionary<int, List<int>>();
                List<BattRSOCAggrEntity> RSOCAggrDataList = new List<BattRSOCAggrEntity>();

                // every week file
                for (int fcount = 0; fcount < weeklyFileList.Count; fcount++)
                {
                    try
                    {
                        // weekly time
                        DateTime fileDate = weeklyFileList[fcount].BeginAggrDateTime;

                        if (DateTime.Compare(fileDate, theWeekStart) < 0)
                        {
                            // empty vt raw data file in week, but record to Vi
                            if (weeklyFileList[fcount].FileNameList.Count == 0)
                            {
                                // A week without raw files is reported as one default entity,
                                // whose index -1 makes LoadAndSubmittOutputData send it as
                                // no_battery; no file is written for it.
                                BattRSOCAggrEntity entity = new BattRSOCAggrEntity();
                                RSOCAggrDataList.Clear();
                                RSOCAggrDataList.Add(entity);

                                LoadAndSubmittOutputData(RSOCAggrDataList, fileDate); 
                            }
                            else
                            {
                                // 初始化
                                RSOCRawDataList.Clear();

                                // every rawdata file in week
                                foreach (string rawdataName in weeklyFileList[fcount].FileNameList)
                                {
                                    try
                                    {
                                        string retString = string.Empty;
                                        // A file that yields no text is deleted right away and
                                        // skipped.
                                        ReadVTRawData.ReadRawData(rawdataName, ref retString);
                                        if (string.IsNullOrEmpty(retString))
                                        {
                                            // 刪除
                                            CommonFunc.DeleteFile(rawdataName);
                                            continue;
                                        }

                                        // Lines are split on CRLF only; GetRawDataToList skips the
                                        // first line as a header.
                                        string[] fileContentList = retString.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                                        GetRawDataToList(fileContentList, ref RSOCRawDataList);
                                    }
                                    catch { }
                                }

                                // aggregate rawdate to entity
                                bool isOK = false;
                                // If every file of the week was empty or had no valid rows,
                                // nothing is exported or submitted and isOK stays false, so the
                                // week's raw files are kept.
                                if (RSOCRawDataList.Count > 0)
                                {
                                    RSOCAggrDataList = AggregatingRSOCData(RSOCRawDataList);

                                    // The name is RsocAggr plus the week's begin date as yyyyMMdd,
                                    // and ExportFile adds .dat1, so rerunning the same week
                                    // replaces the earlier file.
                                    string filename = FILE_FILTER + fileDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                    isOK = ExportFile(RSOCAggrDataList, filename);

                                    // Submission happens whether or not the export succeeded; only
                                    // the deletion below depends on isOK.
                                    LoadAndSubmittOutputData(RSOCAggrDataList, fileDate);
                                }

                                // Delete vs rawdata file
                                if (isOK)
                                {
                                    // every rawdata file in week
                                    foreach (string rawdataName in weeklyFileList[fcount].FileNameList)
                                    {
                                        // 刪除
                                        CommonFunc.DeleteFile(rawdataName);
                                    }
                                }

                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Writes a header row and one tab-separated row per entity, joined by CRLF, to
        /// filename.dat1 in the KTData data folder. Returns true only if the file exists after
        /// writing. A null list or an empty name returns false without touching the disk.
        /// </summary>
        private bool ExportFile(List<BattRSOCAggrEntity> aggrDataList, string filename)
        {
            bool isTrue = false;

            if (aggrDataList != null && !string.IsNullOrEmpty(filename))
            {
                //save aggr file
                StringBuilder sb = new StringBuilder();

                sb.Append("index\tnrSamples\taverage\tstdDev\tbin1_5\tbin2_5\tbin3_5\tbin4_5\tbin5_5");
                foreach (BattRSOCAggrEntity entity in aggrDataList)
                {
                    sb.Append("\r\n");
                    sb.Append(entity.index.ToString()).Append("\t");
                    sb.Append(entity.NrSamples.ToString()).Append("\t");
                    sb.Append(entity.Average.ToString()).Append("\t");
                    sb.Append(entity.StdDev.ToString()).Append("\t");
                    sb.Append(entity.Bin1_5.ToString()).Append("\t");
                    sb.Append(entity.Bin2_5.ToString()).Append("\t");
                    sb.Append(entity.Bin3_5.ToString()).Append("\t");
                    sb.Append(entity.Bin4_5.ToString()).Append("\t");
                    sb.Append(entity.Bin5_5.ToString());
                }

                string dataFolder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");
                string filePath = Path.Combine(dataFolder, filename + ".dat1");

                // An existing file for the same week is deleted first, so the new content fully
                // replaces it.
                if (File.Exists(filePath))
                {
                    CommonFunc.DeleteFile(filePath);
                }
                CommonFunc.GeneratePlainTextFile(filePath, sb.ToString());

                if (File.Exists(filePath))
                {
                    isTrue = true; 
                }
            }

            return isTrue;
        }

        private void GetRawDataToList(string[] fileContentList, ref Dictionary<int, List<int>> rawDataList)
        {
            if (fileContentList != null)
            {
                int contentsNum = fileContentList.Length;
                for (int lineCount = 1; lineCount < contentsNum; lineCount++)
                {
                    if (string.IsNullOrEmpty(fileContentList[lineCount]))
                    {
                        continue;
                    }

                    try
                    {
                        string[] columList = fileContentList[lineCount].Split('\t');
                        if (columList.Length == 3)
                        {
                            int batIndex = 0;
                            bool isOK = CommonFunc.StringToInt(columList[1], ref batIndex);
                            if (isOK)
                            {
                                int rsocValue = 0;
                                isOK = CommonFunc.StringToInt(columList[2], ref rsocValue);
                                if (!isOK)
                                {
                                    continue;
                                }

                                if (0 > rsocValue || rsocValue > 100)
                                {
                                    continue;
                                }

                                // 已存在
                                if (rawDataList.ContainsKey(batIndex))
                                {
                                    rawDataList[batIndex].Add(rsocValue);
                                }
                                else
                                {
                                    // 新項目
                                    List<int> rsocValueList = new List<int>();
                                    rsocValueList.Add(rsocValue);
                                    rawDataList.Add(batIndex, rsocValueList);
                                }
                            }
                        }

                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Builds one entity per battery key with the sample count, mean, sample standard deviation
        /// and counts in five bands with inclusive upper bounds: 0–20, 21–40, 41–60, 61–80 and
        /// 81–100. Returns null for a null or empty map. Example: readings 10, 50 and 90 give
        /// NrSamples 3, Average 50 and bins 1, 0, 1, 0, 1.
        /// </summary>
        private List<BattRSOCAggrEntity> AggregatingRSOCData(Dictionary<int, List<int>> rawDataList)
        {
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }
            List<BattRSOCAggrEntity> aggrDataList = new List<BattRSOCAggrEntity>();

            // 统计次数
            foreach (int key in rawDataList.Keys)
            {
                BattRSOCAggrEntity entity = new BattRSOCAggrEntity();
                List<int> rsocValueList = rawDataList[key];

                entity.NrSamples = rsocValueList.Count;

                double rsocTotal = 0;
                for (int i = 0; i < entity.NrSamples; i++)
                {
                    rsocTotal = rsocTotal + rsocValueList[i];

                    if (0 <= rsocValueList[i] && rsocValueList[i] <= 20)
                    {
                        entity.Bin1_5 = entity.Bin1_5 + 1;
                    }
                    else if (20 < rsocValueList[i] && rsocValueList[i] <= 40)
                    {
                        entity.Bin2_5 = entity.Bin2_5 + 1;
                    }
                    else if (40 < rsocValueList[i] && rsocValueList[i] <= 60)
                    {
                        entity.Bin3_5 = entity.Bin3_5 + 1;
                    }
                    else if (60 < rsocValueList[i] && rsocValueList[i] <= 80)
                    {
                        entity.Bin4_5 = entity.Bin4_5 + 1;
                    }
                    else if (80 < rsocValueList[i] && rsocValueList[i] <= 100)
                    {
                        entity.Bin5_5 = entity.Bin5_5 + 1;
                    }
                }

                // average
                entity.Average = rsocTotal / entity.NrSamples;
                // Every list here holds at least one reading, because GetRawDataToList creates a
                // list only when it adds a value, so the average above never divides by zero.
                entity.StdDev = GetStandardDeviation(entity.Average, rsocValueList);
                // The key is assigned last, replacing the constructor's -1 so the entity is not
                // reported as no_battery.
                entity.index = key;

                aggrDataList.Add(entity);

            }

            return aggrDataList;
        }

        /// <summary>
        /// Sample standard deviation: the squared deviations from average are summed and divided by
        /// count minus one. A single reading gives 0 instead of dividing by zero. For 10, 50 and 90
        /// around 50, (1600 + 0 + 1600) / 2 = 1600, whose square root is 40.
        /// </summary>
        private double GetStandardDeviation(double average, List<int> rpmList)
        {
            double sum = 0;
            double temp = 0;
            foreach (int rpmValue in rpmList)
            {
                temp = rpmValue;
                sum = sum + Math.Pow(temp - average, 2);
            }

            double standardDeviation = 0;
            if (rpmList.Count > 1)
            {
                standardDeviation = Math.Sqrt(sum / (rpmList.Count - 1));
            }

            return standardDeviation;
        }


        /// <summary>
        /// Does nothing unless RecordToVI.IsEnable() is true; otherwise sends one record per
        /// entity. Each record is an 11-field array: message id, data type, the battery index (or
        /// no_battery for -1), then count, average, deviation and the five bins. Every record spans
        /// fileDate to seven days later in UTC. A fresh key is computed by GenerateKey for each
        /// record.
        /// </summary>
        private void LoadAndSubmittOutputData(List<BattRSOCAggrEntity> aggrDataList, DateTime fileDate)
        {
            bool enableFlag = RecordToVI.IsEnable();

            if (enableFlag)
            {
                string messageId = "1.1.0";
                string dataType = "batteryrsoc";
                DateTime beginDt = fileDate;
                DateTime endDt = fileDate.AddDays(7);
                DateTimeKind kind = DateTimeKind.Utc;
                foreach (BattRSOCAggrEntity entity in aggrDataList)
                {
                    if (entity.index == -1)
                    {
                        // no_battery
                        string[] no_BatteryList = { messageId, dataType, "no_battery",
                        entity.NrSamples.ToString(),entity.Average.ToString(),entity.StdDev.ToString(),entity.Bin1_5.ToString(),entity.Bin2_5.ToString(),entity.Bin3_5.ToString(),entity.Bin4_5.ToString(),entity.Bin5_5.ToString()};
                        RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, no_BatteryList, beginDt, endDt, kind);
                    }
                    else
                    {
                        // battery index
                        string[] normalList = { messageId, dataType, entity.index.ToString(),
                        entity.NrSamples.ToString(),entity.Average.ToString(),entity.StdDev.ToString(),entity.Bin1_5.ToString(),entity.Bin2_5.ToString(),entity.Bin3_5.ToString(),entity.Bin4_5.ToString(),entity.Bin5_5.ToString()};
                        RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, normalList, beginDt, endDt, kind);
                    }
                }
            }

        }

        /// <summary>
        /// Builds a machine key from CommonFunc's Name, UUID and IdentifyingNumber. Each is
        /// upper-cased and passed through GetUpperString with a character pattern, then they are
        /// joined in the order name, UUID, number, encoded as ASCII and hashed with MD5. The 16
        /// hash bytes are written as 32 lowercase hex digits. Any exception yields an empty string
        /// instead.
        /// </summary>
        private string GenerateKey()
        {
            string handlErSid = string.Empty;
            try
            {
                StringBuilder sourceKey = new StringBuilder();
                CommonFunc myCommonFunc = new CommonFunc();
                string name = myCommonFunc.Name;
                string identifyingNumber = myCommonFunc.IdentifyingNumber;
                string uuid = myCommonFunc.UUID;

                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                identifyingNumber = CommonFunc.GetUpperString(identifyingNumber.ToUpperInvariant(), "[0-9|\\-]");// 電腦serial Number
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), "[A-Z|0-9|\\-]");// UUID

                byte[] bhandlErSid = { 0x00 };
                sourceKey.Append(name).Append(uuid).Append(identifyingNumber);

                bhandlErSid = Encoding.ASCII.GetBytes(sourceKey.ToString());

                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                bhandlErSid = md5.ComputeHash(bhandlErSid);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bhandlErSid.Length; i++)
                {
                    sb.AppendFormat("{0:x2}", bhandlErSid[i]);
                }

                handlErSid = sb.ToString();
                md5.Clear();
                bhandlErSid = null;
            }
            catch { handlErSid = string.Empty; }

            return handlErSid;
        }


    }
}
