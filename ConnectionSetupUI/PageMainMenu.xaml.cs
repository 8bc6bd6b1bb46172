/*
 * Runs the wizard's main menu, where three image tiles act as buttons. One starts connection
 * creation through SetupBL, one opens the saved-profile list if any profiles exist, and one closes
 * the wizard and launches a program found through ConnectionSetup.GetVMBSInstallPath. Each tile
 * reacts both to a left mouse release and to Return or Space, and both routes call the same
 * selection method. Text is filled on the first showing only, while a metrics key is logged on
 * every showing and on each action.
 */
using ConnectionSetupBL;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFControls;
using System.Diagnostics;
using Localization;
using ConnectionProfile;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for PageMainMenu.xaml
    /// </summary>
    public partial class PageMainMenu : PELVOVANWizardPage
    {
        /// <summary>
        /// Null when GetVMBSInstallPath returns null, in which case the third tile and its labels
        /// are hidden.
        /// </summary>
        private String _vmbsInstallPath;

        Boolean bInit = false;
        
        public PageMainMenu()
        {
            PageShowing += OnPageShowing;
        }
        
        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!bInit)
            {
                // Loaded here rather than in the constructor; bInit limits it to the first
                // showing.
                InitializeComponent();
                bInit = true;

                FooterButton4Text = Localization.Properties.Resources.ButtonClose;

                mainMenuPageHeader.Text = Localization.Properties.Resources.MainMenuTitle;
                mainMenuPageSubheader.Text = Localization.Properties.Resources.MainMenuSubTitle;

                button1.Text = Localization.Properties.Resources.MainMenuBtn1Label;
                label1.Text = Localization.Properties.Resources.MainMenuBtn1Description;

                tbkMainMenuBtn2Label.Text = Localization.Properties.Resources.MainMenuBtn2Label;
                label2.Text = Localization.Properties.Resources.MainMenuBtn2Description;

                label30.Text = Localization.Properties.Resources.MainMenuBtn3Label;
                label3.Text = Localization.Properties.Resources.MainMenuBtn3Description;

                // These two labels hold localized strings that image2_Selected later uses as the
                // message box text and caption.
                lbNoProfileErrorMsg.Content = Localization.Properties.Resources.ExportProfileNoProfileFoundErrorMsg;
                lbTitle.Content = Localization.Properties.Resources.Title;

                _vmbsInstallPath = ConnectionSetupBL.ConnectionSetup.GetVMBSInstallPath();

                // The second tile's image and description are hidden whenever the page
                // initializes, whatever the path lookup returns.
                image2.Visibility = Visibility.Hidden;

                label2.Visibility = Visibility.Hidden;

                if (_vmbsInstallPath == null)
                {
                    image3.Visibility = Visibility.Hidden;
                    label3.Visibility = Visibility.Hidden;
                    label30.Visibility = Visibility.Hidden;
                }
            }
            // Logged on every showing, outside the bInit guard.
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_MAINMENU_PAGE, null);
        } // end OnPageShowing

        public override bool OnFooterButton4Click()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_MAINMENU_CLOSE_TOP, null);
            ((Window)Wizard).Close();
            return true;
        } // end OnFooterButton4Click

        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected(); 
        }

        void image1_Selected() 
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_MAINMENU_PAGE_WIRELESS_CONFIG, null);
            WindowMainFlow wmf = (WindowMainFlow)Wizard;
            // Hands control to the setup logic directly instead of signalling UserInputAREvent as
            // the footer-button pages do.
            wmf.SetupBL.CreateConnection(EntryPoint.ENTRY_CREATE_CONNECTION);
        }       

        private void image3_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            
            image3_Selected(); 
            
        }

        void image3_Selected()
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_MAINMENU_UCB, null);
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            // The wizard window is closed before the program at _vmbsInstallPath is started.
            windowMainFlow.Close();
            Process proc = Process.Start(_vmbsInstallPath);
            // WaitForExit blocks this handler's thread until the started program exits.
            proc.WaitForExit();
            
        }

        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow wmf = Wizard as WindowMainFlow;
            if (wmf == null)
            {
                throw new System.Exception("_WindowMainFlow is null!");
            }
                
            wmf.SetupBL.TheUserSelection = us;
            wmf.SetupBL.UserInputAREvent.Set();

        } // end OnButtonClicked

        private void image2_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image2_Selected();
        }

        void image2_Selected() 
        {
            MetricsLogging.VECMetricsLogging.PhilatelistCall(MetricsLogging.MetricsKeys.KEY_WIFISETUP_MAINMENU_SAVEDPROFILES, null);            
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            // When RefreshList returns true the wizard moves to page index 21; when it returns
            // false the localized no-profile message is shown instead.
            if (SavedProfileManager.GetInstance().RefreshList())
            {
                windowMainFlow.CurrentPageIndex = 21;
                
                
            }
            else
            {
                MessageBox.Show(lbNoProfileErrorMsg.Content.ToString(), lbTitle.Content.ToString());
            }
        }

        private void image1_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Space trigger the same action as a mouse click, so keyboard users can use
            // the tile.
            if ((e.Key == Key.Return) || (e.Key == Key.Space))
            {
                image1_Selected();
            }
        }

        private void image2_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Space))
            {
                image2_Selected();
            }
        }         

        private void image3_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Space))
            {
                image3_Selected();
            }
        }

        private void PELVOVANWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
  
    } // end of class

} // end of namespace
