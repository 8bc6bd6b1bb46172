using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ZalvaTec.KnownPath;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// EULA state flags, each kept as a file under the product's SEULA folder.
    /// </summary>
    public enum EULAStateFlag
    {
        WaitingVCAgentServer,
        DisplayingEula
    }

    /// <summary>
    /// Common functions of the product: its language folders, registry values, processes and
    /// machine information.
    /// </summary>
    public class VCCommonFunc
    {
        /// <summary>
        /// The product's registry key under HKEY_LOCAL_MACHINE.
        /// </summary>
        private const string ProductKey = @"SOFTWARE\Sony Corporation\PELVOVAN Care";

        private const string DefaultRegion = "Default";
        private const string DefaultCulture = "en-US";

        /// <summary>
        /// The region folders (langregion\AP, CN, EU, JP, US), each followed by the countries whose
        /// languages it holds; a country not named here takes Default.
        /// </summary>
        private static readonly string[][] CountryRegions =
        {
            new[] { "AP", "AU", "HK", "ID", "IN", "KR", "MY", "NZ", "PH", "SG", "TH", "TW", "VN" },
            new[] { "CN", "CN" },
            new[] { "EU", "AT", "BE", "BG", "CH", "CZ", "DE", "DK", "ES", "FI", "FR", "GB", "GR", "HU", "IE", "IT", "LU", "NL", "NO", "PL", "PT", "RO", "RU", "SE", "SK", "TR" },
            new[] { "JP", "JP" },
            new[] { "US", "BR", "CA", "MX", "US" }
        };

        private static readonly object InstanceLock = new object();
        private static VCCommonFunc _instance;

        private readonly string _languagePath;

        /// <summary>
        /// Creates the common functions for a language folder.
        /// </summary>
        /// <param name="languagePath">Language folder, "&lt;program folder&gt;langregion\&lt;region&gt;\&lt;culture&gt;"</param>
        /// <param name="detectLanguage">True finds the folder of the machine's region and UI culture instead</param>
        public VCCommonFunc(string languagePath, bool detectLanguage)
        {
            if (detectLanguage || string.IsNullOrEmpty(languagePath))
            {
                string region = FolderOr(LangRegionPath, RegionOf(CurrentCountry()), DefaultRegion);
                languagePath = LangRegionPath + region + "\\" + FolderOr(LangRegionPath + region + "\\", CultureInfo.CurrentUICulture.Name, DefaultCulture);
            }
            _languagePath = languagePath.TrimEnd('\\', '/');
            CultureFolder = Path.GetFileName(_languagePath.Replace('\\', '/'));
        }

        /// <summary>
        /// The common functions for the machine's language.
        /// </summary>
        public static VCCommonFunc Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = new VCCommonFunc(null, true));
                }
            }
        }

        /// <summary>
        /// The culture folder name, for example "en-US".
        /// </summary>
        public string CultureFolder { get; set; }

        /// <summary>
        /// The culture name of the language folder.
        /// </summary>
        public string CurrentCulture
        {
            get { return CultureFolder; }
        }

        /// <summary>
        /// The language folder, "&lt;program folder&gt;langregion\&lt;region&gt;\&lt;culture&gt;".
        /// </summary>
        public string LanguagePath
        {
            get { return _languagePath; }
        }

        /// <summary>
        /// The default language folder of the current region: its en-US folder, else its first one.
        /// </summary>
        public string CurRegionDefLangPath
        {
            get
            {
                string regionPath = _languagePath.Substring(0, _languagePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                string[] cultures = Directory.Exists(regionPath) ? Directory.GetDirectories(regionPath).Select(d => Path.GetFileName(d)).OrderBy(d => d).ToArray() : new string[0];
                return regionPath + (cultures.Contains(DefaultCulture) || cultures.Length == 0 ? DefaultCulture : cultures[0]);
            }
        }

        /// <summary>
        /// The product's default language folder, langregion\Default\en-US.
        /// </summary>
        public string DefaultLangPath
        {
            get { return LangRegionPath + DefaultRegion + "\\" + DefaultCulture; }
        }

        private static string LangRegionPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "langregion\\"; }
        }

        private static string CurrentCountry()
        {
            try
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return DefaultRegion;
            }
        }

        private static string RegionOf(string country)
        {
            string[] region = CountryRegions.FirstOrDefault(r => Array.IndexOf(r, country, 1) > 0);
            return region == null ? DefaultRegion : region[0];
        }

        private static string FolderOr(string parent, string name, string fallback)
        {
            return !string.IsNullOrEmpty(name) && Directory.Exists(parent + name) ? name : fallback;
        }

        #region EULA

        /// <summary>
        /// Whether the user accepted the EULA: the EULA screen writes "Yes" into SEULA\State.
        /// </summary>
        /// <returns>True only when the state file says "Yes"</returns>
        public static bool IsEUALAccepted()
        {
            return SEULAState == "Yes";
        }

        /// <summary>
        /// What the EULA screen recorded in SEULA\State ("Yes" or "No"), or null before it has.
        /// </summary>
        public static string SEULAState
        {
            get
            {
                string statePath = SEULAFolder + "State";
                return File.Exists(statePath) ? File.ReadAllText(statePath).Trim() : null;
            }
        }

        /// <summary>
        /// The folder where the EULA screen records its answers.
        /// </summary>
        public static string SEULAFolder
        {
            get { return VCPathManager.VCProgramDataPath + "SEULA\\"; }
        }

        /// <summary>
        /// Clears a EULA state flag.
        /// </summary>
        /// <param name="flag">Flag to clear</param>
        public static void DeleteSEULAFlag(EULAStateFlag flag)
        {
            string flagPath = SEULAFolder + flag;
            if (File.Exists(flagPath))
            {
                File.Delete(flagPath);
            }
        }

        #endregion

        #region Registry

        /// <summary>
        /// Reads a value of the product's registry key.
        /// </summary>
        /// <returns>The value as a string, or an empty string when it is missing</returns>
        public static string GetRegistryValue(string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? string.Empty : value.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes a string value of the product's registry key.
        /// </summary>
        /// <returns>True on success</returns>
        public static bool SetRegistryValue(string valueName, string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
                {
                    key.SetValue(valueName, value ?? string.Empty);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the metrics GUID of an item in the product's registry key. An empty guid is
        /// replaced by the stored one, or by a new one that is then stored.
        /// </summary>
        /// <returns>True on success</returns>
        public static bool SetMetricsRegistryValue(string item, ref string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = GetRegistryValue(item);
                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                }
            }
            return SetRegistryValue(item, guid);
        }

        /// <summary>
        /// Deletes a value of the product's registry key.
        /// </summary>
        /// <returns>True when the value is gone</returns>
        public static bool DeleteRegistryValue(string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(valueName, false);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a sub key of the product's registry key with everything under it.
        /// </summary>
        /// <returns>True when the key is gone</returns>
        public static bool DeleteRegistrySubKeyTree(string subKey)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey, true))
                {
                    if (key != null)
                    {
                        key.DeleteSubKeyTree(subKey, false);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <returns>True when the file is gone</returns>
        public static bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the files of a folder; its sub folders stay.
        /// </summary>
        /// <returns>True when every file was deleted</returns>
        public static bool DeleteFiles(string folder)
        {
            bool result = true;
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    result &= DeleteFile(file);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the oldest report in the report folder.
        /// </summary>
        /// <returns>False when there is no report left to delete</returns>
        public bool DeleteOldReport()
        {
            string folder = VCPathManager.ReportFolderPath;
            string oldest = Directory.Exists(folder) ? Directory.GetFiles(folder, "Report*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault() : null;
            return oldest != null && DeleteFile(oldest);
        }

        #endregion

        #region Processes

        /// <summary>
        /// Starts a program. The command line may begin with the program itself, as for
        /// CreateProcess; it is then not passed again.
        /// </summary>
        /// <param name="fileName">Program to start</param>
        /// <param name="commandLine">Its arguments</param>
        /// <param name="workDirectory">Working folder; empty for the program's folder</param>
        /// <param name="waitForExit">True waits until the program ends</param>
        /// <returns>True when the program started</returns>
        public bool LaunchProgram(string fileName, string commandLine, string workDirectory, bool waitForExit = false)
        {
            string arguments = commandLine ?? string.Empty;
            foreach (string self in new[] { "\"" + fileName + "\"", fileName })
            {
                if (arguments.StartsWith(self, StringComparison.OrdinalIgnoreCase))
                {
                    arguments = arguments.Substring(self.Length).TrimStart();
                    break;
                }
            }

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false };
                if (!string.IsNullOrEmpty(workDirectory))
                {
                    startInfo.WorkingDirectory = workDirectory;
                }
                using (Process process = Process.Start(startInfo))
                {
                    if (waitForExit && process != null)
                    {
                        process.WaitForExit();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a program in the user's console session. The calling service process runs
        /// in the same session here, so the program is started as by LaunchProgram.
        /// </summary>
        public void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirectory, bool waitExit)
        {
            LaunchProgram(fileName, commandLine, workDirectory, waitExit);
        }

        /// <summary>
        /// Runs the platform's schtasks.exe with the given arguments and waits for it.
        /// </summary>
        public void ExecuteWinSchtasksExe(string arguments)
        {
            LaunchProgram(new KnownPathManager().GetSystem32Path() + "\\schtasks.exe", arguments, string.Empty, true);
        }

        /// <summary>
        /// Makes sure the administrator host VCAdmin.exe runs.
        /// </summary>
        /// <returns>True when it runs or was started</returns>
        public bool OpenVCAdminServic()
        {
            return IsRunning("VCAdmin") || LaunchProgram(VCPathManager.VCProgramFilesPath + "VCAdmin.exe", string.Empty, string.Empty);
        }

        /// <summary>
        /// Makes sure the agent host VCAgentServer.exe runs.
        /// </summary>
        /// <returns>True when it runs or was started</returns>
        public bool OpenVCAgentServic()
        {
            return IsRunning("VCAgentServer") || new LaunchProcess().OpenVCAgentServic(false, string.Empty);
        }

        /// <summary>
        /// Whether a process of that name runs.
        /// </summary>
        public static bool IsRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        #endregion

        #region Product and machine

        /// <summary>
        /// The installed product version, the first line of Version.txt in the program folder.
        /// </summary>
        /// <returns>A dotted version such as "8.4.1.0", or an empty string</returns>
        public string GetVersion()
        {
            string versionFile = Path.Combine(VCPathManager.VCProgramFilesPath, "Version.txt");
            return File.Exists(versionFile) ? (File.ReadLines(versionFile).FirstOrDefault() ?? string.Empty).Trim() : string.Empty;
        }

        /// <summary>
        /// The product build version, as the metrics record it.
        /// </summary>
        public string GetBuildVersion()
        {
            return GetVersion();
        }

        /// <summary>
        /// Whether the system is Windows 10 or later.
        /// </summary>
        public bool IsWin10orLaterSystem()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;
        }

        /// <summary>
        /// Whether the product was first started less than thirty days ago (the FirstBoot value,
        /// "yyyy/MM/dd HH:mm:ss").
        /// </summary>
        public bool IsRunInThirtyDays()
        {
            DateTime firstBoot;
            return DateTime.TryParseExact(GetRegistryValue("FirstBoot"), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBoot)
                && DateTime.Now - firstBoot < TimeSpan.FromDays(30);
        }

        /// <summary>
        /// The region code of the product, the Region value of its registry key; 0 when unknown.
        /// </summary>
        public int GetRegionEnumValue()
        {
            int region;
            return int.TryParse(GetRegistryValue("Region"), out region) ? region : 0;
        }

        /// <summary>
        /// The battery care tool, BatteryCalibrationTool.exe in the program folder, when it is there.
        /// </summary>
        /// <param name="link">Its path, or empty when it is not installed</param>
        /// <param name="arg">Its arguments</param>
        public void GetVCCInfor(ref string link, ref string arg)
        {
            string tool = Path.Combine(VCPathManager.VCProgramFilesPath, "BatteryCalibrationTool.exe");
            link = File.Exists(tool) ? tool : string.Empty;
            arg = string.Empty;
        }

        /// <summary>
        /// The machine's serial number (BIOS).
        /// </summary>
        public bool GetSerialNumber(ref string serialNumber)
        {
            return SystemInformationWrapper.GetSerialNumber(ref serialNumber);
        }

        /// <summary>
        /// The machine's model name.
        /// </summary>
        public bool GetModelName(ref string modelName)
        {
            return SystemInformationWrapper.Instance.GetModelName(ref modelName);
        }

        /// <summary>
        /// The system information the performance analyzer records.
        /// </summary>
        /// <param name="productId">Product (SKU) number</param>
        /// <param name="language">UI culture of the product</param>
        /// <param name="oem">Manufacturer</param>
        /// <param name="hardwareModel">Model name</param>
        public void GetVAIOInfo(ref string productId, ref string language, ref string oem, ref string hardwareModel)
        {
            productId = SystemInformationWrapper.Query("Win32_ComputerSystem", "SystemSKUNumber");
            language = CultureFolder;
            SystemInformationWrapper.GetComputerSystemInfo(ref oem, ref hardwareModel);
        }

        /// <summary>
        /// Whether a physical disk is a solid state drive (storage media type 4).
        /// </summary>
        /// <param name="diskIndex">Disk number</param>
        /// <param name="isSSD">Set to the answer</param>
        /// <returns>True when the disk was found</returns>
        public bool IS_SSD(uint diskIndex, ref bool isSSD)
        {
            string mediaType = SystemInformationWrapper.Query(@"root\Microsoft\Windows\Storage", "MSFT_PhysicalDisk", "MediaType", "DeviceId = '" + diskIndex + "'");
            isSSD = mediaType == "4";
            return mediaType.Length > 0;
        }

        /// <summary>
        /// Whether the recovery partition can be checked: the machine reports its partitions.
        /// </summary>
        public static bool IsCheckP1Exist()
        {
            return SystemInformationWrapper.QueryAll(@"root\Microsoft\Windows\Storage", "MSFT_Partition", "MbrType").Length > 0;
        }

        /// <summary>
        /// Looks for a recovery partition: 1 a Windows recovery partition (GPT recovery type or
        /// MBR type 0x27), 4 only an older tools partition (MBR type 0x12), 2 none, 8 unknown.
        /// </summary>
        public int GetWin7RecoveryPartition()
        {
            string[] mbrTypes = SystemInformationWrapper.QueryAll(@"root\Microsoft\Windows\Storage", "MSFT_Partition", "MbrType");
            string[] gptTypes = SystemInformationWrapper.QueryAll(@"root\Microsoft\Windows\Storage", "MSFT_Partition", "GptType");
            if (mbrTypes.Length == 0)
            {
                return 8;
            }
            if (mbrTypes.Contains("39") || gptTypes.Any(t => t.Trim('{', '}').Equals("de94bba4-06d1-4d40-a16a-bfd50179d6ac", StringComparison.OrdinalIgnoreCase)))
            {
                return 1;
            }
            return mbrTypes.Contains("18") ? 4 : 2;
        }

        #endregion
    }
}
