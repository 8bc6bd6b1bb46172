using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;

namespace CommonPluginBL.WCF
{
    /// <summary>
    /// The high-privilege functions as the plug-ins get them: in the administrator host (VCAdmin)
    /// the service itself, in any other process the service through its proxy, once VCAdmin runs
    /// and the proxy has opened (HighPrivilegeCommonFuncProxy.WaitForWcf).
    /// </summary>
    [Export(typeof(IHighPrivilegeCommonFunc))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HighPrivilegeCommonFuncClient : IHighPrivilegeCommonFunc
    {
        private readonly object _serviceLock = new object();
        private IHighPrivilegeCommonFuncServiceContract _service;

        /// <summary>
        /// One session of the service, kept while its proxy stays open.
        /// </summary>
        private IHighPrivilegeCommonFuncServiceContract Service
        {
            get
            {
                lock (_serviceLock)
                {
                    if (AppCore.HostProcess == VCHostProcess.VCAdmin)
                    {
                        return _service ?? (_service = new HighPrivilegeCommonFunc());
                    }
                    HighPrivilegeCommonFuncProxy proxy = _service as HighPrivilegeCommonFuncProxy;
                    if (proxy == null || proxy.State != CommunicationState.Opened)
                    {
                        if (proxy != null)
                        {
                            proxy.Abort();
                        }
                        VCCommonFunc.Instance.OpenVCAdminServic();
                        HighPrivilegeCommonFuncProxy.WaitForWcf(ref proxy);
                        _service = proxy;
                    }
                    return _service;
                }
            }
        }

        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirectory, bool waitExit)
        {
            Service.CreateProcessInConsoleSession(fileName, commandLine, workDirectory, waitExit);
        }

        public bool GetModelName(ref string modelName)
        {
            return Service.GetModelName(ref modelName);
        }

        public bool SetRegistryValue(string item, string value)
        {
            return Service.SetRegistryValue(item, value);
        }

        public bool DeleteFiles(string path)
        {
            return Service.DeleteFiles(path);
        }

        public bool IsSSD(uint index, ref bool isSSD)
        {
            return Service.IsSSD(index, ref isSSD);
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            return Service.GetBatteryHealth();
        }

        public object BatteryModule(string method)
        {
            return Service.BatteryModule(method);
        }

        public bool IsBatteryExist()
        {
            int count = 0;
            GetBatteryDriverNum(ref count);
            return count > 0;
        }

        /// <summary>
        /// The batteries the driver reports: its battery instances.
        /// </summary>
        public void GetBatteryDriverNum(ref int count)
        {
            count = Service.GetBatteryInstanceName().Count;
        }

        /// <summary>
        /// Whether the drive of the product's data folder, where the reports go, has the space.
        /// </summary>
        /// <param name="requiredSpace">The space needed, in KB</param>
        public bool CheckFreeDiskSpace(ulong requiredSpace)
        {
            return (ulong)new DriveInfo(Path.GetPathRoot(VCPathManager.VCProgramDataPath)).AvailableFreeSpace / 1024 >= requiredSpace;
        }
    }
}
