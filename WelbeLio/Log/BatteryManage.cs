using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WelbeLio.HighPrivilegeCommonFunc;

namespace WelbeLio.Log
{
    /// <summary>
    /// The battery module the one-click care reports and metrics ask.
    /// </summary>
    public class BatteryManage
    {
        /// <summary>
        /// Capability of a battery that powers the system (BATTERY_SYSTEM_BATTERY).
        /// </summary>
        private const uint SystemBattery = 0x80000000;

        /// <summary>
        /// Capability of a battery whose charging can be limited (BATTERY_SET_CHARGE_SUPPORTED),
        /// which the battery care function needs.
        /// </summary>
        private const uint ChargeControl = 0x00000001;

        private static readonly BatteryType[] Types = { BatteryType.Internal, BatteryType.External };

        /// <summary>
        /// "Check": the battery report's list; "Log": the battery information for the metrics
        /// (BatteryStatusFunction.GetAndSendBatteryInformation); null for anything else.
        /// </summary>
        public object BatteryModule(string method)
        {
            switch (method)
            {
                case "Check":
                    return Check();
                case "Log":
                    return new BatteryStatusFunction().GetAndSendBatteryInformation();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Whether the driver reported a battery, whether one powers the system (the battery care
        /// tool applies), whether its charging can be limited (the battery care function), the
        /// number of batteries the driver reports and of those listed, then each listed battery's
        /// type and health: Excellent from 80% of the design capacity, Good from 60%, Poor from
        /// 40%, Critical below, Unknown when the capacities are not reported.
        /// </summary>
        private static List<string> Check()
        {
            List<BatteryData> batteries = BatteryStatusFunction.ReadBatteries();
            int listed = Math.Min(batteries.Count, Types.Length);
            List<string> check = new List<string>
            {
                (batteries.Count > 0).ToString(),
                batteries.Any(b => (b.Capabilities & SystemBattery) != 0).ToString(),
                batteries.Any(b => (b.Capabilities & ChargeControl) != 0).ToString(),
                batteries.Count.ToString(CultureInfo.InvariantCulture),
                listed.ToString(CultureInfo.InvariantCulture)
            };
            for (int i = 0; i < listed; i++)
            {
                double wear = batteries[i].Wear;
                check.Add(Types[i].ToString());
                check.Add((double.IsNaN(wear) ? BatterHealthStatusEnum.Unknown
                    : wear >= 0.8 ? BatterHealthStatusEnum.Excellent
                    : wear >= 0.6 ? BatterHealthStatusEnum.Good
                    : wear >= 0.4 ? BatterHealthStatusEnum.Poor
                    : BatterHealthStatusEnum.Critical).ToString());
            }
            return check;
        }
    }
}
