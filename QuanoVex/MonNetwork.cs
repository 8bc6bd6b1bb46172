/*
 * Samples the cumulative byte counters of the machine's wired, Fast Ethernet and Wi-Fi adapters on
 * a timer and turns them into per-adapter traffic deltas written to a daily tab-separated file.
 * Start builds the timer, and each tick runs MonitorMemory, which appends one snapshot row per
 * adapter to the shared _entityInfo buffer. SaveData runs SaveEntityInfo, which drains that buffer
 * through CalculateDeltaData and writes the result with retries. DeleteRepeatData trims buffered
 * samples after a clock change. Buffer access is guarded by _loggingLocker and file work by
 * _savingLocker, because timer ticks run on thread-pool threads while saves and clock-change
 * handling come from other callers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using PELVOVANTmToolkit.Utility;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace QuanoVex
{
    /// <summary>
    ///A MonNetwork  to monitor the network IO of the network adapters
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(MonNetwork))]
    [Export(typeof(IPlugin))]
    public class MonNetwork : IPlugin
    {
        /// <summary>
        /// the timer to trigger function to get the current status of hardware
        /// </summary>
        private Timer _entityTimer = null;

        /// <summary>
        /// store the network IO data
        /// </summary>
        private List<NetworkEntity> _entityInfo = null;

        /// <summary>
        /// the interval for hardware data update
        /// </summary>
        private int _interval;

        /// <summary>
        /// The log file filter
        /// </summary>
        private const string FILE_FILTER = "MonNet";

        /// <summary>
        /// logging locker
        /// </summary>
        private Object _loggingLocker = new Object();

        /// <summary>
        /// saving locker
        /// </summary>
        private Object _savingLocker = new Object();

        /// <summary>
        /// call by save event
        /// </summary>
        /// <param name="shutdown">whether call this function for shutdown event</param>
        public void SaveData(bool shutdown = false)
        {
            // Writes only when the buffer holds samples and at least one delta results.
            SaveEntityInfo();
        }

        /// <summary>
        /// function to monitor the  service
        /// </summary>
        public void Start()
        {
            // Any exception while reading the config or building the timer is swallowed, leaving
            // no timer and so no sampling.
            try
            {
                //build the timer
                TimerCallback timeCallback = new TimerCallback(CallbackFunction);
                ParseConfig parseConfig = new ParseConfig();
                // 60000 is passed to GetConfigInterval together with the key and is read as
                // milliseconds, because the value becomes the Timer period.
                _interval = parseConfig.GetConfigInterval("MonNetworkInterval", 60000);

                // The first sample is taken 20000 ms after Start, then one every _interval ms;
                // keeping the timer in a field keeps it referenced.
                _entityTimer = new Timer(timeCallback, null, 20000, _interval);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// function to monitor the network
        /// </summary>
        private void CallbackFunction(object statrInfo)
        {
            // Each tick takes exactly one snapshot of all matching adapters.
            MonitorMemory();
        }

        /// <summary>
        /// the function to get the network info
        /// </summary>
        private void MonitorMemory()
        {
            // The buffer is created on the first tick, so DeleteRepeatData has to allow a null
            // buffer and SaveEntityInfo checks for one before calling CalculateDeltaData.
            if (_entityInfo == null)
            {
                _entityInfo = new List<NetworkEntity>();
            }

            // Same lock as CalculateDeltaData and DeleteRepeatData, so a snapshot is never added
            // while the buffer is being drained or filtered.
            lock (_loggingLocker)
            {
                //build the adapter info
                NetworkInterface[] nicArr = NetworkInterface.GetAllNetworkInterfaces();

                List<NetworkEntity> entryList = new List<NetworkEntity>();
                // Every adapter sampled in this tick shares one timestamp, which the grouping
                // below relies on.
                DateTime nowTime = DateTime.Now;
                DateTime mindate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Seconds since the Unix epoch in UTC: ticks are 100 ns units, so dividing by
                // 10,000,000 gives seconds, for example 900,000,000 ticks past the epoch gives 90.
                long curNowTimeStamp = (nowTime.ToUniversalTime() - mindate).Ticks / 10000000;
                bool isWireAdapter = false;

                // Each interface has its own try, so an adapter that throws (for instance from
                // GetIPv4Statistics) is skipped and the others are still recorded.
                foreach (NetworkInterface netif in nicArr)
                {
                    try
                    {                        
                        NetworkEntity adapter = null;
                        isWireAdapter = false;

                        // Only the listed interface types create an entity; loopback, tunnel and
                        // other types leave adapter null and are skipped.
                        switch (netif.NetworkInterfaceType)
                        {
                            case NetworkInterfaceType.Ethernet:
                            case NetworkInterfaceType.Ethernet3Megabit:
                                adapter = new NetworkEntity();
                                adapter.TimeStamp = curNowTimeStamp;
                                adapter.Description = netif.Description;
                                adapter.DeviceName = netif.Name;
                                adapter.NetworkDeviceType = "e";
                                isWireAdapter = true;
                                break;
                            case NetworkInterfaceType.Wireless80211:
                                adapter = new NetworkEntity();
                                adapter.TimeStamp = curNowTimeStamp;
                                adapter.Description = netif.Description;
                                adapter.DeviceName = netif.Name;
                                adapter.NetworkDeviceType = "w";
                                break;
                            case NetworkInterfaceType.FastEthernetT:
                            case NetworkInterfaceType.FastEthernetFx:
                                adapter = new NetworkEntity();
                                adapter.TimeStamp = curNowTimeStamp;
                                adapter.Description = netif.Description;
                                adapter.DeviceName = netif.Name;
                                adapter.NetworkDeviceType = "e";
                                isWireAdapter = true;
                                break;
                        }

                        if (adapter != null)
                        {
                            // These counters are totals since the adapter started, not
                            // per-interval values, which is why CalculateDeltaData subtracts
                            // consecutive samples.
                            IPv4InterfaceStatistics staticstics = netif.GetIPv4Statistics();
                            adapter.ReceiveBytes = staticstics.BytesReceived;
                            adapter.SendBytes = staticstics.BytesSent;
                            // Any status other than Up leaves OperationalStatus as the empty
                            // string, and CalculateDeltaData treats that as down.
                            if (netif.OperationalStatus == OperationalStatus.Up)
                            {
                                adapter.OperationalStatus = "up";
                            }

                            // Only wired adapters are relabelled "b" when their description
                            // mentions bluetooth; wireless ones keep "w".
                            if (isWireAdapter && adapter.Description.ToLowerInvariant().Contains("bluetooth"))
                            {
                                adapter.NetworkDeviceType = "b";
                            }

                            if (!string.IsNullOrEmpty(adapter.DeviceName))
                            {
                                entryList.Add(adapter);
                            }
                        }
                    }                    
                    catch
                    { }
                }//foreach

                // Rows with equal timestamp, name, GlobalName, type and status are merged and
                // their byte counts summed. GlobalName is always empty in this method, so in
                // practice adapters with the same name and status in one tick become a single row.
                if (entryList.Count != 0)
                {
                    var groupedEntries = from entity in entryList
                            group entity by new
                            {
                                entity.TimeStamp,
                                entity.DeviceName,
                                entity.GlobalName,
                                entity.NetworkDeviceType,
                                entity.OperationalStatus
                            }
                                 into g
                                select new NetworkEntity
                                {
                                    TimeStamp = g.Key.TimeStamp,
                                    DeviceName = g.Key.DeviceName,
                                    GlobalName = g.Key.GlobalName,
                                    NetworkDeviceType = g.Key.NetworkDeviceType,
                                    OperationalStatus = g.Key.OperationalStatus,
                                    ReceiveBytes = g.Sum(item => item.ReceiveBytes),
                                    SendBytes = g.Sum(item => item.SendBytes)
                                };

                    if (groupedEntries != null && groupedEntries.Count() != 0)
                    {
                        // Materialising the grouped query makes the rows plain objects that stay
                        // unchanged in the buffer.
                        List<NetworkEntity> newEntryList = groupedEntries.ToList<NetworkEntity>();

                        foreach (NetworkEntity entria in newEntryList)
                        {
                            if (!string.IsNullOrEmpty(entria.DeviceName))
                            {
                                // The buffer only grows here; it is emptied by CalculateDeltaData
                                // or filtered by DeleteRepeatData.
                                _entityInfo.Add(entria);
                            }
                        }
                    }
                }
            }//lock
        }

        /// <summary>
        /// to get the vendor id and the device id from the device id string
        /// </summary>
        /// <param name="deviceID">the device id string</param>
        /// <param name="vendorId">the found vendor id</param>
        /// <param name="devId">the found device id</param>
        /// <returns>whether both ids were found</returns>
        private bool IsNonVirtualDriver(String deviceID, ref String vendorId, ref String devId)
        {
            // Returns true only when the upper-cased string holds a 17-character match of the form
            // VEN_xxxx&DEV_xxxx. For the made-up input pci\ven_1a2b&dev_3c4d the ids become 1A2B
            // and 3C4D. When there is no match the ref arguments are left untouched.
            bool boolRes = false;

            try
            {
                if (!String.IsNullOrEmpty(deviceID))
                {
                    Match match = Regex.Match(deviceID.ToUpperInvariant(), "VEN_[0-9|A-F]{4}&DEV_[0-9|A-F]{4}");
                    if (match.Success)
                    {
                        // Skips the four characters of "VEN_" to take the vendor digits; the
                        // device id is the last four characters of the match.
                        vendorId = match.Value.Substring(4, 4);
                        devId = match.Value.Substring(match.Value.Length - 4, 4);
                        boolRes = true;
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                vendorId = String.Empty;
                devId = String.Empty;
            }
            catch (Exception)
            {
                boolRes = false;
            }

            return boolRes;
        }

        /// <summary>
        /// Delete the repeat data in memory
        /// </summary>
        public void DeleteRepeatData()
        {
            // The timestamp is computed the same way as in MonitorMemory, as whole UTC seconds
            // since the epoch.
            lock (_loggingLocker)
            {
                DateTime curTime = DateTime.UtcNow;
                DateTime mindate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                TimeSpan utcNow = curTime - mindate;

                long cmpTimeStamp = utcNow.Ticks / 10000000;

                if (_entityInfo != null)
                {
                    // Keeps only samples stamped strictly before the current second. After the
                    // clock is set back to 1000, samples stamped 1005 and 1010 are dropped and one
                    // stamped 990 stays, so rows that now lie in the future cannot distort the
                    // deltas.
                    _entityInfo = _entityInfo.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
                }
            }

            // The two locks are taken one after the other, never nested, so this method cannot
            // deadlock with SaveEntityInfo, which holds the saving lock after CalculateDeltaData
            // has released the logging lock.
            lock (_savingLocker)
            {
                DateTime nowTime = DateTime.UtcNow;
                DateTime mindate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long curNowTimeStamp = (nowTime - mindate).Ticks / 10000000;
                // Hands the current time, the file prefix and the second count to
                // CommonFunction.DeleteFiles while no save is writing.
                CommonFunction.DeleteFiles(nowTime, FILE_FILTER, curNowTimeStamp);
            }
        }

        /// <summary>
        /// calculate the delta
        /// </summary>
        /// <returns></returns>
        private List<NetworkEntity> CalculateDeltaData()
        {
            lock (_loggingLocker)
            {
                // The buffer is copied and cleared under the lock, so samples from later ticks go
                // into the cleared list and are not counted in this pass.
                NetworkEntity[] tempArr = _entityInfo.ToArray();
                _entityInfo.Clear();

                List<NetworkEntity> entityList = new List<NetworkEntity>();

                // Groups by adapter identity only (name, GlobalName, type), so one group holds
                // that adapter's samples from every tick and every status.
                var groupList =
                    (from entity in tempArr
                     group entity by new
                     {
                         entity.DeviceName,
                         entity.GlobalName,
                         entity.NetworkDeviceType
                     }
                         into g
                         select g
                      ).ToList();

                if (groupList != null && groupList.Count > 0)
                {
                    for (int groupIndex = 0; groupIndex < groupList.Count; groupIndex++)
                    {
                        List<NetworkEntity> entryList = groupList[groupIndex].AsEnumerable<NetworkEntity>().ToList<NetworkEntity>();
                        if (entryList != null && entryList.Count > 0)
                        {
                            // Ordering by time lets each sample be compared with the one just
                            // before it.
                            List<NetworkEntity> orderByEntryList = entryList.OrderBy(item => item.TimeStamp).ToList();
                            if (orderByEntryList != null && orderByEntryList.Count != 0)
                            {
                                //get the first one
                                long lastReceiveBytes = 0;
                                long lastSendBytes = 0;

                                bool lastOperationalStatus = false;

                                for (int entryIndex = 0; entryIndex < orderByEntryList.Count; entryIndex++)
                                {
                                    // The newest sample of each adapter goes back into the buffer
                                    // as the baseline for the next save. There it is the first
                                    // sample, so it only sets the baseline again and its bytes are
                                    // not counted twice.
                                    if (entryIndex == orderByEntryList.Count - 1)
                                    {
                                        _entityInfo.Add(orderByEntryList[entryIndex]);
                                    }

                                    // An up sample that follows a down sample, or comes first,
                                    // only sets the baseline and gives no row. A down sample after
                                    // an up one gives one closing row and marks the adapter down,
                                    // and later down samples are skipped. Trace with received
                                    // bytes: up 1000 at 60 gives no row; up 1500 at 120 gives 500;
                                    // down 1500 at 180 gives 0; up 1600 at 240 gives no row and
                                    // becomes the next baseline.
                                    if (orderByEntryList[entryIndex].OperationalStatus.ToLowerInvariant().Equals("up") && !lastOperationalStatus)
                                    {
                                        lastReceiveBytes = orderByEntryList[entryIndex].ReceiveBytes;
                                        lastSendBytes = orderByEntryList[entryIndex].SendBytes;
                                        lastOperationalStatus = true;
                                        continue;
                                    }
                                    else if (!orderByEntryList[entryIndex].OperationalStatus.ToLowerInvariant().Equals("up"))
                                    {
                                        if (lastOperationalStatus)
                                        {
                                            lastOperationalStatus = false;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    NetworkEntity deltaEntity = new NetworkEntity();
                                    deltaEntity.TimeStamp = orderByEntryList[entryIndex].TimeStamp;
                                    deltaEntity.DeviceName = orderByEntryList[entryIndex].DeviceName;
                                    deltaEntity.GlobalName = orderByEntryList[entryIndex].GlobalName;
                                    deltaEntity.NetworkDeviceType = orderByEntryList[entryIndex].NetworkDeviceType;
                                    // The delta is the current total minus the previous sample's
                                    // total, and the previous values are then moved forward to
                                    // this sample.
                                    deltaEntity.ReceiveBytes = orderByEntryList[entryIndex].ReceiveBytes - lastReceiveBytes;
                                    deltaEntity.SendBytes = orderByEntryList[entryIndex].SendBytes - lastSendBytes;
                                    lastReceiveBytes = orderByEntryList[entryIndex].ReceiveBytes;
                                    lastSendBytes = orderByEntryList[entryIndex].SendBytes;

                                    if (!string.IsNullOrEmpty(deltaEntity.DeviceName))
                                    {
                                        //protect the negetive
                                        if (deltaEntity.SendBytes < 0)
                                        {
                                            deltaEntity.SendBytes = 0;
                                        }

                                        if (deltaEntity.ReceiveBytes < 0)
                                        {
                                            deltaEntity.ReceiveBytes = 0;
                                        }
                                        entityList.Add(deltaEntity);
                                    }
                                }//for
                            }
                        }
                    }
                }

                return entityList;
            }//lock
        }

        /// <summary>
        /// save logged data into disk
        /// </summary>
        private void SaveEntityInfo()
        {
            // This check runs without the lock; CalculateDeltaData then takes the lock before it
            // reads the buffer.
            if (_entityInfo != null && _entityInfo.Count > 0)
            {
                //get the delta data
                try
                {
                    // Draining happens before the write, so if writing fails these deltas are not
                    // put back into the buffer.
                    List<NetworkEntity> entityList = CalculateDeltaData();
                    if (entityList == null || entityList.Count == 0)
                    {
                        // With no deltas nothing is written, and the buffer keeps only the
                        // baseline samples put back by CalculateDeltaData.
                        return;
                    }

                    lock (_savingLocker)
                    {
                        // One file per UTC day, named from the prefix, the UTC date as yyyyMMdd
                        // and the .dat extension.
                        string logFileName = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                        string dataFolderPath = CommonFunction.GetDataFolder();
                        dataFolderPath = Path.Combine(dataFolderPath, logFileName);

                        //get the file information
                        bool isEmptyFile = false;

                        // isEmptyFile is true when the file already exists, and in that case the
                        // header line is not written again.
                        if (File.Exists(dataFolderPath))
                        {
                            isEmptyFile = true;
                        }

                        // tryIndex runs from 1 to 4, giving at most four write attempts.
                        for (int tryIndex = 1; tryIndex < 5; tryIndex++)//try up to 4 times
                        {
                            try
                            {
                                //build the string
                                StringBuilder infoBuilder = new StringBuilder();

                                if (!isEmptyFile)
                                {
                                    // The header puts sendBytes before receiveBytes, the same
                                    // order the rows below use.
                                    infoBuilder.Append("timeStamp\tname\tglobalName\tnetworkDeviceType\tsendBytes\treceiveBytes");
                                    infoBuilder.Append("\r\n");
                                }

                                for (int entityIndex = 0; entityIndex < entityList.Count; entityIndex++)
                                {
                                    // Each row has six tab-separated fields: seconds timestamp,
                                    // device name, GlobalName (empty here), type letter, sent
                                    // bytes and received bytes, ending with CRLF.
                                    infoBuilder.Append(entityList[entityIndex].TimeStamp.ToString()).Append("\t");
                                    infoBuilder.Append(entityList[entityIndex].DeviceName).Append("\t");
                                    infoBuilder.Append(entityList[entityIndex].GlobalName).Append("\t");
                                    infoBuilder.Append(entityList[entityIndex].NetworkDeviceType).Append("\t");
                                    infoBuilder.Append(entityList[entityIndex].SendBytes.ToString()).Append("\t");
                                    infoBuilder.Append(entityList[entityIndex].ReceiveBytes.ToString());
                                    infoBuilder.Append("\r\n");
                                }

                                //anti-tamper instance
                                AntiTamper anti = new AntiTamper();
                                // The full text is rebuilt on every attempt and passed to
                                // AntiTamper.UpdateLogFile with the target path.
                                anti.UpdateLogFile(dataFolderPath, infoBuilder.ToString(), true);

                                //delete all log over 30 days
                                CommonFunction.DeleteFiles(FILE_FILTER, 30);

                                //remove the log files while the folder size > 10MB
                                CommonFunction.CheckFilesSize(FILE_FILTER, 10);

                                //finish the loop
                                break;
                            }
                            catch (System.IO.IOException) //maybe the file is occupied by other thread.
                            {
                                // Waits 150 ms before the next attempt; after the fourth failure
                                // the loop ends and this batch is not written.
                                Thread.Sleep(150);
                                continue;
                            }
                            catch (Exception)
                            {
                                // Any error other than an IOException stops the attempts at once,
                                // and the batch is not written.
                                break;
                            }
                        }//for
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
