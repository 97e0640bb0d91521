/*
 * Backs the preferences panel: it builds the notification sound list, turns combo box picks into
 * App.Prefs.SoundFile with a sample playback, and reports duration and work-schedule edits through
 * its two events. Sound handling keeps a marker in _previousSoundChoice so that the selection
 * changes it raises itself while handling the custom-file dialog are absorbed without overwriting
 * the stored file. The work-schedule controls are seeded from App.Prefs in the constructor. The
 * two time pickers are kept in order by pulling the edited one back to the other's value when its
 * text fails to parse or from would come after to.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BreakTime.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;
using Microsoft.Win32;

namespace BreakTime
{
    ///<summary>
    /// Enum string value converter
    ///</summary>
    public sealed class WorkToStringConverter : EnumToStringConverter<WorkDuration> {}

    public sealed class WorkEnumExtension : EnumToStringExtension<WorkDuration> {}

    public sealed class BreakToStringConverter : EnumToStringConverter<BreakDuration> {}

    public sealed class BreakEnumExtension : EnumToStringExtension<BreakDuration> {}

    /// <summary>
    /// Interaction logic for PrefPanel.xaml
    /// </summary>
    public partial class PrefPanel : UserControl
    {
        /// <summary>
        /// Holds Strings.customSound while the file dialog is being handled, otherwise the last
        /// stored sound file; the custom value makes the next selection change return early.
        /// </summary>
        private string _previousSoundChoice;
        /// <summary>
        /// Raised with true for a work duration change and false for a break duration change.
        /// </summary>
        public event Action<bool> BreakOrWorkDurationChanged;
        public event Action<bool> OnWorkScheduleSettingChanged;

        private bool _firstSelectionChange = true;

        /// <summary>
        /// One player is reused so that each new selection can stop the sample still playing from
        /// the previous one.
        /// </summary>
        private SoundPlayer soundPlayer = new SoundPlayer();

        public ObservableCollection<Sound> Configurations { get; set; } = new ObservableCollection<Sound>();

        public PrefPanel()
        {
            // Bindings in the markup resolve against this control because it is its own data
            // context.
            DataContext = this;

            InitializeComponent();
            // Runs after InitializeComponent because it needs cmbSoundNotif to exist.
            FillConfigurations();

            spWorkSchedule.IsEnabled = App.Prefs.UseWorkSchedule;
            nodaysSelected.Visibility = App.Prefs.DaysSelected == 0 ? Visibility.Visible : Visibility.Hidden;
            timeFromPicker.SelectedTime = App.Prefs.SelectedFromTime;
            timeToPicker.SelectedTime = App.Prefs.SelectedToTime;
        }

        private void FillConfigurations()
        {
            // The list order is no sound, a null entry, custom sound, a null entry, the saved
            // sound, then each .wav file in the Windows Media folder.
            Configurations.Clear();

            Configurations.Add(new Sound(Strings.noSound));
            // An entry with null name and path; its combo item is null, so choosing it ends the
            // selection handler at the null check.
            Configurations.Add(new Sound(null, null));
            Configurations.Add(new Sound(Strings.customSound));
            Configurations.Add(new Sound(null, null));

            // The saved choice is listed by its file name without extension, which is also the
            // text used to reselect it below; a saved path ending in chime.wav appears as chime.
            var s = new Sound(Path.GetFileNameWithoutExtension(App.Prefs.SoundFile), App.Prefs.SoundFile);
            Configurations.Add(s);

            try
            {
                var windowsMediaDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");
                // EndsWith here is case-sensitive, so a file ending in .WAV is not listed.
                var sounds = Directory.EnumerateFiles(windowsMediaDir).Where(f => f.EndsWith(".wav"));

                foreach (var file in sounds)
                {
                    Configurations.Add(new Sound(Path.GetFileNameWithoutExtension(file), file));
                }

                // ItemsSource gets a projection of names, not the observable collection, so later
                // additions to Configurations only show up when ItemsSource is assigned again.
                cmbSoundNotif.ItemsSource = Configurations.Select(x => x.Name);
                cmbSoundNotif.SelectedItem = Path.GetFileNameWithoutExtension(App.Prefs.SoundFile);
            }
            catch (Exception ex)
            {
                // If the folder cannot be read, the fixed entries and the saved sound are still
                // bound and selected.
                Logging.PTLog("Could not retrieve the sound files from system - {0}", ex);
                cmbSoundNotif.ItemsSource = Configurations.Select(x => x.Name);
                cmbSoundNotif.SelectedItem = Path.GetFileNameWithoutExtension(App.Prefs.SoundFile);
            }
        }

        private void comboKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is ComboBox combo && e.Key == Key.Return)
            {
                combo.IsDropDownOpen = true;
            }
        }

        private void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is CheckBox check && (e.Key == Key.Return || e.Key == Key.Space))
            {
                check.IsChecked = !check.IsChecked;
            }
        }

        // User clicked on selection
        private void cmbSoundNotif_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stopping first means any playing sample ends even when this event returns early.
            soundPlayer.Stop();

            // The first selection change, such as the one from restoring the saved sound, is
            // skipped so no sample plays and nothing is written to the preferences.
            if (_firstSelectionChange)
            {
                _firstSelectionChange = false;
                return;
            }

            if (cmbSoundNotif.SelectedItem == null || cmbSoundNotif.SelectedValue == null)
            {
                return;
            }

            // No sound (Default)
            if (cmbSoundNotif.SelectedItem.ToString() == Strings.noSound)
            {
                App.Prefs.SoundFile = Strings.noSound;
                return;
            }

            // Reached by the nested selection change that the custom branch raises when it selects
            // the newly added file; it records the stored file and returns, leaving the sample
            // playback to the outer call.
            if (_previousSoundChoice == Strings.customSound)
            {
                _previousSoundChoice = App.Prefs.SoundFile;
                return;
            }

                // Custom sound clicked
            if (cmbSoundNotif.SelectedItem.ToString() == Strings.customSound)
            {
                _previousSoundChoice = Strings.customSound;
                OpenFileDialog ofd = new OpenFileDialog { Filter = "WAV Files | *.wav" };
                bool? result = ofd.ShowDialog();

                if (result == true)
                {
                    App.Prefs.SoundFile = ofd.FileName;
                    var filename = Path.GetFileNameWithoutExtension(App.Prefs.SoundFile);
                    // The file is appended as a new entry and the names are rebound, because the
                    // earlier projection would not show it; selecting the name then raises the
                    // nested event handled above.
                    Configurations.Add(new Sound(filename, App.Prefs.SoundFile));

                    cmbSoundNotif.ItemsSource = Configurations.Select(x => x.Name);
                    cmbSoundNotif.SelectedItem = filename;
                }
                else
                {
                    // On cancel the selection falls back to no sound. The nested event this raises
                    // takes the no-sound branch, so the custom marker is cleared first.
                    _previousSoundChoice = App.Prefs.SoundFile;
                    cmbSoundNotif.SelectedItem = Strings.noSound;
                }
            }
            else
            {
                // Find file
                App.Prefs.SoundFile = Configurations.FirstOrDefault(p => p.Name == cmbSoundNotif.SelectedItem.ToString())?.Filepath;
                _previousSoundChoice = App.Prefs.SoundFile;
            }

            // Play a sample
            if (App.Prefs.SoundFile != null
                && App.Prefs.SoundFile != Strings.noSound
                && App.Prefs.SoundFile != Strings.customSound)
            {
                try
                {
                    soundPlayer.SoundLocation = App.Prefs.SoundFile;
                    soundPlayer.Play();
                    
                }
                catch (Exception)
                {
                    // Could not play file (BadHeader Exception due to some wav files)
                    MsgBox.showModal(Strings.unsupportedWav, Strings.toolName,
                        MsgBoxButton.OK, MsgBoxImage.Error);
                    
                    // Revert back sound to default
                    App.Prefs.SoundFile = Strings.noSound;
                    // This reselection raises the handler again, which takes the no-sound branch.
                    cmbSoundNotif.SelectedItem = Strings.noSound;
                }
            }
            
        }

        /// <summary>
        /// Listeners tell this break combo apart from the work combo only by the false flag.
        /// </summary>
        private void breakComboSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change break duration
            BreakOrWorkDurationChanged?.Invoke(false);
        }

        private void workComboBoxSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change work duration
            BreakOrWorkDurationChanged?.Invoke(true);
        }

        /// <summary>
        /// spWorkSchedule is null for events raised before the named element is assigned, so such
        /// early events change nothing.
        /// </summary>
        private void UseWorkScheduleCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (spWorkSchedule != null)
            {
                // Turning the schedule on with no days chosen defaults to weekdays, and ChangeDays
                // redraws the day buttons to show that value.
                if (App.Prefs.DaysSelected == 0)
                {
                    App.Prefs.DaysSelected = SelectedDaysInWeek.Weekdays;
                    weekDays.ChangeDays();
                }

                // The panel's enabled state is read back from App.Prefs.UseWorkSchedule, not from
                // the checkbox itself.
                spWorkSchedule.IsEnabled = App.Prefs.UseWorkSchedule;
                OnWorkScheduleSettingChanged?.Invoke(true);
            }
        }

        private void UseWorkScheduleCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            if (spWorkSchedule != null)
            {
                spWorkSchedule.IsEnabled = App.Prefs.UseWorkSchedule;
                OnWorkScheduleSettingChanged?.Invoke(false);
            }
        }

        private void timeFromPickerChanged()
        {
            // Stores the picker's SelectedTime, whose getter passes the raw value through
            // TimeDayHelper.ParseTimeInString.
            App.Prefs.SelectedFromTime = timeFromPicker.SelectedTime;
            OnWorkScheduleSettingChanged?.Invoke(true);
        }

        private void timeToPickerChanged()
        {
            App.Prefs.SelectedToTime = timeToPicker.SelectedTime;
            OnWorkScheduleSettingChanged?.Invoke(true);
        }

        private void timeToPickerTextChanged()
        {
            try
            {
                // If the to time fails to parse or is earlier than the from time, it is
                // overwritten with the from picker's text; from 09:00 and to 08:30 gives to 09:00.
                // Any exception along the way is ignored.
                bool isToTimeValid = TimeDayHelper.ParseTime(timeToPicker.TimeText.Text, out TimeSpan selectToTime);
                TimeDayHelper.ParseTime(timeFromPicker.TimeText.Text, out TimeSpan selectFromTime);
                if (timeFromPicker != null && (selectFromTime > selectToTime || !isToTimeValid))
                {
                    timeToPicker.TimeText.Text = timeToPicker.Text = timeFromPicker.Text;
                    timeToPicker.SelectedTime = timeFromPicker.Text;
                }
            }
            catch { }
        }

        private void timeFromPickerTextChanged()
        {
            try
            {
                // Mirror of the to handler: an unparsable from time, or one later than to, is
                // replaced with the to picker's text, so from 18:00 against to 17:00 becomes
                // 17:00.
                TimeDayHelper.ParseTime(timeToPicker.TimeText.Text, out TimeSpan selectToTime);
                bool isFromTimeValid = TimeDayHelper.ParseTime(timeFromPicker.TimeText.Text, out TimeSpan selectFromTime);
                if (timeToPicker != null && (selectFromTime > selectToTime || !isFromTimeValid))
                {
                    timeFromPicker.TimeText.Text = timeFromPicker.Text = timeToPicker.Text;
                    timeFromPicker.SelectedTime = timeToPicker.Text;
                }
            }
            catch { }
        }

        /// <summary>
        /// Called after a day is added or removed; the warning label shows only while no day at all
        /// is selected.
        /// </summary>
        private void onWeekdaysChanged()
        {
            OnWorkScheduleSettingChanged?.Invoke(true);
            nodaysSelected.Visibility = App.Prefs.DaysSelected == 0 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
