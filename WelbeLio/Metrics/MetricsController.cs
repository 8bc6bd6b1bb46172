using System;
using System.Globalization;
using WelbeLio.APIs;
using WelbeLio.App;

namespace WelbeLio.Metrics
{
    public enum ApplicationIDEnum
    {
        OneClickCare,
        CareDesktop
    }

    /// <summary>
    /// Static entry to the metrics service: forwards to the IMetrics export of this process, and
    /// drops the entry where no metrics plug-in is loaded.
    /// </summary>
    public static class MetricsController
    {
        public static void LogItem(string area = null, string function = null, string action = null, string result = null, params string[] extensionKeys)
        {
            IMetrics metrics = AppCore.ApplicationService.GetInstanceOf<IMetrics>();
            if (metrics != null)
            {
                metrics.LogItem(area, function, action, result, extensionKeys ?? new string[0]);
            }
        }

        public static void LogItem(IMetricEntry metricEntry, bool followStack = false)
        {
            IMetrics metrics = AppCore.ApplicationService.GetInstanceOf<IMetrics>();
            if (metrics != null)
            {
                metrics.LogItem(metricEntry, followStack);
            }
        }

        /// <summary>
        /// An entry of the application with its build version.
        /// </summary>
        public static void LogItem(ApplicationIDEnum applicationId, string buildVersion, string area, string function, params string[] extensionKeys)
        {
            BaseMetricEntry entry = new BaseMetricEntry
            {
                ApplicationID = applicationId.ToString(),
                Area = area,
                Function = function
            };
            entry.ExtensionKeys.Add(buildVersion);
            entry.ExtensionKeys.AddRange(extensionKeys ?? new string[0]);
            LogItem(entry);
        }
    }

    public static class MetricsUtility
    {
        public static IFormatProvider USCulture
        {
            get { return CultureInfo.GetCultureInfo("en-US"); }
        }

        /// <summary>
        /// The date as the metrics store it: yyyy/MM/dd.
        /// </summary>
        public static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy/MM/dd", USCulture);
        }
    }
}
