/*
 * Wizard page that lets the user pick a saved wireless profile and export it through the Windows
 * export dialog. Each showing rebinds the list to the saved-profile manager's list and selects the
 * first entry. The Next button, a double-click and Enter/Space on the list all go through
 * OnFooterButton4Click. That method hides the wizard, asks the business logic to show the export
 * dialog for the chosen SSID and blocks until the export signals completion, then shows the wizard
 * again. Start over returns to page index 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using ConnectionSetupBL;
using System.Threading;
using MetricsLogging;
using Tracer;
namespace ConnectionSetupUI
{
    public partial class Page4NetworkListForExport : WPFControls.PELVOVANWizardPage
    {
        /// <summary>
        /// Refers to the manager's ProfileList collection and is re-fetched on every showing.
        /// </summary>
        private ObservableCollection<ConnectionProfile.NetworkProfile> _networkList;

        public ObservableCollection<ConnectionProfile.NetworkProfile> NetworkList { get { return _networkList; } }
        /// <summary>
        /// Set only while a double-click runs OnFooterButton4Click, so that path reports code 50
        /// instead of 49.
        /// </summary>
        private bool _bDoubleClick = false;
        bool _bInit = false;

        public Page4NetworkListForExport()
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
                this.textBlock1.Text = Localization.Properties.Resources.P22ChooseANetwork;
                this.textBlock2.Text = Localization.Properties.Resources.P4NetworkToExport;
                this.lbExportProfileProperties.Content = Localization.Properties.Resources.wlanExportProfileWirelessNetworkProperties;
                this.lbExportProfileConnection.Content = Localization.Properties.Resources.wlanExportProfileWirelessNetworkPropertiesConnection;
                _bInit = true;
            }
            _networkList = ConnectionProfile.SavedProfileManager.GetInstance().ProfileList;
            listView1.ItemsSource = _networkList;            
            // Selecting the first profile gives Next a target right away; an empty list leaves
            // nothing selected.
            if (listView1 != null && listView1.Items.Count > 0)
            {
                listView1.SelectedIndex = 0;
                listView1.ScrollIntoView(listView1.Items[0]);
            }
            // The number of listed profiles is sent as the metrics payload.
            VECMetricsLogging.PhilatelistCall(48, (object)listView1.Items.Count);

            // Enabled even with an empty list; in that case OnFooterButton4Click finds no
            // selection and returns false.
            this.FooterButton4IsEnabled = true;
        }

        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall(51, null);
            WindowMainFlow wrFlow = (WindowMainFlow)this.Wizard;
            wrFlow.CurrentPageIndex = 1;
            return true;
        }

        /// <returns>false: if no profile is selected; true: the export dialog was shown for the selected profile.</returns>
        public override bool OnFooterButton4Click()
        {
            if (!_bDoubleClick)
            {
                VECMetricsLogging.PhilatelistCall(49, null);
            }
            ConnectionProfile.NetworkProfile profile = listView1.SelectedItem as ConnectionProfile.NetworkProfile;
            if (profile == null)
            {
                return false;
            }

            // Marks the chosen profile object itself as selected.
            profile.IsSelected = true;

            WindowMainFlow wmFlow = (WindowMainFlow)this.Wizard;
            // The wizard stays hidden while the export dialog is up.
            wmFlow.Hide();
            AutoResetEvent exportFinishEvent = new AutoResetEvent(false);
            ConnectionSetup.ExportProfileThreadInfo exportInfo = new ConnectionSetup.ExportProfileThreadInfo(profile.SSID, exportFinishEvent);
            // The two labels' localized contents are passed as the texts the export dialog uses.
            wmFlow.SetupBL.ShowWindowsExportProfileDialog(exportInfo, lbExportProfileProperties.Content.ToString(), lbExportProfileConnection.Content.ToString());
            // Blocks the calling UI thread; this method only continues after the export code sets
            // exportFinishEvent.
            exportFinishEvent.WaitOne();
            wmFlow.Show();

            return true;
        }

        /// <summary>
        /// Stores the selection before setting UserInputAREvent so a waiter on that event reads the
        /// new choice.
        /// </summary>
        void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow window = (WindowMainFlow)this.Wizard;
            window.SetupBL.TheUserSelection = us;
            window.SetupBL.UserInputAREvent.Set();
        }


        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Only acts when the left button is down during the double-click.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                VECMetricsLogging.PhilatelistCall(50, null);
                this._bDoubleClick = true;
                OnFooterButton4Click();
                // Reset right after the call so later Next clicks report code 49 again.
                this._bDoubleClick = false;
            }
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and Next is disabled until something
            // is.
            if (listView1.SelectedIndex == -1)
            {
                this.FooterButton4IsEnabled = false;
            }
            else
            {
                this.FooterButton4IsEnabled = true;
            }
        }

        /// <summary>
        /// Answer keydown events on ListView.
        /// </summary>
        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Enter) || (e.Key == Key.Space))
            {
                this.OnFooterButton4Click();
            }
        }




    }

}
