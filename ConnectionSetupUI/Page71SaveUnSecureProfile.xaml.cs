/*
 * Shows a page offering to save the connected profile, with Don't Save and Save footer buttons. On
 * each showing the title is rebuilt from a cached localized template by replacing "%s" with the
 * connected profile's SSID, and a metrics key is logged. Each button logs its own key, then stores
 * its UserSelection on SetupBL and signals UserInputAREvent.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectionSetupBL;
using MetricsLogging;
using WPFControls;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page71SaveUnSecureProfile.xaml
    /// </summary>
    public partial class Page71SaveUnSecureProfile : PELVOVANWizardPage
    {
        #region Member Variables

        /// <summary>
        /// Holds the title text with its %s marker, captured once, because each showing overwrites
        /// the text block with the substituted version.
        /// </summary>
        private string _titleInXaml;

        private Boolean bInit = false;

        #endregion

        #region Constructors

        public Page71SaveUnSecureProfile()
        {
            PageShowing += OnPageShowing;
        }

        #endregion

        #region Methods
        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!bInit)
            {
                InitializeComponent();
                bInit = true;

                this.FooterButton3Text = Localization.Properties.Resources.ButtonDontSave;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonSave;

                tbkSaveUnsecuredProfile.Text = Localization.Properties.Resources.P71Title;

                textBlock1.Text = Localization.Properties.Resources.P71SubTitle;
                textBlock2.Text = Localization.Properties.Resources.P71Warning;

                Keyboard.Focus(textBlock2);
            }

            // Focus is moved to the warning text on every showing, not only the first.
            Keyboard.Focus(textBlock2);
            textBlock2.Focus();

            // popular title text with ssid
            ConnectionSetup setupBL = ((WindowMainFlow)Wizard).SetupBL;

            // lazy initialize so we have full language support
            if (_titleInXaml == null)
            {
                // Captured after the bInit block has set the localized title, so the template is
                // the localized string; without the cache a second showing would find no %s left
                // to replace.
                _titleInXaml = tbkSaveUnsecuredProfile.Text;
            }

            StringBuilder text = new StringBuilder(_titleInXaml);

            String ssid = null;

            if (ssid == null)
            {
                ssid = setupBL.ConnectedProfile.SSID;
            }

            // For example, a template "Save %s?" with SSID Home becomes "Save Home?".
            text.Replace("%s", ssid);
            tbkSaveUnsecuredProfile.Text = text.ToString();

            // close out the instrumentation
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_SAVEUNSECUREPROFILE, null);
        } // end OnPageShowing

        #endregion Methods

        #region Event Handlers

        public override bool OnFooterButton3Click()
        {
            // The metric is logged before the selection is handed on.
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_SAVEUNSECUREPROFILE_NO, null);
            OnButtonClicked(UserSelection.ACTION_CANCEL_DONT_SAVE_PROFILE);
            return true;
        } // end OnFooterButton3Click

        public override bool OnFooterButton4Click()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_SAVEUNSECUREPROFILE_YES, null);
            OnButtonClicked(UserSelection.ACTION_SAVE_UNSECURE_PROFILE);
            return true;
        } // end OnFooterButton4Click

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            if (windowMainFlow == null)
            {
                throw new System.Exception("windowMainFlow is null!");
            }

            // The selection is stored before signalling so that anything waiting on
            // UserInputAREvent sees it.
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();

        } // end OnButtonClicked 

        #endregion Event Handlers
    } // end of class
} // end of namespace
