namespace CalvoTra
{
    /// <summary>
    /// Performance的計數器資訊
    /// </summary>
    public class PerfDiskEntity
    {
        /// <summary>
        /// Gets or sets Perfmance里面的名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 每秒平均 read操作的平均硬碟時間
        /// </summary>
        public float AvgDisksecPerRead { get; set; }

        /// <summary>
        /// 每秒平均 write操作的平均硬碟時間
        /// </summary>
        public float AvgDisksecPerWrite { get; set; }

        /// <summary>
        /// 讀取硬碟資料量
        /// </summary>
        public long CumDiskBytesRead { get; set; }

        /// <summary>
        /// 寫入硬碟資料量
        /// </summary>
        public long CumDiskBytesWrite { get; set; }

        /// <summary>
        /// 硬碟忙碌程度時間百分比
        /// </summary>
        public float PercentDiskTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the PerfDiskEntity class.
        /// </summary>
        public PerfDiskEntity()
        {
            // Defaults keep a disk whose counter reads fail logged with zeros instead of null or
            // unset values.
            this.Name = string.Empty;

            this.CumDiskBytesRead = 0;
            this.CumDiskBytesWrite = 0;

            this.AvgDisksecPerRead = 0.0f;
            this.AvgDisksecPerWrite = 0.0f;
            this.PercentDiskTime = 0.0f;
        }
    }
}
