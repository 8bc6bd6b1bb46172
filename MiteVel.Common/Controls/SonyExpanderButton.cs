/*
 * Toggle button whose look comes from a default style keyed by its own type, with three bindable
 * settings for that style: the caption text, the margin around it and a cap on its width.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MiteVel.Common.Controls
{
    public class SonyExpanderButton : ToggleButton
    {
        public static readonly DependencyProperty ButtonTextProperty;
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); } 
            set { SetValue(ButtonTextProperty, value); }
        }

        public static readonly DependencyProperty TextMarginProperty;
        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); } 
            set { SetValue(TextMarginProperty, value); }
        }

        public static readonly DependencyProperty TextMaxWidthProperty;
        public double TextMaxWidth
        {
            get { return (double)GetValue(TextMaxWidthProperty); } 
            set { SetValue(TextMaxWidthProperty, value); }
        }

        static SonyExpanderButton()
        {
            // Null metadata gives ButtonText a default of null.
            ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(SonyExpanderButton), null);
            // Thickness arguments are left, top, right, bottom, so the default margin is 16 left,
            // 8 top, 0 right and 6 bottom.
            TextMarginProperty = DependencyProperty.Register("TextMargin",typeof(Thickness), typeof(SonyExpanderButton),new PropertyMetadata(new Thickness(16, 8, 0, 6)));
            // PositiveInfinity means there is no width limit until a value is set.
            TextMaxWidthProperty = DependencyProperty.Register("TextMaxWidth", typeof(double), typeof(SonyExpanderButton), new PropertyMetadata(double.PositiveInfinity));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SonyExpanderButton), new FrameworkPropertyMetadata(typeof(SonyExpanderButton)));
        }
    }
}
