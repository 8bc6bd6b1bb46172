namespace VCSystemTray.Wcf
{
    using System.ServiceModel;

    using WelbeLio.App;
    using WelbeLio.CrossProcessCommunication;
    using WelbeLio.PubSub;
    using WelbeLio.WcfHelper;

    /// <summary>
    /// The service of the running tray instance: a command line sent to this host is published to
    /// its plug-ins as CommandLineParametersXME.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CrossProcessCommunicationService : ICrossProcessCommunicationContract
    {
        public void SendCommand(VCHostProcess host, string[] args)
        {
            if (host == AppCore.HostProcess)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = args });
            }
        }
    }

    /// <summary>
    /// Listens for the command lines of later instances.
    /// </summary>
    public class CrossProcessCommunicationHost : AbstractWcfHost<CrossProcessCommunicationService, ICrossProcessCommunicationContract>
    {
    }

    /// <summary>
    /// Sends this instance's command line to the running one.
    /// </summary>
    public class CrossProcessCommunicationProxy : ClientBase<ICrossProcessCommunicationContract>, ICrossProcessCommunicationContract
    {
        public CrossProcessCommunicationProxy()
            : base(new NetNamedPipeBinding(), CrossProcessCommunicationHost.EndpointAddress())
        {
        }

        public void SendCommand(VCHostProcess host, string[] args)
        {
            this.Channel.SendCommand(host, args);
        }
    }
}
