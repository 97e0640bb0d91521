/*
 * Two tool suggestions are defined here. The download-video suggestion supplies only its dialog
 * data, a delay and the video hosts; SuggestedDownloadTool does the detecting. The hide-desktop
 * suggestion runs on its base's periodic check. Once the base allows a check, it finds the
 * desktop's icon list view. It offers the dialog only when the icons are visible, neither
 * presentation mode nor Hide Desktop is hiding them, and their count exceeds a limit taken from
 * preferences.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Agent.Properties;
using Agent.ToolSupport;
using StateCommon;
using ToolboxCommon;
using License = ToolboxCommon.License;
using App = Agent.App;

namespace Agent.ToolSupport
{
    class DownloadVideoSuggestionData: SuggestedToolData
    {
        private bool sendingAsTrial => ToolboxCommon.License.LicenseManager.License.IsValidTrial();
        internal override string ItemId => "DownloadVideo";
        internal override string DlgTitle => Strings.adDownloadVideoTitle;
        internal override string DlgText => Strings.adDownloadVideoText;
        internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adDownloadVideo.png";
        /// <summary>
        /// With a valid trial licence the dialog shows at once; otherwise it waits three minutes.
        /// </summary>
        internal override TimeSpan DelayToShowDialog => sendingAsTrial ? TimeSpan.Zero : TimeSpan.FromMinutes(3);
    }

    class SuggestedDownloadVideo : SuggestedDownloadTool
    {
        /// <summary>
        /// SuggestedDownloadTool decides when a visited site matches these hosts; this class adds
        /// only its data.
        /// </summary>
        internal SuggestedDownloadVideo()
        : base(new DownloadVideoSuggestionData(),
               new string[] { "youtube.com", "youtu.be", "vimeo.com" })
        { }
    }

    class HideDesktopSuggestionData : SuggestedToolData
    {
        internal override string ItemId => "HideDesktop";
        internal override string DlgTitle => Strings.adHideDesktopTitle;
        internal override string DlgText => Strings.adHideDesktopCaption;
        internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adHideDesktop.png";
        internal override TimeSpan TrialDelayInterval => TimeSpan.FromDays(3);
    }

    class SuggestedHideDesktop : SuggestedToolWithPeriodicalCheck<SuggestedHideDesktop.Preferences>
    {
        const int MAX_DESKTOP_ICONS = 50;
        const int CHECK_INTERVAL_MINUTES = 60;
        const int LVM_GETITEMCOUNT = 4100;

        internal SuggestedHideDesktop()
        : base(new HideDesktopSuggestionData())
        { }

        public class Preferences : SuggestedToolPreferencesWithPeriod
        {
            /// <summary>
            /// Unset, this preference reads as 0, the int default, so the built-in limit applies.
            /// </summary>
            public static readonly DependencyProperty DetectIconsCountProp =
                DependencyProperty.Register("DetectIconsCount", typeof(int), typeof(Preferences));

            public Preferences(string itemName)
                : base(itemName)
            { }

            protected override int CheckDefaultIntervalMinutes => SuggestedHideDesktop.CHECK_INTERVAL_MINUTES;

            public int DetectIconsCount => (int)GetValue(DetectIconsCountProp);

            /// <summary>
            /// Example: DetectIconsCount 0 gives 50, so 51 icons qualify and 50 do not; a value of
            /// 20 gives 20.
            /// </summary>
            internal int MaxIconsCount => DetectIconsCount > 0 ? DetectIconsCount : SuggestedHideDesktop.MAX_DESKTOP_ICONS;
        }

        /// <summary>
        /// The view is looked up once, at type initialization. If it is IntPtr.Zero,
        /// IsDesktopIconsHidden is false.
        /// </summary>
        static IntPtr _folderView = retrieveFolderView();

        private bool IsDesktopIconsHidden =>
            _folderView == IntPtr.Zero
            ? false
            : !Win32Api.IsWindowVisible(_folderView);

        private static IntPtr retrieveFolderView()
        {
            var desktopOrView = Win32Api.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null);

            var previousHandle = IntPtr.Zero;
            // SHELLDLL_DefView sits either under Progman or under one of the top-level WorkerW
            // windows. Each pass searches one root, then moves to the next WorkerW after the
            // previous one, and stops when none is left. Without Progman the loop does not run.
            for (var rootHandle = desktopOrView; rootHandle != IntPtr.Zero; rootHandle = previousHandle)
            {
                desktopOrView = Win32Api.FindWindowEx(rootHandle, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (desktopOrView != IntPtr.Zero) break;

                var nextRootHandle = Win32Api.FindWindowEx(IntPtr.Zero, previousHandle, "WorkerW", null);
                previousHandle = nextRootHandle;
            }

            var folderView = IntPtr.Zero;

            if (desktopOrView != IntPtr.Zero)
            {
                // This child list view holds the desktop icons themselves.
                folderView = Win32Api.FindWindowEx(desktopOrView, IntPtr.Zero, "SysListView32", "FolderView");
            }

            return folderView;
        }

        private bool areDesktopIconsAlreadyHidden()
        {
            if (arePresModeOrHideDesktopRunning() || IsDesktopIconsHidden)
                return true;

            return false;
        }

        private bool arePresModeOrHideDesktopRunning()
        {
            var presStatus = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
            RunningMode hdOperator = SharedMemory.GetData<RunningMode>(StateDefines.HIDE_DESKTOP_MAP_ID);

            // Hide Desktop running in the background counts on its own; presentation mode counts
            // only when the icons are actually invisible.
            if (hdOperator.HasFlag(RunningMode.Background) ||
                (presStatus.HasFlag(RunningMode.Background) && IsDesktopIconsHidden))
                return true;

            return false;
        }

        private int getDesktopIconCount()
        {
            try
            {
                // LVM_GETITEMCOUNT returns the list view's item count. On an exception the method
                // returns 0, which never exceeds MaxIconsCount because that limit is always
                // positive.
                return (int)Win32Api.SendMessage(_folderView, LVM_GETITEMCOUNT, 0, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Logging.LOG("An exception occurred while retrieving desktop count: " + ex.Message);
                return 0;
            }
        }

        protected override bool checkAndShowDialog()
        {
            // The base check decides whether a check is due now at all.
            if (!base.checkAndShowDialog())
                return false;

            if (!areDesktopIconsAlreadyHidden() && getDesktopIconCount() > Prefs.MaxIconsCount)
                showDialog();

            // The method returns true whenever the base allowed the check, whether or not the
            // dialog was shown.
            return true;
        }
    }
}
