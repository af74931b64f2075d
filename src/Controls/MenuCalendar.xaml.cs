/*
 * Shows a Monday-first month grid of day views and tracks one selected date through the Year,
 * Month and Day properties. Setting Month rebuilds the grid through ConfigureDays, and setting Day
 * marks the matching day view. Whenever Year, Month and Day are all set, SetSelectedDate combines
 * them into Selected. The month commands shift a private current date and write Year before Month,
 * so the grid is rebuilt for the new year. A back button is shown only for months after the
 * current one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
	public partial class MenuCalendar : ContentView
	{
		public MenuCalendar()
		{
			// The order of assignments matters. Year is set first, and its SetSelectedDate returns
			// early because Month is still 0. Setting Month builds the grid for that year. Setting
			// Day last finds today's view in Days, selects it and sets Selected to today.
			InitializeComponent();
			_currentDateTime = DateTime.Now;
			this.Year = _currentDateTime.Year;
			this.Month = _currentDateTime.Month;
            this.Day = _currentDateTime.Day;
			this.MonthSpan.Text = _currentDateTime.ToString("MMMM").ToUpper();
			this.YearSpan.Text = _currentDateTime.Year.ToString();
        }

		public ICommand SubtractMonth => new Command(() =>
		{
			_currentDateTime = _currentDateTime.AddMonths(-1);
			// Day is cleared before Month changes. This deselects the view in the outgoing grid
			// and stops SetSelectedDate from building an invalid date, such as day 31 in a 30-day
			// month. Selected keeps its previous value because SetSelectedDate skips a Day of 0.
			this.Day = 0;
			this.Year = _currentDateTime.Year;
			this.Month = _currentDateTime.Month;
			this.MonthSpan.Text = _currentDateTime.ToString("MMMM").ToUpper();
			this.YearSpan.Text = _currentDateTime.Year.ToString();
		});

		public ICommand AddMonth => new Command(() =>
		{

			_currentDateTime = _currentDateTime.AddMonths(1);
			this.Day = 0;
			this.Year = _currentDateTime.Year;
			this.Month = _currentDateTime.Month;
			this.MonthSpan.Text = _currentDateTime.ToString("MMMM").ToUpper();
			this.YearSpan.Text = _currentDateTime.Year.ToString();
        });

        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(nameof(Selected),
                typeof(DateTime), typeof(MenuCalendar), default(DateTime), BindingMode.OneWay, null, SelectedChange);
        private DateTime _currentDateTime;

        public DateTime Selected
		{
			get => (DateTime)GetValue(SelectedProperty);
			set => SetValue(SelectedProperty, value);
		}

		private static void SelectedChange(BindableObject bindable, object oldvalue, object newvalue)
		{
			var menuCalendar = (MenuCalendar)bindable;
			// A Selected set to the default DateTime clears the highlight on every day view in the
			// grid.
			if (menuCalendar.Selected == default)
			{
				foreach (var view in menuCalendar.Calendar.Children)
				{
					((MenuCalendarDay)view).IsSelected = false;
				}
			}
		}

		public static readonly BindableProperty YearProperty = BindableProperty.Create(nameof(Year),
				typeof(int), typeof(MenuCalendar), 0, BindingMode.OneWay, null, AnyPropertyChanged);
		public int Year
		{
			get => (int)GetValue(YearProperty);
			set => SetValue(YearProperty, value);
		}

		public static readonly BindableProperty MonthProperty = BindableProperty.Create(nameof(Month),
				typeof(int), typeof(MenuCalendar), 0, BindingMode.OneWay, null, MonthChanged);
		public int Month
		{
			get => (int)GetValue(MonthProperty);
			set => SetValue(MonthProperty, value);
		}

		public static readonly BindableProperty DayProperty = BindableProperty.Create(nameof(Day),
				typeof(int), typeof(MenuCalendar), 0, BindingMode.OneWay, null, DayChanged);
		private static void DayChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var menuCalendar = (MenuCalendar)bindable;
			// The old day is looked up in the current Days list. After a month change that list
			// already holds the new month's views, so the lookup deselects the view with the same
			// day number there.
			if (oldvalue != null && (int)oldvalue > 0)
			{
				var view = menuCalendar.Days.FirstOrDefault(x => x.Day == (int)oldvalue);
				if(view != null)
				{
					view.IsSelected = false;
					menuCalendar.SetSelectedDate();
				}
			}
			if(newvalue != null && (int)newvalue > 0)
			{				
				var view = menuCalendar.Days.FirstOrDefault(x => x.Day == (int)newvalue);
				if(view != null)
				{
					view.IsSelected = true;
					menuCalendar.SetSelectedDate();
				}
			}
			if (newvalue == null)
				menuCalendar.Selected = default;
		}
		public int Day
		{
			get => (int)GetValue(DayProperty);
			set => SetValue(DayProperty, value);
		}


		public static readonly BindableProperty DaysProperty = BindableProperty.Create(nameof(Days),
				typeof(List<MenuCalendarDay>), typeof(MenuCalendar), null, BindingMode.OneWay);
		private static void MonthChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var menuCalendar = (MenuCalendar)bindable;
			menuCalendar.ConfigureDays();
			menuCalendar.SetSelectedDate();
		}
		public List<MenuCalendarDay> Days
		{
			get => (List<MenuCalendarDay>)GetValue(DaysProperty);
			set => SetValue(DaysProperty, value);
		}
		private void ConfigureDays()
		{
			// Views, rows and the Days list are all rebuilt, so no selection carries over into the
			// new month.
			this.Calendar.Children.Clear();
			this.Calendar.RowDefinitions.Clear();
			this.Days = new List<MenuCalendarDay>();
			var days = DateTime.DaysInMonth(Year, Month);
			int row = 0;
			for (int i = 1; i <= days; i++)
			{
				var dateTime = new DateTime(Year, Month, i);
				var day = dateTime.DayOfWeek;
				var calendarDay = new MenuCalendarDay
				{
					Day = i,
					MenuCalendar = this,
					DateTime = dateTime
				};
				this.Days.Add(calendarDay);
				this.Calendar.Children.Add(calendarDay);
				// Columns run Monday (0) to Sunday (6). A Sunday moves later days to the next row.
				// If the 1st is a Wednesday, it sits at column 2 of row 0, the 5th (Sunday) at
				// column 6, and the 6th at column 0 of row 1.
				Grid.SetColumn(calendarDay, GetDay(day));
				if (row > 0)
				{
					Grid.SetRow(calendarDay, row);
				}
				if (GetDay(day) == 6)
				{
					row++;
				}
				// A star-height row is added whenever the current row index goes past the defined
				// rows, so all weeks share the height evenly; a Sunday on the last day opens none.
				if (row + 1 > Calendar.RowDefinitions.Count && i < days)
				{
					Calendar.RowDefinitions.Add(new RowDefinition
					{
						Height = GridLength.Star
					});
				}
			}
			ShowBack();
        }
		private int GetDay(DayOfWeek day)
		{
			return day switch
			{
				DayOfWeek.Friday => 4,
				DayOfWeek.Monday => 0,
				DayOfWeek.Saturday => 5,
				DayOfWeek.Sunday => 6,
				DayOfWeek.Thursday => 3,
				DayOfWeek.Tuesday => 1,
				DayOfWeek.Wednesday => 2,
				_ => 0,
			};
		}
		private static void AnyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var menuCalendar = (MenuCalendar)bindable;
			menuCalendar.SetSelectedDate();
		}

		private void SetSelectedDate()
		{
			// Month or Day is 0 before the constructor finishes and after a month change. In that
			// case no date is formed and Selected is left as it is.
			if (Month == 0 || Day == 0)
				return;
			Selected = new DateTime(Year, Month, Day);
		}
		void ShowBack()
		{
			// With month 5 as the current month, viewing month 6 of the same year or any later
			// year shows the button, while viewing month 5 hides it.
			MonthBack.IsVisible = Year > DateTime.Now.Year || (Year == DateTime.Now.Year && Month > DateTime.Now.Month);
		}
    }
}
