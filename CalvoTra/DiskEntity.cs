using System;

namespace CalvoTra
{
    /// <summary>
    /// One sample of a disk's identity and performance; all strings start empty and all numbers
    /// start at zero, never null.
    /// </summary>
    public class DiskEntity
    {
        /// <summary>
        /// TimeStamp
        /// </summary>
        public long TimeStamp { get; set; }
        /// <summary>
        /// DiskModelName
        /// </summary>
        public String ModelName { get; set; }
        /// <summary>
        /// SerialNumber
        /// </summary>
        public String SerialNum { get; set; }
        /// <summary>
        /// PhysicalDriveNo
        /// </summary>
        public String PhysicalDriveNo { get; set; }
        /// <summary>
        /// LogicalNo
        /// </summary>
        public String LogicalNo { get; set; }
        /// <summary>
        /// Disk VendorID
        /// </summary>
        public String VID { get; set; }
        /// <summary>
        /// Disk ProductID
        /// </summary>
        public String PID { get; set; }
        /// <summary> 
        /// AveEachDiskSec/Read
        /// </summary>
        public long AvgDiskUsecPerRead { get; set; }
        /// <summary>
        /// AveEachDiskSec/Write
        /// </summary>
        public long AvgDiskUsecPerWrite { get; set; }
        /// <summary>
        /// EachDiskBytesSec/Read
        /// </summary>
        public long DiskBytesRead { get; set; }
        /// <summary>
        /// EachDiskBytesSec/Write
        /// </summary>
        public long DiskBytesWrite { get; set; }
        /// <summary>
        /// EachDiskTime
        /// </summary>
        public float PercentDiskTime { get; set; }
        /// <summary>
        /// FlagForFirstLogData
        /// </summary>
        public Boolean FirstLogFlag { get; set; }

        public DiskEntity()
        {
            this.TimeStamp = 0;
            this.ModelName = String.Empty;
            this.SerialNum = String.Empty;
            this.PhysicalDriveNo = String.Empty;
            this.LogicalNo = String.Empty;
            this.VID = String.Empty;
            this.PID = String.Empty;
            this.AvgDiskUsecPerRead = 0;
            this.AvgDiskUsecPerWrite = 0;
            this.DiskBytesRead = 0;
            this.DiskBytesWrite = 0;
            this.PercentDiskTime = 0;
            this.FirstLogFlag = false;
        }
    }
}
