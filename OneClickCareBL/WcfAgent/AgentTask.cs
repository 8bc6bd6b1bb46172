/*
 * AgentTaskHost ties AgentTask to ITaskAgentServiceContract through AgentWcfHost. AgentTask
 * launches programs through VCCommonFunc, reads the next run time from a new OCCConfigSettingMgr
 * on each call, and toggles the performance collector.
 */
using OneClickCareAPI;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI.CrossProcessCommunication;
using WelbeLio.PubSub;
using WelbeLio.APIs;
using WelbeLio.App;


namespace OneClickCareBL.WcfAgent
{
    public class AgentTaskHost : WelbeLio.WcfHelper.AgentWcfHost<AgentTask, ITaskAgentServiceContract>
    {
    }

    public class AgentTask : ITaskAgentServiceContract
    {
        #region ITaskAgentServiceContract 成员

        public bool LaunchProgramByVCAgent(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return VCCommonFunc.Instance.LaunchProgram(command, cmdLine, startupPath, waitForWindow);
        }

        public string GetNextRunTime()
        {
            OCCConfigSettingMgr confgiMgr = new OCCConfigSettingMgr();
            return confgiMgr.GetNextRunTime();
        }
        
        public bool ToggleCollector(bool OnOrOff)
        {
            bool toggleResult = false;

            // The command is published before the monitor lookup and whatever its result; the flag
            // travels as "True" or "False".
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { 
                EventTarget = "PerformanceMonitor",
                Command="SettingChange",
                Parameter=OnOrOff.ToString(),
            });

            IMonitor monitor = (IMonitor)AppCore.ApplicationService.GetInstanceOf<IMonitor>();
            // Without a registered IMonitor the method returns false, even though the command was
            // already published.
            if (monitor != null)
            {
                toggleResult = monitor.ToggleCollector(OnOrOff);
            }
            return toggleResult;
        }
        #endregion
    }
}
