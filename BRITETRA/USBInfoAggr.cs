/*
 * Turns weekly raw USB connection logs into per-week counts of identical device records on a
 * background thread. The thread first sets _utcToday and both folder fields. AnalyzeWeekData then
 * relies on them to pick finished weeks, parse each week's raw files into USBEntity lists and
 * group them into USBAggrEntity rows. Each week's rows are written to a tab-separated file and,
 * when enabled, also submitted through RecordToVI. The raw files are deleted only after the output
 * file exists. Finally, old or oversized aggregate files are pruned and the caller's callback is
 * published.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VAIOKTToolkit.Utilities;

namespace BRITETRA
{
    /// <summary>
    /// Exported with a shared creation policy, so MEF hands every importer the same instance and
    /// the fields below carry over between runs.
    /// </summary>
    [Export(typeof(VAIOKTToolkit.IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class USBInfoAggr : VAIOKTToolkit.IKTPlugin
    {
        #region ~Const params.

        private const string ASSEMBLYNAME = "BRITETRA";
        private const string APPLICATIONID = "PELVOVAN Care K";
        //rawData file name
        private const string RAWDATA_FILENAME = "USB*.dat";
        //filter's rule -- USBaggr [yyyyMMdd]
        private const string FILE_FILTER = "USBAggr";
        //output aggrdata file name.
        private const string COMPLEX_AGGRDATA_FILENAME = "USBAggr*.dat1";

        /// <summary>
        /// Size limit passed to RemoveLocalFileLarger when pruning aggregate files, in bytes.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760; //10 * 1024 * 1024

        #endregion

        #region ~Fields.

        /// <summary>
        /// Both folders are reassigned at the start of each aggregation run, before any file
        /// access.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Holds the time of day only until a run truncates it to midnight UTC.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        #endregion

        #region ~Implements IKTPlugin.

        /// <summary>
        /// Reports support only for the USB parameter. Only then is the assembly name written to
        /// the ref argument; otherwise it is left as passed in.
        /// </summary>
        public bool IsSupport(VAIOKTToolkit.ParameterEnum parameter,ref string assebmlyName)
        {
            bool isSupport = false;
            if (parameter == VAIOKTToolkit.ParameterEnum.USB)
            {
                assebmlyName = ASSEMBLYNAME;
                isSupport = true;
            }

            return isSupport;
        }

        /// <summary>
        /// Returns as soon as the worker thread starts. The callback is published from the thread's
        /// finally block, so it fires even when the run throws. The thread is registered with the
        /// watcher under the assembly name with a one-hour timeout (3600000 ms).
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread aggregateThread = null;

            aggregateThread = new Thread(delegate()
            {
                try
                {
                    DateTime currentTime = DateTime.UtcNow;
                    // Truncating to midnight makes the week comparison and the six-month expiry
                    // work on day boundaries.
                    _utcToday = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 0, 0, 0);
                    _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");

                    _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");

                    //analyze the week's data.
                    List<WeeklyFileInfo> weeklyFileList = new List<WeeklyFileInfo>();
                    // Fills the list with groups of raw files, each carrying a begin date and its
                    // file names.
                    CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weeklyFileList);

                    AnalyzeWeekData(weeklyFileList);

                    // Aggregate files from before six months ahead of today's midnight are
                    // removed, and then the size limit is applied.
                    DateTime expireTime = _utcToday.AddMonths(-6);
                    CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, expireTime);
                    CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);

                }
                catch
                { }
                finally
                {
                    // Runs after the catch has swallowed any error, so the callback is always
                    // notified.
                    CommonFunc.PublishExecutedCommand(ASSEMBLYNAME,callbackFunction);
                }
            }); //end fuction.
            // A background thread does not keep the process alive on shutdown.
            aggregateThread.IsBackground = true;
            aggregateThread.Name = "BRITETRA aggr thread";
            aggregateThread.Priority = ThreadPriority.Normal;
            aggregateThread.Start();

            VAIOKTToolkit.PluginThreadEntity com = new VAIOKTToolkit.PluginThreadEntity
            {
                AggrThread = aggregateThread,
                MillisecondsTimeout = 3600000,
                WaitForTimeout = true
            };
            VAIOKTToolkit.PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, com);
        }

        #endregion

        #region ~Private function.

        /// <summary>
        /// Handles each file group on its own; a failure in one group is caught and the loop moves
        /// to the next. Only groups that begin before the Sunday returned for today are processed,
        /// and later groups keep their files for a later run.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                DateTime thisSundayTime =
                    CommonFunc.GetTheWeekSunday(_utcToday);

                List<USBEntity> usbList = new List<USBEntity>();
                List<USBAggrEntity> aggregatedRawDataList = new List<USBAggrEntity>();

                for (int i = 0; i < weeklyFileList.Count; i++)
                {
                    try
                    {
                        DateTime fileBeginDateTime = weeklyFileList[i].BeginAggrDateTime;
                        // Compare < 0 is strict, so a group that begins exactly on that Sunday is
                        // skipped.
                        if (DateTime.Compare(fileBeginDateTime, thisSundayTime) < 0)
                        {
                            // Cleared per group so records from one week never inflate the counts
                            // of another.
                            usbList.Clear();
                            #region ~~
                            foreach (string temp in weeklyFileList[i].FileNameList)
                            {
                                string fileName = temp;
                                try
                                {
                                    string fileContents = string.Empty;

                                    ReadVTRawData.ReadRawData(fileName, ref fileContents);

                                    // Empty raw files are deleted at once and contribute nothing.
                                    if (string.IsNullOrEmpty(fileContents))
                                    {
                                        CommonFunc.DeleteFile(fileName);
                                        continue;
                                    }
                                    // Lines are split on CRLF only, and empty entries are kept
                                    // here for GetRawDataToList to skip.
                                    string[] fileContentList = fileContents.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                                    GetRawDataToList(fileContentList, ref usbList);
                                }
                                catch
                                { }
                            }
                            #endregion
                            // If no records were parsed, the raw files stay because no output was
                            // written.
                            bool deleteFile = false;
                            if (usbList.Count > 0)
                            {
                                aggregatedRawDataList = AggregatingRSOCData(usbList);

                                // The name is "USBAggr" plus the group's begin date as yyyyMMdd in
                                // invariant culture. With ".dat1" added by ExportFile, it matches
                                // the pattern used for pruning.
                                string tarFileName = FILE_FILTER + fileBeginDateTime.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                deleteFile = ExportFile(aggregatedRawDataList, tarFileName);

                                // Submission happens whether or not the file export succeeded.
                                LoadAndSubmittOutputData(aggregatedRawDataList, fileBeginDateTime);
                            }

                            if (deleteFile)
                            {
                                foreach (string temp in weeklyFileList[i].FileNameList)
                                {
                                    string fileName = temp;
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
        /// Appends to the caller's list, so records from every file in a group accumulate. Index 0
        /// is skipped as the header line. Only lines with exactly eight tab fields are kept; field
        /// 0 is ignored and fields 1 to 7 map to the entity.
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<USBEntity> rawDataList)
        {
            if (fileContentList != null)
            {
                int dataLen = fileContentList.Length;

                for (int j = 1; j < dataLen; j++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[j]))
                    {
                        try
                        {
                            string[] linedata = fileContentList[j].Split(new char[] { '\t' });
                            // A line with seven or nine fields, for example, is dropped silently.
                            if (linedata.Length == 8)
                            {
                                USBEntity entify = new USBEntity()
                                {
                                    VID = linedata[1],
                                    PID = linedata[2],
                                    manufacturer = linedata[3],
                                    product = linedata[4],
                                    HashedSerial = linedata[5],
                                    classes = linedata[6],
                                    services = linedata[7]
                                };
                                rawDataList.Add(entify);
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts identical records: three identical lines and one line with a different serial
        /// give two entries, with numConnected 3 and 1. Returns null for an empty list, but the
        /// caller only calls it with at least one record.
        /// </summary>
        private List<USBAggrEntity> AggregatingRSOCData(List<USBEntity> rawDataList)
        {
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return null;
            }

            List<USBAggrEntity> aggregatedRawDataList = new List<USBAggrEntity>();

            // The anonymous-type key compares all seven strings by value, so records that differ
            // in any field, including case, form separate groups.
            var query = from e in rawDataList
                        group e by new { e.VID, e.PID, e.manufacturer, e.product, e.HashedSerial, e.classes, e.services } into g
                        select new USBAggrEntity
                        {
                            VID = g.Key.VID,
                            PID = g.Key.PID,
                            manufacturer = g.Key.manufacturer,
                            product = g.Key.product,
                            HashedSerial = g.Key.HashedSerial,
                            classes = g.Key.classes,
                            services = g.Key.services,
                            numConnected = g.Count()
                        };
            aggregatedRawDataList = query.ToList();
            return aggregatedRawDataList;
        }

        /// <summary>
        /// Writes a header line and one line per entry, joined by CRLF with no trailing newline. An
        /// empty list produces a header-only file. Returns true only when the file exists after
        /// writing; a null list or empty name writes nothing and returns false.
        /// </summary>
        private bool ExportFile(List<USBAggrEntity> aggrDataList, string filename)
        {
            bool expired = false;

            if (aggrDataList != null)
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    //export the file.
                    StringBuilder record = new StringBuilder();
                    record.Append("vid").Append("\t")
                          .Append("pid").Append("\t")
                          .Append("manufacturer").Append("\t")
                          .Append("product").Append("\t")
                          .Append("hashedSerial").Append("\t")
                          .Append("class").Append("\t")
                          .Append("service").Append("\t")
                          .Append("numConnected");

                    foreach (USBAggrEntity indata in aggrDataList)
                    {
                        record.Append("\r\n");
                        record.Append(indata.VID).Append("\t");
                        record.Append(indata.PID).Append("\t");
                        record.Append(indata.manufacturer).Append("\t");
                        record.Append(indata.product).Append("\t");
                        record.Append(indata.HashedSerial).Append("\t");
                        record.Append(indata.classes).Append("\t");
                        record.Append(indata.services).Append("\t");
                        record.Append(indata.numConnected.ToString());
                    }

                    // Resolves the KTData output folder through CommonFunc rather than the
                    // _aggrDataFolder field.
                    string pluginFolder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");

                    string fileFullName = Path.Combine(pluginFolder, filename + ".dat1");

                    // Deleting first means a rerun for the same week rewrites the file from the
                    // current data.
                    if (File.Exists(fileFullName))
                    {
                        CommonFunc.DeleteFile(fileFullName);
                    }

                    CommonFunc.GeneratePlainTextFile(fileFullName, record.ToString());

                    // The file's existence after writing is the only success signal, and it gates
                    // deletion of the raw files.
                    if (File.Exists(fileFullName))
                    {
                        expired = true;
                    }
                }
            }
            return expired;
        }

        /// <summary>
        /// Does nothing unless RecordToVI.IsEnable() is true. Each aggregated entry is submitted
        /// separately as an array of case key, data type, the seven device fields and the count as
        /// text.
        /// </summary>
        private void LoadAndSubmittOutputData(List<USBAggrEntity> aggrDataList, DateTime fileDate)
        {
            bool red = RecordToVI.IsEnable();
            if (red)
            {
                string caseKey = "1.1.0";
                string dataType = "connectedDevice";

                // Each record covers the week from its begin date up to seven days later, marked
                // as UTC.
                DateTime endTime = fileDate.AddDays(7);
                DateTimeKind kind = DateTimeKind.Utc;

                foreach (USBAggrEntity indata in aggrDataList)
                {
                    //generate recordData
                    string[] recordDataArry = new string[] { 
                        caseKey, 
                        dataType,
                        indata.VID,
                        indata.PID,
                        indata.manufacturer,
                        indata.product,
                        indata.HashedSerial,
                        indata.classes,
                        indata.services,
                        indata.numConnected.ToString()};
                    // The key is recomputed for every record; if computing it fails, the record is
                    // sent with an empty key.
                    RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, recordDataArry, fileDate, endTime, kind);
                }
            }
        }

        /// <summary>
        /// Uppercases the model name, UUID and serial number and filters each with its own pattern;
        /// the serial pattern has no letters. It joins them as model, UUID, serial, takes the MD5
        /// of the ASCII bytes and returns 32 lowercase hex characters. Any exception yields an
        /// empty string.
        /// </summary>
        private string GenerateKey()
        {
            string key = string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();
                CommonFunc aiosys = new CommonFunc();
                string modelname = aiosys.Name;
                string serialnumber = aiosys.IdentifyingNumber;
                string uuid = aiosys.UUID;

                modelname = CommonFunc.GetUpperString(modelname.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                serialnumber = CommonFunc.GetUpperString(serialnumber.ToUpperInvariant(), @"[0-9|\-]");
                uuid = CommonFunc.GetUpperString(uuid.ToUpperInvariant(), "[A-Z|0-9|\\-]");

                byte[] inputByte = new byte[1];
                sb.Append(modelname).Append(uuid).Append(serialnumber);
                inputByte = Encoding.ASCII.GetBytes(sb.ToString());
                System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                inputByte = MD5.ComputeHash(inputByte);
                System.Text.StringBuilder stringBuilder = new StringBuilder();
                // "x2" gives two lowercase hex digits per byte, so the 16-byte hash becomes 32
                // characters.
                for (int i = 0; i < inputByte.Length; i++)
                {
                    stringBuilder.AppendFormat("{0:x2}", inputByte[i]);
                }
                key = stringBuilder.ToString();
                // Releases the hash provider's resources once the key string is built.
                MD5.Clear();
                inputByte = null;
            }
            catch
            {
                key = string.Empty;
            }
            return key;
        }

        #endregion
    }
}
