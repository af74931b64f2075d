/*
 * Shows the view model's Selected value in a label beside an icon, and takes both styles through
 * bindable properties that the markup reads back from the control itself. The label text is bound
 * only while the view is activated. A tap anywhere on the view runs Command if one is set.
 */
using System;
using System.Windows.Input;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationControl : ReactiveContentView<LocationControlViewModel>
	{
		public static readonly BindableProperty CommandProperty= BindableProperty.Create("Command", typeof(ICommand),typeof(LocationControl),null,BindingMode.TwoWay);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",typeof(object),typeof(LocationControl),null, BindingMode.TwoWay);
		public static readonly BindableProperty IconStyleProperty = BindableProperty.Create("IconStyle",typeof(Style),typeof(LocationControl),null,BindingMode.TwoWay);
		public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create("LabelStyle",typeof(Style),typeof(LocationControl),null,BindingMode.TwoWay);

		public LocationControl()
		{
			InitializeComponent();

			// The binding is handed to the activation disposables, so it is removed when the view
			// deactivates and set up again on reactivation, instead of holding the view model for
			// the control's whole lifetime.
			this.WhenActivated(disposables =>
			{
				disposables(this.OneWayBind(ViewModel, vm => vm.Selected, c => c.Selected.Text));
			});
		}

		public ICommand Command
		{
			get => (ICommand) GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}
		
		private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
		{
			// The null-conditional call makes a tap do nothing when no command is bound.
			Command?.Execute(CommandParameter);
		}

		public Style IconStyle
		{
			get => (Style) GetValue(IconStyleProperty);
			set => SetValue(IconStyleProperty, value);
		}

		public Style LabelStyle
		{
			get => (Style) GetValue(LabelStyleProperty);
			set => SetValue(LabelStyleProperty, value);
		}
	}
}
