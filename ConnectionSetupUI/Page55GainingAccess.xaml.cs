/*
 * Shows progress while the wizard gains access to the router: a column of localized status lines
 * of which SetAccessStatus leaves one visible at a time. AccessRouter copies the stored router
 * username and password from the shared Router.myRouterInfo into the main window's myIE control,
 * passes that control's window handle to Router.RetrieveRouterInfo, and reports the outcome to the
 * setup logic as a UserSelection followed by a signal on UserInputAREvent. Unlike the lazily
 * loaded pages, this one builds its components in the constructor and starts with IsBusy set to
 * true.
 */
#region Directives
using System;
using System.Windows;
using System.Windows.Controls;
using WPFControls;
using ConnectionSetupBL;
using Tracer;
using Localization;

#endregion Directives

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page55GainingAccess.xaml
    /// </summary>
    public partial class Page55GainingAccess : WPFControls.PELVOVANWizardPage
    {
        #region Properties

        /// <summary>
        /// Registers IsBusy as a dependency property owned by this page with a default of false, so
        /// XAML can bind to it.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(
                "IsBusy",
                typeof(Boolean), 
                
                typeof(Page55GainingAccess), 
                new UIPropertyMetadata(false));
        public Boolean IsBusy
        {
            get { return (Boolean)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }        
        #endregion

        public Router router = new Router();

        /// <summary>
        /// Components are built here rather than on first showing, so the status text blocks exist
        /// as soon as the page is constructed.
        /// </summary>
        public Page55GainingAccess()
        {
            InitializeComponent();

            FooterButton4Text = Localization.Properties.Resources.ButtonStartOver;
            tbConnecting.Text = Localization.Properties.Resources.P55GainingAccess;
            textblockStatusWaiting.Text = Localization.Properties.Resources.P55StatusWaitConnection;
            textblockStatusCheckPwd.Text = Localization.Properties.Resources.P55StatusCheckingDefaultPwd;
            textblockStatusAccessingRouter.Text = Localization.Properties.Resources.P55AccessingRouter;
            textblockStatusConnectingRouter.Text = Localization.Properties.Resources.P55StatusConnectingRouter;
            textblockStatusCheckingInternet.Text = Localization.Properties.Resources.P55StatusCheckingInternetConnection;
            textblockStatusConfiguringCompleted.Text = Localization.Properties.Resources.P55StatusConfiguringCompleted;

            IsBusy = true;                        
        }

        public void AccessRouter()
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            if (windowMainFlow == null)
            {
                throw new System.Exception("windowMainFlow is null!");
            }

            windowMainFlow.myIE.username.Text = Router.myRouterInfo.RouterUsername;
            windowMainFlow.myIE.password.Text = Router.myRouterInfo.RouterPassword;            
            // The main window's myIE is cast to a Windows Forms control to obtain its native
            // window handle for the call.
            UInt32 result = router.RetrieveRouterInfo(((System.Windows.Forms.Control)windowMainFlow.myIE).Handle);
            // A result of 0 maps to ACTION_CANCEL_OPERATION and any other value to
            // ACTION_PASSWORD_UNKNOW; in both cases the selection is stored before the event is
            // set.
            if ( result == 0)
            {
                windowMainFlow.SetupBL.TheUserSelection = UserSelection.ACTION_CANCEL_OPERATION;
                windowMainFlow.SetupBL.UserInputAREvent.Set();
                return;
            }
            windowMainFlow.SetupBL.TheUserSelection = UserSelection.ACTION_PASSWORD_UNKNOW;
            windowMainFlow.SetupBL.UserInputAREvent.Set();                
        }

        public void SetAccessStatus(ConnectionSetupBL.Message message)
        {
            // Every status line is collapsed first so that exactly one is visible after the
            // switch, whatever the previous message was.
            textblockStatusWaiting.Visibility = Visibility.Collapsed;
            textblockStatusRouterInfo.Visibility = Visibility.Collapsed;
            textblockStatusCheckPwd.Visibility = Visibility.Collapsed;
            textblockStatusAccessingRouter.Visibility = Visibility.Collapsed;
            textblockStatusConnectingRouter.Visibility = Visibility.Collapsed;
            textblockStatusCheckingInternet.Visibility = Visibility.Collapsed;
            textblockStatusConfiguringCompleted.Visibility = Visibility.Collapsed;
            switch (message)
            {
                case ConnectionSetupBL.Message.GA_ROUTER_INFO:
                    textblockStatusRouterInfo.Visibility = Visibility.Visible;
                    // Puts the manufacturer in parentheses with no space, e.g. RouterName R1 and
                    // RouterManName M give R1(M).
                    textblockStatusRouterInfo.Text = Router.myRouterInfo.RouterName + "(" + Router.myRouterInfo.RouterManName + ")";
                    break;
                case ConnectionSetupBL.Message.GA_PASSWORD_CHECKING:
                    textblockStatusCheckPwd.Visibility = Visibility.Visible;
                    break;
                case ConnectionSetupBL.Message.GA_ACCESSING_ROUTER:
                    textblockStatusAccessingRouter.Visibility = Visibility.Visible;
                    break;
                case ConnectionSetupBL.Message.GA_CONNECTING_ROUTER_INTERNET:
                    textblockStatusConnectingRouter.Visibility = Visibility.Visible;
                    break;
                case ConnectionSetupBL.Message.GA_CONNECTION_SUCCEED:
                    textblockStatusConfiguringCompleted.Visibility = Visibility.Visible;
                    break;
                case ConnectionSetupBL.Message.GA_CHECKING_INTERNET_CONNECTION:
                    textblockStatusCheckingInternet.Visibility = Visibility.Visible;
                    break;
                // Any message not matched above shows the waiting line.
                default:
                    textblockStatusWaiting.Visibility = Visibility.Visible;
                    break;
            }
        }
    } // end of class Page55GainingAccess
} // end of namespace
