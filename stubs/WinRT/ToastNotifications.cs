// Stand-in for Windows.UI.Notifications and Windows.Foundation.TypedEventHandler (WinRT, Windows SDK
// contracts): only the members 020_WinRTWrappers calls. The toast platform is the operating system's,
// so a notifier here shows nothing and raises no Activated or Dismissed event.
using Windows.Data.Xml.Dom;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Notifications
{
    using Windows.Foundation;

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
        }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
    }

    public sealed class ToastActivatedEventArgs
    {
        public string Arguments { get; internal set; }
    }

    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastNotifier
    {
        /// <summary>No toast platform here: the toast is not shown.</summary>
        public void Show(ToastNotification notification)
        {
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }
}
