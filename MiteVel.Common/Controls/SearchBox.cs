/*
 * A ComboBox subclass whose template must supply a text box, a placeholder text block and an
 * image, all located in OnApplyTemplate. Pressing Return in the text box runs the bound Command
 * with the typed text and then raises the bubbling DoSearch routed event. Clicking the image or
 * changing the selection raises DoSearch as well, but only while the text is non-empty. Text, the
 * event handlers and RaiseDoSearchEvent all read the template text box, so they work only after
 * the template has been applied. Whenever the bound Command raises CanExecuteChanged, IsEnabled is
 * set from that command's CanExecute.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// OnApplyTemplate looks these parts up by name and throws MissingMemberException when a part
    /// is absent or is not of the type it casts to.
    /// </summary>
    [TemplatePart(Name = "PART_SearchContentTextBox", Type = typeof(System.Windows.Controls.TextBox))]
    [TemplatePart(Name = "PART_NoActiveSearchTextBlock", Type = typeof(System.Windows.Controls.TextBox))]
    [TemplatePart(Name = "PART_SearchImage", Type = typeof(System.Windows.Controls.Image))]
    public class SearchBox : ComboBox, System.Windows.Input.ICommandSource
    {
        #region Private Variables

        /// <summary>
        /// These stay null until OnApplyTemplate has run, and every handler and the Text property
        /// dereference them without a check.
        /// </summary>
        TextBox _TextBox;
        TextBlock _EmptySearchTextBlock;
        Image _SearchImage;

        /// <summary>
        /// Holds the delegate subscribed to the current command's CanExecuteChanged; it is replaced
        /// on every Command change.
        /// </summary>
        private EventHandler canExecuteChangedHandler;

        #endregion // Private Variables

        #region Dependency Properties

        /// <summary>
        /// The default is "Search..."; the shown code only exposes the value through the
        /// EmptySearchText wrapper.
        /// </summary>
        public static readonly DependencyProperty EmptySearchTextProperty = DependencyProperty.Register("EmptySearchText", typeof(string), typeof(SearchBox), new UIPropertyMetadata("Search..."));

        #endregion // Dependency Properties

        #region Overidden Methods

        static SearchBox()
        {
            // Points the default style lookup at SearchBox, so WPF uses a SearchBox style instead
            // of the ComboBox one; that style has to supply the three required parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBox),
                new FrameworkPropertyMetadata(typeof(SearchBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName combined with "as" gives null both for a missing part and for a part of the
            // wrong type, and the check below catches both cases.
            _TextBox = Template.FindName("PART_SearchContentTextBox", this) as TextBox;

            if (_TextBox == null)
            {
                throw new MissingMemberException("SearchBox template is missing member PART_SearchContentTextBox");
            }

            _EmptySearchTextBlock = Template.FindName("PART_NoActiveSearchTextBlock", this) as TextBlock;

            if (_EmptySearchTextBlock == null)
            {
                throw new MissingMemberException("SearchBox template is missing member PART_NoActiveSearchTextBlock");
            }

            _SearchImage = Template.FindName("PART_SearchImage", this) as Image;

            if (_SearchImage == null)
            {
                throw new MissingMemberException("SearchBox template is missing member PART_SearchImage");
            }


            // Subscriptions are made only after all three parts are found, because an exception
            // above leaves none of them attached.
            this.SelectionChanged += new SelectionChangedEventHandler(SearchBox_SelectionChanged);

            _SearchImage.MouseDown += new MouseButtonEventHandler(_SearchImage_MouseDown);

            _TextBox.PreviewKeyUp += new KeyEventHandler(_TextBox_PreviewKeyUp);

            _TextBox.GotFocus += new RoutedEventHandler(_TextBox_GotFocus);

            _EmptySearchTextBlock.MouseDown += new MouseButtonEventHandler(_EmptySearchTextBlock_MouseDown);


        }

        #region Event Handlers

        void SearchBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change goes through the same non-empty-text guard as Return and the
            // image click.
            RaiseDoSearchEvent();
        }

        void _EmptySearchTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focusing the text box fires its GotFocus, which then selects all of the existing
            // text.
            _TextBox.Focus();
        }

        void _TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything means the next keystroke replaces the previous query.
            _TextBox.SelectAll();
        }

        void _TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key acts; every other key-up is ignored here.
            if (e.Key == Key.Return)
            {
                if (Command != null)
                {
                    // Execute receives Text, not CommandParameter, and CanExecute is not checked
                    // here. Example: Return on an empty box calls Command.Execute("") but raises
                    // no DoSearch.
                    Command.Execute(Text);
                }
                RaiseDoSearchEvent();
            }
        }

        void _SearchImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseDoSearchEvent();
        }
        #endregion // Event Handlers

        #endregion // Overidden Methods

        #region public method

        public string EmptySearchText
        {
            get { return (string)GetValue(EmptySearchTextProperty); }
            set { SetValue(EmptySearchTextProperty, value); }
        }
        #endregion // public method

        #region Custom Events

        public event RoutedEventHandler DoSearch
        {
            add { AddHandler(DoSearchEvent, value); }
            remove { RemoveHandler(DoSearchEvent, value); }
        }

        /// <summary>
        /// With bubble routing, handlers on the SearchBox and then on its ancestors all receive
        /// DoSearch.
        /// </summary>
        public static readonly RoutedEvent DoSearchEvent = EventManager.RegisterRoutedEvent("DoSearch", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBox));

        #endregion // Custom Events

        #region Private Methods

        private void RaiseDoSearchEvent()
        {
            // Empty text raises nothing. Reading _TextBox.Text here requires that the template has
            // already been applied.
            if (_TextBox.Text.Length > 0)
            {
                RaiseEvent(new RoutedEventArgs(SearchBox.DoSearchEvent));
            }
        }

        #endregion // Private Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets the text of the search text box
        /// </summary>
        public string Text
        {
            // A plain CLR property that forwards to the template text box. It is not a dependency
            // property, so it cannot be a binding target, and it throws before the template
            // exists.
            get
            {
                return _TextBox.Text;
            }
            set
            {
                _TextBox.Text = value;
            }
        }



        #endregion // Public Properties

        # region copied from ButtonBase

        /// <summary>
        /// Returns the ICommand that is executed with the search text when enter is pressed.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        #region Command Dependency Property(ButtonBase)

        public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand),
          typeof(SearchBox), new PropertyMetadata(null, CommandChanged));

        /// <summary>
        /// Runs on every Command change and receives both the old and the new value, so the old
        /// subscription can be dropped.
        /// </summary>
        private static void CommandChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            SearchBox sb = (SearchBox)d;
            sb.HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }
        /// <summary>
        /// The old command is unsubscribed first and then the new one is subscribed; a null new
        /// command leaves no subscription in place.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand, newCommand);
            }
            AddCommand(oldCommand, newCommand);
        }

        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            // Removal with a fresh method-group delegate succeeds because delegates compare equal
            // by target and method, which matches the delegate stored in canExecuteChangedHandler.
            oldCommand.CanExecuteChanged -= CanExecuteChanged;
        }

        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            // Kept in an instance field, so each SearchBox holds its own handler strongly.
            canExecuteChangedHandler = new EventHandler(CanExecuteChanged);
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
        }

        /// <summary>
        /// IsEnabled changes only when the command raises CanExecuteChanged, never at the moment a
        /// command is assigned. RoutedCommand.CanExecute also receives CommandTarget.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            if (this.Command != null)
            {
                RoutedCommand command = this.Command as RoutedCommand;

                // If a RoutedCommand
                if (command != null)
                {
                    this.IsEnabled = command.CanExecute(CommandParameter, CommandTarget);
                }
                // If a not RoutedCommand
                else
                {
                    this.IsEnabled = Command.CanExecute(CommandParameter);
                }
            }
        }

        #endregion // Command Dependency Property

        #region CommandTarget Dependency Property(ButtonBase)

        /// <summary>
        /// Read only by CanExecuteChanged, and only when Command is a RoutedCommand.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
          DependencyProperty.Register("CommandTarget", typeof(IInputElement),
            typeof(SearchBox), new PropertyMetadata((IInputElement)null));

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        #endregion // CommandTarget Dependency Property

        #region CommandParameter Dependency Property

        /// <summary>
        /// Used only to query CanExecute; Execute is given Text instead.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
          DependencyProperty.Register("CommandParameter", typeof(object),
        typeof(SearchBox), new PropertyMetadata((object)null));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        #endregion // CommandParameter Dependency Property

        #endregion // copied from ButtonBase
    }
}
