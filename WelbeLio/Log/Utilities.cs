using System.Runtime.InteropServices;
using MiteVel.Utilities.VCUtilities;

namespace WelbeLio.Log
{
    /// <summary>
    /// Machine functions of the high-privilege service.
    /// </summary>
    public static class Utilities
    {
        private const int SM_DIGITIZER = 94;
        private const int NID_INTEGRATED_PEN = 0x01;
        private const int NID_EXTERNAL_PEN = 0x02;

        /// <summary>
        /// The program of the monitoring toolkit's host, which runs the collectors that write the
        /// VTData files; here the example host of stubs/MonitorHost.
        /// </summary>
        private const string VTProcessName = "MonitorHost";

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Whether the machine takes pen input (an integrated or external pen digitizer).
        /// </summary>
        public static bool IsSupportPen()
        {
            return (GetSystemMetrics(SM_DIGITIZER) & (NID_INTEGRATED_PEN | NID_EXTERNAL_PEN)) != 0;
        }

        /// <summary>
        /// Starts the monitoring toolkit's host from the program folder unless it runs.
        /// </summary>
        public static void StartVTProcess()
        {
            if (!VCCommonFunc.IsRunning(VTProcessName))
            {
                VCCommonFunc.Instance.LaunchProgram(VCPathManager.VCProgramFilesPath + VTProcessName + ".exe", string.Empty, string.Empty, false);
            }
        }
    }
}
