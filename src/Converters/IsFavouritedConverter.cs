/*
 * Turns a boolean favourite flag into an icon from Icons: false gives Icons.HeartFilled and true
 * gives Icons.Heart.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class IsFavouritedConverter : IValueConverter
    {
        #region Construtors

        public IsFavouritedConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws for null or for a value that is not a bool.
            return !((bool)value) ? Icons.HeartFilled : Icons.Heart;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
