using System.Windows;
using System.Windows.Controls;
using Jalvonex.Utilities;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page12WaitForSystem.xaml
    /// </summary>
    public partial class Page12WaitForSystem : WPFControls.PELVOVANWizardPage
    {
        /// <summary>
        /// Controls are built in the constructor, and the page starts in the busy state.
        /// </summary>
        public Page12WaitForSystem()
        {
            InitializeComponent();
            FooterButton4Text = Localization.Properties.Resources.ButtonStartOver;
            tbConnecting.Text = Localization.Properties.Resources.P12Connecting;
            tbWaiting.Text = Localization.Properties.Resources.P12Waiting;
            IsBusy = true;
        }

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(Page12WaitForSystem), new UIPropertyMetadata(false));

        /// <summary>
        /// IsBusy property that is awlays used for animiaiton
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// Opposite of IsBusy for say "IsVisible" triggers and such
        /// </summary>
        public bool IsNotBusy
        {
            get { return !IsBusy; }
            set { IsBusy = !value; }
        }
    }
}
