// Stand-in for Rg.Plugins.Popup: a popup page is a content page shown above the others; on a phone
// the plug-in's renderer draws it, here it is pushed like any page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The namespace that the library imports; the popup navigation helpers are not called.
    public static class NavigationExtension
    {
    }
}
