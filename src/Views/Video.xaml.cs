/*
 * Wires the video page to its view model while the page is active, binding the title to the header
 * label, the back command to the tap area and the address to the player's source.
 */
using System.Reactive.Linq;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Video : BaseView<VideoModel>
    {
        public Video()
        {
            InitializeComponent();

            // Each binding is passed to d so ReactiveUI disposes it when the page deactivates.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.PageTitle.Text));
                d(this.BindCommand(ViewModel, vm => vm.Back, v => v.TapBack));
                d(this.OneWayBind(ViewModel, vm => vm.Url, v => v.VideoPlayer.Source));
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
