/*
 * Maps an integer index to a hex colour string. Any index outside 0 to 3, and any value that is
 * not an int (null included), falls back to white #FFFFFF. Only one-way binding works, because
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class JallazoIndexToColourConverter : IValueConverter
    {
        #region Construtors

            public JallazoIndexToColourConverter()
        {
        }

        #endregion

    #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a type check rather than a cast, so null or a boxed long returns the white
            // default instead of throwing.
            if (value is int)
            {
                switch ((int)value)
                {
                    case 0:
                        return "#179F93";
                        
                    case 1:
                        return "#F2B21F";
                        
                    case 2:
                        return "#93C100";
                        
                    case 3:
                        return "#2DA2EE";
                        
                }
            }

            return "#FFFFFF";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
