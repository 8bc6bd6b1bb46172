/*
 * Holds one week's disk temperature summary, filled by DiskTemp.AggregatinDskTempData and written
 * out by ExportFile and LoadAndSubmittOutputData.
 */
namespace GalsaTec
{
    public class TempAggrEntity
    {
        /// <summary>
        /// Counts only samples of zero or more, and serves as the divisor for Average.
        /// </summary>
        public int NrSamples
        {
            get;
            set;
        }

        /// <summary>
        /// Sum of every sample, negatives included; it is neither exported nor submitted and is
        /// used only to derive Average.
        /// </summary>
        public double Total
        {
            get;
            set;
        }

        public double Average
        {
            get;
            set;
        }

        /// <summary>
        /// Sample standard deviation over all samples; 0 when there are fewer than two.
        /// </summary>
        public double StdDev
        {
            get;
            set;
        }

        /// <summary>
        /// Counts samples below 8, negative values included.
        /// </summary>
        public int Bin8
        {
            get;
            set;
        }

        /// <summary>
        /// Each BinN from here to Bin88 counts samples from N - 8 up to but not including N, so
        /// Bin16 takes 8 through 15.
        /// </summary>
        public int Bin16
        {
            get;
            set;
        }

        public int Bin24
        {
            get;
            set;
        }

        public int Bin32
        {
            get;
            set;
        }

        public int Bin40
        {
            get;
            set;
        }

        public int Bin48
        {
            get;
            set;
        }

        public int Bin56
        {
            get;
            set;
        }

        public int Bin64
        {
            get;
            set;
        }

        public int Bin72
        {
            get;
            set;
        }

        public int Bin80
        {
            get;
            set;
        }

        public int Bin88
        {
            get;
            set;
        }

        /// <summary>
        /// Counts every sample of 88 or more, with no upper limit.
        /// </summary>
        public int Bin100
        {
            get;
            set;
        }

        public TempAggrEntity()
        {
            this.NrSamples = 0;
            this.Average = 0;
            this.StdDev = 0;

            this.Total = 0;
            this.Bin8 = 0;
            this.Bin16 = 0;
            this.Bin24 = 0;
            this.Bin32 = 0;
            this.Bin40 = 0;
            this.Bin48 = 0;
            this.Bin56 = 0;
            this.Bin64 = 0;
            this.Bin72 = 0;
            this.Bin80 = 0;
            this.Bin88 = 0;
            this.Bin100 = 0;
        }
    }
}
