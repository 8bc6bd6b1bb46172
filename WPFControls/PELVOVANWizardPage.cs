using System.Windows;
using System.Windows.Controls;

namespace WPFControls
{
    /// <summary>
    /// A page of a wizard window. The window shows one page at a time with up to three footer
    /// buttons (2, 3, 4) whose text and state the page sets: a button without text is hidden. The
    /// window raises PageShowing and PageLeaving as it shows and leaves the page, and calls the
    /// page's OnFooterButtonNClick when button N is clicked.
    /// </summary>
    public class PELVOVANWizardPage : ContentControl
    {
        public static readonly DependencyProperty FooterButton2TextProperty = DependencyProperty.Register("FooterButton2Text", typeof(string), typeof(PELVOVANWizardPage));
        public static readonly DependencyProperty FooterButton3TextProperty = DependencyProperty.Register("FooterButton3Text", typeof(string), typeof(PELVOVANWizardPage));
        public static readonly DependencyProperty FooterButton4TextProperty = DependencyProperty.Register("FooterButton4Text", typeof(string), typeof(PELVOVANWizardPage));
        public static readonly DependencyProperty FooterButton2IsEnabledProperty = DependencyProperty.Register("FooterButton2IsEnabled", typeof(bool), typeof(PELVOVANWizardPage), new PropertyMetadata(true));
        public static readonly DependencyProperty FooterButton3IsEnabledProperty = DependencyProperty.Register("FooterButton3IsEnabled", typeof(bool), typeof(PELVOVANWizardPage), new PropertyMetadata(true));
        public static readonly DependencyProperty FooterButton4IsEnabledProperty = DependencyProperty.Register("FooterButton4IsEnabled", typeof(bool), typeof(PELVOVANWizardPage), new PropertyMetadata(true));

        public event RoutedEventHandler PageShowing;
        public event RoutedEventHandler PageLeaving;

        /// <summary>The wizard window that shows this page.</summary>
        public Window Wizard { get; set; }

        public string FooterButton2Text
        {
            get { return (string)GetValue(FooterButton2TextProperty); }
            set { SetValue(FooterButton2TextProperty, value); }
        }

        public string FooterButton3Text
        {
            get { return (string)GetValue(FooterButton3TextProperty); }
            set { SetValue(FooterButton3TextProperty, value); }
        }

        public string FooterButton4Text
        {
            get { return (string)GetValue(FooterButton4TextProperty); }
            set { SetValue(FooterButton4TextProperty, value); }
        }

        public bool FooterButton2IsEnabled
        {
            get { return (bool)GetValue(FooterButton2IsEnabledProperty); }
            set { SetValue(FooterButton2IsEnabledProperty, value); }
        }

        public bool FooterButton3IsEnabled
        {
            get { return (bool)GetValue(FooterButton3IsEnabledProperty); }
            set { SetValue(FooterButton3IsEnabledProperty, value); }
        }

        public bool FooterButton4IsEnabled
        {
            get { return (bool)GetValue(FooterButton4IsEnabledProperty); }
            set { SetValue(FooterButton4IsEnabledProperty, value); }
        }

        public virtual bool OnFooterButton2Click()
        {
            return false;
        }

        public virtual bool OnFooterButton3Click()
        {
            return false;
        }

        public virtual bool OnFooterButton4Click()
        {
            return false;
        }

        public void RaisePageShowing()
        {
            if (PageShowing != null)
            {
                PageShowing(this, new RoutedEventArgs());
            }
        }

        public void RaisePageLeaving()
        {
            if (PageLeaving != null)
            {
                PageLeaving(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>A big option button of a page: a grid of picture and texts that takes focus, clicks and keys.</summary>
    public class BigButtonGrid : Grid
    {
        public BigButtonGrid()
        {
            Focusable = true;
            Cursor = System.Windows.Input.Cursors.Hand;
        }
    }
}
