/*
 * Collects a WPS PIN for the SSID of the current profile and passes the user's choice to the
 * business layer by storing a UserSelection and signalling UserInputAREvent. The text box is bound
 * two-way to WPSPin under a 1-to-8-digit regex rule, and each text change either submits a
 * complete 8-digit PIN that passes the checksum or shows the matching message. A timer started on
 * every showing enables footer button 3 after six seconds and is torn down when the page leaves or
 * a PIN is submitted. SetUIState applies the business layer's verdict on a PIN or a push-button
 * success.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ConnectionProfile;
using WPFControls;
using ConnectionSetupBL;
using Jalvonex.Utilities;
using System.Text;
using System.Windows.Data;
using MetricsLogging;
using System.Text.RegularExpressions;
using System.Timers;


namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page24WPSPinConnecting.xaml
    /// </summary>
    public partial class Page24WPSPinConnecting : PELVOVANWizardPage
    {
        /// <summary>
        /// Caches the title text as first loaded, still holding its %s placeholder, so each showing
        /// substitutes the SSID into the template rather than into the previous result.
        /// </summary>
        private string _titleInXaml;

        public static readonly DependencyProperty WPSPinProperty =
            DependencyProperty.Register("WPSPin", typeof(string), typeof(Page24WPSPinConnecting));


        public string WPSPin
        {
            get { return (string)GetValue(WPSPinProperty); }
            set { SetValue(WPSPinProperty, value); }
        }

        /// <summary>
        /// Defaults to false; set true while a submitted PIN awaits a result and back to false
        /// whenever the entry view is restored.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
           DependencyProperty.Register("IsBusy", typeof(bool), typeof(Page24WPSPinConnecting), new UIPropertyMetadata(false));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public Page24WPSPinConnecting()
        {
            this.PageShowing += OnPageShowing;
            this.PageLeaving += OnPageLeaving;

        }

        public override bool OnFooterButton2Click()
        {
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.P24WPSPin_Abort);
            WindowMainFlow wizard = (WindowMainFlow)Wizard;

            FooterButton3IsEnabled = false;

            wizard.SetupBL.SetDisableChooseDifferentNetwork();

            // Clearing the box makes the next visit start from an empty PIN, and every part of the
            // message panel is hidden.
            textBoxWpsPin.Text = string.Empty;
            eMsgPanel.Visibility = Visibility.Hidden;
            routerErrorMsg.Visibility = Visibility.Hidden;
            errorMsg.Visibility = Visibility.Hidden;
            OnButtonClicked(UserSelection.GOTO_SSID);
            return true;
        }

        /// <summary>
        /// Go to P23WPSMethod
        /// </summary>
        /// <returns></returns>
        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.WPSButton2PINSelection_PushButton_Back);
            OnButtonClicked(UserSelection.GOTO_PUSH_BUTTON);
            return true;
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow wizard = (WindowMainFlow)Wizard;
            // Null only when Wizard itself is null; a Wizard of another type would already have
            // thrown at the cast above.
            if (wizard == null)
                throw new Exception("windowMainFlow is null!");
            // The selection is stored before the event is set so that whatever waits on
            // UserInputAREvent reads the new choice.
            wizard.SetupBL.TheUserSelection = us;
            wizard.SetupBL.UserInputAREvent.Set();
        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();

                FooterButton2Text = Localization.Properties.Resources.ButtonStartOver;
                FooterButton3Text = Localization.Properties.Resources.ButtonCannotFindPin;
                FooterButton4Text = Localization.Properties.Resources.ButtonNext;
                textConnectTo.Text = Localization.Properties.Resources.P23Title;
                textPin.Text = Localization.Properties.Resources.P24WPSPin;
                routerErrorMsg.Text = Localization.Properties.Resources.IncorrectWPSPin;
                lbP24WPSPin.Content = Localization.Properties.Resources.P24WPSPin;
                lbP24Waiting.Content = Localization.Properties.Resources.P24Waiting;

                Binding WPSPinBinding =
                    new Binding()
                    {
                        ElementName = "me",
                        Path = new PropertyPath("WPSPin"),
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        NotifyOnValidationError = true,
                        Mode = BindingMode.TwoWay
                    };

                // Accepts only 1 to 8 ASCII digits, so a letter or a ninth character puts a
                // validation error on the binding.
                RegexValidationRule rule = new RegexValidationRule();
                rule.Pattern = "^[0-9]{1,8}$";
                rule.ErrorInvalid = Localization.Properties.Resources.InvalidWPSPin;
                rule.ErrorIncorrect = Localization.Properties.Resources.IncorrectWPSPin;
               
                WPSPinBinding.ValidationRules.Add(rule);
                textBoxWpsPin.SetBinding(TextBox.TextProperty, WPSPinBinding);

                _bInit = true;
            }

            // Button 3 starts disabled on each showing and is enabled later by the timer or by a
            // text change that does not submit a PIN.
            FooterButton3IsEnabled = false;
            Keyboard.Focus(textBoxWpsPin);
            textBoxWpsPin.Visibility = Visibility.Visible;
            textPin.Text = lbP24WPSPin.Content.ToString();
            imageWait.Visibility = Visibility.Hidden;
            IsBusy = false;
            ConnectionSetupBL.ConnectionSetup csBL = ((WindowMainFlow)Wizard).SetupBL;

            if (_titleInXaml == null)
            {
                _titleInXaml = textConnectTo.Text;
            }

            StringBuilder sb = new StringBuilder(_titleInXaml);

            // Every occurrence of %s is replaced; for example, a template such as "Connect to %s"
            // with SSID Home gives "Connect to Home".
            sb.Replace("%s", csBL.CurrentProfile.SSID);
            textConnectTo.Text = sb.ToString();
            textBoxWpsPin.Focus();
            // A new timer is created on each showing; remove_TimerHandler detaches, stops and
            // disposes it when the page leaves or a PIN is submitted.
            this.timer = new System.Timers.Timer();
            this.timer.Interval = 6000;
            this.timer.Elapsed += this.timer_Elapsed;

            //Start timeout timer
            this.timer.Start();

            VECMetricsLogging.PhilatelistCall((int)WIFIConnection.P24WPSPin_View);
        }

        /// <summary>
        /// Runs on a thread-pool thread because no SynchronizingObject is set, hence the
        /// marshalling in EnableButtons; stopping keeps the auto-resetting timer from firing again.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Enable the buttons
            this.EnableButtons();
            this.timer.Stop();
            this.timer.Dispose();
        }

        private delegate void EnablePageButtonDelegate();
        private void EnableButtons()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                // Invoke blocks the timer thread until the button is enabled on the UI thread, so
                // Stop and Dispose follow the change.
                this.Dispatcher.Invoke(new EnablePageButtonDelegate(EnablePageButtons), null);
            }
            else
            {
                this.EnablePageButtons();
            }
        }
        private void EnablePageButtons()
        {
            WindowMainFlow pelvovanTrialStep = (WindowMainFlow)Wizard;
            // Changes the wizard's current page rather than this page, so whichever page is
            // current at that moment has its button 3 enabled.
            pelvovanTrialStep.CurrentPage.FooterButton3IsEnabled = true;
        }

        public void OnPageLeaving(object sender, RoutedEventArgs e)
        {
            eMsgPanel.Visibility = Visibility.Hidden;
            // Relies on OnPageShowing having created the timer; the handler is detached first so
            // later elapses no longer reach this page.
            remove_TimerHandler();
        }
        private void remove_TimerHandler()
        {
            this.timer.Elapsed -= this.timer_Elapsed;
            this.timer.Stop();
            this.timer.Dispose();
        }

        Boolean _bInit = false;

        System.Timers.Timer timer;

        public bool IsNumber(string pText)
        {
            // Matches an optional sign, digits and at most one decimal point: "-1.5" and
            // "12345670" match, while "12a" and an empty string do not.
            Regex regex = new Regex(@"^[-+]?[0-9]*\.?[0-9]+$");
            return regex.IsMatch(pText);
        }

        public bool ValidateChecksum(string pin)
        {
            // An 8-digit PIN is at most 99999999 and fits in an int; text that Convert.ToInt32
            // cannot parse throws FormatException.
            int myPin = System.Convert.ToInt32(pin);
            int accum = 0;

            // Digits are taken from most to least significant with weights 3,1,3,1,3,1,3,1, and
            // the PIN is valid when the weighted sum is a multiple of 10. Example: 12345670 gives
            // 3+2+9+4+15+6+21+0 = 60, valid; 12345671 gives 61, invalid.
            accum += (3 * ((myPin / (10000000)) % 10));

            accum += (1 * ((myPin / (1000000)) % 10));
            accum += (3 * ((myPin / (100000)) % 10));
            accum += (1 * ((myPin / (10000)) % 10));
            accum += (3 * ((myPin / (1000)) % 10));
            accum += (1 * ((myPin / (100)) % 10));
            accum += (3 * ((myPin / (10)) % 10));
            accum += (1 * ((myPin / (1)) % 10));

            return (0 == (accum % 10));
        }

        private void textBoxWpsPin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The && operators short-circuit left to right, so Length, IsNumber and
            // ValidateChecksum are evaluated only while every earlier check holds.
            if(!Validation.GetHasError(textBoxWpsPin) && WPSPin.Length == 8 && IsNumber(textBoxWpsPin.Text) && ValidateChecksum(textBoxWpsPin.Text))
            {
                    // A valid PIN cancels the timer, locks footer buttons 2 and 3 and writes the
                    // PIN into the profile before signalling GOTO_PIN_CONNECT, so the business
                    // layer finds the PIN when it wakes.
                    remove_TimerHandler();
                    FooterButton2IsEnabled = false;
                    FooterButton3IsEnabled = false;
                    eMsgPanel.Visibility = Visibility.Hidden;

                    WindowMainFlow wizard = (WindowMainFlow)Wizard;
                    wizard.SetupBL.CurrentProfile.PIN = textBoxWpsPin.Text;
                
                    OnButtonClicked(UserSelection.GOTO_PIN_CONNECT);         
                
                    // Swaps the input for the waiting label and image until SetUIState restores
                    // the entry view.
                    textBoxWpsPin.Visibility = Visibility.Hidden;
                    textPin.Text = lbP24Waiting.Content.ToString();
                    imageWait.Visibility = Visibility.Visible;
                    IsBusy = true;
            }

            else
            {
                // Any text that does not submit a PIN re-enables both footer buttons, even before
                // the timer has elapsed.
                FooterButton2IsEnabled = true;
                FooterButton3IsEnabled = true;
                if (string.IsNullOrEmpty(WPSPin))
                {
                    eMsgPanel.Visibility = Visibility.Hidden;
                }
                else if (!IsNumber(textBoxWpsPin.Text) && WPSPin.Length != 0)
                {
                    errorIcon.Visibility = Visibility.Visible;
                    eMsgPanel.Visibility = Visibility.Visible;
                    routerErrorMsg.Visibility = Visibility.Hidden;
                    errorMsg.Visibility = Visibility.Visible;
                    errorMsg.Text = Localization.Properties.Resources.InvalidWPSPin;
                }
                else if(WPSPin.Length != 0 && WPSPin.Length == 8 && !Validation.GetHasError(textBoxWpsPin) && !ValidateChecksum(textBoxWpsPin.Text))
                {
                    eMsgPanel.Visibility = Visibility.Visible;
                    routerErrorMsg.Visibility = Visibility.Hidden;
                    errorMsg.Visibility = Visibility.Visible;
                    errorIcon.Visibility = Visibility.Visible;
                    errorMsg.Text = Localization.Properties.Resources.IncorrectWPSPin;
                }
                else
                {
                    // Reached for shorter numeric entries still being typed, among other cases,
                    // and keeps the panel hidden.
                    eMsgPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        public void SetUIState(Question question)
        {
            switch (question)
            {
                // Restores the entry view after a rejected PIN and shows routerErrorMsg rather
                // than the local-check errorMsg, with both footer buttons usable again.
                case Question.ERROR_INCORRECT_PIN:
                    FooterButton2IsEnabled = true;
                    FooterButton3IsEnabled = true;
                    textBoxWpsPin.Visibility = Visibility.Visible;
                    textPin.Text = lbP24WPSPin.Content.ToString();
                    Keyboard.Focus(textBoxWpsPin);
                    imageWait.Visibility = Visibility.Hidden;
                    IsBusy = false;
                    errorIcon.Visibility = Visibility.Visible;
                    eMsgPanel.Visibility = Visibility.Visible;
                    routerErrorMsg.Visibility = Visibility.Visible;
                    errorMsg.Visibility = Visibility.Hidden;
                    break;
                case Question.PBC_SUCCEED:
                    // Clears the typed PIN and hides every part of the message panel.
                    textBoxWpsPin.Text = string.Empty;
                    FooterButton3IsEnabled = false;
                    eMsgPanel.Visibility = Visibility.Hidden;
                    routerErrorMsg.Visibility = Visibility.Hidden;
                    errorMsg.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }
    }
}
