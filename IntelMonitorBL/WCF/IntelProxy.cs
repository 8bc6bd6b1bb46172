/*
 * Connects to the Intel service over a named pipe at the address the host exposes, and forwards
 * calls through the channel. WaitForEvent opens the connection, retrying with a fresh proxy after
 * each failure.
 */
using System;
using System.ServiceModel;
using System.Threading;
using WelbeLio.WcfHelper;

namespace IntelMonitorBL.WCF
{
    public class IntelProxy : ClientBase<IIntelMonitorServiceContract>, IIntelMonitorServiceContract
    {
        /// <summary>
        /// Maximum timeouts keep the binding from cutting off long calls or idle sessions.
        /// </summary>
        public IntelProxy()
            : base(new NetNamedPipeBinding
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            }, AgentWcfHost<Intel, IIntelMonitorServiceContract>.EndpointAddress())
        { }

        public void PrepareIntelData(DateTime currentDateTime)
        {
            Channel.PrepareIntelData(currentDateTime);
        }

        public static bool WaitForEvent(ref IntelProxy instance)
        {
            bool isOpened = false;
            int retryCount;

            instance = new IntelProxy();
            for (retryCount = 0; retryCount < 50; retryCount++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A failed open leaves the client faulted, so it is aborted and replaced
                    // before waiting one second.
                    instance.Abort();
                    instance = new IntelProxy();
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            // Reaching 50 means every attempt failed, because a successful open breaks out
            // earlier.
            if (retryCount != 50)
            {
                isOpened = true;
            }

            return isOpened;
        }
    }
}
