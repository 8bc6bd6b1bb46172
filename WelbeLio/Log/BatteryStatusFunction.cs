using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using WelbeLio.HighPrivilegeCommonFunc;

namespace WelbeLio.Log
{
    /// <summary>
    /// One battery as its driver reports it: capacities in mWh.
    /// </summary>
    internal class BatteryData
    {
        public string InstanceName { get; set; }

        public uint Capabilities { get; set; }

        public double DesignedCapacity { get; set; }

        public double FullChargedCapacity { get; set; }

        public double RemainingCapacity { get; set; }

        /// <summary>
        /// What is left of the design capacity when fully charged, 0.8 for 80%; NaN when unknown.
        /// </summary>
        public double Wear
        {
            get { return this.DesignedCapacity > 0 && this.FullChargedCapacity > 0 ? this.FullChargedCapacity / this.DesignedCapacity : double.NaN; }
        }
    }

    /// <summary>
    /// The state of the machine's batteries, as the battery driver reports it through WMI
    /// (root\WMI BatteryStaticData, BatteryFullChargedCapacity and BatteryStatus, one instance a
    /// battery, joined by InstanceName). The first battery is the machine's own (BatterySetV), the
    /// second the added one (BatterySetSlice).
    /// </summary>
    public class BatteryStatusFunction
    {
        private static readonly BatteryType[] Types = { BatteryType.BatterySetV, BatteryType.BatterySetSlice };

        /// <summary>
        /// The driver's instance name of each battery.
        /// </summary>
        public List<string> GetBatteryInstanceName()
        {
            return ReadBatteries().Select(b => b.InstanceName).ToList();
        }

        /// <summary>
        /// The health of each battery from its wear: Excellent from 80% of the design capacity,
        /// Medium from 50%, Low below; Unknown when the capacities are not reported.
        /// </summary>
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            Dictionary<BatteryType, BatterHealthStatusEnum> health = new Dictionary<BatteryType, BatterHealthStatusEnum>();
            List<BatteryData> batteries = ReadBatteries();
            for (int i = 0; i < batteries.Count && i < Types.Length; i++)
            {
                double wear = batteries[i].Wear;
                health[Types[i]] = double.IsNaN(wear) ? BatterHealthStatusEnum.Unknown
                    : wear >= 0.8 ? BatterHealthStatusEnum.Excellent
                    : wear >= 0.5 ? BatterHealthStatusEnum.Medium
                    : BatterHealthStatusEnum.Low;
            }
            return health;
        }

        /// <summary>
        /// The charge of each battery in percent of its full charge; left out when unknown.
        /// </summary>
        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            Dictionary<BatteryType, double> charge = new Dictionary<BatteryType, double>();
            List<BatteryData> batteries = ReadBatteries();
            for (int i = 0; i < batteries.Count && i < Types.Length; i++)
            {
                if (batteries[i].FullChargedCapacity > 0)
                {
                    charge[Types[i]] = Math.Round(100 * batteries[i].RemainingCapacity / batteries[i].FullChargedCapacity, 1);
                }
            }
            return charge;
        }

        /// <summary>
        /// The battery information the metrics record, "name:value" each: the system's boot time
        /// ("BootTime:yyyyMMddHHmmss"), then the charge of each battery ("BatterySetV:80").
        /// </summary>
        public List<string> GetAndSendBatteryInformation()
        {
            string bootTime = Query(@"root\cimv2", "Win32_OperatingSystem").Select(o => Convert.ToString(o["LastBootUpTime"], CultureInfo.InvariantCulture)).FirstOrDefault() ?? string.Empty;
            List<string> information = new List<string> { "BootTime:" + (bootTime.Length > 14 ? bootTime.Substring(0, 14) : bootTime) };
            foreach (KeyValuePair<BatteryType, double> charge in this.GetEstimatedChargeRemaining())
            {
                information.Add(charge.Key + ":" + Math.Round(charge.Value).ToString(CultureInfo.InvariantCulture));
            }
            return information;
        }

        /// <summary>
        /// The batteries the driver reports, in its order; none when WMI cannot answer.
        /// </summary>
        internal static List<BatteryData> ReadBatteries()
        {
            List<ManagementBaseObject> fullCharged = Query(@"root\WMI", "BatteryFullChargedCapacity");
            List<ManagementBaseObject> status = Query(@"root\WMI", "BatteryStatus");
            return Query(@"root\WMI", "BatteryStaticData").Select(battery =>
            {
                string name = Convert.ToString(battery["InstanceName"], CultureInfo.InvariantCulture);
                return new BatteryData
                {
                    InstanceName = name,
                    Capabilities = (uint)Number(battery, "Capabilities"),
                    DesignedCapacity = Number(battery, "DesignedCapacity"),
                    FullChargedCapacity = Number(fullCharged.FirstOrDefault(b => Equals(b["InstanceName"], name)), "FullChargedCapacity"),
                    RemainingCapacity = Number(status.FirstOrDefault(b => Equals(b["InstanceName"], name)), "RemainingCapacity")
                };
            }).ToList();
        }

        private static List<ManagementBaseObject> Query(string scope, string className)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery("SELECT * FROM " + className)))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().ToList();
                }
            }
            catch (ManagementException)
            {
                return new List<ManagementBaseObject>();
            }
        }

        private static double Number(ManagementBaseObject item, string property)
        {
            object value = item == null ? null : item[property];
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
