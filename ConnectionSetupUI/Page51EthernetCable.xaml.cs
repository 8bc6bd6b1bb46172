/*
 * A wizard page asking the user to connect an Ethernet cable. Next makes sure one IEForm exists in
 * windowMainFlow.myIE, creating and showing it only if none is there, and then signals NEXT to
 * SetupBL. Start over signals BACK. The flow calls setUIColor and resetUIColor to switch between
 * the normal subtitle and a red one with an exclamation image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using WPFControls;
using ConnectionSetupBL;
using Localization;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page51EthernetCable.xaml
    /// </summary>
    public partial class Page51EthernetCable : PELVOVANWizardPage
    {
        /// <summary>
        /// Keeps InitializeComponent and the text setup to the first display.
        /// </summary>
        bool _bInit;

        public Page51EthernetCable()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonNext;
                this.tbConnectTitle.Text = Localization.Properties.Resources.P11Connect;
                this.tbConnectSubTitle.Text = Localization.Properties.Resources.P51Cable;
                // Both subtitles get the same text; only their visibility tells the normal state
                // from the error state.
                this.tbConnectSubTitleRed.Text = Localization.Properties.Resources.P51Cable;
                
                _bInit = true;
            }
            VECMetricsLogging.PhilatelistCall(33, null);
        }

        public override bool OnFooterButton3Click()
        {
            this.OnButtonClicked(UserSelection.BACK);
            return true;//go to next page
        }

        public override bool OnFooterButton4Click()
        {
            //start IE here.
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            // The cast before this throws for a wrong type, so this check only catches a null
            // Wizard.
            if (windowMainFlow == null)
            {
                throw new Exception("windowMainFlow is null!");
            }

            // The existing form is reused, so pressing Next repeatedly opens at most one form.
            if (windowMainFlow.myIE == null)
            {
                // The wait cursor shows while the form is built and shown, and the previous cursor
                // is put back afterwards.
                System.Windows.Input.Cursor oldCursor = Cursor;
                Cursor = Cursors.Wait;

                windowMainFlow.myIE = new IEForm();
                windowMainFlow.myIE.Show();
                
                Cursor = oldCursor;
            }

            this.OnButtonClicked(UserSelection.NEXT);
            return true;    //go to next page
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            if (windowMainFlow == null)
            {
                throw new Exception("windowMainFlow is null!");
            }

            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }

        public void setUIColor()
        {
            // Collapsed takes the normal subtitle out of the layout, so the red subtitle fills its
            // place.
            imageExclamation.Visibility = System.Windows.Visibility.Visible;
            tbConnectSubTitle.Visibility = System.Windows.Visibility.Collapsed;
            tbConnectSubTitleRed.Visibility = System.Windows.Visibility.Visible;
        }

        public void resetUIColor()
        {
            // This reverses setUIColor.
            imageExclamation.Visibility = System.Windows.Visibility.Collapsed;
            tbConnectSubTitle.Visibility = System.Windows.Visibility.Visible;
            tbConnectSubTitleRed.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
