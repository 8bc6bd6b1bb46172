/*
 * Client-side proxy for the high-privilege common-function service, connected over a named pipe.
 * Every contract method passes its arguments to the same-named operation on the WCF Channel and
 * returns its result; ref parameters come back filled in by the server. WaitForWcf is the entry
 * point for getting a usable proxy: it keeps building and opening instances until one connects or
 * it runs out of attempts. The caller then makes contract calls on the opened instance it gets
 * back.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using WelbeLio;
using System.ServiceModel.Channels;

namespace CommonPluginBL.WCF
{
    public class HighPrivilegeCommonFuncProxy : ClientBase<IHighPrivilegeCommonFuncServiceContract>, IHighPrivilegeCommonFuncServiceContract
    {
        /// <summary>
        /// Send and receive timeouts are set to TimeSpan.MaxValue, so long-blocking operations such
        /// as WaitForProcessExit never time out on the client side. The address comes from the same
        /// AgentWcfHost type that the service host derives from, so client and host use the same
        /// endpoint.
        /// </summary>
        public HighPrivilegeCommonFuncProxy() : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
    WelbeLio.WcfHelper.AgentWcfHost<HighPrivilegeCommonFunc, IHighPrivilegeCommonFuncServiceContract>.EndpointAddress())
        { }

        #region IHighPrivilegeCommonFuncServiceContract 成员

        public System.Collections.Generic.List<string> GetBatteryInstanceName()
        {
            return Channel.GetBatteryInstanceName();
        }

        public System.Collections.Generic.List<string> GetAndSendBatteryInformation()
        {
            return Channel.GetAndSendBatteryInformation();
        }

        public object BatteryModule(string method)
        {
            return Channel.BatteryModule(method);
        }

        /// <summary>
        /// Returns only when the service call completes, which can be after the target process
        /// exits.
        /// </summary>
        public void WaitForProcessExit(int ProcessID, int HostProcessID)
        {
            Channel.WaitForProcessExit(ProcessID, HostProcessID);
        }

        public bool IsSupportPen()
        {
            return Channel.IsSupportPen();
        }

        public void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID)
        {
            Channel.CreateProcessInConsoleSessionEx(fileName, commandLine, workDirecotry, waitExist, HostProcessID);
        }

        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            Channel.CreateProcessInConsoleSession(fileName, commandLine, workDirecotry, waitExist);
        }

        public bool GetModelName(ref string strModelName)
        {
            return Channel.GetModelName(ref strModelName);
        }

        public bool IsInternertConnected()
        {
            return Channel.IsInternertConnected();

        }

        public string[] GetHDDInfoForOCC()
        {
            return Channel.GetHDDInfoForOCC();
        }

        public bool GetSerialNumber(ref string strSerialNumber)
        {
            return Channel.GetSerialNumber(ref strSerialNumber);
        }

        public bool GetServiceTag(ref string strServiceTag)
        {
            return Channel.GetServiceTag(ref strServiceTag);
        }

        public bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            return Channel.GetIPAddress(ref strIP, ref strGateway, ref strPing, ref strMAC);
        }

        public bool SetRegistryValue(string strItem, string strValue)
        {
            return Channel.SetRegistryValue(strItem, strValue);
        }

        public bool SetMetricsRegistryValue(string strItem, ref string GUID)
        {
            return Channel.SetMetricsRegistryValue(strItem, ref GUID);
        }


        public System.Collections.Generic.Dictionary<WelbeLio.HighPrivilegeCommonFunc.BatteryType, WelbeLio.HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth()
        {
            return Channel.GetBatteryHealth();
        }

        public System.Collections.Generic.Dictionary<WelbeLio.HighPrivilegeCommonFunc.BatteryType, double> GetEstimatedChargeRemaining()
        {
            return Channel.GetEstimatedChargeRemaining();
        }

        public void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            Channel.GetProcessorInfo(ref cpuInfo, ref clockSpeed);
        }

        public void GetSystemMemory(ref string strInstalledMemory)
        {
            Channel.GetSystemMemory(ref strInstalledMemory);
        }

        public void GetCachMemory(ref string strCacheMemory)
        {
            Channel.GetCachMemory(ref strCacheMemory);
        }

        public void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            Channel.GetComputerSystemInfo(ref strManufacturer, ref strModel);
        }

        public void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
            Channel.GetBIOSInfo(ref strSerialNumber, ref strBIOSVer);
        }

        public void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
            Channel.GetOperatingSystemInfo(ref strOS, ref strSystemType);
        }

        public void GetMeVerInfo(ref string strOemInfo)
        {
            Channel.GetMeVerInfo(ref strOemInfo);
        }

        public void ExecuteWinSchtasksExe(string arguments)
        {
            Channel.ExecuteWinSchtasksExe(arguments);
        }

        public bool DeleteRegistryValue(string strValue)
        {
            return Channel.DeleteRegistryValue(strValue);
        }

        public bool DeleteRegistrySubKeyTree(string strValue)
        {
            return Channel.DeleteRegistrySubKeyTree(strValue);
        }

        public bool LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            return Channel.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
        }

        public bool DeleteFile(string strFilePath)
        {
            return Channel.DeleteFile(strFilePath);
        }

        public bool DeleteFiles(string strFilePath)
        {
            return Channel.DeleteFiles(strFilePath);
        }

        public int CheckWin7RecoveryPartition()
        {
            return Channel.CheckWin7RecoveryPartition();
        }

        public bool IsSSD(uint index, ref bool bIsSSD)
        {
            return Channel.IsSSD(index, ref bIsSSD);
        }

        public void GetOSCaption(ref string strOSCaption)
        {
            Channel.GetOSCaption(ref strOSCaption);
        }

        public void StartVTProcess()
        {
            Channel.StartVTProcess();
        }

        /// <summary>
        /// Makes up to 50 attempts to open a new proxy, sleeping 500 ms after each failure, so a
        /// service that never comes up costs about 25 seconds. On success, instance holds the
        /// opened proxy and the method returns true. After 50 failures, instance holds a fresh
        /// proxy that was never opened, and the method returns false.
        /// </summary>
        public static bool WaitForWcf(ref HighPrivilegeCommonFuncProxy instance)
        {
            bool alreadyStart = false;
            int count = 0;
            instance = new HighPrivilegeCommonFuncProxy();
            for (; count < 50; count++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A proxy whose Open failed is left faulted and cannot be opened again. It is
                    // aborted and replaced so that the next attempt starts from a new channel.
                    instance.Abort();
                    instance = new HighPrivilegeCommonFuncProxy();
                    System.Threading.Thread.Sleep(500);
                    continue;
                }
                break;
            }
            // The break exits the loop with count still below 50. Example: a failure, a failure,
            // then success leaves count at 2 after 1 second of sleeping, so the method returns
            // true. Only 50 failures bring count to 50.
            if (count != 50)
            {
                alreadyStart = true;
            }
            return alreadyStart;
        }



        #endregion
    }
}
