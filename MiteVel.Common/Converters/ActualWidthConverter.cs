/*
 * One-way value converter that subtracts a margin, given as the binding's ConverterParameter, from
 * a width.
 */
namespace MiteVel.Common.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public class ActualWidthConverter : IValueConverter
    {
        private const double MARGIN = 64;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double w = (double)value;
            double p = 0;
            try
            {
                // Parsed with the binding's culture; a missing or unparsable parameter leaves p at
                // 0, so the width passes through unchanged.
                p = System.Convert.ToDouble(parameter as string, culture);
            }
            catch (Exception)
            {
            }

            // Subtracts only when the width is larger: 300 with "64" gives 236, while 50 with "64"
            // stays 50 instead of going negative.
            return (w > p) ? (w - p) : w;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
