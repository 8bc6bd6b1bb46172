/*
 * Service-side implementation of IOneClickCareServiceContract. Each operation resolves
 * IOneClickCare from the application service on every call and delegates to it. Program launching
 * is the exception and goes to VCCommonFunc.Instance, while SetLanguageInformation is not
 * supported.
 */
using System;
using OneClickCareAPI;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI.CrossProcessCommunication;
using WelbeLio.App;
using System.ServiceModel;

namespace OneClickCareBL.Wcf
{
    public class OneClickCare : IOneClickCareServiceContract
    {
        /// <summary>
        /// Static, so one callback reference is shared by every service instance.
        /// </summary>
        public static IOneClickCareCallBack _callBack;

        public bool BeginOneClickCare(FixType type_fix, CheckType type_check)
        {
            IOneClickCare component = AppCore.ApplicationService.GetInstanceOf<IOneClickCare>();
            return component.BeginOneClickCare(type_fix, type_check);
        }

        public void SetLanguageInformation(string langPathn, string currentCultureName)
        {
            // Always throws, so a client calling this through WCF receives a fault.
            throw new NotSupportedException();
        }

        public int FixAIssue(int testItem)
        {
            IOneClickCare component = AppCore.ApplicationService.GetInstanceOf<IOneClickCare>();
            return component.FixAIssue(testItem);
        }

        public void BeginFixAll(FixType type)
        {
            IOneClickCare component = AppCore.ApplicationService.GetInstanceOf<IOneClickCare>();
            component.BeginFixAll(type);
        }

        public bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return VCCommonFunc.Instance.LaunchProgram(command, cmdLine, startupPath, waitForWindow);
        }
    }
}
