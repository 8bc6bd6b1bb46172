namespace ContactAndSupportPL
{
	/// <summary>
	/// String keys shared across the plugin; resource-dictionary names must match these values
	/// exactly or lookups fail.
	/// </summary>
	class Constant
	{
		public const string CONTACT_AND_SUPPORT = "CONTACT_AND_SUPPORT";


        public const string ABOUT_VAIO = "ABOUT_VAIO";


        /// <summary>
        /// The name of the plugin contact and support
        /// shall define the name in resource dictionary
        /// </summary>
        public const string PLUGIN_NAME_CONTACT = "ContactAndSupport_Contact";

		/// <summary>
		/// The name of the plugin contact and support
		/// shall define the name in resource dictionary
		/// </summary>
		public const string PLUGIN_NAME_ONTHEWEB = "ContactAndSupport_OnTheWeb";


        /// <summary>
        /// The name of the plugin contact and support
        /// shall define the name in resource dictionary
        /// </summary>
        public const string PLUGIN_NAME_MYVAIO = "ContactAndSupport_Otherlink";


        /// <summary>
        /// The name of the plugin contact and support
        /// shall define the name in resource dictionary
        /// </summary>
        public const string PLUGIN_NAME_MANUAL = "ContactAndSupport_Manual";


        /// <summary>
        /// The name of the plugin contact and support registration
        /// shall define the name in resource dictionary
        /// </summary>
        public const string PLUGIN_NAME_REGISTRATION = "ContactAndSupport_Registration";

		/// <summary>
		/// The name of the plugin registration
		/// </summary>
		public const string PLUGIN_NAME = "ContactAndSupport";

		/// <summary>
		/// The name of the plugin About VAIO
		/// </summary>
		public const string ABOUT_PLUGIN_NAME = "AboutVAIOHubView";
		/// <summary>
		/// Option keys for support actions; the string values are matched elsewhere, so changing
		/// one breaks the link between caller and handler.
		/// </summary>
		public const string OPT_ONLINE_TROUBLESHOOTING = "OnlineTroubleshootingHelp";
		public const string OPT_DOWNLOAD_SW_AND_DRIVERS = "DownloadSoftwareAndDrivers";
		public const string OPT_SUPPORT_WEBSITE = "SupportWebsite";

		/// <summary>
		/// Menu ordering indexes; the contact entry (30) is placed after the VAIO entry (20).
		/// </summary>
		public const int CONTACT_MENU_INDEX = 30;
		public const int VAIO_MENU_INDEX = 20;

	}
}
