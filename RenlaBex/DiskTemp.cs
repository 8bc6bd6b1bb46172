/*
 * Samples a disk temperature from WMI SMART data on a timer, buffers each reading with a
 * Unix-seconds timestamp, and appends the buffer to a daily tab-separated file when SaveData is
 * called. Start must run first, because it creates the timer whose callback fills the in-memory
 * list. Two locks split the work: _loggingLocker guards the list across sampling, trimming and
 * snapshotting, and _savingLocker serializes file writes and file deletion. DeleteRepeatData drops
 * buffered samples stamped at or after the current time and passes the current time to a
 * file-deletion helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using System.Management;
using PELVOVANTmToolkit.App;
using System.Threading;
namespace RenlaBex
{
    /// <summary>
    /// Exported both as IPlugin and as its own type with Shared creation, so MEF composes one
    /// instance per container that ModuleInit can look up by type.
    /// </summary>
    [Export(typeof(IPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DiskTemp))]
    public class DiskTemp:IPlugin
    {
        /// <summary>
        /// File name prefix for the daily data files, also handed to the CommonFunction helpers as
        /// their filter.
        /// </summary>
        const String FILE_FILTER = "DTemp";
        private Timer _entityTimer;
        private List<TempEntity> _entityInfo;
        private int _interval;
        /// <summary>
        /// Created once by QueryWMI and reused on every tick; if creation fails it stays null and
        /// each tick skips sampling.
        /// </summary>
        private ManagementObjectSearcher _infoTimeManagement;
        readonly Object _loggingLocker = new Object();
        readonly Object _savingLocker = new Object();

        public DiskTemp()
        {}

        /// <summary>
        /// 保存硬盘温度变化数据
        /// </summary>
        public void SaveData(Boolean shutdown = false)
        {
            // Flushes whatever the timer has buffered since the last flush.
            SaveEntityInfo();
        }

        /// <summary>
        /// 启动温度轮询模式
        /// </summary>
        public void Start()
        {
            try
            {
                TimerCallback callback = new TimerCallback(CallbackFunction);
                ParseConfig pc = new ParseConfig();
                // Interval in milliseconds from the DiskTempInterval setting, with 60000 passed as
                // the fallback value.
                _interval = pc.GetConfigInterval("DiskTempInterval", 60000);
                // The first sample fires 20 seconds after Start, then every _interval ms; any
                // exception here is swallowed, leaving no timer and so no samples.
                _entityTimer = new Timer(callback, null, 20000, _interval);
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// 时间改变时删除过期数据
        /// </summary>
        public void DeleteRepeatData()
        {
            lock (_loggingLocker)
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtUniform = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan diffTimeSpan = dtNow - dtUniform;
                // Ticks are 100 ns, so dividing by 10,000,000 gives whole seconds since the Unix
                // epoch; for example, 1.5 s elapsed is 15,000,000 ticks, which gives 1.
                long cmpTimeStamp = diffTimeSpan.Ticks / 10000000L;

                if (_entityInfo != null)
                {
                    // Keeps only samples stamped strictly before now; with now at 1000, a sample
                    // at 990 stays while samples at 1000 or 1005 are removed.
                    _entityInfo = _entityInfo.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
                }
            }

            lock (_savingLocker)
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtUniform = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long cmpTimeStamp = ((dtNow - dtUniform).Ticks / 10000000L);

                CommonFunction.DeleteFiles(dtNow, FILE_FILTER, cmpTimeStamp);
            }
        }

        /// <summary>
        /// 保存磁盘温度变化信息
        /// </summary>
        private void SaveEntityInfo()
        {
            // A null or empty buffer writes nothing and touches no file.
            if (_entityInfo != null && _entityInfo.Count > 0)
            {
                try
                {
                    Array arr = null;
                    lock (_loggingLocker)
                    {
                        // Snapshots and clears under the sampling lock, so the timer can keep
                        // adding while the file write, which may sleep and retry, runs outside
                        // that lock.
                        arr = _entityInfo.ToArray();
                        _entityInfo.Clear();
                    }

                    lock (_savingLocker)
                    {
                        String fileName = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                        String path = CommonFunction.GetDataFolder();
                        path = Path.Combine(path, fileName);
                        Boolean exists = false;
                        // Checked once before the retries, so the header is added only when the
                        // day's file did not exist at that moment.
                        if (File.Exists(path))
                        {
                            exists = true;
                        }

                        // Up to four attempts: an IOException waits 150 ms and retries, and any
                        // other exception stops retrying; the helper calls after the write run
                        // only on success.
                        for (int i = 1; i < 5; i++)
                        {
                            try
                            {
                                StringBuilder contents = new StringBuilder();
                                if (!exists)
                                {
                                    contents.Append("timeStamp\ttemp");
                                    contents.Append("\r\n");
                                }
                                for (int j = 0; j < arr.Length; j++)
                                {
                                    // Each row is the seconds timestamp, a tab and the integer
                                    // temperature, CRLF-terminated, matching the header columns.
                                    TempEntity enTemp = (TempEntity)arr.GetValue(j);
                                    contents.Append(enTemp.TimeStamp.ToString()).Append("\t");
                                    contents.Append(enTemp.Temp.ToString());
                                    contents.Append("\r\n");
                                }

                                AntiTamper at = new AntiTamper();
                                at.UpdateLogFile(path, contents.ToString(), true);

                                CommonFunction.DeleteFiles(FILE_FILTER, 30);
                                CommonFunction.CheckFilesSize(FILE_FILTER, 10);
                                break;
                            }
                            catch (IOException)
                            {
                                Thread.Sleep(150);
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {}
            }
        }

        /// <summary>
        /// 定时器回调函数
        /// </summary>
        private void CallbackFunction(Object statrInfo)
        {
            GetDsikTemp();
        }

        /// <summary>
        /// 获取磁盘温度
        /// </summary>
        private void GetDsikTemp()
        {
            // The list is created lazily on the first tick, so SaveEntityInfo and DeleteRepeatData
            // see null until then.
            if (_entityInfo == null)
            {
                _entityInfo = new List<TempEntity>();
            }

            lock (_loggingLocker)
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtUniform = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan diffTimeSpan = dtNow - dtUniform;
                long timeStamp = (diffTimeSpan.Ticks / 10000000L);

                QueryWMI();

                if (_infoTimeManagement != null)
                {
                    Boolean completed = false;
                    int temperature = -1;
                    try
                    {
                        // Disks are tried in enumeration order and the first one yielding a
                        // reading wins; if none does, temperature stays -1 and nothing is stored.
                        foreach (ManagementBaseObject mbo in _infoTimeManagement.Get())
                        {
                            try{
                                Byte[] arrVendorSpecific = (Byte[])mbo.GetPropertyValue("VendorSpecific");
                                // Walks the byte array in 12-byte records starting at index 2;
                                // when a record's first byte is 194 or 190, the byte five
                                // positions later is taken as the temperature.
                                for (int i = 2; i < arrVendorSpecific.Length; i = (i + 12))
                                {
                                    if (arrVendorSpecific[i] == 194)
                                    {
                                        temperature = arrVendorSpecific[i + 5];
                                        completed = true;
                                        break;
                                    }
                                    if (arrVendorSpecific[i] == 190)
                                    {
                                        temperature = arrVendorSpecific[i + 5];
                                        completed = true;
                                        break;
                                    }
                                }
                            }
                            catch{
                                // A failure on one disk, such as a missing property or an index
                                // past the array end, ends the whole enumeration rather than
                                // moving on to the next disk.
                                break;
                            }
                            if (completed)
                            {
                                break;
                            }
                        }
                        if (completed)
                        {
                            _entityInfo.Add(new TempEntity
                            {
                                TimeStamp = timeStamp,
                                Temp = temperature
                            });
                        }
                    }
                    catch
                    {}
                }
            }
        }

        /// <summary>
        /// 访问WMI
        /// </summary>
        private void QueryWMI()
        {
            // Builds the searcher only once; later calls reuse it, and a failure leaves it null
            // for the next attempt.
            if (_infoTimeManagement == null)
            {
                try
                {
                    SelectQuery searchQuery = new SelectQuery("Select VendorSpecific From MSStorageDriver_ATAPISmartData");
                    ManagementScope scope = new ManagementScope("ROOT\\WMI");
                    _infoTimeManagement = new ManagementObjectSearcher(scope, searchQuery);
                }
                catch
                {}
            }
        }
    }
}
