/*
 * Checks BreakTime's time helpers and duration presets without starting the WPF application. It
 * covers how each day maps to a schedule flag, how stored "HH:mm" times parse, and whether every
 * preset has a resource text.
 */
using System;
using System.Globalization;
using System.Linq;
using BreakTime;
using BreakTime.Properties;
using Xunit;

namespace Toolbox.Tests
{
    // Scheduler, the windows and the preferences read App (a WPF Application); the time rules and
    // presets below run without it.
    public class BreakTimeTests
    {
        [Fact]
        public void EachWeekdayHasItsScheduleFlag()
        {
            // The comparison is by name, so each DayOfWeek must map to the flag of the same name,
            // whatever the two enums' numeric values are.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                Assert.Equal(day.ToString(), TimeDayHelper.GetSelectedDayOfWeek(day).ToString());
            var weekdays = new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
            // OR-ing the five working days onto an empty set must give exactly the Weekdays value,
            // so Weekdays holds those five flags and no other.
            Assert.Equal(SelectedDaysInWeek.Weekdays, weekdays.Aggregate((SelectedDaysInWeek)0, (a, d) => a | TimeDayHelper.GetSelectedDayOfWeek(d)));
        }

        [Fact]
        public void ParseTimeReadsStoredTimesAndFallsBackToMidnight()
        {
            Assert.True(TimeDayHelper.ParseTime("17:30", out var time));
            Assert.Equal(new TimeSpan(17, 30, 0), time);
            // A failed parse returns false and still sets the out value, to TimeSpan.Zero, which
            // is midnight.
            Assert.False(TimeDayHelper.ParseTime("no time", out time));
            Assert.Equal(TimeSpan.Zero, time);
            Assert.Equal("17:30", TimeDayHelper.ParseTimeInString24Hrs("17:30"));

            // A culture whose time separator is not ':' still writes times that parse back.
            var culture = CultureInfo.CurrentCulture;
            // InvariantCulture itself is read-only, so changing its separator would throw; a clone
            // can be changed.
            var dotted = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            dotted.DateTimeFormat.TimeSeparator = ".";
            CultureInfo.CurrentCulture = dotted;
            try
            {
                Assert.Equal("17:30", TimeDayHelper.ParseTimeInString24Hrs("17:30"));
            }
            finally
            {
                // Restoring the culture in finally keeps the dotted culture from reaching later
                // tests on this thread, even when the assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DurationPresetsAreMinutesWithTheirTexts()
        {
            // The presets' numeric values are their minutes: WorkFiftyMins is 50, BreakFiveMins is
            // 5, SnoozeOneMin is 1.
            Assert.Equal(50, (int)WorkDuration.WorkFiftyMins);
            Assert.Equal(5, (int)BreakDuration.BreakFiveMins);
            Assert.Equal(1, (int)SnoozeDuration.SnoozeOneMin);
            // Each preset's enum name is its resource key. A missing or empty text fails, and the
            // assertion message names the preset.
            foreach (var preset in Enum.GetValues(typeof(WorkDuration)).Cast<Enum>()
                         .Concat(Enum.GetValues(typeof(BreakDuration)).Cast<Enum>())
                         .Concat(Enum.GetValues(typeof(SnoozeDuration)).Cast<Enum>()))
                Assert.False(string.IsNullOrEmpty(Strings.ResourceManager.GetString(preset.ToString())), preset.ToString());
        }
    }
}
