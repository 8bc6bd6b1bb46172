/*
 * Turns System.Drawing images into WPF image sources by saving them into a memory stream and
 * decoding that stream with BitmapFrame.Create. Icons are written in their own icon format, while
 * Bitmap and any other non-null value are written as PNG; null converts to null. The same file
 * also holds StringToCursorStyleConverter, which picks a hand cursor for non-empty text.
 */
using System;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
namespace MiteVel.Common.Converters
{
    public class BitmapImageToImageSourceConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object objReturn = null;
            if (value is System.Drawing.Icon)
            {

                using (MemoryStream ms = new MemoryStream())
                {

                    System.Drawing.Icon objIcon;
                    objIcon = (System.Drawing.Icon)value;
                    objIcon.Save(ms);
                    // Rewinds to the start, because Save leaves the position at the end and the
                    // decoder reads from the current position.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    // BitmapCacheOption.OnLoad decodes the whole image immediately, so the frame
                    // stays usable after the using block disposes the stream.
                    objReturn = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                }
            }
            else if (value is System.Drawing.Bitmap)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Drawing.Bitmap objImg = (System.Drawing.Bitmap)value;
                    objImg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    objReturn = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            else if (value != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Any non-null value that is neither an Icon nor a Bitmap is cast to
                    // System.Drawing.Image; a value of any other type throws InvalidCastException
                    // here.
                    System.Drawing.Image objImg = (System.Drawing.Image)value;
                    objImg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    objReturn = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }


            return objReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();

        }

       
    }

    public class StringToCursorStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty string gives the arrow cursor and any other text gives the hand cursor; the
            // test goes through ToString, so values that are not strings are accepted too.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                return System.Windows.Input.Cursors.Arrow;
            }

            return System.Windows.Input.Cursors.Hand;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
