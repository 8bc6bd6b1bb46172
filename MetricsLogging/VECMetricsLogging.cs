using System;
using System.Globalization;
using WelbeLio.Metrics;

namespace MetricsLogging
{
    /// <summary>The setup wizard's metrics: each entry goes to the framework's metrics under the area "WiFiSetup".</summary>
    public static class VECMetricsLogging
    {
        public const string Area = "WiFiSetup";

        /// <summary>Logs the numbered event with its value (none, a text, a flag or a count).</summary>
        public static void PhilatelistCall(int key, object value = null)
        {
            MetricsController.LogItem(Area, key.ToString(CultureInfo.InvariantCulture),
                value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The named events of the wizard's main menu and of the save-profile page.</summary>
    public static class MetricsKeys
    {
        public const int KEY_WIFISETUP_MAINMENU_PAGE = 1;
        public const int KEY_WIFISETUP_MAINMENU_CLOSE_TOP = 2;
        public const int KEY_WIFISETUP_MAINMENU_PAGE_WIRELESS_CONFIG = 3;
        public const int KEY_WIFISETUP_MAINMENU_UCB = 4;
        public const int KEY_WIFISETUP_MAINMENU_SAVEDPROFILES = 5;
        public const int KEY_WIFISETUP_SAVEUNSECUREPROFILE = 54;
        public const int KEY_WIFISETUP_SAVEUNSECUREPROFILE_NO = 55;
        public const int KEY_WIFISETUP_SAVEUNSECUREPROFILE_YES = 56;
    }

    /// <summary>The events of the cable and WPS PIN pages.</summary>
    public enum WIFIConnection
    {
        P11Cabled_Showing = 29,
        PostCabled_Back = 30,
        PostCabled_Next = 31,
        P24WPSPin_Abort = 43,
        WPSButton2PINSelection_PushButton_Back = 44,
        P24WPSPin_View = 45
    }
}
