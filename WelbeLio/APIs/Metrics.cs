using System;
using System.Collections.Generic;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The metrics service a plug-in exports (MetricsControllerBL); WelbeLio.Metrics.MetricsController
    /// forwards to it.
    /// </summary>
    public interface IMetrics
    {
        void LogItem(string area = null, string function = null, string action = null, string result = null, params string[] extensionKeys);

        void LogItem(IMetricEntry metricEntry = null, bool followStack = false);

        void LogException(Exception exception, string area = null, string function = null, string action = null, string result = null, params string[] extensionKeys);
    }

    /// <summary>
    /// Stores metric entries (the metrics file).
    /// </summary>
    public interface IMetricsLog
    {
        void LogItem(IMetricEntry entry);

        /// <summary>
        /// Writes the entries not yet written to the metrics file.
        /// </summary>
        void UpdateMetricsFile();
    }

    public interface IMetricEntry
    {
        string ApplicationID { get; set; }

        string Area { get; set; }

        string Function { get; set; }

        string Action { get; set; }

        string Result { get; set; }

        /// <summary>
        /// True while any of ApplicationID, Area, Function, Action and Result is blank.
        /// </summary>
        bool ValuesMissing { get; }
    }

    public enum AggregationType
    {
        LATEST,
        Average
    }

    public class BaseMetricEntry : IMetricEntry
    {
        public BaseMetricEntry()
        {
            this.ExtensionKeys = new List<string>();
        }

        public string ApplicationID { get; set; }

        public string NewApplicationID { get; set; }

        public string Area { get; set; }

        public string Function { get; set; }

        public string Action { get; set; }

        public string Result { get; set; }

        public List<string> ExtensionKeys { get; set; }

        public Exception Exception { get; set; }

        public AggregationType AggregationType { get; set; }

        public long StartTicks { get; set; }

        public long EndTicks { get; set; }

        public int ResolutionInSeconds { get; set; }

        public int Value { get; set; }

        public bool ValuesMissing
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.ApplicationID) || string.IsNullOrWhiteSpace(this.Area)
                    || string.IsNullOrWhiteSpace(this.Function) || string.IsNullOrWhiteSpace(this.Action)
                    || string.IsNullOrWhiteSpace(this.Result);
            }
        }
    }

    /// <summary>
    /// Metric values for the methods, types, assemblies and modules it marks; the metrics service
    /// fills blank entry fields from it when it follows the stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module, AllowMultiple = true, Inherited = true)]
    public class MetricsAttribute : Attribute
    {
        public string ApplicationID { get; set; }

        public string Area { get; set; }

        public string Function { get; set; }

        public string Action { get; set; }

        public string Result { get; set; }
    }

    /// <summary>
    /// Sends the metrics file to the metrics server.
    /// </summary>
    public interface IMetricsUploadController
    {
    }
}
