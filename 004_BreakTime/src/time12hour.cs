/*
 * Handles time entry in the current culture's short time pattern. It lists 48 half-hour choices,
 * parses typed text into a normalized selection with change events, and filters keystrokes so the
 * hour digits, the separator and the designator stay well formed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace BreakTime
{
    public class Time12Hour:ITime
    {
        public List<string> TimeList = new();

        #region Implementation
        public event Action OnTimeSelectionChanged;
        public event Action<string> OnSelectedTimeAltered;

        public string SelectedTime { get; set; }
        public DateTimeFormatInfo DateTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat;
        public int DesignatorLength => CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator.Length;
        public string ItemStringFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        /// <summary>
        /// A single 'h' in the pattern means the hour may have two digits, so one is added. For
        /// example, "h:mm tt" (7 characters) gives 8, as in "12:30 PM".
        /// </summary>
        public int TimeLength
        {
            get
            {
                string timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.ToLower();
                return timeFormat.Count(t => t=='h')==1 ? timeFormat.Length+1 : timeFormat.Length;
            }
        }
        /// <summary>
        /// When the designator comes first, the digits start after it and one more character. With
        /// "AM" that is index 3.
        /// </summary>
        public int StartIndexOfTime => TimeDayHelper.IsDesignatorBeforeTime() ? DesignatorLength+1 : 0;

        /// <summary>
        /// On a failed parse, outTime is default, so the text is replaced by the normalized form of
        /// that default time. SelectedTime and the events are left alone. On success the altered
        /// text is announced, stored, and a change is signalled only if it differs.
        /// </summary>
        public string AdjustTimePicked(string timePickerText)
        {
            string oldTimePicked = SelectedTime;

            if (!ValidateTime(timePickerText, out DateTime outTime))
            {                
                timePickerText = TimeDayHelper.ParseTimeInString(outTime.ToString());
            }
            else
            {
                timePickerText = TimeDayHelper.ParseTimeInString(outTime.ToString());

                OnSelectedTimeAltered?.Invoke(timePickerText);
                SelectedTime = timePickerText;

                if (oldTimePicked!=SelectedTime)
                    OnTimeSelectionChanged?.Invoke();
            }
            return timePickerText;
        }

        public static bool ValidateTime(string time, out DateTime outTime)
        {
            string formatter = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            return DateTime.TryParseExact(time, formatter, CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.None, out outTime);
        }
        public List<string> FillTimes()
        {
           // Steps 0 to 47 times 30 minutes cover midnight through 23:30.
           return Enumerable.Range(0, 48).Select(min => (DateTime.Today.AddMinutes(30*min)).ToString(ItemStringFormat)).ToList();
        }
        public void ValidateOnPreviewKeyDown(KeyEventArgs e, ComboBox timePicker, TextBox textTime)
        {
            // Shift+Oem1 is let through while the text has no colon yet.
            if (e.KeyboardDevice.IsKeyDown(Key.Oem1) && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) && !textTime.Text.Contains(":"))
                return;

            // Deletion is refused right after the time separator or inside the designator.
            if (e.Key is Key.Back or Key.Delete)
            {
                if (textTime.Text.IndexOf(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator)==textTime.CaretIndex-1)
                    e.Handled = true;

                if (TimeDayHelper.IsDesignatorBeforeTime()&&textTime.CaretIndex <= DesignatorLength+1)
                    e.Handled = true;

                if (!TimeDayHelper.IsDesignatorBeforeTime()&&textTime.CaretIndex >= TimeLength-DesignatorLength)
                    e.Handled = true;
            }
            if (e.Key is Key.Back or Key.Delete or Key.Left or Key.Right or Key.Insert or Key.Tab) return;

            if (e.Key is>=Key.D0 and <=Key.D9)
            {
                // At the first hour digit of a full-length entry, only 0 or 1 are taken unless the
                // separator follows. A 1 is refused when the digit at the caret is above 2.
                if (textTime.CaretIndex==StartIndexOfTime&&textTime.Text.Length==TimeLength)
                {
                    if (e.Key!=Key.D0&&e.Key!=Key.D1&&textTime.Text[textTime.CaretIndex].ToString()!=CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator) e.Handled = true;

                    if (char.IsDigit(textTime.Text[textTime.CaretIndex]))
                    {
                        int y = Convert.ToInt32(textTime.Text[textTime.CaretIndex].ToString());
                        if (e.Key==Key.D1&&(y is>2 or<0)) e.Handled = true;
                    }
                }
                else if (textTime.CaretIndex==StartIndexOfTime+1)
                {
                    // At the second hour digit, 3 to 9 are only taken after a leading 0, so "05"
                    // is allowed but "15" is not.
                    if (e.Key is>=Key.D3 and <=Key.D9&&textTime.Text.IndexOf("0")!=StartIndexOfTime) e.Handled = true;
                }
                else if (textTime.Text.Length>=TimeLength&&textTime.SelectionLength==0) e.Handled = true;
            }
            else if (e.Key!=Key.Space) e.Handled = true;
            else if (textTime.Text.Length<TimeLength+1) return;
            else e.Handled = true;
        }
        #endregion
    }
}
