/*
 * Hides list entries whose contact id is Manual or the warranty id and shows all others; the
 * conversion works one way only, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ContactAndSupportAPI;

namespace ContactAndSupportPL.Converter
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class ContactIdToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a null value or any value that is not a ContactId
            // throws.
            ContactId detailPagetype = (ContactId)value;
            if(detailPagetype == ContactId.Manual || detailPagetype == ContactId.SonyWarranty)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
