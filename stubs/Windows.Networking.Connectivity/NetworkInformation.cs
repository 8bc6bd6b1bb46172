// Stand-in for the WinRT namespace Windows.Networking.Connectivity (Windows 8 and later), which
// does not exist off Windows. Only the members ConnectionPro calls are here. The profiles are
// this machine's network interfaces; the cost type of each comes from the setting
// NETWORK_COST_TYPE (see ConnectionCost.FromSetting), which a run can change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        InternetAccess = 3
    }

    public enum NetworkCostType
    {
        Unknown = 0,
        Unrestricted = 1,
        Fixed = 2,
        Variable = 3
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// One profile for each network interface but the loopback and tunnel ones, which are not
        /// connections of their own.
        /// </summary>
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .Select(nic => new ConnectionProfile(nic))
                .ToList();
        }
    }

    public class ConnectionProfile
    {
        private readonly NetworkInterface _nic;

        internal ConnectionProfile(NetworkInterface nic)
        {
            _nic = nic;
        }

        /// <summary>
        /// An interface that is up and is a point-to-point link or has a gateway reaches the
        /// internet; one that is up otherwise reaches its local network only; any other has no
        /// connectivity.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            if (_nic.OperationalStatus != OperationalStatus.Up)
            {
                return NetworkConnectivityLevel.None;
            }
            bool hasGateway = _nic.GetIPProperties().GatewayAddresses
                .Any(g => g.Address != null && !g.Address.Equals(System.Net.IPAddress.Any) && !g.Address.Equals(System.Net.IPAddress.IPv6Any));
            return _nic.NetworkInterfaceType == NetworkInterfaceType.Ppp || hasGateway
                ? NetworkConnectivityLevel.InternetAccess : NetworkConnectivityLevel.LocalAccess;
        }

        public ConnectionCost GetConnectionCost()
        {
            return ConnectionCost.FromSetting(_nic.Name, Environment.GetEnvironmentVariable("NETWORK_COST_TYPE"));
        }
    }

    public class ConnectionCost
    {
        public NetworkCostType NetworkCostType { get; private set; }

        /// <summary>
        /// The setting is a list such as "eth0=Fixed;wlan0=Variable;*=Unrestricted": the entry of
        /// the interface's name wins, "*" or a bare value stands for every other interface, and an
        /// interface the setting does not name is Unrestricted.
        /// </summary>
        internal static ConnectionCost FromSetting(string interfaceName, string setting)
        {
            NetworkCostType cost = NetworkCostType.Unrestricted;
            NetworkCostType named;
            foreach (string entry in (setting ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                string name = pair.Length == 2 ? pair[0].Trim() : "*";
                if (!Enum.TryParse(pair[pair.Length - 1].Trim(), true, out named))
                {
                    continue;
                }
                if (string.Equals(name, interfaceName, StringComparison.Ordinal))
                {
                    return new ConnectionCost { NetworkCostType = named };
                }
                if (name == "*")
                {
                    cost = named;
                }
            }
            return new ConnectionCost { NetworkCostType = cost };
        }
    }
}
