/*
 * Declares five plain classes made only of public auto-properties, with no constructors, checks or
 * behavior. Strings default to null and numbers to zero until a caller sets them.
 */
namespace GALNOTRA
{
    class WifiStateAggrEntiry
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    class WifiAccessPointAggrEntiry
    {
        public string HashedBssid { get; set; }
        /// <summary>
        /// SecurityEnabled is a string rather than a bool, so any text can be stored.
        /// </summary>
        public string SecurityEnabled { get; set; }
        /// <summary>
        /// Authentication and Cipher are bare ints; no range or mapping is enforced here.
        /// </summary>
        public int Authentication { get; set; }
        public int Cipher { get; set; }
        public int Count { get; set; }
    }

    class WifiRssAggrEntiry
    {
        /// <summary>
        /// Nothing here keeps the ten bin counts summing to NrSamples or Average consistent with
        /// them.
        /// </summary>
        public int NrSamples { get; set; }

        public double Average { get; set; }

        public int Bin0_10 { get; set; }
        public int Bin10_20 { get; set; }
        public int Bin20_30 { get; set; }
        public int Bin30_40 { get; set; }
        public int Bin40_50 { get; set; }
        public int Bin50_60 { get; set; }
        public int Bin60_70 { get; set; }
        public int Bin70_80 { get; set; }
        public int Bin80_90 { get; set; }
        public int Bin90_100 { get; set; }
    }
    class WifiChannel2GHzAggrEntiry
    {
        public string RadioType { get; set; }
        public int NrSamples { get; set; }
        public double Average { get; set; }

        /// <summary>
        /// The fourteen bin properties are independent counters; none is derived from another.
        /// </summary>
        public int Bin1_14 { get; set; }
        public int Bin2_14 { get; set; }
        public int Bin3_14 { get; set; }
        public int Bin4_14 { get; set; }
        public int Bin5_14 { get; set; }
        public int Bin6_14 { get; set; }
        public int Bin7_14 { get; set; }
        public int Bin8_14 { get; set; }
        public int Bin9_14 { get; set; }
        public int Bin10_14 { get; set; }
        public int Bin11_14 { get; set; }
        public int Bin12_14 { get; set; }
        public int Bin13_14 { get; set; }
        public int Bin14_14 { get; set; }
    }
    class WifiErrorAggrEntiy
    {
        /// <summary>
        /// ReasonCode and CountError are unchecked ints; negative values are accepted.
        /// </summary>
        public int ReasonCode { get; set; }
        public string HashedBssid { get; set; }
        public int CountError { get; set; }
    }
}
