/*
 * Code-behind of the library resource dictionary; the constructor loads its XAML.
 */
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms
{
    public partial class LibraryResources : ResourceDictionary
    {
        public LibraryResources()
        {
            InitializeComponent();
        }
    }
}
