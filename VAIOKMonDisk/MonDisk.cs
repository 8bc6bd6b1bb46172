/*
 * Runs a weekly disk-statistics aggregation as a MEF plugin. AggregateData starts a background
 * thread that lists raw sample files grouped by week and parses each finished week's rows. It
 * reduces those rows per device to byte totals and timing medians, writes one tab-separated .dat1
 * file per week and, when enabled, submits each row through RecordToVI. The thread sets _utcToday
 * and both folder fields before AnalyzeWeekData reads them. A week's raw files are deleted only
 * once its aggregate file exists on disk. Afterwards old and oversized aggregate files are pruned,
 * and completion is published whether or not the work failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VAIOKTToolkit;
using VAIOKTToolkit.Utilities;

namespace VAIOKMonDisk
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IKTPlugin))]
    public class MonDisk : IKTPlugin
    {
        /// <summary>
        /// This is the key under which the worker thread is registered with PluginThreadWatcher and
        /// reported through PublishExecutedCommand. It is also the name that IsSupport hands back.
        /// </summary>
        public const string ASSEMBLYNAME = "VAIOKMEMDISK";
        /// <summary>
        /// RAWDATA_FILENAME is the pattern handed to GetWeekFileList for the raw folder.
        /// COMPLEX_AGGRDATA_FILENAME matches the files ExportFile writes (FILE_FILTER plus date
        /// plus .dat1), which the expiry and size pruning act on.
        /// </summary>
        private const string RAWDATA_FILENAME = "MonDsk*.dat";
        private const string AGGRDATA_FILENAME = "MonDskAggr*.dat";
        private const string COMPLEX_AGGRDATA_FILENAME = "MonDskAggr*.dat1";
        private const string APPLICATIONID = "VAIO Care K";
        private const string FILE_FILTER = "MonDskAggr";
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Holds midnight of the current UTC day once the aggregation thread has run; in the shown
        /// code, the thread replaces the initializer value before any read.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        //約10MB
        private const int MAXSIZE_AGGRFILE = 10485760;

        /// <summary>
        /// Claims only ParameterEnum.AggregateRS. For that value the ref argument is overwritten
        /// with ASSEMBLYNAME and true is returned; for any other value the argument is left
        /// untouched and false is returned.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;
            if (parameter == ParameterEnum.AggregateRS)
            {
                assebmlyName = ASSEMBLYNAME;
                isSupport = true;
            }
            return isSupport;
        }

        /// <summary>
        /// Returns as soon as the worker is started and registered. Completion is signalled only
        /// through the finally block, which runs even when the body throws, because every exception
        /// in the body is swallowed.
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread aggrOccupanceThread = null;
            // The work runs on a background thread, so the caller is not blocked. IsBackground
            // lets the process exit without waiting for this thread.
            aggrOccupanceThread = new Thread(() =>
                {
                    try
                    {
                        DateTime nowUTC = DateTime.UtcNow;
                        // Truncating to midnight makes the week comparisons in AnalyzeWeekData
                        // ignore the time of day. The resulting DateTime has Kind Unspecified even
                        // though its parts are UTC values.
                        _utcToday = new DateTime(nowUTC.Year, nowUTC.Month, nowUTC.Day, 0, 0, 0);
                        _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sony Corporation\\PELVOVAN Care\\VTData");
                        _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sony Corporation\\PELVOVAN Care\\KTData");

                        List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                        // Fills weeklyFileList with raw files bucketed by week; each entry carries
                        // a BeginAggrDateTime and its FileNameList.
                        CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weeklyFileList);

                        AnalyzeWeekData(weeklyFileList);

                        //ローカル一定期間越えデータ削除
                        DateTime deleteDate = _utcToday.AddMonths(-6);
                        // Pruning runs after the week analysis, so files written in this run are
                        // included. The expiry pass gets a cutoff six months before today's
                        // midnight, and the size pass then receives MAXSIZE_AGGRFILE for the same
                        // folder and pattern.
                        CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, deleteDate);

                        //ローカルデータ容量削除（直近20週以前から削除する）
                        CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);
                    }
                    catch
                    { }
                    finally
                    {
                        //他のKT向けに連携スレッドを抜ける処理を呼ぶ
                        CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                    }
                });

            aggrOccupanceThread.IsBackground = true;
            aggrOccupanceThread.Name = "VAIOKTMonDsk aggr thread";
            aggrOccupanceThread.Priority = ThreadPriority.Normal;
            // Start comes before registration, so the thread may already be running, or even
            // finished, when the watcher entry is added.
            aggrOccupanceThread.Start();

            // The watcher entry carries a timeout of 60 * 60 * 1000 = 3,600,000 ms (one hour) with
            // WaitForTimeout set.
            PluginThreadEntity pluginEntity = new PluginThreadEntity()
            {
                AggrThread = aggrOccupanceThread,
                MillisecondsTimeout = 60 * 60 * 1000,
                WaitForTimeout = true
            };
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, pluginEntity);
        }

        /// <summary>
        /// Week単位に収集したデータに対する処理
        /// </summary>
        /// <param name="weeklyFileList"></param>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            // A null list does nothing. rawDataList and aggrDataList are reused and cleared for
            // each week, so rows never mix between weeks.
            if (weeklyFileList != null)
            {
                //直近の一週間以前は加工可能
                DateTime theWeekSunday = CommonFunc.GetTheWeekSunday(_utcToday);

                //集計用リスト
                List<DiskEntity> rawDataList = new List<DiskEntity>();
                List<DiskAggrEntity> aggrDataList = new List<DiskAggrEntity>();

                for (int iweek = 0; iweek < weeklyFileList.Count; iweek++)
                {
                    // Each week has its own try block, so a failure in one week does not stop the
                    // later weeks.
                    try
                    {
                        //集計結果を格納する
                        aggrDataList.Clear();
                        // A week whose BeginAggrDateTime is not strictly before the Sunday
                        // computed for _utcToday is skipped entirely. Its raw files stay in place
                        // to be read on a later run.
                        DateTime aggrDateTime = weeklyFileList[iweek].BeginAggrDateTime;

                        //データを集計する
                        if (DateTime.Compare(aggrDateTime, theWeekSunday) < 0)
                        {
                            rawDataList.Clear();
                            //ローデータファイルをすべて読み込む
                            foreach (string loadFile in weeklyFileList[iweek].FileNameList)
                            {
                                // The per-file try lets a single unreadable file be skipped
                                // without aborting the week.
                                try
                                {
                                    string fileContent = string.Empty;

                                    // ReadRawData fills fileContent by ref. Null or empty content
                                    // is treated as a bad file and deleted at once, whether or not
                                    // the week later exports.
                                    ReadVTRawData.ReadRawData(loadFile, ref fileContent);

                                    if (string.IsNullOrEmpty(fileContent))
                                    {
                                        //ファイルが正常に読み込めない場合は削除しておく
                                        CommonFunc.DeleteFile(loadFile);
                                        continue;
                                    }

                                    //改行のみで連結されたテキストデータとする
                                    string[] fileContentList = fileContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    // Lines are split on CRLF only. GetRawDataToList skips the
                                    // first line as a header, so each file contributes rows from
                                    // its second line on.
                                    GetRawDataToList(fileContentList, ref rawDataList);
                                }
                                catch
                                { }
                            }

                            // isSuccess stays false when no rows parsed or aggregation yields
                            // nothing. This keeps the week's raw files so they are read again on
                            // the next run.
                            bool isSuccess = false;
                            if (rawDataList.Count > 0)
                            {
                                //productNameとhashedSerialNumで集合化し、その後の処理を一本化する
                                aggrDataList = AggregatingDisk(rawDataList);

                                // エクスポート処理はここに記述 
                                if (aggrDataList != null && aggrDataList.Count != 0) {
                                    // The name is FILE_FILTER followed by the week's start as
                                    // yyyyMMdd digits, and ExportFile appends .dat1. The invariant
                                    // culture keeps those digits Gregorian whatever the machine's
                                    // calendar is.
                                    string filename = FILE_FILTER + aggrDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                                    isSuccess = ExportFile(aggrDataList, filename);

                                    // Submission runs regardless of the export result, so rows are
                                    // sent even when the file write failed and the raw files are
                                    // kept.
                                    LoadAndSubmittOutputData(aggrDataList, aggrDateTime);
                                }
                            }

                            if (isSuccess)
                            {
                                // Raw files are deleted only after ExportFile confirmed the
                                // aggregate file is on disk.
                                foreach (string deletefile in weeklyFileList[iweek].FileNameList)
                                {
                                    CommonFunc.DeleteFile(deletefile);
                                }
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }

        #region ローデータで集計を行なう
        /// <summary>
        /// ローデータで集計を行なう
        /// </summary>
        /// <param name="rawDataList"></param>
        /// <returns></returns>
        private List<DiskAggrEntity> AggregatingDisk(List<DiskEntity> rawDataList)
        {
            // Returns null for null or empty input and null if the outer block throws. It returns
            // an empty list when no group survives the median pass, so callers must check for both
            // null and empty.
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            List<DiskAggrEntity> aggrDataList = new List<DiskAggrEntity>();
            // The SUM query groups rows on all six string keys and adds the byte counters with
            // long addition. It is deferred and runs when Count() and the join enumerate it, and
            // its median fields stay at the constructor's 0.
            try
            {
                //SUM
                var sumList = from entityList in rawDataList
                              group entityList by new { entityList.ModelName, entityList.SerialNum, entityList.PhysicalDriveNo, entityList.LogicalNo, entityList.VID, entityList.PID } into g
                              select new DiskAggrEntity
                              {
                                  ModelName = g.Key.ModelName,
                                  SerialNum = g.Key.SerialNum,
                                  PhysicalDriveNo = g.Key.PhysicalDriveNo,
                                  LogicalNo = g.Key.LogicalNo,
                                  VID = g.Key.VID,
                                  PID = g.Key.PID,
                                  TotalDiskBytesRead = g.Sum(item => item.DiskBytesRead),
                                  TotalDiskBytesWrite = g.Sum(item => item.DiskBytesWrite)
                              };

                //Median
                var entityGroups = rawDataList.GroupBy(entity => new { entity.ModelName, entity.SerialNum, entity.PhysicalDriveNo, entity.LogicalNo, entity.VID, entity.PID }).ToList();

                // The second grouping uses the same six keys but is materialized, so each group
                // can be indexed and its per-sample values sorted for medians.
                List<DiskAggrEntity> medianList = new List<DiskAggrEntity>();
                if (entityGroups != null && entityGroups.Count != 0)
                {
                    for (int idx = 0; idx < entityGroups.Count; idx++)
                    {
                        // A group that throws here is dropped from medianList, and therefore from
                        // the final join output.
                        try
                        {
                            DiskAggrEntity entity = new DiskAggrEntity();
                            entity.ModelName = entityGroups[idx].Key.ModelName;
                            entity.SerialNum = entityGroups[idx].Key.SerialNum;
                            entity.PhysicalDriveNo = entityGroups[idx].Key.PhysicalDriveNo;
                            entity.LogicalNo = entityGroups[idx].Key.LogicalNo;
                            entity.VID = entityGroups[idx].Key.VID;
                            entity.PID = entityGroups[idx].Key.PID;

                            // A group produced by GroupBy always has at least one element, so the
                            // median helpers never see an empty array here.
                            List<DiskEntity> groupList = entityGroups[idx].AsEnumerable().ToList();
                            if (groupList != null)
                            {
                                // Each series is sorted ascending because MedianInt64 and
                                // MedianFloat expect sorted input. For example, read latencies 10,
                                // 40, 20 sort to 10, 20, 40 and give 20.
                                long[] itemsAvgDiskUsecPerRead = (
                                    from item1 in groupList
                                    orderby item1.AvgDiskUsecPerRead
                                    select item1.AvgDiskUsecPerRead).ToArray();
                                entity.MedianDiskUsecPerRead = MedianInt64(itemsAvgDiskUsecPerRead);

                                long[] itemsAvgDiskUsecPerWrite = (
                                   from item1 in groupList
                                   orderby item1.AvgDiskUsecPerWrite
                                   select item1.AvgDiskUsecPerWrite).ToArray();
                                entity.MedianDiskUsecPerWrite = MedianInt64(itemsAvgDiskUsecPerWrite);

                                float[] itemsPercentDiskTime = (
                                from item1 in groupList
                                orderby item1.PercentDiskTime
                                select item1.PercentDiskTime).ToArray();
                                entity.MedianPercentDiskTime = MedianFloat(itemsPercentDiskTime);
                            }
                            else
                            {
                                continue;
                            }
                            medianList.Add(entity);
                        }
                        catch
                        { }
                    }
                }

                //Subject to都合のスキーマ変更対応
                if (medianList.Count != 0 && sumList != null && sumList.Count() != 0)
                {
                    // An inner join on the six keys recombines sums and medians into one entity
                    // per device group. Both sides come from the same grouping, so each key
                    // matches at most once, and groups missing from medianList drop out.
                    var query = from a in sumList
                                join b in medianList on new { a.ModelName, a.SerialNum, a.PhysicalDriveNo, a.LogicalNo, a.VID, a.PID } equals new { b.ModelName, b.SerialNum, b.PhysicalDriveNo, b.LogicalNo, b.VID, b.PID }
                                select new DiskAggrEntity
                                {
                                    ModelName = a.ModelName,
                                    SerialNum = a.SerialNum,
                                    PhysicalDriveNo = a.PhysicalDriveNo,
                                    LogicalNo = a.LogicalNo,
                                    VID = a.VID,
                                    PID = a.PID,
                                    TotalDiskBytesRead = a.TotalDiskBytesRead,
                                    TotalDiskBytesWrite = a.TotalDiskBytesWrite,
                                    MedianDiskUsecPerRead = b.MedianDiskUsecPerRead,
                                    MedianDiskUsecPerWrite = b.MedianDiskUsecPerWrite,
                                    MedianPercentDiskTime = b.MedianPercentDiskTime
                                };

                    // The query variable is never null here; the real outcome is decided when
                    // ToList enumerates it.
                    if (query != null)
                    {
                        // ToList runs the deferred queries, and an exception here is caught below
                        // and turns the result into null.
                        aggrDataList = query.ToList();
                    }
                }
            }
            catch
            {
                aggrDataList = null;
            }

            return aggrDataList;
        }

        /// <summary>
        /// Int64用の中央値計算関数（第一、第二の2番目のアイテムを参照）
        /// </summary>
        /// <param name="valueList"></param>
        /// <returns></returns>
        private float MedianInt64(long[] valueList)
        {
            // Expects valueList sorted ascending. Even counts average the two middle items: [3, 5,
            // 8, 10] gives median_value 2 and (5 + 8) / 2 = 6.5. Odd counts take the middle item:
            // [3, 5, 8] gives index 1, which is 5. Null or empty input gives 0.
            float median = 0;
            if (valueList != null && valueList.Length != 0)
            {
                int arrayCount = valueList.Length;
                int median_value = arrayCount / 2;
                if (arrayCount % 2 == 0)
                {
                    // Each long is cast to float before the addition, so the sum is done in float
                    // arithmetic rather than long.
                    median = ((float)valueList[median_value - 1] + (float)valueList[median_value]) / 2.0f;
                }
                else
                {
                    median = valueList[median_value];
                }
            }
            return median;
        }

        /// <summary>
        /// Float用の中央値計算関数（第一、第二の2番目のアイテムを参照）
        /// </summary>
        /// <param name="valueList"></param>
        /// <returns></returns>
        private float MedianFloat(float[] valueList)
        {
            // Applies the same rule as MedianInt64 to float samples; for example, 1.5 and 2.5 as
            // the two middle items give 2.0.
            float median = 0;
            if (valueList != null && valueList.Length != 0)
            {
                int arrayCount = valueList.Length;
                int median_value = arrayCount / 2;
                if (arrayCount % 2 == 0)
                {
                    // With one item, arrayCount is 1 and median_value is 0, so this odd branch
                    // returns that item.
                    median = (float)((valueList[median_value - 1] + valueList[median_value]) / 2.0f);
                }
                else
                {
                    median = valueList[median_value];
                }
            }
            return median;
        }
        #endregion

        #region ローデータをリストに格納する
        /// <summary>
        /// Appends to the caller's list rather than replacing it, so rows from every file of a week
        /// build up in one list.
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<DiskEntity> rawDataList)
        {
            if (fileContentList != null)
            {
                int count = fileContentList.Length;
                // Starts at index 1, treating the first line of each file as a header.
                for (int i = 1; i < count; i++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[i]))
                    {
                        try
                        {
                            // Only lines with exactly 12 tab-separated fields are taken. Column 0
                            // is not read, and columns 1 to 11 map in order onto the DiskEntity
                            // fields.
                            string[] entityItem = fileContentList[i].Split('\t');
                            if (entityItem.Length == 12) //タブ＆12項目の場合
                            {
                                //itemList[0]: 日付文字列
                                string modelName = entityItem[1];
                                // Model name, hashed serial, physical drive and logical drive must
                                // be non-empty or the row is skipped; VID and PID may be empty.
                                if (string.IsNullOrEmpty(modelName))
                                {
                                    continue;
                                }

                                string hashedSerialNum = entityItem[2];
                                if (string.IsNullOrEmpty(hashedSerialNum))
                                {
                                    continue;
                                }

                                string physicalDriveNo = entityItem[3];
                                if (string.IsNullOrEmpty(physicalDriveNo))
                                {
                                    continue;
                                }

                                string logicalNo = entityItem[4];
                                if (string.IsNullOrEmpty(logicalNo))
                                {
                                    continue;
                                }

                                string vid = entityItem[5];
                                string pid = entityItem[6];

                                long avgDiskUsecPerRead = 0;
                                // If any numeric column fails to parse, the whole row is dropped
                                // rather than stored with a 0.
                                if (!StringToInt64(entityItem[7], ref avgDiskUsecPerRead))
                                {
                                    continue;
                                }

                                long avgDiskUsecPerWrite = 0;
                                if (!StringToInt64(entityItem[8], ref avgDiskUsecPerWrite))
                                {
                                    continue;
                                }

                                long diskBytesRead = 0;
                                if (!StringToInt64(entityItem[9], ref diskBytesRead))
                                {
                                    continue;
                                }

                                long diskBytesWrite = 0;
                                if (!StringToInt64(entityItem[10], ref diskBytesWrite))
                                {
                                    continue;
                                }

                                float percentDiskTime = 0;
                                // float.TryParse reads the value using the current culture's
                                // number format.
                                if (!StringToFloat(entityItem[11], ref percentDiskTime))
                                {
                                    continue;
                                }

                                rawDataList.Add(new DiskEntity
                                {
                                    ModelName = modelName,
                                    SerialNum = hashedSerialNum,
                                    PhysicalDriveNo = physicalDriveNo,
                                    LogicalNo = logicalNo,
                                    VID = vid,
                                    PID = pid,
                                    AvgDiskUsecPerRead = avgDiskUsecPerRead,
                                    AvgDiskUsecPerWrite = avgDiskUsecPerWrite,
                                    DiskBytesRead = diskBytesRead,
                                    DiskBytesWrite = diskBytesWrite,
                                    PercentDiskTime = percentDiskTime
                                });
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and leaves intValue unchanged when the text is not a valid long, including
        /// null or out-of-range text. Otherwise it stores the parsed value and returns true.
        /// </summary>
        private bool StringToInt64(string strValue, ref long intValue)
        {
            long value = 0;
            bool isSuccess = true;
            if (long.TryParse(strValue, out value))
            {
                intValue = value;
            }
            else
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Keeps the same contract as StringToInt64 but for float, parsed with the current
        /// culture's number format.
        /// </summary>
        private bool StringToFloat(string strValue, ref float intValue)
        {
            float value = 0f;
            bool isSuccess = true;
            if (float.TryParse(strValue, out value))
            {
                intValue = value;
            }
            else
            {
                isSuccess = false;
            }
            return isSuccess;
        }
        #endregion

        #region ディスクドライブ情報
        /// <summary>
        /// ディスク情報
        /// </summary>
        private bool ExportFile(List<DiskAggrEntity> aggrDataList, string filename)
        {
            bool isSuccess = false;
            // Returns true only if the target file exists after writing. A null or empty list, or
            // an empty filename, returns false without touching the disk.
            if (aggrDataList != null && aggrDataList.Count != 0 && !string.IsNullOrEmpty(filename))
            {
                //ファイル出力
                StringBuilder dskAggrSB = new StringBuilder();
                //ヘッダー書き込み
                dskAggrSB.Append("name\thashedSerial\tphysicalDriveNo\tlogicalDrive\tvid\tpid\ttotalDiskBytesRead\ttotalDiskBytesWrite\tmedianDiskUsecPerRead\tmedianDiskUsecPerWrite\tmedianPercentDiskTime");
               
                //ファイル書き込み
                foreach (DiskAggrEntity entity in aggrDataList)
                {
                    // CRLF is written before each row, so the header stays the first line and the
                    // file has no trailing line break. Columns follow the header order with sums
                    // before medians, and numbers use the current culture's default ToString
                    // format.
                    dskAggrSB.Append("\r\n");
                    dskAggrSB.Append(entity.ModelName).Append("\t");        //name
                    dskAggrSB.Append(entity.SerialNum).Append("\t");        //hashedSerial
                    dskAggrSB.Append(entity.PhysicalDriveNo).Append("\t");  //physicalDriveNo
                    dskAggrSB.Append(entity.LogicalNo).Append("\t");        //logicalDrive
                    dskAggrSB.Append(entity.VID).Append("\t");              //vid
                    dskAggrSB.Append(entity.PID).Append("\t");              //pid
                    dskAggrSB.Append(entity.TotalDiskBytesRead.ToString()).Append("\t");  //totalDiskBytesRead
                    dskAggrSB.Append(entity.TotalDiskBytesWrite.ToString()).Append("\t"); //totalDiskBytesWrite
                    dskAggrSB.Append(entity.MedianDiskUsecPerRead.ToString()).Append("\t"); //medianDiskUsecPerRead
                    dskAggrSB.Append(entity.MedianDiskUsecPerWrite.ToString()).Append("\t"); //medianDiskUsecPerWrite
                    dskAggrSB.Append(entity.MedianPercentDiskTime.ToString()); //medianPercentDiskTime
                }

                // The folder comes from GetDataFolder, and the .dat1 ending makes the file match
                // COMPLEX_AGGRDATA_FILENAME for later pruning.
                string fileFolder = CommonFunc.GetDataFolder("Sony Corporation\\PELVOVAN Care", "KTData");
                string fileFullpath = Path.Combine(fileFolder, filename + ".dat1");
                // An existing file for the same week is deleted first, so rerunning a week
                // replaces its aggregate rather than adding to it.
                if (File.Exists(fileFullpath))
                {
                    CommonFunc.DeleteFile(fileFullpath);
                }
                CommonFunc.GeneratePlainTextFile(fileFullpath, dskAggrSB.ToString());
                // The result of GeneratePlainTextFile is not checked; success is judged only by
                // the file existing afterwards.
                if (File.Exists(fileFullpath))
                {
                    isSuccess = true;
                }
            }
            return isSuccess;
        }

        private void LoadAndSubmittOutputData(List<DiskAggrEntity> aggrDataList, DateTime fileDate)
        {
            //ToVIへ送信
            bool isEnabled = RecordToVI.IsEnable();
            // Does nothing unless RecordToVI.IsEnable() reports true.
            if (isEnabled)
            {
                if (aggrDataList != null && aggrDataList.Count != 0)
                {
                    // Every record starts with this version and header tag, then the six keys, the
                    // two byte totals and the three medians.
                    string version = "1.1.0";
                    string header = "monitorDisk";
                    foreach (DiskAggrEntity entity in aggrDataList)
                    {
                        // MedianPercentDiskTime is formatted with three decimals, so 12.5 becomes
                        // 12.500 under a culture using a period. The other numbers use the default
                        // ToString.
                        string[] dataList = new string[] {
                                version,
                                header,
                                entity.ModelName, 
                                entity.SerialNum, 
                                entity.PhysicalDriveNo,
                                entity.LogicalNo,
                                entity.VID, 
                                entity.PID, 
                                entity.TotalDiskBytesRead.ToString(), 
                                entity.TotalDiskBytesWrite.ToString(), 
                                entity.MedianDiskUsecPerRead.ToString(), 
                                entity.MedianDiskUsecPerWrite.ToString(), 
                                entity.MedianPercentDiskTime.ToString("F3")
                            };
                        // Each record spans the week from fileDate to seven days later and is
                        // marked as UTC. GenerateKey is recomputed for every entity.
                        DateTime aggrDateTime = fileDate.AddDays(7);
                        DateTimeKind dateKind = DateTimeKind.Utc;
                        RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, dataList, fileDate, aggrDateTime, dateKind);
                    }
                }
            }
        }

        private string GenerateKey()
        {
            // Builds a machine key by upper-casing the computer name, UUID and identifying number
            // and filtering each through GetUpperString with its pattern. The three strings are
            // concatenated, ASCII-encoded and MD5-hashed, and the 16 hash bytes become 32
            // lowercase hex characters, so a byte 0x0A renders as 0a. Any exception yields
            // string.Empty.
            string hashedSerial = string.Empty;
            try
            {
                StringBuilder conSB = new StringBuilder();
                CommonFunc commonFunc = new CommonFunc();
                string computerName = commonFunc.Name; //ComputerName
                string identifyingNumber = commonFunc.IdentifyingNumber; //Win32_ComputerSystemProduct:IdentifyingNumber
                string uuid = commonFunc.UUID; //UUID

                // If a property is null, ToUpperInvariant throws, which lands in the catch and
                // yields string.Empty.
                computerName = CommonFunc.GetUpperString(computerName.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                identifyingNumber = CommonFunc.GetUpperString(identifyingNumber.ToUpperInvariant(), @"[0-9|\-]");
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), @"[A-Z|0-9|\-]");

                byte[] bytes = new byte[] { };
                // The concatenation order is name, UUID, then identifying number, which differs
                // from the order the values were read; changing it changes every key.
                bytes = Encoding.ASCII.GetBytes(conSB.Append(computerName).Append(uuid).Append(identifyingNumber).ToString());
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                bytes = md5.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.AppendFormat("{0:x2}", bytes[i]);
                }
                hashedSerial = sb.ToString();
                // Clear releases the MD5 provider's resources once the hex string is built.
                md5.Clear();
                bytes = null;
            }
            catch
            {
                hashedSerial = string.Empty;
            }
            return hashedSerial;
        }
        #endregion
    }
}
