/*
 * Code-behind for a compiled XAML booking card; the constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.DataTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookTemplate : ContentView
	{
		public BookTemplate ()
		{
			InitializeComponent ();
		}
	}
}
