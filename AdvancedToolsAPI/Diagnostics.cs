namespace AdvancedToolsAPI
{
    /// <summary>
    /// A test on the Diagnostics page. Parameters is the argument the page starts it with.
    /// </summary>
    public class Diagnostics
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A test run by its own name rather than by a HWDiagName.
        /// </summary>
        public bool IsNeWDiag { get; set; }

        public string Parameters { get; set; }

        public string ImagePath { get; set; }
    }

    public enum HWDiagName
    {
        BDROM,
        CDROM,
        CPU,
        CPUFD,
        DVDROM,
        HD,
        HD_ADVANCE,
        LAN,
        Memory,
        Memory_stick,
        PCMCIA,
        USB,
        Video,
        ODD,
        MEDIAINFO,
        SD,
        SelfHeal,
        Battery,
        Count
    }

    /// <summary>
    /// The result of a hardware test; the fan test (CPUFD) answers Fan1Pass or Fan2Pass.
    /// </summary>
    public enum HWDiagTestResult
    {
        Pass,
        Fail,
        Fan1Pass,
        Fan2Pass
    }

    /// <summary>
    /// How the disk test ended.
    /// </summary>
    public enum FinishStatus
    {
        ALREADY_RUNNING,
        UNABLE_INITIAL,
        HDDSPACE_NOT_ENOUGH,
        NO_DEVICE,
        SUCCESS,
        CANCELED
    }
}
