/*
 * Waits for a WPS push-button connection to the current profile's network. Each showing puts the
 * SSID into the title, disables the fourth footer button for 6 seconds, and polls
 * ConnectionProfile.NetworkProfile.WPSButtonPressed every 500 ms. It also queues
 * ConnectionSetup.ConnectUsingPBC on the thread pool. When the poll sees the press, it raises the
 * private ConnectedSuccessfully event, whose handler moves to the UI thread and reports
 * PageSwitchWindowClosed through TheUserSelection and UserInputAREvent. Leaving stops both timers
 * and removes that handler.
 */
namespace ConnectionSetupUI
{
    using System;
    using Microsoft.Win32;

    using System.Windows;
    using Localization = global::Localization; // not the System.Windows.Localization class
    using System.Windows.Controls;
    using System.Threading;
    using MetricsLogging;

    public partial class Page23WPSConnecting : WPFControls.PELVOVANWizardPage
    {
        delegate void EnablePageButtonDelegate();
        private string _titleInXaml = null;
        /// <summary>
        /// One-time setup guard, so InitializeComponent and the resource texts run only on the
        /// first showing.
        /// </summary>
        private bool _bInit = false;
        /// <summary>
        /// Cleared on every showing and set by both footer clicks before they signal the business
        /// layer.
        /// </summary>
        private bool _bHasActFromUser = false;
        private System.Timers.Timer timer = null;
        private System.Timers.Timer timer2 = null;
        private System.Threading.Thread connectthread = null;
        public delegate void EventDelegate();
        /// <summary>
        /// Raised only from timer2_Elapsed on a thread-pool thread; its handler is added on each
        /// showing and removed on leaving.
        /// </summary>
        private event EventDelegate ConnectedSuccessfully;

        // Constructors
        //
        public Page23WPSConnecting ()
		{
			this.PageShowing += new RoutedEventHandler(OnPageShowing);
			this.PageLeaving += new RoutedEventHandler(OnPageLeaving);
		}

		// Event OnFooter#Click handlers
        //
		public override bool OnFooterButton3Click ()
		{
			// PA Ignore Repro info
            _bHasActFromUser = true;
            VECMetricsLogging.PhilatelistCall(281, null);
			ConnectionSetupBL.ConnectionSetup connectionSetup = (((WindowMainFlow)(this.Wizard)).SetupBL);
			connectionSetup.TheUserSelection = ConnectionSetupBL.UserSelection.StartOver;
			connectionSetup.UserInputAREvent.Set();
			return true;
		}

		public override bool OnFooterButton4Click ()
		{
			// PA Ignore Repro info
            _bHasActFromUser = true;
            VECMetricsLogging.PhilatelistCall(27, null);
            ConnectionSetupBL.ConnectionSetup connectionSetup = (((WindowMainFlow)(this.Wizard)).SetupBL);
            // The no-button choice calls NoButton on the business layer first, then reports
            // Cancel.
            connectionSetup.NoButton();
            connectionSetup.TheUserSelection = ConnectionSetupBL.UserSelection.Cancel;
			connectionSetup.UserInputAREvent.Set();
			return true;
		}

        // Handle "PageShowing" event
        //
        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (_bInit == false)
            {
                InitializeComponent();

                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonNoButton;
                this.textblockTitle.Text = Localization.Properties.Resources.P23Title;
                this.labelSubtitle.Text = Localization.Properties.Resources.P23Subtitle;

                _bInit = true;
            }

            ConnectionSetupBL.ConnectionSetup connectionSetup = (((WindowMainFlow)(this.Wizard)).SetupBL);

            // Keeps the P23Title text from the first showing as a template, so each visit
            // substitutes into unedited text. For example, "Connecting to %s" with SSID "Home"
            // gives "Connecting to Home", and a later SSID "Lab" still finds the %s.
            if (_titleInXaml == null)
            {
                _titleInXaml = textblockTitle.Text;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(_titleInXaml);
            sb.Replace("%s", connectionSetup.CurrentProfile.SSID);
            textblockTitle.Text = sb.ToString();

            DisablePageButtons();
            timer = new System.Timers.Timer();
            // 6000 ms until the fourth footer button is re-enabled.
            timer.Interval = 6000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            // Start checking whether the WPS button was pressed
            timer2 = new System.Timers.Timer();
            timer2.Interval = 500;
            timer2.Elapsed += new System.Timers.ElapsedEventHandler(timer2_Elapsed);
            timer2.Start();

            VECMetricsLogging.PhilatelistCall(28, null);
			_bHasActFromUser = false;
            // Reset before the connect work is queued, so a value from an earlier attempt does not
            // carry into this one.
            connectionSetup.WPSButtonPushed = false;

            ConnectedSuccessfully += new EventDelegate(Page23WPSConnecting_ConnectedSuccessfully);
            // ConnectUsingPBC runs on a thread-pool thread with the ConnectionSetup object as its
            // state argument, so showing the page does not block the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(connectionSetup.ConnectUsingPBC, connectionSetup);
        }

        private void finishConnection()
        {
            ConnectionSetupBL.ConnectionSetup connectionSetup = (((WindowMainFlow)(this.Wizard)).SetupBL);

            if (connectionSetup != null)
            {
                connectionSetup.TheUserSelection = ConnectionSetupBL.UserSelection.PageSwitchWindowClosed;
                connectionSetup.UserInputAREvent.Set();
            }
        }

        private void Page23WPSConnecting_ConnectedSuccessfully()
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                // Invoke is synchronous, and the return keeps finishConnection from also running
                // on this non-UI thread.
                Dispatcher.Invoke(new EventDelegate(finishConnection));
                return;
            } // if

            finishConnection();
        }

        private void timer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Checked on each 500 ms tick; once true, polling ends and the event hands the result
            // to the UI thread through its handler.
            if (ConnectionProfile.NetworkProfile.WPSButtonPressed)
            {
                timer2.Stop();
                timer2.Dispose();
                ConnectedSuccessfully();
            }
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread and stops the timer after its first tick, since
            // System.Timers.Timer repeats by default.
            EnableButtons();
            timer.Stop();
            timer.Dispose();
        }

        // Handle "PageLeaving" event
        //
        public void OnPageLeaving(object sender, RoutedEventArgs e)
        {
            timer.Elapsed -= new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Stop();
            timer.Dispose();
            // The button poll and its handler end with the page, so a later press posts nothing
            // from a page no longer shown, and a revisit adds the handler once.
            timer2.Stop();
            timer2.Dispose();
            ConnectedSuccessfully -= new EventDelegate(Page23WPSConnecting_ConnectedSuccessfully);
        }

        private void EnableButtons()
        {
            // Footer buttons belong to the UI thread, so timer-thread calls go through a
            // synchronous Dispatcher.Invoke.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new EnablePageButtonDelegate(EnablePageButtons));
            } // if
            else
            {
                EnablePageButtons();
            } // else
        }

        private void EnablePageButtons()
        {
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            // Acts on the page the wizard currently shows.
            windowMainFlow.CurrentPage.FooterButton4IsEnabled = true;
        }

        private void DisablePageButtons()
        {
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            windowMainFlow.CurrentPage.FooterButton4IsEnabled = false;
        }

        /// <summary>
        /// A direct cast of a null Wizard gives null, which this check turns into an explicit
        /// exception; the selection is stored before the event is set.
        /// </summary>
        private void OnButtonClicked(ConnectionSetupBL.UserSelection us)
        {
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            if (windowMainFlow == null)
            {
                throw new Exception("windowMainFlow is null!");
            }
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }
    }
}
