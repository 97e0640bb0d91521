namespace ToolboxCommon
{
    /// <summary>
    /// The kinds of notice a notification or banner shows.
    /// </summary>
    public static class NotificationWnd
    {
        public enum NoticeType { Information, Warning, Error, Congratulations }
    }
}
