/*
 * Defines the tool's settings as WPF dependency properties. Each change goes through
 * OnPropertyChanged, which raises the static PropertyChanged event with the changed property. Each
 * duration setting pairs an enum with an int test override, and the Effective helpers choose the
 * override when it is nonzero. Work-schedule times are stored as invariant "HH:mm" strings and
 * pass through TimeDayHelper on read and write. Sound pairs a display name with an optional file
 * path.
 */
using System;
using System.Globalization;
using System.Windows;

using ToolboxCommon;

namespace BreakTime
{
    /// <summary>
    /// Filepath stays null when only a name is given.
    /// </summary>
    public class Sound
    {
        public string Name;
        public string Filepath;

        public Sound(string name)
        {
            Name = name;
            Filepath = null;
        }

        public Sound(string name, string filePath)
        {
            Name = name;
            Filepath = filePath;
        }
    }

    [ToolName("BreakTime")]
    public class BreakTimePrefs : ToolPreferences
    {
        /// <summary>
        /// Duration enums are cast to int and used as minutes by callers, for example in AddMinutes
        /// and in the multiplication by 60. Work defaults to WorkFiftyMins.
        /// </summary>
        public static readonly DependencyProperty WorkDurationProp = DependencyProperty.Register("WorkDuration", typeof(WorkDuration), typeof(BreakTimePrefs), new PropertyMetadata(BreakTime.WorkDuration.WorkFiftyMins));
        /// <summary>
        /// Test overrides default to 0, which means the enum value is used.
        /// </summary>
        public static readonly DependencyProperty TestWorkDurationProp = DependencyProperty.Register("TestWorkDuration", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
        public static readonly DependencyProperty BreakDurationProp = DependencyProperty.Register("BreakDuration", typeof(BreakDuration), typeof(BreakTimePrefs), new PropertyMetadata(BreakTime.BreakDuration.BreakFiveMins));
        public static readonly DependencyProperty TestBreakDurationProp = DependencyProperty.Register("TestBreakDuration", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
        public static readonly DependencyProperty SnoozeDurationProp = DependencyProperty.Register("SnoozeDuration", typeof(SnoozeDuration), typeof(BreakTimePrefs), new PropertyMetadata(BreakTime.SnoozeDuration.SnoozeOneMin));
        public static readonly DependencyProperty TestSnoozeDurationProp = DependencyProperty.Register("TestSnoozeDuration", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
        /// <summary>
        /// Incremented each time the completed-break notice is shown.
        /// </summary>
        public static readonly DependencyProperty BreakCountProp = DependencyProperty.Register("BreakCount", typeof(int), typeof(BreakTimePrefs), new PropertyMetadata(0));
        public static readonly DependencyProperty IsTrackingProp = DependencyProperty.Register("IsTracking", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
        public static readonly DependencyProperty IsIdleFromWorkProp = DependencyProperty.Register("IsIdleFromWork", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowFullScreenNotifProp = DependencyProperty.Register("ShowFullScreenNotif", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to the no-sound string, which openWindow compares against before playing.
        /// </summary>
        public static readonly DependencyProperty SoundFileProp = DependencyProperty.Register("SoundFile", typeof(String), typeof(BreakTimePrefs), new PropertyMetadata(Properties.Strings.noSound));
        public static readonly DependencyProperty UseWorkScheduleProp = DependencyProperty.Register("UseWorkSchedule", typeof(bool), typeof(BreakTimePrefs), new PropertyMetadata(false));
        /// <summary>
        /// A flags value; TimeDayHelper.GetSelectedDayOfWeek maps a weekday to its bit.
        /// </summary>
        public static readonly DependencyProperty DaysSelectedProp = DependencyProperty.Register("DaysSelected", typeof(SelectedDaysInWeek), typeof(BreakTimePrefs), new PropertyMetadata(SelectedDaysInWeek.Weekdays));
        /// <summary>
        /// The defaults are 24-hour strings in the same "HH:mm" form that SetTimeValue writes.
        /// </summary>
        public static readonly DependencyProperty SelectedFromTimeProp = DependencyProperty.Register("SelectedFromTime", typeof(String), typeof(BreakTimePrefs), (PropertyMetadata)new UIPropertyMetadata("08:00"));
        public static readonly DependencyProperty SelectedToTimeProp = DependencyProperty.Register("SelectedToTime", typeof(String), typeof(BreakTimePrefs), (PropertyMetadata)new UIPropertyMetadata("17:00"));

        public WorkDuration WorkDuration
        {
            get { return (WorkDuration)GetValue(WorkDurationProp); }
            set { SetValue(WorkDurationProp, value); }
        }

        public int TestWorkDuration
        {
            get { return (int)GetValue(TestWorkDurationProp); }
            set { SetValue(TestWorkDurationProp, value); }
        }

        public BreakDuration BreakDuration
        {
            get { return (BreakDuration)GetValue(BreakDurationProp); }
            set { SetValue(BreakDurationProp, value); }
        }

        public int TestBreakDuration
        {
            get { return (int)GetValue(TestBreakDurationProp); }
            set { SetValue(TestBreakDurationProp, value); }
        }

        public SnoozeDuration SnoozeDuration
        {
            get { return (SnoozeDuration)GetValue(SnoozeDurationProp); }
            set { SetValue(SnoozeDurationProp, value); }
        }

        public int TestSnoozeDuration
        {
            get { return (int)GetValue(TestSnoozeDurationProp); }
            set { SetValue(TestSnoozeDurationProp, value); }
        }

        public int BreakCount
        {
            get { return (int)GetValue(BreakCountProp); }
            set { SetValue(BreakCountProp, value); }
        }

        public bool IsTracking
        {
            get { return (bool)GetValue(IsTrackingProp); }
            set { SetValue(IsTrackingProp, value); }
        }

        public bool IsIdleFromWork
        {
            get { return (bool)GetValue(IsIdleFromWorkProp); }
            set { SetValue(IsIdleFromWorkProp, value); }
        }

        public bool ShowFullScreenNotif
        {
            get { return (bool)GetValue(ShowFullScreenNotifProp); }
            set { SetValue(ShowFullScreenNotifProp, value); }
        }

        public string SoundFile
        {
            get { return (string)GetValue(SoundFileProp); }
            set { SetValue(SoundFileProp, value); }
        }

        public bool UseWorkSchedule
        {
            get { return (bool)GetValue(UseWorkScheduleProp); }
            set { SetValue(UseWorkScheduleProp, value); }
        }

        public SelectedDaysInWeek DaysSelected
        {
            get { return (SelectedDaysInWeek)GetValue(DaysSelectedProp); }
            set { SetValue(DaysSelectedProp, value); }
        }

        /// <summary>
        /// Reads return the stored time in the display format of the current culture. Writes accept
        /// that format and store "HH:mm".
        /// </summary>
        public string SelectedFromTime
        {
            get { return GetTimeValue(SelectedFromTimeProp); }
            set { SetTimeValue(SelectedFromTimeProp, value); }
        }

        public string SelectedToTime
        {
            get { return GetTimeValue(SelectedToTimeProp); }
            set { SetTimeValue(SelectedToTimeProp, value); }
        }

        /// <summary>
        /// For example, a stored "17:00" comes back in a 12-hour culture as that culture's short
        /// time, such as "5:00 PM".
        /// </summary>
        public string GetTimeValue(DependencyProperty propName)
        {
            return TimeDayHelper.ParseTimeInString((string)GetValue(propName));
        }

        public void SetTimeValue(DependencyProperty propName, string selTime)
        {
            // The parse result is not checked. On failure the time is midnight, so unparseable
            // text is stored as "00:00".
            TimeDayHelper.ParseTime(selTime, out var time);
            // Building a DateTime from the ticks puts the time on day one, so only hours and
            // minutes are kept; "5:30 PM" is stored as "17:30".
            var storedTime = new DateTime(time.Ticks).ToString("HH:mm", CultureInfo.InvariantCulture);
            SetValue(propName, storedTime);
        }

        /// <summary>
        /// The test value wins when nonzero, else the enum's numeric value.
        /// </summary>
        public static int EffectiveBreakDuration()
        {
            if (App.Prefs.TestBreakDuration != 0)
                return App.Prefs.TestBreakDuration;
            return (int)App.Prefs.BreakDuration;
        }

        /// <summary>
        /// Same rule for work length; for example, a test value of 2 overrides a 50-minute setting.
        /// </summary>
        public static int EffectiveWorkDuration()
        {
            if (App.Prefs.TestWorkDuration != 0)
                return App.Prefs.TestWorkDuration;
            return (int)App.Prefs.WorkDuration;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Calls the base first, so the new value is in place before listeners read it.
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(e.Property);
        }

        /// <summary>
        /// Static, so one subscriber list serves every instance, and each change passes the changed
        /// property.
        /// </summary>
        internal static event Action<DependencyProperty> PropertyChanged;
    }
}
