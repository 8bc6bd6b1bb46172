/*
 * The final page after connecting to an unsecured network, with a warning about it. Choose network
 * asks SetupBL to create a connection from the choosenetwork entry point and then disconnect the
 * current one. Close shuts the main window. Clicking image1, or pressing Return or Space on it,
 * opens the default browser and closes the window. The text is set only on first display, while
 * the metric call runs on every display.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFControls;
using ConnectionSetupBL;
using Localization;
using Jalvonex.Utilities;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page37UnsecuredConnection.xaml
    /// </summary>
    public partial class Page37UnsecuredConnection : PELVOVANWizardPage
    {
        /// <summary>
        /// Keeps InitializeComponent and the text setup to the first PageShowing.
        /// </summary>
        bool _bInit;

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                this.FooterButton3Text = Localization.Properties.Resources.ButtonChooseNetwork;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
                this.title.Text = Localization.Properties.Resources.Congratulations;
                this.tbkStartBrowsingWeb.Text = Localization.Properties.Resources.StartBrowsingWeb;
                this.tbWarning.Text = Localization.Properties.Resources.WarningUnsecured;

                _bInit = true;
            }
            VECMetricsLogging.PhilatelistCall(13, "Unsecured");
        }

        public Page37UnsecuredConnection()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall(12, null);

            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;

            // Unlike the other footer handlers, this one sets no UserSelection; the flow is driven
            // through CreateConnection and then DisconnectCurrent.
            windowMainFlow.SetupBL.CreateConnection(EntryPoint.choosenetwork);
            windowMainFlow.SetupBL.DisconnectCurrent();
            return true;    //go to next page
        }


        public override bool OnFooterButton4Click()
        {
            VECMetricsLogging.PhilatelistCall(15, null);

            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;

            windowMainFlow.Close();
            return true;    //go to next page
        }

#region image1
        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected();
        }

        private void image1_Selected()
        {
            VECMetricsLogging.PhilatelistCall(14, null);

            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            // The browser path comes from BravafenMiscUtils. The process is started without
            // waiting, and the window then closes.
            Process.Start(BravafenMiscUtils.GetDefaultBrowserPath());
            windowMainFlow.Close();
        }

        private void image1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                image1_Selected();
            }
        }
#endregion
    }
}
