/*
 * Holds one aggregated result for each distinct combination of the six string key fields.
 * MonDisk.AggregatingDisk fills it, and ExportFile and LoadAndSubmittOutputData write it out. The
 * byte counts are sums over a week's raw rows, while the two latency values and the busy-time
 * value are medians.
 */
namespace VAIOKMonDisk
{
    public class DiskAggrEntity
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
        /// Float because the median of an even number of samples averages the two middle values, so
        /// 5 and 8 give 6.5.
        /// </summary>
        public float MedianDiskUsecPerRead
        {
            get;
            set;
        }
        public float MedianDiskUsecPerWrite
        {
            get;
            set;
        }
        public long TotalDiskBytesRead
        {
            get;
            set;
        }
        public long TotalDiskBytesWrite
        {
            get;
            set;
        }
        public float MedianPercentDiskTime
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves no null strings on a new instance, and all numbers start at 0.
        /// </summary>
        public DiskAggrEntity()
        {
            ModelName = string.Empty;
            SerialNum = string.Empty;
            PhysicalDriveNo = string.Empty;
            LogicalNo = string.Empty;
            VID = string.Empty;
            PID = string.Empty;
            MedianDiskUsecPerRead = 0;
            MedianDiskUsecPerWrite = 0;
            TotalDiskBytesRead = 0;
            TotalDiskBytesWrite = 0;
            MedianPercentDiskTime = 0;
        }
    }
}
