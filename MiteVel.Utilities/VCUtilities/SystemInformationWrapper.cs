using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Information about the machine, its system, disks and network, as WMI and the network
    /// interfaces report it.
    /// </summary>
    public class SystemInformationWrapper
    {
        private static readonly SystemInformationWrapper _instance = new SystemInformationWrapper();

        /// <summary>
        /// The one instance.
        /// </summary>
        public static SystemInformationWrapper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Reads one property of the first instance of a WMI class in root\cimv2.
        /// </summary>
        /// <returns>Its value as a string; empty when there is none</returns>
        internal static string Query(string className, string property)
        {
            return Query(@"root\cimv2", className, property, null);
        }

        internal static string Query(string scope, string className, string property, string condition)
        {
            return QueryAll(scope, className, property, condition).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Reads one property of every instance of a WMI class.
        /// </summary>
        /// <returns>The values that are set, as strings; none when WMI cannot answer</returns>
        internal static string[] QueryAll(string scope, string className, string property, string condition = null)
        {
            List<string> values = new List<string>();
            try
            {
                string wql = "SELECT " + property + " FROM " + className + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(wql)))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        object value = item[property];
                        if (value != null)
                        {
                            values.Add((value is Array ? string.Join(", ", ((Array)value).Cast<object>()) : value.ToString()).Trim());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return values.ToArray();
        }

        /// <summary>
        /// The machine's model name.
        /// </summary>
        /// <returns>True when it is known</returns>
        public bool GetModelName(ref string modelName)
        {
            modelName = Query("Win32_ComputerSystem", "Model");
            return modelName.Length > 0;
        }

        /// <summary>
        /// The machine's serial number, as the BIOS reports it.
        /// </summary>
        /// <returns>True when it is known</returns>
        public static bool GetSerialNumber(ref string serialNumber)
        {
            serialNumber = Query("Win32_BIOS", "SerialNumber");
            return serialNumber.Length > 0;
        }

        /// <summary>
        /// The machine's service tag, its SKU number.
        /// </summary>
        /// <returns>True when it is known</returns>
        public static bool GetServiceTag(ref string serviceTag)
        {
            serviceTag = Query("Win32_ComputerSystem", "SystemSKUNumber");
            return serviceTag.Length > 0;
        }

        /// <summary>
        /// Whether a network interface that is up has a gateway, that is, a way out.
        /// </summary>
        public static bool IsInternertConnected()
        {
            return GetConnectedInterface() != null;
        }

        private static NetworkInterface GetConnectedInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().GatewayAddresses.Count > 0);
        }

        /// <summary>
        /// The address of the connected interface, its gateway, the gateway's ping time and the
        /// interface's MAC address.
        /// </summary>
        /// <param name="ip">IPv4 address</param>
        /// <param name="gateway">Gateway address</param>
        /// <param name="ping">Round trip to the gateway in ms, or empty when it does not answer</param>
        /// <param name="mac">MAC address, "00-11-22-33-44-55"</param>
        /// <returns>True when an interface is connected</returns>
        public static bool GetIPAddress(ref string ip, ref string gateway, ref string ping, ref string mac)
        {
            NetworkInterface network = GetConnectedInterface();
            if (network == null)
            {
                return false;
            }

            IPInterfaceProperties properties = network.GetIPProperties();
            ip = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString()).FirstOrDefault() ?? string.Empty;
            gateway = properties.GatewayAddresses[0].Address.ToString();
            mac = string.Join("-", network.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            try
            {
                using (Ping pinger = new Ping())
                {
                    PingReply reply = pinger.Send(properties.GatewayAddresses[0].Address, 3000);
                    ping = reply.Status == IPStatus.Success ? reply.RoundtripTime.ToString() : string.Empty;
                }
            }
            catch (Exception)
            {
                ping = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// The fixed drives and how full they are.
        /// </summary>
        /// <returns>Pairs of drive name ("C:") and used share ("42%")</returns>
        public static string[] GetHDDInfoForOCC()
        {
            List<string> info = new List<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady && d.TotalSize > 0))
            {
                info.Add(drive.Name.TrimEnd('\\', '/'));
                info.Add((100 * (drive.TotalSize - drive.TotalFreeSpace) / drive.TotalSize) + "%");
            }
            return info.ToArray();
        }

        /// <summary>
        /// The processor's name and its maximum clock speed in MHz.
        /// </summary>
        public static void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            cpuInfo = Query("Win32_Processor", "Name");
            clockSpeed = Query("Win32_Processor", "MaxClockSpeed");
        }

        /// <summary>
        /// The installed memory in bytes.
        /// </summary>
        public static void GetSystemMemory(ref string installedMemory)
        {
            installedMemory = Query("Win32_ComputerSystem", "TotalPhysicalMemory");
        }

        /// <summary>
        /// The processor's L2 cache size in KB.
        /// </summary>
        public static void GetCachMemory(ref string cacheMemory)
        {
            cacheMemory = Query("Win32_Processor", "L2CacheSize");
        }

        /// <summary>
        /// The machine's manufacturer and model.
        /// </summary>
        public static void GetComputerSystemInfo(ref string manufacturer, ref string model)
        {
            manufacturer = Query("Win32_ComputerSystem", "Manufacturer");
            model = Query("Win32_ComputerSystem", "Model");
        }

        /// <summary>
        /// The BIOS serial number and version.
        /// </summary>
        public static void GetBIOSInfo(ref string serialNumber, ref string biosVersion)
        {
            serialNumber = Query("Win32_BIOS", "SerialNumber");
            biosVersion = Query("Win32_BIOS", "SMBIOSBIOSVersion");
        }

        /// <summary>
        /// The operating system's name with its version, and the system type ("x64-based PC").
        /// </summary>
        public static void GetOperatingSystemInfo(ref string operatingSystem, ref string systemType)
        {
            operatingSystem = (Query("Win32_OperatingSystem", "Caption") + " " + Query("Win32_OperatingSystem", "Version")).Trim();
            systemType = Query("Win32_ComputerSystem", "SystemType");
        }

        /// <summary>
        /// The OEM strings of the machine.
        /// </summary>
        public static void GetMeVerInfo(ref string oemInfo)
        {
            oemInfo = Query("Win32_ComputerSystem", "OEMStringArray");
        }

        /// <summary>
        /// The operating system's name.
        /// </summary>
        public static void GetOSCaption(ref string caption)
        {
            caption = Query("Win32_OperatingSystem", "Caption");
        }
    }
}
