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
    /// The machine: its model, serial number, system and processor.
    /// </summary>
    public class SystemInfomation
    {
        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string OperatingSystem { get; set; }

        public string Processor { get; set; }
    }
}
