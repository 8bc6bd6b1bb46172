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
            string serviceTag = string.Empty, operatingSystem = string.Empty, systemType = string.Empty;
            string processor = string.Empty, clockSpeed = string.Empty, memory = string.Empty, cache = string.Empty;

            SystemInformationWrapper.GetComputerSystemInfo(ref manufacturer, ref model);
            SystemInformationWrapper.GetBIOSInfo(ref serialNumber, ref biosVersion);
            SystemInformationWrapper.GetServiceTag(ref serviceTag);
            SystemInformationWrapper.GetOperatingSystemInfo(ref operatingSystem, ref systemType);
            SystemInformationWrapper.GetProcessorInfo(ref processor, ref clockSpeed);
            SystemInformationWrapper.GetSystemMemory(ref memory);
            SystemInformationWrapper.GetCachMemory(ref cache);

            info.Manufacturer = manufacturer;
            info.ModelName = model;
            info.SerialNumber = serialNumber;
            info.BIOSVersion = biosVersion;
            info.ServiceTag = serviceTag;
            info.OperatingSystem = operatingSystem;
            info.SystemType = systemType;
            info.Processor = processor;
            info.ClockSpeed = clockSpeed;
            info.InstalledMemory = memory;
            info.CacheMemory = cache;

            string[] disks = SystemInformationWrapper.GetHDDInfoForOCC();
            info.HardDisks = new string[disks.Length / 2];
            for (int i = 0; i < info.HardDisks.Length; i++)
            {
                info.HardDisks[i] = disks[2 * i] + " " + disks[2 * i + 1];
            }
            return info;
        }
    }
}
