using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;

namespace ContactAndSupportBL
{
    /// <summary>
    /// The system information pane's data: the machine as SystemInformationWrapper reports it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISystemInfomation))]
    public class SystemInformation : ISystemInfomation
    {
        public SystemInfomation GetSystemInformation()
        {
            SystemInfomation info = new SystemInfomation();
            string manufacturer = string.Empty, model = string.Empty, serialNumber = string.Empty, biosVersion = string.Empty;
            string operatingSystem = string.Empty, systemType = string.Empty, processor = string.Empty, clockSpeed = string.Empty;

            SystemInformationWrapper.GetComputerSystemInfo(ref manufacturer, ref model);
            SystemInformationWrapper.GetBIOSInfo(ref serialNumber, ref biosVersion);
            SystemInformationWrapper.GetOperatingSystemInfo(ref operatingSystem, ref systemType);
            SystemInformationWrapper.GetProcessorInfo(ref processor, ref clockSpeed);

            info.ModelName = model;
            info.SerialNumber = serialNumber;
            info.OperatingSystem = operatingSystem;
            info.Processor = processor;
            return info;
        }
    }
}
