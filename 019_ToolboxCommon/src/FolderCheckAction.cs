namespace ToolboxCommon {
    /// <summary>
    /// None is 0, so an unset value does no check.
    /// </summary>
    public enum FolderCheckAction {
        None,
        CheckSilent,
        CheckMessage
    }
}
