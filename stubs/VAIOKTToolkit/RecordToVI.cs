// Stand-in for the KT toolkit's telemetry sender (VAIOKTToolkit.Utilities.RecordToVI). Instead of
// sending, it keeps each record as a line of the file named by the RECORDTOVI_FILE setting
// (environment variable); unset, sending is off (IsEnable is false) and nothing is kept.
// A line: key, application id, begin, end (yyyy-MM-dd HH:mm:ss), kind, then the record's fields,
// tab-separated.
using System;
using System.Globalization;
using System.IO;

namespace VAIOKTToolkit.Utilities
{
    public static class RecordToVI
    {
        private static readonly object fileLock = new object();

        public static bool IsEnable()
        {
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RECORDTOVI_FILE"));
        }

        public static void RecordDataToVI(string key, string applicationId, string[] data, DateTime start, DateTime stop, DateTimeKind kind)
        {
            string file = Environment.GetEnvironmentVariable("RECORDTOVI_FILE");
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            string line = string.Join("\t", new[]
            {
                key, applicationId,
                start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                stop.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                kind.ToString(), string.Join("\t", data)
            });
            lock (fileLock)
            {
                File.AppendAllText(file, line + "\r\n");
            }
        }
    }
}
