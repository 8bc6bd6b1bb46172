/*
 * Holds one summary row per priority value: identity fields, sample statistics and an eight-bin
 * histogram. AggregatingFanRpmData fills it, and ExportFile and LoadAndSubmittOutputData write its
 * fields in a fixed column order.
 */
namespace GARDETRA
{
    public class FanRpmAggrEntity
    {
        public string priority { get; set; }
        public int FanRpmSepcMax { get; set; }
        public int NrSamples { get; set; }
        /// <summary>
        /// Running sum of all sample RPMs, negatives included. It is used only to compute Average
        /// and is never exported.
        /// </summary>
        public double Total { get; set; }
        public double Average { get; set; }
        public double StdDev { get; set; }

        /// <summary>
        /// Each Bin counts the samples falling in the matching eighth of FanRpmSepcMax; negative
        /// samples are in none of them.
        /// </summary>
        public int Bin1_8 { get; set; }
        public int Bin2_8 { get; set; }
        public int Bin3_8 { get; set; }
        public int Bin4_8 { get; set; }
        public int Bin5_8 { get; set; }
        public int Bin6_8 { get; set; }
        public int Bin7_8 { get; set; }
        public int Bin8_8 { get; set; }
        /// <summary>
        /// Starts every counter at zero so AggregatingFanRpmData can use += directly; priority is
        /// left null until set.
        /// </summary>
        public FanRpmAggrEntity() 
        {
            NrSamples = 0;
            Average = 0.0f;
            StdDev = 0.0f;
            Total = 0.0f;

            Bin1_8 = 0;
            Bin2_8 = 0;
            Bin3_8 = 0;
            Bin4_8 = 0;
            Bin5_8 = 0;
            Bin6_8 = 0;
            Bin7_8 = 0;
            Bin8_8 = 0;
        }
    }
}
