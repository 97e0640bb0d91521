/*
 * Holds the NetworkUsage preferences as WPF dependency properties with defaults: both directions
 * shown, speed in bytes per second, no saved floating position, and start at login on. The
 * floating window position is stored as a string and parsed back on demand. The start-at-login
 * flag is kept in step with the real scheduled login task, both when it is set and when the object
 * is constructed.
 */
using System.Globalization;
using System.Windows;
using ToolboxCommon;

namespace NetworkUsage
{
    [ToolNameAttribute("NetworkUsage")]
    public class NUPreferences :ToolPreferences
    {
        public enum DisplayValues { [System.ComponentModel.Description("prefs_cmbDownloads")] Download,[System.ComponentModel.Description("prefs_cmbUploads")]  Upload,[System.ComponentModel.Description("prefs_cmbBoth")]  Both }
        public enum SpeedUnits { [System.ComponentModel.Description("prefs_cmbBitsPerSec")] BitsPerSecond, [System.ComponentModel.Description("prefs_cmbBytesPerSec")] BytesPerSecond}

        #region Data

        public static DependencyProperty DisplayValueProp = DependencyProperty.Register("DisplayValue", typeof(DisplayValues), typeof(NUPreferences), new PropertyMetadata(DisplayValues.Both));
        public DisplayValues DisplayValue
        {
            get { return (DisplayValues)GetValue(DisplayValueProp); }
            set { SetValue(DisplayValueProp, value); }
        }

        public static DependencyProperty SpeedUnitProp = DependencyProperty.Register("SpeedUnit", typeof(SpeedUnits), typeof(NUPreferences), new PropertyMetadata(SpeedUnits.BytesPerSecond));
        public SpeedUnits SpeedUnit
        {
            get { return (SpeedUnits)GetValue(SpeedUnitProp); }
            set { SetValue(SpeedUnitProp, value); }
        }

        public static DependencyProperty FloatingPositionStrProp = DependencyProperty.Register("FloatingPositionStr", typeof(string), typeof(NUPreferences), new System.Windows.PropertyMetadata(null));
        public string FloatingPositionStr
        {
            get { return GetValue(FloatingPositionStrProp) as string; }
            set { SetValue(FloatingPositionStrProp, value); }
        }
        /// <summary>
        /// Returns null when parsing throws, for example when no position has been saved yet.
        /// </summary>
        internal Point? getFloatingPosition()
        {
            try   {   return Point.Parse(FloatingPositionStr);  }
            catch {   return null;  }
        }
        internal void saveFloatingPosition(Point pt)
        {
            // Written with the invariant culture so that Point.Parse reads it back whatever the
            // user's decimal separator is.
            FloatingPositionStr = pt.ToString(CultureInfo.InvariantCulture);
        }

        public static DependencyProperty OpenOnStartProp = DependencyProperty.Register("OpenOnStart", typeof(bool), typeof(NUPreferences), new PropertyMetadata(true));
        public bool OpenOnStart
        {
            get => (bool)GetValue(OpenOnStartProp);
            // Only a real change touches the scheduler; the value then stored is whether the task
            // now exists, so a failed scheduling call leaves the flag false rather than true.
            set { if (OpenOnStart != value) { ToolScheduler.scheduleAtLogin(value); SetValue(OpenOnStartProp, IsActuallyScheduled); } }
        }
        private bool IsActuallyScheduled => ToolScheduler.hasCurrentToolAtLoginTask();

        #endregion
        /// <summary>
        /// Reconciles the stored preference with the actual login task: an existing task is removed
        /// if the preference is off, and a missing one is created if it is on.
        /// </summary>
        internal NUPreferences()
        {
            if (IsActuallyScheduled)
            {
                if (OpenOnStart == false)
                    ToolScheduler.scheduleAtLogin(false);
            }
            else
            {
                if (OpenOnStart)
                    ToolScheduler.scheduleAtLogin(true);
            }
        }
    }
}
