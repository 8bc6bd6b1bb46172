/*
 * Hides a bound element while a high-contrast theme with a non-white window colour is active,
 * ignoring the bound value; IsHighContrastConverter applies the same test but returns a boolean.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MiteVel.Common.Converters
{
    public class HighContrastCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // High-contrast themes with a white window background keep the element visible.
            if (SystemParameters.HighContrast && (SystemColors.WindowColor != Colors.White))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
