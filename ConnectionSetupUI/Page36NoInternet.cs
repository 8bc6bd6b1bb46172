/*
 * Wizard page shown when no Internet connection can be made, offering network diagnostics, a web
 * browser and a way back into the wizard. On its first PageShowing it builds the UI and localizes
 * it. On every showing it then picks one of three layouts from the live connection state: a LAN
 * connection without a wireless connection, a wireless radio that is off, or any other case.
 * Footer button 3 either returns to wizard page index 1 or reconnects through the setup business
 * logic. Footer button 4 either hands a "connect with cable" choice to the business logic through
 * its user-input event or closes the wizard. The two images start the diagnostics program and the
 * default browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectionSetupBL;
using System.Text;
using System.Windows.Input;
using Jalvonex.Utilities;
using Tracer;
using MetricsLogging;
using System.Diagnostics;
using System.Globalization;
namespace ConnectionSetupUI
{
    #region About Page36NoInternet

    /// <summary>
    /// Page36NoInternet.cs: when no Internet connection can be made, 
    /// then it will offer any alternate choices that the user may have.
    /// </summary>
    #endregion
    public partial class Page36NoInternet : WPFControls.PELVOVANWizardPage
    {
        #region Local member variables-behavious for instance of class
        /// <summary>
        /// Holds label11's text from the XAML, which contains a "%s" placeholder; keeping the
        /// original means later showings substitute into the template rather than into an already
        /// filled-in string.
        /// </summary>
        private string _titleInXaml = null;
        /// <summary>
        /// Makes the InitializeComponent and localization block run only on the first showing.
        /// </summary>
        bool _bInit = false;
        /// <summary>
        /// Null when no install path is found; image1 is then disabled and image1_Selected starts
        /// nothing.
        /// </summary>
        private String _miteVelInstallPath;
        /// <summary>
        /// Two-letter prefix of the UI language tag, e.g. "bg-BG" gives "bg".
        /// </summary>
        private string _displayLang;

        #endregion localMember variables
        public Page36NoInternet()
        {
            // Building the page's controls is deferred to the first PageShowing instead of the
            // constructor.
            this.PageShowing += new RoutedEventHandler(this.OnPageShowing);
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                this.textBlock1.Text = Localization.Properties.Resources.P36Title;
                this.label20.Text = Localization.Properties.Resources.ButtonStartNetworkDiagnostics;
                this.label2.Text = Localization.Properties.Resources.P36Troubleshoot;
                this.label11.Text = Localization.Properties.Resources.P100Subtitle;

                _bInit = true;

                // Looked up once, on first showing only.
                _miteVelInstallPath = ConnectionSetupBL.ConnectionSetup.GetMiteVelInstallPath();
                if (_miteVelInstallPath == null) 
                {
                    image1.IsEnabled = false;
                }

                _displayLang = CultureInfo.CurrentUICulture.IetfLanguageTag.Substring(0, 2);
                // For Bulgarian the four text blocks get a fixed line height, which
                // BlockLineHeight then applies to every line regardless of its content.
                if (_displayLang == "bg")
                {
                    label20.LineHeight = 14;
                    label20.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    label2.LineHeight = 12;
                    label2.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    tbkOpenWebBrowser.LineHeight = 14;
                    tbkOpenWebBrowser.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    label1.LineHeight = 12;
                    label1.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                }
            }
            // Taken from the wizard window on every showing, so the current business-logic
            // instance is used.
            ConnectionSetup bl = ((WindowMainFlow)this.Wizard).SetupBL;
            if (_titleInXaml == null)
            {
                _titleInXaml = label11.Text;
            }
            StringBuilder sb = new StringBuilder(_titleInXaml);
            // When connected, every "%s" becomes the SSID of the connected profile; otherwise it
            // becomes the network name from the business logic.
            if (BravafenMiscUtils.Connection())
            {
                sb.Replace("%s", bl.SsidConnectedProfile());
            }
            else
            {
                sb.Replace("%s", bl.sGetNetworkName());
            }
   
            // First layout: wired LAN is up but no wireless connection, so button 3 starts over
            // and image2 offers the browser with the alternate texts.
            if (BravafenMiscUtils.bInthernetLanConnected() && !BravafenMiscUtils.Connection())
            {
                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.tbkOpenWebBrowser.Text = Localization.Properties.Resources.P1001Button1Title;
                this.label1.Text = Localization.Properties.Resources.P1001Button1Subtitle;
                this.label11.Text = sb.ToString();
                this.image2.Visibility = Visibility.Visible;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
            }
            else if (!BravafenMiscUtils.IsWLANRadioOn())
            {
                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.label11.Text = Localization.Properties.Resources.P36WirelessOff;
                this.image2.Visibility = Visibility.Hidden;

                // If WLAN is also not enabled, button 4 offers a cable connection;
                // OnFooterButton4Click recognizes this case by comparing the button text.
                if (!BravafenMiscUtils.IsWLANEnabled())
                {
                    this.FooterButton4Text = Localization.Properties.Resources.ButtonConnectWithCable;
                }
                else
                {
                    this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
                }
            }
            else
            {
                // Remaining case: button 3 goes back to choosing a network and image2 offers
                // opening a web browser.
                this.FooterButton3Text = Localization.Properties.Resources.ButtonChooseNetwork;
                this.tbkOpenWebBrowser.Text = Localization.Properties.Resources.OpenWebBrowser;
                this.label1.Text = Localization.Properties.Resources.P36OpenBrowser;
                this.label11.Text = sb.ToString();
                this.image2.Visibility = Visibility.Visible;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonClose;
            }
            // Reports metrics code 7 on every showing, not only the first.
            VECMetricsLogging.PhilatelistCall(7, null);
        }

        /// <summary>
        /// With no connection, reports code 10 and moves the wizard to page index 1; otherwise
        /// creates a connection with the EP_NetworkNotSupport entry point, disconnects the current
        /// one and shows the wizard window. Always returns true.
        /// </summary>
        public override bool OnFooterButton3Click()
        {
            WindowMainFlow wmFlow = (WindowMainFlow)this.Wizard;
            if (!BravafenMiscUtils.Connection())
            {
                VECMetricsLogging.PhilatelistCall(10, null);
                wmFlow.CurrentPageIndex = 1;
            }
            else
            {               
                wmFlow.SetupBL.CreateConnection(EntryPoint.EP_NetworkNotSupport);
                wmFlow.SetupBL.DisconnectCurrent();               
                wmFlow.Show();
            }
            return true;
    }

        /// <summary>
        /// The button's current text acts as state: it equals the cable resource string only when
        /// OnPageShowing set it in the WLAN-disabled case.
        /// </summary>
        public override bool OnFooterButton4Click()
    {
            WindowMainFlow windowMainFlow;
            if (this.FooterButton4Text.Equals(Localization.Properties.Resources.ButtonConnectWithCable))
            {
                VECMetricsLogging.PhilatelistCall(111, null);
                windowMainFlow = (WindowMainFlow)this.Wizard;
                // The selection is stored before the event is set, so whatever waits on
                // UserInputAREvent reads the new choice.
                windowMainFlow.SetupBL.TheUserSelection = UserSelection.US_WantToConnectWithCable;
                windowMainFlow.SetupBL.UserInputAREvent.Set();
            }
            else
            {
                VECMetricsLogging.PhilatelistCall(11, null);
                ((WindowMainFlow)this.Wizard).Close();
            }
        return true;
    }

        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
    {
            image1_Selected();
        }

        /// <summary>
        /// Reports code 9, starts the diagnostics program with the "-nointernethelp" argument, then
        /// closes the wizard whether or not the start succeeded.
        /// </summary>
        private void image1_Selected()
    {
            VECMetricsLogging.PhilatelistCall(9, null);
            if (_miteVelInstallPath != null)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = _miteVelInstallPath;
                startInfo.Arguments = "-nointernethelp";
                try
                {
                    // Closing the Process object only releases its handle; the started program
                    // keeps running.
                    using (Process process = Process.Start(startInfo))
                    {
                        process.Close();
                    }
                }
                catch
                {
                }
            }
            ((WindowMainFlow)this.Wizard).Close();
        }

        private void image2_MouseLeftButtonUp(object sender, RoutedEventArgs e)
    {
            image2_Selected();
        }

        /// <summary>
        /// Without a connection the browser opens and the wizard closes; with one, code 8 is
        /// reported, the browser opens and the wizard stays open.
        /// </summary>
        private void image2_Selected()
    {
            if (!BravafenMiscUtils.Connection())
            {
                Process.Start(BravafenMiscUtils.GetDefaultBrowserPath());
                ((WindowMainFlow)this.Wizard).Close();
            }
            else
            {
            VECMetricsLogging.PhilatelistCall(8, null);
                Process.Start(BravafenMiscUtils.GetDefaultBrowserPath());
        }
    }

        /// <summary>
        /// Hides the diagnostics image and its two labels. These controls are created by
        /// InitializeComponent, which this page only runs on its first showing.
        /// </summary>
        public void setUIWithoutDiagBar()
    {
            this.image1.Visibility = Visibility.Hidden;
            this.label20.Visibility = Visibility.Hidden;
            this.label2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enter or Space on the focused image takes the same path as a mouse click.
        /// </summary>
        private void image2_KeyDown(object sender, KeyEventArgs e)
    {
            if ((e.Key == Key.Enter) || (e.Key == Key.Space))
        {
                image2_Selected();
            }
        }

        private void image1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Enter) || (e.Key == Key.Space))
            {
                image1_Selected();
            }
        }   
    }
}
