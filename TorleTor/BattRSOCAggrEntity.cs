/*
 * Holds one battery's weekly charge-level summary: index, sample count, mean, deviation and five
 * band counts.
 */
namespace TorleTor
{
    public class BattRSOCAggrEntity
    {
        public int index { get; set; }
        public int NrSamples { get; set; }
        public double Average { get; set; }
        public double StdDev { get; set; }
        public int Bin1_5 { get; set; }
        public int Bin2_5 { get; set; }
        public int Bin3_5 { get; set; }
        public int Bin4_5 { get; set; }
        public int Bin5_5 { get; set; }

        public BattRSOCAggrEntity()
        {
            // Index -1 marks the no_battery case; any other value is a battery key.
            index = -1;
            NrSamples = 0;
            Average = 0.0;
            StdDev = 0.0;
            Bin1_5 = 0;
            Bin2_5 = 0;
            Bin3_5 = 0;
            Bin4_5 = 0;
            Bin5_5 = 0;
        }
    }
}
