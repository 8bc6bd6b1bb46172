/*
 * Service-side implementation of the WCF contract. Each LaunchProgram request that arrives over
 * the channel is handed to SolveCommonFunc.LaunchProgram with the same four arguments, and that
 * call's boolean result goes back to the caller.
 */
using System;
using System.ServiceModel;
using MiteVel.Utilities.KeyUtilities;
using SolveAPI;
using Microsoft.Win32;
using WelbeLio.Diagnostic;

namespace SolveBL.SolveWCF
{
    /// <summary>
    /// WCFコンテンツ。
    /// </summary>
    public class Solve : ISolveServiceContract
    {
        /// <summary>
        /// プログラム起動。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="commandLine"></param>
        /// <param name="workDirecotry"></param>
        /// <param name="waitExist"></param>
        /// <returns></returns>
        public bool LaunchProgram(String fileName, String commandLine, String workDirecotry, bool waitExist)
        {
            bool res = true;
            // The result reaches the WCF client unchanged.
            res = SolveCommonFunc.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
            return res;
        }
    }
}
