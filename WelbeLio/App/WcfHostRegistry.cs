using System.Collections.Generic;

namespace WelbeLio.App
{
    /// <summary>
    /// The WCF hosts the plug-ins opened in this process, by name, kept for the life of the process.
    /// </summary>
    public class WcfHostRegistry
    {
        private readonly Dictionary<string, object> hosts = new Dictionary<string, object>();

        public void RegisterHost(string name, object host)
        {
            lock (this.hosts)
            {
                this.hosts[name] = host;
            }
        }
    }
}
