/*
 * Holds one disk temperature sample: seconds since the Unix epoch and the reading.
 */
namespace RenlaBex
{
    public class TempEntity
    {
        /// <summary>
        /// 采样时间点
        /// </summary>
        public long TimeStamp { get; set; }
        /// <summary>
        /// 温度
        /// </summary>
        public int Temp { get; set; }

        public TempEntity()
        {
            TimeStamp = 0;
            Temp = 0;
        }
    }
}
