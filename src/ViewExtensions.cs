/*
 * Extension that walks up an element's parent chain and returns the nearest enclosing ScrollView.
 * It returns null when the element is null or none is found.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms
{
    public static class ViewExtensions
    {
        public static ScrollView GetParentScroll(this VisualElement element)
        {
            if (element == null) return null;
            // The walk starts at the parent, so an element that is itself a ScrollView is not
            // returned.
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is ScrollView)
                {
                    return parent as ScrollView;
                }
            }

            return null;
        }
    }
}
