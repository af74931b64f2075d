/*
 * Implements a tappable checkbox with a label: each tap flips IsChecked and then runs Command.
 * IsChecked is kept two-way in step with the view model while it is active, and the label text
 * follows the view model's Text one way. The XAML layout always shows the empty icon and lays the
 * marked and tick icons over it only while IsChecked is true, styled through the style and colour
 * properties here.
 */
using System.Windows.Input;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckBoxWithText : ReactiveContentView<CheckboxWithTextViewModel>
	{
		public CheckBoxWithText()
		{
			InitializeComponent();

			// Both bindings are handed to the activation disposable, so they are torn down on
			// deactivation and made again on the next activation.
			this.WhenActivated(d =>
			{
				d(this.Bind(ViewModel, vm => vm.IsChecked, v => v.IsChecked));

				// Text here is the Label named in the XAML, not a string property.
				d(this.OneWayBind(ViewModel, vm => vm.Text, v => v.Text.Text));
			});
		}

		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(CheckBoxWithText), false, BindingMode.TwoWay);

		public bool IsChecked
		{
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		public static readonly BindableProperty UncheckedStyleProperty = BindableProperty.Create("UncheckedStyle", typeof(Style), typeof(CheckBoxWithText), null, BindingMode.TwoWay);

		public Style UncheckedStyle
		{
			get => (Style)GetValue(UncheckedStyleProperty);
			set => SetValue(UncheckedStyleProperty, value);
		}

		public static readonly BindableProperty CheckedStyleProperty = BindableProperty.Create("CheckedStyle", typeof(Style), typeof(CheckBoxWithText), null, BindingMode.TwoWay);

		public Style CheckedStyle
		{
			get => (Style)GetValue(CheckedStyleProperty);
			set => SetValue(CheckedStyleProperty, value);
		}

		/// <summary>
		/// The default is an uninitialised Color value, not a named colour.
		/// </summary>
		public static readonly BindableProperty TickColorProperty = BindableProperty.Create("TickColor", typeof(Color), typeof(CheckBoxWithText), new Color(), BindingMode.TwoWay);

		public Color TickColor
		{
			get => (Color)GetValue(TickColorProperty);
			set => SetValue(TickColorProperty, value);
		}

		public static readonly BindableProperty TextStyleProperty = BindableProperty.Create("TextStyle", typeof(Style), typeof(CheckBoxWithText), null, BindingMode.TwoWay);

		public Style TextStyle
		{
			get => (Style)GetValue(TextStyleProperty);
			set => SetValue(TextStyleProperty, value);
		}

		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(CheckBoxWithText), null, BindingMode.TwoWay);

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		private void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
		{
			// Toggling comes first, so Command runs after IsChecked holds the new state; it always
			// gets a null parameter.
			IsChecked = !IsChecked;
			Command?.Execute(null);
		}
	}
}
