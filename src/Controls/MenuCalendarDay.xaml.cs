/*
 * One tappable day cell of the calendar grid. Setting its DateTime disables and greys the cell
 * when that date is before today. Tapping toggles IsSelected, which switches the label between
 * white and black, and writes the cell's day number, or 0, back to the owning MenuCalendar's Day.
 */
using System;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
	public partial class MenuCalendarDay : ContentView
	{
		public MenuCalendarDay()
		{
			InitializeComponent();
            base.PropertyChanged += this.OnPropertyChanged;
        }
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This greys the label whenever the cell becomes disabled by any route.
            // DateTimeChanged then sets its own colour after disabling the cell.
            if (e.PropertyName.Equals(nameof(IsEnabled)) && !this.IsEnabled)
            {
                DayLabel.TextColor = Color.FromHex("#66000000");
            }
        }
        public static readonly BindableProperty DayProperty = BindableProperty.Create(nameof(Day),
				typeof(int), typeof(MenuCalendarDay), 0, defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected),
				typeof(bool), typeof(MenuCalendarDay), false, defaultBindingMode: BindingMode.OneWay,
				propertyChanged: IsSelectedChanged);
		private static void IsSelectedChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var calendarDay = (MenuCalendarDay)bindable;
            calendarDay.DayLabel.TextColor = calendarDay.IsSelected ? Color.White : Color.Black;
		}

		/// <summary>
		/// The property is registered under the name BookCalendar, so bindings must use that name
		/// rather than MenuCalendar.
		/// </summary>
		public static readonly BindableProperty BookCalendarProperty = BindableProperty.Create("BookCalendar",
				typeof(MenuCalendar), typeof(MenuCalendarDay), null, defaultBindingMode: BindingMode.OneWay);

		
        public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(nameof(DateTime),
				typeof(DateTime), typeof(MenuCalendarDay), default(DateTime), defaultBindingMode: BindingMode.OneWay,
				propertyChanged: DateTimeChanged);

		private static void DateTimeChanged(BindableObject bindable, object oldvalue, object newvalue) {
			var calendarDay = (MenuCalendarDay)bindable;
			// The comparison uses only the date part, so today stays enabled whatever the time of
			// day.
			calendarDay.IsEnabled = (calendarDay.DateTime.Date >= DateTime.Today);
			if (!calendarDay.IsEnabled) {
				calendarDay.DayLabel.TextColor = Color.FromHex("#99000000");
			}
		}


        public DateTime DateTime {
			get => (DateTime)GetValue(DateTimeProperty);
			set => SetValue(DateTimeProperty, value);
		}
		
		public int Day {
			get => (int)GetValue(DayProperty);
			set => SetValue(DayProperty, value);
		}

		public bool IsSelected {
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		public MenuCalendar MenuCalendar {
			get => (MenuCalendar)GetValue(BookCalendarProperty);
			set => SetValue(BookCalendarProperty, value);
		}
		

		void TapGestureRecognizer_OnTapped(object sender, EventArgs e) {
			IsSelected = !this.IsSelected;
			// MenuCalendar must be set; ConfigureDays assigns it for every cell it creates.
			// Tapping 12 while 5 is selected makes Day 12, and DayChanged deselects 5. Tapping 12
			// again sets Day to 0, which clears the highlight but leaves Selected unchanged.
			MenuCalendar.Day = IsSelected ? Day : 0;
		}
    }
}
