/*
 * Wizard page where the user enters the router's address, username and password. The fields are
 * filled from the shared static Router.myRouterInfo object on every showing, and each edit is
 * written straight back to it, so values persist across showings and the business logic reads them
 * without an explicit save. The footer buttons store a user selection on the setup business logic
 * and set its user-input event. setUIBaseOnQuestion switches between the normal subtitle and a red
 * subtitle with an exclamation image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
namespace ConnectionSetupUI
{
	public partial class Page53EnterRouterInfo : WPFControls.PELVOVANWizardPage

	{
		/// <summary>
		/// Makes InitializeComponent and localization run only on the first showing.
		/// </summary>
		bool _bInit = false;
		public Page53EnterRouterInfo()
		{
			this.PageShowing += new RoutedEventHandler(this.OnPageShowing);
		}
					
		public void OnPageShowing(Object sender, RoutedEventArgs e)
		{
			if (!_bInit)
			{
				this.InitializeComponent();
				this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
				this.FooterButton4Text = Localization.Properties.Resources.ButtonNext;
                tbConnectTitle.Text = Localization.Properties.Resources.P53AccessRouterHeader;
                tbConnectSubTitle.Text = Localization.Properties.Resources.P53AccessRouterSubheader;
                // The red subtitle receives the same resource text as the normal one; only one of
                // them is made visible.
                tbConnectSubTitleRed.Text = Localization.Properties.Resources.P53AccessRouterSubheader;
                lbIP.Text = Localization.Properties.Resources.P53RouterIP;
                lbusername.Text = Localization.Properties.Resources.P53RouterUsername;
                lbpassword.Text = Localization.Properties.Resources.P53RouterPassword;
				_bInit = true;
			}
            // Runs on every showing, so the fields always show the current shared router info.
            loadDefaultRouterInfo();

		}

        private void loadDefaultRouterInfo()
        {
            // Assigning the fields fires the change handlers below, which write the same values
            // back to the shared object.
            this.textIP.Text = ConnectionSetupBL.Router.myRouterInfo.RouterURL;
            this.textUserName.Text = ConnectionSetupBL.Router.myRouterInfo.RouterUsername;
            this.textPassword.Password = ConnectionSetupBL.Router.myRouterInfo.RouterPassword;

        }

        private void textPassword_PasswordChanged(Object sender, RoutedEventArgs e)
        {
            // Each keystroke in the password box updates the shared password immediately.
            ConnectionSetupBL.Router.myRouterInfo.RouterPassword = this.textPassword.Password;
        }

        private void textUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConnectionSetupBL.Router.myRouterInfo.RouterUsername = this.textUserName.Text;
        }

        private void textIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConnectionSetupBL.Router.myRouterInfo.RouterURL = this.textIP.Text;
        }

        public override bool OnFooterButton3Click()
		{
			// Start over hands US_STARTOVER to the business logic.
			OnButtonClicked(ConnectionSetupBL.UserSelection.US_STARTOVER);
			return true;
		}

		public override bool OnFooterButton4Click()
		{
			// Next hands US_None to the business logic.
			OnButtonClicked(ConnectionSetupBL.UserSelection.US_None);
			return true;
		}

		void OnButtonClicked(ConnectionSetupBL.UserSelection us)
		{
			WindowMainFlow window = (WindowMainFlow)this.Wizard;
			// Raised when the page's Wizard is null, before any business-logic state is touched.
			if (window == null) throw new Exception("windowMainFlow is null!");
			window.SetupBL.TheUserSelection = us;
			// The selection is stored before the event is set so a waiter on UserInputAREvent
			// reads the new value.
			window.SetupBL.UserInputAREvent.Set();
		}


        public void setUIBaseOnQuestion(ConnectionSetupBL.Question question)
        {
            // All three elements are hidden first; the switch then shows the red subtitle with the
            // exclamation for PQ_P13 and the normal subtitle for any other question.
            this.tbConnectSubTitleRed.Visibility = Visibility.Hidden;
            this.tbConnectSubTitle.Visibility = Visibility.Hidden;
            this.imageExclamation.Visibility = Visibility.Hidden;
            switch (question)
            {                
                case ConnectionSetupBL.Question.PQ_P13:
                    this.tbConnectSubTitle.Visibility = Visibility.Hidden;
                    this.tbConnectSubTitleRed.Visibility = Visibility.Visible;
                    this.imageExclamation.Visibility = Visibility.Visible;                    
                    break;

                default:
                    this.tbConnectSubTitle.Visibility = Visibility.Visible;
                    this.tbConnectSubTitleRed.Visibility = Visibility.Hidden;
                    this.imageExclamation.Visibility = Visibility.Hidden;                    
                    break;
            }
        }     
    }
}
