/*
 * Base page for views bound to a BaseViewModel. It turns on the iOS safe area, hides the
 * navigation bar, and while active answers the view model's UserInteraction requests with
 * Xamarin.Forms alerts.
 */
using Evvoto.Mobile.Core.Interactions;
using Evvoto.Mobile.Core.ViewModel;
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseView<TViewModel> : ReactiveContentPage<TViewModel> where TViewModel : BaseViewModel
    {
        public BaseView()
        {
            On<iOS>().SetUseSafeArea(true);
            
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);


            // The handler is registered on each activation and disposed on deactivation, so
            // interactions raised while the page is not shown are not answered here. ViewModel
            // must be set by activation.
            this.WhenActivated(disposables =>
            {
                ViewModel.UserInteraction.RegisterHandler(async interaction =>
                {
                    switch (interaction.Input.InteractionType)
                    {
                        // A message shows a single button labelled with Cancel and answers true
                        // once it is dismissed.
                        case InteractionType.Message:
                            await DisplayAlert(interaction.Input.Title, interaction.Input.Message, interaction.Input.Cancel);
                            interaction.SetOutput(true);
                            break;
                        // A confirmation shows Ok and Cancel and answers true only when Ok is
                        // chosen.
                        case InteractionType.Confirm:
                            var confirmation = await DisplayAlert(interaction.Input.Title, interaction.Input.Message, interaction.Input.Ok, interaction.Input.Cancel);
                            interaction.SetOutput(confirmation);
                            break;
                        // Any other interaction type answers true without showing anything, so the
                        // awaiting view model is not left waiting.
                        default:
                            interaction.SetOutput(true);
                            break;
                    }
                }).DisposeWith(disposables);
            });
        }
    }
}
