/*
 * Declares read-only preference views over settings tagged with the tool names CommonSettings and
 * ConvertVideo through ToolName, plus a value type that describes a folder for display. Each Old*
 * class registers dependency properties named after the stored settings and exposes getters only,
 * so these classes read the values but never write them. FolderInfo bundles a path with its
 * display name, tooltip and icon.
 */
using System.Windows;
using System.Windows.Media;

namespace ToolboxCommon
{
    [ToolName("CommonSettings")]
    class OldFolderPreferencesSettings : ToolPreferences
    {
        /// <summary>
        /// No PropertyMetadata is given, so the default is null and each string getter returns null
        /// when no value was set.
        /// </summary>
        public static readonly DependencyProperty screenshotsFolderProp =
           DependencyProperty.Register("screenshotsFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string screenshotsFolder
        {
            get { return GetValue(screenshotsFolderProp) as string; }
        }

        public static readonly DependencyProperty cameraShotsFolderProp =
           DependencyProperty.Register("cameraShotsFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string cameraShotsFolder
        {
            get { return GetValue(cameraShotsFolderProp) as string; }
        }

        public static readonly DependencyProperty recordingsFolderProp =
           DependencyProperty.Register("recordingsFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string recordingsFolder
        {
            get { return GetValue(recordingsFolderProp) as string; }
        }

        public static readonly DependencyProperty downloadsFolderProp =
           DependencyProperty.Register("downloadsFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string downloadsFolder
        {
            get { return GetValue(downloadsFolderProp) as string; }
        }

        public static readonly DependencyProperty convertedImagesProp =
           DependencyProperty.Register("convertedImages",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string convertedImages
        {
            get { return GetValue(convertedImagesProp) as string; }
        }

        public static readonly DependencyProperty archiveFolderProp =
           DependencyProperty.Register("archiveFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string archiveFolder
        {
            get { return GetValue(archiveFolderProp) as string; }
        }

        public static readonly DependencyProperty unarchiveFolderProp =
           DependencyProperty.Register("unarchiveFolder",
                                       typeof(string), typeof(OldFolderPreferencesSettings));

        public string unarchiveFolder
        {
            get { return GetValue(unarchiveFolderProp) as string; }
        }
    }

    [ToolName("ConvertVideo")]
    class OldConvertVideoSettings : ToolPreferences
    {                                                      
        /// <summary>
        /// For an int property the default is 0, not null.
        /// </summary>
        public static readonly DependencyProperty LocationProp =
           DependencyProperty.Register("Location",
                                       typeof(int), typeof(OldConvertVideoSettings));

        public int Location
        {
            // The unboxing cast works on the default too, because the default value is the boxed
            // 0.
            get { return (int)GetValue(LocationProp); }
        }
    }

    /// <summary>
    /// A struct, so assignments copy all four fields, and default(FolderInfo) has null path, names
    /// and icon.
    /// </summary>
    public struct FolderInfo
    {
        public string path;
        public string displayName;
        public string toolTip;
        public ImageSource icon;
        /// <summary>
        /// Takes the four values in field order; the trailing underscores only keep parameter names
        /// apart from field names.
        /// </summary>
        public FolderInfo(string path_, string displayName_, string toolTip_, ImageSource icon_)
        {
            path = path_;
            displayName = displayName_;
            toolTip = toolTip_;
            icon = icon_;
        }
    }
}
