using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvonex.Utilities;

namespace ConnectionProfile
{
    /// <summary>A wireless network as the wizard sets it up: its name, security, the key or WPS PIN the user gives.</summary>
    public class NetworkProfile
    {
        /// <summary>Set when a push-button (WPS) connection has been made; the push-button page polls it.</summary>
        public static bool WPSButtonPressed;

        public string SSID { get; set; }
        public bool SecurityEnabled { get; set; }
        public bool HasProfile { get; set; }
        /// <summary>The network's authentication and cipher (DOT11 values), which its profile takes.</summary>
        public uint Authentication { get; set; }
        public uint Cipher { get; set; }
        public bool IsSelected { get; set; }
        public string SecurityKey { get; set; }
        public string PIN { get; set; }

        public override string ToString()
        {
            return SSID;
        }
    }

    /// <summary>The wireless networks in range of this machine's wireless interface.</summary>
    public class AvailableNetworkListManager
    {
        private static readonly AvailableNetworkListManager _instance = new AvailableNetworkListManager();

        public static AvailableNetworkListManager GetInstance()
        {
            return _instance;
        }

        public ObservableCollection<NetworkProfile> NetworkList { get; private set; }

        private AvailableNetworkListManager()
        {
            NetworkList = new ObservableCollection<NetworkProfile>();
        }

        /// <summary>Scans and lists the networks in range, strongest first, none selected; false when none is found.</summary>
        public bool RefreshList(Guid wlanInterface)
        {
            WlanApi.Scan(wlanInterface);
            NetworkList = new ObservableCollection<NetworkProfile>(WlanApi.AvailableNetworks(wlanInterface)
                .OrderByDescending(n => n.SignalQuality)
                .Select(n => new NetworkProfile { SSID = n.Ssid, SecurityEnabled = n.SecurityEnabled, HasProfile = n.HasProfile, Authentication = n.Authentication, Cipher = n.Cipher }));
            return NetworkList.Count > 0;
        }

        public NetworkProfile GetSelectedProfile()
        {
            return NetworkList.FirstOrDefault(n => n.IsSelected);
        }

        public void ClearSelection()
        {
            foreach (NetworkProfile profile in NetworkList)
            {
                profile.IsSelected = false;
            }
        }
    }

    /// <summary>The wireless network profiles saved on this machine.</summary>
    public class SavedProfileManager
    {
        private static readonly SavedProfileManager _instance = new SavedProfileManager();

        public static SavedProfileManager GetInstance()
        {
            return _instance;
        }

        public ObservableCollection<NetworkProfile> ProfileList { get; private set; }

        private SavedProfileManager()
        {
            ProfileList = new ObservableCollection<NetworkProfile>();
        }

        /// <summary>Reads the saved profiles of the wireless interface; false when there is none.</summary>
        public bool RefreshList()
        {
            ProfileList = new ObservableCollection<NetworkProfile>(WlanApi.Interfaces().Take(1)
                .SelectMany(wlan => WlanApi.ProfileNames(wlan))
                .Select(name => new NetworkProfile { SSID = name, HasProfile = true }));
            return ProfileList.Count > 0;
        }
    }
}
