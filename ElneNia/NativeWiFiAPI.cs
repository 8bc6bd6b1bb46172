using System;
using System.Runtime.InteropServices;

namespace ElneNia
{
    /// <summary>
    /// Native Wifi API (wlanapi.dll) declarations used by ElneNia, with the structures it reads.
    /// </summary>
    internal static class NativeWiFiAPI
    {
        public delegate void WlanNotificationCallbackDelegate(ref WLAN_NOTIFICATION_DATA notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, ref IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, ref IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode,
            IntPtr pReserved, out uint pdwDataSize, ref IntPtr ppData, IntPtr pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanGetNetworkBssList(IntPtr hClientHandle, ref Guid pInterfaceGuid, IntPtr pDot11Ssid,
            DOT11_BSS_TYPE dot11BssType, [MarshalAs(UnmanagedType.Bool)] bool bSecurityEnabled, IntPtr pReserved, ref IntPtr ppWlanBssList);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanRegisterNotification(IntPtr hClientHandle, WLAN_NOTIFICATION_SOURCE dwNotifSource,
            [MarshalAs(UnmanagedType.Bool)] bool bIgnoreDuplicate, WlanNotificationCallbackDelegate funcCallback,
            IntPtr pCallbackContext, IntPtr pReserved, IntPtr pdwPrevNotifSource);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        /// <summary>The entries of a WLAN list, which follow its two 4-byte counts.</summary>
        private static T[] ReadEntries<T>(IntPtr list, int count)
        {
            T[] entries = new T[count];
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                entries[i] = (T)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + 8 + i * size), typeof(T));
            }
            return entries;
        }

        /// <summary>The states this plugin records; their numbers are written to the files.</summary>
        public enum WlanState
        {
            wlan_state_connected,
            wlan_state_connecting,
            wlan_state_disconnecting,
            wlan_state_disconnected,
            wlan_state_disabled,
            wlan_state_scanning,
            wlan_state_failed,
            wlan_state_authenticating,
            wlan_state_unknown
        }

        public enum WLAN_INTF_OPCODE
        {
            wlan_intf_opcode_current_connection = 7,
            wlan_intf_opcode_channel_number = 8
        }

        [Flags]
        public enum WLAN_NOTIFICATION_SOURCE : uint
        {
            WLAN_NOTIFICATION_SOURCE_NONE = 0,
            WLAN_NOTIFICATION_SOURCE_ACM = 0x08,
            WLAN_NOTIFICATION_SOURCE_MSM = 0x10,
            WLAN_NOTIFICATION_SOURCE_ALL = 0xFFFF
        }

        public enum WLAN_NOTIFICATION_ACM
        {
            wlan_notification_acm_scan_complete = 7,
            wlan_notification_acm_scan_fail = 8,
            wlan_notification_acm_connection_start = 9,
            wlan_notification_acm_connection_complete = 10,
            wlan_notification_acm_connection_attempt_fail = 11,
            wlan_notification_acm_filter_list_change = 12,
            wlan_notification_acm_interface_arrival = 13,
            wlan_notification_acm_interface_removal = 14,
            wlan_notification_acm_disconnecting = 20,
            wlan_notification_acm_disconnected = 21
        }

        /// <summary>Passed on as read from the API; the code names none of its values.</summary>
        public enum DOT11_BSS_TYPE
        {
        }

        public enum DOT11_PHY_TYPE
        {
            dot11_phy_type_unknown = 0,
            dot11_phy_type_dsss = 2,
            dot11_phy_type_ofdm = 4,
            dot11_phy_type_erp = 6,
            dot11_phy_type_ht = 7,
            dot11_phy_type_vht = 8
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_NOTIFICATION_DATA
        {
            public WLAN_NOTIFICATION_SOURCE notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dwDataSize;
            public IntPtr pData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DOT11_SSID
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
        }

        /// <summary>A DOT11_SSID with its bytes given as text, for passing an SSID in.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DOT11_SSID_STRING
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ucSSID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_ASSOCIATION_ATTRIBUTES
        {
            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public DOT11_PHY_TYPE dot11PhyType;
            public uint uDot11PhyIndex;
            public uint wlanSignalQuality;
            public uint ulRxRate;
            public uint ulTxRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_SECURITY_ATTRIBUTES
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool bSecurityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bOneXEnabled;
            public uint dot11AuthAlgorithm;
            public uint dot11CipherAlgorithm;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_CONNECTION_ATTRIBUTES
        {
            public uint isState;
            public uint wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
            public WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;

            public WLAN_CONNECTION_ATTRIBUTES(IntPtr ptr)
            {
                this = (WLAN_CONNECTION_ATTRIBUTES)Marshal.PtrToStructure(ptr, typeof(WLAN_CONNECTION_ATTRIBUTES));
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_CONNECTION_NOTIFICATION_DATA
        {
            public uint wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bSecurityEnabled;
            public uint wlanReasonCode;

            public WLAN_CONNECTION_NOTIFICATION_DATA(IntPtr ptr)
            {
                this = (WLAN_CONNECTION_NOTIFICATION_DATA)Marshal.PtrToStructure(ptr, typeof(WLAN_CONNECTION_NOTIFICATION_DATA));
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;
            public uint isState;
        }

        /// <summary>Reads a WLAN_INTERFACE_INFO_LIST: two counts, then the entries.</summary>
        public struct WLAN_INTERFACE_INFO_LIST
        {
            public int dwNumberofItems;
            public int dwIndex;
            public WLAN_INTERFACE_INFO[] InterfaceInfo;

            public WLAN_INTERFACE_INFO_LIST(IntPtr ptr)
            {
                dwNumberofItems = Marshal.ReadInt32(ptr, 0);
                dwIndex = Marshal.ReadInt32(ptr, 4);
                InterfaceInfo = ReadEntries<WLAN_INTERFACE_INFO>(ptr, dwNumberofItems);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_BSS_ENTRY
        {
            public DOT11_SSID dot11Ssid;
            public uint uPhyId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public DOT11_BSS_TYPE dot11BssType;
            public DOT11_PHY_TYPE dot11BssPhyType;
            public int lRssi;
            public uint uLinkQuality;
            public byte bInRegDomain;
            public ushort usBeaconPeriod;
            public ulong ullTimestamp;
            public ulong ullHostTimestamp;
            public ushort usCapabilityInformation;
            public uint ulChCenterFrequency;
            public uint uRateSetLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
            public ushort[] usRateSet;
            public uint ulIeOffset;
            public uint ulIeSize;
        }

        /// <summary>Reads a WLAN_BSS_LIST: total size and count, then the entries.</summary>
        public struct WLAN_BSS_LIST
        {
            public uint dwTotalSize;
            public uint dwNumberOfItems;
            public WLAN_BSS_ENTRY[] wlanBssEntries;

            public WLAN_BSS_LIST(IntPtr ptr)
            {
                dwTotalSize = (uint)Marshal.ReadInt32(ptr, 0);
                dwNumberOfItems = (uint)Marshal.ReadInt32(ptr, 4);
                wlanBssEntries = ReadEntries<WLAN_BSS_ENTRY>(ptr, (int)dwNumberOfItems);
            }
        }
    }
}
