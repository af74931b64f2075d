/*
 * Wraps an inner Entry with a title label, a collapsible Instructions section holding a validation
 * label, and a validation badge. Bindable properties set on the control reach the child views
 * through static change callbacks. Once a non-null binding context is activated, State and
 * Validation are bound two-way to the view model. Focus therefore travels in a loop: Entry focus
 * events set State, the State callback calls HandleFocus, and HandleFocus focuses or unfocuses the
 * Entry. The loop stops because an unchanged value raises no callback. The Next property is passed
 * to a focus-on-next behavior.
 */
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public partial class EntryUnderlined : ReactiveContentView<EntryUnderlinedViewModel>
    {
        #region dependency properties

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string ValidationText { get => (string)GetValue(ValidationTextProperty); set => SetValue(ValidationTextProperty, value); }
        public EntryState State { get => (EntryState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
        public EntryValidation Validation { get => (EntryValidation)GetValue(ValidationProperty); set => SetValue(ValidationProperty, value); }
        public Style LabelTitleStyle { get => (Style)GetValue(LabelTitleStyleProperty); set => SetValue(LabelTitleStyleProperty, value); }
        public Style LabelValidationStyle { get => (Style)GetValue(LabelValidationStyleProperty); set => SetValue(LabelValidationStyleProperty, value); }
        public Style EntryStyle { get => (Style)GetValue(EntryStyleProperty); set => SetValue(EntryStyleProperty, value); }
        public Style LineStyle { get => (Style)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set { SetValue(KeyboardProperty, value); } }

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public bool ExpandOnFocus { get => (bool)GetValue(ExpandOnFocusProperty); set => SetValue(ExpandOnFocusProperty, value); }
        public bool ShowTitleLabel { get => (bool)GetValue(ShowTitleLabelProperty); set => SetValue(ShowTitleLabelProperty, value); }
        public Color ValidatorColor { get => (Color)GetValue(ValidatorColorProperty); set => SetValue(ValidatorColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => (object)GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public VisualElement Next
        {
            get { return (VisualElement)GetValue(NextProperty); }
            set { SetValue(NextProperty, value); }
        }

        /// <summary>
        /// Only ValidationText, State, Validation and Next have change callbacks. Setting any other
        /// property here triggers nothing until code reads it, as HandleFocus does with IsPassword
        /// and ExpandOnFocus.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create(nameof(ValidationText), typeof(string), typeof(EntryUnderlined), "", BindingMode.OneWay, propertyChanged: ValidationTextChanged);
        /// <summary>
        /// The callback fires only when the stored value actually changes, so setting Focused while
        /// already Focused does not call HandleFocus again.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(EntryState),
            typeof(EntryUnderlined), EntryState.Normal, BindingMode.TwoWay, propertyChanged: StateChanged);
        public static readonly BindableProperty ValidationProperty = BindableProperty.Create(nameof(Validation), typeof(EntryValidation), typeof(EntryUnderlined), EntryValidation.Normal, BindingMode.TwoWay, propertyChanged: ValidationChanged);
        public static readonly BindableProperty LabelTitleStyleProperty = BindableProperty.Create(nameof(LabelTitleStyle), typeof(Style), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty LabelValidationStyleProperty = BindableProperty.Create(nameof(LabelValidationStyle), typeof(Style), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty EntryStyleProperty = BindableProperty.Create(nameof(EntryStyle), typeof(Style), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty LineStyleProperty = BindableProperty.Create(nameof(LineStyle), typeof(Style), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryUnderlined), "", BindingMode.OneWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryUnderlined), "Evvoto", BindingMode.OneWay);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryUnderlined), false, BindingMode.OneWay);
        public static readonly BindableProperty ExpandOnFocusProperty = BindableProperty.Create(nameof(ExpandOnFocus), typeof(bool), typeof(EntryUnderlined), false, BindingMode.OneWay);
        public static readonly BindableProperty ShowTitleLabelProperty = BindableProperty.Create(nameof(ShowTitleLabel), typeof(bool), typeof(EntryUnderlined), false, BindingMode.OneWay);
        /// <summary>
        /// This value is read only when SetupValidation runs. Changing it while already Validated
        /// leaves the badge colour unchanged until Validation changes again.
        /// </summary>
        public static readonly BindableProperty ValidatorColorProperty = BindableProperty.Create(nameof(ValidatorColor), typeof(Color), typeof(EntryUnderlined), Color.GreenYellow, BindingMode.OneWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EntryUnderlined), null, BindingMode.OneWay);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(EntryUnderlined), ReturnType.Default, BindingMode.OneWay);
        /// <summary>
        /// The trailing NextPropertyChanged fills the propertyChanged slot; the null before it is
        /// the validateValue argument.
        /// </summary>
        public static readonly BindableProperty NextProperty = BindableProperty.Create(nameof(Next), typeof(VisualElement), typeof(EntryUnderlined), null, BindingMode.OneWay, null, NextPropertyChanged);

        private static void StateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((EntryUnderlined)bindable).HandleFocus((EntryState)newvalue);
        }

        /// <summary>
        /// The work is posted to the main thread, so Focus, Unfocus and IsExpanded always run on
        /// the UI thread, whichever thread set State.
        /// </summary>
        private void HandleFocus(EntryState state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (state)
                {
                    // Normal unfocuses and collapses the instructions. The resulting Unfocused
                    // event sets State to Normal again, which is unchanged and raises no callback.
                    case EntryState.Normal:
                        Entry.Unfocus();

                        if (Instructions.IsExpanded)
                            Instructions.IsExpanded = false;
                        break;
                    case EntryState.Focused:
                        // The whole expression reduces to ExpandOnFocus with non-empty label text,
                        // so IsPassword does not change the outcome. For example, ExpandOnFocus
                        // true with an empty label focuses the Entry without expanding.
                        if ((ExpandOnFocus && IsPassword && !string.IsNullOrEmpty(ValidationLabel.Text)) || (ExpandOnFocus && !string.IsNullOrEmpty(ValidationLabel.Text)))
                            Instructions.IsExpanded = true;
                        Entry.Focus();
                        break;
                }
            });
        }

        private static void ValidationTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((EntryUnderlined)bindable).SetupValidationMessage((string)newvalue);
        }

        /// <summary>
        /// This is async void, so the property setter does not wait for it. Clearing a shown
        /// message fades the label out while the old text is still visible, then blanks it, unless
        /// a new message arrived during the fade: that one is faded back in and kept. A first
        /// message is set and fades in from 0 over 250 ms. Swapping one non-empty message for
        /// another skips both fades and replaces the text at once.
        /// </summary>
        private async void SetupValidationMessage(string message)
        {
            if (string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(ValidationLabel.Text))
            {
                await ValidationLabel.FadeTo(0, 250);
                if (message != ValidationText)
                {
                    await ValidationLabel.FadeTo(1, 250);
                    return;
                }
            }
            if (!string.IsNullOrEmpty(message) && string.IsNullOrEmpty(ValidationLabel.Text))
            {
                ValidationLabel.Opacity = 0;
                ValidationLabel.Text = message;
                await ValidationLabel.FadeTo(1, 250);
            }

            ValidationLabel.Text = message;
        }

        private static void ValidationChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((EntryUnderlined)bindable).SetupValidation();
        }

        private void SetupValidation()
        {
            // Normal hides the badge. Error shows it dark red with the CloseSquared icon.
            // Validated shows it in ValidatorColor with the Tick icon.
            switch (Validation)
            {
                case EntryValidation.Normal:
                    ValidationContainer.IsVisible = false;
                    break;
                case EntryValidation.Error:
                    ValidationContainer.IsVisible = true;
                    ValidationBackground.FillColor = Color.FromRgb(128, 0, 0);
                    ValidationTick.Source = Icons.CloseSquared;
                    break;
                case EntryValidation.Validated:
                    ValidationContainer.IsVisible = true;
                    ValidationBackground.FillColor = ValidatorColor;
                    ValidationTick.Source = Icons.Tick;
                    break;
            }
        }

        private static void NextPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // A null value is ignored, so clearing Next leaves the behavior pointing at its
            // previous target.
            if (newvalue == null) return;

            ((EntryUnderlined)bindable).FocusOnNextBehavior.TargetElement = (VisualElement)newvalue;
        }

        private async void Entry_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // PropertyChanging fires before the value changes, so Entry.IsFocused still holds the
            // old state. Here !Entry.IsFocused means focus is about to be gained.
            if (e.PropertyName.Equals("IsFocused"))
            {
                // The condition reduces to ExpandOnFocus while unfocused and collapsed. Unlike
                // HandleFocus it does not check the label text, so an empty section can expand.
                if ((IsPassword && !Entry.IsFocused && !Instructions.IsExpanded && ExpandOnFocus) || (ExpandOnFocus && !Entry.IsFocused && !Instructions.IsExpanded))
                {
                    Instructions.IsExpanded = true;
                    // No caller awaits this async void handler, so the 300 ms delay does not hold
                    // back the focus change.
                    await System.Threading.Tasks.Task.Delay(300);
                }
            }
        }
        #endregion

        /// <summary>
        /// The WhenActivated registration of the current binding context; a new context replaces it.
        /// </summary>
        private IDisposable _activation;

        public EntryUnderlined()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // WhenActivated is registered only for a non-null context, in place of the previous
            // context's registration. Its bindings and subscriptions are collected through d, so
            // they are disposed when the view deactivates.
            if (BindingContext != null)
            {
                _activation?.Dispose();
                _activation = this.WhenActivated(d =>
                {
                    // These bind the view model directly to child views, not to the control's
                    // Text, Placeholder or Title properties, so values set on those properties are
                    // not what the Entry shows here.
                    d(this.Bind(ViewModel, vm => vm.Text, v => v.Entry.Text));
                    d(this.OneWayBind(ViewModel, vm => vm.Placeholder, v => v.Entry.Placeholder));
                    d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.TitleLabel.Text));
                    // ValidationLabel.Text is also written by SetupValidationMessage, so whichever
                    // runs last decides the text that the expand checks read.
                    d(this.OneWayBind(ViewModel, vm => vm.Instructions, v => v.ValidationLabel.Text));
                    // Two-way binding sends view-model changes into StateChanged and
                    // ValidationChanged, and sends focus-driven State changes back to the view
                    // model.
                    d(this.Bind(ViewModel, vm => vm.State, v => v.State));
                    d(this.Bind(ViewModel, vm => vm.Validation, v => v.Validation));

                    // Every Focused event sets State to Focused on the main scheduler, whatever
                    // IsFocused reports.
                    d(Observable.FromEventPattern<FocusEventArgs>(
                        h => Entry.Focused += h,
                        h => Entry.Focused -= h)
                    .Select(x => x.EventArgs.IsFocused)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => State = EntryState.Focused)
                    .Subscribe());

                    // Unlike the Focused stream this one has no ObserveOn, so State is set on the
                    // thread that raised Unfocused.
                    d(Observable.FromEventPattern<FocusEventArgs>(
                        h => Entry.Unfocused += h,
                        h => Entry.Unfocused -= h)
                    .Select(x => x.EventArgs.IsFocused)
                    .Do(x => State = EntryState.Normal)
                    .Subscribe());
                });
            }

            // This runs on every binding-context change, including to null, outside the
            // WhenActivated block, so the handler is taken off before it is added again.
            Entry.PropertyChanging -= Entry_PropertyChanging;
            Entry.PropertyChanging += Entry_PropertyChanging;
        }

        /// <summary>
        /// Here IsPassword alone is enough. A password field with ExpandOnFocus false and label
        /// text expands, whereas HandleFocus would not expand it.
        /// </summary>
        public void ExpandInstructions()
        {
            if ((IsPassword && !string.IsNullOrEmpty(ValidationLabel.Text)) || (ExpandOnFocus && !string.IsNullOrEmpty(ValidationLabel.Text)))
                Instructions.IsExpanded = true;
        }

        /// <summary>
        /// A tap sets State to Focused, and the callback path focuses the Entry. If State is
        /// already Focused, no callback fires and nothing is refocused.
        /// </summary>
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            State = EntryState.Focused;
        }
    }
}
