/*
 * Exports a shared plugin that turns stored disk temperature samples into weekly statistics and
 * reports them through RecordToVI, together with SMART and drive-space records. AggregateData does
 * all of this on one background thread. It resets _utcToday and the folder fields, groups raw
 * files by week, aggregates each week that began before the current week's Sunday, prunes old and
 * oversized aggregate files, then calls SubmitSmartAndState. For each week, raw lines are parsed
 * into integers, binned and summarized, written to a .dat1 file and submitted. Raw files are
 * deleted only after the export succeeds, and every record carries the key from GenerateKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel.Composition;
using System.Threading;
using System.Management;
using System.Security.Cryptography;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;
using GalsaTec;


namespace GalsaTec
{
    /// <summary>
    /// With the shared creation policy MEF hands out a single instance, so every AggregateData call
    /// works on the same fields below.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IKTPlugin))]
    public class DiskTemp : IKTPlugin
    {
        #region Constant
        public const string ASSEMBLYNAME = "VAIOKDISKTEMP";
        private const string RAWDATA_FILENAME = "DTemp*.dat";
        private const string COMPLEX_AGGRDATA_FILENAME = "DTempAggr*.dat1";
        private const string APPLICATIONID = "PELVOVAN Care K";
        private const string FILE_FILTER = "DTempAggr";
        /// <summary>
        /// Byte limit passed to CommonFunc.RemoveLocalFileLarger for files matching
        /// COMPLEX_AGGRDATA_FILENAME.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760; // 10MB
        #endregion

        #region Variable
        /// <summary>
        /// Both folder fields stay empty until AggregateData's thread assigns them at the start of
        /// a run.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Replaced with today's UTC midnight at the start of each run, before this class reads it
        /// anywhere.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;
        #endregion

        #region IKTPlugin Member

        /// <summary>
        /// Claims only IS_DISK_TEMP; for any other parameter it returns false and leaves
        /// assebmlyName untouched.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;
            if (parameter == ParameterEnum.IS_DISK_TEMP)
            {
                assebmlyName = DiskTemp.ASSEMBLYNAME;
                isSupport = true;
            }

            return isSupport;
        }

        /// <summary>
        /// Returns at once; the work runs on a background thread, and the callback fires through
        /// PublishExecutedCommand when that thread ends, whether or not the steps succeeded.
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            // process the data by thread
            Thread thrAggreData = null;
            thrAggreData = new Thread(delegate()
            {
                try
                {
                    try
                    {
                        DateTime utcNow = DateTime.UtcNow;
                        // Truncating to midnight makes the week and expiry comparisons work on
                        // whole UTC days.
                        _utcToday = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0);
                        _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
                        _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");

                        List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                        // Files matching RAWDATA_FILENAME in _rawDataFolder are grouped by week
                        // into weeklyFileList, which AnalyzeWeekData then consumes.
                        CommonFunc.GetWeekFileList(this._rawDataFolder, DiskTemp.RAWDATA_FILENAME, ref weeklyFileList);
                        // Aggregation runs before pruning, so files exported in this run are also
                        // subject to the age and size checks that follow.
                        AnalyzeWeekData(weeklyFileList);

                        // remove files which are 6 months earlier
                        DateTime removeDate = this._utcToday.AddMonths(-6);
                        CommonFunc.RemoveLocalFileExpire(this._aggrDataFolder, DiskTemp.COMPLEX_AGGRDATA_FILENAME, removeDate);

                        // remove overhead files
                        CommonFunc.RemoveLocalFileLarger(this._aggrDataFolder, DiskTemp.COMPLEX_AGGRDATA_FILENAME, DiskTemp.MAXSIZE_AGGRFILE);

                        // check smart and drive name
                        SubmitSmartAndState();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // This sits in finally, so the host receives the completion notice even after
                    // an exception.
                    CommonFunc.PublishExecutedCommand(DiskTemp.ASSEMBLYNAME, callbackFunction);
                }
            });

            // A background thread does not keep the process alive when the foreground threads end.
            thrAggreData.IsBackground = true;
            thrAggreData.Name = "VAIOKTDiskTemperature aggr thread";
            thrAggreData.Priority = ThreadPriority.Normal;
            thrAggreData.Start();

            // set plugin thread info for watcher thread
            PluginThreadEntity ptEnt = new PluginThreadEntity()
            {
                AggrThread = thrAggreData,
                MillisecondsTimeout = 3600000, // 1 hour
                WaitForTimeout = true
            };

            // Registers the thread under the plugin's assembly name with a 3,600,000 ms limit, so
            // PluginThreadWatcher can track it.
            PluginThreadWatcher.SetPluginThreadDic(DiskTemp.ASSEMBLYNAME, ptEnt);
        }

        #endregion

        #region Aggregate Function

        /// <summary>
        /// Handles each week whose BeginAggrDateTime is earlier than the Sunday returned for
        /// _utcToday; later weeks are left for a future run. An error in one week is swallowed, so
        /// the remaining weeks still run.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                DateTime weekOfSunday = CommonFunc.GetTheWeekSunday(_utcToday);
                List<int> rawDataList = new List<int>();
                TempAggrEntity aggrData = new TempAggrEntity();
                string aggrFileName;
                for (int i = 0; i < weeklyFileList.Count; i++)
                {
                    try
                    {
                        DateTime beginAggrDateTime = weeklyFileList[i].BeginAggrDateTime;
                        if (DateTime.Compare(beginAggrDateTime, weekOfSunday) < 0)
                        {
                            // Week data
                            rawDataList.Clear();
                            string content;
                            string[] sperator;
                            // Every file of a week feeds one rawDataList, so the week yields a
                            // single aggregate.
                            foreach (string fileName in weeklyFileList[i].FileNameList)
                            {
                                try
                                {
                                    content = string.Empty;
                                    ReadVTRawData.ReadRawData(fileName, ref content);
                                    // A file that reads back empty is deleted at once, whether or
                                    // not its week is later exported.
                                    if (string.IsNullOrEmpty(content))
                                    {
                                        CommonFunc.DeleteFile(fileName);
                                        continue;
                                    }

                                    // get disk temperature data to list
                                    sperator = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    // Lines must be separated by CRLF, and GetRawDataToList never
                                    // reads the first line as data.
                                    GetRawDataToList(sperator, ref rawDataList);
                                }
                                catch
                                {
                                }
                            }

                            // aggregating data
                            bool isExport = false;
                            // A week with no parsable samples writes and submits nothing, and
                            // isExport stays false, so its raw files are kept.
                            if (rawDataList.Count > 0)
                            {
                                aggrData = AggregatinDskTempData(rawDataList);
                                if (aggrData != null)
                                {
                                    // export data to dat1
                                    aggrFileName = FILE_FILTER + beginAggrDateTime.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                    // Submission below does not depend on this result; if the
                                    // export fails, the raw files remain and the week is
                                    // aggregated and submitted again on a later run.
                                    isExport = ExportFile(aggrData, aggrFileName);

                                    // load data and submit to VI
                                    LoadAndSubmittOutputData(aggrData, beginAggrDateTime);
                                }
                            }

                            // delete weekly files
                            if (isExport)
                            {
                                // Raw files are removed only after the aggregate file exists, so a
                                // failed write leaves the samples in place.
                                foreach (string fileName in weeklyFileList[i].FileNameList)
                                {
                                    CommonFunc.DeleteFile(fileName);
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
        /// Aggregate disk temperature data
        /// </summary>
        /// <param name="rawDataList"></param>
        /// <returns></returns>
        private TempAggrEntity AggregatinDskTempData(List<int> rawDataList)
        {
            // Null or empty input yields null, which AnalyzeWeekData treats as nothing to export.
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            TempAggrEntity ret = new TempAggrEntity();
            // NrSamples counts only values of zero or more, while Total and the bins take every
            // value, and negative values land in Bin8.
            ret.NrSamples = rawDataList.Where(item => item >= 0).ToList().Count;

            // Count data to bins
            for (int i = 0; i < rawDataList.Count; i++)
            {
                ret.Total += rawDataList[i]; // self defined field

                // Bins are 8 wide, each named by its exclusive upper bound: 30 goes to Bin32
                // because 24 <= 30 < 32, and 45 goes to Bin48.
                if (rawDataList[i] < 8)
                {
                    ret.Bin8 += 1;
                }
                else if (8 <= rawDataList[i] && rawDataList[i] < 16)
                {
                    ret.Bin16 += 1;
                }
                else if (16 <= rawDataList[i] && rawDataList[i] < 24)
                {
                    ret.Bin24 += 1;
                }
                else if (24 <= rawDataList[i] && rawDataList[i] < 32)
                {
                    ret.Bin32 += 1;
                }
                else if (32 <= rawDataList[i] && rawDataList[i] < 40)
                {
                    ret.Bin40 += 1;
                }

                else if (40 <= rawDataList[i] && rawDataList[i] < 48)
                {
                    ret.Bin48 += 1;
                }
                else if (48 <= rawDataList[i] && rawDataList[i] < 56)
                {
                    ret.Bin56 += 1;
                }
                else if (56 <= rawDataList[i] && rawDataList[i] < 64)
                {
                    ret.Bin64 += 1;
                }
                else if (64 <= rawDataList[i] && rawDataList[i] < 72)
                {
                    ret.Bin72 += 1;
                }
                else if (72 <= rawDataList[i] && rawDataList[i] < 80)
                {
                    ret.Bin80 += 1;
                }

                else if (80 <= rawDataList[i] && rawDataList[i] < 88)
                {
                    ret.Bin88 += 1;
                }
                else if (88 <= rawDataList[i])
                {
                    // Everything from 88 up, with no upper limit, is counted here.
                    ret.Bin100 += 1;
                }
            }

            if (ret.NrSamples != 0)
            {
                // For samples 30, 42 and 45, Total 117 over NrSamples 3 gives Average 39; when
                // NrSamples is 0, Average stays 0.
                ret.Average = ret.Total / (double)ret.NrSamples;
            }

            //calculate stdDev
            ret.StdDev = GetStandardDeviation(ret.Average, rawDataList);

            return ret;
        }

        /// <summary>
        /// Get disk temperature data to list
        /// </summary>
        /// <param name="fileContentList"></param>
        /// <param name="rawDataList"></param>
        private void GetRawDataToList(string[] fileContentList, ref List<int> rawDataList)
        {
            if (fileContentList != null)
            {
                int length = fileContentList.Length;
                // Starting at 1 means the first line is never read as data.
                for (int i = 1; i < length; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        string[] fileItems = fileContentList[i].Split('\t');
                        // A line is used only when it splits into exactly two tab-separated
                        // fields: "a\t41" adds 41, while "41" or "a\t41\tb" is ignored.
                        if (fileItems.Length == 2)
                        {
                            int temperature = 0;
                            // Values that CommonFunc.StringToInt rejects are dropped; the list is
                            // only appended to, so the caller clears it for each week.
                            bool isTempCappable = CommonFunc.StringToInt(fileItems[1], ref temperature);
                            if (isTempCappable)
                            {
                                rawDataList.Add(temperature);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write file to path
        /// </summary>
        /// <param name="aggrData"></param>
        /// <param name="filename"></param>
        private bool ExportFile(TempAggrEntity aggrData, string filename)
        {
            // Returns true only if the output file exists after writing; null data or an empty
            // name returns false without touching the disk.
            bool ret = false;
            if (aggrData != null && !string.IsNullOrEmpty(filename))
            {
                StringBuilder sbData = new StringBuilder();
                // Writes a header row and one data row, both holding the 15 columns in the same
                // order as the submitted record.
                sbData.Append("nrSamples\taverage\tstdDev\tbin8\tbin16\tbin24\tbin32\tbin40\tbin48\tbin56\tbin64\tbin72\tbin80\tbin88\tbin100");
                sbData.Append("\r\n");
                sbData.Append(aggrData.NrSamples.ToString()).Append("\t");
                // ToString uses the current culture, so Average and StdDev may be written with a
                // comma as the decimal separator.
                sbData.Append(aggrData.Average.ToString()).Append("\t");
                sbData.Append(aggrData.StdDev.ToString()).Append("\t");
                sbData.Append(aggrData.Bin8.ToString()).Append("\t");
                sbData.Append(aggrData.Bin16.ToString()).Append("\t");
                sbData.Append(aggrData.Bin24.ToString()).Append("\t");
                sbData.Append(aggrData.Bin32.ToString()).Append("\t");
                sbData.Append(aggrData.Bin40.ToString()).Append("\t");
                sbData.Append(aggrData.Bin48.ToString()).Append("\t");
                sbData.Append(aggrData.Bin56.ToString()).Append("\t");
                sbData.Append(aggrData.Bin64.ToString()).Append("\t");
                sbData.Append(aggrData.Bin72.ToString()).Append("\t");
                sbData.Append(aggrData.Bin80.ToString()).Append("\t");
                sbData.Append(aggrData.Bin88.ToString()).Append("\t");
                sbData.Append(aggrData.Bin100.ToString());

                // The target folder comes from CommonFunc.GetDataFolder rather than from
                // _aggrDataFolder, which the pruning in AggregateData uses.
                string dataFolder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");
                string outputFilename = Path.Combine(dataFolder, filename + ".dat1");
                // The old file is removed first so that the existence check below reflects this
                // write only.
                if (File.Exists(outputFilename))
                {
                    CommonFunc.DeleteFile(outputFilename);
                }

                CommonFunc.GeneratePlainTextFile(outputFilename, sbData.ToString());
                if (File.Exists(outputFilename))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Get Standard Deviation
        /// </summary>
        /// <param name="rpmList"></param>
        /// <returns></returns>
        private double GetStandardDeviation(double average, List<int> rpmList)
        {
            // Computes the sample standard deviation with an n - 1 divisor over every value in the
            // list, around the given average. For 30, 42 and 45 with average 39, the squared
            // deviations 81, 9 and 36 sum to 126, and sqrt(126 / 2) is about 7.94.
            double sum = 0;
            foreach (int temp in rpmList)
            {
                sum += Math.Pow(temp - average, 2);
            }

            double ret = 0;
            // One or zero values give 0 instead of dividing by zero.
            if (rpmList.Count > 1)
            {
                ret = Math.Sqrt(sum / (rpmList.Count - 1));
            }

            return ret;
        }

        #endregion

        #region Submit To VI
        /// <summary>
        /// Does nothing unless RecordToVI.IsEnable() returns true; otherwise it sends the format
        /// and ID strings followed by the 15 statistics in ExportFile's column order.
        /// </summary>
        private void LoadAndSubmittOutputData(TempAggrEntity aggrData, DateTime fileDate)
        {
            bool isEnable = RecordToVI.IsEnable();
            if (isEnable)
            {
                string sDataFormat = "1.1.0";
                string sDataId = "diskTemperature";

                string[] itemList = new string[] 
                { 
                  sDataFormat, 
                  sDataId, 
                  aggrData.NrSamples.ToString(),
                  aggrData.Average.ToString(),
                  aggrData.StdDev.ToString(),
                  aggrData.Bin8.ToString(),
                  aggrData.Bin16.ToString(),
                  aggrData.Bin24.ToString(),
                  aggrData.Bin32.ToString(),
                  aggrData.Bin40.ToString(),
                  aggrData.Bin48.ToString(),
                  aggrData.Bin56.ToString(),
                  aggrData.Bin64.ToString(),
                  aggrData.Bin72.ToString(),
                  aggrData.Bin80.ToString(),
                  aggrData.Bin88.ToString(),
                  aggrData.Bin100.ToString()
                };

                // The record spans seven days from the week's start, stamped as UTC.
                DateTime eDateTime = fileDate.AddDays(7);
                DateTimeKind datetimeKind = DateTimeKind.Utc;
                RecordToVI.RecordDataToVI(GenerateKey(), DiskTemp.APPLICATIONID, itemList, fileDate, eDateTime, datetimeKind);

            }
        } 

        /// <summary>
        /// Check smart and DriveName
        /// </summary>
        private void SubmitSmartAndState()
        {
            // Sends one record per SMART attribute, one failure-prediction record when one is
            // available, and one record per fixed drive, all carrying the same model and hashed
            // serial.
            List<SmartEntity> smartList = new List<SmartEntity>();
            DiskSmart diskSmart = new DiskSmart();
            smartList = diskSmart.GetDiskSmartInfo();
            // An exception from either DiskSmart call is not caught here and ends this method
            // before anything is sent.
            SmartEntity faluireItem = diskSmart.GetDiskFailureInfo();

            string sDataFormat = "1.1.0";
            string sDataId = "diskSmart";
            // Only one timestamp is taken, so every record in this run has the same start and end
            // time.
            DateTime dateTime = DateTime.UtcNow;
            DateTimeKind datetimeKind = DateTimeKind.Utc;
            string model = string.Empty;
            string serialNumber = string.Empty;
            // Model and serial come from physical drive 0 only and stay empty if it is not found;
            // they are still attached to every record, including the per-drive state records.
            Utilites.GetDirveName(ref model, ref serialNumber);

            if (smartList.Count != 0)
            {
                List<string> itemList = new List<string>();
                foreach (SmartEntity item in smartList)
                {
                    try
                    {
                        // Every SMART record has eight fields: format, "diskSmart", model, serial,
                        // attribute ID, Value, VS1 and VS7.
                        itemList.Add(sDataFormat);
                        itemList.Add(sDataId);
                        itemList.Add(model);
                        itemList.Add(serialNumber);
                        itemList.Add(item.Id);
                        itemList.Add(item.Value.ToString());
                        itemList.Add(item.VS1.ToString());
                        itemList.Add(item.VS7.ToString());
                        RecordToVI.RecordDataToVI(GenerateKey(), DiskTemp.APPLICATIONID, itemList.Cast<string>().ToArray<string>(), dateTime, dateTime, datetimeKind);
                        // The list is reused, so clearing it after each send keeps fields from
                        // piling up across records.
                        itemList.Clear();
                    }
                    catch
                    {

                    }
                }
            }

            // failure info
            if (faluireItem != null)
            {
                // Uses the same eight-field layout, so the failure flag reads like one more
                // attribute with ID "pf".
                string[] itemList = new string[] 
                { 
                  sDataFormat, 
                  sDataId, 
                  model,
                  serialNumber,
                  faluireItem.Id,
                  faluireItem.Value.ToString(),
                  faluireItem.VS1.ToString(),
                  faluireItem.VS7.ToString()
                };
                RecordToVI.RecordDataToVI(GenerateKey(), DiskTemp.APPLICATIONID, itemList, dateTime, dateTime, datetimeKind);
            }

            DiskState diskState = new DiskState();
            List<StateEntity> stateList = diskState.GetDiskState();
            if (stateList.Count != 0)
            {
                // The ID changes only after the SMART and failure records are sent; state records
                // have seven fields, ending with the drive letter and the total and free
                // megabytes.
                sDataId = "diskState";
                List<string> itemList = new List<string>();
                foreach (StateEntity item in stateList)
                {
                    try
                    {
                        itemList.Add(sDataFormat);
                        itemList.Add(sDataId);
                        itemList.Add(model);
                        itemList.Add(serialNumber);
                        itemList.Add(item.LogicalDrive);
                        itemList.Add(item.TotalMByes.ToString());
                        itemList.Add(item.FreeMBytes.ToString());

                        RecordToVI.RecordDataToVI(GenerateKey(), DiskTemp.APPLICATIONID, itemList.Cast<string>().ToArray<string>(), dateTime, dateTime, datetimeKind);
                        itemList.Clear();
                    }
                    catch
                    {

                    }
                }
            }    
        }

        /// <summary>
        /// Generate GUID
        /// </summary>
        /// <returns></returns>
        private string GenerateKey()
        {
            // Builds a 32-character lowercase hex MD5 digest of the computer name, UUID and
            // identifying number concatenated in that order, so the same inputs always give the
            // same key. Any failure returns an empty string, which callers still send as the key.
            string macGuid = string.Empty;
            try
            {
                StringBuilder sbTemp = new StringBuilder();
                CommonFunc tempCom = new CommonFunc();

                // get computer name
                string sName = tempCom.Name;
                // identifying number
                string sIdentifyingNumber = tempCom.IdentifyingNumber;
                // get UUID
                string sUUID = tempCom.UUID;

                // Each value is upper-cased and passed through CommonFunc.GetUpperString with a
                // character-class pattern; the identifying number gets a pattern without A-Z,
                // unlike the name and UUID.
                sName = CommonFunc.GetUpperString(sName.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                sIdentifyingNumber = CommonFunc.GetUpperString(sIdentifyingNumber.ToUpperInvariant(), @"[0-9|\-]");
                sUUID = CommonFunc.GetUpperString(sUUID.ToUpperInvariant(), @"[A-Z|0-9|\-]");

                byte[] bHashData = new byte[1];
                sbTemp.Append(sName).Append(sUUID).Append(sIdentifyingNumber);

                // MD5 
                bHashData = Encoding.ASCII.GetBytes(sbTemp.ToString());
                MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
                bHashData = md5CSP.ComputeHash(bHashData);

                // put into string
                StringBuilder sbRet = new StringBuilder();
                for (int i = 0; i < bHashData.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte digest yields 32
                    // characters.
                    sbRet.AppendFormat("{0:x2}", bHashData[i]);
                }

                macGuid = sbRet.ToString();
                md5CSP.Clear();
                bHashData = null;
            }
            catch
            {
                macGuid = string.Empty;
            }

            return macGuid;
        }

        #endregion

    }
}
