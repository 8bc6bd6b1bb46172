/*
 * Holds one parsed raw sample row. MonDisk.GetRawDataToList builds it from a tab-separated line,
 * and MonDisk.AggregatingDisk groups it on its six string key fields.
 */
namespace VAIOKMonDisk
{
    public class DiskEntity
    {
        public string ModelName
        {
            get;
            set;
        }
        public string SerialNum
        {
            get;
            set;
        }
        public string PhysicalDriveNo
        {
            get;
            set;
        }
        public string LogicalNo
        {
            get;
            set;
        }
        public string VID
        {
            get;
            set;
        }
        public string PID
        {
            get;
            set;
        }
        /// <summary>
        /// AggregatingDisk reduces these per-sample values to medians, while DiskBytesRead and
        /// DiskBytesWrite are summed per group instead.
        /// </summary>
        public long AvgDiskUsecPerRead
        {
            get;
            set;
        }
        public long AvgDiskUsecPerWrite
        {
            get;
            set;
        }
        public long DiskBytesRead
        {
            get;
            set;
        }
        public long DiskBytesWrite
        {
            get;
            set;
        }
        public float PercentDiskTime
        {
            get;
            set;
        }

        /// <summary>
        /// Empty strings rather than null keep the anonymous-type grouping and join keys in
        /// AggregatingDisk comparable for a freshly built instance.
        /// </summary>
        public DiskEntity()
        {
            ModelName = string.Empty;
            SerialNum = string.Empty;
            PhysicalDriveNo = string.Empty;
            LogicalNo = string.Empty;
            VID = string.Empty;
            PID = string.Empty;
            AvgDiskUsecPerRead = 0;
            AvgDiskUsecPerWrite = 0;
            DiskBytesRead = 0;
            DiskBytesWrite = 0;
            PercentDiskTime = 0;
        }
    }
}
