/*
 * NotificationSettings turns Windows notifications and tray balloon tips on or off together, and
 * reads back whether notifications are enabled. Each access first tries the Windows 10 push
 * notification COM interfaces, falls back to the older interfaces on any exception, and when
 * reading, finally falls back to the balloon tip registry value. switchState takes a quiet-mode
 * flag, so passing true disables both.
 */
using ToolboxCommon;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace StateCommon {
    public class NotificationSettings {
        /// <summary>
        /// The same setting ID is used for querying and changing, so isNotificationEnabled reads
        /// the value that toggleNotifications writes.
        /// </summary>
        private static int NotificationsEnabled_Settings = 4;
        private const int HWND_BROADCAST       = 0xFFFF;
        private const uint WM_SETTINGCHANGE    = 0x001A;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SendNotifyMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, string lParam);

        private static void toggleNotifications(bool enable) {
            try {
                // Any exception, including a failed interface cast, moves on to the older
                // interfaces; if those also fail, the change is dropped without notice.
                IWpnPlatform10 platform = (IWpnPlatform10)new CWindowsPushNotificationPlatform();
                IWpnSettingsEndpoint10 settingsEndpoint = (IWpnSettingsEndpoint10)platform.CreateSettingsEndpoint();
                settingsEndpoint.ChangeGlobalSetting(NotificationsEnabled_Settings, enable ? 1 : 0);
            } catch (Exception) {
                try {
                    IWpnPlatform platform = (IWpnPlatform)new CWindowsPushNotificationPlatform();
                    IWpnSettingsEndpoint settingsEndpoint = (IWpnSettingsEndpoint)platform.CreateSettingsEndpoint();
                    settingsEndpoint.ChangeGlobalSetting(NotificationsEnabled_Settings, enable ? 1 : 0);
                } catch (Exception) { }
            }
        }

        public static bool isNotificationEnabled() {
            try {
                IWpnPlatform10 platform = (IWpnPlatform10)new CWindowsPushNotificationPlatform();
                IWpnSettingsEndpoint10 settingsEndpoint = (IWpnSettingsEndpoint10)platform.CreateSettingsEndpoint();
                int settingValue;
                int settingChangedReason = -1;
                settingsEndpoint.QueryGlobalSetting(NotificationsEnabled_Settings, out settingValue, out settingChangedReason);
                // Any nonzero value counts as enabled.
                return settingValue != 0;
            } catch (Exception) {
                try {
                    IWpnPlatform platform = (IWpnPlatform)new CWindowsPushNotificationPlatform();
                    IWpnSettingsEndpoint settingsEndpoint = (IWpnSettingsEndpoint)platform.CreateSettingsEndpoint();
                    int settingValue;
                    int settingChangedReason = -1;
                    settingsEndpoint.QueryGlobalSetting(NotificationsEnabled_Settings, out settingValue, out settingChangedReason);
                    return settingValue != 0;
                } catch (Exception) {
                    // When neither COM path works, the result falls back to the registry balloon
                    // tip setting.
                    return isBaloonsShow;
                }
            }
        }

        private static void toggleBalloons(bool enable) {
            RegistryKey rkAdvanced = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced", true);
            // Writes 2 to enable and 0 to disable; isBaloonsShow counts any nonzero value as
            // shown.
            rkAdvanced.SetValue("EnableBalloonTips", enable ? 2 : 0);
            rkAdvanced.Close();

            //Tell the Taskbar and other applications that the setting was changed so that the change takes effect immediately
            SendNotifyMessage((IntPtr)HWND_BROADCAST, WM_SETTINGCHANGE, (UIntPtr)0, "VisualEffects");
            // SendNotifyMessage returns without waiting for the other windows, and the thread then
            // pauses 200 ms before returning.
            Thread.Sleep(200);
        }

        /// <summary>
        /// In both branches, balloon tips are switched before the notification setting.
        /// </summary>
        public static void switchState(bool enabled) {
              if (enabled)
              {
                  toggleBalloons(false);
                  toggleNotifications(false);
              }
              else
              {
                  toggleBalloons(true);
                  toggleNotifications(true);
              }
        }

        private static bool isBaloonsShow {
            get {
                    RegistryKey rkAdvanced = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced");
                    // A missing value defaults to 1, which counts as shown; the cast expects a
                    // DWORD value.
                    object showBalloons    = rkAdvanced.GetValue("EnableBalloonTips", 1);
                    return showBalloons == null || ((int)showBalloons) != 0;
            }
        }
    }
}
