/*
 * Lists the available networks so the user can pick one and connect. Each showing reloads the list
 * from the shared AvailableNetworkListManager instance and selects the first entry. Leaving the
 * page detaches the list from the view. Choosing a network through the Connect button, a double
 * click, Enter or Space marks that profile as selected. It then stores ButtonNext on the setup
 * logic, sets its user-input event and sets the wizard's page index to 7. Start Over calls
 * SetDisableChooseDifferentNetwork before signalling ButtonStartOver.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectionProfile;
using System.Collections.ObjectModel;
using ConnectionSetupBL;
using MetricsLogging;
using Localization;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page22NetworkList.xaml
    /// </summary>
    public partial class Page22NetworkList : WPFControls.PELVOVANWizardPage
    {
        private ObservableCollection<NetworkProfile> _networkList;
        public ObservableCollection<NetworkProfile> NetworkList
        {
            get { return _networkList; }
        }
        private bool _bInit = false;
        private bool _bDoubleClick = false;

        public Page22NetworkList()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
            PageLeaving += new RoutedEventHandler(OnPageLeaving);
        }

        /// <summary>
        /// Saved on each showing so the wait cursor can be swapped back once the list is bound.
        /// </summary>
        private System.Windows.Input.Cursor _defaultCursor;

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();

                FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                FooterButton4Text = Localization.Properties.Resources.ButtonConnect;
                textBlock1.Text = Localization.Properties.Resources.P22ChooseANetwork;
                
                _bInit = true;
            }

            _defaultCursor = this.Cursor;
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // The list is fetched again on every showing, so changes since the last visit appear.
            _networkList = AvailableNetworkListManager.GetInstance().NetworkList;
            if (listView1 != null)
            {
                listView1.ItemsSource = _networkList;
                // Pre-selecting the first entry lets Connect work at once. The scroll runs only
                // when the list has at least one item.
                listView1.SelectedIndex = 0;
                if (listView1.Items.Count > 0)
                    listView1.ScrollIntoView(listView1.Items[0]);
            }
            VECMetricsLogging.PhilatelistCall(24, listView1.Items.Count);
            this.FooterButton4IsEnabled = true;
            this.Cursor = _defaultCursor;
            
        }

        public void OnPageLeaving(Object sender, RoutedEventArgs e)
        {
            // Detaching the source here lets the next showing bind a freshly fetched list.
            listView1.ItemsSource = null;
        }

        public override bool OnFooterButton3Click()
        {
            VECMetricsLogging.PhilatelistCall(271, null);
            WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
            mainFlow.SetupBL.SetDisableChooseDifferentNetwork();         

            OnButtonClicked(UserSelection.ButtonStartOver);

            return true;
        }

        public override bool OnFooterButton4Click()
        {
            _bDoubleClick = false;
            NetworkProfile np = listView1.SelectedItem as NetworkProfile;
            WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
            // If nothing is selected, the method returns false without marking a profile or
            // signalling the setup logic.
            if (np != null)
            {
                np.IsSelected = true;
                VECMetricsLogging.PhilatelistCall(25, listView1.SelectedIndex);

                // The setup logic is signalled first, and only then is the wizard's page index set
                // to 7 directly.
                OnButtonClicked(UserSelection.ButtonNext);
                mainFlow.CurrentPageIndex = 7;   

                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// The selection is stored before the event is set, so any waiter released by
        /// UserInputAREvent sees the new value.
        /// </summary>
        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
            mainFlow.SetupBL.TheUserSelection = us;
            mainFlow.SetupBL.UserInputAREvent.Set();
        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the left button acts. This repeats the Connect path but logs under its own code
            // and returns nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                VECMetricsLogging.PhilatelistCall(26, listView1.SelectedIndex);
                _bDoubleClick = false;
                NetworkProfile np = listView1.SelectedItem as NetworkProfile;

                WindowMainFlow mainFlow = (WindowMainFlow)Wizard;
                if (np != null)
                {
                    np.IsSelected = true;
                    OnButtonClicked(UserSelection.ButtonNext);
                    mainFlow.CurrentPageIndex = 7;
                }
            }
        }

        private void listView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
             // Enter or Space inside the list behaves like the Connect button.
             if (e.Key == Key.Enter || e.Key == Key.Space)
            OnFooterButton4Click();
        }
    }
}
