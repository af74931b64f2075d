using Xamarin.Forms;

namespace Evvoto.Mobile.Core.ViewModel
{
    // Lives in this assembly, beside INavigationService that names it, so the view model assembly
    // can use the navigation service without a reference cycle.
    public interface IViewModel
    {
        /// <summary>The page registered for this view model, bound to it.</summary>
        Page GetView();
    }
}
