/*
 * Base popup page that shows alerts and confirmations requested through a typed view model's
 * UserInteraction and passes the user's answer back. The ViewModel bindable property and
 * BindingContext mirror each other: a new BindingContext is cast into ViewModel, and a new
 * ViewModel is written back to BindingContext. Each time ReactiveUI activates the page, the dialog
 * handler is registered, and that registration is disposed when the page deactivates.
 */
using System;
using System.Reactive.Disposables;
using Evvoto.Mobile.Core.Interactions;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Views.Base
{
    public class BasePopUpView<TViewModel> : PopupPage, IViewFor<TViewModel> where TViewModel :BaseViewModel
    {
        #region Bindables

        /// <summary>
        /// ViewModel bindable property.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(TViewModel), typeof(IViewFor<TViewModel>), null, BindingMode.OneWay, propertyChanged: OnViewModelChanged);

        /// <summary>
        /// ViewModel control for interaction with UI
        /// </summary>
        public TViewModel ViewModel
        {
            get { return (TViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        #endregion 

        protected readonly CompositeDisposable SubscriptionDisposables = new CompositeDisposable();
        
        public BasePopUpView()
        {
            // ViewModel must already be set at activation, because the handler is registered on it
            // directly. DisposeWith removes the handler on deactivation, so repeated activations
            // do not stack handlers.
            this.WhenActivated(
                disposables =>
                {
                    ViewModel.UserInteraction.RegisterHandler(async (interaction) =>
                    {
                        switch (interaction.Input.InteractionType)
                        {
                            case InteractionType.Alert:
                                // An alert has only the cancel button, so once it is dismissed the
                                // output is always true.
                                await DisplayAlert(interaction.Input.Title, interaction.Input.Message, interaction.Input.Cancel);
                                interaction.SetOutput(true);
                                break;
                            case InteractionType.Confirm:
                                // The outcome is true when Ok is tapped and false for Cancel.
                                var outcome = await DisplayAlert(interaction.Input.Title, interaction.Input.Message, interaction.Input.Ok, interaction.Input.Cancel);
                                interaction.SetOutput(outcome);
                                break;
                            default:
                                // Other interaction types get true without showing anything, so
                                // the awaiting caller still receives an answer.
                                interaction.SetOutput(true);
                                break;
                        }

                    }).DisposeWith(disposables);
                });
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context of any other type gives null here, which also clears BindingContext
            // through OnViewModelChanged if a view model was set before.
            ViewModel = BindingContext as TViewModel;
        }
        
        private static void OnViewModelChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            bindableObject.BindingContext = newValue;
        }

        #region IViewFor explicit implementation

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        #endregion
    }
}
