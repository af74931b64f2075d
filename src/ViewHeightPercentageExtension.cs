/*
 * XAML markup extension that returns a fraction of a referenced view's Width, read once when the
 * markup is evaluated.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms
{
    public class ViewHeightPercentageExtension : IMarkupExtension<double>
    {
        public double Percentage { get; set; }
        public View Reference { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            // Reference has to be set, usually with x:Reference; without it an ArgumentException
            // is thrown.
            if(Reference == null) 
                throw new ArgumentException("Reference must be non null, \"Reference=\"{x:Reference nameof(ElementInXaml)}\"");
            // Percentage is used as a plain fraction with no conversion from whole numbers: 0.5 of
            // a view 300 wide gives 150.
            return Reference.Width * Percentage;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
