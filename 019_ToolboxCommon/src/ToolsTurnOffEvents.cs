/*
 * Names of the named kernel events that ask each tool to turn off, one public static field per
 * tool, in the system-wide Global\ namespace. closeAllTools(true) sets every one that exists and
 * records nothing for restore. registerWaitHandlers picks the field named after the current tool
 * plus "TurnOff" and runs the turn-off action when that event is set.
 */
namespace ToolboxCommon
{
    /// <summary>
    /// Every tool that registers must have a field here as well as in ToolsExitEvents.
    /// registerWaitHandlers throws when either is missing, even if no turn-off action is passed.
    /// </summary>
    public static class ToolsTurnOffEvents
    {
        /// <summary>
        /// The field name, not the string, is matched against the tool name. The string only has to
        /// be the same for the creator and the opener, which both read it here, and differ from
        /// every other event name.
        /// </summary>
        public static readonly string ArchiveTurnOff = @"Global\ElratixToolbox_ArchiveTurnOffEvent";
        public static readonly string BarcodeGeneratorTurnOff = @"Global\ElratixToolbox_BarcodeGeneratorTurnOffEvent";
        public static readonly string BarcodeReaderTurnOff = @"Global\ElratixToolbox_BarcodeReaderTurnOffEvent";
        public static readonly string CaptureAreaTurnOff = @"Global\ElratixToolbox_CaptureAreaTurnOffEvent";
        public static readonly string CaptureScreenTurnOff = @"Global\ElratixToolbox_CaptureScreenTurnOffEvent";
        public static readonly string CaptureWindowTurnOff = @"Global\ElratixToolbox_CaptureWindowTurnOffEvent";
        public static readonly string CleanDriveTurnOff = @"Global\ElratixToolbox_CleanDriveTurnOffEvent";
        public static readonly string ConvertAudioTurnOff = @"Global\ElratixToolbox_ConvertAudioTurnOffEvent";
        public static readonly string ConvertVideoTurnOff = @"Global\ElratixToolbox_ConvertVideoTurnOffEvent";
        public static readonly string DisableCameraTurnOff = @"Global\ElratixToolbox_DisableCameraTurnOffEvent";
        /// <summary>
        /// Unlike on exit, setting this event from closeAllTools records nothing, so a turned-off
        /// DoNotDisturb tool is not added to ToolsToRestore.
        /// </summary>
        public static readonly string DoNotDisturbTurnOff = @"Global\ElratixToolbox_DoNotDisturbTurnOffEvent";
        public static readonly string DoNotSleepTurnOff = @"Global\ElratixToolbox_DoNotSleepTurnOffEvent";
        public static readonly string DownloadVideoTurnOff = @"Global\ElratixToolbox_DownloadVideoTurnOffEvent";
        public static readonly string DownloadAudioTurnOff = @"Global\ElratixToolbox_DownloadAudioTurnOffEvent";
        public static readonly string EjectVolumesTurnOff = @"Global\ElratixToolbox_EjectVolumesTurnOffEvent";
        public static readonly string EncryptFilesTurnOff = @"Global\ElratixToolbox_EncryptFilesTurnOffEvent";
        public static readonly string FindDuplicatesTurnOff = @"Global\ElratixToolbox_FindDuplicatesTurnOffEvent";
        public static readonly string HideDesktopTurnOff = @"Global\ElratixToolbox_HideDesktopTurnOffEvent";
        public static readonly string LaunchTurnOff = @"Global\ElratixToolbox_LaunchTurnOffEvent";
        public static readonly string LockScreenTurnOff = @"Global\ElratixToolbox_LockScreenTurnOffEvent";
        public static readonly string MeasureColorTurnOff = @"Global\ElratixToolbox_MeasureColorTurnOffEvent";
        public static readonly string MuteMicrophoneTurnOff = @"Global\ElratixToolbox_MuteMicrophoneTurnOffEvent";
        public static readonly string PresentationModeTurnOff = @"Global\ElratixToolbox_PresentationModeTurnOffEvent";
        public static readonly string RecognizeTextTurnOff = @"Global\ElratixToolbox_RecognizeTextTurnOffEvent";
        public static readonly string RecordAreaTurnOff = @"Global\ElratixToolbox_RecordAreaTurnOffEvent";
        public static readonly string RecordAudioTurnOff = @"Global\ElratixToolbox_RecordAudioTurnOffEvent";
        public static readonly string ResizeImagesTurnOff = @"Global\ElratixToolbox_ResizeImagesTurnOffEvent";
        public static readonly string RecordScreenTurnOff = @"Global\ElratixToolbox_RecordScreenTurnOffEvent";
        public static readonly string RecordWindowTurnOff = @"Global\ElratixToolbox_RecordWindowTurnOffEvent";
        public static readonly string SwitchResolutionTurnOff = @"Global\ElratixToolbox_SwitchResolutionTurnOffEvent";
        public static readonly string TakePhotoTurnOff = @"Global\ElratixToolbox_TakePhotoTurnOffEvent";
        public static readonly string TakeVideoTurnOff = @"Global\ElratixToolbox_TakeVideoTurnOffEvent";
        public static readonly string TransformTextTurnOff = @"Global\ElratixToolbox_TransformTextTurnOffEvent";
        public static readonly string UnarchiveTurnOff = @"Global\ElratixToolbox_UnarchiveTurnOffEvent";
        public static readonly string SleepTimerTurnOff = @"Global\ElratixToolbox_SleepTimerTurnOffEvent";
        /// <summary>
        /// The field name is used as it stands; it must equal the current tool name plus TurnOff,
        /// ignoring case.
        /// </summary>
        public static readonly string PTUHTurnOff = @"Global\ElratixToolbox_PTUHTurnOffEvent";
        public static readonly string EnergySaverTurnOff = @"Global\ElratixToolbox_EnergySaverTurnOffEvent";
        /// <summary>
        /// Its string ends in OffEvent rather than TurnOffEvent; only the field name takes part in
        /// lookups, so matching is unaffected.
        /// </summary>
        public static readonly string BreakTimeTurnOff = @"Global\ElratixToolbox_BreakTimeOffEvent";
        public static readonly string WindowOnTopTurnOff = @"Global\ElratixToolbox_WindowOnTopTurnOffEvent";
        /// <summary>
        /// As with BreakTimeTurnOff, the string's form differs from the others, while the field
        /// name follows the TurnOff pattern used for lookup.
        /// </summary>
        public static readonly string CloseAppsTurnOff = @"Global\ElratixToolbox_CloseAppsOffEvent";
        public static readonly string UnitConverterTurnOff = @"Global\ElratixToolbox_UnitConverterTurnOffEvent";
        public static readonly string VerifyChecksumTurnOff = @"Global\ElratixToolbox_VerifyChecksumTurnOffEvent";
        /// <summary>
        /// A tool whose name has no field here cannot call registerWaitHandlers without an
        /// exception.
        /// </summary>
        public static readonly string NetworkUsageTurnOff = @"Global\ElratixToolbox_NetworkUsageTurnOffEvent";
    }
}
