/*
 * Turns weekly raw fan-speed sample files into summaries per priority value: sample count, mean,
 * sample standard deviation and an eight-bin histogram relative to the fan's maximum rated speed.
 * Each week's summary is written to a tab-separated file and, when recording is enabled, submitted
 * row by row. AggregateData runs everything on a background thread: it fixes today's UTC date and
 * the folder fields, runs AnalyzeWeekData, then prunes old and oversized summary files. Per week,
 * GetRawDataToList parses samples, AggregatingFanRpmData builds the rows, ExportFile writes them,
 * and LoadAndSubmittOutputData submits them under a key from GenerateKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.IO;
using System.Globalization;
using System.Threading;

using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;
using SelbeNor;

namespace GARDETRA
{
    /// <summary>
    /// MEF creates one shared instance, so _utcToday and the folder fields are shared by every call
    /// to AggregateData and are overwritten on each run.
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FanRpm : IKTPlugin
    {
        #region IVAIOKTPlugin implmentation

        /// <summary>
        /// Used as the key for IsSupport, for the completion callback and for registering the
        /// worker thread with PluginThreadWatcher.
        /// </summary>
        public const string ASSEMBLYNAME = "GARDETRA";
        /// <summary>
        /// raw-data file name
        /// </summary>
        private const string RAWDATA_FILENAME = "FRpm*.dat";
        private const string AGGRDATA_FILENAME = "FRpmAggr*.dat";
        /// <summary>
        /// Matches the files that ExportFile writes (FILE_FILTER prefix plus ".dat1"), so expiry
        /// and size pruning only touch this plugin's summaries.
        /// </summary>
        private const string COMPLEX_AGGRDATA_FILENAME = "FRpmAggr*.dat1";
        private const string APPLICATIONID = "VAIO Care K";
        /// <summary>
        /// ExportFile builds each summary name from this prefix plus the week's begin date as
        /// yyyyMMdd.
        /// </summary>
        private const string FILE_FILTER = "FRpmAggr";
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes; summary files larger than this are removed after
        /// each run.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 1024 * 1024 * 10;
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Holds the current time until the worker thread truncates it to midnight; the private
        /// methods read it only after that reset.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        /// <summary>
        /// Returns true and sets the ref name only for ParameterEnum.FanRpm; for any other
        /// parameter the ref argument is left unchanged.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;

            if (parameter == ParameterEnum.FanRpm)
            {
                assebmlyName = ASSEMBLYNAME;
                isSupport = true;
            }

            return isSupport;
        }

        /// <summary>
        /// Returns as soon as the thread starts. The callback is always raised through
        /// PublishExecutedCommand in the finally block, even when processing throws.
        /// </summary>
        public void AggregateData(Action<String> callbackFunction)
        {
            Thread thr = null;

            thr = new Thread(new ThreadStart(() =>
            {
                try
                {
                    DateTime today = DateTime.UtcNow;
                    // Dropping the time of day makes the week comparison and the six-month cutoff
                    // work on whole dates.
                    _utcToday = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);

                    //Get Folder path
                    _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Sony Corporation\\PELVOVAN Care\\VTData");
                    _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                        "Sony Corporation\\PELVOVAN Care\\KTData");
                    List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                    // Fills weeklyFileList by ref with the raw files grouped by week.
                    CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weeklyFileList);

                    AnalyzeWeekData(weeklyFileList);

                    DateTime bodunDate = _utcToday.AddMonths(-6);
                    // Pruning runs after analysis, so summaries written in this run are also
                    // subject to the expiry check.
                    CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, bodunDate);

                    //delete file larger then 10MB
                    CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);

                }
                catch
                {
                }
                finally
                {
                    // Runs on success or failure, because the empty catch above swallows every
                    // exception from the run.
                    CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                }
            }));

            // A background thread does not keep the process alive if the host exits mid-run.
            thr.IsBackground = true;
            thr.Name = "VAIOKTFanRPM aggr thread";
            thr.Priority = ThreadPriority.Normal;
            thr.Start();

            // The running thread is registered with a 3,600,000 ms (one hour) timeout and
            // WaitForTimeout set.
            PluginThreadEntity threadVar = new PluginThreadEntity()
            {
                AggrThread = thr,
                MillisecondsTimeout = 3600000,
                WaitForTimeout = true
            };

            // Registration happens after Start, so the thread may already be running or even
            // finished when it is recorded.
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, threadVar);
        }

        #endregion
        //
        // Private functions
        //

        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            // Processes week by week. Raw files are deleted only after a summary file was written,
            // so a week that yields no summary keeps its raw data for a later run.
            if (weeklyFileList != null)
            {
                // Only weeks whose begin date is strictly earlier than this Sunday are processed;
                // any other week is skipped and its files are left untouched.
                DateTime theWeekSunDay = CommonFunc.GetTheWeekSunday(_utcToday);
                // Both lists are reused across weeks and cleared at the start of each iteration,
                // so data never carries over between weeks.
                List<RpmEntiry> rawDataList = new List<RpmEntiry>();
                List<FanRpmAggrEntity> aggrDataList = new List<FanRpmAggrEntity>();

                for (int i = 0; i < weeklyFileList.Count; i ++ )
                {
                    try
                    {
                        aggrDataList.Clear();
                        DateTime dateTime = weeklyFileList[i].BeginAggrDateTime;
                        if (DateTime.Compare(dateTime, theWeekSunDay) < 0)
                        {
                            rawDataList.Clear();

                            foreach(var filename in weeklyFileList[i].FileNameList)
                            {
                                try
                                {

                                    string RawData = string.Empty;
                                    // A file that yields no content is deleted at once and
                                    // skipped, whatever happens to the rest of its week.
                                    ReadVTRawData.ReadRawData(filename, ref RawData);
                                    if (string.IsNullOrEmpty(RawData))
                                    {
                                        CommonFunc.DeleteFile(filename);
                                        continue;
                                    }

                                    // Splits only on CRLF; lines ending in a bare LF stay joined
                                    // and fail the three-field check in GetRawDataToList.
                                    string[] fileContentList = RawData.Split(new string[] { "\r\n" },
                                                  StringSplitOptions.None);

                                    // Samples from all files of the week accumulate in one list,
                                    // so the summary covers the whole week.
                                    GetRawDataToList(fileContentList, ref rawDataList);
                                }
                                catch
                                {
                                }
                            }

                            // Stays false when there are no samples or aggregation returns nothing
                            // (for example when the maximum RPM is unavailable), which preserves
                            // the raw files.
                            bool isDeleteFile = false;
                            if (rawDataList.Count > 0)
                            {
                                aggrDataList = AggregatingFanRpmData(rawDataList);

                                if (aggrDataList != null && aggrDataList.Count != 0)
                                {
                                    // A week beginning on day yyyyMMdd produces FRpmAggr followed
                                    // by those eight digits; ExportFile adds the ".dat1"
                                    // extension.
                                    string filename = FILE_FILTER + dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                    isDeleteFile = ExportFile(aggrDataList, filename);

                                    // Submission runs whether or not the export succeeded.
                                    LoadAndSubmittOutputData(aggrDataList, dateTime);
                                }
                            }

                            if (isDeleteFile)
                            {
                                foreach (var filename in weeklyFileList[i].FileNameList)
                                {
                                    CommonFunc.DeleteFile(filename);
                                }
                            }

                        }
                    }
                    catch
                    { }

                }
            }
        }

        /// <summary>
        /// Returns null for null or empty input and an empty list when the maximum RPM is -1 or 0.
        /// Otherwise it returns one row per non-empty Priority value. Exceptions from
        /// GetCPUFanRPMMax propagate to the caller's per-week catch.
        /// </summary>
        private List<FanRpmAggrEntity> AggregatingFanRpmData(List<RpmEntiry> rawDataList)
        {

            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            // Every bin boundary is an integer eighth of this value, so it must be positive.
            int maxRPM = GetCPUFanRPMMax();
            List<FanRpmAggrEntity> aggrDataList = new List<FanRpmAggrEntity>();

            if (maxRPM == -1 || maxRPM == 0)
            {
                return aggrDataList;
            }

            // Samples are grouped by the exact Priority string, so values differing only in case
            // form separate rows.
            var groupRpmByPriority = (from entity in rawDataList
                                      group entity by entity.Priority).ToList();

            if (groupRpmByPriority != null && groupRpmByPriority.Count != 0)
            {
                for (int i = 0; i < groupRpmByPriority.Count; i++)
                {
                    // Samples with an empty priority, including any left at the RpmEntiry default,
                    // are dropped from the summary.
                    if (!string.IsNullOrEmpty(groupRpmByPriority[i].Key))
                    {
                        FanRpmAggrEntity aggrEntity = new FanRpmAggrEntity();
                        aggrEntity.FanRpmSepcMax = maxRPM;

                        aggrEntity.priority = groupRpmByPriority[i].Key;
                        // Counts every sample in the group, including negative RPMs. Those still
                        // count toward NrSamples and Total but are kept out of every bin, so the
                        // bins can sum to less than NrSamples.
                        aggrEntity.NrSamples = groupRpmByPriority[i].Count();
                        for (int j = 0; j < groupRpmByPriority[i].Count(); j++)
                        {
                            if (groupRpmByPriority[i].ElementAt(j) != null)
                            {
                                try
                                {
                                    //Get Total value
                                    aggrEntity.Total += groupRpmByPriority[i].ElementAt(j).RPM;

                                    //Get number of bin1~bin8
                                    int rpmValue = groupRpmByPriority[i].ElementAt(j).RPM;
                                    if (rpmValue < 0)
                                    {
                                        continue;
                                    }
                                    else if (rpmValue < (maxRPM / 8))
                                    {
                                        // Boundaries use integer division. With maxRPM 4000 they
                                        // are 500, 1000, …, 3500, so 1200 falls in Bin3_8, and
                                        // anything at or above 3500, even above the maximum, falls
                                        // in Bin8_8.
                                        aggrEntity.Bin1_8 += 1;
                                    }
                                    else if ((maxRPM / 8) <= rpmValue && rpmValue < (maxRPM * 2 / 8))
                                    {
                                        aggrEntity.Bin2_8 += 1;
                                    }
                                    else if ((maxRPM * 2 / 8) <= rpmValue && rpmValue < (maxRPM * 3 / 8))
                                    {
                                        aggrEntity.Bin3_8 += 1;
                                    }
                                    else if ((maxRPM * 3 / 8) <= rpmValue && rpmValue < (maxRPM * 4 / 8))
                                    {
                                        aggrEntity.Bin4_8 += 1;
                                    }
                                    else if ((maxRPM * 4 / 8) <= rpmValue && rpmValue < (maxRPM * 5 / 8))
                                    {
                                        aggrEntity.Bin5_8 += 1;
                                    }
                                    else if ((maxRPM * 5 / 8) <= rpmValue && rpmValue < (maxRPM * 6 / 8))
                                    {
                                        aggrEntity.Bin6_8 += 1;
                                    }
                                    else if ((maxRPM * 6 / 8) <= rpmValue && rpmValue < (maxRPM * 7 / 8))
                                    {
                                        aggrEntity.Bin7_8 += 1;
                                    }
                                    else if ((maxRPM * 7 / 8) <= rpmValue)
                                    {
                                        aggrEntity.Bin8_8 += 1;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (aggrEntity.NrSamples != 0)
                        {
                            // Double division of Total by NrSamples; NrSamples is at least 1 here
                            // because groups are never empty.
                            aggrEntity.Average = aggrEntity.Total / aggrEntity.NrSamples;
                        }
                        // Uses the whole group, including negative samples, against the Average
                        // just computed.
                        aggrEntity.StdDev = GetStandardDeviation(aggrEntity.Average, groupRpmByPriority[i].ToList());

                        aggrDataList.Add(aggrEntity); 
                    }
                }
            }
            return aggrDataList;
        }

        /// <summary>
        /// Skips the first line as a header. A line is kept only if it splits on tabs into exactly
        /// three fields with an integer in the second field; the third becomes Priority and the
        /// first is ignored. For example, "a\t2100\tHigh" adds RPM 2100 with priority "High".
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<RpmEntiry> rawDataList)
        {
            if (fileContentList != null)
            {
                int contentLength = fileContentList.Length;

                //Start from 1 to skip the 1st line
                for (int i = 1; i < contentLength; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        try
                        {
                            string[] dataList = fileContentList[i].Split(new char[] { '\t' });
                            if (dataList.Length == 3)
                            {
                                int rpmValue = 0;
                                bool isInt = CommonFunc.StringToInt(dataList[1], ref rpmValue);
                                //Do not add to list If it is not a INT value
                                if (!isInt)
                                {
                                    continue;
                                }
                                rawDataList.Add( 
                                    new RpmEntiry()
                                    {
                                        RPM = rpmValue,
                                        Priority = dataList[2]
                                    } );
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a header line and one CRLF-prefixed row per entity, with no trailing newline. It
        /// returns true only if the file exists after writing, and the caller deletes the week's
        /// raw files only on true.
        /// </summary>
        private bool ExportFile(List<FanRpmAggrEntity> aggrDataList, String filename)
        {
            bool isExportOk = false;

            if (aggrDataList != null && aggrDataList.Count != 0 && !String.IsNullOrEmpty(filename))
            {

                StringBuilder strBld = new StringBuilder();

                // The column order here must match the Append sequence in the loop below.
                strBld.Append("priority" + "\t" + "fanRPMSpecMax" + "\t" + "nrSamples" + "\t" +
                              "average" + "\t" + "stdDev" + "\t" + "bin1_8" + "\t" + "bin2_8" + "\t" + "bin3_8" + "\t" + "bin4_8" + "\t" + "bin5_8" + "\t" + "bin6_8" + "\t" + "bin7_8" + "\t" + "bin8_8"); 

                foreach (FanRpmAggrEntity aggrEntity in aggrDataList)
                {
                    strBld.Append("\r\n");
                    strBld.Append(aggrEntity.priority)
                          .Append("\t");
                    strBld.Append(aggrEntity.FanRpmSepcMax.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.NrSamples.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Average.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.StdDev.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin1_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin2_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin3_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin4_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin5_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin6_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin7_8.ToString())
                          .Append("\t");
                    strBld.Append(aggrEntity.Bin8_8.ToString());
                }

                //Get Folder path
                String folder = VAIOKTToolkit.Utilities.CommonFunc.GetDataFolder("Sony Corporation\\PELVOVAN Care", "KTData");

                string plainFileName = Path.Combine(folder, filename + ".dat1");

                //remove it if exists
                if (File.Exists(plainFileName))
                {
                    // Any earlier summary for the same week is replaced, so re-running a week
                    // overwrites it instead of appending.
                    VAIOKTToolkit.Utilities.CommonFunc.DeleteFile(plainFileName);
                }

                VAIOKTToolkit.Utilities.CommonFunc.GeneratePlainTextFile(plainFileName, strBld.ToString());

                //Export file successfully
                if (File.Exists(plainFileName))
                {
                    // Success is judged only by the file existing afterwards; its contents are not
                    // checked.
                    isExportOk = true;
                }

            }

            return isExportOk;
        }

        //Sqrt(1/(n-1) * Sum((x - average)^2))
        private double GetStandardDeviation(double average, List<RpmEntiry> rpmList)
        {
            // Returns the sample standard deviation, dividing by n − 1. For RPMs 1000, 2000 and
            // 3000 with average 2000, the squared deviations sum to 2,000,000; divided by 2 that
            // gives 1,000,000, so the result is 1000.
            double total = 0;
            foreach (RpmEntiry entity in rpmList)
            {
                total += Math.Pow(entity.RPM - average, 2);
            }

            double standardDeviation = 0;
            // With zero or one sample n − 1 would not be positive, so the result stays 0.
            if (rpmList.Count > 1)
            {
                standardDeviation = Math.Sqrt((total) / (rpmList.Count - 1));
            }

            return standardDeviation;
        }

        /// <summary>
        /// Does nothing unless RecordToVI.IsEnable() is true. Each entity becomes one record whose
        /// columns follow ExportFile's order after two leading fields, and each covers a UTC window
        /// from the week's begin date to seven days later.
        /// </summary>
        private void LoadAndSubmittOutputData(List<FanRpmAggrEntity> aggrDataList, DateTime fileDate)
        {
            bool isVIEnable = RecordToVI.IsEnable();
            if (isVIEnable && aggrDataList != null && aggrDataList.Count != 0)
            {
                string itemVersion = "1.1.0";
                string itemType = "fanRPM";

                foreach (FanRpmAggrEntity aggrEntity in aggrDataList)
                {
                    string[] columenValues ={ 
                                             itemVersion,
                                             itemType,
                                             aggrEntity.priority,
                                             aggrEntity.FanRpmSepcMax.ToString(),
                                             aggrEntity.NrSamples.ToString(),
                                             aggrEntity.Average.ToString(),
                                             aggrEntity.StdDev.ToString(),
                                             aggrEntity.Bin1_8.ToString(),
                                             aggrEntity.Bin2_8.ToString(),
                                             aggrEntity.Bin3_8.ToString(),
                                             aggrEntity.Bin4_8.ToString(),
                                             aggrEntity.Bin5_8.ToString(),
                                             aggrEntity.Bin6_8.ToString(),
                                             aggrEntity.Bin7_8.ToString(),
                                             aggrEntity.Bin8_8.ToString() 
                                         };

                    DateTime dateStart = fileDate;
                    DateTime dateEnd = dateStart.AddDays(7);
                    DateTimeKind timeFrom = DateTimeKind.Utc;

                    // GenerateKey is called again for every row and can return an empty string if
                    // reading device data fails.
                    RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, columenValues, dateStart, dateEnd, timeFrom);
                }
            }
        }

        /// <summary>
        /// Uppercases the device name, UUID and identifying number and filters each through
        /// GetUpperString. It joins them in name, UUID, number order, hashes the ASCII bytes with
        /// MD5 and returns 32 lowercase hex digits. Any exception yields an empty string.
        /// </summary>
        private string GenerateKey()
        {
            string strNewHash = string.Empty;
            try
            {
                StringBuilder strHash = new StringBuilder();
                VAIOKTToolkit.Utilities.CommonFunc commonFunc = new VAIOKTToolkit.Utilities.CommonFunc();
                string devName = commonFunc.Name;
                string devIdentifyingNumber = commonFunc.IdentifyingNumber;
                string devUuid = commonFunc.UUID;
                devName = VAIOKTToolkit.Utilities.CommonFunc.GetUpperString(devName.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                devIdentifyingNumber = VAIOKTToolkit.Utilities.CommonFunc.GetUpperString(devIdentifyingNumber.ToUpperInvariant(), "[0-9|\\-]");
                devUuid = VAIOKTToolkit.Utilities.CommonFunc.GetUpperString(devUuid.ToUpperInvariant(), "[A-Z|0-9|\\-]");

                byte[] bytes = new byte[1];

                strHash.Append(devName)
                       .Append(devUuid)
                       .Append(devIdentifyingNumber);

                // ASCII encoding replaces any non-ASCII character with '?' before hashing.
                bytes = System.Text.Encoding.ASCII.GetBytes(strHash.ToString());

                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                bytes = md5.ComputeHash(bytes);
                StringBuilder strBlder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 hash
                    // becomes 32 characters.
                    strBlder.AppendFormat("{0:x2}", bytes[i]);
                }

                strNewHash = strBlder.ToString();

                md5.Clear();
                bytes = null;
            }
            catch
            {
                strNewHash = string.Empty;
            }

            return strNewHash;
        }

        /// <summary>
        /// Returns whatever the wrapper reports. The -1 default is always overwritten by the call,
        /// and callers treat -1 or 0 as unavailable.
        /// </summary>
        private int GetCPUFanRPMMax()
        {
            int RPMValue = -1;

            BravafenUtilsWrapper su_if = new BravafenUtilsWrapper();
            RPMValue = su_if.GetCPUFanRPMMax();
            su_if.Uninitialize();

            return RPMValue;
        } 
    }
}
