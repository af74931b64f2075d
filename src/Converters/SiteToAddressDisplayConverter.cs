/*
 * Declares an empty class that has only a constructor and no conversion logic.
 */
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Converters
{
    public class SiteToAddressDisplayConverter
    {
        public SiteToAddressDisplayConverter()
        {
        }
    }
}
