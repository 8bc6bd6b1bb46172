/*
 * Defines string identifiers for security items as public constants that callers share.
 */
namespace OneClickCareBL
{
    public class SecurityItems
    {
        public const string FIREWALL = "Firewall";
        public const string ANTIVIRUS = "Antivirus";
        public const string ANTISPYWARE = "Antispyware";
        public const string WINDOWSUPDATE = "WindowsUpdate";
        public const string VAIOUPDATE = "VAIOUpdate";
        /// <summary>
        /// AntiMalware capitalises its second part, unlike Antivirus and Antispyware.
        /// </summary>
        public const string ANTIMALWARE = "AntiMalware";

    }
}
