namespace VAIOKMonProcessor
{
    /// <summary>
    /// The Entity class of MonProcessorAggr.
    /// </summary>
    public class MonProcessorAggrEntity
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the nrSamples.
        /// </summary>
        public int NrSamples { get; set; }

        /// <summary>
        /// Gets or sets the average.
        /// </summary>
        public double Average { get; set; }

        /// <summary>
        /// Gets or sets the stdDev.
        /// </summary>
        public double StdDev { get; set; }

        /// <summary>
        /// Gets or sets the Bin1_10.
        /// </summary>
        public int Bin1_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin2_10.
        /// </summary>
        public int Bin2_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin3_10.
        /// </summary>
        public int Bin3_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin4_10.
        /// </summary>
        public int Bin4_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin5_10.
        /// </summary>
        public int Bin5_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin6_10.
        /// </summary>
        public int Bin6_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin7_10.
        /// </summary>
        public int Bin7_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin8_10.
        /// </summary>
        public int Bin8_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin9_10.
        /// </summary>
        public int Bin9_10 { get; set; }

        /// <summary>
        /// Gets or sets the Bin10_10
        /// </summary>
        public int Bin10_10 { get; set; }
    }
}
