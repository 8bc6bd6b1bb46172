/*
 * Provides a user control whose title, description, flags and extra buttons are set through
 * dependency properties, so they can be supplied or bound from XAML. The constructor builds the
 * XAML-defined element tree and subscribes to Loaded. On Loaded, the control shows or collapses
 * the list/grid check box according to ShowFilterListGridButton. It also collapses the
 * FilterPluginDescriptionText block if that block holds no text. These checks run only when Loaded
 * fires, so later changes to the flag or the text do not update visibility here.
 */
using System.Windows;
using System.Windows.Controls;
using MiteVel.Common.Controls;
using System.Windows.Media.Animation;



namespace MiteVel.Common.Controls
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        /// <summary>
        /// OptionalButtonTop and OptionalButton hold Button instances supplied by callers. They are
        /// registered without metadata, so both default to null.
        /// </summary>
        public static readonly DependencyProperty OptionalButtonTopProperty =
            DependencyProperty.Register("OptionalButtonTop", typeof(Button), typeof(FilterControl));

        public static readonly DependencyProperty OptionalButtonProperty =
           DependencyProperty.Register("OptionalButton", typeof(Button), typeof(FilterControl));

        /// <summary>
        /// Defaults to true when no value is set.
        /// </summary>
        public static readonly DependencyProperty ShowSonyContentControlProperty =
           DependencyProperty.Register("ShowSonyContentControl", typeof(bool), typeof(FilterControl), new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to false, so the list/grid check box is collapsed on Loaded unless a caller
        /// sets this to true before the control loads.
        /// </summary>
        public static readonly DependencyProperty ShowFilterListGridButtonProperty =
           DependencyProperty.Register("ShowFilterListGridButton", typeof(bool), typeof(FilterControl), new UIPropertyMetadata(false));

        /// <summary>
        /// The page title and description, shown in the title and description blocks.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register("Title", typeof(string), typeof(FilterControl), new UIPropertyMetadata(""));

        /// <summary>
        /// Defaults to an empty string rather than null, like Title.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
           DependencyProperty.Register("Description", typeof(string), typeof(FilterControl), new UIPropertyMetadata(""));
    

        public FilterControl()
        {
            InitializeComponent();
            // Visibility is decided in the Loaded handler, so flag values assigned after
            // construction, for example from markup attributes, are already in place when it runs.
            Loaded += new RoutedEventHandler(FilterControl_Loaded);
        }

        /// <summary>
        /// Gives outside code direct access to the named FilterListGridButton check box, for
        /// example to handle its checked state.
        /// </summary>
        public System.Windows.Controls.CheckBox ListGridButton
        {
            get { return this.FilterListGridButton; }
        }

        public System.Windows.Controls.Button OptionalButtonTop
        {
            get { return (Button)GetValue(OptionalButtonTopProperty); }
            set { SetValue(OptionalButtonTopProperty, value); }
        }

        public System.Windows.Controls.Button OptionalButton
        {
            get { return (Button)GetValue(OptionalButtonProperty); }
            set { SetValue(OptionalButtonProperty, value); }
        }

        public bool ShowSonyContentControl
        {
            get { return (bool)GetValue(ShowSonyContentControlProperty); }
            set { SetValue(ShowSonyContentControlProperty, value); }
        }

        public bool ShowFilterListGridButton
        {
            get { return (bool)GetValue(ShowFilterListGridButtonProperty); }
            set { SetValue(ShowFilterListGridButtonProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// WPF can raise Loaded more than once if the control is removed from the tree and added
        /// again. Each run recomputes visibility from the current values.
        /// </summary>
        void FilterControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.FilterListGridButton.Visibility = this.ShowFilterListGridButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // A zero-length description is collapsed so it takes no layout space. Nothing here
            // makes it visible again if text arrives later.
            if (this.FilterPluginDescriptionText.Text.Length == 0)
                this.FilterPluginDescriptionText.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
