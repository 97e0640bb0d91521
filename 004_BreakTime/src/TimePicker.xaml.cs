/*
 * Provides an editable time combo box: a culture-chosen ITime strategy fills the list, filters
 * keystrokes and normalises typed text, while TimePicker mirrors the chosen value into the
 * SelectedTime dependency property. The text box named contentPresenter exists only after
 * OnApplyTemplate, so handlers that touch TimeText check it for null first. TimeSelectionChanged
 * fires when a list item is picked or when leaving the box changes the typed text, and TextChanged
 * fires once the typed text is about as long as a full time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BreakTime
{
    /// <summary>
    /// The 24-hour strategy, using the invariant culture's short time pattern, HH:mm, both for the
    /// list items and for parsing.
    /// </summary>
    public class Time24Hour: ITime
    {
        public string ItemStringFormat
        {
            get
            {
                return System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern;
            }
        }

        public int DesignatorLength
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator.Length;
            }
        }

        public string SelectedTime { get; set; }

        public int TimeLength
        {
            get
            {
                // Five characters for HH:mm; TimePicker uses this to decide when typed text is
                // long enough to report.
                return ItemStringFormat.Length;
            }
        }

        /// <summary>
        /// Unparsable text becomes 00:00, because the failed parse leaves the default DateTime
        /// whose time is midnight; 9:5 or 25:00 becomes 00:00, while 09:30 stays.
        /// </summary>
        public string AdjustTimePicked(string timePickerText)
        {
            ValidateTime(timePickerText, out timePickerText);
            SelectedTime = timePickerText;
            return timePickerText;
        }

        public List<string> FillTimes()
        {
            // 48 half-hour steps from midnight, giving 00:00, 00:30 through 23:30.
            return Enumerable.Range(0, 48).Select(min =>
            {
                DateTime date = DateTime.Today;
                date = date.AddMinutes(30 * min);
                return date.ToString(ItemStringFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            ).ToList();
        }

        public void ValidateOnPreviewKeyDown(KeyEventArgs e, ComboBox timePicker, TextBox timeText)
        {
            // The Oem1 key with Shift, marked as the colon, is accepted only at caret position 2
            // when no colon is present yet, as in 09 becoming 09:.
            if (e.KeyboardDevice.IsKeyDown(Key.Oem1) //:
                && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) && !timeText.Text.Contains(":") && timeText.CaretIndex == 2)
            {
                return;
            }

            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Insert || e.Key == Key.Tab)
            {
                return;
            }

            // Any other key outside the top-row digits is swallowed, and once the text holds five
            // characters a digit is also blocked unless some text is selected to be replaced.
            if (!(e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = true;
            }

            if (timeText.Text.Length >= 5 && timeText.SelectionLength == 0)
            {
                e.Handled = true;
            }
        }

        public bool ValidateTime(string time, out string outTime)
        {
            var ret = ValidateTime(time, out DateTime timeDate);
            outTime = timeDate.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, System.Globalization.CultureInfo.InvariantCulture);
            return ret;
        }

        public static bool ValidateTime(string time, out DateTime outTime)
        {
            var defaultFormat = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern;
            // TryParseExact with HH:mm needs two-digit hours and minutes, so 9:30 fails while
            // 09:30 passes.
            return DateTime.TryParseExact(time, defaultFormat, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out outTime);
        }
    }

    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : ComboBox
    {
        /// <summary>
        /// Defaults to 00:00.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProp =
            DependencyProperty.Register("SelectedTime", typeof(string), typeof(TimePicker), new UIPropertyMetadata("00:00"));

        public event Action TimeSelectionChanged;
        public event Action TextChanged;
        private event Action TimeTextInitialized;

        public string SelectedTime
        {
            get
            {
                // The stored string is returned through TimeDayHelper.ParseTimeInString, not as
                // stored.
                return GetTimeValue(SelectedTimeProp);
            }
            set
            {
                SetValue(SelectedTimeProp, value);
            }
        }

        public string GetTimeValue(DependencyProperty prop)
        {
            return TimeDayHelper.ParseTimeInString((string)GetValue(prop));
        }

        public TextBox TimeText;

        ITime _timePicker;

        public TimePicker()
        {
            DataContext = this; 
            InitializeComponent();
            // Initialize the correct class based on culture
            if (TimeDayHelper.Is24Hour)
            {
                _timePicker = new Time24Hour();
            }
            else
            {
                _timePicker = new Time12Hour();
            }

            FillTimes();
        }

        public override void OnApplyTemplate()
        {
            TimeText = (TextBox)GetTemplateChild("contentPresenter");
            TimeTextInitialized?.Invoke();
            base.OnApplyTemplate();
        } 

        public void FillTimes()
        {
            // Items are appended, not replaced, so each call adds the full list again.
            _timePicker.FillTimes().ForEach(t => { Items.Add(t); });
            ItemStringFormat = _timePicker.ItemStringFormat;
        }

        private void timePicker_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With TimeLength 5, typing 09:3 (four characters) already raises TextChanged, as does
            // any longer text.
            if (TimeText != null && TimeText.Text.Length + 1 >= _timePicker.TimeLength)
            {
                TextChanged?.Invoke();
            }
        }

        private void timePicker_LostFocus(object sender, RoutedEventArgs e)
        {
            AdjustTimePicked();
        }

        private void timePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            _timePicker.ValidateOnPreviewKeyDown(e, sender as ComboBox, TimeText);
        }

        private void timePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem != null && TimeText != null)
            {
                // Text and the inner text box are both set so the display and the stored value
                // agree before listeners run.
                Text = TimeText.Text = SelectedItem.ToString();
                SelectedTime = Text;
                TimeSelectionChanged?.Invoke();
            }
        }

        public void AdjustTimePicked()
        {
            var oldSelected = TimeText.Text;

            // Leaving the box rewrites the text into its normalised form; the event fires only if
            // that differs from what was typed.
            Text = _timePicker.AdjustTimePicked(TimeText.Text);
            SelectedTime = Text;

            if (oldSelected != SelectedTime)
            {
                TimeSelectionChanged?.Invoke();
            }
        }

        private void timePicker_Loaded(object sender, RoutedEventArgs e)
        {
            // On load the display is taken from the property, which may have been set before the
            // template existed.
            Text = TimeDayHelper.ParseTimeInString(SelectedTime);
        }
    }
}
