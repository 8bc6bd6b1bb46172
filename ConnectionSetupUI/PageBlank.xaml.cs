/*
 * Empty wizard page whose only behaviour is loading its XAML on the first showing. The _bInit flag
 * makes later showings do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectionSetupBL;

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for PageBlank.xaml
    /// </summary>
    public partial class PageBlank : WPFControls.PELVOVANWizardPage
    {
        private bool _bInit = false;

        public PageBlank()
        {
            PageShowing += new RoutedEventHandler(OnPageShowing);
        }

        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!_bInit)
            {
                InitializeComponent();
                _bInit = true;
            }
        }
    }
}
