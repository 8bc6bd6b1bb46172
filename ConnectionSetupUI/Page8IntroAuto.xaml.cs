/*
 * An introductory wizard page whose Yes and No answers depend on checkBox1. Yes sends WPS when the
 * box is checked and NEXT otherwise. No sends GUI when the box is checked; otherwise it closes the
 * main window without sending any selection. Each selection is written to SetupBL.TheUserSelection
 * before UserInputAREvent is set.
 */
using System.Windows;
using System.Windows.Controls;
using WPFControls;
using ConnectionSetupBL;
using Localization;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page8IntroAuto.xaml
    /// </summary>
    public partial class Page8IntroAuto : PELVOVANWizardPage
    {
        bool _bInit;

        public Page8IntroAuto()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                _bInit = true;
                this.FooterButton3Text = Localization.Properties.Resources.ButtonYes;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonNo;
            }
        }

        public override bool OnFooterButton3Click()
        {
            // IsChecked is a nullable bool, so only an explicit true counts as checked.
            if (checkBox1.IsChecked == true)
            {
                OnButtonClicked(UserSelection.WPS);
            }
            else
            {
                OnButtonClicked(UserSelection.NEXT);
            }
            return true;    //go to next page
        }

        public override bool OnFooterButton4Click()
        {
            // if check box is not checked, just quit
            if (checkBox1.IsChecked == true)
            {
                OnButtonClicked(UserSelection.GUI);
            }
            else
            {
                // No UserSelection is sent to SetupBL on this path; the window simply closes.
                WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
                windowMainFlow.Close();
            }
            return true;    //go to next page
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }
    }
}
