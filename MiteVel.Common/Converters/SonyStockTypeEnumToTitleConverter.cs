/*
 * Produces a localized tile title from an enum value. It picks one resource key per member, then
 * looks that key up through the localization service obtained from the application service
 * locator. Only one-way binding is supported.
 */
using System;
using System.Text;
using System.Windows.Data;
using WelbeLio.Localization;
using static WelbeLio.App.AppCore;
using MiteVel.Common.Controls;

namespace MiteVel.Common.Converters
{
    public class SonyStockTypeEnumToTitleConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string resKey = "";

            // A null value throws here on unboxing.
            SonyStockTypeEnum sonyEnum = (SonyStockTypeEnum)value;

            switch (sonyEnum)
            {
                // Key numbering does not follow declaration order: Performance uses suffix _2 and
                // SystemSettings uses _4.
                case (SonyStockTypeEnum.Messages):
                    resKey = "02.00_DynamicTile_1";
                    break;
                case (SonyStockTypeEnum.Performance):
                    resKey = "02.00_DynamicTile_2";
                    break;
                case (SonyStockTypeEnum.Security):
                    resKey = "02.00_DynamicTile_3";
                    break;
                case (SonyStockTypeEnum.SystemSettings):
                    resKey = "02.00_DynamicTile_4";
                    break;
            }
            ILocalizationService localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            return localizationService.GetLocalizedResource<string>(string.Empty, resKey);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
