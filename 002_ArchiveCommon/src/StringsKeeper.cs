namespace ArchiveCommon
{
    /// <summary>
    /// The texts a tool hands to the shared archive classes: the tool's own wording of each
    /// <see cref="CommonStrings"/> key.
    /// </summary>
    public interface StringsKeeper
    {
        string getByEnum(CommonStrings str);
    }

    public enum CommonStrings
    {
        completed,
        failed,
        failedToProcess,
        finishedWithErrors,
        archiveInProgress,
        fileCannotAccess,
        appIcon,
        toolName
    }
}
