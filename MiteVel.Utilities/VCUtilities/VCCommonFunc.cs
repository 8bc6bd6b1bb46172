using System.IO;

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
    /// Common functions of the product.
    /// </summary>
    public class VCCommonFunc
    {
        /// <summary>
        /// Whether the user accepted the EULA: the EULA screen writes "Yes" into SEULA\State.
        /// </summary>
        /// <returns>True only when the state file says "Yes"</returns>
        public static bool IsEUALAccepted()
        {
            string statePath = VCPathManager.VCProgramDataPath + "SEULA\\State";
            return File.Exists(statePath) && File.ReadAllText(statePath).Trim() == "Yes";
        }

        /// <summary>
        /// Clears a EULA state flag.
        /// </summary>
        /// <param name="flag">Flag to clear</param>
        public static void DeleteSEULAFlag(EULAStateFlag flag)
        {
            string flagPath = VCPathManager.VCProgramDataPath + "SEULA\\" + flag;
            if (File.Exists(flagPath))
            {
                File.Delete(flagPath);
            }
        }
    }
}
