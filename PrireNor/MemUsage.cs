/*
 * Turns raw memory-usage sample files into weekly summaries. Samples are grouped by total
 * installed megabytes, and each summary is written to a tab-separated .dat1 file and optionally
 * recorded through RecordToVI. AggregateData starts a background thread that sets today's UTC
 * midnight and both folder paths, asks CommonFunc to group the raw files by week, and hands the
 * groups to AnalyzeWeekData. For each finished week, GetRawDataToList parses the lines,
 * AggregatingMemUsage summarizes them with help from GetUsageStandardDeviation, ExportFile saves
 * the result, and LoadAndSubmittOutputData submits it with a key from GenerateKey. A week's raw
 * files are deleted only after its output file is confirmed on disk, and old or oversized output
 * files are pruned last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VAIOKTToolkit;
using System.ComponentModel.Composition;
using VAIOKTToolkit.Utilities;
using System.Globalization;
using System.Threading;

namespace PrireNor
{
    /// <summary>
    /// Exported through MEF as an IKTPlugin with Shared creation, so one instance serves all
    /// imports and its folder and date fields are rewritten by each aggregation run.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IKTPlugin))]
    public class MemUsage : IKTPlugin
    {
        /// <summary>
        /// Returned by IsSupport, and used as the key for both the completion callback and the
        /// thread watcher registration.
        /// </summary>
        public const string ASSEMBLYNAME = "JALRILOR";

        //VTData folder input file format
        private const string RAWDATA_FILENAME = "MonMem*.dat";

        //KTData folder output file format
        private const string AGGRDATA_USAGE_FILENAME = "MonMemUsageAggr*.dat";
        /// <summary>
        /// Search pattern for the aggregated files that the expiry and size cleanup act on; the
        /// names ExportFile writes match it.
        /// </summary>
        private const string COMPLEX_USAGE_AGGRDATA_FILENAME = "MonMemUsageAggr*.dat1";
        /// <summary>
        /// Application identifier sent with every record in LoadAndSubmittOutputData.
        /// </summary>
        private const string APPLICATIONID = "PELVOVAN Care K";

        /// <summary>
        /// Prefix of each output file name; the week's begin date as yyyyMMdd is appended to it.
        /// </summary>
        private const string FILE_USAGE_FILTER = "MonMemUsageAggr";

        //10MB
        private const int MAXSIZE_AGGRFILE = 10485760;
        //VTDataFolder
        private string _rawDataFolder = string.Empty;
        //KTDataFolder
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Reset to today's UTC midnight at the start of each run, then used both to find the
        /// current week's Sunday and to set the six-month cleanup cutoff.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        /// <summary>
        /// Claims only the MONMEMUSAGE parameter, writing ASSEMBLYNAME into the ref argument and
        /// returning true. For any other parameter the ref argument is left as it was and false is
        /// returned.
        /// </summary>
        public bool IsSupport(VAIOKTToolkit.ParameterEnum parameter, ref string assebmlyName)
        {
            bool ret = false;
            if (parameter == VAIOKTToolkit.ParameterEnum.MONMEMUSAGE)
            {
                assebmlyName = ASSEMBLYNAME;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns as soon as the worker thread starts, so callers learn of completion only through
        /// callbackFunction, which the finally block reports through PublishExecutedCommand.
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread aggrThread = null;

            aggrThread = new Thread(
                () =>
                {
                    try
                    {
                        // Any exception in the run is swallowed here, so a failure in one step
                        // skips the remaining steps for this run, cleanup included.
                        try
                        {
                            DateTime dtNow = DateTime.UtcNow;
                            // Time of day is dropped so the week comparison and the cleanup cutoff
                            // both start from midnight UTC.
                            _utcToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);

                            _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
                            _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");

                            #region [----- 取得VTData folder raw data file, 利用File的Create date進行分組 -----]
                            List<WeeklyFileInfo> rawFileList = new List<WeeklyFileInfo>();

                            // Fills rawFileList with WeeklyFileInfo groups, each giving a week's
                            // BeginAggrDateTime and its file names.
                            CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref rawFileList);
                            #endregion
                            AnalyzeWeekData(rawFileList);

                            // Cutoff six months before today for the expiry cleanup, which runs
                            // only after the new week files have been written.
                            DateTime maxDate = _utcToday.AddMonths(-6);
                            CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_USAGE_AGGRDATA_FILENAME, maxDate);
                            // MAXSIZE_AGGRFILE is 10 × 1024 × 1024 = 10485760 bytes.
                            CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_USAGE_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);
                        }
                        catch
                        {
                            //Nothing to do;
                        }
                    }
                    finally
                    {
                        // Runs even when the try block threw, so the caller is told the plugin
                        // finished on failure too.
                        CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                    }
                });

            // A background thread does not keep the process alive at exit.
            aggrThread.IsBackground = true;
            aggrThread.Name = @"VAIOKMonMem aggr thread";
            aggrThread.Priority = ThreadPriority.Normal;
            aggrThread.Start();
            PluginThreadEntity pluginThreadEntity = new PluginThreadEntity();

            // The running thread is registered with PluginThreadWatcher under ASSEMBLYNAME with a
            // timeout of 60 × 60 × 1000 = 3,600,000 ms.
            pluginThreadEntity.AggrThread = aggrThread;
            //60 min
            pluginThreadEntity.MillisecondsTimeout = 60 * 60 * 1000;
            pluginThreadEntity.WaitForTimeout = true;
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, pluginThreadEntity);
        }

        /// <summary>
        /// Processes each week group in list order; a null list does nothing. Only weeks whose
        /// BeginAggrDateTime is earlier than the Sunday GetTheWeekSunday returns for today are
        /// aggregated, so the current week's files stay in place for a later run. Each week has its
        /// own try, so an error moves straight on to the next week.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                DateTime theSundayInWeek = CommonFunc.GetTheWeekSunday(_utcToday);

                // rawList is reused across weeks and cleared before each eligible week, so samples
                // never mix between weeks.
                List<MemoryEntity> rawList = new List<MemoryEntity>();
                List<UsageAggrEntity> aggrList = new List<UsageAggrEntity>();
                for (int i = 0; i < weeklyFileList.Count; i++)
                {
                    try
                    {
                        aggrList.Clear();

                        DateTime currentFileDate = weeklyFileList[i].BeginAggrDateTime;
                        //this week data can't be counted!
                        if (DateTime.Compare(currentFileDate, theSundayInWeek) < 0)
                        {
                            rawList.Clear();
                            //取得所有檔案內容，轉成格式化
                            foreach (var item in weeklyFileList[i].FileNameList)
                            {
                                try
                                {
                                    string contentStr = string.Empty;
                                    // Each file of the week is read into one string; a file with
                                    // no content is deleted at once and skipped.
                                    ReadVTRawData.ReadRawData(item, ref contentStr);
                                    if (string.IsNullOrEmpty(contentStr))
                                    {
                                        CommonFunc.DeleteFile(item);
                                        continue;
                                    }
                                    // Lines are split on CRLF only, and samples from all files of
                                    // the week accumulate in the same rawList.
                                    string[] splitArr = contentStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    GetRawDataToList(splitArr, ref rawList);
                                }
                                catch
                                {
                                    //To do NOTHING;
                                }
                            }
                            // Stays false unless ExportFile confirms the output file exists, which
                            // gates the raw file deletion below.
                            bool AggrFinish = false;
                            //do aggregating
                            if (rawList.Count > 0)
                            {
                                aggrList = AggregatingMemUsage(rawList);
                                if (aggrList != null && aggrList.Count != 0)
                                {
                                    // The name is FILE_USAGE_FILTER plus the week's begin date as
                                    // eight invariant-culture digits; ExportFile adds the .dat1
                                    // extension.
                                    string outPutFilename = FILE_USAGE_FILTER + currentFileDate.ToString(@"yyyyMMdd", CultureInfo.InvariantCulture);
                                    AggrFinish = ExportFile(aggrList, outPutFilename);

                                    // Submission does not depend on AggrFinish; it runs for every
                                    // non-empty aggregate list.
                                    LoadAndSubmittOutputData(aggrList, currentFileDate);
                                }
                            }

                            if (AggrFinish)
                            {
                                // Raw files are removed only after a confirmed export, so a failed
                                // write leaves them for the next run.
                                foreach (var item in weeklyFileList[i].FileNameList)
                                {
                                    CommonFunc.DeleteFile(item);
                                }
                            }
                        }
                    }
                    catch
                    {
                        //To do NOTHING;
                    }
                }
            }
        }

        /// <summary>
        /// Parses tab-separated sample lines into MemoryEntity objects appended to rawDataList.
        /// Index 0 is skipped as the header and empty lines are skipped. A line is used only when
        /// it has exactly four fields: the first is ignored, and fields 1 to 3 give total MB,
        /// available MB and percent in use. For example, x\t8192\t3000\t45 adds TotalMBytes 8192,
        /// AvailableMBytes 3000 and PercentCommitedBytesInUse 45.
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<MemoryEntity> rawDataList)
        {
            if (fileContentList != null)
            {
                int contentLength = fileContentList.Length;
                for (int i = 1; i < contentLength; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        try
                        {
                            string[] splitStrArr = fileContentList[i].Split(new char[] { '\t' });
                            if (splitStrArr.Length == 4)//Header line and empty line
                            {
                                //Sometimes will see the type cast and cause to crash..
                                int totalMBytes = 0;
                                // Any field that StringToInt cannot convert drops the whole line
                                // rather than storing a zero.
                                if (!CommonFunc.StringToInt(splitStrArr[1], ref totalMBytes))
                                    continue;

                                int availMBytes = 0;
                                if (!CommonFunc.StringToInt(splitStrArr[2], ref availMBytes))
                                    continue;

                                int percentInuse = 0;
                                if (!CommonFunc.StringToInt(splitStrArr[3], ref percentInuse))
                                    continue;

                                // TimeStamp is not set here and keeps its default of zero.
                                rawDataList.Add(new MemoryEntity
                                {
                                    AvailableMBytes = availMBytes,
                                    PercentCommitedBytesInUse = percentInuse,
                                    TotalMBytes = totalMBytes,
                                });
                            }
                        }
                        catch
                        {
                            //To do NOTHING;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the aggregates as a tab-separated text file named filename plus .dat1 in the
        /// folder from GetDataFolder. It returns true only when that file exists afterward. A null
        /// or empty list, or an empty filename, writes nothing and returns false.
        /// </summary>
        private bool ExportFile(List<UsageAggrEntity> aggrDataList, string filename)
        {
            bool ret = false;
            if (aggrDataList != null && aggrDataList.Count != 0 && !string.IsNullOrEmpty(filename))
            {
                StringBuilder sb = new StringBuilder();
                // Header of 15 column names; the row loop below writes the same 15 values in the
                // same order.
                sb.Append(@"totalMBytes" + VAIOKTToolkit.Constants.TAB + @"nrSamples" + VAIOKTToolkit.Constants.TAB + @"average" + VAIOKTToolkit.Constants.TAB + @"stdDev" + VAIOKTToolkit.Constants.TAB +
                    @"bin1_10" + VAIOKTToolkit.Constants.TAB + @"bin2_10" + VAIOKTToolkit.Constants.TAB + @"bin3_10" + VAIOKTToolkit.Constants.TAB + @"bin4_10" + VAIOKTToolkit.Constants.TAB +
                    @"bin5_10" + VAIOKTToolkit.Constants.TAB + @"bin6_10" + VAIOKTToolkit.Constants.TAB + @"bin7_10" + VAIOKTToolkit.Constants.TAB + @"bin8_10" + VAIOKTToolkit.Constants.TAB +
                    @"bin9_10" + VAIOKTToolkit.Constants.TAB + @"bin10_10" + VAIOKTToolkit.Constants.TAB + @"bin11_10");
                foreach (var aggrData in aggrDataList)
                {
                    // Each row is preceded by NEWLINE, so no line break follows the last row.
                    sb.Append(VAIOKTToolkit.Constants.NEWLINE);
                    sb.Append(aggrData.TotalMBytes.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.NrSamples.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Average.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.StdDev.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin1_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin2_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin3_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin4_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin5_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin6_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin7_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin8_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin9_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin10_10.ToString()).Append(VAIOKTToolkit.Constants.TAB);
                    sb.Append(aggrData.Bin11_10.ToString());
                }

                string fwPath = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");
                //Save file
                string complexAggrFile = Path.Combine(fwPath, filename + ".dat1");
                // An existing file for the same week is deleted first, so a rerun replaces it
                // rather than adding to it.
                if (File.Exists(complexAggrFile))
                    CommonFunc.DeleteFile(complexAggrFile);

                CommonFunc.GeneratePlainTextFile(complexAggrFile, sb.ToString());
                // Success is judged only by the file being present after the write.
                if (File.Exists(complexAggrFile))
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Builds one UsageAggrEntity per distinct TotalMBytes value and returns null for a null or
        /// empty input. Each sample's percent is added to Total and counted in one of eleven
        /// 10-point bins: 90 to 100 inclusive goes to Bin10_10 and anything above 100 to Bin11_10.
        /// For example, percents 5, 35, 100 and 105 under one total give Bin1_10, Bin4_10, Bin10_10
        /// and Bin11_10 one each, Total 245 and Average 61.25.
        /// </summary>
        private List<UsageAggrEntity> AggregatingMemUsage(List<MemoryEntity> rawDataList)
        {
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            List<UsageAggrEntity> aggrDataList = new List<UsageAggrEntity>();

            // One output row is produced per distinct total seen in the week's samples.
            List<IGrouping<int, MemoryEntity>> dataByTotalMByteList = rawDataList.GroupBy(entity => entity.TotalMBytes).ToList();

            if (dataByTotalMByteList != null && dataByTotalMByteList.Count != 0)
            {
                for (int i = 0; i < dataByTotalMByteList.Count; i++)
                {
                    UsageAggrEntity UsageEntity = new UsageAggrEntity();
                    UsageEntity.TotalMBytes = dataByTotalMByteList[i].Key;
                    UsageEntity.NrSamples = dataByTotalMByteList[i].Count();

                    for (int j = 0; j < dataByTotalMByteList[i].Count(); j++)
                    {
                        if (dataByTotalMByteList[i].ElementAt(j) != null)
                        {
                            try
                            {
                                int percent = dataByTotalMByteList[i].ElementAt(j).PercentCommitedBytesInUse;
                                UsageEntity.Total += percent;

                                // Values below 10, including negative ones, land in Bin1_10 since
                                // no lower bound is checked.
                                if (percent < 10)
                                {
                                    UsageEntity.Bin1_10 += 1;
                                }
                                else if (10 <= percent && percent < 20)
                                {
                                    UsageEntity.Bin2_10 += 1;
                                }
                                else if (20 <= percent && percent < 30)
                                {
                                    UsageEntity.Bin3_10 += 1;
                                }
                                else if (30 <= percent && percent < 40)
                                {
                                    UsageEntity.Bin4_10 += 1;
                                }
                                else if (40 <= percent && percent < 50)
                                {
                                    UsageEntity.Bin5_10 += 1;
                                }
                                else if (50 <= percent && percent < 60)
                                {
                                    UsageEntity.Bin6_10 += 1;
                                }
                                else if (60 <= percent && percent < 70)
                                {
                                    UsageEntity.Bin7_10 += 1;
                                }
                                else if (70 <= percent && percent < 80)
                                {
                                    UsageEntity.Bin8_10 += 1;
                                }
                                else if (80 <= percent && percent < 90)
                                {
                                    UsageEntity.Bin9_10 += 1;
                                }
                                else if (90 <= percent && percent <= 100)
                                {
                                    UsageEntity.Bin10_10 += 1;
                                }
                                else if (100 < percent)
                                {
                                    UsageEntity.Bin11_10 += 1;
                                }
                            }
                            catch
                            {
                                //To do NOTHING;
                            }
                        }
                    }
                    if (UsageEntity.NrSamples != 0)
                    {
                        // Total is a double, so the average keeps its fraction, e.g. 245 / 4 =
                        // 61.25.
                        UsageEntity.Average = UsageEntity.Total / UsageEntity.NrSamples;
                    }

                    // Sample standard deviation of the group's percents, measured against the
                    // average just stored.
                    UsageEntity.StdDev = GetUsageStandardDeviation(UsageEntity.Average, dataByTotalMByteList[i].ToList());

                    aggrDataList.Add(UsageEntity);
                }
            }
            return aggrDataList;
        }

        /// <summary>
        /// Returns the sample standard deviation with divisor n − 1, or 0 for fewer than two
        /// samples. For example, percents 40 and 60 with average 50 give (100 + 100) / 1 = 200, and
        /// the square root is about 14.14.
        /// </summary>
        private double GetUsageStandardDeviation(double average, List<MemoryEntity> rawList)
        {
            double total = 0.0;
            foreach (var rawEntity in rawList)
            {
                int percent = rawEntity.PercentCommitedBytesInUse;
                total += Math.Pow((percent - average), 2);
            }
            double stdDev = 0.0;
            if (rawList.Count > 1)
            {
                stdDev = Math.Sqrt(total / (rawList.Count - 1));
            }
            return stdDev;
        }

        /// <summary>
        /// Does nothing unless RecordToVI.IsEnable() is true and the list has rows. Each aggregate
        /// is sent as one record of 17 strings: the message version, the keyword name, then the
        /// same 15 values ExportFile writes. Each record covers the seven days from the week's
        /// begin date, in UTC.
        /// </summary>
        private void LoadAndSubmittOutputData(List<UsageAggrEntity> aggrDataList, DateTime fileDate)
        {
            bool res = VAIOKTToolkit.Utilities.RecordToVI.IsEnable();
            if (res && aggrDataList != null && aggrDataList.Count != 0)
            {
                //format:
                //VAIOKQuat_memUsage_1.1.0_memTotalMBytes_nrSamples_average_stdDev_bin1_10_bin2_10_bin3_10_bin4_10_bin5_10_bin6_10_bin7_10_bin8_10_bin9_10_bin10_10_bin11_10
                string kmsgVer = "1.1.0";
                string keywordName = "memoryUsage";
                foreach (var aggrData in aggrDataList)
                {
                    string[] outputDataArr = new string[] { kmsgVer, keywordName,aggrData.TotalMBytes.ToString(),aggrData.NrSamples.ToString(),
                        aggrData.Average.ToString(), aggrData.StdDev.ToString(),
                        aggrData.Bin1_10.ToString(), aggrData.Bin2_10.ToString(), aggrData.Bin3_10.ToString(), aggrData.Bin4_10.ToString(),
                        aggrData.Bin5_10.ToString(), aggrData.Bin6_10.ToString(), aggrData.Bin7_10.ToString(), aggrData.Bin8_10.ToString(), 
                        aggrData.Bin9_10.ToString(), aggrData.Bin10_10.ToString(), aggrData.Bin11_10.ToString() };
                    DateTime beginDate = fileDate;
                    //7days
                    DateTime endDate = fileDate.AddDays(7);

                    // GenerateKey is called again for each record.
                    VAIOKTToolkit.Utilities.RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, outputDataArr, beginDate, endDate, DateTimeKind.Utc);
                }
            }
        }

        /// <summary>
        /// Derives a 32-character lowercase hex key from machine identifiers. Name, UUID and
        /// IdentifyingNumber are read from a CommonFunc instance, uppercased, filtered by
        /// GetUpperString with a character-class pattern, joined, encoded as ASCII and hashed with
        /// MD5. Any exception, such as a null identifier reaching ToUpperInvariant, yields an empty
        /// string.
        /// </summary>
        private string GenerateKey()
        {
            string key = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                CommonFunc cf = new CommonFunc();
                string strCPUIdentifier = cf.Name;
                string strCPUSerialNumber = cf.IdentifyingNumber;
                string strUUID = cf.UUID;

                strCPUIdentifier = CommonFunc.GetUpperString(strCPUIdentifier.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                strCPUSerialNumber = CommonFunc.GetUpperString(strCPUSerialNumber.ToUpperInvariant(), @"[0-9|\-]");
                strUUID = CommonFunc.GetUpperString(strUUID.ToUpperInvariant(), @"[A-Z|0-9|\-]");

                byte[] input = new byte[1];
                // The join order is identifier, UUID, serial number, which differs from the read
                // order; changing it changes every key.
                sb.Append(strCPUIdentifier).Append(strUUID).Append(strCPUSerialNumber);
                input = Encoding.ASCII.GetBytes(sb.ToString());

                //Generating key
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, which the loop below writes as two lowercase hex digits
                // each, 32 characters in all.
                input = md5.ComputeHash(input);

                StringBuilder sb1 = new StringBuilder();

                for (int i = 0; i < input.Length; i++)
                {
                    sb1.AppendFormat("{0:x2}", input[i]);
                }

                key = sb1.ToString();

                md5.Clear();
                input = null;
            }
            catch
            {
                key = string.Empty;
            }
            return key;
        }
    }
}
