/*
 * Exported as a single shared module, this code routes cross-module messages to the contact and
 * support pages. Initialize subscribes handlers on the UI thread for diagnostic failures, contact
 * navigation and command lines, and on a background thread for opening the manual and loading
 * contact info. A contact-page switch that arrives before the contact info has loaded is kept in
 * _parameter. When the "contactsinfoloaded" message arrives, the switch is published again as a
 * one-element command line, and ParseCommandLine then launches the page. Most handlers act only
 * when the host process is NorlaLia.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;
using WelbeLio.Plugins;
using ContactAndSupportPL.ViewModel;
using ContactAndSupportPL.View;
using ContactAndSupportPL.View.Hub;
using ContactAndSupportAPI;

namespace ContactAndSupportPL
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IModuleInit))]
	public class ContactAndSupportModuleInit : IModuleInit
	{
        /// <summary>
        /// Incoming event targets are lower-cased before they are compared with this value, so the
        /// sender's casing does not matter.
        /// </summary>
        private const string CONTACT_EVENT_TARGET = "contactandsupport";
        /// <summary>
        /// This function in used to show the requested Page in turn it will call the 
        /// Navigate to view function within it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void ShowPage<T>() where T : IPlugin
		{
            // Resolves the plugin instance from the application service and asks it to navigate to
            // its own view.
            AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView();
        }

        /// <summary>
        /// This is the same shared view model that other handlers resolve by hand, so the existence
        /// checks below read whatever contact info it has loaded so far.
        /// </summary>
        [Import]
		private ContactAndSupportViewModel _viewModel;

		private bool _isInitialized;

		public void Initialize()
		{
			IsInitialized = true;

            // These handlers show dialogs or navigate, so they are dispatched on the UI thread.
            CrossModuleCommunication<DiagnosticsFailureXME>.Subscribe(DiagnosticsFailure, DispatchThread.UIThread);
            CrossModuleCommunication<ContactSonyXME>.Subscribe(NavigateToContactSony, DispatchThread.UIThread);
			CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);
			
			// These run in the background; the view model's OpenManualHtml moves its navigation
			// back onto the UI dispatcher itself.
			CrossModuleCommunication<OpenManualXME>.Subscribe(OpenManualHtml, DispatchThread.BackgroundExecute);
			CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(LoadContactsInfo, DispatchThread.BackgroundExecute);
		}

        public void ConfigureLocalization()
        {
        }

		public bool IsInitialized
		{
			get { return _isInitialized; }
			set { _isInitialized = value; }
		}

        /// <summary>
        /// Other hosts, other message types and other targets are ignored; the test name is set on
        /// the dialog before it is shown.
        /// </summary>
        public void DiagnosticsFailure(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                DiagnosticsFailureXME dxme = o as DiagnosticsFailureXME;
                if(dxme != null && dxme.EventTarget.ToLowerInvariant() == CONTACT_EVENT_TARGET)
                {
                    DiagnosticFailureDialog dialog = AppCore.ApplicationService.GetInstanceOf<DiagnosticFailureDialog>();
                    dialog.TestName = dxme.TestName;
                    dialog.Show();
                }
            }
        }

		/// <summary>
		/// Holds at most one deferred switch, so a second deferred switch before loading finishes
		/// replaces the first.
		/// </summary>
		private string _parameter = string.Empty;
		private bool _isContactLoaded = false;
		/// <summary>
		/// Handled switches are blanked in the message's own array to mark them as consumed, and
		/// unknown arguments are left alone. For example, "-contactsony" received before loading is
		/// stored and blanked; once it is replayed after "contactsinfoloaded", it matches again
		/// through ToUpperInvariant and opens the page.
		/// </summary>
		private void ParseCommandLine(CommandLineParametersXME xme)
		{
			for (int i = 0; i < xme.CommandLineParameters.Length; i++)
			{
				var command = xme.CommandLineParameters[i];

				switch (command.ToUpperInvariant())
				{
					case "-VAIOMANUAL":
						if (AppCore.HostProcess == VCHostProcess.NorlaLia)
						{
							xme.CommandLineParameters[i] = string.Empty;
							ContactAndSupportViewModel contactAndSupportViewModel = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
							// Does not wait for contact loading; if the manual contact is still
							// missing, LaunchManual sets a flag and the launch is retried on
							// "VAIOManualMenuLoaded".
							contactAndSupportViewModel.LaunchManual();
						}
						break;

					case "-CONTACTSONY":
						if (AppCore.HostProcess == VCHostProcess.NorlaLia)
						{
							if(_isContactLoaded)
							{
                                LaunchContactSony();
							}
							else
							{
								// The original text is stored, and it is upper-cased again when it
								// is replayed.
								_parameter = xme.CommandLineParameters[i];
							}
							
							xme.CommandLineParameters[i] = string.Empty;
						}
						break;
					case "-ONTHEWEB":
						if (AppCore.HostProcess == VCHostProcess.NorlaLia)
						{
							if(_isContactLoaded)
							{
                                LaunchOnTheWeb();
							}
							else
							{
								_parameter = xme.CommandLineParameters[i];
							}

							xme.CommandLineParameters[i] = string.Empty;
						}
						break;
					case "-OTHERLINKS":
						if (AppCore.HostProcess == VCHostProcess.NorlaLia)
						{
							if(_isContactLoaded)
							{
                                LaunchOtherLinks();
							}
							else
							{
								_parameter = xme.CommandLineParameters[i];
							}

							xme.CommandLineParameters[i] = string.Empty;
						}
						break;

					default:
						break;
				}
			}
		}

        /// <summary>
        /// True only when every link in the chain is non-null and the array has at least one entry,
        /// so a page with nothing to show is never opened.
        /// </summary>
        private bool IsContactSonyExist()
        {
            bool exist = false;
            if(_viewModel != null && _viewModel.ContactAndSupportInfo != null && _viewModel.ContactAndSupportInfo.ContactSony != null && _viewModel.ContactAndSupportInfo.ContactSony.Length > 0)
            {
                exist = true;
            }
            return exist;
        }

        private bool IsOnTheWebExist()
        {
            bool exist = false;
            if (_viewModel != null && _viewModel.ContactAndSupportInfo != null && _viewModel.ContactAndSupportInfo.OnTheWeb != null && _viewModel.ContactAndSupportInfo.OnTheWeb.Length > 0)
            {
                exist = true;
            }
            return exist;
        }

        private bool IsOtherLinksExist()
        {
            bool exist = false;
            if (_viewModel != null && _viewModel.ContactAndSupportInfo != null && _viewModel.ContactAndSupportInfo.SonyPartners != null && _viewModel.ContactAndSupportInfo.SonyPartners.Length > 0)
            {
                exist = true;
            }
            return exist;
        }

        /// <summary>
        /// Falls back to the hub view when there are no entries to show on the contact page; the
        /// two launchers below follow the same pattern.
        /// </summary>
        private void LaunchContactSony()
        {
            if (IsContactSonyExist())
            {
                ShowPage<ContactSonyView>();
            }
            else
            {
                ShowPage<ContactAndSupportHubView>();
            }
        }

        private void LaunchOnTheWeb()
        {
            if (IsOnTheWebExist())
            {
                ShowPage<OnTheWebView>();
            }
            else
            {
                ShowPage<ContactAndSupportHubView>();
            }
        }

        private void LaunchOtherLinks()
        {
            if (IsOtherLinksExist())
            {
                ShowPage<SonyPartnersView>();
            }
            else
            {
                ShowPage<ContactAndSupportHubView>();
            }
        }

        /// <summary>
        /// Performs the same check and fallback as LaunchContactSony, but is triggered by a message
        /// instead of a command line.
        /// </summary>
        private void NavigateToContactSony(object o)
        {
			if (AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
				ContactSonyXME contactSonyXME = o as ContactSonyXME;
				if (contactSonyXME != null && contactSonyXME.EventTarget.ToLowerInvariant() == CONTACT_EVENT_TARGET)
				{
					if (IsContactSonyExist())
					{
						ShowPage<ContactSonyView>();
					}
					else
					{
						ShowPage<ContactAndSupportHubView>();
					}
				}
            }
        }

        //Manual cannot be loaded before initialization
        //so, here this pub and sub mechanism is utilized
        public void OpenManualHtml(object o)
        {
            if(AppCore.HostProcess == VCHostProcess.NorlaLia)
            {
                OpenManualXME htmlXME = o as OpenManualXME;
                if(htmlXME != null)
                {
                    // The target is lower-cased before the comparison, so any casing of the switch
                    // is accepted.
                    if(htmlXME.EventTarget.ToLowerInvariant() == "-openmanualhtml")
                    {
                        string htmlFilePath = htmlXME.HtmlFilePath;
                        ContactAndSupportViewModel viewModel = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
                        viewModel.OpenManualHtml(htmlFilePath);
                    }
                }
            }
        }

        public void LoadContactsInfo(LoadContactsInfoParametersXME xme)
        {
            // Unlike the other handlers, these three targets are matched with exact,
            // case-sensitive Equals.
            if(xme.EventTarget.Equals("loadcontactsinfo"))
            {
				ContactAndSupportViewModel viewModel = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
				// The view model also subscribes to this message itself, and its guard turns a
				// second load into a no-op.
				viewModel.LoadContactInfo(xme);
            }
            else if(xme.EventTarget.Equals("VAIOManualMenuLoaded"))
            {
                // Retries a manual launch that LaunchManual deferred earlier because the manual
                // contact was not available yet.
                if(_viewModel.LaunchManualWithoutContactLoaded)
                {
                    if (AppCore.HostProcess == VCHostProcess.NorlaLia)
					{
						ContactAndSupportViewModel viewModel = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
						viewModel.LaunchManual();
					}
                }
            }
			else if(xme.EventTarget.Equals("contactsinfoloaded"))
			{
				// Set before the replay so that the republished switch launches its page instead
				// of being stored again.
				_isContactLoaded = true;

				if(!string.IsNullOrEmpty(_parameter))
				{
					var cmxme = new CommandLineParametersXME();
					cmxme.CommandLineParameters = new string[1];
					cmxme.CommandLineParameters[0] = _parameter;
					CrossModuleCommunication<CommandLineParametersXME>.Publish(cmxme);
					// Cleared so that later load messages do not replay the same switch.
					_parameter = string.Empty;
				}
			}
        }
    }
}
