/*
 * Sizes its content to a share of the main display's width and, optionally, gives it a height in
 * proportion to that width. Changing any of the three bindable properties re-runs Configure.
 * Configure recomputes the size requests and, when a template is set, builds a new child view from
 * it with the same size requests.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public class AdaptiveContainer : ContentView
    {
        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create(nameof(DataTemplate), typeof(DataTemplate), typeof(AdaptiveContainer), null, BindingMode.OneWay, null, AnyPropertyChanged);
        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            set => SetValue(DataTemplateProperty, value);
        }

        public static readonly BindableProperty WidthDisplayPercentageProperty = BindableProperty.Create(nameof(WidthDisplayPercentage), typeof(double), typeof(AdaptiveContainer), 1.0d, BindingMode.OneWay, null, AnyPropertyChanged);
        public double WidthDisplayPercentage
        {
            get => (double)GetValue(WidthDisplayPercentageProperty);
            set => SetValue(WidthDisplayPercentageProperty, value);
        }

        public static readonly BindableProperty HeightDisplayPercentageProperty = BindableProperty.Create(nameof(HeightDisplayPercentage), typeof(double), typeof(AdaptiveContainer), 0.0d, BindingMode.OneWay, null, AnyPropertyChanged);
        public double HeightDisplayPercentage
        {
            get => (double)GetValue(HeightDisplayPercentageProperty);
            set => SetValue(HeightDisplayPercentageProperty, value);
        }
        private static void AnyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var adaptiveContainer = (AdaptiveContainer)bindable;
            adaptiveContainer.Configure();
        }
        private void Configure()
        {
            // Pixel width divided by density gives device-independent units. For example, 1080 px
            // at density 3 is 360, and a WidthDisplayPercentage of 0.5 then requests a width of
            // 180.
            double width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            this.WidthRequest = width * WidthDisplayPercentage;
            // The height is a ratio of the computed width, not of the screen height, so 0.75 turns
            // a width of 180 into a height of 135. At the default of 0 the HeightRequest is left
            // as it was.
            if (this.HeightDisplayPercentage > 0d)
            {
                this.HeightRequest = (this.WidthRequest * HeightDisplayPercentage);
            }
            if (this.DataTemplate != null)
            {
                // Each property change replaces Content with a newly created view. The cast throws
                // if the template produces something other than a View.
                var view = (View)this.DataTemplate.CreateContent();
                view.WidthRequest = this.WidthRequest;
                view.HeightRequest = this.HeightRequest;
                this.Content = view;
            }
        }
    }
}
