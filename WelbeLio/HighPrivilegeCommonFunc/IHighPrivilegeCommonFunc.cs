using System.Collections.Generic;

namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// The functions that need the rights of the administrator host (VCAdmin): the plug-ins get
    /// them through AppCore.ApplicationService, whichever process they run in.
    /// </summary>
    public interface IHighPrivilegeCommonFunc
    {
        /// <summary>
        /// Starts a program in the user's console session.
        /// </summary>
        void CreateProcessInConsoleSession(string fileName, string commandLine, string workDirectory, bool waitExit);

        /// <summary>
        /// The machine's model name; true when it is known.
        /// </summary>
        bool GetModelName(ref string modelName);

        /// <summary>
        /// Writes a string value of the product's registry key; true on success.
        /// </summary>
        bool SetRegistryValue(string item, string value);

        /// <summary>
        /// Deletes the files of a folder; true when every file was deleted.
        /// </summary>
        bool DeleteFiles(string path);

        /// <summary>
        /// Whether a physical disk is a solid state drive; true when the disk was found.
        /// </summary>
        bool IsSSD(uint index, ref bool isSSD);

        /// <summary>
        /// The health of each battery.
        /// </summary>
        Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth();

        /// <summary>
        /// The battery module: "Check" gives the battery report's list, "Log" the battery
        /// information for the metrics (both a List of strings).
        /// </summary>
        object BatteryModule(string method);

        /// <summary>
        /// Whether the machine has a battery.
        /// </summary>
        bool IsBatteryExist();

        /// <summary>
        /// The number of batteries the battery driver reports.
        /// </summary>
        void GetBatteryDriverNum(ref int count);

        /// <summary>
        /// Whether the drive of the product's data has the space a job needs.
        /// </summary>
        /// <param name="requiredSpace">The space needed, in KB</param>
        bool CheckFreeDiskSpace(ulong requiredSpace);
    }
}
