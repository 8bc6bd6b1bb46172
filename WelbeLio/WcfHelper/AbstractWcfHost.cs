using System;
using System.ServiceModel;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Hosts the service TService for the contract TContract on a named pipe of this machine, at
    /// the address the proxies of that contract bind to (EndpointAddress()).
    /// </summary>
    public abstract class AbstractWcfHost<TService, TContract> : IDisposable
    {
        private ServiceHost host;

        /// <summary>
        /// The address of the service: one named pipe a contract.
        /// </summary>
        public static EndpointAddress EndpointAddress()
        {
            return new EndpointAddress(new Uri("net.pipe://localhost/" + typeof(TContract).FullName));
        }

        public void Open()
        {
            this.host = new ServiceHost(typeof(TService));
            this.host.AddServiceEndpoint(typeof(TContract), new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, EndpointAddress().Uri);
            this.host.Open();
        }

        public void Dispose()
        {
            if (this.host != null)
            {
                this.host.Close();
                this.host = null;
            }
        }
    }

    /// <summary>
    /// A host opened by the agent processes; the same named-pipe scheme.
    /// </summary>
    public abstract class AgentWcfHost<TService, TContract> : AbstractWcfHost<TService, TContract>
    {
    }
}
