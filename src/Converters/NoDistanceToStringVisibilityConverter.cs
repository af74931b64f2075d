/*
 * Turns a distance into a visibility flag that is true for any nonzero value. Its false case
 * matches the zero case, where the distance text converter gives an empty string.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class NoDistanceToStringVisibilityConverter : IValueConverter
    {
        #region Construtors

        public NoDistanceToStringVisibilityConverter()
        {
        }

        #endregion

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var castValue = (double) value;
            // This is an exact comparison: 0.001 gives true and only zero gives false. A null or
            // non-double value fails at the cast.
            return (castValue != 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
