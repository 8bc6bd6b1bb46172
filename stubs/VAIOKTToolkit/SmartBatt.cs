// Stand-in for the KT toolkit's smart-battery helpers (VAIOKTToolkit.Utilities) that 030 calls.
using System.Management;

namespace VAIOKTToolkit.Utilities
{
    public class SmartBattData
    {
        /// <summary>The number of batteries the battery driver reports (WMI root\WMI BatteryStaticData).</summary>
        public bool GetBatteryDriverNum(ref int batteryNum)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(@"root\WMI"), new ObjectQuery("SELECT * FROM BatteryStaticData")))
            {
                batteryNum = searcher.Get().Count;
            }
            return true;
        }
    }

    public class SmartBattInfo
    {
        /// <summary>
        /// The toolkit's own smart-battery report is not rebuilt: its format is not shown and
        /// nothing in these folders reads what it makes.
        /// </summary>
        public void AggregateSmartBattData()
        {
        }
    }
}
