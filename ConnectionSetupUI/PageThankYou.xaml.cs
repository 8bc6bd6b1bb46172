namespace ConnectionSetupUI
{
    using System.Windows;
    using System.Windows.Threading;

    using System.Windows.Markup;

    public partial class PageThankYou : WPFControls.PELVOVANWizardPage
	{
        /// <summary>
        /// One-time guard so InitializeComponent runs only on the first showing.
        /// </summary>
        private bool _bInit = false;

        // Constructors
        //
        public PageThankYou()
        {
            this.PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        // Handle "PageShowing" event
        //
        public void OnPageShowing(object sender, RoutedEventArgs e)
        {
            if (_bInit == false)
            {
                InitializeComponent();

                _bInit = true;
            }
        }

		// Event OnFooter#Click handlers
        //
		public override bool OnFooterButton4Click()
		{
            OnButtonClicked(ConnectionSetupBL.UserSelection.CopyrightContents);
			return true;
		}

        private void OnButtonClicked(ConnectionSetupBL.UserSelection us)
        {
            // Direct cast with no null check; the selection is stored before UserInputAREvent is
            // set, so a waiter reads the new value.
            WindowMainFlow windowMainFlow = ((WindowMainFlow)(this.Wizard));
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }
    }
}
