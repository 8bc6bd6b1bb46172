/*
 * Named-pipe client for ITaskAgentServiceContract, at the endpoint AgentWcfHost gives for
 * AgentTask. Each method forwards straight through Channel with no exception handling and no
 * Close, so errors reach the caller and the caller must close the client.
 */
using OneClickCareAPI;
using MiteVel.Utilities.VCUtilities;
using System.ServiceModel;
using OneClickCareAPI.CrossProcessCommunication;
using System;
using WelbeLio.WcfHelper;

namespace OneClickCareBL.WcfAgent
{
    public class AgentTaskProxy : ClientBase<ITaskAgentServiceContract>, ITaskAgentServiceContract
    {
        /// <summary>
        /// Maximum send and receive timeouts mean calls on this binding never time out.
        /// </summary>
        public AgentTaskProxy() :
            base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                 AgentWcfHost<AgentTask, ITaskAgentServiceContract>.EndpointAddress())
        {
        }

        #region ITaskAgentServiceContract 成员

        public bool LaunchProgramByVCAgent(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return Channel.LaunchProgramByVCAgent(command, cmdLine, startupPath, waitForWindow);
        }

        public string GetNextRunTime()
        {
            return Channel.GetNextRunTime();
        }

        public bool ToggleCollector(bool OnOrOff)
        {
            return Channel.ToggleCollector(OnOrOff);
        }

        #endregion
    }
}
