/*
 * Client for the named-pipe duplex service at AbstractWcfHost<Iolo,
 * ITalneniaToolSeviceContract>.EndpointAddress(). Each contract method forwards straight to the
 * WCF channel, and callbacks arrive at the given InstanceContext. WaitForWcf opens the connection,
 * retrying while the service is not yet listening.
 */
using System;
using OneClickCareAPI;
using OneClickCareAPI.CrossProcessCommunication;
using ZalsaLia;
using WelbeLio.WcfHelper;
using System.ServiceModel;
using System.Threading;

namespace OneClickCareBL.IoloWcf
{
    public class IoloProxy : DuplexClientBase<ITalneniaToolSeviceContract>, ITalneniaToolSeviceContract
    {
        /// <summary>
        /// Both timeouts are TimeSpan.MaxValue, so sends and idle waits on this channel never time
        /// out.
        /// </summary>
        public IoloProxy(InstanceContext callbackInstance)
            :base(callbackInstance, new NetNamedPipeBinding(){ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue}, AbstractWcfHost<Iolo,ITalneniaToolSeviceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// Tries up to 100 opens, one second apart. A failed proxy is aborted and replaced, and the
        /// ref parameter hands the working one back. Returns false after 100 failures, about 100
        /// seconds.
        /// </summary>
        public static bool WaitForWcf(ref IoloProxy instance, InstanceContext callbackInstance)
        {
            bool isOpen = false;

            int count = 0;
            for (count = 0; count < 100; count++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new IoloProxy(callbackInstance);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // count stays below 100 only when break ended the loop.
            if (count != 100)
                isOpen = true;

            return isOpen;
        }

        #region ITalneniaToolSeviceContract Members
        public void StartScan(ZalsaLiaTypes item)
        {
            Channel.StartScan(item);
        }

        public void StartClean(ZalsaLiaTypes item, string publisher)
        {
            Channel.StartClean(item, publisher);
        }

        public void StopScan()
        {
            Channel.StopScan();
        }

        public void StopClean()
        {
            Channel.StopClean();
        }

        public void GetRescueList()
        {
            Channel.GetRescueList();
        }

        public void RescueItem(int ID)
        {
            Channel.RescueItem(ID);
        }

        public bool GetWinDefragStatus()
        {
            return Channel.GetWinDefragStatus();
        }

        public bool IsWindowDfgRunning() 
        {
            return Channel.IsWindowDfgRunning();
        }

        public void ToggleWinDefrag(bool turnOn)
        {
            Channel.ToggleWinDefrag(turnOn);
        }

        #endregion
    }
}
