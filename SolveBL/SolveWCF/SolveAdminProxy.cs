/*
 * Client side of the named-pipe WCF service. LaunchProgram calls are forwarded over the channel.
 * WaitForEvent keeps trying to open a connection until the service accepts it or the attempts run
 * out.
 */
using System;
using System.ServiceModel;
using System.Threading;
using WelbeLio.WcfHelper;

namespace SolveBL.SolveWCF
{
    /// <summary>
    /// WCFプロキシ。
    /// </summary>
    public class SolveAdminProxy : 
        ClientBase<SolveBL.SolveWCF.ISolveServiceContract>, SolveBL.SolveWCF.ISolveServiceContract
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SolveAdminProxy() : 
            base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
            AbstractWcfHost<Solve, ISolveServiceContract>.EndpointAddress())
        {
        }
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
            // Runs through the WCF channel. The binding sets SendTimeout to TimeSpan.MaxValue, so
            // this call waits for the service's reply without a time limit.
            return Channel.LaunchProgram(fileName, commandLine, workDirecotry, waitExist);
        }
        /// <summary>
        /// イベント開始まで待つ
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static bool WaitForEvent(ref SolveAdminProxy instance)
        {
            // Returns true only if Open succeeds within 50 attempts. With 500 ms between failures,
            // the worst case is about 25 seconds. The opened proxy reaches the caller through the
            // ref parameter.
            bool ret = false;
            int retryCount = 0;

            instance = new SolveAdminProxy();
            for (; retryCount < 50; retryCount++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A ClientBase whose Open failed cannot be opened again, so it is aborted and
                    // replaced by a fresh proxy before the next attempt.
                    instance.Abort();
                    instance = new SolveAdminProxy();
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
            // The break leaves retryCount below 50. It reaches exactly 50 only when every attempt
            // failed, and then instance holds an unopened proxy.
            if (retryCount != 50)
            {
                ret = true;
            }
            return ret;
        }
    }
}
