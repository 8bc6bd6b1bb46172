/*
 * Offers three security choices as images: set as secure network, connect without security, or
 * upgrade security. Each image responds to a mouse click or to Enter or Space. Every choice, like
 * the Start Over footer button, goes through OnButtonClicked. That method stores the matching
 * UserSelection on the setup logic and then sets its user-input event. The XAML is loaded lazily,
 * on the first showing only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectionSetupBL;
using ConnectionProfile;
using System.Net.NetworkInformation;
using MetricsLogging;
using Jalvonex.Utilities;
namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page25SecurityOptions.xaml
    /// </summary>
    public partial class Page25SecurityOptions : WPFControls.PELVOVANWizardPage
    {
        private bool _bInit = false;
        public Page25SecurityOptions()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();

                FooterButton4Text = Localization.Properties.Resources.ButtonStartOver;

                button1.Text = "";
                button2.Text = "";
                button3.Text = "";
                _bInit = true;
            }
        }

        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected();
        }

        private void image1_Selected()
        {
           OnButtonClicked(UserSelection.ButtonSetAsSecureNetwork);
        }

        private void image2_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image2_Selected();
        }

        private void image2_Selected()
        {
            OnButtonClicked(UserSelection.ButtonConnectNoSecurity);
        }

        private void image3_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image3_Selected();
        }

        private void image3_Selected()
        {
            OnButtonClicked(UserSelection.ButtonUpgradeSecurity);
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow mainFlow = (this.Wizard) as WindowMainFlow;
            // The page uses an as-cast here. If it is not hosted in a WindowMainFlow, it throws
            // before recording any selection.
            if (mainFlow == null)
            {
                throw new Exception("_WindowMainFlow is null!");
            }

            // The selection is stored before the event is set, so the waiting side reads the new
            // choice.
            mainFlow.SetupBL.TheUserSelection = us;
            mainFlow.SetupBL.UserInputAREvent.Set();
        }

        private void image1_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Space match a mouse click on the same image. The same rule applies to the
            // handlers for the other two images.
            if (e.Key == Key.Enter || e.Key == Key.Space)
                image1_Selected();
        }

        private void image2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
                image2_Selected();
        }

        private void image3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
                image3_Selected();
        }

        public override bool OnFooterButton4Click()
        {
            // Logs the page's Name before signalling Start Over.
            VECMetricsLogging.PhilatelistCall(9, Name);
            OnButtonClicked(ConnectionSetupBL.UserSelection.ButtonStartOver);
            return true;
        }
    }
}
