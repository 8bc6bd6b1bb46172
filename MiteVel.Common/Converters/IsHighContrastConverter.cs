/*
 * Returns true, whatever the bound value, while a high-contrast theme with a non-white window
 * colour is active; this matches the test HighContrastCollapsedConverter uses to collapse
 * elements.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace MiteVel.Common.Converters
{
    public class IsHighContrastConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return SystemParameters.HighContrast && (SystemColors.WindowColor != Colors.White);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
