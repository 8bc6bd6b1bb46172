namespace WelbeLio.APIs
{
    /// <summary>
    /// The performance monitor a plug-in exports (IntelMonitorBL): its report for the one-click
    /// care report, and the switch of its data collector.
    /// </summary>
    public interface IMonitor
    {
        void Initialize(string languagePath, string cultureFolder);

        /// <summary>
        /// Builds the current and the previous 30 days' intervals of the collected data, which
        /// the report's bandwidth and CPU rows read.
        /// </summary>
        /// <returns>True when they were built</returns>
        bool SetIntelData();

        /// <summary>
        /// The "Performance" report (an XMLWrapper); with constructForMetrics its figures also go
        /// to the metrics.
        /// </summary>
        object ConstructReport(bool constructForMetrics);

        /// <summary>
        /// Starts or stops the collection of performance data.
        /// </summary>
        /// <returns>True when the collector is on or off as asked</returns>
        bool ToggleCollector(bool on);
    }

    /// <summary>
    /// The product's configuration: which features are on.
    /// </summary>
    public interface IConfigurationMgr
    {
        /// <summary>
        /// Whether a feature is enabled in features.xml.
        /// </summary>
        bool IsFeatureAvailable(string featureName);
    }
}
