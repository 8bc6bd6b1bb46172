/*
 * Turns a binding's collection of validation errors into one display string, with one line per
 * error that has content. Any other value, including null, yields an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace ConnectionSetupUI
{
    internal class ValidationErrorToMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder sb = new StringBuilder();
            ReadOnlyCollection<ValidationError> errors = value as ReadOnlyCollection<ValidationError>;
            if (errors != null)
            {
                // Errors with null content are skipped. Each kept message ends with a line break,
                // including the last one.
                foreach (ValidationError error in errors.Where(error => error.ErrorContent != null))
                {
                    sb.AppendLine(error.ErrorContent.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converting back is not supported and always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }  
    }
}
