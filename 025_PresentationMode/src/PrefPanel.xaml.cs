/*
 * Code-behind for the preferences panel: it fills localized descriptions, keeps at least one of
 * the three setting checkboxes checked, and forwards checkbox changes to the running App.
 * Checkboxes register in checkBoxes as they load, the Checked and Unchecked handlers lock or
 * unlock boxes, then ChangeToolMode applies the change. It also reschedules turn-off, clears
 * remembered displays and adds Return/Space keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PresentationMode.Properties;
using StateCommon;
using ToolboxCommon;
using ToolboxCommon.Notifications;

namespace PresentationMode
{
    /// <summary>
    /// Logique d'interaction pour PrefPanel.xaml
    /// </summary>
    public partial class PrefPanel : ToolPrefsPanel
    {
        /// <summary>
        /// Setting checkboxes in load order, filled by chkSetting_Loaded and scanned by the lock
        /// logic for checked or disabled boxes.
        /// </summary>
        private List<CheckBox> checkBoxes = new List<CheckBox>();
        /// <summary>
        /// Number of setting checkboxes; the initial lock check waits until all of them have
        /// loaded.
        /// </summary>
        private const int PREF_CHKBOX_COUNT = 3;

        public PrefPanel()
        {
            InitializeComponent();
        }

        private void descPresModeOn_Loaded(object sender, RoutedEventArgs e)
        {
            descPresModeOn.Text = StringSubsitution.ReplaceParams(Strings.txtPresMode);
        }

        private void descAutoDetect_Loaded(object sender, RoutedEventArgs e)
        {
            descAutoDetect.Text = StringSubsitution.ReplaceParams(Strings.descAutoDetectTxt);
        }
        private void chkSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = sender as CheckBox;

            // make sure at least one chkbox is checked
            var checkedChks = checkBoxes.Where(x => x.IsChecked.GetValueOrDefault()).ToArray();
            // Runs after the box is already unchecked. Example: three checked, uncheck one, two
            // remain and nothing is locked; uncheck another, one remains and is disabled so it
            // cannot be cleared.
            if (checkedChks.Length == 1)
            {
                checkedChks.Last().IsEnabled = false;
            }

            ChangeToolMode(chkbox, false);
        }

        private void chkSetting_Checked(object sender, RoutedEventArgs e)
        {
            // The only box this panel disables is the lone checked one; now that another is
            // checked, it may be cleared again.
            var chkToEnable = checkBoxes.Where(x => !x.IsEnabled).FirstOrDefault();
            if (chkToEnable != null)
            {
                chkToEnable.IsEnabled = true;
            }

            CheckBox chkbox = sender as CheckBox;
            ChangeToolMode(chkbox, true);
        }

        private void ChangeToolMode(CheckBox chkbox, bool isEnabled)
        {
            // Outside background running mode the App is not told of the change.
            if (!((App)Application.Current)._runningMode.HasFlag(RunningMode.Background))
            {
                return;
            }

            // Dispatches on the XAML element name; any other name does nothing.
            switch (chkbox.Name)
            {
                case "chkHideDesktop":
                    ((App)Application.Current).ChangeHideDesktopState(isEnabled);
                    break;
                case "chkDisableNotifs":
                    ((App)Application.Current).ChangeDoNotDisturbState(isEnabled);
                    break;
                case "chkSleepMode":
                    ((App)Application.Current).ChangeSleepMode(isEnabled);
                    break;
            }
        }

        private void chkSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the panel is reloaded, so a registered box is not added
            // twice.
            if (checkBoxes.Contains(sender as CheckBox))
            {
                return;
            }
            checkBoxes.Add(sender as CheckBox);
            // Waits for every box so the checked count is complete.
            if (checkBoxes.Count == PREF_CHKBOX_COUNT)
            {
                setStateChkbox();
            }
        }

        private void setStateChkbox()
        {
            var checkedChks = checkBoxes.Where(x => x.IsChecked.GetValueOrDefault()).ToList();
            if (checkedChks.Count == 1)
            {
                checkedChks.FirstOrDefault().IsEnabled = false;
            }
        }

        private void cmbDoNotSleepDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PrefsChanged();
        }

        /// <summary>
        /// Asks the App to re-evaluate the scheduled turn-off after the duration selection changes.
        /// </summary>
        private void PrefsChanged()
        {
            ((App)Application.Current).ScheduleTurningOffIfNeeded();
        }

        private void btnClearedRemDisplays_Click(object sender, RoutedEventArgs e)
        {
            App.CommonPrefs.ForgetAllDisplayIDs();
            // Nothing is left to clear, so the button stays disabled until it is loaded again.
            this.btnClearedRemDisplays.IsEnabled = false;
            SendDetectedDisplaysClearedNotif();
        }

        /// <summary>
        /// Sends a notification when the saved list of detected displays is cleared
        /// </summary>
        public static void SendDetectedDisplaysClearedNotif()
        {
            Utils.execInDispatcher(() =>
            {
                new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico")
                {
                    InformativeText = Strings.txtClearRememberNotif,
                }.show();
            });
        }

        private void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                // Flipping IsChecked raises the Checked or Unchecked handler, so the lock logic
                // and ChangeToolMode still run.
                chk.IsChecked = !chk.IsChecked;
            }
        }

        private void cmbPresentationDuration_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                cmbPresentationDuration.IsDropDownOpen = true;
            }
        }

        private void BtnClearedRemDisplays_Loaded(object sender, RoutedEventArgs e)
        {
            // Enabled only while at least one display ID is remembered.
            this.btnClearedRemDisplays.IsEnabled = App.CommonPrefs.DisplayIDs.Count > 0;
        }
    }
}
