namespace ContactAndSupportAPI
{
    /// <summary>
    /// The contact and support links of the machine's region and language (Contacts.xml), and
    /// their actions.
    /// </summary>
    public interface IContactAndSupport
    {
        /// <summary>
        /// The links of each page; null when no Contacts.xml passes its schema check.
        /// </summary>
        ContactInformation GetContactInformation();

        /// <summary>
        /// Opens the contact's link: a web page in the browser, the manual in the manual page,
        /// another file with its program.
        /// </summary>
        void ExecuteContactAction(Contact contact);
    }

    /// <summary>
    /// The update links of the help menu.
    /// </summary>
    public interface IContactAndSupportVaioUpdateLinks
    {
        /// <summary>
        /// The page of software and drivers for this machine; empty when the region has none.
        /// </summary>
        string SupportByProductURL { get; }

        void LaunchSupportByProduct();
    }

    /// <summary>
    /// The pages' links, one array a page.
    /// </summary>
    public class ContactInformation
    {
        public Contact[] ContactSony { get; set; }

        public Contact[] OnTheWeb { get; set; }

        public Contact[] SonyPartners { get; set; }

        public Contact[] MyVAIO { get; set; }
    }

    /// <summary>
    /// One link of a page.
    /// </summary>
    public class Contact
    {
        public ContactId ContactId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string LinkUrl { get; set; }
    }

    /// <summary>
    /// What a link is, where a page handles it apart from the others.
    /// </summary>
    public enum ContactId
    {
        OtherInfo,
        Manual,
        SonyWarranty,
        OnlineTroubleshootingHelp,
        DownloadSoftwareAndDrivers,
        SupportWebsite
    }

    /// <summary>
    /// The pages of contact and support.
    /// </summary>
    public enum ContactType
    {
        ContactSony,
        OnTheWeb,
        SonyPartners,
        MyVAIO
    }
}
