/*
 * Offers ways forward for the current profile, whose SSID replaces %s in the title on every
 * showing. On the first showing it reads two install paths once: without the VMBS path the image3,
 * button1 and textBlock1 option is hidden, and without the MiteVel path image2 is disabled. Each
 * image option runs on a left-button release or on Enter or Space. Image1 starts a new connection
 * attempt, image2 launches the MiteVel program and closes the wizard, and image3 closes the wizard
 * and runs the VMBS program. Start over disconnects and returns to page index 1, and close shuts
 * the window.
 */
namespace ConnectionSetupUI
{
    using System;
    using System.Windows;
    using Localization = global::Localization; // not the System.Windows.Localization class
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Diagnostics;

    using ConnectionSetupBL;
    using MetricsLogging;

    public partial class PageSorry : WPFControls.PELVOVANWizardPage
	{
        // Class properties
        private string _vmbsInstallPath = null;
        /// <summary>
        /// Title template kept from the first showing, so each showing substitutes the SSID into
        /// unedited text.
        /// </summary>
        private string _titleInXaml = null;
        private string _miteVelInstallPath = null;
        private bool _bInit = false;

        // Constructors
        //
        public PageSorry()
        {
            this.PageShowing += new RoutedEventHandler(OnPageShowing);
        }

		// Event OnPageShowing handlers
        //
		public void OnPageShowing(object sender, RoutedEventArgs e)
		{
            // First visit
            if (_bInit == false)
            {
                InitializeComponent();

                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
                this.title.Text = Localization.Properties.Resources.P34Title;
                this.tbSubTitle1.Text = Localization.Properties.Resources.P34Subtitle;
                this.tbSubTitle2.Text = Localization.Properties.Resources.P34Subtitle;
                this.Button1Up.Text = Localization.Properties.Resources.ButtonChooseNetwork;
                this.label1.Text = Localization.Properties.Resources.P34Button1Subtitle;
                this.label20.Text = Localization.Properties.Resources.ButtonStartNetworkDiagnostics;
                this.label2.Text = Localization.Properties.Resources.P36Troubleshoot;

                this.button1.Text = Localization.Properties.Resources.MainMenuBtn3Label;
                this.textBlock1.Text = Localization.Properties.Resources.MainMenuBtn3Description;
                _bInit = true;

                // Looked up once per page object; a null result hides the image3 option for the
                // life of the page.
                _vmbsInstallPath = ConnectionSetup.GetVMBSInstallPath();
                if (_vmbsInstallPath == null)
                {
                    // Only image3, button1 and textBlock1 depend on the path; both branches set
                    // the subtitle pair the same way.
                    tbSubTitle1.Visibility = Visibility.Visible;
                    tbSubTitle2.Visibility = Visibility.Collapsed;
                    image3.Visibility = Visibility.Collapsed;
                    button1.Visibility = Visibility.Collapsed;
                    textBlock1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tbSubTitle1.Visibility = Visibility.Visible;
                    tbSubTitle2.Visibility = Visibility.Collapsed;
                    image3.Visibility = Visibility.Visible;
                    button1.Visibility = Visibility.Visible;
                    textBlock1.Visibility = Visibility.Visible;
                }

                _miteVelInstallPath = ConnectionSetup.GetMiteVelInstallPath();
                if (_miteVelInstallPath == null)
                {
                    // Image2 stays visible but disabled; image2_Selected also checks the path
                    // before starting anything.
                    image2.IsEnabled = false;
                }
            }

			if (_titleInXaml == null)
            {
                _titleInXaml = title.Text;
            }
			WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard)); 
			System.Text.StringBuilder sb = new System.Text.StringBuilder(_titleInXaml);
            // Replace swaps every %s in the copy, leaving the stored template unchanged for the
            // next showing.
            sb.Replace("%s", windowMainFlow.SetupBL.CurrentProfile.SSID);
			title.Text = (sb).ToString();
            VECMetricsLogging.PhilatelistCall(34, null);
        }


		// Event OnFooter#Click handlers
        //
		public override bool OnFooterButton3Click()
		{
            VECMetricsLogging.PhilatelistCall(38, null);
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));

          
            // Disconnects before jumping to page index 1, without signalling the business layer's
            // event.
            windowMainFlow.SetupBL.DisconnectCurrent();

            windowMainFlow.CurrentPageIndex = 1;
			return true;
		}

		public override bool OnFooterButton4Click()
		{
            VECMetricsLogging.PhilatelistCall(39, null);
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            // The close button shuts the whole wizard window.
            windowMainFlow.Close();
			return true;
		}

        private void OnButtonClicked(ConnectionSetupBL.UserSelection us)
        {
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }

        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected();
        }

        private void image2_Selected()
        {
            VECMetricsLogging.PhilatelistCall(35, null);
            if (_miteVelInstallPath != null)
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = _miteVelInstallPath;
                // The started program receives -nointernethelp as its argument.
                psi.Arguments = "-nointernethelp";
                try
                {
                    // Close only releases this process handle; the started program keeps running.
                    using (Process p = Process.Start(psi))
                    {
                        p.Close();
                    }
                }
                catch {}
			}
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard)); 
            windowMainFlow.Close();
        }

        private void image2_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image2_Selected();
        }

        private void image3_Selected()
        {            
            VECMetricsLogging.PhilatelistCall(37, null);
            // The wizard window is closed before the program at _vmbsInstallPath is started.
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            windowMainFlow.Close();

            Process process = Process.Start(_vmbsInstallPath);
            // WaitForExit blocks the calling UI thread until the started program exits.
            process.WaitForExit();
        }
        private void image3_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
             image3_Selected();
        }

        private void image1_Selected()
        {
            VECMetricsLogging.PhilatelistCall(36, null);
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard)); 
            // A new connection with the choose-another-network entry point is created before the
            // current one is dropped, and then the wizard window is shown.
            windowMainFlow.SetupBL.CreateConnection(ConnectionSetupBL.EntryPoint.EntryPointChooseAnotherNetwork);


            windowMainFlow.SetupBL.DisconnectCurrent();
            windowMainFlow.Show();
        }

        private void image2_KeyDown(object sender, KeyEventArgs eventargs)
        {
            // Enter or Space act like the mouse click, so the option also works from the keyboard.
            if (eventargs.Key == Key.Enter || eventargs.Key == Key.Space)
            {
                image2_Selected();
            }
        }

        private void image1_KeyDown(object sender, KeyEventArgs eventargs)
        {
            if (eventargs.Key == Key.Enter || eventargs.Key == Key.Space)
            {
                image1_Selected();
            }
        }

        private void image3_KeyDown(object sender, KeyEventArgs eventargs)
        {
            if (eventargs.Key == Key.Enter || eventargs.Key == Key.Space)
            {
                image3_Selected();
            }
        }
    }
}
