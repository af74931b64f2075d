/*
 * Connects the markup's two tap recognizers to the view model's sign-up and back commands, and
 * only while the page is active.
 */
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.ViewModel;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicProductDetail : BaseView<PublicProductDetailViewModel>
    {
        public PublicProductDetail()
        {
            InitializeComponent();
            // Each binding is passed to d, so it is disposed when the page deactivates and made
            // again on the next activation.
            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, vm => vm.SignUp, v => v.TapSignUp));
                d(this.BindCommand(ViewModel, vm => vm.Back, v => v.TapBack));
            });
        }
    }
}
