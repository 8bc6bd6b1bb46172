/*
 * Two radio buttons for touch screens. TouchRadioButton runs its Command as soon as a finger
 * touches it. SonyLiveTilesControl builds on it with tile data for its style: an item count as
 * text, a state string, a stock type and a Warning flag. The only property logic is the SonyState
 * callback, which keeps Warning in step with the state so the style can react to a single boolean.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    public class TouchRadioButton : RadioButton
    {
        public TouchRadioButton() {
            // Subscribed in the constructor, so every instance, SonyLiveTilesControl tiles
            // included, gets this touch handling.
            PreviewTouchDown += TouchRadioButton_PreviewTouchDown;
        }

        private void TouchRadioButton_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Command.Execute receives null, not CommandParameter, and CanExecute is not
            // consulted; the event is left unhandled, so the touch continues along the normal
            // input route.
            if (Command != null)
                Command.Execute(null);
        }
    }

    public class SonyLiveTilesControl : TouchRadioButton
    {
        public static readonly DependencyProperty WarningProperty;
        public bool Warning
        {
            get { return (bool)GetValue(WarningProperty); }
            set { SetValue(WarningProperty, value); }
        }
        private static void OnWarningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SonyItemsCountProperty;
        public string SonyItemsCount
        {
            get { return (string)GetValue(SonyItemsCountProperty); }
            set { SetValue(SonyItemsCountProperty, value); }
        }
        private static void OnSonyItemsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SonyStateProperty;
        public string SonyState
        {
            get { return (string)GetValue(SonyStateProperty); }
            set { SetValue(SonyStateProperty, value); }
        }
        private static void OnSonyStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so it recovers the instance from
            // d; any other type is ignored.
            SonyLiveTilesControl btn = d as SonyLiveTilesControl;
            if (btn != null)
            {
                string newState = e.NewValue as string;
                // A null state leaves Warning as it was; any non-null string sets Warning one way
                // or the other.
                if (newState != null)
                {
                    // The comparison ignores case: "Warning" or "WARNING" sets Warning to true,
                    // while "ok" or an empty string sets it to false.
                    if (newState.ToLowerInvariant() == "warning")
                        btn.Warning = true;
                    else
                        btn.Warning = false;
                }
            }
        }

        public static readonly DependencyProperty SonyStockTypeProperty;
        public SonyStockTypeEnum SonyStockType
        {
            get { return (SonyStockTypeEnum)GetValue(SonyStockTypeProperty); }
            set { SetValue(SonyStockTypeProperty, value); }
        }
        private static void OnSonyStockTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        static SonyLiveTilesControl()
        {
            // Warning is the only one of the four registered with an explicit default, false.
            WarningProperty = DependencyProperty.Register("Warning", typeof(bool), typeof(SonyLiveTilesControl), new UIPropertyMetadata(false, OnWarningPropertyChanged));
            SonyItemsCountProperty = DependencyProperty.Register("SonyItemsCount", typeof(string), typeof(SonyLiveTilesControl), new UIPropertyMetadata(OnSonyItemsCountPropertyChanged));
            SonyStateProperty = DependencyProperty.Register("SonyState", typeof(string), typeof(SonyLiveTilesControl), new UIPropertyMetadata(OnSonyStatePropertyChanged));
            SonyStockTypeProperty = DependencyProperty.Register("SonyStockType", typeof(SonyStockTypeEnum), typeof(SonyLiveTilesControl), new UIPropertyMetadata(OnSonyStockTypePropertyChanged));
            //This OverrideMetadata call tells the system that this element wants to provide
            //a style that is different than its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SonyLiveTilesControl), new FrameworkPropertyMetadata(typeof(SonyLiveTilesControl)));

        }
    }
}
