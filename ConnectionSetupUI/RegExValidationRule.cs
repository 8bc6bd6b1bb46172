/*
 * WPF validation rule for text input. Empty or null input passes. Input that does not match the
 * case-insensitive regex fails with ErrorInvalid. An eight-character match whose checksum fails is
 * still reported valid, but with ErrorIncorrect as its content.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace ConnectionSetupUI
{
    public class RegexValidationRule : ValidationRule
    {
        private string _pattern;
        private Regex _regex;
        public string Pattern
        {
            get { return _pattern; }

            set
            {
                _pattern = value;
                // The regex is rebuilt each time Pattern is set. Validate depends on Pattern
                // having been assigned first.
                _regex = new Regex(_pattern, RegexOptions.IgnoreCase);
            }
        }

        public string ErrorInvalid
        {
            get;
            set;
        }
        public string ErrorIncorrect
        {
            get;
            set;
        }

        public override ValidationResult Validate(object value, CultureInfo ultureInfo)
        {
            if (value == null || String.IsNullOrEmpty(value.ToString()))
            {
                return new ValidationResult(true, null);
            }

            if (!_regex.Match(value.ToString()).Success)
            {
                return new ValidationResult(false, ErrorInvalid);
            }

            // The checksum is tested only when the text is exactly eight characters long. Other
            // lengths that match the regex pass with no message.
            if ((value.ToString().Length == 8) && (!ValidateChecksum(value.ToString()))) 
            {
                return new ValidationResult(true, ErrorIncorrect);
            }

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// Weights the digits from the left 3,1,3,1,… and requires the total to be a multiple of
        /// 10. For example, 12345670 gives 3+2+9+4+15+6+21+0 = 60, which passes. Convert.ToInt32
        /// throws if the text is not an integer.
        /// </summary>
        public static bool ValidateChecksum(string pin)
        {
            int iPin = Convert.ToInt32(pin);
            int sum=0;
            sum += (3 * ((iPin / 10000000) % 10));
            sum += ((iPin /1000000) %10);
            sum += (3 * ((iPin / 100000) % 10));
            sum += ((iPin /10000) %10);
            sum += (3 * ((iPin / 1000) % 10));
            sum += ((iPin /100) %10);
            sum += (3 * ((iPin / 10) % 10));
            sum += ((iPin /1) %10);

            return 0 == sum % 10;
        }

    }
}
