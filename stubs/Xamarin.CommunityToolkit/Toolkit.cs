// Stand-in for Xamarin.CommunityToolkit: the media player view, the expander and the start call
// that the library uses, without the platform renderers.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // The namespace that the library imports; its helpers are not called.
    public static class VisualElementExtensions
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(MediaElement));

        public static readonly BindableProperty ShowsPlaybackControlsProperty =
            BindableProperty.Create(nameof(ShowsPlaybackControls), typeof(bool), typeof(MediaElement), false);

        /// <summary>
        /// A plain string here; the toolkit's MediaElement.Source is a MediaSource.
        /// </summary>
        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool ShowsPlaybackControls
        {
            get => (bool) GetValue(ShowsPlaybackControlsProperty);
            set => SetValue(ShowsPlaybackControlsProperty, value);
        }
    }

    // Shows its content only while expanded.
    public class Expander : ContentView
    {
        /// <summary>
        /// Unlike the toolkit's expander, there is no header to tap and no animation: only
        /// IsExpanded, set in code or by binding, shows or hides Content.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded),
            typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander) b).Apply());

        public bool IsExpanded
        {
            get => (bool) GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Content))
                Apply();
        }

        private void Apply()
        {
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }
}
