using System.Runtime.InteropServices;

namespace StateCommon {
    /// <summary>
    /// Coclass of the push-notification platform in wpnclient.dll, cast to IWpnPlatform10 or
    /// IWpnPlatform. Its CLSID is nowhere in the code base: the GUID below must be the platform's
    /// own. Until it is, creating it fails and NotificationSettings falls back as on a system
    /// without the platform (balloon tips only).
    /// </summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")]
    public class CWindowsPushNotificationPlatform {
    }
}
