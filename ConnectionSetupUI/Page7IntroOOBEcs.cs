/*
 * Page with Close and Begin footer buttons. The XAML loads and the localized texts are set on the
 * first showing, and each showing logs a metric. Close signals ButtonCloseWindow. Begin logs a
 * metric and then signals ButtonNext. Both store the choice on the setup logic and then set its
 * user-input event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectionSetupBL;
using Localization;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page7IntroOOBE.xaml
    /// </summary>
    public partial class Page7IntroOOBE : WPFControls.PELVOVANWizardPage
    {
        private bool _bInit = false;

        public Page7IntroOOBE()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                _bInit = true;

                FooterButton3Text = Localization.Properties.Resources.ButtonClose;
                FooterButton4Text = Localization.Properties.Resources.ButtonBegin;
                textBlock1.Text = Localization.Properties.Resources.P7IntroOOBETitle;
                textBlock2.Text = Localization.Properties.Resources.P7SubTitle;
            }

            // Logged on each showing, outside the one-time initialization.
            MetricsLogging.VECMetricsLogging.PhilatelistCall(52, null);
        }

        public override bool OnFooterButton3Click()
        {
            OnButtonClicked(UserSelection.ButtonCloseWindow);
            return true;
        }

        public override bool OnFooterButton4Click()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(53, null);
            OnButtonClicked(UserSelection.ButtonNext);
            return true;
        }

        private void OnButtonClicked(UserSelection us)
        {
            // Direct cast: if Wizard is not a WindowMainFlow, this throws before any selection is
            // stored.
            WindowMainFlow mainFlow = (WindowMainFlow)this.Wizard;
            mainFlow.SetupBL.TheUserSelection = us;
            mainFlow.SetupBL.UserInputAREvent.Set();
        }
    }
}
