/*
 * Hosts the payment web control with its source taken from the view model, binds the loading
 * indicator, and forwards data the control reports to the PaymentResponse command.
 */
using System;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JudoWeb
    {
        public JudoWeb()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Loading, v => v.Loading.IsVisible));
            });
            
            // Registered once in the constructor, not per activation; ViewModel is read when the
            // callback runs, and Subscribe is what actually starts the command.
            JudoWebViewControl.RegisterAction((data) => {ViewModel.PaymentResponse.Execute(data).Subscribe(); });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel == null)
                return;

            JudoWebViewControl.Source = ViewModel.Source;
        }
    }
}
