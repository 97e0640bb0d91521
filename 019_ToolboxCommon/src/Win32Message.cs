namespace ToolboxCommon
{
    /// <summary>
    /// Window messages the programs handle in their window procedures.
    /// </summary>
    public enum Win32Message
    {
        WM_HOTKEY = 0x0312,
        WM_CLIPBOARDUPDATE = 0x031D,
    }
}
