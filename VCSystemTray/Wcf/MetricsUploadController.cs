/*
 * Sends the metrics file's bytes as an XML POST to the MetricsServerUrl setting, from a background
 * thread that calls Upload every hour or from a direct call. Upload sends nothing unless the URL
 * is set, IsMetricsCollectEnabled reads true from the config file, and the file exists and is
 * non-empty. After a successful post, only the sent prefix is cut from the file. Web and IO errors
 * make Upload return false.
 */
namespace VCSystemTray.Wcf
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Xml;

    using MiteVel.Utilities.VCUtilities;

    using WelbeLio.APIs;
    using WelbeLio.Metrics;

    /// <summary>
    /// Sends the metrics file to the metrics server (setting MetricsServerUrl) from a background
    /// thread, once an hour, while the user lets metrics be collected
    /// (EnableMetricsCollect in Config\MetricsSetting.config). A file the server took is emptied.
    /// </summary>
    public class MetricsUploadController : IMetricsUploadController
    {
        private readonly Thread uploadThread;

        public MetricsUploadController()
        {
            // IsBackground lets the process exit while this endless loop is still running.
            this.uploadThread = new Thread(this.UploadLoop) { Name = "Metrics upload thread", IsBackground = true, Priority = ThreadPriority.BelowNormal };
            this.uploadThread.Start();
        }

        private void UploadLoop()
        {
            while (true)
            {
                // Sleeping first puts the first attempt an hour after construction. Upload's
                // result is ignored, so a failure just waits for the next hour.
                Thread.Sleep(TimeSpan.FromHours(1));
                this.Upload();
            }
        }

        /// <summary>
        /// Sends the file once; true when the server took it.
        /// </summary>
        public bool Upload()
        {
            string serverUrl = ConfigurationManager.AppSettings["MetricsServerUrl"];
            string metricsFile = MetricsLog.MetricsFilePath;
            // Both settings are read on every call, so a changed URL or switch applies at the next
            // attempt.
            if (string.IsNullOrEmpty(serverUrl) || !IsMetricsCollectEnabled() || !File.Exists(metricsFile))
            {
                return false;
            }
            try
            {
                byte[] content = File.ReadAllBytes(metricsFile);
                if (content.Length == 0)
                {
                    return false;
                }
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                    client.UploadData(serverUrl, "POST", content);
                }
                using (FileStream file = new FileStream(metricsFile, FileMode.Open, FileAccess.ReadWrite))
                {
                    // Entries written while the upload ran stay for the next one.
                    byte[] rest = new byte[Math.Max(0, file.Length - content.Length)];
                    // Example: 100 bytes were sent and the file now holds 130. The 30 bytes from
                    // position 100 are read, the file is truncated, and those 30 are written back
                    // at its start.
                    file.Position = content.Length;
                    file.Read(rest, 0, rest.Length);
                    file.SetLength(0);
                    file.Write(rest, 0, rest.Length);
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (IOException)
            {
                // An IOException while trimming, after the server took the data, also returns
                // false.
                return false;
            }
        }

        private static bool IsMetricsCollectEnabled()
        {
            string config = VCPathManager.VCProgramDataPath + "Config\\MetricsSetting.config";
            if (!File.Exists(config))
            {
                return false;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                using (FileStream stream = File.OpenRead(config))
                {
                    document.Load(stream);
                }
                // The setting is looked up only in the root's first child element, and "true"
                // matches in any letter case.
                XmlNode settings = document.DocumentElement == null ? null : document.DocumentElement.FirstChild;
                XmlElement setting = settings == null ? null : settings["EnableMetricsCollect"];
                return setting != null && string.Equals(setting.GetAttribute("value"), "true", StringComparison.OrdinalIgnoreCase);
            }
            catch (XmlException)
            {
            }
            // A missing element, a missing attribute or malformed XML all count as disabled.
            return false;
        }
    }
}
