/*
 * Shows the cable-connection step and keeps Next enabled only while
 * BravafenMiscUtils.IsAPConnected reports true, rechecking it whenever network availability
 * changes. Start over hands control to the business layer's main-menu message. Next asks
 * SetupBL.OnCableNextClicked and shows an error message when that returns false. SetUIState lets
 * outside code raise the same error for ERROR_KEYNOTOK_SSID_EXISTS.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectionSetupBL;
using System.Threading;
using WPFControls;
using Jalvonex.Utilities;
using Localization.Properties;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page11Cable.xaml
    /// </summary>
    public partial class Page11Cable : PELVOVANWizardPage
    {
        /// <summary>
        /// Signature used to marshal EnableNextButton onto the dispatcher thread.
        /// </summary>
        private delegate void EnableNextButtonDelegate();

        /// <summary>
        /// Set after the first showing so that InitializeComponent and the localized text run once,
        /// not on every visit.
        /// </summary>
        private Boolean _bInit = false;

        public Page11Cable()
        {
            this.PageShowing += OnPageShowing;
            this.PageLeaving += OnPageLeaving;

        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {

            if (!_bInit)
            {
                InitializeComponent();

                FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                FooterButton4Text = Localization.Properties.Resources.ButtonNext;
                textBlock1.Text = Localization.Properties.Resources.P11Connect;
                textBlock2.Text = Localization.Properties.Resources.P11Cable;
                keyErrorMsg.Visibility = Visibility.Hidden;
                errorIcon.Visibility = Visibility.Hidden;
                _bInit = true;
            }

            // The Next state is evaluated on every showing, not just the first, because the
            // connection may have changed while another page was shown.
            if (BravafenMiscUtils.IsAPConnected())
            {
                ((WindowMainFlow)Wizard).CurrentPage.FooterButton4IsEnabled = true;
            } 
            else
            {
                ((WindowMainFlow)Wizard).CurrentPage.FooterButton4IsEnabled = false;
            }
            // Subscribes so that availability changes re-evaluate the Next button through
            // AddressChangedCallback; the subscription is added on every showing of the page.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(this.AddressChangedCallback);
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.P11Cabled_Showing);
        }

        public void OnPageLeaving(object sender, RoutedEventArgs e)
        {
        }

        // Start over clicked.
        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.PostCabled_Back);
            keyErrorMsg.Visibility = Visibility.Hidden;
            errorIcon.Visibility = Visibility.Hidden;
            WindowMainFlow wizard = (WindowMainFlow)Wizard;

            wizard.SetupBL.callMessageEventMainMenu();
            return true;
        }

        // Next clicked.
        public override bool OnFooterButton4Click()
        {
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.PostCabled_Next);
            WindowMainFlow wizard = (WindowMainFlow)Wizard;
            // False leaves the page in place and shows the no-interface error with focus on the
            // message; the click returns true either way.
            bool isPressed = wizard.SetupBL.OnCableNextClicked();
            if (!isPressed)
            {
                keyErrorMsg.Visibility = Visibility.Visible;
                keyErrorMsg.Text = Localization.Properties.Resources.P11ErrorNoInt;
                Keyboard.Focus(keyErrorMsg);
                errorIcon.Visibility = Visibility.Visible;
            }
            return true;
        }

        void AddressChangedCallback(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            // NetworkAvailabilityChanged may be raised off the UI thread, so the check is posted
            // asynchronously to the dispatcher instead of touching controls from that thread.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new EnableNextButtonDelegate(EnableNextButton), null);
            }
            else
            {
                this.EnableNextButton();
            }
        }

        private void EnableNextButton()
        {
            WindowMainFlow pelvovanTrialStep = (WindowMainFlow)Wizard;
            // Acts only while the wizard's current page index is 5; on any other index the event
            // is ignored and no footer button changes.
            if (pelvovanTrialStep.CurrentPageIndex == 5)
            {
                if (BravafenMiscUtils.IsAPConnected())
                {
                    pelvovanTrialStep.CurrentPage.FooterButton4IsEnabled = true;
                }
                else
                {
                    pelvovanTrialStep.CurrentPage.FooterButton4IsEnabled = false;
                }
            }
        }

        public void SetUIState(Question question)
        {
            // Only ERROR_KEYNOTOK_SSID_EXISTS changes the UI, showing the same message and icon as
            // a failed Next; every other question is ignored.
            switch (question)
            {
                case Question.ERROR_KEYNOTOK_SSID_EXISTS:
                    keyErrorMsg.Visibility = Visibility.Visible;
                    keyErrorMsg.Text = Localization.Properties.Resources.P11ErrorNoInt;
                    Keyboard.Focus(keyErrorMsg);
                    errorIcon.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

    }
}
