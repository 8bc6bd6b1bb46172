/*
 * Holds one parsed raw sample: an RPM reading and its priority label, built by GetRawDataToList
 * and grouped by AggregatingFanRpmData.
 */
namespace GARDETRA
{
    public class RpmEntiry
    {
        public int RPM
        {
            set;
            get;
        }
        public string Priority
        {
            set;
            get;
        }

        /// <summary>
        /// An unfilled entity has RPM -1 and an empty Priority, so aggregation would skip it.
        /// </summary>
        public RpmEntiry() 
        {
            RPM = -1;
            Priority = string.Empty;
        }
    }
}
