/*
 * Defines string identifiers for performance items as public constants, so every caller uses one
 * shared spelling when comparing or looking up an item.
 */
namespace OneClickCareBL
{
    public class PerformanceItems
    {

        /// <summary>
        /// VHD is the only value written fully in capitals.
        /// </summary>
        public const string VHD = "VHD";
        public const string DISKDEFRAGMENTER = "DiskDefragmenter";
        public const string DISKCLEANER = "DiskCleaner";
        public const string REGISTRYDEFRAGMENTER = "RegistryDefragmenter";
        public const string REGISTRYCLEANER = "RegistryCleaner";
        public const string PERFORMANCE = "Performance";
        public const string MEMORYCOMPACTOR = "MemoryCompactor";
        public const string PROGRAMACCELERATOR = "ProgramAccelerator";
        public const string NETBOOSTER = "NetBooster";
    }
}
