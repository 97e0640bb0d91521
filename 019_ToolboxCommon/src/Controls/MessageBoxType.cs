namespace ToolboxCommon.Controls {
    /// <summary>
    /// Cancel is 0, so default(MsgBoxResult) is Cancel.
    /// </summary>
    public enum MsgBoxResult {
        Cancel,
        DefaultAction,
        AlternateAction
    }

    public enum MsgBoxImage {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Members are bits, so OKCancel is 1|2 = 3 and DownloadCancel is 4|2 = 6.
    /// </summary>
    [System.Flags]
    public enum MsgBoxButton {
        OK = 1,
        Cancel = 2,
        Download = 4,
        OKCancel = OK | Cancel,
        DownloadCancel = Download | Cancel
    };
}
