using System.Globalization;
using System.Resources;

namespace Localization.Properties
{
    /// <summary>The setup wizard's texts (Resources.resx), in the culture of the user interface.</summary>
    public static class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("Localization.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string ButtonBegin
        {
            get { return ResourceManager.GetString("ButtonBegin", Culture); }
        }

        public static string ButtonCannotFindPin
        {
            get { return ResourceManager.GetString("ButtonCannotFindPin", Culture); }
        }

        public static string ButtonChooseNetwork
        {
            get { return ResourceManager.GetString("ButtonChooseNetwork", Culture); }
        }

        public static string ButtonClose
        {
            get { return ResourceManager.GetString("ButtonClose", Culture); }
        }

        public static string ButtonConnect
        {
            get { return ResourceManager.GetString("ButtonConnect", Culture); }
        }

        public static string ButtonConnectWithCable
        {
            get { return ResourceManager.GetString("ButtonConnectWithCable", Culture); }
        }

        public static string ButtonContinue
        {
            get { return ResourceManager.GetString("ButtonContinue", Culture); }
        }

        public static string ButtonDontSave
        {
            get { return ResourceManager.GetString("ButtonDontSave", Culture); }
        }

        public static string ButtonNext
        {
            get { return ResourceManager.GetString("ButtonNext", Culture); }
        }

        public static string ButtonNo
        {
            get { return ResourceManager.GetString("ButtonNo", Culture); }
        }

        public static string ButtonNoButton
        {
            get { return ResourceManager.GetString("ButtonNoButton", Culture); }
        }

        public static string ButtonSave
        {
            get { return ResourceManager.GetString("ButtonSave", Culture); }
        }

        public static string ButtonStartNetworkDiagnostics
        {
            get { return ResourceManager.GetString("ButtonStartNetworkDiagnostics", Culture); }
        }

        public static string ButtonStartOver
        {
            get { return ResourceManager.GetString("ButtonStartOver", Culture); }
        }

        public static string ButtonYes
        {
            get { return ResourceManager.GetString("ButtonYes", Culture); }
        }

        public static string Congratulations
        {
            get { return ResourceManager.GetString("Congratulations", Culture); }
        }

        public static string ExportProfileNoProfileFoundErrorMsg
        {
            get { return ResourceManager.GetString("ExportProfileNoProfileFoundErrorMsg", Culture); }
        }

        public static string IncorrectWPSPin
        {
            get { return ResourceManager.GetString("IncorrectWPSPin", Culture); }
        }

        public static string InvalidWPSPin
        {
            get { return ResourceManager.GetString("InvalidWPSPin", Culture); }
        }

        public static string MainMenuBtn1Description
        {
            get { return ResourceManager.GetString("MainMenuBtn1Description", Culture); }
        }

        public static string MainMenuBtn1Label
        {
            get { return ResourceManager.GetString("MainMenuBtn1Label", Culture); }
        }

        public static string MainMenuBtn2Description
        {
            get { return ResourceManager.GetString("MainMenuBtn2Description", Culture); }
        }

        public static string MainMenuBtn2Label
        {
            get { return ResourceManager.GetString("MainMenuBtn2Label", Culture); }
        }

        public static string MainMenuBtn3Description
        {
            get { return ResourceManager.GetString("MainMenuBtn3Description", Culture); }
        }

        public static string MainMenuBtn3Label
        {
            get { return ResourceManager.GetString("MainMenuBtn3Label", Culture); }
        }

        public static string MainMenuSubTitle
        {
            get { return ResourceManager.GetString("MainMenuSubTitle", Culture); }
        }

        public static string MainMenuTitle
        {
            get { return ResourceManager.GetString("MainMenuTitle", Culture); }
        }

        public static string OpenWebBrowser
        {
            get { return ResourceManager.GetString("OpenWebBrowser", Culture); }
        }

        public static string P1001Button1Subtitle
        {
            get { return ResourceManager.GetString("P1001Button1Subtitle", Culture); }
        }

        public static string P1001Button1Title
        {
            get { return ResourceManager.GetString("P1001Button1Title", Culture); }
        }

        public static string P100Subtitle
        {
            get { return ResourceManager.GetString("P100Subtitle", Culture); }
        }

        public static string P10SwitchLocation
        {
            get { return ResourceManager.GetString("P10SwitchLocation", Culture); }
        }

        public static string P10TurnOnSwitch
        {
            get { return ResourceManager.GetString("P10TurnOnSwitch", Culture); }
        }

        public static string P11Cable
        {
            get { return ResourceManager.GetString("P11Cable", Culture); }
        }

        public static string P11Connect
        {
            get { return ResourceManager.GetString("P11Connect", Culture); }
        }

        public static string P11ErrorNoInt
        {
            get { return ResourceManager.GetString("P11ErrorNoInt", Culture); }
        }

        public static string P12Connecting
        {
            get { return ResourceManager.GetString("P12Connecting", Culture); }
        }

        public static string P12Waiting
        {
            get { return ResourceManager.GetString("P12Waiting", Culture); }
        }

        public static string P21NoNetworkListFound
        {
            get { return ResourceManager.GetString("P21NoNetworkListFound", Culture); }
        }

        public static string P21Subheader1
        {
            get { return ResourceManager.GetString("P21Subheader1", Culture); }
        }

        public static string P21Subheader2
        {
            get { return ResourceManager.GetString("P21Subheader2", Culture); }
        }

        public static string P22ChooseANetwork
        {
            get { return ResourceManager.GetString("P22ChooseANetwork", Culture); }
        }

        public static string P23Subtitle
        {
            get { return ResourceManager.GetString("P23Subtitle", Culture); }
        }

        public static string P23Title
        {
            get { return ResourceManager.GetString("P23Title", Culture); }
        }

        public static string P24WPSPin
        {
            get { return ResourceManager.GetString("P24WPSPin", Culture); }
        }

        public static string P24Waiting
        {
            get { return ResourceManager.GetString("P24Waiting", Culture); }
        }

        public static string P34Button1Subtitle
        {
            get { return ResourceManager.GetString("P34Button1Subtitle", Culture); }
        }

        public static string P34Subtitle
        {
            get { return ResourceManager.GetString("P34Subtitle", Culture); }
        }

        public static string P34Title
        {
            get { return ResourceManager.GetString("P34Title", Culture); }
        }

        public static string P35HideCharacters
        {
            get { return ResourceManager.GetString("P35HideCharacters", Culture); }
        }

        public static string P35KeyErrorMsg
        {
            get { return ResourceManager.GetString("P35KeyErrorMsg", Culture); }
        }

        public static string P35SubTitle
        {
            get { return ResourceManager.GetString("P35SubTitle", Culture); }
        }

        public static string P35Title
        {
            get { return ResourceManager.GetString("P35Title", Culture); }
        }

        public static string P36OpenBrowser
        {
            get { return ResourceManager.GetString("P36OpenBrowser", Culture); }
        }

        public static string P36Title
        {
            get { return ResourceManager.GetString("P36Title", Culture); }
        }

        public static string P36Troubleshoot
        {
            get { return ResourceManager.GetString("P36Troubleshoot", Culture); }
        }

        public static string P36WirelessOff
        {
            get { return ResourceManager.GetString("P36WirelessOff", Culture); }
        }

        public static string P4NetworkToExport
        {
            get { return ResourceManager.GetString("P4NetworkToExport", Culture); }
        }

        public static string P51Cable
        {
            get { return ResourceManager.GetString("P51Cable", Culture); }
        }

        public static string P52Manufacturer
        {
            get { return ResourceManager.GetString("P52Manufacturer", Culture); }
        }

        public static string P52Model
        {
            get { return ResourceManager.GetString("P52Model", Culture); }
        }

        public static string P52RSDescription
        {
            get { return ResourceManager.GetString("P52RSDescription", Culture); }
        }

        public static string P52RouterSelection
        {
            get { return ResourceManager.GetString("P52RouterSelection", Culture); }
        }

        public static string P53AccessRouterHeader
        {
            get { return ResourceManager.GetString("P53AccessRouterHeader", Culture); }
        }

        public static string P53AccessRouterSubheader
        {
            get { return ResourceManager.GetString("P53AccessRouterSubheader", Culture); }
        }

        public static string P53RouterIP
        {
            get { return ResourceManager.GetString("P53RouterIP", Culture); }
        }

        public static string P53RouterPassword
        {
            get { return ResourceManager.GetString("P53RouterPassword", Culture); }
        }

        public static string P53RouterUsername
        {
            get { return ResourceManager.GetString("P53RouterUsername", Culture); }
        }

        public static string P54Searching
        {
            get { return ResourceManager.GetString("P54Searching", Culture); }
        }

        public static string P54SearchingTitle
        {
            get { return ResourceManager.GetString("P54SearchingTitle", Culture); }
        }

        public static string P55AccessingRouter
        {
            get { return ResourceManager.GetString("P55AccessingRouter", Culture); }
        }

        public static string P55GainingAccess
        {
            get { return ResourceManager.GetString("P55GainingAccess", Culture); }
        }

        public static string P55StatusCheckingDefaultPwd
        {
            get { return ResourceManager.GetString("P55StatusCheckingDefaultPwd", Culture); }
        }

        public static string P55StatusCheckingInternetConnection
        {
            get { return ResourceManager.GetString("P55StatusCheckingInternetConnection", Culture); }
        }

        public static string P55StatusConfiguringCompleted
        {
            get { return ResourceManager.GetString("P55StatusConfiguringCompleted", Culture); }
        }

        public static string P55StatusConnectingRouter
        {
            get { return ResourceManager.GetString("P55StatusConnectingRouter", Culture); }
        }

        public static string P55StatusWaitConnection
        {
            get { return ResourceManager.GetString("P55StatusWaitConnection", Culture); }
        }

        public static string P71SubTitle
        {
            get { return ResourceManager.GetString("P71SubTitle", Culture); }
        }

        public static string P71Title
        {
            get { return ResourceManager.GetString("P71Title", Culture); }
        }

        public static string P71Warning
        {
            get { return ResourceManager.GetString("P71Warning", Culture); }
        }

        public static string P7IntroOOBETitle
        {
            get { return ResourceManager.GetString("P7IntroOOBETitle", Culture); }
        }

        public static string P7SubTitle
        {
            get { return ResourceManager.GetString("P7SubTitle", Culture); }
        }

        public static string StartBrowsingWeb
        {
            get { return ResourceManager.GetString("StartBrowsingWeb", Culture); }
        }

        public static string Title
        {
            get { return ResourceManager.GetString("Title", Culture); }
        }

        public static string Unplug
        {
            get { return ResourceManager.GetString("Unplug", Culture); }
        }

        public static string WarningUnsecured
        {
            get { return ResourceManager.GetString("WarningUnsecured", Culture); }
        }

        public static string wlanExportProfileWirelessNetworkProperties
        {
            get { return ResourceManager.GetString("wlanExportProfileWirelessNetworkProperties", Culture); }
        }

        public static string wlanExportProfileWirelessNetworkPropertiesConnection
        {
            get { return ResourceManager.GetString("wlanExportProfileWirelessNetworkPropertiesConnection", Culture); }
        }
    }
}
