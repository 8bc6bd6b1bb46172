using MiteVel.Utilities.VCUtilities;

namespace WelbeLio.Diagnostic
{
    /// <summary>
    /// Common functions of the Solve plug-in's administrator service (SolveBL.SolveWCF.Solve).
    /// </summary>
    public static class SolveCommonFunc
    {
        /// <summary>
        /// Starts a program for the service's caller.
        /// </summary>
        /// <param name="fileName">Program to start</param>
        /// <param name="commandLine">Its arguments</param>
        /// <param name="workDirectory">Working folder; empty for the program's folder</param>
        /// <param name="waitExit">True waits until the program ends</param>
        /// <returns>True when the program started</returns>
        public static bool LaunchProgram(string fileName, string commandLine, string workDirectory, bool waitExit)
        {
            return VCCommonFunc.Instance.LaunchProgram(fileName, commandLine, workDirectory, waitExit);
        }
    }
}
