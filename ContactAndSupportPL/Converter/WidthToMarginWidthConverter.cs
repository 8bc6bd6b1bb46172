/*
 * Shrinks a bound width by the numeric converter parameter, but only when the width is larger than
 * it. For example, 300 with "40" gives 260, while 30 with "40" returns 30 unchanged.
 */
using System;
using System.Windows.Data;

namespace ContactAndSupportPL.Converter
{
    [ValueConversion(typeof(Double), typeof(Double))]
    public class WidthToMarginWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = (double)value;
            double paraWidth = 0;
            try
            {
                // Parsed with the binding culture; a non-string parameter becomes null and
                // converts to 0, and a parse failure also leaves 0, so the width comes back
                // unchanged.
                paraWidth = System.Convert.ToDouble(parameter as string, culture);
            }
            catch (Exception)
            {
            }
            return (width > paraWidth ? width - paraWidth : width);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
