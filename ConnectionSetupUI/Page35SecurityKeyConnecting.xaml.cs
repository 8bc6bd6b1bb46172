/*
 * A wizard page where the user enters the security key for the network chosen earlier. The key is
 * typed into textBox1, or into passwordBox1 when checkBox1 is checked, and the checkbox handlers
 * copy the text across so switching keeps what was typed. Continue (footer button 4, or Enter in
 * either box) writes the key to the profile returned by
 * AvailableNetworkListManager.GetSelectedProfile and then signals NEXT. Start over clears the
 * inputs and signals BACK. The flow calls SetUIState with a Question value to show a key error or
 * to reset the inputs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WPFControls;
using ConnectionSetupBL;
using ConnectionProfile;
using Localization;
using MetricsLogging;
using System.Resources;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page35SecurityKeyConnecting.xaml
    /// </summary>
    public partial class Page35SecurityKeyConnecting : PELVOVANWizardPage
    {
        string _titleInXaml;
        /// <summary>
        /// Guards the one-time setup in OnPageShowing, so inputs cleared here are not cleared again
        /// by later displays.
        /// </summary>
        bool _bInit;

        public Page35SecurityKeyConnecting()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public override bool OnFooterButton2Click()
        {
            VECMetricsLogging.PhilatelistCall(411, null);
            
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            windowMainFlow.SetupBL.SetDisableChooseDifferentNetwork();
            // The inputs are cleared here because OnPageShowing does not clear them again after
            // its first run.
            this.passwordBox1.Password = "";
            this.checkBox1.IsChecked = false;
            OnButtonClicked(UserSelection.BACK);
            return true;    //go to next page
        }

        public override bool OnFooterButton4Click()
        {
            VECMetricsLogging.PhilatelistCall(40, null);
            
            AvailableNetworkListManager anm = AvailableNetworkListManager.GetInstance();
            NetworkProfile np = anm.GetSelectedProfile();
            // IsChecked is a nullable bool. Only true reads the password box; false or null reads
            // the plain text box, matching whichever editor is visible.
            if (checkBox1.IsChecked == true)
                np.SecurityKey = this.passwordBox1.Password;
            else
                np.SecurityKey = this.textBox1.Text;
            // NEXT is signalled only after SecurityKey is set, so the flow finds the key already
            // on the profile.
            OnButtonClicked(UserSelection.NEXT);
            return true;    //go to next page
        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                this.FooterButton2Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonContinue;
                this.label1.Content = Localization.Properties.Resources.P35SubTitle;
                this.textBlock2.Text = Localization.Properties.Resources.P35HideCharacters;
                this.textBox1.Text = "";                                             
                this.passwordBox1.Password = ""; 
                this.checkBox1.IsChecked = false;                
                
                // These steps put the localized title in front of the inline content that
                // textBlock1 gets from XAML. The one-slot array needs textBlock1 to hold at most
                // one inline; with more, CopyTo throws.
                String oldTitle = Localization.Properties.Resources.P35Title;
                Inline[] oldPara = new Inline[1];
                textBlock1.Inlines.CopyTo(oldPara, 0);
                textBlock1.Inlines.Clear();
                textBlock1.Inlines.Add(oldTitle);
                textBlock1.Inlines.AddRange(oldPara);
                
                // The checkbox starts unchecked, so the plain text box is the active editor.
                this.textBox1.Focus();
                            
                _bInit = true;
            }
            // Logged on every display, not only the first.
            VECMetricsLogging.PhilatelistCall(42, null);
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }

        public void SetUIState(Question question)
        {
            switch (question)
            {
                // A rejected key shows the message and icon and moves keyboard focus to the
                // message.
                case Question.UINextStepQueryPersonalKeyError:
                    {
                        keyErrorMsg.Visibility = System.Windows.Visibility.Visible;
                        keyErrorMsg.Text = Localization.Properties.Resources.P35KeyErrorMsg;
                        Keyboard.Focus(keyErrorMsg);
                        errorIcon.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                // Resets to the starting state: no error, both editors empty, and plain-text mode.
                case Question.UINextStepOnLoseMyNetwork:
                    {
                        keyErrorMsg.Visibility = System.Windows.Visibility.Collapsed;
                        errorIcon.Visibility = System.Windows.Visibility.Collapsed;                        
                        this.textBox1.Text = "";
                        passwordBox1.Password = string.Empty;
                        checkBox1.IsChecked = false;
                        
                        Keyboard.Focus(textBox1);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }


        #region checkBox

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // The typed key is copied so it survives the switch to hidden input. Focus stays on
            // the checkbox so the keyboard can toggle it again.
            passwordBox1.Password = textBox1.Text;
            textBox1.Visibility = System.Windows.Visibility.Hidden;
            passwordBox1.Visibility = System.Windows.Visibility.Visible;
            Keyboard.Focus(checkBox1);
        }

        private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
        {
            // This mirrors checkBox1_Checked and copies the key back into the visible text box.
            textBox1.Text = passwordBox1.Password;
            passwordBox1.Visibility = System.Windows.Visibility.Hidden;
            textBox1.Visibility = System.Windows.Visibility.Visible;
            Keyboard.Focus(checkBox1);
        }
        #endregion


        #region Handle Key Down
        private void PassBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter works like the Continue button; the return value is not used.
                this.OnFooterButton4Click();
            }
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.OnFooterButton4Click();
            }
        }
        #endregion

        private void PELVOVANWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
        }


    }
}
