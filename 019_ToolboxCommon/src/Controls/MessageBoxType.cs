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
        Error,
        Question
    }

    /// <summary>
    /// Members are bits, so OKCancel is 1|2 = 3 and DownloadCancel is 4|2 = 6. OK, Yes and Download
    /// give DefaultAction; Cancel, No and closing the box give Cancel.
    /// </summary>
    [System.Flags]
    public enum MsgBoxButton {
        OK = 1,
        Cancel = 2,
        Download = 4,
        Yes = 8,
        No = 16,
        OKCancel = OK | Cancel,
        DownloadCancel = Download | Cancel,
        YesNo = Yes | No,
        YesCancel = Yes | Cancel
    };
}
