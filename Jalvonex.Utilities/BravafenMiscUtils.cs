using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Jalvonex.Utilities
{
    /// <summary>
    /// The machine's connection state for the setup wizard: the wireless radio and its switch and
    /// the current Wi-Fi connection (WLAN service), the wired LAN (network interfaces), internet
    /// access (the platform's connectivity probe) and the default browser.
    /// </summary>
    public static class BravafenMiscUtils
    {
        /// <summary>Where the platform keeps its connectivity probe (NCSI).</summary>
        private const string ProbeKey = @"SYSTEM\CurrentControlSet\Services\NlaSvc\Parameters\Internet";

        /// <summary>The state of the wireless hardware switch; off when there is no wireless interface.</summary>
        public static void GetHWState(ref bool isOn)
        {
            bool software, hardware = false;
            foreach (Guid wlan in WlanApi.Interfaces())
            {
                WlanApi.GetRadioState(wlan, out software, out hardware);
                break;
            }
            isOn = hardware;
        }

        /// <summary>A wired interface is up with a default gateway: the access point is connected by cable.</summary>
        public static bool IsAPConnected()
        {
            return WiredInterfaces().Any(n => n.GetIPProperties().GatewayAddresses.Count > 0);
        }

        public static bool bInthernetLanConnected()
        {
            return WiredInterfaces().Any();
        }

        public static bool IsCurrentSecuredNetwork()
        {
            return WlanApi.Interfaces().Select(WlanApi.CurrentConnection).Any(c => c != null && c.SecurityEnabled);
        }

        public static bool IsWLANEnabled()
        {
            return WlanApi.Interfaces().Count > 0;
        }

        public static bool IsWLANRadioOn()
        {
            foreach (Guid wlan in WlanApi.Interfaces())
            {
                bool software, hardware;
                WlanApi.GetRadioState(wlan, out software, out hardware);
                if (software && hardware)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Internet access, as the platform probes it: the probe page (host and path of the
        /// platform's settings) answers with the expected text.
        /// </summary>
        public static bool Connection()
        {
            string host = "www.msftncsi.com", path = "ncsi.txt", content = "Microsoft NCSI";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProbeKey))
            {
                if (key != null)
                {
                    host = (string)key.GetValue("ActiveWebProbeHost", host);
                    path = (string)key.GetValue("ActiveWebProbePath", path);
                    content = (string)key.GetValue("ActiveWebProbeContent", content);
                }
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + "/" + path);
                request.Timeout = 5000;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd().Trim() == content;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>The program the http scheme opens with, from its shell command.</summary>
        public static string GetDefaultBrowserPath()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
            {
                string command = key == null ? null : key.GetValue(null) as string;
                if (string.IsNullOrEmpty(command))
                {
                    return "iexplore.exe";
                }
                if (command.StartsWith("\"", StringComparison.Ordinal))
                {
                    return command.Substring(1, command.IndexOf('"', 1) - 1);
                }
                int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return exe < 0 ? command.Split(' ')[0] : command.Substring(0, exe + 4);
            }
        }

        private static NetworkInterface[] WiredInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.OperationalStatus == OperationalStatus.Up)
                .ToArray();
        }
    }
}
