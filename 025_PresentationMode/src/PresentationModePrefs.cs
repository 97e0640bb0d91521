/*
 * Declares the tool's stored preferences as WPF dependency properties on a ToolPreferences
 * subclass: three bool switches for hiding the desktop, do-not-disturb and not sleeping, plus a
 * DurationOption for the presentation duration. Each CLR property reads and writes only through
 * GetValue and SetValue, so code and bindings share one stored value.
 */
using StateCommon;
using System.Windows;
using ToolboxCommon;

namespace PresentationMode
{
    /// <summary>
    /// Tool's preferences part logic.
    /// </summary>
    [ToolName("PresentationMode")]
    public class PresentationModePrefs : ToolPreferences
    {
        #region HideDesktop

        public bool HideDesktop
        {
            get { return (bool)GetValue(HideDesktopProp); }
            set { SetValue(HideDesktopProp, value); }
        }

        /// <summary>
        /// Each of the three bool switches defaults to true until a value is set.
        /// </summary>
        public static readonly DependencyProperty HideDesktopProp =
            DependencyProperty.Register("HideDesktop", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
        #endregion  

        #region DoNotDisturb
        public bool DoNotDisturb
        {
            get { return (bool)GetValue(DoNotDisturbProp); }
            set { SetValue(DoNotDisturbProp, value); }
        }

        public static readonly DependencyProperty DoNotDisturbProp =
            DependencyProperty.Register("DoNotDisturb", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
        #endregion

        #region DoNotSleep
        public bool DoNotSleep
        {
            get { return (bool)GetValue(DoNotSleepProp); }
            set { SetValue(DoNotSleepProp, value); }
        }

        public static readonly DependencyProperty DoNotSleepProp =
            DependencyProperty.Register("DoNotSleep", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
        #endregion

        #region PresentationTime
        public DurationOption PresentationDuration
        {
            get { return (DurationOption)GetValue(PresentationDurationProp); }
            set { SetValue(PresentationDurationProp, value); }
        }

        /// <summary>
        /// Defaults to Forever until a value is set.
        /// </summary>
        public static readonly DependencyProperty PresentationDurationProp =
            DependencyProperty.Register("PresentationDuration", typeof(DurationOption), typeof(PresentationModePrefs), new PropertyMetadata(DurationOption.Forever));
        #endregion
    }
}
