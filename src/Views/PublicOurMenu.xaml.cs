/*
 * Reads a menu list from a JSON resource embedded in the assembly and passes it to the view
 * model's Load command once activation supplies both the command and a non-empty AppName.
 * Category, product and site controls are bound to the view model, and each binding is released on
 * deactivation.
 */
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reflection;
using ReactiveUI.XamForms;
using Evvoto.Mobile.Core.Models.Api;
using Evvoto.Mobile.Core.ViewModel;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicOurMenu : BaseView<PublicOurMenuViewModel>
    {
        public PublicOurMenu()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // This runs again whenever Load or AppName changes, so a new AppName loads a new
                // list; the Where drops emissions until both are set. Like the bindings, it is
                // released on deactivation.
                d(this.WhenAnyValue(
                        v => v.ViewModel.Load,
                        v => v.ViewModel.AppName,
                        (command, appName) => new { Command = command, AppName = appName }
                    )
                    .Where(x => x.Command != null && !string.IsNullOrEmpty(x.AppName))
                    .Select(x => GetMenu(x.AppName))
                    .InvokeCommand(ViewModel.Load));
                
                d(this.BindCommand(ViewModel, vm => vm.Back, v => v.TapBack));

                d(this.OneWayBind(this.ViewModel, vm => vm.Categories, v => v.Categories.ItemsSource));
                // Two-way binding, so a tap on a category writes SelectedCategory back to the view
                // model.
                d(this.Bind(this.ViewModel, vm => vm.SelectedCategory, v => v.Categories.SelectedItem));
                d(this.OneWayBind(this.ViewModel, vm => vm.Products, v => v.Products.ItemsSource));
                d(this.Bind(this.ViewModel, vm => vm.Selected, v => v.Products.SelectedItem));
                d(this.OneWayBind(this.ViewModel, vm => vm.SelectedSite, v => v.SelectedSite.Text));
            });
        }
        
        private List<ApiMenu> GetMenu(string appName)
        {
            // With AppName "Shop" the resource is
            // Evvoto.Mobile.Core.XamarinForms.Menus.Shop.json; a missing resource gives a null
            // stream, which StreamReader rejects with an exception.
            using (var stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream($"Evvoto.Mobile.Core.XamarinForms.Menus.{appName}.json"))
            {
                using (var reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<List<ApiMenu>>(reader.ReadToEnd());
                }
            }
        }
    }
}
