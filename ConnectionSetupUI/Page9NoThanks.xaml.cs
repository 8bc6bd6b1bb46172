/*
 * Shows a closing page whose only footer action sends ACTION_SELECT_NONE to the setup logic, first
 * closing the main window when SetupBL reports that page 8 was not shown.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using WPFControls;
using ConnectionSetupBL;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page9NoThanks.xaml
    /// </summary>
    public partial class Page9NoThanks : WPFControls.PELVOVANWizardPage
    {
        Boolean bInit = false;

        public Page9NoThanks()
        {
            PageShowing += OnPageShowing;
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!bInit)
            {
                InitializeComponent();
                bInit = true;

                WindowMainFlow wmf = (WindowMainFlow)Wizard;

                // The label is chosen once, on the first showing: Next when page 8 was shown,
                // Close otherwise.
                if (wmf.SetupBL.IsPage8Shown)
                {
                    FooterButton4Text = Localization.Properties.Resources.ButtonNext;
                }
                else
                {
                    FooterButton4Text = Localization.Properties.Resources.ButtonClose;
                }

            }
        } // end OnPageShowing

        public override bool OnFooterButton4Click()
        {
            WindowMainFlow wmf = (WindowMainFlow)Wizard;
            // IsPage8Shown is read again on each click, so the action follows its current value
            // even though the label was fixed earlier; the selection is signalled after Close in
            // both cases.
            if (!wmf.SetupBL.IsPage8Shown)
            {
                wmf.Close();
            }
            OnButtonClicked(UserSelection.ACTION_SELECT_NONE);
            return true;
        }
        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow wmf = (WindowMainFlow)Wizard;

            wmf.SetupBL.TheUserSelection = us;
            wmf.SetupBL.UserInputAREvent.Set();

        } // end OnButtonClicked

    }
}
