/*
 * XAML markup extension that returns a share of the main display's width in device-independent
 * units, taking either a fraction or a whole percentage.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms
{
    public class DisplayPercentageExtension : IMarkupExtension<double>
    {
        public double WidthPercentage { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            var size = DeviceDisplay.MainDisplayInfo.Width /
                       DeviceDisplay.MainDisplayInfo.Density;
            
            // Values above 1 are read as percentages and the property is overwritten. For example,
            // 50 becomes 0.5, so on a 1080-pixel screen at density 3 the result is 360 × 0.5 =
            // 180. A value of exactly 1 means the full width.
            if (WidthPercentage > 1)
            {
                WidthPercentage = WidthPercentage / 100;
            }
            
            return size * WidthPercentage;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
