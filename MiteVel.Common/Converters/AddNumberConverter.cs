/*
 * One-way converter that adds the number in ConverterParameter to an int or double source value.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MiteVel.Common.Converters
{
    // Add an integer or double to the converters source
    public class AddNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int number;
                // int.TryParse uses the current culture, so value 5 with "3" returns 8. An
                // unparsable parameter falls through to the exception below, because an int is not
                // a double.
                if (int.TryParse((string)parameter, out number))
                {
                    return (int)value + number;
                }
            }

            if (value is double)
            {
                double number;
                // Parsed with the invariant culture and NumberStyles.Any, so "0.5" works under any
                // locale: 2.5 plus "0.5" returns 3.0.
                if (double.TryParse((string)parameter, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out number))
                {
                    return (double)value + number;
                }
            }

            // Reached for any other value type, or when the parameter does not parse.
            throw new ArgumentException("Expected integer or double arguments.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        } 
    }
}
