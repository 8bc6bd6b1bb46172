// Stand-in for UpdateCheckAPI, the update program's API (another program, not here): only the
// connection checks the product calls. They answer from this machine's network interfaces.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace UpdateCheckAPI
{
    public static class CUpdateEnvironmentCheck
    {
        /// <summary>
        /// Whether the machine has a connection to the internet.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            return InternetConnections().Any();
        }

        /// <summary>
        /// Whether the internet connection is a dial-up (DUN, point-to-point) one.
        /// </summary>
        public static bool IsInternetTypeDUN()
        {
            return InternetConnections().Any(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ppp);
        }

        /// <summary>
        /// The interfaces that are up and lead beyond the local network: a point-to-point link, or
        /// one with a default gateway. Loopback and tunnels are not connections of their own.
        /// </summary>
        private static IEnumerable<NetworkInterface> InternetConnections()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up
                && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                && (nic.NetworkInterfaceType == NetworkInterfaceType.Ppp
                    || nic.GetIPProperties().GatewayAddresses.Any(g => !IPAddress.Any.Equals(g.Address) && !IPAddress.IPv6Any.Equals(g.Address))));
        }
    }
}
