/*
 * Implements the high-privilege common-function service contract, with WCF creating one instance
 * per client session. Almost every operation passes its arguments to a helper
 * (SystemInformationWrapper, VCCommonFunc, Utilities, BatteryStatusFunction or BatteryManage) and
 * returns that helper's result, with ref parameters filled in by the helper. WaitForProcessExit
 * and CreateProcessInConsoleSessionEx do more: after their work they release the application state
 * manager's Test lock if it is held. CheckWin7RecoveryPartition keeps the only state that lasts
 * across calls, a cached value per session instance, and StartVTProcess runs under its own lock.
 */
using WelbeLio;
using StateManager = WelbeLio.StateManager;
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using System.Diagnostics;
using WelbeLio.Log;
using MiteVel.Utilities.KeyUtilities;

namespace CommonPluginBL.WCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class HighPrivilegeCommonFunc
        : IHighPrivilegeCommonFuncServiceContract
    {
        /// <summary>
        /// Cached result of GetWin7RecoveryPartition for this session's instance. The starting
        /// value 8 also means "query again": CheckWin7RecoveryPartition calls the helper whenever
        /// the field still holds 8.
        /// </summary>
        private int _recoveryPartitionState = 8;
        /// <summary>
        /// Guards the read and update of _recoveryPartitionState. It is an instance field, so it
        /// only orders concurrent calls that reach the same session instance.
        /// </summary>
        private object _p1Object = new object();
        /// <summary>
        /// Per-instance lock for StartVTProcess, so overlapping calls on one session start the
        /// process one at a time.
        /// </summary>
        private object _startVILock = new object();
        #region IHighPrivilegeCommonFuncServiceContract 成员

        /// <summary>
        /// Blocks the service call until the given process exits, then frees the Test lock. If the
        /// process cannot be found, it does not wait and frees the lock at once.
        /// </summary>
        public void WaitForProcessExit(int ProcessID, int HostProcessID)
        {
			bool existProcess = true;
			Process o = null;
			try
			{
				// Process.GetProcessById throws when no process has that id, for example one that
				// has already exited. The catch turns that into "nothing to wait for".
				o = Process.GetProcessById(ProcessID);
			}
			catch
			{
				existProcess = false;
			}
			if (o != null)
			{
				if (existProcess)
				{
					// Waits with no timeout, so the call stays blocked for as long as the target
					// process runs.
					o.WaitForExit();
				}

			}
			// Runs whether or not a wait happened. The IsLocked check means the release is only
			// attempted when the Test lock is actually held.
			if (WelbeLio.App.AppCore.StateManager.IsLocked(StateManager.LockType.Test))
			{
				WelbeLio.App.AppCore.StateManager.ReleaseLock(StateManager.LockType.Test);
			}
        }

        /// <summary>
        /// Same launch as CreateProcessInConsoleSession. The Test lock is released only after the
        /// launch call returns, so when waitExist makes that call wait, the lock is held until
        /// then.
        /// </summary>
        public void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID)
        {
            VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
			if (WelbeLio.App.AppCore.StateManager.IsLocked(StateManager.LockType.Test))
			{
				WelbeLio.App.AppCore.StateManager.ReleaseLock(StateManager.LockType.Test);
			}
        }

        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            VCCommonFunc.Instance.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
        }

        public bool GetModelName(ref string strModelName)
        {
            return SystemInformationWrapper.Instance.GetModelName(ref strModelName);
        }

        public bool IsInternertConnected()
        {
            return SystemInformationWrapper.IsInternertConnected();
        }

        public string[] GetHDDInfoForOCC()
        {
            return SystemInformationWrapper.GetHDDInfoForOCC();
        }

        public bool GetSerialNumber(ref string strSerialNumber)
        {
            return SystemInformationWrapper.GetSerialNumber(ref strSerialNumber);
        }

        public bool GetServiceTag(ref string strServiceTag)
        {
            return SystemInformationWrapper.GetServiceTag(ref strServiceTag);
        }

        public bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            return SystemInformationWrapper.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC);
        }
        public bool SetRegistryValue(string strItem, string strValue)
        {                                                              
            return VCCommonFunc.SetRegistryValue(strItem, strValue);
        }
        public bool SetMetricsRegistryValue(string strItem, ref string GUID)
        {
            return VCCommonFunc.SetMetricsRegistryValue(strItem, ref GUID);
        }

        public bool IsSupportPen()
        {
            return Utilities.IsSupportPen();
        }

        /// <summary>
        /// Each battery call builds a new BatteryStatusFunction, so no battery state is carried
        /// from one call to the next here.
        /// </summary>
        public System.Collections.Generic.Dictionary<WelbeLio.HighPrivilegeCommonFunc.BatteryType, WelbeLio.HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth()
        {
            BatteryStatusFunction inst = new BatteryStatusFunction();
            return inst.GetBatteryHealth();
        }

        public System.Collections.Generic.Dictionary<WelbeLio.HighPrivilegeCommonFunc.BatteryType, double> GetEstimatedChargeRemaining()
        {
            BatteryStatusFunction inst = new BatteryStatusFunction();
            return inst.GetEstimatedChargeRemaining();
        }

        public System.Collections.Generic.List<string> GetBatteryInstanceName()
        {
            BatteryStatusFunction inst = new BatteryStatusFunction();
            return inst.GetBatteryInstanceName();
        }

        public void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            SystemInformationWrapper.GetProcessorInfo(ref cpuInfo, ref clockSpeed);
        }

        public void GetSystemMemory(ref string strInstalledMemory)
        {
            SystemInformationWrapper.GetSystemMemory(ref strInstalledMemory);
        }

        public void GetCachMemory(ref string strCacheMemory)
        {
            SystemInformationWrapper.GetCachMemory(ref strCacheMemory);
        }

        public void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            SystemInformationWrapper.GetComputerSystemInfo(ref strManufacturer, ref strModel);
        }

        public void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
            SystemInformationWrapper.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer);
        }

        public void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
            SystemInformationWrapper.GetOperatingSystemInfo(ref strOS, ref strSystemType);
        }

        public void GetMeVerInfo(ref string strOemInfo)
        {
            SystemInformationWrapper.GetMeVerInfo(ref strOemInfo);
        }

        public void GetOSCaption(ref string strOSCaption)
        {
            SystemInformationWrapper.GetOSCaption(ref strOSCaption);
        }

        public void ExecuteWinSchtasksExe(string arguments)
        {
            VCCommonFunc.Instance.ExecuteWinSchtasksExe(arguments);
        }

        public bool DeleteRegistryValue(string strValue)
        {
            return VCCommonFunc.DeleteRegistryValue(strValue);
        }

        public bool DeleteRegistrySubKeyTree(string strValue)
        {
            return VCCommonFunc.DeleteRegistrySubKeyTree(strValue);
        }

        public bool LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            return VCCommonFunc.Instance.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
        }

        public bool DeleteFile(string strFilePath)
        {
            return VCCommonFunc.DeleteFile(strFilePath);
        }

        public bool DeleteFiles(string strFilePath)
        {
            return VCCommonFunc.DeleteFiles(strFilePath);
        }

        /// <summary>
        /// The helper query runs once per session while it returns something other than 8. Example:
        /// the first call finds 8 and queries, and the helper returns 2; later calls skip the
        /// query. The IsCheckP1Exist check still runs on every call.
        /// </summary>
        public int CheckWin7RecoveryPartition()
        {
            lock (_p1Object)
            {
                if (this._recoveryPartitionState.Equals(8))
                {
                    this._recoveryPartitionState = VCCommonFunc.Instance.GetWin7RecoveryPartition();
                }

                // When this check fails, the method returns 8 instead of the cached value, even if
                // a query has already stored a different one.
                if (!VCCommonFunc.IsCheckP1Exist())
                {
                    return 8;
                }
            }

            // Reached only when IsCheckP1Exist was true. This read happens after the lock has been
            // released.
            return this._recoveryPartitionState;
        }

        public bool IsSSD(uint index, ref bool bIsSSD)
        {
            return VCCommonFunc.Instance.IS_SSD(index, ref bIsSSD);
        }

        public System.Collections.Generic.List<string> GetAndSendBatteryInformation()
        {
            BatteryStatusFunction inst = new BatteryStatusFunction();
            return inst.GetAndSendBatteryInformation();
        }

        public object BatteryModule(string method)
        {
            BatteryManage inst = new BatteryManage();
            return inst.BatteryModule(method);
        }

        /// <summary>
        /// Serialized through _startVILock. Calls from other sessions use other instances and so
        /// other locks.
        /// </summary>
        public void StartVTProcess()
        {
            lock (_startVILock)
            {
                Utilities.StartVTProcess();
            }
        }

        #endregion
    }
}
