/*
 * Busy page shown while a search runs. The constructor loads the XAML, sets the localized texts
 * and turns IsBusy on. IsBusy is a dependency property, so XAML bindings and triggers can react to
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using ConnectionSetupBL;
using Localization;
using MetricsLogging;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page54SearchingRouter.xaml
    /// </summary>
    public partial class Page54SearchingRouter : WPFControls.PELVOVANWizardPage
    {
        public Page54SearchingRouter()
        {
            InitializeComponent();
            FooterButton4Text = Localization.Properties.Resources.ButtonStartOver;
            tbWaiting.Text = Localization.Properties.Resources.P54Searching;
            tbConnecting.Text = Localization.Properties.Resources.P54SearchingTitle; 

            IsBusy = true;
        }

        /// <summary>
        /// Registered with a default of false. The constructor sets it to true, so the page starts
        /// out busy.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(Page54SearchingRouter), new UIPropertyMetadata(false));

        /// <summary>
        /// IsBusy property that is awlays used for animiaiton
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            // The setter only calls SetValue. Bindings and styles write through the dependency
            // property system and bypass this accessor.
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }
    }
}
