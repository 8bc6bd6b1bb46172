/*
 * A help-menu item whose command opens the support-by-product link. Its visibility is worked out
 * away from the UI thread: GetMenuItemState checks whether the support URL is non-empty and
 * marshals the result onto the UI dispatcher. That check runs on a background thread when the
 * plugin load event arrives, and on a new task each time IsEnabled is read.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Composition;

using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.App;
using WelbeLio.StateManager;
using ContactAndSupportAPI;
using System.Windows.Controls;
using System;
using System.Threading;
using WelbeLio.PubSub;
using WelbeLio.HelpMenu;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport(Constant.PLUGIN_NAME, "01.3.1_MenuOption_5", 50, false)]
    public class DownloadSoftwareAndDriversViewModel : IHelpMenuItem
	{
		#region Constructor
		public DownloadSoftwareAndDriversViewModel()
		{
			HelpItemCommand = new DelegateCommand(NavigateToPage, LockType.CommandOnly);
		}
		#endregion			

		#region IHelpMenuItem members
        public ICommand HelpItemCommand
		{
            get;
            set;
		}

		public bool IsInitialized
		{
			get;
			private set;
		}

        public MenuItem MenuItem
        {
            get;
            set;
        }

        public Separator Separator
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get
            {
                // Returns false at once; the real visibility is applied later, when the started
                // task finishes.
                System.Threading.Tasks.Task.Factory.StartNew(GetMenuItemState);
                return false;
            }
        }

		
		#endregion

        private void GetMenuItemState()
        {
			// An empty or null URL collapses the menu item.
			bool enable = string.IsNullOrEmpty(_vuLinks.SupportByProductURL) ? false : true;
            Action uiAction = () =>
                {
                    this.MenuItem.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
                };

            // MenuItem must already be assigned, because the action runs on the UI dispatcher and
            // sets its Visibility.
            AppCore.UIDispatcher.Invoke((Delegate)uiAction, System.Windows.Threading.DispatcherPriority.DataBind);
        }

		public void Initialize()
		{
			IsInitialized = true;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded,DispatchThread.Publisher);
		}

        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Reacts only to the module initializer's load event and not to its initialized event.
            if (obj.EventTarget == "ModuleInitializer" && (obj.InitializedEvent == false && obj.LoadEvent == true))
            {
                Thread t = new Thread(GetMenuItemState);
                t.IsBackground = true;
                t.Name = "Get VU MetnuItem";
                t.Priority = ThreadPriority.Normal;
                t.Start();
            }
        }

		#region Private Members

		[Import]
		private IContactAndSupportVaioUpdateLinks _vuLinks;

		private void NavigateToPage()
		{
			_vuLinks.LaunchSupportByProduct();
		}

		#endregion
	}
}
