/*
 * Shows a site's hours as start and end joined by a bare hyphen, such as "09:00-17:30", or a
 * single "-" when the bound value is null.
 */
using System;
using Evvoto.Mobile.Core.Models.Api;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class SiteToOpeningTimeDisplay : IValueConverter
    {
        #region Construtors

        public SiteToOpeningTimeDisplay()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var castValue = (ApiSiteTime)value;
            // The strings are joined without parsing, so the model's text appears unchanged.
            return castValue == null ? "-" : castValue.startTime + "-" + castValue.endTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
