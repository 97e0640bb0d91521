namespace ToolboxCommon {
    /// <summary>
    /// None is 0, so an unset value does no check.
    /// </summary>
    public enum FolderCheckAction {
        None,
        CheckSilent,
        CheckMessage,
        /// <summary>
        /// A missing folder is created; one that can't be made or written falls back silently.
        /// </summary>
        Create
    }
}
