// Stand-in for the monitoring toolkit's utilities (PELVOVANTmToolkit.Utility): module validation,
// the collectors' log files and their settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PELVOVANTmToolkit.Data;
using PELVOVANTmToolkit.ResolutionCfg;

namespace PELVOVANTmToolkit.Utility
{
    public class AntiTamper
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("PELVOVANTmToolkit module check");

        /// <summary>
        /// The answer to a validation challenge: a keyed hash, so a module built against another
        /// toolkit answers differently from the host.
        /// </summary>
        public string Encrypt(string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        /// <summary>Appends the text to the log file (callers all pass append); an IOException reaches the caller.</summary>
        public void UpdateLogFile(string path, string text, bool append)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, text);
        }
    }

    public class ParseConfig
    {
        /// <summary>The interval in ms set for the key in the host's settings, else the default.</summary>
        public int GetConfigInterval(string key, int defaultInterval)
        {
            int interval;
            return int.TryParse(ConfigFile.Read(key), out interval) && interval > 0 ? interval : defaultInterval;
        }
    }

    /// <summary>The collectors' daily files: &lt;prefix&gt;&lt;yyyyMMdd&gt;.dat in the data folder.</summary>
    public static class CommonFunction
    {
        public static string GetDataFolder()
        {
            Directory.CreateDirectory(DataFolder.Path);
            return DataFolder.Path;
        }

        /// <summary>Deletes the prefix's files dated more than the given days before today (UTC).</summary>
        public static void DeleteFiles(string prefix, int days)
        {
            DateTime oldest = DateTime.UtcNow.Date.AddDays(-days);
            foreach (KeyValuePair<string, DateTime> file in DailyFiles(prefix).Where(f => f.Value < oldest))
            {
                File.Delete(file.Key);
            }
        }

        /// <summary>
        /// After the clock was set back to now: deletes the prefix's files dated after now, and
        /// the rows of now's file stamped (Unix seconds) at or after the given time.
        /// </summary>
        public static void DeleteFiles(DateTime now, string prefix, long unixSeconds)
        {
            foreach (KeyValuePair<string, DateTime> file in DailyFiles(prefix).Where(f => f.Value >= now.Date))
            {
                if (file.Value > now.Date)
                {
                    File.Delete(file.Key);
                    continue;
                }

                string[] lines = File.ReadAllText(file.Key).Split(new[] { "\r\n" }, StringSplitOptions.None);
                File.WriteAllText(file.Key, string.Join("\r\n", lines.Where(line =>
                {
                    long stamp;
                    return !long.TryParse(line.Split('\t')[0], out stamp) || stamp < unixSeconds;
                })));
            }
        }

        /// <summary>Deletes the prefix's oldest files while together they are larger than the given MB.</summary>
        public static void CheckFilesSize(string prefix, int megabytes)
        {
            List<KeyValuePair<string, DateTime>> files = DailyFiles(prefix).ToList();
            long total = files.Sum(f => new FileInfo(f.Key).Length);
            for (int i = 0; i < files.Count && total > megabytes * 1048576L; i++)
            {
                total -= new FileInfo(files[i].Key).Length;
                File.Delete(files[i].Key);
            }
        }

        /// <summary>The prefix's daily files with their dates, oldest first.</summary>
        private static IEnumerable<KeyValuePair<string, DateTime>> DailyFiles(string prefix)
        {
            List<KeyValuePair<string, DateTime>> files = new List<KeyValuePair<string, DateTime>>();
            foreach (string path in Directory.GetFiles(GetDataFolder(), prefix + "*.dat"))
            {
                string name = Path.GetFileNameWithoutExtension(path).Substring(prefix.Length);
                DateTime date;
                if (Path.GetExtension(path) == ".dat"
                    && DateTime.TryParseExact(name, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    files.Add(new KeyValuePair<string, DateTime>(path, date));
                }
            }
            return files.OrderBy(f => f.Value);
        }
    }
}
