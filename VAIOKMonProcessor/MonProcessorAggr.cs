/*
 * Aggregates weekly per-name processor percentage samples into statistics for a plugin host.
 * AggregateData starts a background thread that fixes _utcToday to UTC midnight, sets the raw and
 * aggregate folders, and passes weekly raw file groups to AnalyzeWeekData, which parses them with
 * GetRawDataToList, summarizes them with AggregatingProcessorTime and GetStandardDeviation, then
 * writes them through ExportFile and LoadAndSubmittOutputData. A week's raw files are deleted only
 * after its aggregate file exists. Expired and oversized aggregate files are then pruned, and the
 * completion callback is published even if a step threw. The thread is registered with
 * PluginThreadWatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

namespace VAIOKMonProcessor
{
    /// <summary>
    /// The MonProcessorAggr class.
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MonProcessorAggr : IKTPlugin
    {
        /// <summary>
        /// The assemblyname.
        /// </summary>
        private const string ASSEMBLYNAME = "VAIOKMonProcessor";

        /// <summary>
        /// The applicationid.
        /// </summary>
        private const string APPLICATIONID = "VAIO Care K";

        /// <summary>
        /// The rawdata filename.
        /// </summary>
        private const string RAWDATA_FILENAME = "MonPsor*.dat";

        /// <summary>
        /// The aggrdata filename.
        /// </summary>
        private const string AGGRDATA_FILENAME = "MonPsorAggr*.dat";

        /// <summary>
        /// The file filter
        /// </summary>
        private const string FILE_FILTER = "MonPsorAggr";

        /// <summary>
        /// The complex aggrdata filename.
        /// </summary>
        private const string COMPLEX_AGGRDATA_FILENAME = "MonPsorAggr*.dat1";

        /// <summary>
        /// The maxsize of aggrfile
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760;

        /// <summary>
        /// The rawdata folder
        /// </summary>
        private string _rawDataFolder = string.Empty;

        /// <summary>
        /// The aggrdata folder
        /// </summary>
        private string _aggrDataFolder = string.Empty;

        /// <summary>
        /// The OS Current Time
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        #region IKTPlugin Members

        /// <summary>
        /// Whether the plugin support the parameter
        /// </summary>
        /// <param name="parameter">The ParameterEnum.</param>
        /// <param name="assebmlyName">The assebmly Name.</param>
        /// <returns>
        /// 	<c>true</c> if the module support parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            // Stays false for every parameter except HWMonitorProcessor, and assebmlyName is
            // written only on a match, so on a false result the caller's existing value is left as
            // it was.
            bool isModuleSupport = false;

            if (ParameterEnum.HWMonitorProcessor == parameter)
            {
                assebmlyName = ASSEMBLYNAME;
                isModuleSupport = true;
            }

            return isModuleSupport;
        }

        /// <summary>
        /// Aggregate the data
        /// </summary>
        /// <param name="callbackFunction">The callback function.</param>
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread aggrThread = null;

            // All aggregation work runs on this worker, so AggregateData returns at once; the host
            // learns that the work is finished only through the callback published in the finally
            // block.
            aggrThread = new Thread(
                () =>
                    {
                        try
                        {
                            DateTime offsetUtc = DateTime.UtcNow;
                            // Truncating to midnight gives every comparison in this run the same
                            // reference day, so a run at 14:30 UTC uses 00:00 of that UTC day.
                            // AnalyzeWeekData derives the current week's Sunday from this value,
                            // and the expiry cutoff below is six months before it.
                            this._utcToday = new DateTime(offsetUtc.Year, offsetUtc.Month, offsetUtc.Day, 0, 0, 0);
                            // _rawDataFolder feeds the weekly file scan and _aggrDataFolder the
                            // cleanup below; ExportFile resolves its output folder separately
                            // through CommonFunc.GetDataFolder using the same subpath.
                            this._rawDataFolder = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Sony Corporation\PELVOVAN Care\VTData");
                            this._aggrDataFolder = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Sony Corporation\PELVOVAN Care\KTData");

                            // Get one week rawdata
                            List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                            // The list is filled by reference with WeeklyFileInfo entries, each of
                            // which supplies the BeginAggrDateTime and FileNameList that
                            // AnalyzeWeekData reads.
                            CommonFunc.GetWeekFileList(this._rawDataFolder, MonProcessorAggr.RAWDATA_FILENAME, ref weeklyFileList);

                            // aggregate one week rawdata
                            this.AnalyzeWeekData(weeklyFileList);

                            // remove expired aggrDataFile
                            DateTime timeout = this._utcToday.AddMonths(-6);
                            // Cleanup runs after export, so a week written in this run also falls
                            // under the six-month and 10485760-byte (10 MiB) limits; both calls
                            // match the .dat1 aggregate pattern, not the raw .dat pattern.
                            CommonFunc.RemoveLocalFileExpire(this._aggrDataFolder, MonProcessorAggr.COMPLEX_AGGRDATA_FILENAME, timeout);

                            // remove oversized aggrDataFile
                            CommonFunc.RemoveLocalFileLarger(this._aggrDataFolder, MonProcessorAggr.COMPLEX_AGGRDATA_FILENAME, MonProcessorAggr.MAXSIZE_AGGRFILE);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Because this is in finally, it runs after success and also after any
                            // exception swallowed by the empty catch, so the host is notified
                            // whether or not aggregation failed.
                            CommonFunc.PublishExecutedCommand(MonProcessorAggr.ASSEMBLYNAME, callbackFunction);
                        }
                    });

            // A background thread does not keep the process alive when the foreground threads end.
            aggrThread.IsBackground = true;
            aggrThread.Name = "VAIOKMonProcessor aggr thread";
            aggrThread.Priority = ThreadPriority.Normal;
            aggrThread.Start();

            // The running thread is handed to PluginThreadWatcher under the assembly name, with a
            // 3600000 ms (one hour) timeout and WaitForTimeout set.
            PluginThreadEntity pluginThread = new PluginThreadEntity
                                                  {
                                                      AggrThread = aggrThread,
                                                      MillisecondsTimeout = 3600000,
                                                      WaitForTimeout = true
                                                  };

            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, pluginThread);
        }
        #endregion

        /// <summary>
        /// Analyzes the week data.
        /// </summary>
        /// <param name="weeklyFileList">The weekly file list.</param>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            // A null list is skipped without any work. Each week sits in its own try, so an
            // exception in one week is swallowed and the loop goes on to the next week.
            if (weeklyFileList != null)
            {
                // The comparison below is strict, so a week that begins exactly on this Sunday is
                // treated as the current week and is left for a later run.
                DateTime theWeekSunday = CommonFunc.GetTheWeekSunday(this._utcToday);
                // The dictionary is reused for every week and cleared at the start of each one,
                // while the entity list is replaced whenever a week has samples.
                Dictionary<string, List<int>> monProcessorRawList = new Dictionary<string, List<int>>();
                List<MonProcessorAggrEntity> monProcessorAggrEntityList = new List<MonProcessorAggrEntity>();
                for (int i = 0; i < weeklyFileList.Count; i++)
                {
                    try
                    {
                        DateTime dt = weeklyFileList[i].BeginAggrDateTime;

                        // skip the data of the current week
                        if (DateTime.Compare(dt, theWeekSunday) < 0)
                        {
                            //  get rawData
                            monProcessorRawList.Clear();
                            // A file that reads back empty is deleted at once because it adds
                            // nothing. A file whose read throws stays in place for now, and it is
                            // still deleted with the rest of the week if that week exports.
                            foreach (string filename in weeklyFileList[i].FileNameList)
                            {
                                try
                                {
                                    string fileContent = string.Empty;
                                    ReadVTRawData.ReadRawData(filename, ref fileContent);
                                    if (string.IsNullOrEmpty(fileContent))
                                    {
                                        CommonFunc.DeleteFile(filename);
                                        continue;
                                    }

                                    // Records are separated by CRLF, and GetRawDataToList treats
                                    // the first element as a header and skips it.
                                    string[] contentList = fileContent.Split(new[] { "\r\n" }, StringSplitOptions.None);
                                    this.GetRawDataToList(contentList, ref monProcessorRawList);
                                }
                                catch
                                {
                                }
                            }

                            // isExportFile stays false for a week with no parsed samples, so that
                            // week's raw files are kept, apart from the empty ones already deleted
                            // above.
                            bool isExportFile = false;
                            string filterTag;
                            if (monProcessorRawList.Count > 0)
                            {
                                // get aggrData
                                monProcessorAggrEntityList = this.AggregatingProcessorTime(monProcessorRawList);

                                // export aggrData to monPsorAggrYYYYMMDD.dat1
                                filterTag = MonProcessorAggr.FILE_FILTER + dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                // The output name is MonPsorAggr followed by the week's begin date
                                // as yyyyMMdd, and ExportFile adds the .dat1 extension.
                                isExportFile = this.ExportFile(monProcessorAggrEntityList, filterTag);
                                // Recording happens whether or not the export succeeded, and it
                                // happens before any raw files are deleted.
                                this.LoadAndSubmittOutputData(monProcessorAggrEntityList, dt);
                            }

                            // Delete source file
                            if (isExportFile)
                            {
                                // Raw files are removed only when the aggregate file exists on
                                // disk, so a failed write leaves the inputs in place.
                                foreach (string filename in weeklyFileList[i].FileNameList)
                                {
                                    CommonFunc.DeleteFile(filename);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gets the rawdata to list.
        /// </summary>
        /// <param name="fileContentList">The file content list.</param>
        /// <param name="rawDataList">The rawdata list.</param>
        private void GetRawDataToList(string[] fileContentList, ref Dictionary<string, List<int>> rawDataList)
        {
            // The index starts at 1, so the first line is never parsed. Each later line needs
            // exactly three tab-separated fields: field 1 is the name key and field 2 must parse
            // as an integer. For example, "x\tA\t37" adds 37 to the list for A, while lines with
            // any other field count or a non-integer value are dropped.
            if (fileContentList != null)
            {
                int stringCount = fileContentList.Length;
                for (int i = 1; i < stringCount; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        try
                        {
                            // Thread	%
                            string[] str = fileContentList[i].Split('\t');
                            if (3 == str.Length)
                            {
                                int value = 0;
                                bool isSuccess = CommonFunc.StringToInt(str[2], ref value);
                                if (!isSuccess)
                                {
                                    continue;
                                }

                                // Samples with the same name from every file of the week build up
                                // in one list, so each aggregate covers the whole week.
                                if (rawDataList.ContainsKey(str[1]))
                                {
                                    rawDataList[str[1]].Add(value);
                                }
                                else
                                {
                                    List<int> processorTime = new List<int>();
                                    processorTime.Add(value);
                                    rawDataList.Add(str[1], processorTime);
                                }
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
        /// Aggregating the processor.
        /// </summary>
        /// <param name="rawDataList">The rawdata list.</param>
        /// <returns>The aggregate list</returns>
        private List<MonProcessorAggrEntity> AggregatingProcessorTime(Dictionary<string, List<int>> rawDataList)
        {
            // Returns null for empty input; AnalyzeWeekData calls this only when the dictionary is
            // non-empty.
            if (rawDataList == null || 0 == rawDataList.Count)
            {
                return null;
            }

            List<MonProcessorAggrEntity> monProcessorAggrList = new List<MonProcessorAggrEntity>();
            Dictionary<string, List<int>>.KeyCollection keyEnu = rawDataList.Keys;
            // One entity is produced per distinct name. Each list is created holding one sample,
            // so NrSamples is at least 1 and the average division below always has a non-zero
            // divisor.
            foreach (string key in keyEnu)
            {
                MonProcessorAggrEntity monPsor = new MonProcessorAggrEntity();
                List<int> processorList = rawDataList[key];
                monPsor.NrSamples = processorList.Count;
                double totalNum = 0.00;
                for (int i = 0; i < monPsor.NrSamples; i++)
                {
                    totalNum += processorList[i];
                    // Bins are 10 wide: bin 1 also takes negative values and bin 10 takes
                    // everything from 90 upward, including values above 100. For example, the
                    // samples 5, 15 and 95 give Bin1_10=1, Bin2_10=1 and Bin10_10=1.
                    if (processorList[i] < 10)
                    {
                        monPsor.Bin1_10++;
                    }
                    else if (10 <= processorList[i] && processorList[i] < 20)
                    {
                        monPsor.Bin2_10++;
                    }
                    else if (20 <= processorList[i] && processorList[i] < 30)
                    {
                        monPsor.Bin3_10++;
                    }
                    else if (30 <= processorList[i] && processorList[i] < 40)
                    {
                        monPsor.Bin4_10++;
                    }
                    else if (40 <= processorList[i] && processorList[i] < 50)
                    {
                        monPsor.Bin5_10++;
                    }
                    else if (50 <= processorList[i] && processorList[i] < 60)
                    {
                        monPsor.Bin6_10++;
                    }
                    else if (60 <= processorList[i] && processorList[i] < 70)
                    {
                        monPsor.Bin7_10++;
                    }
                    else if (70 <= processorList[i] && processorList[i] < 80)
                    {
                        monPsor.Bin8_10++;
                    }
                    else if (80 <= processorList[i] && processorList[i] < 90)
                    {
                        monPsor.Bin9_10++;
                    }
                    else if (90 <= processorList[i])
                    {
                        monPsor.Bin10_10++;
                    }
                }

                // For 5, 15 and 95 the sum is 115, so the average is 115/3 ≈ 38.33. The sum is
                // kept as a double, so adding many samples cannot overflow an int.
                monPsor.Average = totalNum / monPsor.NrSamples;
                monPsor.StdDev = this.GetStandardDeviation(monPsor.Average, processorList);
                monPsor.Name = key;
                monProcessorAggrList.Add(monPsor);
            }

            return monProcessorAggrList;
        }

        /// <summary>
        /// Gets the standard deviation.
        /// </summary>
        /// <param name="average">The average.</param>
        /// <param name="rpmList">The rpm list.</param>
        /// <returns>The standard deviation</returns>
        private double GetStandardDeviation(double average, List<int> rpmList)
        {
            // Computes the sample standard deviation by dividing by n-1, and returns 0 for a
            // single sample instead of dividing by zero. For 5, 15 and 95 with mean 38.33, the
            // squared deviations are about 1111.1, 544.4 and 3211.1, which total 4866.7; dividing
            // by 2 gives 2433.3, and its square root is about 49.33.
            double total = 0.00;
            foreach (int item in rpmList)
            {
                double temp = item;
                total += Math.Pow(temp - average, 2);
            }

            double stdDev = 0.00;
            if (rpmList.Count > 1)
            {
                stdDev = Math.Sqrt(total / (rpmList.Count - 1));
            }

            return stdDev;
        }

        /// <summary>
        /// Exports the file.
        /// </summary>
        /// <param name="aggrDataList">The aggregate data list.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>True if the file is exported; otherwise false.</returns>
        private bool ExportFile(List<MonProcessorAggrEntity> aggrDataList, string filename)
        {
            // The output is a header row followed by one tab-separated row per entity, each row
            // starting with CRLF, and there is no trailing newline. Numbers are written with
            // parameterless ToString, so they follow the current culture's formatting.
            bool isGenerated = false;

            if (aggrDataList != null && !string.IsNullOrEmpty(filename))
            {
                StringBuilder plainData = new StringBuilder();
                plainData.Append("name").Append("\t");
                plainData.Append("nrSamples").Append("\t");
                plainData.Append("average").Append("\t");
                plainData.Append("stdDev").Append("\t");
                plainData.Append("bin1_10").Append("\t");
                plainData.Append("bin2_10").Append("\t");
                plainData.Append("bin3_10").Append("\t");
                plainData.Append("bin4_10").Append("\t");
                plainData.Append("bin5_10").Append("\t");
                plainData.Append("bin6_10").Append("\t");
                plainData.Append("bin7_10").Append("\t");
                plainData.Append("bin8_10").Append("\t");
                plainData.Append("bin9_10").Append("\t");
                plainData.Append("bin10_10");
                foreach (MonProcessorAggrEntity monProcessorAggrItem in aggrDataList)
                {
                    plainData.Append("\r\n");
                    plainData.Append(monProcessorAggrItem.Name.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.NrSamples.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Average.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.StdDev.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin1_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin2_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin3_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin4_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin5_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin6_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin7_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin8_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin9_10.ToString()).Append("\t");
                    plainData.Append(monProcessorAggrItem.Bin10_10.ToString());
                }

                // Any existing file for the same week is deleted first, so a rerun replaces the
                // file instead of adding to it. Success is judged only by whether the file exists
                // afterwards, not by its content.
                string aggrFolder = CommonFunc.GetDataFolder("Sony Corporation\\PELVOVAN Care", "KTData");
                string aggrFilename = Path.Combine(aggrFolder, filename + ".dat1");
                if (File.Exists(aggrFilename))
                {
                    CommonFunc.DeleteFile(aggrFilename);
                }

                CommonFunc.GeneratePlainTextFile(aggrFilename, plainData.ToString());
                if (File.Exists(aggrFilename))
                {
                    isGenerated = true;
                }
            }

            return isGenerated;
        }

        /// <summary>
        /// Loads the and submitt output data.
        /// </summary>
        /// <param name="aggrDataList">The aggr data list.</param>
        /// <param name="fileDate">The file date.</param>
        private void LoadAndSubmittOutputData(List<MonProcessorAggrEntity> aggrDataList, DateTime fileDate)
        {
            // Nothing is recorded unless RecordToVI reports that recording is enabled. Each entity
            // becomes one record: fixed version and name columns, then the same values ExportFile
            // writes, covering fileDate to seven days after it.
            bool isVIEnable = RecordToVI.IsEnable();
            if (isVIEnable)
            {
                string dataVersion = "1.1.0";
                string name = "monitorProcessor";
                DateTime dtEnd = fileDate.AddDays(7);

                DateTimeKind outputDateTimeKind = DateTimeKind.Utc;
                foreach (MonProcessorAggrEntity monPsorAggrItem in aggrDataList)
                {
                    string[] columns =
                        {
                            dataVersion, name, monPsorAggrItem.Name.ToString(), monPsorAggrItem.NrSamples.ToString(),
                            monPsorAggrItem.Average.ToString(), monPsorAggrItem.StdDev.ToString(),
                            monPsorAggrItem.Bin1_10.ToString(), monPsorAggrItem.Bin2_10.ToString(),
                            monPsorAggrItem.Bin3_10.ToString(),
                            monPsorAggrItem.Bin4_10.ToString(), monPsorAggrItem.Bin5_10.ToString(),
                            monPsorAggrItem.Bin6_10.ToString(),
                            monPsorAggrItem.Bin7_10.ToString(), monPsorAggrItem.Bin8_10.ToString(),
                            monPsorAggrItem.Bin9_10.ToString(),
                            monPsorAggrItem.Bin10_10.ToString()
                        };

                    // GenerateKey runs once per record and recomputes the hash every time; if it
                    // fails it returns an empty string, and that empty key is still passed on.
                    RecordToVI.RecordDataToVI(
                        this.GenerateKey(),
                        MonProcessorAggr.APPLICATIONID,
                        columns,
                        fileDate,
                        dtEnd,
                        outputDateTimeKind);
                }
            }
        }

        /// <summary>
        /// Generates the VI key
        /// </summary>
        /// <returns>the FACS serialNumber string</returns>
        private string GenerateKey()
        {
            // The key is the lowercase hex MD5 of name, uuid and serial number joined in that
            // order, after each is upper-cased and filtered through GetUpperString, which gives 32
            // characters. Any exception, such as a null property, makes the method return an empty
            // string.
            string guidStr = string.Empty;

            try
            {
                StringBuilder cpuName = new StringBuilder();
                CommonFunc common = new CommonFunc();
                string name = common.Name;
                string serialNumber = common.IdentifyingNumber;
                string uuid = common.UUID;

                // Remove illegal characters
                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                // The serial number is filtered with a pattern that has no A-Z range, unlike the
                // patterns used for the name and the uuid.
                serialNumber = CommonFunc.GetUpperString(serialNumber.ToUpperInvariant(), @"[0-9|\-]");
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                // This one-byte array is replaced before it is ever used.
                byte[] textBytes = new byte[] { 0 };
                cpuName.Append(name).Append(uuid).Append(serialNumber);

                // ASCII encoding replaces any character outside the ASCII range with '?' before
                // hashing.
                textBytes = ASCIIEncoding.ASCII.GetBytes(cpuName.ToString());
                MD5CryptoServiceProvider md5STR2 = new MD5CryptoServiceProvider();
                textBytes = md5STR2.ComputeHash(textBytes);
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < textBytes.Length; i++)
                {
                    // The x2 format writes each of the 16 hash bytes as two lowercase hex digits,
                    // so byte 10 becomes 0a.
                    result.AppendFormat("{0:x2}", textBytes[i]);
                }

                guidStr = result.ToString();

                // Clear releases the provider's resources; an exception in any earlier step skips
                // this call.
                md5STR2.Clear();
                textBytes = null;
            }
            catch
            {
                guidStr = string.Empty;
            }

            return guidStr;
        }
    }
}
