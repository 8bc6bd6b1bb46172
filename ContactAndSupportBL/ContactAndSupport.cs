using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ContactAndSupportAPI;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.PubSub;

namespace ContactAndSupportBL
{
    /// <summary>
    /// The contact and support links from the Contacts.xml of the machine's language, kept in the
    /// data folder (Contact\langregion\&lt;region&gt;\&lt;culture&gt;\Contacts.xml) and checked
    /// against Contacts.xsd of the program folder. A language folder of the program folder that
    /// ships a Contacts.xml gives the data folder its first copy.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IContactAndSupport))]
    [Export(typeof(IContactAndSupportVaioUpdateLinks))]
    public class ContactAndSupport : IContactAndSupport, IContactAndSupportVaioUpdateLinks
    {
        private const string MANUAL_EVENT_TARGET = "-openmanualhtml";

        private readonly object _sync = new object();
        private ContactInformation _contactInformation;
        private bool _parsed;

        [Import(AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        public ContactInformation GetContactInformation()
        {
            lock (_sync)
            {
                if (!_parsed)
                {
                    XmlDocument document = LoadContacts();
                    if (document != null)
                    {
                        _contactInformation = new ContactInformation
                        {
                            ContactSony = ReadContacts(document, "ContactSony"),
                            OnTheWeb = ReadContacts(document, "OnTheWeb"),
                            SonyPartners = ReadContacts(document, "SonyPartners"),
                            MyVAIO = ReadContacts(document, "MyVAIO")
                        };
                    }
                    _parsed = true;
                }
                return _contactInformation;
            }
        }

        public void ExecuteContactAction(Contact contact)
        {
            if (contact == null || string.IsNullOrEmpty(contact.LinkUrl))
            {
                return;
            }
            if (contact.ContactId == ContactId.Manual)
            {
                // The manual opens in the shell's manual page.
                CrossModuleCommunication<OpenManualXME>.Publish(new OpenManualXME { EventTarget = MANUAL_EVENT_TARGET, HtmlFilePath = contact.LinkUrl });
                return;
            }
            OpenLink(contact.LinkUrl);
        }

        #region IContactAndSupportVaioUpdateLinks

        /// <summary>
        /// The SupportByProductSection page with the region, language and model, and the product
        /// code and serial number where the section asks for them.
        /// </summary>
        public string SupportByProductURL
        {
            get
            {
                XmlDocument document = LoadContacts();
                XmlNode node = document == null ? null : document.DocumentElement.SelectSingleNode("SupportByProductSection");
                AnalyzeLandingPageNode analyzeNode = new AnalyzeLandingPageNode();
                if (node == null || !analyzeNode.DecryptLandingPageNode(ref node))
                {
                    return string.Empty;
                }
                string url = analyzeNode.GetLandingPageURL(node, "UrlValue");
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }
                string serialNumber = string.Empty;
                string modelName = string.Empty;
                VCCommonFunc.Instance.GetSerialNumber(ref serialNumber);
                VCCommonFunc.Instance.GetModelName(ref modelName);
                url += "?Region=" + Uri.EscapeDataString(new LocalizationSupport().GetCurrentRegion())
                    + "&OSLanguage1=" + Uri.EscapeDataString(CultureInfo.CurrentUICulture.Name)
                    + "&ModelName=" + Uri.EscapeDataString(modelName);
                if (analyzeNode.IsPostArgbyProperty((XmlElement)node, "ProductCode"))
                {
                    url += "&ProductCode=" + Uri.EscapeDataString(serialNumber.Length > 8 ? serialNumber.Substring(0, 8) : serialNumber);
                }
                if (analyzeNode.IsPostArgbyProperty((XmlElement)node, "Serial"))
                {
                    url += "&Serial=" + Uri.EscapeDataString(serialNumber);
                }
                return url;
            }
        }

        public void LaunchSupportByProduct()
        {
            string url = SupportByProductURL;
            if (!string.IsNullOrEmpty(url))
            {
                OpenLink(url);
            }
        }

        #endregion

        /// <summary>
        /// A web page opens through the browser service when there is one; anything else with
        /// the program the system gives it.
        /// </summary>
        private void OpenLink(string link)
        {
            Uri uri;
            if (_launchBrowser != null && Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                _launchBrowser.LaunchBrowser(link);
                return;
            }
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }

        private static Contact[] ReadContacts(XmlDocument document, string page)
        {
            return document.DocumentElement.SelectNodes(page + "/Contact").OfType<XmlElement>().Select(e => new Contact
            {
                ContactId = e.HasAttribute("Id") ? (ContactId)Enum.Parse(typeof(ContactId), e.GetAttribute("Id")) : ContactId.OtherInfo,
                Title = Text(e, "Title"),
                Description = Text(e, "Description"),
                LinkUrl = Text(e, "LinkUrl")
            }).ToArray();
        }

        private static string Text(XmlElement element, string name)
        {
            XmlNode child = element.SelectSingleNode(name);
            return child == null ? string.Empty : child.InnerText.Trim();
        }

        /// <summary>
        /// The first Contacts.xml that passes the schema check, of the current language, the
        /// region's default language and the product's default language; null when none does.
        /// </summary>
        private static XmlDocument LoadContacts()
        {
            VCCommonFunc common = VCCommonFunc.Instance;
            foreach (string languagePath in new[] { common.LanguagePath, common.CurRegionDefLangPath, common.DefaultLangPath })
            {
                string contactXmlPath = GetContactXmlPath(languagePath);
                if (!File.Exists(contactXmlPath))
                {
                    CopyShippedContacts(languagePath, contactXmlPath);
                }
                if (new XsdValidation(contactXmlPath, VCPathManager.ContactsXSDFilePath).Result)
                {
                    XmlDocument document = new XmlDocument { XmlResolver = null };
                    document.Load(contactXmlPath);
                    return document;
                }
            }
            return null;
        }

        /// <summary>
        /// ContactXmlFilePath + "Contact\" + the language path from "langregion" on + "\Contacts.xml".
        /// </summary>
        private static string GetContactXmlPath(string languagePath)
        {
            int position = languagePath.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase);
            string regionAndLanguage = position == -1 ? string.Empty : languagePath.Substring(position);
            return VCPathManager.ContactXmlFilePath + "Contact\\" + regionAndLanguage + "\\Contacts.xml";
        }

        private static void CopyShippedContacts(string languagePath, string contactXmlPath)
        {
            string shipped = languagePath + "\\Contacts.xml";
            if (File.Exists(shipped))
            {
                Directory.CreateDirectory(contactXmlPath.Substring(0, contactXmlPath.LastIndexOf('\\')));
                File.Copy(shipped, contactXmlPath);
            }
        }
    }
}
