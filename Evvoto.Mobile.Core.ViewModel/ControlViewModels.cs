/*
 * Holds the bindable state for the library's input controls. Each view model raises a change
 * notification through RaiseAndSetIfChanged only when a set value differs from the stored one, so
 * a bound control updates only on real changes. The two enums name the focus and validation looks
 * an underlined entry can take. The classes carry no logic of their own and leave all behaviour to
 * the controls that bind them.
 */
using ReactiveUI;

namespace Evvoto.Mobile.Core.ViewModel
{
    /// <summary>
    /// Focus look of an underlined entry. Normal is the zero value, so a new
    /// EntryUnderlinedViewModel starts in it.
    /// </summary>
    public enum EntryState
    {
        Normal,
        Default,
        Focused
    }

    /// <summary>
    /// Validation look of an underlined entry. A new view model starts at Normal, the zero value,
    /// until a caller sets another.
    /// </summary>
    public enum EntryValidation
    {
        Normal,
        Error,
        Validated,
        Valid,
        Invalid,
        Empty
    }

    /// <summary>
    /// Backs a checkbox with a label. IsChecked starts false, and the control flips it when tapped.
    /// </summary>
    public class CheckboxWithTextViewModel : ReactiveObject
    {
        private bool _isChecked;
        private string _text;

        public bool IsChecked
        {
            get => _isChecked;
            set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }

        public string Text
        {
            get => _text;
            set => this.RaiseAndSetIfChanged(ref _text, value);
        }
    }

    public class LocationControlViewModel : ReactiveObject
    {
        private string _selected;

        public string Selected
        {
            get => _selected;
            set => this.RaiseAndSetIfChanged(ref _selected, value);
        }
    }

    public class EntryUnderlinedViewModel : ReactiveObject
    {
        private string _text;
        private string _placeholder;
        private string _title;
        private string _instructions;
        private EntryState _state;
        private EntryValidation _validation;

        public string Text
        {
            get => _text;
            set => this.RaiseAndSetIfChanged(ref _text, value);
        }

        public string Placeholder
        {
            get => _placeholder;
            set => this.RaiseAndSetIfChanged(ref _placeholder, value);
        }

        public string Title
        {
            get => _title;
            set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public string Instructions
        {
            get => _instructions;
            set => this.RaiseAndSetIfChanged(ref _instructions, value);
        }

        public EntryState State
        {
            get => _state;
            set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public EntryValidation Validation
        {
            get => _validation;
            set => this.RaiseAndSetIfChanged(ref _validation, value);
        }

        /// <summary>How the date field writes and reads its text.</summary>
        public string DateFormat { get; set; } = "dd/MM/yyyy";
    }
}
