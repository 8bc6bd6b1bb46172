/*
 * Samples system memory on a timer and appends the samples to daily tab-separated files.
 * ModuleInit starts the shared MonMemory instance once plugins report loaded and initialized. Each
 * timer tick takes total physical memory from WMI and two "Memory" performance counters, builds a
 * MemoryEntity, and adds it to a list guarded by _loggingLocker. SaveData takes everything in that
 * list under the lock, then writes it under _savingLocker. A system time-change message makes
 * MonMemory drop samples stamped at or after the new current time and pass that time to
 * CommonFunction.DeleteFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Data;
using PELVOVANTmToolkit.PubSub;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
namespace CyvaVel
{
	/// <summary>
	/// One memory sample, stored as one row of the data file; all fields start at zero.
	/// </summary>
	public class MemoryEntity
	{
		/// <summary>
		/// Whole seconds since the Unix epoch in UTC, as computed in MonitorMemory.
		/// </summary>
		public Int64 TimeStamp { get; set; }
		public Int32 AvailableMBytes { get; set; }
		public Int32 PercentCommiteedBytesInUse { get; set; }
		/// <summary>
		/// Total installed physical memory in megabytes, rounded up (see GetTotalPhysicalMemory).
		/// </summary>
		public Int32 TotalMBytes { get; set; }

		public MemoryEntity()
		{
			TimeStamp = 0;
			AvailableMBytes = 0;
			PercentCommiteedBytesInUse = 0;
			TotalMBytes = 0;
		}
	}

	[Export(typeof (MonMemory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IPlugin))]
	public class MonMemory : IPlugin
	{
		#region Fields

		private const string FILE_FILTER = "MonMem";

		private const string AVAILABLE_MBYTES_COUNTER_NAME = "Available MBytes";
		private const string COMMITTED_BYTES_IN_USE_COUNTER_NAME = "% Committed Bytes In Use";

		/// <summary>
		/// Fires CallbackFunction after 30 seconds and then every _interval milliseconds; it stays
		/// null if Start fails.
		/// </summary>
		private Timer _entityTimer = null;
		/// <summary>
		/// Pending samples not yet written; created on the first tick and replaced by a filtered
		/// copy in DeleteRepeatData.
		/// </summary>
		private List<MemoryEntity> _entityInfo = null;
		private Int32 _interval;
		/// <summary>
		/// Guards _entityInfo and the performance counters; _savingLocker separately serializes the
		/// file writes and the file deletes.
		/// </summary>
		private object _loggingLocker = new object();
		private object _savingLocker = new object();
		private ManagementObjectSearcher _searcher = null;
		private Dictionary<string, PerformanceCounter> _performanceCounterDic = new Dictionary<string, PerformanceCounter>();

		#endregion //Fields

		#region Constructors

		public MonMemory()
		{
		}

		#endregion //Constructors

		#region Public Methods

		public void SaveData(bool shutdown = false)
		{
			SaveEntityInfo();
		}

		/// <summary>
		/// The interval comes from the "MonMemoryInterval" config value, defaulting to 60000 ms;
		/// any exception is swallowed, leaving the monitor unstarted.
		/// </summary>
		public void Start()
		{
			try
			{
				TimerCallback timerDelegate = new TimerCallback(CallbackFunction);
				ParseConfig config = new ParseConfig();
				_interval = config.GetConfigInterval("MonMemoryInterval", 60000);
				_entityTimer = new Timer(timerDelegate, null, 30000, _interval);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Keeps only samples stamped strictly before now: if the clock is set back to second 1000,
		/// a sample stamped 1500 is removed.
		/// </summary>
		public void DeleteRepeatData()
		{
			lock (_loggingLocker)
			{
				var utcNow = DateTime.UtcNow;
				var tempTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				TimeSpan span = (utcNow - tempTime);
				// Ticks are 100 ns, so dividing by 10,000,000 gives whole seconds since the epoch.
				Int64 cmpTimeStamp = span.Ticks / 10000000L;

				if (_entityInfo != null)
				{
					_entityInfo = _entityInfo.Where(i => i.TimeStamp < cmpTimeStamp).ToList();
				}
			}

			lock (_savingLocker)
			{
				var utcNow = DateTime.UtcNow;
				var tempTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				TimeSpan span = (utcNow - tempTime);
				Int64 tempDate = span.Ticks / 10000000L;
				CommonFunction.DeleteFiles(utcNow, FILE_FILTER, tempDate);
			}
		}

		#endregion //Public Methods

		#region Private Methods

		/// <summary>
		/// Copies and clears the list in one locked step, so samples taken during the write go into
		/// the next save.
		/// </summary>
		private void SaveEntityInfo()
		{
			if (_entityInfo != null && _entityInfo.Count > 0)
			{
				try
				{
					Array array;
					lock (_loggingLocker)
					{
						array = _entityInfo.ToArray();
						_entityInfo.Clear();
					}

					lock (_savingLocker)
					{
						// The file is named from the UTC date at write time, not at sample time.
						var fileName = FILE_FILTER + DateTime.UtcNow.ToString("yyyyMMdd") + ".dat";
						string dataFolder = CommonFunction.GetDataFolder();
						string file = Path.Combine(dataFolder, fileName);
						bool hasHeader = false;
						// A header row is written only when the file does not exist yet.
						if (File.Exists(file))
						{
							hasHeader = true;
						}
						// Makes up to four attempts: an IOException waits 150 ms and retries, and
						// any other exception gives up, losing the copied samples.
						for (int count = 1; count < 5; count++)
						{
							try
							{
								StringBuilder stringBuider = null;
								stringBuider = new StringBuilder();
								if (!hasHeader)
								{
									stringBuider.Append("timeStamp\ttotalMBytes\tavailableMBytes\tpercentCommittedBytesInUse");
									stringBuider.Append("\r\n");
								}

								for (int j = 0; j < array.Length; j++)
								{
									MemoryEntity item = (MemoryEntity)array.GetValue(j);
									stringBuider.Append(item.TimeStamp.ToString()).Append("\t");
									stringBuider.Append(item.TotalMBytes.ToString()).Append("\t");
									stringBuider.Append(item.AvailableMBytes.ToString()).Append("\t");
									stringBuider.Append(item.PercentCommiteedBytesInUse.ToString());
									stringBuider.Append("\r\n");
								}

								var antiTamper = new AntiTamper();
								antiTamper.UpdateLogFile(file, stringBuider.ToString(), true);
								// Housekeeping runs only after a successful write.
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
				{
				}
			}
		}

		private void CallbackFunction(object statrInfo)
		{
			MonitorMemory();
		}

		private void MonitorMemory()
		{
			if (_entityInfo == null)
			{
				_entityInfo = new List<MemoryEntity>();
			}

			lock (_loggingLocker)
			{
				try
				{
					// Both counters are created once, on the first tick when the dictionary is
					// empty.
					if (_performanceCounterDic == null || _performanceCounterDic.Count == 0)
					{
						if (!_performanceCounterDic.ContainsKey(AVAILABLE_MBYTES_COUNTER_NAME))
						{
							var performanceCounter = new PerformanceCounter("Memory", AVAILABLE_MBYTES_COUNTER_NAME);
							_performanceCounterDic.Add(AVAILABLE_MBYTES_COUNTER_NAME, performanceCounter);
						}
						if (!_performanceCounterDic.ContainsKey(COMMITTED_BYTES_IN_USE_COUNTER_NAME))
						{
							var performanceCounter = new PerformanceCounter("Memory", COMMITTED_BYTES_IN_USE_COUNTER_NAME);
							_performanceCounterDic.Add(COMMITTED_BYTES_IN_USE_COUNTER_NAME, performanceCounter);
						}
					}

					var utcNow = DateTime.UtcNow;
					var tempTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
					TimeSpan span = (utcNow - tempTime);
					Int64 tempDate = span.Ticks / 10000000L;

					var entity = new MemoryEntity();
					entity.TimeStamp = tempDate;

					var power = 0;
					GetTotalPhysicalMemory(ref power);
					entity.TotalMBytes = power;
					bool legalCounter = true;
					foreach (KeyValuePair<string, PerformanceCounter> pair in _performanceCounterDic)
					{
						try
						{
							switch (pair.Key)
							{
								case AVAILABLE_MBYTES_COUNTER_NAME:
									// The float reading is truncated toward zero when cast to
									// Int32.
									entity.AvailableMBytes = (Int32)pair.Value.NextValue();
									break;
								case COMMITTED_BYTES_IN_USE_COUNTER_NAME:
									entity.PercentCommiteedBytesInUse = (Int32)pair.Value.NextValue();
									break;
								default:
									break;
							}
						}
						catch
						{
							legalCounter = false;
						}
					}
					// A sample is kept only if total memory was read and no counter read threw.
					if (power != 0)
					{
						if (legalCounter)
						{
							_entityInfo.Add(entity);
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Leaves the argument unchanged if the searcher cannot be created, and sets it to 0 if the
		/// query fails.
		/// </summary>
		private void GetTotalPhysicalMemory(ref Int32 totalPhysicalMemory)
		{
			if (_searcher == null)
			{
				try
				{
					var searchObj = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
					_searcher = new ManagementObjectSearcher(searchObj);
				}
				catch
				{
					_searcher = null;
				}
			}
			if (_searcher != null)
			{
				try
				{
					UInt64 rTemp = 0;
					foreach (ManagementObject share in _searcher.Get())
					{
						// Sums Capacity, in bytes, over every memory module.
						rTemp += Convert.ToUInt64(share.Properties["Capacity"].Value);
					}
					// Integer division gives KiB, then ceiling of MiB: 1572864 bytes → 1536 → 1.5
					// → 2.
					double ceiP = Math.Ceiling(Convert.ToDouble(rTemp / 1024) / 1024);
					totalPhysicalMemory = Convert.ToInt32(ceiP);
				}
				catch
				{
					totalPhysicalMemory = 0;				
				}
			}
		}

		#endregion //Private Methods
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IModuleInit))]
	class ModuleInit : IModuleInit
	{
		#region Constants

		private const int WM_TIMECHANGE = 0x001E;

		#endregion // Constants

		#region Implementation of IModuleInit

		/// <summary>
		/// Handlers run on background dispatch; WM_TIMECHANGE is registered with AppCore so that it
		/// arrives as an EventPublishXME.
		/// </summary>
		public void Initialize(IntPtr mainWindowHandle)
		{
			IsInitialized = true;

			CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded, DispatchThread.BackgroundExecute);
			CrossModuleCommunication<EventPublishXME>.Subscribe(ReveiveSystemevent, DispatchThread.BackgroundExecute);

			AppCore.SetMessageList(WM_TIMECHANGE);
		}

		/// <summary>
		/// Returns the AntiTamper encryption of the given string.
		/// </summary>
		public string ValidateModule(string validStr)
		{
			var antiTamper = new AntiTamper();
			var secret = antiTamper.Encrypt(validStr);
			return secret;
		}

		public bool IsInitialized { get; set; }
		#endregion

		/// <summary>
		/// Starts the monitor only when the message reports both load and initialization.
		/// </summary>
		private void SignalPluginsLoaded(PluginLoadXME obj)
		{
			if (obj.InitializedEvent && obj.LoadEvent)
			{
				var aapEvent = AppCore.ApplicationService.GetInstanceOf<MonMemory>();
				if (aapEvent != null)
				{
					aapEvent.Start();
				}
			}
		}

		/// <summary>
		/// Reacts only to the time-change message on the "SystemEvent" target.
		/// </summary>
		private void ReveiveSystemevent(EventPublishXME obj)
		{
			if (obj.EventTarget == "SystemEvent" && obj.Msg == WM_TIMECHANGE)
			{
				var aapEvent = AppCore.ApplicationService.GetInstanceOf<MonMemory>();
				if (aapEvent != null)
				{
					aapEvent.DeleteRepeatData();
				}
			}
		}
	}
}
