/*
 * A date field that uses a hidden DatePicker stacked over an Entry. When the Entry gains focus it
 * is unfocused again at once, and the picker is opened instead, seeded from the view model's text.
 * Opening or picking in the picker writes the formatted date into the Entry and turns the badge
 * into a red bin that clears the text. All view-model bindings and event subscriptions are set up
 * in WhenActivated and disposed with it. Validation and ValidationText changes redraw the badge
 * and fade the message label, and Next hands its element to the SetFocusOnNextBehavior.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms.Behaviors;

namespace Evvoto.Mobile.Core.XamarinForms.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryDateUnderlined : ReactiveContentView<EntryUnderlinedViewModel> {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string),
            typeof(EntryDateUnderlined), default(string), BindingMode.OneWayToSource);

        /// <summary>
        /// Every change runs ValidationTextChanged, which fades the message label in or out before
        /// it sets the text.
        /// </summary>
        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create("ValidationText",
            typeof(string), typeof(EntryDateUnderlined), "", BindingMode.OneWayToSource, propertyChanged: ValidationTextChanged);

        /// <summary>
        /// Two-way bound to the view model's State. It becomes Focused on a tap or when the picker
        /// opens, and Default when the picker loses focus.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State),
            typeof(EntryState), typeof(EntryDateUnderlined), EntryState.Default, BindingMode.OneWay);

        /// <summary>
        /// The default is Empty and propertyChanged fires only on a real change, so the badge stays
        /// hidden, as the XAML sets it, until another value arrives.
        /// </summary>
        public static readonly BindableProperty ValidationProperty = BindableProperty.Create("Validation",
            typeof(EntryValidation), typeof(EntryDateUnderlined), EntryValidation.Empty, BindingMode.OneWay,
            propertyChanged: ValidationChanged);

        /// <summary>
        /// The style properties are read by the XAML through x:Reference Control bindings, so
        /// setting them on the control restyles the inner labels, Entry and underline.
        /// </summary>
        public static readonly BindableProperty LabelTitleStyleProperty = BindableProperty.Create(
            nameof(LabelTitleStyle), typeof(Style), typeof(EntryDateUnderlined), default(Style),
            BindingMode.OneWayToSource);

        public static readonly BindableProperty LabelValidationStyleProperty = BindableProperty.Create(
            nameof(LabelValidationStyle), typeof(Style), typeof(EntryDateUnderlined), default(Style),
            BindingMode.OneWayToSource);

        public static readonly BindableProperty EntryStyleProperty = BindableProperty.Create(nameof(EntryStyle),
            typeof(Style), typeof(EntryDateUnderlined), default(Style), BindingMode.OneWayToSource);

        public static readonly BindableProperty LineStyleProperty = BindableProperty.Create(nameof(LineStyle),
            typeof(Style), typeof(EntryDateUnderlined), default(Style), BindingMode.OneWayToSource);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(EntryDateUnderlined), "", BindingMode.OneWayToSource);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder),
            typeof(string), typeof(EntryDateUnderlined), "Evvoto", BindingMode.OneWayToSource);

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard),
            typeof(Keyboard), typeof(EntryDateUnderlined), default(Keyboard), BindingMode.OneWayToSource);

        public static readonly BindableProperty ShowTitleLabelProperty = BindableProperty.Create(
            nameof(ShowTitleLabel), typeof(bool), typeof(EntryDateUnderlined), true, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword),
            typeof(bool), typeof(EntryDateUnderlined), false, BindingMode.OneWayToSource);

        /// <summary>
        /// Fill colour of the badge when Validation becomes Valid.
        /// </summary>
        public static readonly BindableProperty ValidatorColorProperty = BindableProperty.Create(
            nameof(ValidatorColor), typeof(Color), typeof(EntryDateUnderlined), Color.GreenYellow,
            BindingMode.OneWayToSource);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EntryDateUnderlined), default(ICommand),
                BindingMode.OneWayToSource);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
            typeof(object), typeof(EntryDateUnderlined), default(object), BindingMode.OneWayToSource);

        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType),
            typeof(ReturnType), typeof(EntryDateUnderlined), ReturnType.Default, BindingMode.OneWayToSource);

        /// <summary>
        /// Changes go through NextPropertyChanged to the Entry's SetFocusOnNextBehavior.
        /// </summary>
        public static readonly BindableProperty NextProperty = BindableProperty.Create(nameof(Next),
            typeof(VisualElement), typeof(EntryDateUnderlined), null, BindingMode.OneWayToSource, null, NextPropertyChanged);

        /// <summary>
        /// The WhenActivated registration of the current binding context; a new context replaces it.
        /// </summary>
        private IDisposable _activation;

        public EntryDateUnderlined() : base() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // ReactiveContentView takes its ViewModel from BindingContext, so without a context
            // the handlers below would read a null ViewModel.
            if (BindingContext == null) {
                return;
            }

            // Each subscription is handed to d so that it is disposed when the view deactivates.
            // The previous context's registration is disposed, so only one block stays active.
            _activation?.Dispose();
            _activation = this.WhenActivated(d => {
                // Two-way binding: a date written into the Entry, or a cleared Entry, flows back
                // to the view model's Text.
                d(this.Bind(ViewModel, vm => vm.Text, v => v.Entry.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Placeholder, v => v.Entry.Placeholder));
                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.TitleLabel.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Instructions, v => v.ValidationLabel.Text));
                // Because these bind to this control's bindable properties, a Validation change on
                // the view model reaches ValidationChanged and redraws the badge.
                d(this.Bind(ViewModel, vm => vm.State, v => v.State));
                d(this.Bind(ViewModel, vm => vm.Validation, v => v.Validation));

                // Focusing the Entry unfocuses it straight away so it never stays in edit mode.
                // Throttle lets through only the last focus event in a 50 ms quiet spell. It emits
                // on a timer thread, so ObserveOn brings the work back to the UI thread before any
                // control is touched.
                d(Observable.FromEventPattern<FocusEventArgs>(h => Entry.Focused += h, h => Entry.Focused -= h)
                    .Select(x => x.EventArgs.IsFocused)
                    .Do(x => Entry.Unfocus())
                    .Throttle(TimeSpan.FromMilliseconds(50))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x => {
                        State = EntryState.Focused;

                        // Seeds the picker with the current value so it opens on that date. For
                        // example, if DateFormat were "dd/MM/yyyy", the text "05/03/2020" gives 5
                        // March 2020. Text that does not match the format throws and is swallowed,
                        // and the picker keeps its previous date.
                        if (!string.IsNullOrEmpty(ViewModel.Text)) {
                            try {
                                DatePicker.Date = DateTime.ParseExact(ViewModel.Text, ViewModel.DateFormat,
                                    CultureInfo.InvariantCulture);
                            } catch (Exception) {
                                // ignored
                            }
                        }

                        // The picker has Opacity 0, so focusing it is what shows the date choice
                        // to the user.
                        DatePicker.Focus();
                    }));

                // The date is written into the Entry as soon as the picker gains focus. So opening
                // the picker fills the field with the picker's current date even if no date is
                // then chosen.
                d(Observable.FromEventPattern<FocusEventArgs>(h => DatePicker.Focused += h, h => DatePicker.Focused -= h)
                    .Select(x => x.EventArgs)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => ConfigureValidationClear())
                    .Subscribe(x => { }));

                // DateSelected fires when the picked date changes. The new date is formatted into
                // the Entry the same way.
                d(Observable.FromEventPattern<DateChangedEventArgs>(h => DatePicker.DateSelected += h, h => DatePicker.DateSelected -= h)
                    .Select(x => x.EventArgs)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => ConfigureValidationClear())
                    .Subscribe(x => { }));

                // Closing the picker returns the control to the Default state.
                d(Observable.FromEventPattern<FocusEventArgs>(h => DatePicker.Unfocused += h, h => DatePicker.Unfocused -= h)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => State = EntryState.Default)
                    .Subscribe(x => { }));
                
                // Dates up to today are allowed, with today taken when the view activates. The
                // XAML fixes the lower bound at 1900.
                DatePicker.MaximumDate = DateTime.Today;
            });
        }

        /// <summary>
        /// Formats the picker date into the Entry with the view model's DateFormat and the
        /// invariant culture that the focus pipeline parses it back with, which also
        /// updates the view model's Text through the two-way binding. It then shows the badge as a
        /// tomato bin icon whose tap clears the text. Only the icon and its colour change; the
        /// background keeps the fill from the last SetupValidation. The bin stays until Validation
        /// changes value again.
        /// </summary>
        private void ConfigureValidationClear() {
            Entry.Text = DatePicker.Date.ToString(ViewModel.DateFormat, CultureInfo.InvariantCulture);
            ValidationContainer.IsVisible = true;
            ValidationTick.Source = Icons.Bin;
            ValidationTick.Color = Color.Tomato;
        }

        public string Title {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ValidationText {
            get { return (string) GetValue(ValidationTextProperty); }
            set { SetValue(ValidationTextProperty, value); }
        }

        public EntryState State {
            get { return (EntryState) GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public EntryValidation Validation {
            get { return (EntryValidation) GetValue(ValidationProperty); }
            set { SetValue(ValidationProperty, value); }
        }

        public Style LabelTitleStyle {
            get { return (Style) GetValue(LabelTitleStyleProperty); }
            set { SetValue(LabelTitleStyleProperty, value); }
        }

        public Style LabelValidationStyle {
            get { return (Style) GetValue(LabelValidationStyleProperty); }
            set { SetValue(LabelValidationStyleProperty, value); }
        }

        public Style EntryStyle {
            get { return (Style) GetValue(EntryStyleProperty); }
            set { SetValue(EntryStyleProperty, value); }
        }

        public Style LineStyle {
            get { return (Style) GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }

        public string Text {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Placeholder {
            get { return (string) GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Keyboard Keyboard {
            get { return (Keyboard) GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public bool ShowTitleLabel {
            get { return (bool) GetValue(ShowTitleLabelProperty); }
            set { SetValue(ShowTitleLabelProperty, value); }
        }

        public bool IsPassword {
            get { return (bool) GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public Color ValidatorColor {
            get { return (Color) GetValue(ValidatorColorProperty); }
            set { SetValue(ValidatorColorProperty, value); }
        }

        public ICommand Command {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ReturnType ReturnType {
            get { return (ReturnType) GetValue(ReturnTypeProperty); }
            set { SetValue(ReturnTypeProperty, value); }
        }

        public VisualElement Next {
            get => (VisualElement) GetValue(NextProperty);
            set => SetValue(NextProperty, value);
        }

        /// <summary>
        /// Assumes the bindable is this control; the as cast yields null for any other type.
        /// </summary>
        private static void ValidationTextChanged(BindableObject bindable, object oldvalue, object newvalue) {
            var instance = (bindable as EntryDateUnderlined);
            instance.SetupValidationMessage((string) newvalue);
        }

        /// <summary>
        /// When a shown message is cleared, the label fades to 0 and is then emptied, unless a new
        /// message arrived during the fade: that one is faded back in and kept. When an empty
        /// label gets a message, it is reset to opacity 0, given the text and faded in. When one
        /// message replaces another, neither branch runs and the text swaps at once.
        /// </summary>
        private async void SetupValidationMessage(string message) {
            if (string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(ValidationLabel.Text)) {
                await ValidationLabel.FadeTo(0, 250);
                if (message != ValidationText) {
                    await ValidationLabel.FadeTo(1, 250);
                    return;
                }
            }

            // A fade-out leaves the label at opacity 0, which is why opacity is reset here before
            // fading back in.
            if (!string.IsNullOrEmpty(message) && string.IsNullOrEmpty(ValidationLabel.Text)) {
                ValidationLabel.Opacity = 0;
                ValidationLabel.Text = message;
                await ValidationLabel.FadeTo(1, 250);
            }

            ValidationLabel.Text = message;
        }

        
        /// <summary>
        /// Runs only when Validation really changes value, whether it is set directly or through
        /// the view-model binding.
        /// </summary>
        private static void ValidationChanged(BindableObject bindable, object oldvalue, object newvalue) {
            var instance = (bindable as EntryDateUnderlined);
            instance.SetupValidation();
        }

        /// <summary>
        /// Valid shows a white tick on ValidatorColor, Invalid shows a white close icon on dark red
        /// (RGB 128, 0, 0), undoing the tomato bin, and Empty hides the badge. Any other enum
        /// value leaves the badge as it was.
        /// </summary>
        private void SetupValidation() {
            switch (Validation) {
                case EntryValidation.Valid:
                    ValidationContainer.IsVisible = true;
                    ValidationBackground.FillColor = ValidatorColor;
                    ValidationTick.Source = Icons.Tick;
                    ValidationTick.Color = Color.White;
                    break;
                case EntryValidation.Invalid:
                    ValidationContainer.IsVisible = true;
                    ValidationBackground.FillColor = Color.FromRgb(128, 0, 0);
                    ValidationTick.Source = Icons.CloseSquared;
                    ValidationTick.Color = Color.White;
                    break;
                case EntryValidation.Empty:
                    ValidationContainer.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Acts only when there is text. Clearing it also empties the view model's Text through the
        /// binding. Validation is not touched, so the next change to it can show the badge again.
        /// </summary>
        private void TapClean_OnTapped(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(Entry.Text)) {
                Entry.Text = "";
                ValidationContainer.IsVisible = false;
            }
        }

        /// <summary>
        /// A null value is ignored, so clearing Next leaves the behavior's previous target in
        /// place.
        /// </summary>
        private static void NextPropertyChanged(BindableObject bindable, object oldvalue, object newvalue) {
            if (newvalue == null) {
                return;
            }

            ((EntryDateUnderlined) bindable).FocusOnNextBehavior.TargetElement = (VisualElement) newvalue;
        }

        /// <summary>
        /// Only marks the state as Focused. The picker is opened by the Entry focus pipeline set up
        /// in OnBindingContextChanged.
        /// </summary>
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e) {
            State = EntryState.Focused;
        }
    }
}
