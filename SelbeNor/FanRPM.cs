/*
 * Samples the CPU fan speed and a priority value on a timer, keeps each reading in an in-memory
 * buffer, and appends the buffer as tab-separated rows to a daily data file when SaveData is
 * called. Start must run first, because it creates the timer that fills the buffer. The timer
 * callback, SaveData and DeleteRepeatData share the buffer under _loggingLocker, while file
 * writing and file deletion take turns on _savingLocker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.IO;
using System.Threading;
using System.Text;

using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Log;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;


namespace SelbeNor
{
    /// <summary>
    /// Shared creation gives one instance per container, so the FanRPM that ModuleInit fetches and
    /// starts is the same one the host asks to save.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PELVOVANTmToolkit.Plugins.IPlugin))]
    [Export(typeof(FanRPM))]
    public class FanRPM : IPlugin
    {
        /// <summary>
        /// Used both as the data file name prefix and as the filter handed to the file cleanup
        /// helpers.
        /// </summary>
        private const string FILE_FILTER = "FRpm";
        private System.Threading.Timer _entityTimer;
        /// <summary>
        /// Samples not yet written to disk; stays null until the first timer tick creates it.
        /// </summary>
        private List<RpmEntiry> _entityInfo;
        private int _interval;
        private object _loggingLocker = new object(); 
        private object _savingLocker = new object();

        public FanRPM()
        {
        }

        /// <summary>
        /// The shutdown flag does not change anything; every call flushes the buffer the same way.
        /// </summary>
        public void SaveData(bool shutdown = false)
        {
            SaveEntityInfo();
        }

        public void Start()
        {
            // Any failure here is swallowed, which leaves no timer and so no samples.
            try
            {
                TimerCallback CallbackFun = new TimerCallback(CallbackFunction);
                ParseConfig cf = new ParseConfig();
                // Reads the sampling period in milliseconds from the config key FanRpmInterval,
                // with 60000 when it is not set.
                _interval = cf.GetConfigInterval("FanRpmInterval", 60000);

                // The first tick comes 30 seconds after Start, then one tick every _interval
                // milliseconds.
                _entityTimer = new System.Threading.Timer(CallbackFun, null, 30000, _interval);
            }
            catch (Exception)
            { 
            }
        }
        
        public void DeleteRepeatData()
        {
            lock (_loggingLocker)
            {                
                var cmpTimeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;

                if (_entityInfo != null)
                {
                    // Keeps only samples stamped strictly before the current second; after the
                    // clock is set back, a sample at 1000 with now at 900 is dropped.
                    _entityInfo = _entityInfo.Where(i => i.TimeStamp < (cmpTimeStamp)).ToList();
                }
            }
            lock (_savingLocker)
            {
                var timeNow = DateTime.UtcNow;
                var timeStamp = (long)(timeNow - new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
                
                CommonFunction.DeleteFiles(timeNow, FILE_FILTER, timeStamp);
            }
        }

        private void SaveEntityInfo()
        {
            // A buffer that is null or empty writes nothing and creates no file.
            if (_entityInfo != null && _entityInfo.Count > 0)
            {
                try
                {
                    Array fanRpmArr = null;
                    lock (_loggingLocker)
                    {
                        // Copying and clearing under the logging lock lets the timer keep adding
                        // samples while the slower file work runs.
                        fanRpmArr = _entityInfo.ToArray();
                        _entityInfo.Clear();
                    }

                    lock (_savingLocker)
                    {
	                    // One file per UTC day, named FRpm plus the date as yyyyMMdd plus .dat.
	                    var fileName = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
	                    var FolderName = CommonFunction.GetDataFolder();
	                    FolderName = Path.Combine(FolderName, fileName);

	                    bool origPath = false;

	                    // Whether the file existed before decides whether the column header is
	                    // written.
	                    if (File.Exists(FolderName))
	                    {
	                        origPath = true;
	                    }

	                    // Allows up to four attempts.
	                    for (int loop = 1; loop < 5; loop++)
	                    {
	                        try
	                        {
	                            StringBuilder sb = new StringBuilder();

	                            if (!origPath)
	                            {
	                                sb.Append("timeStamp\trpm\tpriority");
	                                sb.Append("\r\n");
	                            }

	                            for (int loopInstance = 0; loopInstance < fanRpmArr.Length; loopInstance++)
	                            {
	                                var rpmInfo = (RpmEntiry)fanRpmArr.GetValue(loopInstance);
	                                sb.Append(rpmInfo.TimeStamp.ToString()).Append("\t");
	                                sb.Append(rpmInfo.RPM.ToString()).Append("\t");
	                                sb.Append(rpmInfo.Priority);

	                                sb.Append("\r\n");
	                            }

	                            AntiTamper at = new AntiTamper();
	                            at.UpdateLogFile(FolderName, sb.ToString(), true);
	                            // This cleanup runs only after a successful write.
	                            CommonFunction.DeleteFiles(FILE_FILTER, 30);
                                CommonFunction.CheckFilesSize(FILE_FILTER, 10);

	                            break;
	                        }
	                        catch (IOException)
	                        {
	                            // On an IOException the code waits 150 ms and retries, while any
	                            // other exception stops retrying. Samples from failed attempts are
	                            // not put back in the buffer.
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
                {
                }
            }
        }

        private void CallbackFunction(object statrInfo)
        {
            GetFanRpmAndPriority();
        }

        private void GetFanRpmAndPriority()
        {
            // The buffer is created lazily here, outside the lock.
            if (_entityInfo == null)
            {
                _entityInfo = new List<RpmEntiry>();
            }
            var unixtime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

            var timeStamp = (long)(DateTime.UtcNow - unixtime).TotalSeconds;

            lock (_loggingLocker)
            {
                try
                {
                    // A reading of -1 means no fan speed, so no sample is recorded for that tick.
                    var rpm = -1;
                    var bravafenUtilWrapper = new BravafenUtilsWrapper();

                    rpm = bravafenUtilWrapper.GetCPUFanRPM();
                    if (rpm != -1)
                    {
                        var prority = -1;
                        // When the priority call reports failure, -1 is stored.
                        if (!bravafenUtilWrapper.GetProrityFromVCCSetting(ref prority))
                        {
                            prority = -1;
                        }
                        _entityInfo.Add(new RpmEntiry()
                        {
                            TimeStamp = timeStamp,
                            RPM = rpm,
                            Priority = prority.ToString()
                        });
                    }

                    // A new wrapper is made and released on each tick, and an exception thrown
                    // earlier skips this release.
                    bravafenUtilWrapper.Uninitialize();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// One sample row, holding a Unix time in seconds, the fan speed, and the priority as text.
    /// </summary>
    public class RpmEntiry
    {
        public long TimeStamp { get; set; }
        public int RPM { get; set; }
        public string Priority { get; set; }
    }
}
