/*
 * Declares the WCF operations that other processes call on the administrator host. Many results
 * come back through ref parameters, which WCF sends with the reply so that the caller's variables
 * hold the host's values after the call. The ServiceKnownType declaration lets a List of strings
 * travel inside an object result; without it the serializer would reject that result as an unknown
 * type.
 */
using System.Collections.Generic;
using System.ServiceModel;
using WelbeLio.HighPrivilegeCommonFunc;

namespace CommonPluginBL.WCF
{
    /// <summary>
    /// The functions the administrator host (VCAdmin) runs for the other processes
    /// (HighPrivilegeCommonFunc), over the named pipe of HighPrivilegeCommonFuncHost.
    /// BatteryModule answers a List of strings.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(List<string>))]
    public interface IHighPrivilegeCommonFuncServiceContract
    {
        [OperationContract]
        void WaitForProcessExit(int ProcessID, int HostProcessID);

        [OperationContract]
        void CreateProcessInConsoleSessionEx(string fileName, string commandLine, string workDirecotry, bool waitExist, int HostProcessID);

        /// <summary>
        /// Has the parameters of the Ex form without HostProcessID.
        /// HighPrivilegeCommonFuncClient.CreateProcessInConsoleSession forwards its call straight
        /// here.
        /// </summary>
        [OperationContract]
        void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirecotry, bool waitExist);

        /// <summary>
        /// HighPrivilegeCommonFuncClient.GetModelName forwards here, and the name comes back in the
        /// ref argument.
        /// </summary>
        [OperationContract]
        bool GetModelName(ref string strModelName);

        [OperationContract]
        bool IsInternertConnected();

        [OperationContract]
        string[] GetHDDInfoForOCC();

        [OperationContract]
        bool GetSerialNumber(ref string strSerialNumber);

        [OperationContract]
        bool GetServiceTag(ref string strServiceTag);

        /// <summary>
        /// Returns four results through ref arguments in one call.
        /// </summary>
        [OperationContract]
        bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC);

        /// <summary>
        /// The client's SetRegistryValue forwards here.
        /// </summary>
        [OperationContract]
        bool SetRegistryValue(string strItem, string strValue);

        [OperationContract]
        bool SetMetricsRegistryValue(string strItem, ref string GUID);

        [OperationContract]
        bool IsSupportPen();

        /// <summary>
        /// The client forwards GetBatteryHealth unchanged.
        /// </summary>
        [OperationContract]
        Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth();

        [OperationContract]
        Dictionary<BatteryType, double> GetEstimatedChargeRemaining();

        /// <summary>
        /// The Count of this list is what HighPrivilegeCommonFuncClient.GetBatteryDriverNum reports
        /// and what IsBatteryExist compares with zero.
        /// </summary>
        [OperationContract]
        List<string> GetBatteryInstanceName();

        [OperationContract]
        void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed);

        [OperationContract]
        void GetSystemMemory(ref string strInstalledMemory);

        [OperationContract]
        void GetCachMemory(ref string strCacheMemory);

        [OperationContract]
        void GetComputerSystemInfo(ref string strManufacturer, ref string strModel);

        [OperationContract]
        void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer);

        [OperationContract]
        void GetOperatingSystemInfo(ref string strOS, ref string strSystemType);

        [OperationContract]
        void GetMeVerInfo(ref string strOemInfo);

        [OperationContract]
        void GetOSCaption(ref string strOSCaption);

        [OperationContract]
        void ExecuteWinSchtasksExe(string arguments);

        [OperationContract]
        bool DeleteRegistryValue(string strValue);

        [OperationContract]
        bool DeleteRegistrySubKeyTree(string strValue);

        [OperationContract]
        bool LaunchProgram(string fileName, string commandLine, string workDirecotry, bool waitExist);

        [OperationContract]
        bool DeleteFile(string strFilePath);

        /// <summary>
        /// The client's DeleteFiles forwards here.
        /// </summary>
        [OperationContract]
        bool DeleteFiles(string strFilePath);

        [OperationContract]
        int CheckWin7RecoveryPartition();

        /// <summary>
        /// The answer comes back in bIsSSD, apart from the returned bool, which the client passes
        /// through.
        /// </summary>
        [OperationContract]
        bool IsSSD(uint index, ref bool bIsSSD);

        [OperationContract]
        List<string> GetAndSendBatteryInformation();

        /// <summary>
        /// Declared as object, so the runtime type of the reply must be known to the serializer;
        /// the List of strings is declared for this purpose.
        /// </summary>
        [OperationContract]
        object BatteryModule(string method);

        [OperationContract]
        void StartVTProcess();
    }
}
