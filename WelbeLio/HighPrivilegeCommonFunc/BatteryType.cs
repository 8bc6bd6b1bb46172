namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// A battery of the machine. The battery report names the two batteries Internal and
    /// External, the battery health BatterySetV and BatterySetSlice; the names are also parsed
    /// from the battery module's lists.
    /// </summary>
    public enum BatteryType
    {
        Internal,
        External,
        BatterySetV,
        BatterySetSlice
    }

    /// <summary>
    /// The health of a battery: GetBatteryHealth answers Excellent, Medium, Low or Unknown, the
    /// battery report's check Excellent, Good, Poor, Critical or Unknown.
    /// </summary>
    public enum BatterHealthStatusEnum
    {
        None,
        Excellent,
        Good,
        Medium,
        Poor,
        Low,
        Critical,
        Unknown
    }
}
