/*
 * Shown when no wireless networks were found. On first display it loads the XAML and the localized
 * text, and it picks one of two layouts depending on whether ConnectionSetup.GetVMBSInstallPath
 * returns a path. The footer buttons store BACK or CHECKCABLE on the shared SetupBL object and
 * then set its UserInputAREvent so the waiting flow continues. Clicking image1, or pressing Return
 * or Space on it, closes the main window and starts the program at the stored path. The file also
 * defines a converter that turns a boolean connection flag into "Connected" or empty text.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WPFControls;
using ConnectionSetupBL;
using Localization;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page21NoNetworkListFound.xaml
    /// </summary>
    public partial class Page21NoNetworkListFound : PELVOVANWizardPage
    {
        /// <summary>
        /// Assigned once, on first display. Null selects the layout with mobileBroadbandPannel
        /// hidden. Otherwise image1_Selected passes it to Process.Start.
        /// </summary>
        string _vmbsInstallPath = null;
        /// <summary>
        /// PageShowing fires on every display, but this flag makes InitializeComponent, the text
        /// setup and the layout choice run only the first time.
        /// </summary>
        bool _bInit;

        public Page21NoNetworkListFound()
        {
            // The XAML is not loaded here but later, in OnPageShowing.
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                this.FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                this.FooterButton4Text = Localization.Properties.Resources.ButtonConnectWithCable;
                this.title.Text = Localization.Properties.Resources.P21NoNetworkListFound;
                this.subTitle1.Text = Localization.Properties.Resources.P21Subheader1;
                this.subTitle2.Text = Localization.Properties.Resources.P21Subheader2;
                this.MainMenuBtn3Label.Text = Localization.Properties.Resources.MainMenuBtn3Label;
                this.label3.Text = Localization.Properties.Resources.MainMenuBtn3Description;
                _bInit = true;

                //We need to display different UI if 3G driver is not installed.
                _vmbsInstallPath = ConnectionSetup.GetVMBSInstallPath();
                // A null path shows subTitle2 and hides the panel and subTitle1; any path does the
                // reverse. Hidden keeps the layout space of the hidden element, unlike Collapsed.
                if (_vmbsInstallPath == null)
                {
                    this.mobileBroadbandPannel.Visibility = System.Windows.Visibility.Hidden;
                    this.subTitle2.Visibility = System.Windows.Visibility.Visible;
                    this.subTitle1.Visibility = System.Windows.Visibility.Hidden;
                    
                }
                else
                {
                    this.mobileBroadbandPannel.Visibility = System.Windows.Visibility.Visible;
                    this.subTitle2.Visibility = System.Windows.Visibility.Hidden;
                    this.subTitle1.Visibility = System.Windows.Visibility.Visible;
                }
            }
            // Logged on every display, not only the first.
            VECMetricsLogging.PhilatelistCall(23, null);
        }

        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall(9, Name);
            // This button carries the "Start over" text, which the flow receives as BACK.
            OnButtonClicked(UserSelection.BACK);
            return true;    //go to next page
        }

        public override bool OnFooterButton4Click()
        {
            VECMetricsLogging.PhilatelistCall(60, null);
            OnButtonClicked(UserSelection.CHECKCABLE); 
            return true;    //go to next page
        }

        /// <summary>
        /// The selection is written before the event is set, so whatever wakes on UserInputAREvent
        /// already sees the new value.
        /// </summary>
        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }

#region image1
        private void image1_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            image1_Selected();
        }

        private void image1_Selected()
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            // The window closes before the process starts. WaitForExit then blocks this UI thread
            // until that process ends.
            windowMainFlow.Close();

            //Launch 3G installation  
            Process p = Process.Start(_vmbsInstallPath);
            p.WaitForExit();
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


    public class ConnectionStatusConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";
            else
            {
                // The cast throws if the bound value is not a bool. For example, true gives
                // "Connected", and false or null gives "".
                if (!(bool)value)
                    return "";
                else
                    return "Connected";
            }
        }

        public object ConvertBack(object value2, System.Type targetType2,
        object parameter2, System.Globalization.CultureInfo culture2)
        {
            // Only one-way bindings are supported; converting back always throws.
            throw new System.NotImplementedException();
        }
    }
}
