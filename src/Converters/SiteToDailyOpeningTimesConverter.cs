/*
 * Shows a site's hours as the start and end strings joined by " - ", for example "09:00 - 17:30".
 * The strings are used as they are, without parsing.
 */
using System;
using System.Reactive.Linq;
using Evvoto.Mobile.Core.Models;
using Evvoto.Mobile.Core.Models.Api;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class SiteToDailyOpeningTimesConverter : IValueConverter
    {
        #region Construtors

        public SiteToDailyOpeningTimesConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var castValue = (ApiSiteTime)value;
            // There is no null check here, unlike the other site time converters, so a null value
            // throws instead of showing a placeholder.
            return castValue.startTime + " - " + castValue.endTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
