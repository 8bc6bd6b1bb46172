/*
 * Turns per-device network byte counts from weekly raw data files into per-week totals, which are
 * written to aggregate files and submitted through RecordToVI. AggregateData starts a background
 * thread that sets the shared _utcToday and folder fields, lists the raw files grouped by week,
 * and calls AnalyzeWeekData. For each finished week, AnalyzeWeekData reads records with
 * GetRawDataToList, sums them in AggregatingNetwork, writes them with ExportFile and submits them
 * with LoadAndSubmittOutputData. A week's raw files are deleted only after its export file exists.
 * Old and oversized aggregate files are then pruned, and the callback is published in the finally
 * block whether or not anything failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Globalization;

using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

namespace VAIOKMonNetwork
{
    /// <summary>
    /// Holds one device's summed send and receive byte counts for a week; it is produced by
    /// AggregatingNetwork and read by ExportFile and LoadAndSubmittOutputData.
    /// </summary>
    internal class NetworkAggrEntity
    {
        public string DeviceName { get; set; }
        public string GlobalName { get; set; }
        public string NetworkDeviceType { get; set; }
        public long TotalSendBytes { get; set; }
        public long TotalReceiveBytes { get; set; }
        public NetworkAggrEntity() { DeviceName = string.Empty; GlobalName = string.Empty; NetworkDeviceType = string.Empty; TotalReceiveBytes = 0; TotalSendBytes = 0; }
    }

    /// <summary>
    /// One parsed raw record; GetRawDataToList fills it from a six-field tab-separated line.
    /// </summary>
    public class NetworkEntity
    {
        public string DeviceName { get; set; }
        public string GlobalName { get; set; }
        public string NetworkDeviceType { get; set; }
        public long SendBytes { get; set; }
        public long ReceiveBytes { get; set; }
        public NetworkEntity() { DeviceName = string.Empty; GlobalName = string.Empty; NetworkDeviceType = string.Empty; ReceiveBytes = 0; SendBytes = 0; }
    }

    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MonNetwork : IKTPlugin
    {
        public const string ASSEMBLYNAME = "VAIOKMEMNet";
        private const string RAWDATA_FILENAME = "MonNet*.dat";
        private const string AGGRDATA_FILENAME = "MonNetAggr*.dat";
        /// <summary>
        /// ExportFile writes aggregate files with the .dat1 extension, so this is the pattern used
        /// when pruning old and oversized aggregates.
        /// </summary>
        private const string COMPLEX_AGGRDATA_FILENAME = "MonNetAggr*.dat1";

        private const string APPLICATIONID = "VAIO Care K";
        private const string FILE_FILTER = "MonNetAggr";

        /// <summary>
        /// 10485760 bytes is 10 MiB (10 × 1024 × 1024), the size limit passed to
        /// RemoveLocalFileLarger.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760;

        #region IKTPlugin methods

        /// <summary>
        /// Only ParameterEnum.NETWORK is claimed; for any other value assebmlyName is left
        /// untouched and false is returned.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool bReturn = false;

            if (parameter == ParameterEnum.NETWORK)
            {
                assebmlyName = ASSEMBLYNAME;
                bReturn = true;
            }

            return bReturn;
        }

        // Uploading process 
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread thread = null;
            thread = new Thread(new ThreadStart(delegate
            {
                try
                {
                    // Get datetime
                    DateTime utcNow = DateTime.UtcNow;
                    // Time of day is cut off so that the week boundary and the six-month expiry
                    // are both computed from midnight UTC.
                    _utcToday = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0);

                    // Set file storage
                    _rawDataFolder = Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        "Sony Corporation\\PELVOVAN Care\\VTData");

                    _aggrDataFolder = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData),
                        "Sony Corporation\\PELVOVAN Care\\KTData");

                    // Get raw data files, analyze this week data firstly
                    List<WeeklyFileInfo> weeklyFileInfoList = new List<WeeklyFileInfo>();
                    CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weeklyFileInfoList);
                    // Aggregation runs before pruning, so aggregate files written in this run are
                    // already on disk when the expiry and size checks run.
                    AnalyzeWeekData(weeklyFileInfoList);

                    // Remove expire aggregated files
                    DateTime expiredDate = _utcToday.AddMonths(-6);
                    // The cutoff is six months before today's UTC midnight.
                    CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, expiredDate);

                    // Remove extra large files
                    CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);
                }
                catch
                {
                    // Do nothing
                }
                finally
                {
                    // Publish the executed command
                    CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                }
            }
            ));

            // A background thread does not keep the process alive, so an unfinished aggregation is
            // dropped when the process exits.
            thread.IsBackground = true;
            thread.Name = "VAIOKTMonNet aggr thread";
            thread.Priority = ThreadPriority.Normal;
            thread.Start();

            //
            // Launch watcher to ensure exiting thread in time.
            //

            // Define thread entity
            PluginThreadEntity entity = new PluginThreadEntity
            {
                // Aggregation process thread
                AggrThread = thread, 

                // One hour timeout
                MillisecondsTimeout = 3600000, 

                WaitForTimeout = true
            };

            // The entity is registered after Start, so the watcher receives a thread that is
            // already running; AggregateData returns without waiting for it.
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, entity);
        }

        #endregion

        #region Analyze raw data

        /// <summary>
        /// These three fields are reassigned at the start of every aggregation thread and then read
        /// by AggregateData and AnalyzeWeekData, so their initial values are replaced before use.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        private DateTime _utcToday = DateTime.UtcNow;

        /// <summary>
        /// A null list does nothing. Weeks are processed in list order, and each week has its own
        /// try so that a failure in one week does not stop the next.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                // Weeks whose BeginAggrDateTime falls before this Sunday are complete; the current
                // week's files are left in place for a later run.
                DateTime sundayOfLatestWeek = CommonFunc.GetTheWeekSunday(_utcToday);

                // Both lists are reused across weeks and cleared at the start of each one, so
                // totals never mix weeks.
                List<NetworkEntity> entityList = new List<NetworkEntity>();
                List<NetworkAggrEntity> aggrEntityList = new List<NetworkAggrEntity>();

                // Do aggregation in order
                for (int i = 0; i < weeklyFileList.Count; i++)
                {
                    try
                    {
                        aggrEntityList.Clear();

                        // Get aggregate output date
                        DateTime beginTime = weeklyFileList[i].BeginAggrDateTime;

                        // Is not the current week
                        if (DateTime.Compare(beginTime, sundayOfLatestWeek) < 0)
                        {
                            entityList.Clear();

                            // Read raw data into List
                            foreach (string fileName in weeklyFileList[i].FileNameList)
                            {
                                try
                                {
                                    string fileContent = string.Empty;
                                    // A file that reads as empty is deleted at once, whatever
                                    // happens to the rest of the week.
                                    ReadVTRawData.ReadRawData(fileName, ref fileContent);
                                    if (string.IsNullOrEmpty(fileContent))
                                    {
                                        CommonFunc.DeleteFile(fileName);
                                        continue;
                                    }

                                    // Lines are split on CRLF; GetRawDataToList skips the first
                                    // entry as a header.
                                    string[] splitFile = fileContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    GetRawDataToList(splitFile, ref entityList);
                                }
                                catch
                                {
                                    // Do nothing
                                }
                            }

                            // exportResult stays false when no records were parsed or aggregation
                            // returned nothing, and in that case the week's raw files are kept.
                            bool exportResult = false;
                            if (entityList.Count > 0)
                            {
                                // Aggregate data
                                aggrEntityList = AggregatingNetwork(entityList);
                                if (aggrEntityList != null && aggrEntityList.Count != 0)
                                {
                                    // Update file name
                                    string outputFilename = FILE_FILTER + beginTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                                    // Export file
                                    exportResult = ExportFile(aggrEntityList, outputFilename);

                                    // Submit data to VI
                                    LoadAndSubmittOutputData(aggrEntityList, beginTime);
                                }
                            }

                            if (exportResult)
                            {
                                // Delete raw data
                                foreach (string fileName in weeklyFileList[i].FileNameList)
                                {
                                    CommonFunc.DeleteFile(fileName);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
            }
        }

        #endregion

        #region Aggregation

        /// <summary>
        /// Groups records by the triple of device name, global name and device type and sums the
        /// bytes per group. For example, two records for the same triple with send bytes 100 and 50
        /// become one entity with TotalSendBytes 150. Returns null for null or empty input, or on
        /// any exception.
        /// </summary>
        private List<NetworkAggrEntity> AggregatingNetwork(List<NetworkEntity> rawDataList)
        {
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            List<NetworkAggrEntity> aggregateList = new List<NetworkAggrEntity>();

            try
            {
                var group = rawDataList.GroupBy(entity => new
                {
                    DeviceName = entity.DeviceName,
                    GlobalName = entity.GlobalName,
                    NetworkDeviceType = entity.NetworkDeviceType
                })
                .Select(g => new NetworkAggrEntity
                {
                    DeviceName = g.Key.DeviceName,
                    GlobalName = g.Key.GlobalName,
                    NetworkDeviceType = g.Key.NetworkDeviceType,
                    TotalSendBytes = g.Sum(item => item.SendBytes),
                    TotalReceiveBytes = g.Sum(item => item.ReceiveBytes)
                });

                // With non-empty input there is at least one group, so this branch is taken
                // whenever the grouping succeeds.
                if (group != null && group.Count() != 0)
                {
                    aggregateList = group.ToList<NetworkAggrEntity>();
                }
            }
            catch
            {
                aggregateList = null;
            }

            return aggregateList;
        }

        /// <summary>
        /// Adds to rawDataList rather than replacing it, so several files of the same week
        /// accumulate into one list. Entry 0 is skipped as a header. A line must have exactly six
        /// tab-separated fields: field 0 is ignored, fields 1 and 3 must be non-empty, field 2 may
        /// be empty, and fields 4 and 5 must parse as Int64; otherwise the line is dropped. For
        /// example, fields x, A, empty, B, 10, 20 yield SendBytes 10, ReceiveBytes 20 and an empty
        /// GlobalName.
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<NetworkEntity> rawDataList)
        {
            if (fileContentList != null)
            {
                int listLength = fileContentList.Length;
                for (int i = 1; i < listLength; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        try
                        {
                            string[] splitRecord = fileContentList[i].Split('\t');
                            if (splitRecord.Length == 6)
                            {
                                string deviceName = splitRecord[1];
                                if (string.IsNullOrEmpty(deviceName))
                                {
                                    continue;
                                }

                                string globalName = splitRecord[2];

                                string networkType = splitRecord[3];
                                if (string.IsNullOrEmpty(networkType))
                                {
                                    continue;
                                }

                                long send = 0;
                                if (!StringToInt64(splitRecord[4], ref send))
                                {
                                    continue;
                                }

                                long receive = 0;
                                if (!StringToInt64(splitRecord[5], ref receive))
                                {
                                    continue;
                                }


                                NetworkEntity entity = new NetworkEntity
                                {
                                    DeviceName = deviceName,
                                    NetworkDeviceType = networkType,
                                    SendBytes = send,
                                    ReceiveBytes = receive,
                                    GlobalName = globalName
                                };

                                rawDataList.Add(entity);
                            }
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On failure, intValue keeps its prior value and false is returned; null, empty,
        /// non-numeric and out-of-range text all fail.
        /// </summary>
        private bool StringToInt64(string strValue, ref long intValue)
        {
            long temp = 0;
            bool bResult = true;

            if (Int64.TryParse(strValue, out temp))
            {
                intValue = temp;
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Returns false without writing for a null or empty list or an empty filename. Otherwise
        /// it writes a header row, then one row per entity, each prefixed with CRLF, so the file
        /// has no trailing line break.
        /// </summary>
        private bool ExportFile(List<NetworkAggrEntity> aggrDataList, string filename)
        {
            bool bResult = false;

            if (aggrDataList != null && aggrDataList.Count != 0 && !string.IsNullOrEmpty(filename))
            {
                // Built output content
                StringBuilder strb = new StringBuilder();
                strb.Append("name\tglobalName\tnetworkDeviceType\ttotalSendBytes\ttotalReceiveBytes");
                foreach (var aggr in aggrDataList)
                {
                    strb.Append("\r\n");
                    strb.Append(aggr.DeviceName).Append("\t");
                    strb.Append(aggr.GlobalName).Append("\t");
                    strb.Append(aggr.NetworkDeviceType).Append("\t");
                    strb.Append(aggr.TotalSendBytes.ToString()).Append("\t");
                    strb.Append(aggr.TotalReceiveBytes.ToString());
                }

                // Write output file
                string fileFolder = CommonFunc.GetDataFolder("Sony Corporation\\PELVOVAN Care", "KTData");
                // Any existing file of the same name is deleted first, so re-running a week
                // replaces its aggregate rather than appending to it.
                string filePath = Path.Combine(fileFolder, filename + ".dat1");

                if (File.Exists(filePath))
                {
                    CommonFunc.DeleteFile(filePath);
                }

                CommonFunc.GeneratePlainTextFile(filePath, strb.ToString());
                // Success is judged only by the file existing after GeneratePlainTextFile returns.
                if (File.Exists(filePath))
                {
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion

        #region Submit VI

        /// <summary>
        /// Does nothing when RecordToVI.IsEnable returns false or the list is null or empty. Each
        /// entity is submitted as one record of seven columns: the fixed version and subcategory,
        /// then device name, global name, device type, and the send and receive totals.
        /// </summary>
        private void LoadAndSubmittOutputData(List<NetworkAggrEntity> aggrDataList, DateTime fileDate)
        {
            bool isEnableVI = RecordToVI.IsEnable();
            if (isEnableVI && aggrDataList != null && aggrDataList.Count != 0)
            {
                string version = "1.1.0";
                string subcategorySend = "monitorNetwork";

                foreach (var data in aggrDataList)
                {
                    string[] columns = new string[]{
                    version, subcategorySend, data.DeviceName, data.GlobalName, data.NetworkDeviceType,
                    data.TotalSendBytes.ToString(), data.TotalReceiveBytes.ToString()};
                    // Each record is dated at the week start and expires seven days later, and
                    // both times are marked UTC.
                    DateTime expired = fileDate.AddDays(7);
                    DateTimeKind kind = DateTimeKind.Utc;

                    // GenerateKey is recomputed for every record.
                    RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, columns, fileDate, expired, kind);
                }
            }
        }

        /// <summary>
        /// Builds a machine key from the name, UUID and identifying number supplied by CommonFunc.
        /// Each value is uppercased and passed through GetUpperString with a character-class
        /// pattern, then the three are concatenated in that order, encoded as ASCII and hashed with
        /// MD5. The 16 hash bytes become 32 lowercase hex characters. Any exception yields an empty
        /// string.
        /// </summary>
        private string GenerateKey()
        {
            string keyStr = string.Empty;

            try
            {
                StringBuilder strb = new StringBuilder();
                CommonFunc common = new CommonFunc();
                string name = common.Name;
                string id = common.IdentifyingNumber;
                string uuid = common.UUID;

                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                id = CommonFunc.GetUpperString(id.ToUpperInvariant(), @"[0-9|\-]");
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                byte[] hash = new byte[1];

                strb.Append(name).Append(uuid).Append(id);
                hash = System.Text.Encoding.ASCII.GetBytes(strb.ToString());

                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                hash = md5.ComputeHash(hash);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "{0:x2}" writes each byte as two lowercase hex digits with a leading zero,
                    // so byte 10 becomes "0a".
                    sb.AppendFormat("{0:x2}", hash[i]);
                }

                keyStr = sb.ToString();

                md5.Clear();
                hash = null;
            }
            catch
            {
                keyStr = string.Empty;
            }

            return keyStr;
        }
        #endregion
    }
}
