using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms
{
    /// <summary>
    /// Pictures embedded in this library under Resources.
    /// </summary>
    public static class Image
    {
        public static readonly ImageSource TabOffersHeader =
            ImageSource.FromResource("Evvoto.Mobile.Core.XamarinForms.Resources.TabOffersHeader.png", typeof(Image).Assembly);
    }
}
