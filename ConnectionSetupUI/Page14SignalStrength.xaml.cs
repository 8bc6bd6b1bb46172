/*
 * Maps a bound signal-strength value to a relative image path for display. Conversion runs one way
 * only.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ConnectionSetupBL;
using Localization;

namespace ConnectionSetupUI
{
    public class SignalStrengthConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value's text is inserted as it is, so a value of 3 yields
            // Assets\connectivity-3.png. A null value falls back to the level-0 image.
            if (value != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(@"Assets\connectivity-");
                sb.Append(value);
                sb.Append(".png");
                return sb.ToString();
            }
            else 
            {
                return @"Assets\connectivity-0.png";
            }
        }

        /// <summary>
        /// Converting back to the source is not supported and always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
}
