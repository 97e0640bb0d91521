/*
 * Shows seven day toggle buttons ordered from the current culture's first day of the week and
 * keeps them in step with the App.Prefs.DaysSelected flags. Toggling a button sets or clears that
 * day's flag and raises DaysChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BreakTime
{
    public partial class Weekdays : UserControl
    {
        public event Action DaysChanged;

        /// <summary>
        /// Localised day names in display order, not in DayOfWeek order.
        /// </summary>
        public string[] DaysOfWeek = new string[7];

        public Weekdays()
        {
            InitializeComponent();
            DaysOfWeek = GetDaysOfWeek();

            ChangeDays();
        }

        private void Day_OnDaySelected(DayButton day)
        {
            if (day.IsChecked == true)
            {
                AddDay(day.DayId);
            }
            else
            {
                RemoveDay(day.DayId);
            }
        }

        public void ChangeDays()
        {
            var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
            var firstDay = (int)currentCulture.DateTimeFormat.FirstDayOfWeek;
            for (var i=0; i< DaysOfWeek.Length; i++)
            {
                // daysGrid must hold at least seven DayButton children; the button at position i
                // stands for day (i + firstDay) % 7.
                DayButton dayButton = (daysGrid.Children[i] as DayButton);

                dayButton.Day = DaysOfWeek[i];
                // With Monday first (1), position 0 is Monday and position 6 is (6 + 1) % 7 = 0,
                // Sunday.
                dayButton.DayId = (DayOfWeek)((i + firstDay) % 7);
                dayButton.IsChecked = App.Prefs.DaysSelected.HasFlag(TimeDayHelper.GetSelectedDayOfWeek(dayButton.DayId));
                // ChangeDays runs in the constructor and again when the schedule is enabled; the
                // handler is subscribed once.
                dayButton.OnDaySelected -= Day_OnDaySelected;
                dayButton.OnDaySelected += Day_OnDaySelected;
            }
        }

        private void RemoveDay(DayOfWeek dayId)
        {
            var selectedDays = TimeDayHelper.GetSelectedDayOfWeek(dayId);

            // Clearing with the complement of the flag leaves other days unchanged; removing an
            // unset day still raises DaysChanged.
            App.Prefs.DaysSelected &= ~selectedDays;

            DaysChanged?.Invoke();
        }

        private void AddDay(DayOfWeek dayId)
        {
            var selectedDays = TimeDayHelper.GetSelectedDayOfWeek(dayId);
            App.Prefs.DaysSelected |= selectedDays;

            DaysChanged?.Invoke();
        }

        private string[] GetDaysOfWeek()
        {
            var days = new string[7];
            var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
            var firstDay = (int)currentCulture.DateTimeFormat.FirstDayOfWeek;

            for (var i = 0; i < 7; i++)
            {
                var index = (i + firstDay) % 7;
                // Strings.days is split on commas and indexed by DayOfWeek number, so its first
                // name is taken as Sunday.
                days[i] = Properties.Strings.days.Split(',')[index];
            }

            return days;
        }
    }
}
