using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MiteVel.Common.Controls
{
    [TemplatePart(Name = "PART_ShowPopupButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_SuggestionsPopup", Type = typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = "PART_InputTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_SuggestionList", Type = typeof(System.Windows.Controls.Image))]
    public class AutoCompleteTextBox : System.Windows.Controls.Control
    {
        #region Private variables
        /// <summary>
        /// These are set only in OnApplyTemplate; handlers that run before a template is applied
        /// find them null.
        /// </summary>
        protected TextBox _InputTextBox;
        protected Button _ShowPopupButton;
        protected ListView _SuggestionList;
        protected Popup _SuggestionsPopup;
        #endregion
        #region Dependency Property Definitions

        public static readonly DependencyProperty InitialTextProperty = DependencyProperty.Register("InitialText",
                                                                                                    typeof (string),
                                                                                                    typeof (
                                                                                                        AutoCompleteTextBox));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
                                                                                             typeof (string),
                                                                                             typeof (AutoCompleteTextBox
                                                                                                 ));

        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof (object), typeof (AutoCompleteTextBox));


        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof (IEnumerable), typeof (AutoCompleteTextBox));

        public static readonly DependencyProperty FilteredItemsSourceProperty =
            DependencyProperty.Register("FilteredItemsSource", typeof (IEnumerable), typeof (AutoCompleteTextBox));

        public static readonly DependencyProperty TextMemberPathProperty =
            DependencyProperty.Register("TextMemberPath", typeof (string), typeof (AutoCompleteTextBox));

        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register("MaxDropDownHeight", typeof (double), typeof (AutoCompleteTextBox));

        public static readonly DependencyProperty SuggestionMemberPathProperty =
            DependencyProperty.Register("SuggestionMemberPath", typeof (string), typeof (AutoCompleteTextBox));

        #endregion

        public event EventHandler<SelectedValueChangedEventArgs> SelectedValueChanged;



        #region private variables
        protected bool _bClearInitialText;
        protected bool _bLastEventWasFromMouse;
        protected bool _bResetingInitialText;

        #endregion

        #region DependencyProperty Wrapper properties

        public string InitialText
        {
            get { return (string)GetValue(InitialTextProperty); }
            set { SetValue(InitialTextProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Gets/sets the selected value.
        /// </summary>
        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// The data object to use for the pop-up suggestion list
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// "Filtered" data object to use for the pop-up suggestion list
        /// </summary> 
        public IEnumerable FilteredItemsSource
        {
            get { return (IEnumerable)GetValue(FilteredItemsSourceProperty); }
            set { SetValue(FilteredItemsSourceProperty, value); }
        }

        /// <summary>
        /// When populating the main text box this property
        /// defines which string to use. If not set then the
        /// objects ToString() method is used
        /// </summary>
        public string TextMemberPath
        {
            get { return (string)GetValue(TextMemberPathProperty); }
            set { SetValue(TextMemberPathProperty, value); }
        }

        /// <summary>
        /// When populating the suggestion list, this property
        /// defines which string to use from each object. If
        /// not set then the objects ToString() method is used.
        /// </summary>
        public string SuggestionMemberPath
        {
            get { return (string)GetValue(SuggestionMemberPathProperty); }
            set { SetValue(SuggestionMemberPathProperty, value); }
        }

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }


        /// <summary>
        /// A reference to the TextBox whic hwould show the data to enter
        /// </summary>
        public TextBox InputTextBox
        {
            get { return _InputTextBox; }
        }

        /// <summary>
        /// A reference to the Suggestion ListBox of items to select from
        /// </summary>
        public ListView SuggestionListView
        {
            get { return _SuggestionList; }
        }

        #endregion

        /// <summary>
        /// Points the default style lookup at this type, so the control's template must supply all
        /// four PART_ elements.
        /// </summary>
        static AutoCompleteTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (AutoCompleteTextBox),
                                                     new FrameworkPropertyMetadata(typeof (AutoCompleteTextBox)));
        }

        /// <summary>
        /// A double dependency property defaults to 0, so 0 here means the caller never set it and
        /// 200 is used instead.
        /// </summary>
        public AutoCompleteTextBox()
        {
            //setting defaults if these properties aren't set by the user when intializing
            if (MaxDropDownHeight == 0)
            {
                MaxDropDownHeight = 200;
            }

            //removing focus ability from the control itself - it'll be delegated to the textbox
            Focusable = false;
        }

        /// <summary>
        /// Each required part is looked up in turn, and a missing one throws at once. The
        /// placeholder text is written before TextChanged is attached, so that write does not open
        /// the suggestion list. Text is cleared so the placeholder is never reported as the entered
        /// value.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _ShowPopupButton = Template.FindName("PART_ShowPopupButton", this) as Button;

            if (_ShowPopupButton == null)
            {
                throw new MissingMemberException("AutoCompleteTextBox template is missing member PART_ShowPopupButton");
            }

            _InputTextBox = Template.FindName("PART_InputTextBox", this) as TextBox;

            if (_InputTextBox == null)
            {
                throw new MissingMemberException("AutoCompleteTextBox template is missing member PART_InputTextBox");
            }

            if (!string.IsNullOrEmpty(InitialText))
            {
                _InputTextBox.Text = InitialText;
                _bClearInitialText = true;
                Text = null;
            }

            //got to set this in code, if the control itself isn't visible
            //the user wouldn't be able to type anything at all in the text box
            _InputTextBox.Focusable = true;

            _SuggestionsPopup = Template.FindName("PART_SuggestionsPopup", this) as Popup;

            if (_SuggestionsPopup == null)
            {
                throw new MissingMemberException("AutoCompleteTextBox template is missing member PART_SuggestionsPopup");
            }

            _SuggestionList = Template.FindName("PART_SuggestionList", this) as ListView;

            if (_SuggestionList == null)
            {
                throw new MissingMemberException("AutoCompleteTextBox template is missing member PART_SuggestionList");
            }

            //event handling
            _ShowPopupButton.Click += new RoutedEventHandler(_ShowPopupButton_Click);
            _InputTextBox.TextChanged += new TextChangedEventHandler(_InputTextBox_TextChanged);
            _InputTextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(_InputTextBox_GotKeyboardFocus);
            _InputTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(_InputTextBox_LostKeyboardFocus);
            _InputTextBox.PreviewKeyDown += new KeyEventHandler(_InputTextBox_PreviewKeyDown);

            _SuggestionsPopup.Closed += new EventHandler(SuggestionsPopup_Closed);

            _SuggestionList.LostFocus += new RoutedEventHandler(SuggestionList_LostFocus);
            _SuggestionList.Loaded += new RoutedEventHandler(SuggestionList_Loaded);
            _SuggestionList.SelectionChanged += new SelectionChangedEventHandler(SuggestionList_SelectionChanged);
        }

        private void SuggestionList_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Capture is held only while the list is open; it is let go here so other controls get the
        /// mouse again.
        /// </summary>
        private void SuggestionsPopup_Closed(object sender, EventArgs e)
        {
            Mouse.Capture(null);
        }

        /// <summary>
        /// The flag tells SuggestionList_SelectionChanged that this change came from a click, so
        /// the clicked item is copied into the text box.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            Point focus = e.GetPosition(this);

            //keep track of whether the actual event was raised by the mouse
            _bLastEventWasFromMouse = true;

            // A click that lands outside both this control and the list closes the list.
            if (InputHitTest(focus) == null && _SuggestionList.InputHitTest(focus) == null)
            {
                Mouse.Capture(null);
                _SuggestionsPopup.IsOpen = false;
            }

            // A click inside the text box also closes the list, so the user can edit the text.
            if (_InputTextBox.InputHitTest(focus) != null)
            {
                Mouse.Capture(null);
                _SuggestionsPopup.IsOpen = false;
            }
            else
            {
                // Capture is let go and then taken again for the whole subtree. This keeps list
                // clicks working, and the next click outside still arrives here so the list can be
                // closed.
                if (_SuggestionsPopup.IsOpen)
                {
                    Mouse.Capture(null);
                    Mouse.Capture(this, CaptureMode.SubTree);
                }
            }

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            _bLastEventWasFromMouse = true;

            if (_SuggestionsPopup.IsOpen)
            {
                Mouse.Capture(null);
                Mouse.Capture(this, CaptureMode.SubTree);
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Arrow keys only move the highlight; they never write to the text box. Only Return or a
        /// mouse pick copies an item into it.
        /// </summary>
        private void _InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                //keep track of whether the actual event was raised by the mouse
                _bLastEventWasFromMouse = false;

                switch (e.Key)
                {
                    // Return applies the highlighted item and always raises SelectedValueChanged,
                    // with null if nothing is highlighted.
                    case Key.Return:
                    {
                        e.Handled = true;
                        object objSelected = SetTextBoxToSelectedItem();
                        if (SelectedValueChanged != null)
                            SelectedValueChanged(this, new SelectedValueChangedEventArgs(objSelected));
                    }
                        break;
                    // Tab and Escape close the list but are left unhandled, so focus moves on and
                    // Escape still reaches other handlers.
                    case Key.Tab:
                        _SuggestionsPopup.IsOpen = false;
                        e.Handled = false;
                        break;
                    // Clamped to the list: with 3 items, index -1 becomes 0 and index 2 stays at
                    // 2. The key is always handled so the caret does not move.
                    case Key.Down:
                        if (_SuggestionsPopup.IsOpen && _SuggestionList.Items.Count > 0)
                        {
                            //go to next item, ensuring we never push the selection out of bounds
                            _SuggestionList.SelectedIndex = Math.Max(0,
                                                                     Math.Min(_SuggestionList.SelectedIndex + 1,
                                                                              _SuggestionList.Items.Count - 1));
                            _SuggestionList.ScrollIntoView(_SuggestionList.SelectedItem);
                        }

                        e.Handled = true;
                        break;
                    // Index 0 stays at 0, and -1 (nothing highlighted) becomes 0 as well.
                    case Key.Up:
                        if (_SuggestionsPopup.IsOpen && _SuggestionList.Items.Count > 0)
                        {
                            //go to previous item, ensuring we never push the selection out of bounds
                            _SuggestionList.SelectedIndex = Math.Max(0,
                                                                     Math.Min(_SuggestionList.SelectedIndex - 1,
                                                                              _SuggestionList.Items.Count - 1));
                            _SuggestionList.ScrollIntoView(_SuggestionList.SelectedItem);
                        }

                        e.Handled = true;
                        break;
                    case Key.Escape:
                        _SuggestionsPopup.IsOpen = false;
                        e.Handled = false;
                        break;
                    // Any other key edits the text, so a stored selection no longer matches and is
                    // cleared, and listeners get null.
                    default:
                        if (SelectedValue != null)
                        {
                            SelectedValue = null;
                            if (SelectedValueChanged != null)
                                SelectedValueChanged(this, new SelectedValueChangedEventArgs(null));
                        }

                        e.Handled = false;
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Skips exactly one change: the one made when the placeholder is swapped in or out in
        /// code.
        /// </summary>
        private void _InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bResetingInitialText)
            {
                _bResetingInitialText = false;
                return;
            }

            PopulateAndSuggestionPopup(true);
        }

        /// <summary>
        /// The skip flag is set before the text is cleared, so clearing it does not filter the list
        /// against an empty string.
        /// </summary>
        private void _InputTextBox_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            //clear the initial text to make it ready for entry
            if (_bClearInitialText)
            {
                _bResetingInitialText = true;
                _InputTextBox.Text = "";
                _bClearInitialText = false;
            }
        }

        /// <summary>
        /// The placeholder comes back only when nothing was typed. The list stays open if focus or
        /// the mouse is still in it, so a click on a suggestion can still land.
        /// </summary>
        private void _InputTextBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Text ) && !string.IsNullOrEmpty(InitialText))
                {
                    _bClearInitialText = true;
                    _bResetingInitialText = true;
                    _InputTextBox.Text = InitialText;
                }

                if (!_SuggestionsPopup.IsOpen || _SuggestionsPopup.IsKeyboardFocusWithin ||
                    _SuggestionsPopup.IsMouseOver) return;

                _SuggestionsPopup.IsOpen = false;
            }
            catch
            {
            }
        }

        private void SuggestionList_LostFocus(object sender, RoutedEventArgs e)
        {
            //The user shouldn't really have to check for focus inside our control,
            //so we'll handle it silently here as well
            if (!_SuggestionList.IsKeyboardFocusWithin)
            {
                _SuggestionsPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// The flag is reset after each change, so one click applies one selection. Handlers here
        /// run only for mouse picks and only report a non-null item.
        /// </summary>
        private void SuggestionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //if the last event was not fired because of the mouse, we don't want to set the text in the textbox
                //otherwise user can't scroll correctly through the list of suggestions
                if (_bLastEventWasFromMouse)
                {
                    object objSelected = SetTextBoxToSelectedItem();

                    if (SelectedValueChanged != null && objSelected != null)
                        SelectedValueChanged(this, new SelectedValueChangedEventArgs(objSelected));
                }
                _bLastEventWasFromMouse = false;
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Toggles the list. When opening, every item is shown with no filter, so this works even
        /// when the text box is empty.
        /// </summary>
        private void _ShowPopupButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_SuggestionsPopup.IsOpen)
            {
                PopulateAndSuggestionPopup(false);
            }
            else
            {
                _SuggestionsPopup.IsOpen = false;
            }

            _bLastEventWasFromMouse = false;
        }

        /// <summary>
        /// Returns the highlighted item, or null. When it returns null, the text and the list are
        /// left as they were. The caret goes to the end so typing goes on after the filled-in text.
        /// </summary>
        private object SetTextBoxToSelectedItem()
        {
            SelectedValue = _SuggestionList.SelectedItem;

            if (SelectedValue != null)
            {
                //retrieve the string to show in the textbox from the selected object
                if (!string.IsNullOrEmpty(TextMemberPath))
                {
                    PropertyInfo pi = SelectedValue.GetType().GetProperty(TextMemberPath);
                    object objText = pi != null ? pi.GetValue(SelectedValue, null) : SelectedValue;
                    _InputTextBox.Text = objText != null ? objText.ToString() : "";
                }
                else
                {
                    _InputTextBox.Text = SelectedValue.ToString();
                }

                Text = _InputTextBox.Text;

                _SuggestionsPopup.IsOpen = false;
                _InputTextBox.SelectionStart = _InputTextBox.Text.Length;
            }

            return SelectedValue;
        }

        /// <summary>
        /// When bFilterSuggestionList is true, only rows whose text starts with the typed text are
        /// kept; when false, every non-null row is kept.
        /// </summary>
        private void PopulateAndSuggestionPopup(bool bFilterSuggestionList)
        {
            try
            {
                //suggestion box is only populated for user-actions, not when a property changes a value
                _bLastEventWasFromMouse = false;
                // Cleared first, so any early return leaves the list empty rather than showing
                // stale matches.
                FilteredItemsSource = null;

                // Only the filtering path needs focus; the button path always goes on.
                if (bFilterSuggestionList && !_InputTextBox.IsFocused && !IsFocused && !_SuggestionList.IsFocused)
                {
                    //the event is for some reason fired before setting the focus..?
                    //we'll just return silently to avoid any other exceptions then..
                    return;
                }

                //assigning Text - so we're able to bind the actual input value - since the textbox by default only
                //updates the source once the control loses focus
                Text = _InputTextBox.Text;

                // Text that is empty or only spaces closes the list and drops the selection
                // instead of matching every row.
                if (ItemsSource == null || (bFilterSuggestionList && string.IsNullOrEmpty(_InputTextBox.Text.Trim())))
                {
                    _SuggestionsPopup.IsOpen = false;
                    SelectedValue = null;
                    return;
                }

                //get the PropertyInfo of the property (if set) to use for retrieving the text to populate our textbox
                PropertyInfo TextReflectionProperty = null;
                // The property is looked up again for each row, because rows may be of different
                // types.
                string sResultString = string.Empty;

                //add all the suggestions to the list so we're able to sort them
                List<object> suggestions = new List<object>();

                foreach (object row in ItemsSource)
                {
                    //ignore the row entirely if it's null
                    if (row != null)
                    {
                        //get text from reflected property - so we're able to set the text in the actual textbox
                        //and use it for our suggestion list
                        if (!string.IsNullOrEmpty(TextMemberPath))
                        {
                            TextReflectionProperty = row.GetType().GetProperty(TextMemberPath);
                        }

                        sResultString = "";

                        if (TextReflectionProperty != null)
                        {
                            object objTmp = TextReflectionProperty.GetValue(row, null);
                            if (objTmp != null)
                            {
                                sResultString = objTmp.ToString();
                            }
                        }
                        else
                        {
                            sResultString = row.ToString();
                        }

                        // The match ignores case and is anchored at the start of the text, with
                        // the typed text trimmed: " ab" matches "Abc" but not "Cab". When
                        // filtering, rows whose text is null or empty never match.
                        if (bFilterSuggestionList)
                        {
                            if (!string.IsNullOrEmpty(sResultString))
                            {
                                if (sResultString.StartsWith(Text.Trim(), StringComparison.OrdinalIgnoreCase))
                                {
                                    suggestions.Add(row);
                                }
                            }
                        }
                        else
                        {
                            suggestions.Add(row);
                        }
                    }
                }

                //sorting our auto-complete suggestion list..
                suggestions.Sort(new SuggestionComparison(TextMemberPath));

                //if we have any suggestions we'll show the usercontrol
                //otherwise we'll hide it
                if (suggestions.Count > 0)
                {
                    // SelectedIndex -1 leaves nothing highlighted, so the first Down picks index
                    // 0. The change event this raises does not alter the text, because the mouse
                    // flag was cleared above.
                    _SuggestionsPopup.IsOpen = true;
                    FilteredItemsSource = suggestions;
                    _SuggestionList.SelectedIndex = -1;
                }
                else
                {
                    _SuggestionsPopup.IsOpen = false;
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// SuggestedObject is null when a typed key cleared the selection, or when Return was pressed
    /// with nothing highlighted.
    /// </summary>
    public class SelectedValueChangedEventArgs : EventArgs
    {
        public object SuggestedObject;

        public SelectedValueChangedEventArgs(object data)
        {
            SuggestedObject = data;
        }
    }

    /// <summary>
    /// Orders rows by their TextMemberPath value, or by ToString when no path is set or the type
    /// lacks that property. Uses culture-sensitive string.Compare.
    /// </summary>
    internal class SuggestionComparison : IComparer<object>
    {
        public string TextMemberPath = "";

        public SuggestionComparison(string textMemeberPath)
        {
            TextMemberPath = textMemeberPath;
        }

        #region IComparer<object> Members

        public int Compare(object x, object y)
        {
            try
            {
                // Two nulls are equal. Any exception while reading either value makes the pair
                // compare equal.
                if (x == null && y == null) return 0;

                PropertyInfo MyTypeProperty = null;
                string sX = "";
                string sY = "";

                if (!string.IsNullOrEmpty(TextMemberPath))
                {
                    MyTypeProperty = x.GetType().GetProperty(TextMemberPath);
                }

                if (MyTypeProperty != null)
                {
                    sX = MyTypeProperty.GetValue(x, null).ToString();
                }
                else
                {
                    sX = x.ToString();
                }

                if (!string.IsNullOrEmpty(TextMemberPath))
                {
                    MyTypeProperty = y.GetType().GetProperty(TextMemberPath);
                }

                if (MyTypeProperty != null)
                {
                    sY = MyTypeProperty.GetValue(y, null).ToString();
                }
                else
                {
                    sY = y.ToString();
                }

                return string.Compare(sX, sY);
            }
            catch
            {
            }

            return 0;
        }

        #endregion
    }
}
