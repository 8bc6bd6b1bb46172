/*
 * Reports, on each showing, whether the network now in use is secured. Its close button either
 * turns the service off with SetVGCServiceState(false) and moves the wizard to page index 3 when
 * the unsecured-profile checkbox is ticked, or else hands PageSwitchWindowClosed to the business
 * layer through TheUserSelection and UserInputAREvent.
 */
namespace ConnectionSetupUI
{
    using System;

    using System.Windows;
    using Localization = global::Localization; // not the System.Windows.Localization class
    using System.Windows.Controls;
    using ConnectionSetupBL;
    using Jalvonex.Utilities;
    using MetricsLogging;

    public partial class Page82SecuredProfileConnection : WPFControls.PELVOVANWizardPage
	{
        /// <summary>
        /// One-time setup guard for InitializeComponent and the footer text.
        /// </summary>
        private bool _bInit = false;

		// Constructors
        //
        public Page82SecuredProfileConnection()
		{
			this.PageShowing += new RoutedEventHandler(OnPageShowing);
		}

		// Event OnPageShowing handlers
        //
		public void OnPageShowing(object sender, RoutedEventArgs e)
		{
            // First visit
            if (_bInit == false)
            {
                InitializeComponent();
                _bInit = true;

                this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
            }

            // Check if the running connection is secured
            if (BravafenMiscUtils.IsCurrentSecuredNetwork())
            {
                VECMetricsLogging.PhilatelistCall(13, "Secured");
            }
            else
            {
                VECMetricsLogging.PhilatelistCall(13, "Unsecured");
            }
        }

		// Event OnFooter#Click handlers
        //
		public override bool OnFooterButton4Click()
		{
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
			// IsChecked is a bool?, so comparing with true treats an unset (null) state the same
			// as unchecked.
			if (this.chkUnsecuredProfileConnection.IsChecked == true)
            {
                windowMainFlow.SetupBL.SetVGCServiceState(false);
                // In this branch the page navigates by itself, without signalling
                // UserInputAREvent.
                windowMainFlow.CurrentPageIndex = 3;
            }
            else
            {
                OnButtonClicked(ConnectionSetupBL.UserSelection.PageSwitchWindowClosed);
            }

			return true;
		}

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
