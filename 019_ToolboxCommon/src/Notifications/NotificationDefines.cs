/*
 * Shared constants for talking to the notification manager: its command-line switches, its
 * per-user registry locations and where its executable lives.
 */
using System.Reflection;
namespace ToolboxCommon.Notifications {
    public static class NotificationDefines {
        public static class CmdLineArgs {
            public const string TurnOff = "--turnoff";
            /// <summary>
            /// Followed by the GUID of the registry subkey holding the notification JSON, as
            /// Notification.show passes it.
            /// </summary>
            public const string FromReg = "--reg";
            public const string CheckIPN = "--check-ipn";
            public const string CheckIPNForced = "--check-ipn-forced";
        }

        public const string RegistryPath = @"Software\Contoso\Contoso Toolbox\Tools\ContosoNotificationManager";

        public static readonly string IpnRegPath = @"Software\Contoso\Contoso Toolbox\Tools\ContosoNotificationManager\IPN";

        public static string getNotificationManagerPath() {
            // The manager executable is expected in the same folder as the entry assembly.
            return System.IO.Path.Combine( System.IO.Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), @"ContosoNotificationManager.exe" );
        }
    }
}
