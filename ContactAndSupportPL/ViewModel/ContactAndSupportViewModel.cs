/*
 * Holds the contact information, which is loaded once through IContactAndSupport and exposes
 * lookups and actions over it. The constructor subscribes LoadContactInfo to load messages and
 * registers a query reply that reports whether loading finished. It then asks the business layer
 * whether contacts should be parsed. A successful load publishes "contactsinfoloaded", which lets
 * the module init replay deferred command lines. The title, contact lookups and launchers all read
 * ContactAndSupportInfo, so they return null or fall back until loading has finished.
 */
using ContactAndSupportAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.ViewModel
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ContactAndSupportViewModel))]
	public class ContactAndSupportViewModel : BaseViewModel
	{
        private const string MANUAL_CONTACT_EVENT_TARGET = "manualcontact";

        private readonly IContactAndSupport _contactAndSupport;

		[Import]
		private ILocalizationService _localizationService;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        /// <summary>
        /// Static, so the load guard is shared even if more than one instance were ever created.
        /// </summary>
        private static object _sync = new object();
        private static bool ParseContactsXML{get; set;}
        /// <summary>
        /// Set only after a successful load; this is the value the query reply returns.
        /// </summary>
        private bool _contactsLoadCompleted = false;
		/// <summary>
		/// Set before the load attempt, so a load that returns null still blocks any further
		/// attempt.
		/// </summary>
		private bool _contactsHasLoadCompleted = false;
        /// <summary>
        /// Sets the static flag only when the first reply's PluginReply is true; the value is
        /// unboxed, so a non-bool reply throws.
        /// </summary>
        private Action<CrossModuleCallbackData[]> QueryLoadContactsInfoAction = (replyData) =>
        {
            if (replyData != null && replyData.Length > 0 && (bool)replyData[0].PluginReply)
            {
                 ParseContactsXML = true;
            }
        }; 

        /// <summary>
        /// Set by LaunchManual when the manual contact is not available, and read by the module
        /// init on "VAIOManualMenuLoaded".
        /// </summary>
        public bool LaunchManualWithoutContactLoaded = false;

		[ImportingConstructor]
		public ContactAndSupportViewModel(IContactAndSupport contactAndSupport)
		{
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(LoadContactInfo,DispatchThread.BackgroundExecute);
			
            _contactAndSupport = contactAndSupport;
            CrossModuleCommunication<QueryLoadContactsInfoXME>.SubscribeForQuery("ContactAndSupport", ReplayForContactsLoadCompleted);
            QueryParseContactsInfoXME queryXme = new QueryParseContactsInfoXME();
            queryXme.EventTarget = "ContactAndSupportBL";
            CrossModuleCommunication<QueryParseContactsInfoXME>.Ask(queryXme, QueryLoadContactsInfoAction);
            // This is checked right after Ask, so the immediate load happens only if the reply
            // callback has already set the flag by then.
            if (ParseContactsXML && !_contactsHasLoadCompleted)
            {
                LoadContactInfo(null);
            }
		}

        /// <summary>
        /// Load the contact/Support link infos.
        /// It shall be noted that this method shall only be called ONCE.
        /// </summary>
        public void LoadContactInfo(LoadContactsInfoParametersXME xme)
        {
            lock (_sync)
            {
                if ((_contactsHasLoadCompleted == true) || (null != ContactAndSupportInfo))
                {
                    return;
                }
                _contactsHasLoadCompleted = true;

                ContactAndSupportInfo = _contactAndSupport.GetContactInformation();
                if (ContactAndSupportInfo != null)
                {
                    ContactAndSupportOtherInfo = new ContactInformation();
                    // Keeps only the OtherInfo entries of the full list.
                    ContactAndSupportOtherInfo.MyVAIO = ContactAndSupportInfo.MyVAIO.Where(h => h.ContactId == ContactId.OtherInfo).ToArray();

                    // Published while still holding the lock, after the info has been assigned, so
                    // subscribers that react to it find the data in place.
                    PublishParseContactsInfoCompleted();
                }
            }
        }

        public ContactInformation ContactAndSupportInfo { get; set; }
        public ContactInformation ContactAndSupportOtherInfo { get; set; }

        public ContactType ContactViewType { get; set; }

	    public string FilterPluginTitle
	    {
	        get 
	        {
                //Be used to filter plugin List title In the selection window
                //We shall not configure the [DisplayName] attribute in plugin .cs file
                //since the window title is not determined at the compile phase.

                //only one plugin is displayed at the same time and ContactViewType is initialized before this method is called, so title string must be correct.
	            string resKey = string.Empty;
	            // A view type without a case leaves the key empty. For the MyVAIO case, an
	            // alternative title key is used when a warranty contact exists.
	            switch (ContactViewType)
	            {
                    case ContactType.ContactSony:
                            resKey = "06.20_PageTitle_C";
	                    break;

                    case ContactType.OnTheWeb:
                            resKey = "06.30_PageTitle_C";
                    break;

                    case ContactType.SonyPartners:
                            resKey = "06.40_PageTitle_C";
                    break;

                case ContactType.MyVAIO:
                    resKey = MyVAIOWarrantyContact == null ? "09.04_PageTitle_C" : "09.04_PageTitle_C1";
                    break;
	            }

                return _localizationService.GetLocalizedResource<string>("ContactAndSupport", resKey);
	        }
	    }

        public string FilterPluginDescription
        {
            get
            {
                //Be used to filter plugin List Description In the selection window
                //We shall not configure the [DisplayName] attribute in plugin .cs file.
                //since the window title is not determined at the compile phase.
                return string.Empty;
            }
        }


		#region Contact and Support FAQ Property Mapping
		/// <summary>
		/// Each getter returns the first entry in the list with its id, or null before loading; the
		/// setters ignore any value.
		/// </summary>
		public Contact MyVAIOManualContact
		{
			get
			{
				Contact manualContact = null;
                if (null != ContactAndSupportInfo)
				foreach (Contact ct in ContactAndSupportInfo.MyVAIO)
				{
					if (ct.ContactId == ContactId.Manual)
					{ manualContact = ct; break;}
				}
				
				return manualContact;
			}
			set
			{ }
		}
		public Contact MyVAIOWarrantyContact
		{
			get
			{
				Contact warrantyContact = null;
                if (null != ContactAndSupportInfo)
				foreach (Contact ct in ContactAndSupportInfo.MyVAIO)
				{
					if (ct.ContactId == ContactId.SonyWarranty)
					{ warrantyContact = ct; break; }
				}

				return warrantyContact;
			}
			set
			{ }
		}

		public Contact MyVAIOOtherContact
		{
			get
			{
				Contact otherContact = null;
                if (null != ContactAndSupportInfo)
				foreach (Contact ct in ContactAndSupportInfo.MyVAIO)
				{
					if (ct.ContactId == ContactId.OtherInfo)
					{ otherContact = ct; break; }
				}

				return otherContact;
			}
			set
			{ }
		}
		#endregion

		/// <summary>
		/// Executes the defined contact action for the given contact.
		/// </summary>
		/// <param name="contact">Contact containing the action to execute.</param>
		public void ExecuteContactAction(Contact contact)
		{
			// Contacts without a link are ignored, so callers may pass null when no match was
			// found.
			if ((null != contact) && (!String.IsNullOrEmpty(contact.LinkUrl)))
				_contactAndSupport.ExecuteContactAction(contact);
		}

		public void LaunchManual()
		{
			Contact contactToExecute = MyVAIOManualContact;

			if (contactToExecute != null)
			{
				_contactAndSupport.ExecuteContactAction(contactToExecute);
			}
			else
			{
				LaunchManualWithoutContactLoaded = true;
			}
		}

        /// <summary>
        /// Returns the first OnTheWeb entry with the given id; when nothing matches, null is passed
        /// on and no action runs.
        /// </summary>
        public void ExecuteSupportSiteAction(ContactId id)
        {           
            Contact support = null;
            //only can find the support site here.
            foreach(var sp in ContactAndSupportInfo.OnTheWeb)
            {
                if(sp.ContactId == id)
                {
                    support = sp;
                    break;
                }
            }

            ExecuteContactAction(support);
        }

        public void OpenManualHtml(string url)
        {
            // Runs on the UI thread and shows the manual view with the given URL through the
            // navigation manager.
            Action doConfigurePluginsForFilteringAction = () =>
            {
                ContactAndSupportPL.View.VAIOManualView manualView = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportPL.View.VAIOManualView>();
                manualView.URL = url;
                _nav.NavigateTo(manualView, null);

            };

            if(null == _nav)
            {
                _nav = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
            }
            // Invoke blocks the background caller until navigation has been queued and run at
            // DataBind priority.
            AppCore.UIDispatcher.Invoke(doConfigurePluginsForFilteringAction, DispatcherPriority.DataBind);
        }

        private void PublishParseContactsInfoCompleted()
        {
            _contactsLoadCompleted = true;
            LoadContactsInfoParametersXME xme = new LoadContactsInfoParametersXME();
            xme.EventTarget = "contactsinfoloaded";
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Publish(xme);
        }

		private object ReplayForContactsLoadCompleted(QueryLoadContactsInfoXME config)
        {
            // Stamps the query object with the event target and replies with whether loading has
            // completed.
            config.EventTarget = "contactsinfoloaded";
            return _contactsLoadCompleted;
        }
	}
}
