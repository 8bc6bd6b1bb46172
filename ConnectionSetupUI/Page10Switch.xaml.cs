/*
 * Wizard page that asks the user to turn on a switch and keeps its fourth footer button disabled
 * for 11 seconds after each showing. OnPageShowing builds the page once, then on every showing
 * disables the button and starts a timer. The timer's Elapsed handler runs on a thread-pool thread
 * and re-enables the button through the dispatcher. OnPageLeaving stops that timer and reports the
 * hardware state read by BravafenMiscUtils.GetHWState. Footer clicks store a UserSelection in
 * TheUserSelection before setting UserInputAREvent, so the choice is in place before any waiter
 * wakes.
 */
namespace ConnectionSetupUI
{
    using System;
    using System.Windows;
    using Localization = global::Localization; // not the System.Windows.Localization class
    using System.Windows.Controls;
    using System.Threading;
    using System.Resources;

    using ConnectionSetupBL;
    using MetricsLogging;
    using Jalvonex.Utilities;

    public partial class Page10Switch : WPFControls.PELVOVANWizardPage
    {
        delegate void EnablePageButtonDelegate();

        /// <summary>
        /// Holds the wizard cast as WindowMainFlow and is refreshed on every footer click that goes
        /// through OnButtonClicked.
        /// </summary>
        private WindowMainFlow _WindowMainFlow = null;
        /// <summary>
        /// Guards the one-time InitializeComponent and text setup, so later showings of the same
        /// page object skip it.
        /// </summary>
        private bool _bInit = false;
        private System.Timers.Timer timer = null;

        public Page10Switch()
        {
            this.PageShowing += new RoutedEventHandler(OnPageShowing);
            this.PageLeaving += new RoutedEventHandler(OnPageLeaving);
        }

        // Handle "PageShowing" event
        //
        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (_bInit == false)
            {
                InitializeComponent();

                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonConnectWithCable;

                this.textBlock1.Text = Localization.Properties.Resources.P10TurnOnSwitch;
                this.label1.Text = Localization.Properties.Resources.P10SwitchLocation;
                _bInit = true;
            }
            
            DisablePageButtons();
            timer = new System.Timers.Timer();
            // 11000 ms, so the button comes back on 11 seconds after the page appears.
            timer.Interval = 11000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            VECMetricsLogging.PhilatelistCall(18, null);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and stops the timer after its first
        /// tick because System.Timers.Timer repeats by default.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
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

            // GetHWState fills isOn through ref; false is what gets reported if the call leaves
            // the value unchanged.
            bool isOn = false;
            BravafenMiscUtils.GetHWState(ref isOn);
            VECMetricsLogging.PhilatelistCall(19, isOn);
        }

        private void EnableButtons()
        {
            // Footer buttons belong to the UI thread, so a call from the timer thread is
            // marshalled with a synchronous Dispatcher.Invoke.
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
            // Acts on whatever page the wizard currently shows, not on this instance directly.
            windowMainFlow.CurrentPage.FooterButton4IsEnabled = true;
        }

        private void DisablePageButtons()
        {
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            windowMainFlow.CurrentPage.FooterButton4IsEnabled = false;
        }

        // Event OnFooter#Click handlers
        //
        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall(17, null);
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
			// Start over first tells the business layer to disable choosing a different network,
			// then hands over the selection.
			windowMainFlow.SetupBL.SetDisableChooseDifferentNetwork();
            OnButtonClicked(UserSelection.StartOver);
            return true;
        }

        public override bool OnFooterButton4Click()
        {
            VECMetricsLogging.PhilatelistCall(16, null);
            OnButtonClicked(UserSelection.COD);
            return true;
        }

		/// HELP
		public override bool OnFooterButton2Click()
     	{
			ConnectionSetupBL.UserSelection us = ConnectionSetupBL.UserSelection.CoDHelp_Skipped;
     		OnButtonClicked(us);
     		return true;
     	}
		
        private void OnButtonClicked(ConnectionSetupBL.UserSelection us)
        {
            // The as-cast yields null when Wizard is missing or is not a WindowMainFlow, and that
            // case is turned into an explicit exception.
            _WindowMainFlow = ((this.Wizard) as WindowMainFlow);
            if (_WindowMainFlow == null)
            {
                throw new Exception("_WindowMainFlow is null!");
            }
            _WindowMainFlow.SetupBL.TheUserSelection = us;
            _WindowMainFlow.SetupBL.UserInputAREvent.Set();
        }
    }
}
