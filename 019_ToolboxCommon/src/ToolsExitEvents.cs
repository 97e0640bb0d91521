/*
 * Names of the named kernel events that ask each tool to exit, one public static field per tool.
 * The Global\ prefix places them in the system-wide namespace, so a process in any session can
 * reach them. ToolsDisabler reads these fields by reflection. closeAllTools sets every one that
 * exists, and registerWaitHandlers picks the field named after the current tool plus "Exit".
 */
namespace ToolboxCommon
{
    /// <summary>
    /// Adding a public static string field here adds that event to the close-all sweep. The field
    /// name must be the tool name followed by Exit, compared without regard to case, or
    /// registration for that tool throws.
    /// </summary>
    public static class ToolsExitEvents
    {
        /// <summary>
        /// The creating and the opening process both read the string from this field, so only the
        /// field name has to follow the naming rule; the string just has to differ from every other
        /// event name.
        /// </summary>
        public static readonly string ArchiveExit = @"Global\ElratixToolbox_ArchiveExitEvent";
        public static readonly string BarcodeGeneratorExit = @"Global\ElratixToolbox_BarcodeGeneratorExitEvent";
        public static readonly string BarcodeReaderExit = @"Global\ElratixToolbox_BarcodeReaderExitEvent";
        public static readonly string CaptureAreaExit = @"Global\ElratixToolbox_CaptureAreaExitEvent";
        public static readonly string CaptureScreenExit = @"Global\ElratixToolbox_CaptureScreenExitEvent";
        public static readonly string CaptureWindowExit = @"Global\ElratixToolbox_CaptureWindowExitEvent";
        public static readonly string CleanDriveExit = @"Global\ElratixToolbox_CleanDriveExitEvent";
        public static readonly string ConvertAudioExit = @"Global\ElratixToolbox_ConvertAudioExitEvent";
        public static readonly string ConvertVideoExit = @"Global\ElratixToolbox_ConvertVideoExitEvent";
        public static readonly string DisableCameraExit = @"Global\ElratixToolbox_DisableCameraExitEvent";
        /// <summary>
        /// This field, DoNotSleepExit, HideDesktopExit, PresentationModeExit, MuteMicrophoneExit
        /// and BreakTimeExit start with names from ToolsDisabler.ToolsToRestore, so closing these
        /// tools on exit records them for restore.
        /// </summary>
        public static readonly string DoNotDisturbExit = @"Global\ElratixToolbox_DoNotDisturbExitEvent";
        public static readonly string DoNotSleepExit = @"Global\ElratixToolbox_DoNotSleepExitEvent";
        public static readonly string DownloadVideoExit = @"Global\ElratixToolbox_DownloadVideoExitEvent";
        public static readonly string DownloadAudioExit = @"Global\ElratixToolbox_DownloadAudioExitEvent";
        public static readonly string EjectVolumesExit = @"Global\ElratixToolbox_EjectVolumesExitEvent";
        public static readonly string EncryptFilesExit = @"Global\ElratixToolbox_EncryptFilesExitEvent";
        public static readonly string FindDuplicatesExit = @"Global\ElratixToolbox_FindDuplicatesExitEvent";
        public static readonly string HideDesktopExit = @"Global\ElratixToolbox_HideDesktopExitEvent";
        public static readonly string LaunchExit = @"Global\ElratixToolbox_LaunchExitEvent";
        public static readonly string LockScreenExit = @"Global\ElratixToolbox_LockScreenExitEvent";
        public static readonly string MeasureColorExit = @"Global\ElratixToolbox_MeasureColorExitEvent";
        public static readonly string MuteMicrophoneExit = @"Global\ElratixToolbox_MuteMicrophoneExitEvent";
        public static readonly string RecognizeTextExit = @"Global\ElratixToolbox_RecognizeTextExitEvent";
        /// <summary>
        /// If a restorable field is renamed so it no longer starts with its ToolsToRestore name,
        /// that tool is no longer recorded on exit.
        /// </summary>
        public static readonly string PresentationModeExit = @"Global\ElratixToolbox_PresentationModeExitEvent";
        public static readonly string RecordAreaExit = @"Global\ElratixToolbox_RecordAreaExitEvent";
        public static readonly string RecordAudioExit = @"Global\ElratixToolbox_RecordAudioExitEvent";
        public static readonly string ResizeImagesExit = @"Global\ElratixToolbox_ResizeImagesExitEvent";
        public static readonly string RecordScreenExit = @"Global\ElratixToolbox_RecordScreenExitEvent";
        public static readonly string RecordWindowExit = @"Global\ElratixToolbox_RecordWindowExitEvent";
        public static readonly string SwitchResolutionExit = @"Global\ElratixToolbox_SwitchResolutionExitEvent";
        public static readonly string TakePhotoExit = @"Global\ElratixToolbox_TakePhotoExitEvent";
        public static readonly string TakeVideoExit = @"Global\ElratixToolbox_TakeVideoExitEvent";
        public static readonly string TransformTextExit = @"Global\ElratixToolbox_TransformTextExitEvent";
        public static readonly string UnarchiveExit = @"Global\ElratixToolbox_UnarchiveExitEvent";
        public static readonly string SleepTimerExit = @"Global\ElratixToolbox_SleepTimerExitEvent";
        /// <summary>
        /// The field name is used as it stands; registration matches it against the current tool
        /// name plus Exit.
        /// </summary>
        public static readonly string PTUHExit = @"Global\ElratixToolbox_PTUHExitEvent";
        public static readonly string EnergySaverExit = @"Global\ElratixToolbox_EnergySaverExitEvent";
        public static readonly string BreakTimeExit = @"Global\ElratixToolbox_BreakTimeExitEvent";
        public static readonly string WindowOnTopExit = @"Global\ElratixToolbox_WindowOnTopExitEvent";
        public static readonly string CloseAppsExit = @"Global\ElratixToolbox_CloseAppsExitEvent";
        public static readonly string UnitConverterExit = @"Global\ElratixToolbox_UnitConverterExitEvent";
        public static readonly string VerifyChecksumExit = @"Global\ElratixToolbox_VerifyChecksumExitEvent";
        /// <summary>
        /// closeAllTools visits the fields in whatever order reflection returns them, and that
        /// order also sets the order of names stored for restore.
        /// </summary>
        public static readonly string NetworkUsageExit = @"Global\ElratixToolbox_NetworkUsageExitEvent";
    }
}
