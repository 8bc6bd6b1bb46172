namespace WelbeLio.APIs
{
    /// <summary>
    /// The machine's information the system information pane shows.
    /// </summary>
    public interface ISystemInfomation
    {
        SystemInfomation GetSystemInformation();
    }

    /// <summary>
    /// The machine, its system, processor, memory and disks.
    /// </summary>
    public class SystemInfomation
    {
        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string ServiceTag { get; set; }

        public string BIOSVersion { get; set; }

        public string OperatingSystem { get; set; }

        public string SystemType { get; set; }

        public string Processor { get; set; }

        /// <summary>
        /// Maximum clock speed in MHz.
        /// </summary>
        public string ClockSpeed { get; set; }

        /// <summary>
        /// Installed memory in bytes.
        /// </summary>
        public string InstalledMemory { get; set; }

        /// <summary>
        /// L2 cache in KB.
        /// </summary>
        public string CacheMemory { get; set; }

        /// <summary>
        /// Each fixed drive with its used share, "C: 42%".
        /// </summary>
        public string[] HardDisks { get; set; }
    }
}
