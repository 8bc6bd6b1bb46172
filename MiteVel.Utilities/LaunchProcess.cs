using MiteVel.Utilities.VCUtilities;

namespace MiteVel.Utilities
{
    /// <summary>
    /// Starts the product's host processes.
    /// </summary>
    public class LaunchProcess
    {
        /// <summary>
        /// Starts VCAgentServer.exe from the program folder.
        /// </summary>
        /// <param name="checkUpdateNow">True passes "-s", which makes the agent check for updates at once</param>
        /// <param name="parameter">Further argument for the agent, or empty</param>
        /// <returns>True when the process started</returns>
        public bool OpenVCAgentServic(bool checkUpdateNow, string parameter)
        {
            string arguments = checkUpdateNow ? "-s" : string.Empty;
            if (!string.IsNullOrEmpty(parameter))
            {
                arguments = (arguments + " " + parameter).Trim();
            }

            return VCCommonFunc.Instance.LaunchProgram(VCPathManager.VCProgramFilesPath + "VCAgentServer.exe", arguments, string.Empty);
        }
    }
}
