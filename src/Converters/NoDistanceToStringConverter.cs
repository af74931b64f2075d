/*
 * Formats a distance for display in miles, rounded to two decimals, and shows exactly zero as an
 * empty string; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class NoDistanceToStringConverter : IValueConverter
    {
        #region Construtors

        public NoDistanceToStringConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var castValue = (double) value;
            // For example, 3.14159 becomes "3.14 mi". string.Format uses the current culture
            // rather than the culture argument, and a null or non-double value fails at the cast
            // above.
            return (castValue == 0) ? string.Empty : string.Format("{0} mi", Math.Round(castValue, 2));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
