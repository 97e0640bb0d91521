namespace ToolboxCommon
{
    /// <summary>
    /// How a tool was started: normally, or with --about / --prefs.
    /// </summary>
    public enum ApplicationType
    {
        Normal = 0,
        About,
        Preference
    }
}
