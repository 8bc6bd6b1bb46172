// Stand-in for UpdateCheckAPI, the update program's API (another program, not here): only the
// connection checks the product calls. They answer from this machine's network interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace UpdateCheckAPI
{
    public static class CUpdateEnvironmentCheck
    {
        /// <summary>
        /// The kernel's link type of a PPP interface (ARPHRD_PPP).
        /// </summary>
        private const string PppLinkType = "512";

        /// <summary>
        /// The kernel's interface flag IFF_UP.
        /// </summary>
        private const int InterfaceUp = 0x1;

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
            return InternetConnections().Any(IsPpp);
        }

        /// <summary>
        /// The interfaces that are up and lead beyond the local network: a point-to-point link, or
        /// one with a default gateway. Loopback and tunnels are not connections of their own.
        /// </summary>
        private static IEnumerable<NetworkInterface> InternetConnections()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic => IsUp(nic)
                && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                && (IsPpp(nic)
                    || nic.GetIPProperties().GatewayAddresses.Any(g => !IPAddress.Any.Equals(g.Address) && !IPAddress.IPv6Any.Equals(g.Address))));
        }

        /// <summary>
        /// Whether the interface is a PPP link. Off Windows Mono reports one as type Unknown; the
        /// kernel's link type (/sys/class/net/&lt;name&gt;/type) says it.
        /// </summary>
        private static bool IsPpp(NetworkInterface nic)
        {
            return nic.NetworkInterfaceType == NetworkInterfaceType.Ppp || KernelValue(nic, "type") == PppLinkType;
        }

        /// <summary>
        /// Whether the interface is up. Off Windows Mono reports a PPP link's status as Unknown (the
        /// kernel knows no carrier state for it); the kernel's interface flags say whether it is up.
        /// </summary>
        private static bool IsUp(NetworkInterface nic)
        {
            if (nic.OperationalStatus == OperationalStatus.Up)
            {
                return true;
            }
            string flags = KernelValue(nic, "flags");
            return nic.OperationalStatus == OperationalStatus.Unknown && IsPpp(nic) && flags != null
                && (Convert.ToInt32(flags, 16) & InterfaceUp) != 0;
        }

        /// <summary>
        /// A value the Linux kernel gives for the interface, or null where there is none.
        /// </summary>
        private static string KernelValue(NetworkInterface nic, string name)
        {
            string path = Path.Combine("/sys/class/net", nic.Name, name);
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
