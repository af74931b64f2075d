/*
 * Colours a site's status for the current moment: green #00FF00 when now lies strictly between the
 * start and end, otherwise red #FF0000. Both times are parsed as HH:mm in the invariant culture;
 * ParseExact fills in today's date, so they can be compared with DateTime.Now.
 */
using System;
using System.Globalization;
using Evvoto.Mobile.Core.Models.Api;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class SiteToOpeningStatusColourConverter : IValueConverter
    {
        #region Construtors

        public SiteToOpeningStatusColourConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var castValue = (ApiSiteTime)value;
            if (castValue == null)
            {
                return "#FF0000";
            }

            // Text that does not match HH:mm throws FormatException.
            var startTime = DateTime.ParseExact(castValue.startTime, "HH:mm", CultureInfo.InvariantCulture);
            var endTime = DateTime.ParseExact(castValue.endTime, "HH:mm", CultureInfo.InvariantCulture);

            // The bounds are strict, so at the exact start or end instant the colour is red. A
            // range that ends past midnight, such as 22:00 to 02:00, never shows green.
            if (DateTime.Now > startTime && DateTime.Now < endTime)
            {
                return "#00FF00";
            }

            return "#FF0000";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
