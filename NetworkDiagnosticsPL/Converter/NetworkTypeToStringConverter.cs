using System;
using System.Windows.Data;
using WelbeLio.App;
using WelbeLio.Localization;


namespace NetworkDiagnosticsPL.Converter
{
    /// <summary>
    /// change network type to its localized string if it matches. an empty string is returned if no match.
    /// </summary>
    [ValueConversion( typeof( string ), typeof( string ) )]
    public class NetworkTypeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// convert the network type string ("work", "public", "home" or "private") to the localized string
        /// </summary>
        /// <param name="value">value of the source-network-type</param>
        /// <param name="targetType">general targettype</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>the localized string if succefully converted or an empty string</returns>
        object IValueConverter.Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // A non-string value is treated like null or empty, so any binding source that is not
            // a string shows an empty label.
            if ( string.IsNullOrEmpty( value as string ) )
                return string.Empty;

            // The service is resolved on every conversion, so the converter needs the application
            // service to be set up before any binding evaluates.
            ILocalizationService locService =
                AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

            // convert (new) network tab "work" to string
            if ( ( ( string )value ).Equals( NetworkCategory.Work.ToString() ) )
            {
                // Matching is ordinal and case-sensitive against the enum name, so "work" in lower
                // case falls through to the empty result.
                return ( string )locService.GetLocalizedResource( "NetworkDiagnostics", "MapComputerWorkLocation" );
            }
            // convert (new) network tab "public" to string
            else if( ( ( string )value ).Equals( NetworkCategory.Public.ToString() ) )
            {
                return ( string )locService.GetLocalizedResource( "NetworkDiagnostics", "MapComputerPublicLocation" );
            }
            // convert (new) network tab "home" to string
            else if ( ( ( string )value ).Equals( NetworkCategory.Home.ToString() ) )
            {
                return ( string )locService.GetLocalizedResource( "NetworkDiagnostics", "MapComputerHomeLocation" );
            }
            // convert (new) network tab "private" to string
            else if ( ( ( string )value ).Equals( NetworkCategory.Private.ToString() ) )
            {
                // The resource keys must exist under the "NetworkDiagnostics" plugin name
                // registered in ConfigureLocalization, or the lookup has nothing to return.
                return ( string )locService.GetLocalizedResource( "NetworkDiagnostics", "MapComputerPrivateLocation" );
            }

            // Unknown categories fall back to an empty string instead of the raw value, so the
            // label is hidden rather than shown untranslated.
            return string.Empty;
        }

        /// <summary>
        /// converting back is not supported
        /// </summary>
        /// <param name="value">value which is changed</param>
        /// <param name="targetType">general targetType</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>not used</returns>
        object IValueConverter.ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Bindings using this converter must be one-way; a two-way binding would throw here on
            // update.
            throw new NotImplementedException();
        }

        #endregion
    }
}
