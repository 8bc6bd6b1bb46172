/*
 * Gives typed access to the setup wizard's strings. Every property asks one lazily created
 * ResourceManager for its key, and GetString(name) uses the current user interface culture,
 * falling back to the neutral resources when a culture has no entry. A key missing from every
 * resource set yields null.
 */
using System.Resources;

namespace Localization.Properties
{
    /// <summary>The setup wizard's texts (Resources.resx), in the culture of the user interface.</summary>
    public static class Resources
    {
        /// <summary>
        /// Cache for the manager, created on the first read of ResourceManager and reused
        /// afterwards.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The base name must match the name of the embedded resources in this
                    // assembly; otherwise the first GetString call throws
                    // MissingManifestResourceException.
                    _resourceManager = new ResourceManager("Localization.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The lookup runs on every read, with nothing cached per string, so a culture change
        /// affects the next read.
        /// </summary>
        public static string ButtonBegin
        {
            get { return ResourceManager.GetString("ButtonBegin"); }
        }

        public static string ButtonCannotFindPin
        {
            get { return ResourceManager.GetString("ButtonCannotFindPin"); }
        }

        public static string ButtonChooseNetwork
        {
            get { return ResourceManager.GetString("ButtonChooseNetwork"); }
        }

        public static string ButtonClose
        {
            get { return ResourceManager.GetString("ButtonClose"); }
        }

        public static string ButtonConnect
        {
            get { return ResourceManager.GetString("ButtonConnect"); }
        }

        public static string ButtonConnectWithCable
        {
            get { return ResourceManager.GetString("ButtonConnectWithCable"); }
        }

        public static string ButtonContinue
        {
            get { return ResourceManager.GetString("ButtonContinue"); }
        }

        public static string ButtonDontSave
        {
            get { return ResourceManager.GetString("ButtonDontSave"); }
        }

        public static string ButtonNext
        {
            get { return ResourceManager.GetString("ButtonNext"); }
        }

        public static string ButtonNo
        {
            get { return ResourceManager.GetString("ButtonNo"); }
        }

        /// <summary>
        /// Each property's key is its own name. Renaming a property does not rename its resource
        /// entry, so both must change together.
        /// </summary>
        public static string ButtonNoButton
        {
            get { return ResourceManager.GetString("ButtonNoButton"); }
        }

        public static string ButtonSave
        {
            get { return ResourceManager.GetString("ButtonSave"); }
        }

        public static string ButtonStartNetworkDiagnostics
        {
            get { return ResourceManager.GetString("ButtonStartNetworkDiagnostics"); }
        }

        public static string ButtonStartOver
        {
            get { return ResourceManager.GetString("ButtonStartOver"); }
        }

        public static string ButtonYes
        {
            get { return ResourceManager.GetString("ButtonYes"); }
        }

        public static string Congratulations
        {
            get { return ResourceManager.GetString("Congratulations"); }
        }

        public static string ExportProfileNoProfileFoundErrorMsg
        {
            get { return ResourceManager.GetString("ExportProfileNoProfileFoundErrorMsg"); }
        }

        public static string IncorrectWPSPin
        {
            get { return ResourceManager.GetString("IncorrectWPSPin"); }
        }

        public static string InvalidWPSPin
        {
            get { return ResourceManager.GetString("InvalidWPSPin"); }
        }

        public static string MainMenuBtn1Description
        {
            get { return ResourceManager.GetString("MainMenuBtn1Description"); }
        }

        public static string MainMenuBtn1Label
        {
            get { return ResourceManager.GetString("MainMenuBtn1Label"); }
        }

        public static string MainMenuBtn2Description
        {
            get { return ResourceManager.GetString("MainMenuBtn2Description"); }
        }

        public static string MainMenuBtn2Label
        {
            get { return ResourceManager.GetString("MainMenuBtn2Label"); }
        }

        public static string MainMenuBtn3Description
        {
            get { return ResourceManager.GetString("MainMenuBtn3Description"); }
        }

        public static string MainMenuBtn3Label
        {
            get { return ResourceManager.GetString("MainMenuBtn3Label"); }
        }

        public static string MainMenuSubTitle
        {
            get { return ResourceManager.GetString("MainMenuSubTitle"); }
        }

        public static string MainMenuTitle
        {
            get { return ResourceManager.GetString("MainMenuTitle"); }
        }

        public static string OpenWebBrowser
        {
            get { return ResourceManager.GetString("OpenWebBrowser"); }
        }

        public static string P1001Button1Subtitle
        {
            get { return ResourceManager.GetString("P1001Button1Subtitle"); }
        }

        public static string P1001Button1Title
        {
            get { return ResourceManager.GetString("P1001Button1Title"); }
        }

        public static string P100Subtitle
        {
            get { return ResourceManager.GetString("P100Subtitle"); }
        }

        public static string P10SwitchLocation
        {
            get { return ResourceManager.GetString("P10SwitchLocation"); }
        }

        public static string P10TurnOnSwitch
        {
            get { return ResourceManager.GetString("P10TurnOnSwitch"); }
        }

        public static string P11Cable
        {
            get { return ResourceManager.GetString("P11Cable"); }
        }

        public static string P11Connect
        {
            get { return ResourceManager.GetString("P11Connect"); }
        }

        public static string P11ErrorNoInt
        {
            get { return ResourceManager.GetString("P11ErrorNoInt"); }
        }

        public static string P12Connecting
        {
            get { return ResourceManager.GetString("P12Connecting"); }
        }

        public static string P12Waiting
        {
            get { return ResourceManager.GetString("P12Waiting"); }
        }

        public static string P21NoNetworkListFound
        {
            get { return ResourceManager.GetString("P21NoNetworkListFound"); }
        }

        public static string P21Subheader1
        {
            get { return ResourceManager.GetString("P21Subheader1"); }
        }

        public static string P21Subheader2
        {
            get { return ResourceManager.GetString("P21Subheader2"); }
        }

        public static string P22ChooseANetwork
        {
            get { return ResourceManager.GetString("P22ChooseANetwork"); }
        }

        public static string P23Subtitle
        {
            get { return ResourceManager.GetString("P23Subtitle"); }
        }

        public static string P23Title
        {
            get { return ResourceManager.GetString("P23Title"); }
        }

        /// <summary>
        /// Lookups are case-sensitive because IgnoreCase is left false, so a key must match the
        /// resource entry exactly.
        /// </summary>
        public static string P24WPSPin
        {
            get { return ResourceManager.GetString("P24WPSPin"); }
        }

        public static string P24Waiting
        {
            get { return ResourceManager.GetString("P24Waiting"); }
        }

        public static string P34Button1Subtitle
        {
            get { return ResourceManager.GetString("P34Button1Subtitle"); }
        }

        public static string P34Subtitle
        {
            get { return ResourceManager.GetString("P34Subtitle"); }
        }

        public static string P34Title
        {
            get { return ResourceManager.GetString("P34Title"); }
        }

        public static string P35HideCharacters
        {
            get { return ResourceManager.GetString("P35HideCharacters"); }
        }

        public static string P35KeyErrorMsg
        {
            get { return ResourceManager.GetString("P35KeyErrorMsg"); }
        }

        public static string P35SubTitle
        {
            get { return ResourceManager.GetString("P35SubTitle"); }
        }

        public static string P35Title
        {
            get { return ResourceManager.GetString("P35Title"); }
        }

        public static string P36OpenBrowser
        {
            get { return ResourceManager.GetString("P36OpenBrowser"); }
        }

        public static string P36Title
        {
            get { return ResourceManager.GetString("P36Title"); }
        }

        public static string P36Troubleshoot
        {
            get { return ResourceManager.GetString("P36Troubleshoot"); }
        }

        public static string P36WirelessOff
        {
            get { return ResourceManager.GetString("P36WirelessOff"); }
        }

        public static string P4NetworkToExport
        {
            get { return ResourceManager.GetString("P4NetworkToExport"); }
        }

        public static string P51Cable
        {
            get { return ResourceManager.GetString("P51Cable"); }
        }

        public static string P52Manufacturer
        {
            get { return ResourceManager.GetString("P52Manufacturer"); }
        }

        public static string P52Model
        {
            get { return ResourceManager.GetString("P52Model"); }
        }

        public static string P52RSDescription
        {
            get { return ResourceManager.GetString("P52RSDescription"); }
        }

        public static string P52RouterSelection
        {
            get { return ResourceManager.GetString("P52RouterSelection"); }
        }

        public static string P53AccessRouterHeader
        {
            get { return ResourceManager.GetString("P53AccessRouterHeader"); }
        }

        public static string P53AccessRouterSubheader
        {
            get { return ResourceManager.GetString("P53AccessRouterSubheader"); }
        }

        public static string P53RouterIP
        {
            get { return ResourceManager.GetString("P53RouterIP"); }
        }

        public static string P53RouterPassword
        {
            get { return ResourceManager.GetString("P53RouterPassword"); }
        }

        public static string P53RouterUsername
        {
            get { return ResourceManager.GetString("P53RouterUsername"); }
        }

        public static string P54Searching
        {
            get { return ResourceManager.GetString("P54Searching"); }
        }

        public static string P54SearchingTitle
        {
            get { return ResourceManager.GetString("P54SearchingTitle"); }
        }

        public static string P55AccessingRouter
        {
            get { return ResourceManager.GetString("P55AccessingRouter"); }
        }

        public static string P55GainingAccess
        {
            get { return ResourceManager.GetString("P55GainingAccess"); }
        }

        public static string P55StatusCheckingDefaultPwd
        {
            get { return ResourceManager.GetString("P55StatusCheckingDefaultPwd"); }
        }

        public static string P55StatusCheckingInternetConnection
        {
            get { return ResourceManager.GetString("P55StatusCheckingInternetConnection"); }
        }

        public static string P55StatusConfiguringCompleted
        {
            get { return ResourceManager.GetString("P55StatusConfiguringCompleted"); }
        }

        public static string P55StatusConnectingRouter
        {
            get { return ResourceManager.GetString("P55StatusConnectingRouter"); }
        }

        public static string P55StatusWaitConnection
        {
            get { return ResourceManager.GetString("P55StatusWaitConnection"); }
        }

        public static string P71SubTitle
        {
            get { return ResourceManager.GetString("P71SubTitle"); }
        }

        public static string P71Title
        {
            get { return ResourceManager.GetString("P71Title"); }
        }

        public static string P71Warning
        {
            get { return ResourceManager.GetString("P71Warning"); }
        }

        public static string P7IntroOOBETitle
        {
            get { return ResourceManager.GetString("P7IntroOOBETitle"); }
        }

        public static string P7SubTitle
        {
            get { return ResourceManager.GetString("P7SubTitle"); }
        }

        public static string StartBrowsingWeb
        {
            get { return ResourceManager.GetString("StartBrowsingWeb"); }
        }

        public static string Title
        {
            get { return ResourceManager.GetString("Title"); }
        }

        public static string Unplug
        {
            get { return ResourceManager.GetString("Unplug"); }
        }

        public static string WarningUnsecured
        {
            get { return ResourceManager.GetString("WarningUnsecured"); }
        }

        /// <summary>
        /// This key begins in lower case, and the property keeps the same spelling so the lookup
        /// still finds it.
        /// </summary>
        public static string wlanExportProfileWirelessNetworkProperties
        {
            get { return ResourceManager.GetString("wlanExportProfileWirelessNetworkProperties"); }
        }

        public static string wlanExportProfileWirelessNetworkPropertiesConnection
        {
            get { return ResourceManager.GetString("wlanExportProfileWirelessNetworkPropertiesConnection"); }
        }
    }
}
