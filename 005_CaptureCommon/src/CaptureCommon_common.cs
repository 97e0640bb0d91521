/*
 * Enumerations shared by the capture code for capture target, image delivery, application mode and
 * capture outcome.
 */
using System.Windows.Interop;
using System.Windows;

namespace CaptureCommon
{
    public enum CaptureType
    {
        Area = 0,
        Screen,
        Window
    }

    public enum SaveImageOutcome
    {
        CopyToClip = 0,
        SaveToFile,
        CopyAndSave
    }

    public enum ApplicationType
    {
        Normal = 0,
        About,
        Preference
    }

    public enum CaptureResult
    {
        /// <summary>
        /// The explicit zero makes file success the default value of an uninitialized
        /// CaptureResult.
        /// </summary>
        CAPTURE_TO_FILE_SUCCEEDED = 0,
        CAPTURE_TO_CLIPBOARD_SUCCEEDED,
        CAPTURE_CANCELED,
        CAPTURE_FAILED,
        CAPTURE_SAVE_FAILED,
        CAPTURE_UNKNOWN
    };
}
