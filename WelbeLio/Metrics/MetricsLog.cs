/*
 * Turns each metric entry into a single-line Metric XML element and appends it to Metrics.log
 * under the product's data folder. LogItem queues the line in pending and then calls
 * UpdateMetricsFile, which writes all queued lines and clears them only when the write succeeds.
 * Lines that a failed write left behind go out with the next entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;

namespace WelbeLio.Metrics
{
    /// <summary>
    /// Keeps the metric entries of this process in the metrics file, one Metric element a line,
    /// which the tray's upload controller sends to the metrics server.
    /// </summary>
    [Export(typeof(IMetricsLog))]
    public class MetricsLog : IMetricsLog
    {
        /// <summary>
        /// Holds the lines not yet written, and is also the lock that keeps queueing and the file
        /// write from interleaving across threads.
        /// </summary>
        private readonly List<string> pending = new List<string>();

        public static string MetricsFilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Metrics", "Metrics.log"); }
        }

        public void LogItem(IMetricEntry entry)
        {
            // Null fields become empty attributes, so every Metric carries these six attributes;
            // Time is UTC in round-trip form.
            XElement item = new XElement("Metric",
                new XAttribute("Time", DateTime.UtcNow.ToString("o")),
                new XAttribute("ApplicationID", entry.ApplicationID ?? string.Empty),
                new XAttribute("Area", entry.Area ?? string.Empty),
                new XAttribute("Function", entry.Function ?? string.Empty),
                new XAttribute("Action", entry.Action ?? string.Empty),
                new XAttribute("Result", entry.Result ?? string.Empty));
            // Extension keys, a new application ID, aggregation values and an exception message
            // are read only from a BaseMetricEntry; any other entry gives the six attributes
            // alone.
            BaseMetricEntry baseEntry = entry as BaseMetricEntry;
            if (baseEntry != null)
            {
                foreach (string key in baseEntry.ExtensionKeys ?? new List<string>())
                {
                    item.Add(new XElement("Key", key));
                }
                if (!string.IsNullOrEmpty(baseEntry.NewApplicationID))
                {
                    item.Add(new XAttribute("NewApplicationID", baseEntry.NewApplicationID));
                }
                // The five aggregation attributes are written only when a tick count or the value
                // is non-zero, so an entry with StartTicks, EndTicks and Value all at 0 has none
                // of them.
                if (baseEntry.StartTicks != 0 || baseEntry.EndTicks != 0 || baseEntry.Value != 0)
                {
                    item.Add(new XAttribute("AggregationType", baseEntry.AggregationType),
                        new XAttribute("StartTicks", baseEntry.StartTicks),
                        new XAttribute("EndTicks", baseEntry.EndTicks),
                        new XAttribute("ResolutionInSeconds", baseEntry.ResolutionInSeconds),
                        new XAttribute("Value", baseEntry.Value));
                }
                if (baseEntry.Exception != null)
                {
                    item.Add(new XElement("Exception", baseEntry.Exception.Message));
                }
            }
            lock (this.pending)
            {
                // DisableFormatting keeps the element on one line, so the file holds one metric
                // per line.
                this.pending.Add(item.ToString(SaveOptions.DisableFormatting));
            }
            this.UpdateMetricsFile();
        }

        public void UpdateMetricsFile()
        {
            lock (this.pending)
            {
                if (this.pending.Count == 0)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(MetricsFilePath));
                    File.AppendAllLines(MetricsFilePath, this.pending);
                    this.pending.Clear();
                }
                catch (IOException)
                {
                    // Kept for the next update.
                }
            }
        }
    }
}
