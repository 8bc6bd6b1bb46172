using System;
using System.ServiceModel;
using System.Threading;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace WelbeLio.CrossProcessCommunication
{
    /// <summary>
    /// The running tray's command channel as the other hosts use it: a command line sent there is
    /// published to the tray's plug-ins. Sent on a worker thread; when no tray runs, nothing happens.
    /// </summary>
    public static class TrayCommandChannel
    {
        public static void Send(string[] args)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                ChannelFactory<ICrossProcessCommunicationContract> factory = null;
                try
                {
                    factory = new ChannelFactory<ICrossProcessCommunicationContract>(new NetNamedPipeBinding(), AbstractWcfHost<object, ICrossProcessCommunicationContract>.EndpointAddress());
                    factory.CreateChannel().SendCommand(VCHostProcess.VCSystemTray, args);
                    factory.Close();
                }
                catch (Exception)
                {
                    if (factory != null)
                    {
                        factory.Abort();
                    }
                }
            });
        }
    }
}
