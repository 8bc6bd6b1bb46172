/*
 * Two one-way converters for bool values: one maps true to Visible and false to Hidden, and the
 * other maps a bool to localized Yes or No text.
 */
namespace MiteVel.Common.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using WelbeLio.Localization;
    using static WelbeLio.App.AppCore;

    public class BoolToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Hidden, unlike Collapsed, keeps the element's layout space when the value is false.
            return ((bool)value == true) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The localization service is fetched from ApplicationService on every conversion
            // rather than stored.
            ILocalizationService localizer = ApplicationService.GetInstanceOf<ILocalizationService>();

            if ((bool)value == false)
            {
                // False reads the resource "TextString_No" and true reads "TextString_Yes";
                // ToString turns whatever the service returns into the displayed text.
                return localizer.GetLocalizedResource(string.Empty, "TextString_No").ToString();
            }
            else
            {
                return localizer.GetLocalizedResource(string.Empty, "TextString_Yes").ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
