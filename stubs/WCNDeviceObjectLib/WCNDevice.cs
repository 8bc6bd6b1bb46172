// Stand-in, off Windows, for the platform's Windows Connect Now type library (WCNDeviceObjectLib):
// the WCN device of an access point, as Function Discovery hands it out (FunctionDiscovery.cs),
// with the calls the setup wizard makes. It works on the network of the file WLANAPI_DATA names:
// Connect runs the WPS exchange on a thread of its own, as the platform does, and tells the outcome
// to the caller's IWCNConnectNotify. With a PIN it succeeds when the PIN is the network's; with the
// push button when the network's button is pressed (button=pressed) within the walk time of 120 s,
// reading the file again each second. On success the device hands over the network's profile:
// its name, key, authentication and encryption (default WPA2PSK with AES, as the wlanapi stand-in),
// into a buffer of at most WCN_API_MAX_BUFFER_SIZE (2096) characters.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WCNDeviceObjectLib
{
    public enum WCN_PASSWORD_TYPE
    {
        WCN_PASSWORD_TYPE_PUSH_BUTTON = 0,
        WCN_PASSWORD_TYPE_PIN = 1
    }

    [Guid("C100BE9F-D33A-4A4B-BF23-BBEF4663D017")]
    public interface IWCNConnectNotify
    {
        void ConnectSucceeded();

        void ConnectFailed(int hrFailure);
    }

    [Guid("C100BE9C-D33A-4A4B-BF23-BBEF4663D017")]
    public interface IWCNDevice
    {
        void SetPassword(WCN_PASSWORD_TYPE Type, uint dwPasswordLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pbPassword);

        void Connect(IWCNConnectNotify pNotify);

        void GetNetworkProfile(uint cchMaxStringLength, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder wszProfile);
    }

    public class WCNDeviceObject : IWCNDevice
    {
        private const int WalkTimeSeconds = 120;
        private const int WCN_API_MAX_BUFFER_SIZE = 2096;
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_TIMEOUT = unchecked((int)0x800705B4);
        private readonly string _ssid;
        private WCN_PASSWORD_TYPE _type;
        private string _password = string.Empty;
        private Dictionary<string, string> _network;

        internal WCNDeviceObject(string ssid)
        {
            _ssid = ssid;
        }

        public void SetPassword(WCN_PASSWORD_TYPE Type, uint dwPasswordLength, byte[] pbPassword)
        {
            _type = Type;
            _password = Encoding.ASCII.GetString(pbPassword ?? new byte[0], 0, (int)dwPasswordLength);
        }

        public void Connect(IWCNConnectNotify pNotify)
        {
            new Thread(() =>
            {
                DateTime end = DateTime.UtcNow.AddSeconds(WalkTimeSeconds);
                while (true)
                {
                    Dictionary<string, string> network = WlanData.Networks().Find(n => n["ssid"] == _ssid);
                    int failure = network == null ? E_NOTFOUND
                        : _type == WCN_PASSWORD_TYPE.WCN_PASSWORD_TYPE_PIN ? (WlanData.Value(network, "pin") == _password ? 0 : E_ACCESSDENIED)
                        : WlanData.Value(network, "button") == "pressed" ? 0
                        : DateTime.UtcNow >= end ? E_TIMEOUT : 1;
                    if (failure == 0)
                    {
                        _network = network;
                        pNotify.ConnectSucceeded();
                        return;
                    }
                    if (failure != 1)
                    {
                        pNotify.ConnectFailed(failure);
                        return;
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The profile the access point handed over (WLAN profile XML); only after a connection.</summary>
        public void GetNetworkProfile(uint cchMaxStringLength, StringBuilder wszProfile)
        {
            if (cchMaxStringLength > WCN_API_MAX_BUFFER_SIZE)
            {
                throw new COMException("Invalid argument", unchecked((int)0x80070057));
            }
            if (_network == null)
            {
                throw new COMException("Not connected", unchecked((int)0x8000FFFF));
            }
            string key = WlanData.Value(_network, "key");
            string auth = WlanData.Value(_network, "auth"), cipher = WlanData.Value(_network, "cipher");
            XNamespace ns = "http://www.microsoft.com/networking/WLAN/profile/v1";
            XElement security = new XElement(ns + "security", new XElement(ns + "authEncryption",
                new XElement(ns + "authentication", auth.Length > 0 ? auth : key.Length > 0 ? "WPA2PSK" : "open"),
                new XElement(ns + "encryption", cipher.Length > 0 ? cipher : key.Length > 0 ? "AES" : "none"),
                new XElement(ns + "useOneX", "false")));
            if (key.Length > 0)
            {
                security.Add(new XElement(ns + "sharedKey", new XElement(ns + "keyType", cipher == "WEP" ? "networkKey" : "passPhrase"),
                    new XElement(ns + "protected", "false"), new XElement(ns + "keyMaterial", key)));
            }
            string profile = new XElement(ns + "WLANProfile", new XElement(ns + "name", _ssid),
                new XElement(ns + "SSIDConfig", new XElement(ns + "SSID", new XElement(ns + "name", _ssid))),
                new XElement(ns + "connectionType", "ESS"), new XElement(ns + "connectionMode", "auto"),
                new XElement(ns + "MSM", security)).ToString(SaveOptions.DisableFormatting);
            if (profile.Length >= cchMaxStringLength)
            {
                throw new COMException("Buffer too small", unchecked((int)0x8007007A));
            }
            wszProfile.Append(profile);
        }
    }
}
