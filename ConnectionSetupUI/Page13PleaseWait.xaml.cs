/*
 * Final wizard page shown after a connection attempt. The XAML loads on the first showing, and
 * every showing logs whether the current network is secured. The Close button closes the main
 * wizard window. Clicking the image, or pressing Enter or Space on it, first starts the default
 * browser and then closes the window the same way. setUIBaseOnQuestion picks how the info image
 * and text are shown, based on a Question value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectionSetupBL;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for PageCongratulation.xaml
    /// </summary>
    public partial class PageCongratulation : WPFControls.PELVOVANWizardPage
    {
        /// <summary>
        /// Set once InitializeComponent has run. The XAML is loaded on the first PageShowing rather
        /// than in the constructor, so named elements such as tbInfo exist only from then on.
        /// </summary>
        private bool _bInit = false;

        public PageCongratulation()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                _bInit = true;

                FooterButton4Text = Localization.Properties.Resources.ButtonClose;
                this.title.Text = Localization.Properties.Resources.Congratulations;
                tbkStartBrowsingWeb.Text = Localization.Properties.Resources.StartBrowsingWeb;
                tbInfo.Text = Localization.Properties.Resources.Unplug;
            }

            // This runs on every showing, not just the first, so each visit records whether the
            // network is secured.
            if (Jalvonex.Utilities.BravafenMiscUtils.IsCurrentSecuredNetwork())
            {
                MetricsLogging.VECMetricsLogging.PhilatelistCall(13, "Secured");
            }
            else
            {
                MetricsLogging.VECMetricsLogging.PhilatelistCall(13, "Unsecured");
            }
        }

        public override bool OnFooterButton4Click()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(15, null);
            // Wizard is cast directly, so the page must be hosted in a WindowMainFlow or the cast
            // throws. Closing that window ends the whole wizard.
            WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
            mainFlow.Close();
            return true;
        }

        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected();
        }

        private void image1_Selected()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(14, null);
            // Starts the path returned for the default browser, then closes the wizard like the
            // Close button does.
            System.Diagnostics.Process.Start(Jalvonex.Utilities.BravafenMiscUtils.GetDefaultBrowserPath());
            
            
            WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
            mainFlow.Close();
        }

        public void setUIBaseOnQuestion(Question question)
        {
            switch (question)
            {
                case Question.ConnectSuccess:
                    imageInfo.Visibility = System.Windows.Visibility.Visible;
                    tbInfo.Visibility = System.Windows.Visibility.Visible;
                    break;
                case Question.ConnectSuccessButProblem:
                    // Hidden keeps the space the image and text take up in the layout. Collapsed,
                    // in the default branch, removes them from the layout entirely.
                    imageInfo.Visibility = System.Windows.Visibility.Hidden;
                    tbInfo.Visibility = System.Windows.Visibility.Hidden;

                    break;
                default:
                    imageInfo.Visibility = System.Windows.Visibility.Collapsed;
                    tbInfo.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        private void image1_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Space give keyboard users the same action as clicking the image.
            if (e.Key == Key.Enter || e.Key == Key.Space)
                image1_Selected();
        }

    }
}
