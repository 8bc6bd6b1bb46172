// Stand-in for the platform's ipconfig.exe (IP configuration command line), with only the command
// the product runs: "/renew [adapter]", which asks the DHCP service to renew the addresses of
// every adapter, or of the one named, and prints their configuration. Renewing a lease is the
// work of the machine's network service and its DHCP server, which are not rebuilt: this
// stand-in renews nothing. It answers from this machine's network interfaces (loopback aside) as
// the platform does: an adapter that is up prints its IPv4 addresses and gateways, one that is
// down "No operation can be performed ... media disconnected"; a named adapter that is not there
// fails with exit code 1.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ipconfig
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || !args[0].Equals("/renew", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("ipconfig stand-in: unknown arguments");
                return 1;
            }

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && (args.Length < 2 || n.Name.Equals(args[1], StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            Console.WriteLine("Windows IP Configuration");
            Console.WriteLine();
            if (adapters.Length == 0)
            {
                Console.WriteLine("The operation failed as no adapter is in the state permissible for this operation.");
                return 1;
            }

            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus != OperationalStatus.Up)
                {
                    Console.WriteLine("No operation can be performed on {0} while it has its media disconnected.", adapter.Name);
                    continue;
                }

                IPInterfaceProperties properties = adapter.GetIPProperties();
                Console.WriteLine("{0} adapter {1}:", adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? "Wireless LAN" : "Ethernet", adapter.Name);
                Console.WriteLine();
                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    Console.WriteLine("   IPv4 Address. . . . . . . . . . . : {0}", address.Address);
                }
                foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                {
                    Console.WriteLine("   Default Gateway . . . . . . . . . : {0}", gateway.Address);
                }
                Console.WriteLine();
            }
            return 0;
        }
    }
}
