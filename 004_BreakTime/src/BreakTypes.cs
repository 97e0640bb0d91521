using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace BreakTime
{
    // Values are minutes; the names are the keys of their texts in Strings.resx.
    public enum WorkDuration
    {
        WorkTwentyMins = 20,
        WorkThirtyMins = 30,
        WorkFortyFiveMins = 45,
        WorkFiftyMins = 50,
        WorkSixtyMins = 60,
        WorkNinetyMins = 90
    }

    public enum BreakDuration
    {
        BreakTwoMins = 2,
        BreakFiveMins = 5,
        BreakTenMins = 10,
        BreakFifteenMins = 15
    }

    public enum SnoozeDuration
    {
        SnoozeOneMin = 1,
        SnoozeFiveMins = 5,
        SnoozeTenMins = 10
    }

    /// <summary>
    /// One bit a day, 1 &lt;&lt; DayOfWeek (Sunday = 1 … Saturday = 64).
    /// </summary>
    [Flags]
    public enum SelectedDaysInWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday
    }

    public enum NotificationState
    {
        NotStarted,
        Started,
        Completed,
        Snoozed
    }

    /// <summary>
    /// What a break window reports: the toast's split button reports ActionButton (a snooze) or
    /// MarkAsCompleted on a completed notice.
    /// </summary>
    public enum ClickType
    {
        Toast,
        ActionButton,
        OtherButton,
        DoneButton,
        MarkAsCompleted
    }

    /// <summary>
    /// The time format a TimePicker follows: Time24Hour or Time12Hour, by culture.
    /// </summary>
    public interface ITime
    {
        string ItemStringFormat { get; }
        int TimeLength { get; }
        string SelectedTime { get; set; }
        string AdjustTimePicked(string timePickerText);
        List<string> FillTimes();
        void ValidateOnPreviewKeyDown(KeyEventArgs e, ComboBox timePicker, TextBox timeText);
    }
}
