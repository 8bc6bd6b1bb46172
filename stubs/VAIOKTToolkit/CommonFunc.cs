// Stand-in for the KT toolkit's helpers (VAIOKTToolkit.Utilities): the machine's identity, the
// weekly grouping of the collectors' raw files, file housekeeping and the toolkit's registry values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace VAIOKTToolkit.Utilities
{
    /// <summary>The files of one week, Sunday 00:00 to the next Sunday.</summary>
    public class WeeklyFileInfo
    {
        public WeeklyFileInfo()
        {
            FileNameList = new List<string>();
        }

        public DateTime BeginAggrDateTime { get; set; }

        public DateTime EndAggrDateTime { get; set; }

        public List<string> FileNameList { get; private set; }
    }

    public static class ReadVTRawData
    {
        /// <summary>Reads a collector's raw file as written (plain text); "" when it can't be read.</summary>
        public static bool ReadRawData(string path, ref string content)
        {
            try
            {
                content = File.ReadAllText(path);
                return true;
            }
            catch (Exception)
            {
                content = string.Empty;
                return false;
            }
        }
    }

    public class CommonFunc
    {
        private const string KTRegistryKey = @"Software\VAIOKTToolkit";

        /// <summary>Reads the machine's identity from WMI Win32_ComputerSystemProduct ("" if absent).</summary>
        public CommonFunc()
        {
            Name = IdentifyingNumber = UUID = string.Empty;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, IdentifyingNumber, UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject product in searcher.Get())
                {
                    Name = (product.GetPropertyValue("Name") ?? string.Empty).ToString();
                    IdentifyingNumber = (product.GetPropertyValue("IdentifyingNumber") ?? string.Empty).ToString();
                    UUID = (product.GetPropertyValue("UUID") ?? string.Empty).ToString();
                }
            }
        }

        public string Name { get; private set; }

        public string IdentifyingNumber { get; private set; }

        public string UUID { get; private set; }

        /// <summary>Tells the host the plug-in has finished, through the callback it gave.</summary>
        public static void PublishExecutedCommand(string assemblyName, Action<string> callbackFunction)
        {
            if (callbackFunction != null)
            {
                callbackFunction(assemblyName);
            }
        }

        /// <summary>The week (Sunday 00:00) the day belongs to.</summary>
        public static DateTime GetTheWeekSunday(DateTime day)
        {
            return new DateTime(day.Year, day.Month, day.Day, 0, 0, 0, day.Kind).AddDays(-(int)day.DayOfWeek);
        }

        /// <summary>Groups the folder's matching files by the week of their date, earliest week first.</summary>
        public static void GetWeekFileList(string folder, string searchPattern, ref List<WeeklyFileInfo> weeklyFileList)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (IGrouping<DateTime, string> week in Directory.GetFiles(folder, searchPattern)
                .GroupBy(f => GetTheWeekSunday(FileDate(f))).OrderBy(g => g.Key))
            {
                WeeklyFileInfo info = new WeeklyFileInfo();
                info.BeginAggrDateTime = week.Key;
                info.EndAggrDateTime = week.Key.AddDays(7);
                info.FileNameList.AddRange(week.OrderBy(f => f, StringComparer.Ordinal));
                weeklyFileList.Add(info);
            }
        }

        /// <summary>Deletes the matching files dated before the given day.</summary>
        public static void RemoveLocalFileExpire(string folder, string searchPattern, DateTime before)
        {
            foreach (string file in MatchingFiles(folder, searchPattern).Where(f => FileDate(f) < before))
            {
                DeleteFile(file);
            }
        }

        /// <summary>Deletes each matching file larger than the given size.</summary>
        public static void RemoveLocalFileLarger(string folder, string searchPattern, int maxBytes)
        {
            foreach (string file in MatchingFiles(folder, searchPattern).Where(f => new FileInfo(f).Length > maxBytes))
            {
                DeleteFile(file);
            }
        }

        public static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The product's folder under ProgramData, made if missing. The callers spell the same
        /// folders as one text with '\', so the path is joined the same way.
        /// </summary>
        public static string GetDataFolder(string productPath, string subFolder)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productPath + "\\" + subFolder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static bool GeneratePlainTextFile(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool StringToInt(string text, ref int value)
        {
            return int.TryParse(text, out value);
        }

        public static bool StringToDateTime(string text, string format, ref DateTime value)
        {
            return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        /// <summary>The characters of the input that match the pattern, in order.</summary>
        public static string GetUpperString(string input, string regexPattern)
        {
            return string.Concat(Regex.Matches(input, regexPattern).Cast<Match>().Select(m => m.Value));
        }

        /// <summary>The toolkit's value of that name (HKLM\Software\VAIOKTToolkit), "" if unset.</summary>
        public static string GetKTRegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KTRegistryKey))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(name, string.Empty), CultureInfo.InvariantCulture);
            }
        }

        public static void SetKTRegistryValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KTRegistryKey))
            {
                key.SetValue(name, value);
            }
        }

        private static IEnumerable<string> MatchingFiles(string folder, string searchPattern)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, searchPattern) : new string[0];
        }

        /// <summary>The date in the file's name (…yyyyMMdd.ext), else its last write day (UTC).</summary>
        private static DateTime FileDate(string path)
        {
            Match match = Regex.Match(Path.GetFileNameWithoutExtension(path), @"(\d{8})$");
            DateTime date;
            if (match.Success && DateTime.TryParseExact(match.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return File.GetLastWriteTimeUtc(path).Date;
        }
    }
}
