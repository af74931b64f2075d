/*
 * Text counterpart of the status colour check: "Open" when the current time lies strictly between
 * the start and end, otherwise "Closed". A null value also gives "Closed". Times are read as HH:mm
 * in the invariant culture on today's date, and text in any other shape throws FormatException.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using Evvoto.Mobile.Core.Models.Api;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class SiteToOpeningStatusDisplayConverter : IValueConverter
    {
        #region Construtors

        public SiteToOpeningStatusDisplayConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var castValue = (ApiSiteTime)value;
            if (castValue == null)
            {
                return "Closed";
            }

            var startTime = DateTime.ParseExact(castValue.startTime, "HH:mm", CultureInfo.InvariantCulture);
            var endTime = DateTime.ParseExact(castValue.endTime, "HH:mm", CultureInfo.InvariantCulture);

            // Example: with hours of 09:00 to 17:30, the result is Open at 12:15 and Closed at
            // 18:00. An overnight range such as 22:00 to 02:00 never gives Open.
            if (DateTime.Now > startTime && DateTime.Now < endTime)
            {
                return "Open";
            }

            return "Closed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
