/*
 * Samples Windows PhysicalDisk performance counters on a timer, ties each counter instance to a
 * drive letter, physical disk number, model, serial and, for USB disks, vendor and product IDs
 * through WMI queries, and buffers one record per disk per tick in _entityInfo. Start creates the
 * timer whose ticks run MonitorDisk; SaveData later turns the buffered cumulative byte counts into
 * per-interval differences and writes them as tab-separated rows to a daily file. _loggingLocker
 * guards the buffer and the cached WMI lists, while _savingLocker guards file writes and deletion.
 * DeleteRepeatData drops buffered samples stamped at or after the current clock.
 */
namespace CalvoTra
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Utilities;
    using PELVOVANTmToolkit.Plugins;
    using PELVOVANTmToolkit.Utility;

    #endregion Imports

    /// <summary>
    /// 硬碟日誌
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPlugin))]
    [Export(typeof(MonDisk))]
    public class MonDisk : IPlugin
    {
        #region Private Fields

        /// <summary>
        /// 儲存操作鎖定
        /// </summary>
        private object _loggingLocker = new object();

        /// <summary>
        /// 保存locker
        /// </summary>
        private object _savingLocker = new object();

        /// <summary>
        /// 虛擬機guid
        /// </summary>
        private string _vkGUID = string.Empty;

        /// <summary>
        /// 每秒平均 read操作的平均硬碟時間
        /// </summary>
        private const string AVG_DISK_SEC_PER_READ = "Avg. Disk sec/Read";

        /// <summary>
        /// 每秒平均 write操作的平均硬碟時間
        /// </summary>
        private const string AVG_DISK_SEC_PER_WRITE = "Avg. Disk sec/Write";

        /// <summary>
        /// 讀取硬碟資料量
        /// </summary>
        private const string AVG_DISK_BYTES_PER_READ = "Avg. Disk Bytes/Read";

        /// <summary>
        /// 寫入硬碟資料量
        /// </summary>
        private const string AVG_DISK_BYTES_PER_WRITE = "Avg. Disk Bytes/Write";

        /// <summary>
        /// 硬碟忙碌程度時間百分比
        /// </summary>
        private const string DISK_TIME = "% Disk Time";

        /// <summary>
        /// 檔名過濾
        /// </summary>
        private const string FILE_FILTER = "MonDsk";


        /// <summary>
        /// 執行緒計時器
        /// </summary>
        private System.Threading.Timer _entityTimer;

        /// <summary>
        /// 計數器紀錄清單
        /// </summary>
        private Dictionary<string, List<CounterEntity>> _performanceCounterDic = new Dictionary<string, List<CounterEntity>>();

        /// <summary>
        /// 裝置狀態清單
        /// </summary>
        private Dictionary<string, bool> _deviceStatus = new Dictionary<string, bool>();

        /// <summary>
        /// 紀錄資訊對應物件clas
        /// </summary>
        private List<DiskEntity> _entityInfo;

        /// <summary>
        /// 磁碟資訊Partition
        /// </summary>
        private List<DskPartitionEntiry> _partitionEntiryList = new List<DskPartitionEntiry>();

        /// <summary>
        /// 磁碟代號
        /// </summary>
        private List<DsikDriveEntiry> _diskDriveEntityList = new List<DsikDriveEntiry>();

        /// <summary>
        /// 實體模式USB清單
        /// </summary>
        private List<ManagementObject> _usbList = new List<ManagementObject>();

        /// <summary>
        /// 時間設定
        /// </summary>
        private int _interval;

        /// <summary>
        /// Tracks whether the cached WMI lists must be reloaded; the counter-reading step sets
        /// HasChanged whenever a disk instance appears or disappears, and MonitorDisk resets it to
        /// NoChange after reloading.
        /// </summary>
        private enum InstanceChangeEnum 
        { 
            /// <summary>
            /// Init is the default value of the field, so the very first tick always loads the
            /// partition, drive and USB lists.
            /// </summary>
            Init, 
            NoChange, 
            HasChanged 
        }

        /// <summary>
        /// instance是否改變
        /// </summary>
        private InstanceChangeEnum _instanceChanged;

        #endregion

        #region IPlugin Members

        /// <summary>
        /// 保存磁碟紀錄資料
        /// </summary>
        /// <param name="shutdown">關機</param>
        public void SaveData(bool shutdown = false)
        {
            // Delegates to SaveEntityInfo, which empties the buffer except for one baseline sample
            // per disk and appends the computed rows to today's file.
            this.SaveEntityInfo();
        }

        /// <summary>
        /// 啟動紀錄
        /// </summary>
        public void Start()
        {
            // Any failure while reading the interval or building the timer is swallowed, so no
            // timer exists and nothing is ever sampled or saved.
            try
            {
                // 初始化thread的function
                TimerCallback tcb = CallbackFunction;
                ParseConfig xmlConfig = new ParseConfig();
                // The period between ticks comes from the configuration key MonDiskInterval, read
                // through ParseConfig with 60000 as the second argument.
                this._interval = xmlConfig.GetConfigInterval("MonDiskInterval", 60000);
                // The first tick fires 50000 ms after Start, then every _interval ms;
                // System.Threading.Timer runs callbacks on thread-pool threads, so sampling can
                // overlap SaveData and DeleteRepeatData, which is why both locks exist.
                this._entityTimer = new System.Threading.Timer(tcb, null, 50000, this._interval);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 刪除紀錄檔
        /// </summary>
        public void DeleteRepeatData()
        {
            // Runs under the logging lock so the buffer cannot be replaced while a tick is adding
            // to it.
            lock (this._loggingLocker)
            {
                DateTime nowTime = DateTime.UtcNow;
                DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan ts = nowTime - startDate;
                // Whole seconds since the Unix epoch in UTC, the same scale MonitorDisk uses for
                // TimeStamp.
                long cmpTimeStamp = ts.Ticks / TimeSpan.TicksPerSecond;
                if (this._entityInfo != null)
                {
                    // Keeps only samples strictly older than now; after the clock is set back from
                    // second 1000 to second 900, a buffered sample stamped 950 is dropped, so
                    // later deltas are not computed against a reading from the abandoned future.
                    this._entityInfo = this._entityInfo.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
                }
            }

            // Taken separately from the logging lock, never nested inside it, and it keeps this
            // deletion from interleaving with the file append in SaveEntityInfo.
            lock (this._savingLocker)
            {
                DateTime nowTime = DateTime.UtcNow;
                DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long today = (nowTime - startDate).Ticks / TimeSpan.TicksPerSecond;
                // Passes the current UTC time, the MonDsk file prefix and the current Unix-second
                // count to the shared deletion helper.
                CommonFunction.DeleteFiles(nowTime, FILE_FILTER, today);
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// 彙整log資料
        /// </summary>
        private void SaveEntityInfo()
        {
            // _entityInfo stays null until the first tick and empty right after a save, and in
            // both cases no file is touched.
            if (this._entityInfo != null && this._entityInfo.Count > 0)
            {
                try
                {
                    // Takes a snapshot of the buffer and clears it; if every disk has only its
                    // baseline sample, no rows come back and the method returns before opening any
                    // file.
                    List<DiskEntity> outInfo = this.CalculateDeltaData();
                    if (outInfo == null || outInfo.Count == 0)
                    {
                        return;
                    }

                    lock (this._savingLocker)
                    {
                        try
                        {
                            // The GUID is fetched once and cached; because a failure leaves it
                            // empty, the next save tries again.
                            if (string.IsNullOrEmpty(this._vkGUID))
                            {
                                this._vkGUID = HashSrl.GetVKGUID(); 
                            }
                        }
                        catch
                        {
                            this._vkGUID = string.Empty;
                        }

                        // 紀錄檔名
                        string fileName = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";

                        // The file lives in the shared data folder and is named MonDsk plus the
                        // 8-digit UTC date plus .dat, so a new file starts each UTC day.
                        string dataPath = CommonFunction.GetDataFolder();
                        dataPath = Path.Combine(dataPath, fileName);
                        // Checked once before the retries, so the header decision does not change
                        // between attempts.
                        bool existLog = false;
                        if (File.Exists(dataPath))
                        {
                            existLog = true;
                        }

                        // Up to four write attempts, 150 ms apart.
                        for (var i = 1; i < 5; i++)
                        {
                            // Each attempt rebuilds the whole batch text, so a retry resends every
                            // row rather than a remainder.
                            try
                            {
                                StringBuilder logStr = new StringBuilder();
                                // The twelve header names match, in order, the twelve fields
                                // written for each row below.
                                if (!existLog)
                                {
                                    logStr.Append("timeStamp\tname\thashedSerial\tphysicalDriveNo\tlogicalDrive\tvid\tpid\tavgDiskUsecPerRead\tavgDiskUsecPerWrite\tdiskBytesRead\tdiskBytesWrite\tpercentDiskTime");
                                    logStr.Append("\r\n");
                                }    

                                //內容
                                for (int j = 0; j < outInfo.Count; j++)
                                {
                                    // Rows follow header order: timestamp, model, hashed serial,
                                    // physical disk number, logical name, VID, PID, the two
                                    // microsecond latencies, the two byte deltas and disk-time
                                    // percent.
                                    logStr.Append(outInfo[j].TimeStamp.ToString()).Append("\t");
                                    logStr.Append(outInfo[j].ModelName).Append("\t");
                                    // The raw serial number is never written; only the output of
                                    // GetHashedSerial combined with the cached GUID reaches the
                                    // file.
                                    logStr.Append(HashSrl.GetHashedSerial(outInfo[j].SerialNum, this._vkGUID)).Append("\t");
                                    logStr.Append(outInfo[j].PhysicalDriveNo).Append("\t");
                                    logStr.Append(outInfo[j].LogicalNo).Append("\t");
                                    logStr.Append(outInfo[j].VID).Append("\t");
                                    logStr.Append(outInfo[j].PID).Append("\t");
                                    logStr.Append(outInfo[j].AvgDiskUsecPerRead.ToString()).Append("\t");
                                    logStr.Append(outInfo[j].AvgDiskUsecPerWrite.ToString()).Append("\t");
                                    logStr.Append(outInfo[j].DiskBytesRead.ToString()).Append("\t");
                                    logStr.Append(outInfo[j].DiskBytesWrite.ToString()).Append("\t");
                                    // F3 gives three decimals using the current culture, e.g. 12.5
                                    // becomes 12.500.
                                    logStr.Append(outInfo[j].PercentDiskTime.ToString("F3"));
                                    logStr.Append("\r\n");
                                }

                                AntiTamper msg = new AntiTamper();
                                // The whole batch goes to AntiTamper.UpdateLogFile in a single
                                // call with the path and true as its other arguments.
                                msg.UpdateLogFile(dataPath, logStr.ToString(), true);

                                // Housekeeping of MonDsk files runs only after a write succeeded.
                                CommonFunction.DeleteFiles(FILE_FILTER, 30);
                                CommonFunction.CheckFilesSize(FILE_FILTER, 10);
                                // Leaves the retry loop after the first successful attempt.
                                break;
                            }
                            catch (IOException)
                            {
                                // Only IOException is retried, up to four attempts 150 ms apart;
                                // the samples were already removed from the buffer, so after the
                                // fourth failure this batch is not written later.
                                Thread.Sleep(150);
                            }
                            catch (Exception)
                            {
                                // Any other exception ends the attempts at once.
                                break;
                            }
                        }
                    }
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// 計算Delta資料
        /// </summary>
        /// <returns>輸出紀錄資訊</returns>
        private List<DiskEntity> CalculateDeltaData()
        {
            DiskEntity[] datalog;
            lock (this._loggingLocker)
            {
                // Snapshot and clear happen under the logging lock, so a tick cannot add a sample
                // between them and have it lost.
                datalog = this._entityInfo.ToArray();

                this._entityInfo.Clear();

                List<DiskEntity> outInfo = new List<DiskEntity>();
                // Anonymous-type keys compare by value, so samples group per unique combination of
                // model, serial, disk number, logical name, VID and PID.
                var groups = datalog.GroupBy(entity => new
                    {
                        entity.ModelName,
                        entity.SerialNum,
                        entity.PhysicalDriveNo,
                        entity.LogicalNo,
                        entity.VID,
                        entity.PID
                    }).ToList();
                if (groups != null && groups.Count > 0)
                {
                    //列出每個組別的明細
                    for (int i = 0; i < groups.Count; i++)
                    {
                        //分群之後的組
                        List<DiskEntity> itemGroup = groups[i].AsEnumerable().ToList();
                        if (itemGroup != null && itemGroup.Count > 0)
                        {
                            //依照時間排序一下
                            List<DiskEntity> sortList = itemGroup.OrderBy(item => item.TimeStamp).ToList();
                            if (sortList != null && sortList.Count > 0)
                            {
                                // Baselines restart at zero per group and are always overwritten
                                // by the first sample before any difference is taken.
                                long lastDiskBytesRead = 0;
                                long lastDiskBytesWrite = 0;
                                for (int j = 0; j < sortList.Count; j++)
                                {
                                    // The newest sample of each group goes back into the buffer so
                                    // the next save has a baseline for its first difference;
                                    // sampled again at j == 0 then, it produces no row.
                                    if (j == sortList.Count - 1)
                                    {
                                        this._entityInfo.Add(sortList[j]);
                                    }

                                    // A sample flagged as the first reading after its instance
                                    // appeared only sets the baseline, since there is no earlier
                                    // cumulative value to subtract.
                                    if (sortList[j].FirstLogFlag)
                                    {
                                        lastDiskBytesRead = sortList[j].DiskBytesRead;
                                        lastDiskBytesWrite = sortList[j].DiskBytesWrite;
                                    }
                                    else
                                    {
                                        // An unflagged first sample, typically the one carried
                                        // over from the previous save, also only sets the
                                        // baseline.
                                        if (j == 0)
                                        {
                                            lastDiskBytesRead = sortList[j].DiskBytesRead;
                                            lastDiskBytesWrite = sortList[j].DiskBytesWrite;
                                        }
                                        else
                                        {
                                            // Example: readings of cumulative bytes read 1000,
                                            // 1500 and 1400 at seconds 60, 120 and 180 give rows
                                            // of 500 and 0 bytes, and the 180 reading is kept as
                                            // the next baseline.
                                            DiskEntity newItem = new DiskEntity();
                                            newItem.TimeStamp = sortList[j].TimeStamp;
                                            newItem.ModelName = sortList[j].ModelName;
                                            newItem.SerialNum = sortList[j].SerialNum;
                                            newItem.PhysicalDriveNo = sortList[j].PhysicalDriveNo;
                                            newItem.LogicalNo = sortList[j].LogicalNo;
                                            // VID and PID are lowercased for output only; the
                                            // grouping key used the original case.
                                            newItem.VID = sortList[j].VID.ToLowerInvariant();
                                            newItem.PID = sortList[j].PID.ToLowerInvariant();
                                            newItem.AvgDiskUsecPerRead = sortList[j].AvgDiskUsecPerRead;
                                            newItem.AvgDiskUsecPerWrite = sortList[j].AvgDiskUsecPerWrite;
                                            newItem.PercentDiskTime = sortList[j].PercentDiskTime;
                                            // Byte fields are differences of raw cumulative
                                            // counter values, while the latency and percent fields
                                            // are copied from the later sample.
                                            newItem.DiskBytesRead = sortList[j].DiskBytesRead - lastDiskBytesRead;
                                            newItem.DiskBytesWrite = sortList[j].DiskBytesWrite - lastDiskBytesWrite;

                                            // A counter that went backwards, such as after a
                                            // reset, yields a negative difference, which is
                                            // recorded as 0.
                                            if (newItem.DiskBytesRead < 0)
                                            {
                                                newItem.DiskBytesRead = 0;
                                            }

                                            if (newItem.DiskBytesWrite < 0)
                                            {
                                                newItem.DiskBytesWrite = 0;
                                            }

                                            // The baseline always moves to the current reading,
                                            // including after a clamp, so the next difference is
                                            // against the new counter value.
                                            lastDiskBytesRead = sortList[j].DiskBytesRead;
                                            lastDiskBytesWrite = sortList[j].DiskBytesWrite;

                                            outInfo.Add(newItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Returning inside the lock leaves the buffer holding only the baselines restored
                // above.
                return outInfo;
            }
        }

        /// <summary>
        /// Time事件的方法
        /// </summary>
        /// <param name="statrInfo">object參數</param>
        private void CallbackFunction(Object statrInfo)
        {
            // The timer state argument is always null, as passed by Start.
            this.MonitorDisk();
        }

        /// <summary>
        /// 監控磁碟
        /// </summary>
        private void MonitorDisk()
        {
            //log資料格式
            if (this._entityInfo == null)
            {
                // Until this first tick creates the list, SaveEntityInfo and DeleteRepeatData see
                // null and do nothing.
                this._entityInfo = new List<DiskEntity>();
            }

            // The whole tick, including WMI reloads and buffer additions, runs under the logging
            // lock.
            lock (this._loggingLocker)
            {
                DateTime nowTime = DateTime.Now;
                DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Local time converted back to UTC, so the stamp is Unix seconds regardless of the
                // time zone setting.
                long nowTimeStamp = (nowTime.ToUniversalTime() - startDate).Ticks / TimeSpan.TicksPerSecond;
                // Reading the counters must come before the check below, because it is where new
                // or removed instances set HasChanged, so the WMI lists are reloaded in the same
                // tick.
                List<PerfDiskEntity> cntDisk = this.GetPerfRawDataPerfDiskPhysicalDisk();

                // 只抓取實體機狀態一次
                if (this._instanceChanged == InstanceChangeEnum.Init || this._instanceChanged == InstanceChangeEnum.HasChanged)
                {
                    // The lists are cleared and replaced only on Init or a change, so every other
                    // tick reuses the cached WMI results.
                    this._partitionEntiryList.Clear();
                    this._diskDriveEntityList.Clear();
                    this._usbList.Clear();

                    this._partitionEntiryList = this.GetLogicalDiskToPartition();
                    this._diskDriveEntityList = this.GetDiskDrive();
                    this._usbList = this.GetUSBControllerDevice();

                    // Marked before any sample is recorded, so a failure in the loop below still
                    // does not reload on the next tick.
                    this._instanceChanged = InstanceChangeEnum.NoChange;
                }

                // 沒有計數器資料或取得不到磁碟相關資料，就不紀錄
                if (cntDisk.Count == 0 || this._partitionEntiryList.Count == 0 || this._diskDriveEntityList.Count == 0)
                {
                    // Nothing is recorded when there are no counter readings or either WMI mapping
                    // list is empty; an empty USB list alone does not stop recording.
                    return;
                }

                foreach (PerfDiskEntity item in cntDisk)
                {
                    try
                    {
                        string driveName = string.Empty;
                        // The _Total aggregate does not map to a single disk and is skipped.
                        if (item.Name.Equals("_Total"))
                        {
                            continue;
                        }

                        // Takes the last two characters of the instance name, so "1 E:" gives
                        // "E:"; a name shorter than two characters throws and the catch below
                        // skips it.
                        driveName = item.Name.Substring(item.Name.Length - 2, 2);

                        DiskEntity diskEntity = new DiskEntity();
                        diskEntity.TimeStamp = nowTimeStamp;
                        // True only on the first tick after the instance was added, so exactly one
                        // sample per appearance carries FirstLogFlag.
                        if (this._deviceStatus[item.Name])
                        {
                            diskEntity.FirstLogFlag = true;
                            this._deviceStatus[item.Name] = false;
                        }

                        // Seconds converted to whole microseconds by truncation, e.g. 0.0042 s
                        // becomes 4200.
                        diskEntity.AvgDiskUsecPerRead = (long)(item.AvgDisksecPerRead * Math.Pow(10, 6));
                        diskEntity.AvgDiskUsecPerWrite = (long)(item.AvgDisksecPerWrite * Math.Pow(10, 6));
                        // Cumulative raw values, turned into per-interval amounts later by
                        // CalculateDeltaData.
                        diskEntity.DiskBytesRead = item.CumDiskBytesRead;
                        diskEntity.DiskBytesWrite = item.CumDiskBytesWrite;
                        diskEntity.PercentDiskTime = item.PercentDiskTime;

                        // 取得實體磁碟號碼
                        string physicalDriveNoStr = string.Empty;
                        // Looks up the partition entry whose logical disk ID equals the drive
                        // letter to learn which physical disk number holds it.
                        DskPartitionEntiry dskPartitionEntiry = this._partitionEntiryList.Where(item1 => item1.Dependent_DskName.Equals(driveName)).FirstOrDefault();
                        if (dskPartitionEntiry != null)
                        {
                            physicalDriveNoStr = dskPartitionEntiry.Antecedent_DskNo;
                        }

                        // An instance whose drive letter has no partition entry is not recorded.
                        if (string.IsNullOrEmpty(physicalDriveNoStr))
                        {
                            continue;
                        }

                        diskEntity.LogicalNo = item.Name;
                        // For disk 0 the numeric prefix is dropped, so "0 C: D:" gives "C: D:" and
                        // "0 C:" gives "C:"; other disks keep the full instance name unless the
                        // USB branch below replaces it.
                        if (physicalDriveNoStr.Equals("0") && !string.IsNullOrEmpty(item.Name) && item.Name.Length > 3)
                        {
                            diskEntity.LogicalNo = item.Name.Substring(2, item.Name.Length - 2);
                        }

                        // 取得實體磁碟號碼
                        diskEntity.PhysicalDriveNo = physicalDriveNoStr;

                        // Builds the Win32_DiskDrive device ID form, e.g. disk number 1 gives
                        // \\.\PHYSICALDRIVE1.
                        string did = "\\\\.\\PHYSICALDRIVE" + physicalDriveNoStr;
                        string pnpDID = string.Empty;
                        DsikDriveEntiry dsikDriveEntiry = this._diskDriveEntityList.Where(item1 => item1.DeviceID.Equals(did)).FirstOrDefault();
                        if (dsikDriveEntiry != null)
                        {
                            // This PNP ID already has doubled backslashes from GetDiskDrive,
                            // matching the escaped form inside the WMI Dependent references
                            // compared below.
                            pnpDID = dsikDriveEntiry.PNPDeviceID;

                            diskEntity.ModelName = dsikDriveEntiry.ModelName;
                            diskEntity.SerialNum = dsikDriveEntiry.SerialNumber;
                        }

                        // instance location
                        string matchStr = string.Empty;
                        int affectdNumber = -1;
                        for (int i = 0; i < this._usbList.Count; i++)
                        {
                            // Extracts the quoted DeviceID from the association reference; when
                            // the pattern fails, matchStr becomes the whole reference and will not
                            // match.
                            this.GetMatchString(this._usbList[i].GetPropertyValue("Dependent").ToString(), ".*DeviceID=\"(.*)\"", ref matchStr);

                            if (matchStr.Equals(pnpDID))
                            {
                                // The vendor and product IDs are read from the entry just before
                                // the matching one; a match at index 0 has none before it.
                                affectdNumber = i - 1;
                                break;
                            }
                        }

                        // Runs only when a match was found at index 1 or later; otherwise VID and
                        // PID are left as set by DiskEntity.
                        if (affectdNumber >= 0)
                        {
                            string vid = string.Empty;
                            string pid = string.Empty;

                            // The lazy group stops at the first ampersand, so a reference
                            // containing VID_ABCD&PID_1234 yields ABCD.
                            this.GetMatchString(this._usbList[affectdNumber].GetPropertyValue("Dependent").ToString(), ".*VID_(.*?)&.*", ref vid);
                            // The regex needs two literal backslashes after the PID, and the
                            // greedy group runs up to the last such pair, so VID_ABCD&PID_1234
                            // followed by an escaped separator yields 1234.
                            this.GetMatchString(this._usbList[affectdNumber].GetPropertyValue("Dependent").ToString(), ".*PID_(.*)\\\\\\\\.*", ref pid);

                            diskEntity.VID = vid;
                            diskEntity.PID = pid;

                            // 增加只紀錄實體機
                            diskEntity.LogicalNo = driveName;
                        }

                        // Record Log Data
                        this._entityInfo.Add(diskEntity);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 取得PhysicalDisk效能計數器資訊
        /// </summary>
        /// <returns>PerfDiskEntity資訊</returns>
        private List<PerfDiskEntity> GetPerfRawDataPerfDiskPhysicalDisk()
        {
            // An empty result makes MonitorDisk record nothing for the tick.
            List<PerfDiskEntity> outEntity = new List<PerfDiskEntity>();
            string[] instanceNames = null;

            try
            {
                //// Get PhysicalDisk Instances       
                var physicalDiskCategory = new PerformanceCounterCategory("PhysicalDisk");
                instanceNames = physicalDiskCategory.GetInstanceNames();
            }
            catch
            {
                // If the PhysicalDisk category cannot be enumerated, the method returns before any
                // counters are added or removed.
                return outEntity;
            }

            foreach (string instanceName in instanceNames)
            {
                try
                {
                    if (instanceName.Equals("_Total"))
                    {
                        continue;
                    }

                    // Counters are created only for instances not already tracked; existing
                    // PerformanceCounter objects are reused across ticks.
                    if (!this._performanceCounterDic.ContainsKey(instanceName))
                    {
                        // instance change
                        this._instanceChanged = InstanceChangeEnum.HasChanged;

                        // True marks the instance so its next sample is flagged as a first
                        // reading.
                        this._deviceStatus.Add(instanceName, true);

                        this._performanceCounterDic.Add(instanceName, new List<CounterEntity>());
                        // Five counters are kept per instance, one for each counter name constant.
                        this._performanceCounterDic[instanceName].Add(new CounterEntity()
                        {
                            CounterName = AVG_DISK_SEC_PER_READ,
                            Counter = new PerformanceCounter("PhysicalDisk", AVG_DISK_SEC_PER_READ, instanceName)
                        });

                        this._performanceCounterDic[instanceName].Add(new CounterEntity()
                        {
                            CounterName = AVG_DISK_SEC_PER_WRITE,
                            Counter = new PerformanceCounter("PhysicalDisk", AVG_DISK_SEC_PER_WRITE, instanceName)
                        });

                        this._performanceCounterDic[instanceName].Add(new CounterEntity()
                         {
                            CounterName = AVG_DISK_BYTES_PER_READ,
                            Counter = new PerformanceCounter("PhysicalDisk", AVG_DISK_BYTES_PER_READ, instanceName)
                        });

                        this._performanceCounterDic[instanceName].Add(new CounterEntity()
                        {
                            CounterName = AVG_DISK_BYTES_PER_WRITE,
                            Counter = new PerformanceCounter("PhysicalDisk", AVG_DISK_BYTES_PER_WRITE, instanceName)
                        });

                        this._performanceCounterDic[instanceName].Add(new CounterEntity()
                        {
                            CounterName = DISK_TIME,
                            Counter = new PerformanceCounter("PhysicalDisk", DISK_TIME, instanceName)
                        });
                    }
                }
                catch
                {
                }
            }

            ////// 移除沒有被插入的硬碟的紀錄
            this.RemovedDiskCounter(instanceNames);

            ////// 把資料取出來轉換成物件
            PerfDiskEntity toAdd = null;
            // One PerfDiskEntity is produced per tracked instance, including any whose counters
            // failed to read, which keep the constructor's zero values.
            foreach (KeyValuePair<string, List<CounterEntity>> diskEntity in this._performanceCounterDic)
            {
                try
                {
                    toAdd = new PerfDiskEntity();
                    toAdd.Name = diskEntity.Key;

                    if (diskEntity.Value == null || diskEntity.Value.Count == 0)
                    {
                        continue;
                    }

                    foreach (CounterEntity item in diskEntity.Value)
                    {
                        try
                        {
                            switch (item.CounterName)
                            {
                                case AVG_DISK_SEC_PER_READ:
                                    // NextValue computes from this counter object's previous and
                                    // current samples, which is why the objects are kept between
                                    // ticks; for such counters the first call on a new object
                                    // returns 0.
                                    toAdd.AvgDisksecPerRead = item.Counter.NextValue();
                                    break;
                                case AVG_DISK_SEC_PER_WRITE:
                                    toAdd.AvgDisksecPerWrite = item.Counter.NextValue();
                                    break;
                                case AVG_DISK_BYTES_PER_READ:
                                    // RawValue is the cumulative raw count rather than a computed
                                    // average, and CalculateDeltaData differences it.
                                    toAdd.CumDiskBytesRead = item.Counter.NextSample().RawValue;
                                    break;
                                case AVG_DISK_BYTES_PER_WRITE:
                                    toAdd.CumDiskBytesWrite = item.Counter.NextSample().RawValue;
                                    break;
                                case DISK_TIME:
                                    toAdd.PercentDiskTime = item.Counter.NextValue();
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    outEntity.Add(toAdd);
                }
                catch
                {
                }
            }

            return outEntity;
        }

        /// <summary>
        /// 移除磁碟計數器
        /// </summary>
        /// <param name="insNames">合符格式的名字</param>
        private void RemovedDiskCounter(string[] insNames)
        {
            // A null or empty name list removes nothing.
            if (insNames != null && insNames.Length != 0 && this._performanceCounterDic != null)
            {
                // Materialized with ToList before removal, since a Dictionary cannot be modified
                // while it is being enumerated.
                List<string> chkKeys = this._performanceCounterDic.Select(item => item.Key).Where(key => !insNames.Contains(key)).ToList();
                if (chkKeys != null && chkKeys.Count != 0)
                {
                    // Forces MonitorDisk to reload the WMI mappings, since a removed disk may have
                    // freed a drive letter.
                    this._instanceChanged = InstanceChangeEnum.HasChanged;
                    foreach (string key in chkKeys)
                    {
                        if (this._performanceCounterDic.ContainsKey(key))
                        {
                            // Dropping the key means a disk that returns is treated as new,
                            // getting fresh counters and another flagged first reading.
                            this._performanceCounterDic.Remove(key);
                        }

                        if (this._deviceStatus != null && this._deviceStatus.ContainsKey(key))
                        {
                            this._deviceStatus.Remove(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// WMI取得LogicalDisk和Partition之間的關係
        /// </summary>
        /// <returns>回傳物件</returns>
        private List<DskPartitionEntiry> GetLogicalDiskToPartition()
        {
            ManagementObjectSearcher searcher = null;
            List<DskPartitionEntiry> outEntiry = new List<DskPartitionEntiry>();

            try
            {
                ///////// WMI 查詢
                SelectQuery wmiQuery = new SelectQuery("Select Dependent, Antecedent From Win32_LogicalDiskToPartition");
                // The query runs lazily when Get is enumerated below, where its failures are also
                // caught.
                searcher = new ManagementObjectSearcher(wmiQuery);
            }
            catch
            {
            }

            if (searcher != null)
            {
                try
                {
                    DskPartitionEntiry newItem = null;
                    string chkStr = string.Empty;
                    string dependent = string.Empty;
                    string matchStr = string.Empty;

                    foreach (ManagementBaseObject queryObj in searcher.Get())
                    {
                        try
                        {
                            newItem = new DskPartitionEntiry();
                            chkStr = queryObj.GetPropertyValue("Dependent").ToString();
                            // Captures the logical disk ID such as C: from the Dependent
                            // reference; matchStr is reused, but GetMatchString resets it every
                            // call.
                            this.GetMatchString(chkStr, ".*Win32_LogicalDisk.DeviceID=\"(.*)\"", ref matchStr);
                            newItem.Dependent_DskName = matchStr;

                            chkStr = queryObj.GetPropertyValue("Antecedent").ToString();
                            // Captures the disk number from a partition ID of the form Disk #1,
                            // Partition #0, giving 1.
                            this.GetMatchString(chkStr, ".*Disk #(.*), .*", ref matchStr);
                            newItem.Antecedent_DskNo = matchStr;

                            // Entries are added even if a pattern failed, in which case the field
                            // holds the whole reference string and matches nothing later.
                            outEntiry.Add(newItem);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            return outEntiry;
        }

        /// <summary>
        /// WMI取得硬碟相關資訊
        /// </summary>
        /// <returns>回傳實體</returns>
        private List<DsikDriveEntiry> GetDiskDrive()
        {
            ManagementObjectSearcher searcher = null;
            List<DsikDriveEntiry> outEntiry = new List<DsikDriveEntiry>();

            try
            {
                ///////// WMI 查詢
                SelectQuery wmiQuery = new SelectQuery("Select DeviceID, PNPDeviceID, Model, SerialNumber From Win32_DiskDrive");
                searcher = new ManagementObjectSearcher(wmiQuery);
            }
            catch
            {
            }

            if (searcher != null)
            {
                try
                {
                    DsikDriveEntiry newItem = null;
                    foreach (ManagementBaseObject queryObj in searcher.Get())
                    {
                        try
                        {
                            newItem = new DsikDriveEntiry();
                            newItem.DeviceID = queryObj.GetPropertyValue("DeviceID").ToString();
                            // Backslashes are doubled so the ID equals the escaped form found in
                            // Win32_USBControllerDevice Dependent references.
                            newItem.PNPDeviceID = queryObj.GetPropertyValue("PNPDeviceID").ToString().Replace("\\", "\\\\");
                            newItem.ModelName = queryObj.GetPropertyValue("Model").ToString();
                            // A drive whose queried property is null throws on ToString and is
                            // left out, so its disk number finds no model or serial.
                            newItem.SerialNumber = queryObj.GetPropertyValue("SerialNumber").ToString();
                            outEntiry.Add(newItem);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            return outEntiry;
        }

        /// <summary>
        /// WMI取得USB控制層
        /// </summary>
        /// <returns>回傳實體</returns>
        private List<ManagementObject> GetUSBControllerDevice()
        {
            ManagementObjectSearcher searcher = null;
            List<ManagementObject> outEntiry = new List<ManagementObject>();

            try
            {
                ///////// WMI 查詢
                SelectQuery wmiQuery = new SelectQuery("Select Dependent From Win32_USBControllerDevice");
                searcher = new ManagementObjectSearcher(wmiQuery);
            }
            catch
            {
            }

            if (searcher != null)
            {
                try
                {
                    // Objects are kept in WMI enumeration order, which MonitorDisk relies on when
                    // it reads IDs from the entry before a match.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        outEntiry.Add(queryObj);
                    }
                }
                catch
                {
                }
            }

            return outEntiry;
        }

        /// <summary>
        ///  Regex字串過濾
        /// </summary>
        /// <param name="input">輸入字串</param>
        /// <param name="pattern">比對模式</param>
        /// <param name="output">比對結果</param>
        private void GetMatchString(string input, string pattern, ref string output)
        {
            try
            {
                // Setting output first means a failed match hands back the unchanged input rather
                // than the previous value.
                output = input;
                var match = Regex.Match(input, pattern, RegexOptions.CultureInvariant);
                if (match.Success)
                {
                    // Group 1 is the first parenthesized capture in the pattern.
                    output = match.Groups[1].Value;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
