/*
 * Gives WebBrowser a bindable address: WebBrowser.Source is a plain property, so this attached
 * string property forwards each new value into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    public static class WebBrowserHelper
    {
        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserHelper),
            new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        private static void BindableSourcePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = d as WebBrowser;
            // Setting the property on anything other than a WebBrowser stores the value and does
            // nothing else.
            if (browser != null)
            {
                string uri = e.NewValue as string;
                // Null or empty clears the browser's Source instead of building a Uri.
                if (String.IsNullOrEmpty(uri))
                {
                    browser.Source = null;
                    return;
                }

                // RelativeOrAbsolute accepts both "page.html" and full addresses, while a string
                // that is not a valid URI makes the Uri constructor throw. The callback runs only
                // when the value changes, so setting the same string again does not navigate
                // again.
                browser.Source = new Uri(uri, UriKind.RelativeOrAbsolute);
            }
        }
    }
}
