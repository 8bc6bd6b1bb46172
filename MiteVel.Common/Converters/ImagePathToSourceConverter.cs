/*
 * Turns a bare file name into a full path under a per-user asset folder, which is resolved and
 * created once when the class first loads. Convert prepends that folder to any non-empty string,
 * so "a.png" becomes the folder path followed by "a.png". Null, empty or non-string values give an
 * empty string.
 */
using System;
using System.Windows.Data;
using System.IO;

namespace MiteVel.Common.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ImagePathToSourceConverter : IValueConverter
    {

#pragma warning disable 0169

        private static string _VCProgramFilesPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "ContactAssets\\";
        private static string _VCProgramDataPath = GetUserDatapath();
        /// <summary>
        /// Static initializers run in textual order, so _VCProgramDataPath is already set when this
        /// copies it.
        /// </summary>
        private static string _contactXmlFilePath = _VCProgramDataPath;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret = string.Empty;
            string xValue = value as string;
            if (!String.IsNullOrEmpty(xValue))
            {
                ret = _contactXmlFilePath + xValue;
            }
            
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string GetUserDatapath()
        {
            string path = string.Empty;
            string root = string.Empty;

            try
            {
                ZalvaTec.KnownPath.KnownPathManager vkm = new ZalvaTec.KnownPath.KnownPathManager();
                root = vkm.GetKnownPath(ZalvaTec.KnownPath.KnownPathManager.PathEnum.LocalAppData);
                path = root + "\\Sony Corporation\\VAIO Care\\ContactAssets\\";

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch
            {
            }
            
            // If CreateDirectory throws, the path built just before it is still returned; if the
            // known-path lookup throws first, the result is an empty string.
            return path;
        }
    }
}
