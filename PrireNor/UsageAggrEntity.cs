/*
 * One weekly summary for a single total-memory size: sample count, sum, average and sample
 * standard deviation of the in-use percent, plus eleven counters of samples per 10-point band.
 * AggregatingMemUsage fills it, and ExportFile and LoadAndSubmittOutputData write its fields in
 * the same fixed order.
 */
namespace PrireNor
{
    public class UsageAggrEntity
    {
        public int TotalMBytes { get; set; }
        public int NrSamples { get; set; }
        /// <summary>
        /// Running sum of sample percents; it is neither exported nor submitted and only serves to
        /// compute Average.
        /// </summary>
        public double Total { get; set; }
        public double Average { get; set; }
        public double StdDev { get; set; }
        //<10%
        public int Bin1_10 { get; set; }
        //10~19%
        public int Bin2_10 { get; set; }
        //20~29%
        public int Bin3_10 { get; set; }
        //30~39%
        public int Bin4_10 { get; set; }
        //40~49%
        public int Bin5_10 { get; set; }
        //50~59%
        public int Bin6_10 { get; set; }
        //60~69%
        public int Bin7_10 { get; set; }
        //70~79%
        public int Bin8_10 { get; set; }
        //80~89%
        public int Bin9_10 { get; set; }
        //90~100%
        public int Bin10_10 { get; set; }
        //>100%
        public int Bin11_10 { get; set; }

        /// <summary>
        /// Every counter starts at zero, which AggregatingMemUsage relies on when it increments
        /// bins and adds to Total.
        /// </summary>
        public UsageAggrEntity()
        {
            TotalMBytes = 0;
            NrSamples = 0;
            Average = 0;
            StdDev = 0;
            Total = 0;
            Bin1_10 = 0;
            Bin2_10 = 0;
            Bin3_10 = 0;
            Bin4_10 = 0;
            Bin5_10 = 0;
            Bin6_10 = 0;
            Bin7_10 = 0;
            Bin8_10 = 0;
            Bin9_10 = 0;
            Bin10_10 = 0;
            Bin11_10 = 0;
            Total = 0;
        }
    }
}
