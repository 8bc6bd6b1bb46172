/*
 * Samples per-processor CPU usage on a timer and writes the samples to a daily tab-separated data
 * file. Start creates the timer, whose callback reads every "% Processor Time" counter into an
 * in-memory list, and SaveData drains that list into the file. Two locks split the work: one
 * guards the list and counter set, the other guards file access, so sampling is blocked only while
 * the list is copied and cleared. DeleteRepeatData, run after a clock change, prunes both the list
 * and the files.
 */
namespace FenmeTix
{
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using System.Threading;

    [Export(typeof(IPlugin))]
    [Export(typeof(MonProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MonProcessor : IPlugin
    {
        /// <summary>
        /// Prefix of every data file name; it is also passed to the CommonFunction helpers to
        /// select which files they delete or trim.
        /// </summary>
        private const string FILE_FILTER = "MonPsor";
        private System.Threading.Timer _entityTimer;
        /// <summary>
        /// Samples awaiting SaveEntityInfo; the list is created on the first timer tick, so it is
        /// null until then.
        /// </summary>
        private List<UsageEntiry> _entityInfo;
        private List<PerformanceCounter> _performanceCounterList = new List<PerformanceCounter>();
        private int _interval;
        private Object _loggingLocker = new Object();
        private Object _savingLocker = new Object();

        public MonProcessor()
        {
        }

        public void SaveData(bool shutdown = false)
        {
            this.SaveEntityInfo();
        }

        public void Start()
        {
            try
            {
                TimerCallback callback = new TimerCallback(CallbackFunction);
                ParseConfig configMeasure = new ParseConfig();

                _interval = configMeasure.GetConfigInterval("MonProcessorInterval", 60000);
                // The first sample comes 50 seconds after Start, then one every _interval ms
                // (config key MonProcessorInterval, default 60000); any failure here is swallowed
                // and leaves no timer.
                _entityTimer = new System.Threading.Timer(callback, null, 50000, _interval);

            }
            catch (System.Exception)
            {
                ;
            }
        }

        public void DeleteRepeatData()
        {
            #region delete repeat data in memory
            lock (this._loggingLocker)
            {
                DateTime utcNow = DateTime.UtcNow;
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Current time as whole seconds since the Unix epoch, the same unit as
                // UsageEntiry.TimeStamp.
                long cmpTimeStamp = (long)((utcNow - startTime).TotalSeconds);

                // Keeps only samples stamped strictly before now; after the clock is moved back,
                // e.g. from 1000 to 400, a sample stamped 950 lies in the future and is dropped.
                if (_entityInfo != null)
                    this._entityInfo = _entityInfo.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
            }
            #endregion

            #region delete files of last
            // The saving lock keeps this from running while SaveEntityInfo is writing a file.
            lock (this._savingLocker)
            {
                DateTime utcNow = DateTime.UtcNow;
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long cmpTimeStamp = (long)((utcNow - startTime).TotalSeconds);

                CommonFunction.DeleteFiles(utcNow, FILE_FILTER, cmpTimeStamp);
            }
            #endregion
        }

        #region non-public members
        private void SaveEntityInfo()
        {
            if (_entityInfo != null && _entityInfo.Count > 0)
            {
                try
                {
                    Array array = null;
                    // The list is copied and emptied under the logging lock so the timer callback
                    // can keep adding samples while the copy is written out.
                    lock (this._loggingLocker)
                    {
                        array = _entityInfo.ToArray();
                        _entityInfo.Clear();
                    }

                    lock (this._savingLocker)
                    {
                        // One file per UTC day, named from the prefix, yyyyMMdd and .dat, in the
                        // folder returned by CommonFunction.GetDataFolder.
                        string filename = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
                        string dataFolder = CommonFunction.GetDataFolder();
                        string filepath = Path.Combine(dataFolder, filename);

                        // This is checked once before the retries, so the header line is written
                        // only when the day's file did not yet exist.
                        bool fileExist = false;
                        if (File.Exists(filepath))
                        {
                            fileExist = true;
                        }

                        // On an IOException, up to four attempts, 150 ms apart.
                        for (int i = 1; i < 5; i++)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();

                                if (false == fileExist)
                                {
                                    sb.Append("timeStamp\tname\tpercentProcessorTime"); sb.Append("\r\n");
                                }

                                for (int j = 0; j < array.Length; j++)
                                {
                                    UsageEntiry entity = (UsageEntiry)array.GetValue(j);

                                    sb.Append(entity.TimeStamp.ToString()).Append("\t");
                                    // The aggregate _Total instance is stored as the short name t,
                                    // matched case-insensitively; other instance names are written
                                    // unchanged.
                                    sb.Append(entity.Name.ToLowerInvariant().Equals("_total") ? "t" : entity.Name).Append("\t");
                                    sb.Append(entity.PercentrocessorTime.ToString());

                                    sb.Append("\r\n");
                                }
                                AntiTamper entiryProtect = new AntiTamper();
                                entiryProtect.UpdateLogFile(filepath, sb.ToString(), true);

                                // remove 30 days ago files
                                CommonFunction.DeleteFiles(FILE_FILTER, 30);

                                // cut down file
                                CommonFunction.CheckFilesSize(FILE_FILTER, 10);

                                break;
                            }
                            catch (System.IO.IOException)
                            {
                                Thread.Sleep(150);
                            }
                            catch (System.Exception)
                            {
                                // Any non-IO failure ends the retries at once.
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    ;
                }
            }

        }

        private void CallbackFunction(Object statrInfo)
        {
            MonitorProcessorUsage();
        }

        private void MonitorProcessorUsage()
        {
            if (_entityInfo == null)
            {
                _entityInfo = new List<UsageEntiry>();
            }

            lock (this._loggingLocker)
            {
                // Counters are built only once; if creation fails before any counter is added, it
                // is retried on the next tick, but a partial set is kept as it is.
                if (_performanceCounterList.Count == 0)
                {
                    try
                    {
                        PerformanceCounterCategory cat = new PerformanceCounterCategory("Processor");
                        string[] instanceNames = cat.GetInstanceNames();

                        foreach (string name in instanceNames)
                        {
                            // One counter per Processor instance name, which covers each logical
                            // CPU plus _Total.
                            PerformanceCounter perCounter = new PerformanceCounter("Processor", "% Processor Time", name);
                            _performanceCounterList.Add(perCounter);
                        }
                    }
                    catch (System.Exception)
                    {
                        ;
                    }
                }

                if (_performanceCounterList != null && _performanceCounterList.Count > 0)
                {
                    DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // All counters read in one tick share a single timestamp.
                    long timestamp = (long)((DateTime.UtcNow - startTime).TotalSeconds);

                    foreach (PerformanceCounter counter in _performanceCounterList)
                    {
                        if (counter != null)
                        {
                            // NextValue on a fresh counter returns 0, so the first tick records
                            // zeros; the cast truncates, e.g. 37.8 becomes 37.
                            _entityInfo.Add(new UsageEntiry() {
                                TimeStamp = timestamp,
                                Name = counter.InstanceName,
                                PercentrocessorTime = (int)(counter.NextValue())});
                        }
                    }

                }
            }
        }


        #endregion
    }
}
