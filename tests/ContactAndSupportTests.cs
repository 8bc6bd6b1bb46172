/*
 * Exercises the contact-and-support plug-in end to end. Each test writes a Contacts.xml into the
 * region folder that the business layer reads. It then checks what the business object, the
 * MEF-composed view model or the link interfaces make of it. The constructor prepares the shared
 * test environment and puts the schema and a default Contacts.xml where the code looks for them.
 * Dispose deletes the copied schema and the region file, so one test's contacts never carry into
 * the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using ContactAndSupportAPI;
using ContactAndSupportBL;
using ContactAndSupportPL.ViewModel;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using Xunit;

namespace Client.Tests
{
    [Collection("Framework")]
    public class ContactAndSupportTests : IDisposable
    {
        /// <summary>
        /// A minimal contacts document. It has one entry in the first section, a SupportWebsite
        /// entry under OnTheWeb, and Manual and OtherInfo entries under the third section. There is
        /// no partners section and no warranty entry, which the first test expects to come back as
        /// an empty list and a null property.
        /// </summary>
        private const string Contacts = "<Contacts><ContactSony><Contact><Title>Test center</Title><LinkUrl>https://contact.test/</LinkUrl></Contact></ContactSony>"
            + "<OnTheWeb><Contact Id=\"SupportWebsite\"><Title>Site</Title><LinkUrl>https://site.test/</LinkUrl></Contact></OnTheWeb>"
            + "<MyVAIO><Contact Id=\"Manual\"><Title>Manual</Title><LinkUrl>https://manual.test/</LinkUrl></Contact>"
            + "<Contact Id=\"OtherInfo\"><Title>Other</Title><LinkUrl>https://other.test/</LinkUrl></Contact></MyVAIO></Contacts>";

        /// <summary>
        /// Full path of the region's Contacts.xml below the contact data folder; it is built in the
        /// constructor, written by WriteContacts and deleted in Dispose.
        /// </summary>
        private readonly string contactXmlPath;

        public ContactAndSupportTests()
        {
            TestEnvironment.Ensure();
            string languagePath = VCCommonFunc.Instance.LanguagePath;
            // Keeps the language path from its "langregion" segment onward and hangs it below the
            // contact folder. For example, a language path ending in langregion\Default\en-US
            // gives ...Contact\langregion\Default\en-US\Contacts.xml. The search ignores case, so
            // "LangRegion" is found too.
            contactXmlPath = VCPathManager.ContactXmlFilePath + "Contact\\" + languagePath.Substring(languagePath.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase)) + "\\Contacts.xml";
            // The test host's program folder has no trailing separator, so its paths name files
            // beside the folder: the shipped schema and Contacts.xml are put where they point.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contacts.xsd"), VCPathManager.ContactsXSDFilePath, true);
            // The language folder also gets its own copy of the shipped default Contacts.xml,
            // overwritten on every run; Dispose leaves this copy and the created folders in place.
            Directory.CreateDirectory(languagePath);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "langregion", "Default", "en-US", "Contacts.xml"), languagePath + "\\Contacts.xml", true);
        }

        public void Dispose()
        {
            // Only the copied schema and the region file are removed; File.Delete does not throw
            // when either is already gone.
            File.Delete(VCPathManager.ContactsXSDFilePath);
            File.Delete(contactXmlPath);
        }

        private void WriteContacts(string xml)
        {
            // Creates the region folder from everything before the last backslash, because
            // File.WriteAllText does not create missing directories.
            Directory.CreateDirectory(contactXmlPath.Substring(0, contactXmlPath.LastIndexOf('\\')));
            File.WriteAllText(contactXmlPath, xml);
        }

        [Fact]
        public void PagesLoadTheContactsOnceTheBusinessSideHasReadThem()
        {
            WriteContacts(Contacts);
            // The catalog holds the business assembly plus the view model and localization service
            // types. INavigationManager is supplied as a null export so that imports of it can be
            // satisfied.
            CompositionContainer container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(ContactAndSupport).Assembly),
                new TypeCatalog(typeof(ContactAndSupportViewModel), typeof(LocalizationService))));
            container.ComposeExportedValue<INavigationManager>(null);
            // Single() also requires the composition to yield exactly one module initializer, and
            // it is initialized before the view model is fetched.
            container.GetExportedValues<IModuleInit>().Single().Initialize();
            ContactAndSupportViewModel viewModel = container.GetExportedValue<ContactAndSupportViewModel>();

            ManualResetEvent loaded = new ManualResetEvent(false);
            // The business side signals a finished read with a LoadContactsInfoParametersXME whose
            // target is "contactsinfoloaded"; messages with any other target are ignored.
            Action<LoadContactsInfoParametersXME> onLoaded = m => { if (m.EventTarget == "contactsinfoloaded") loaded.Set(); };
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(onLoaded, DispatchThread.Publisher);
            try
            {
                // Not read before every plug-in is initialized.
                Assert.Null(viewModel.ContactAndSupportInfo);
                // A plug-in load message with both the load and initialized flags set starts the
                // read; the wait below allows it up to 10 seconds.
                CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { LoadEvent = true, InitializedEvent = true });
                Assert.True(loaded.WaitOne(10000));
            }
            finally
            {
                // Unsubscribed in finally so the static message bus keeps no handler from this
                // test once it ends.
                CrossModuleCommunication<LoadContactsInfoParametersXME>.Unsubscribe(onLoaded);
            }
            Assert.Equal("https://contact.test/", viewModel.ContactAndSupportInfo.ContactSony.Single().LinkUrl);
            Assert.Equal(ContactId.SupportWebsite, viewModel.ContactAndSupportInfo.OnTheWeb.Single().ContactId);
            // Sections absent from the document come back as empty lists, and a contact id that is
            // not present comes back as a null property rather than throwing.
            Assert.Empty(viewModel.ContactAndSupportInfo.SonyPartners);
            Assert.Equal("https://manual.test/", viewModel.MyVAIOManualContact.LinkUrl);
            Assert.Null(viewModel.MyVAIOWarrantyContact);
            Assert.Equal("Other", viewModel.ContactAndSupportOtherInfo.MyVAIO.Single().Title);
            // Ask gathers one reply per plug-in that answers the parse query; the reply from
            // ContactAndSupportBL must be the boolean true.
            CrossModuleCommunication<QueryParseContactsInfoXME>.Ask(new QueryParseContactsInfoXME(), replies => Assert.Contains(replies, r => r.PluginName == "ContactAndSupportBL" && (bool)r.PluginReply));
        }

        [Fact]
        public void ContactsThatFailTheSchemaAreNotRead()
        {
            // A contact without its link.
            WriteContacts(Contacts.Replace("<LinkUrl>https://site.test/</LinkUrl>", string.Empty));
            // Because the document fails validation against Contacts.xsd, GetContactInformation
            // gives null and the product support URL falls back to the empty string.
            ContactAndSupport contacts = new ContactAndSupport();
            Assert.Null(contacts.GetContactInformation());
            Assert.Equal(string.Empty, contacts.SupportByProductURL);
        }

        [Fact]
        public void LinksOpenInTheBrowserOrTheManualPage()
        {
            // The data folder gets the program folder's Contacts.xml on first use.
            File.Delete(contactXmlPath);
            RecordingBrowser browser = new RecordingBrowser();
            // Only ContactAndSupport is in the catalog; the recording browser is supplied as the
            // ILaunchBrowser export, so launches are captured and no real browser opens.
            CompositionContainer container = new CompositionContainer(new TypeCatalog(typeof(ContactAndSupport)));
            container.ComposeExportedValue<ILaunchBrowser>(browser);
            IContactAndSupport contacts = container.GetExportedValue<IContactAndSupport>();
            ContactInformation information = contacts.GetContactInformation();
            Assert.True(File.Exists(contactXmlPath));

            Contact site = information.OnTheWeb.Single(c => c.ContactId == ContactId.SupportWebsite);
            // A web contact goes to the browser export with its own URL, exactly once, as the list
            // equality checks.
            contacts.ExecuteContactAction(site);
            Assert.Equal(new[] { site.LinkUrl }, browser.Opened);

            OpenManualXME manual = null;
            Action<OpenManualXME> onManual = m => manual = m;
            // The manual contact is published as an OpenManualXME instead of going to the browser.
            // The handler runs on the publisher thread, so manual is already set when
            // ExecuteContactAction returns.
            CrossModuleCommunication<OpenManualXME>.Subscribe(onManual, DispatchThread.Publisher);
            try
            {
                contacts.ExecuteContactAction(information.MyVAIO.Single(c => c.ContactId == ContactId.Manual));
            }
            finally
            {
                CrossModuleCommunication<OpenManualXME>.Unsubscribe(onManual);
            }
            Assert.Equal("-openmanualhtml", manual.EventTarget);
            Assert.Equal("https://support.example.com/manual/index.html", manual.HtmlFilePath);

            // The support-by-product URL has a fixed base followed by Region, ModelName and
            // ProductCode query parameters and no serial number. LaunchSupportByProduct hands that
            // same string to the browser as its latest launch.
            IContactAndSupportVaioUpdateLinks links = container.GetExportedValue<IContactAndSupportVaioUpdateLinks>();
            string url = links.SupportByProductURL;
            Assert.StartsWith("https://support.example.com/product?Region=", url);
            Assert.Contains("&ModelName=", url);
            Assert.Contains("&ProductCode=", url);
            Assert.DoesNotContain("&Serial=", url);
            links.LaunchSupportByProduct();
            Assert.Equal(url, browser.Opened.Last());
        }

        /// <summary>
        /// Records each URI instead of opening it and always reports the connection as allowed, so
        /// launches never depend on the network or on a dialog.
        /// </summary>
        private class RecordingBrowser : ILaunchBrowser
        {
            public readonly List<string> Opened = new List<string>();

            public void LaunchBrowser(string uri)
            {
                Opened.Add(uri);
            }

            public bool IsConnectionAllowed(bool bPopupInternetDialog = true, bool bPopupPayAsYouGoDialog = true)
            {
                return true;
            }
        }
    }
}
