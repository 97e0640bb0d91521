namespace ToolboxCommon
{
    /// <summary>
    /// Kind of output a FolderPreferences describes; it picks the offered and default folders.
    /// </summary>
    public enum PreferencesOutputFolders
    {
        Screenshots,
        CameraShots,
        Recordings,
        Downloads,
        ConvertedImages,
        ConvertedVideos,
        ConvertedAudios,
        EncryptFiles,
        ArchivedFiles,
        UnarchivedFiles
    }
}
