/*
 * Reads the current user's theme personalization registry key when the type is first used and
 * caches whether a light theme is active. It then arms a one-shot registry change notification
 * that signals an auto-reset event, and a thread-pool wait on that event runs onRegistryChange.
 * That callback rereads the value, updates the cached flag and raises SystemColorThemeChanged on
 * the dispatcher only when the flag flips. After that it arms the next notification, and
 * IsLightTheme returns the cached flag.
 */
using Microsoft.Win32;
using System;
using System.Threading;

namespace ToolboxCommon {
    /// <summary>
    /// Provides application-independent way to detect OS theme and be notified when it changes.
    /// </summary>
    public static class DetectSystemTheme {
        static DetectSystemTheme() {
            _registryKey = null;
            _changedHandle = null;
            _changedEvent = new AutoResetEvent(false);
            _isSystemLightTheme = false;

            // executeOnlyOnce is false and the timeout is -1, so the callback runs on each signal
            // of the event and never on a timeout.
            _changedHandle = ThreadPool.RegisterWaitForSingleObject(_changedEvent, onRegistryChange, null, -1, false);
            _registryKey = Registry.CurrentUser.OpenSubKey(RegistrySystemRootKey);
            // Must come after OpenSubKey, because getSystemLightThemeStatus returns false while
            // _registryKey is null.
            _isSystemLightTheme = getSystemLightThemeStatus();

            Logging.LOGEXT($"System Theme determined. IsLight = {_isSystemLightTheme}");

            // If the key is missing, no notification is armed, the event never fires and
            // IsLightTheme stays false.
            if (_registryKey != null)
                Win32Api.RegNotifyChangeKeyValue(_registryKey.Handle, false,
                    Win32Api.RegNotifyFlags.REG_NOTIFY_CHANGE_LAST_SET, _changedEvent.SafeWaitHandle, true);
        }

        public static event Action SystemColorThemeChanged;

        /// <summary>
        /// A registry notification signals once per arming, so the re-arm at the end is what keeps
        /// later changes reported.
        /// </summary>
        private static void onRegistryChange(object state, bool timedOut) {
            bool newIsSystemLightTheme = getSystemLightThemeStatus();
            // Any value written under the key lands here, so this comparison keeps unrelated
            // writes from raising the event.
            if (newIsSystemLightTheme != _isSystemLightTheme) {
                _isSystemLightTheme = newIsSystemLightTheme;
                Utils.execInDispatcher(() => SystemColorThemeChanged?.Invoke());
                Logging.LOGEXT($"System Theme changed: {_isSystemLightTheme}");
            }
            Win32Api.RegNotifyChangeKeyValue(_registryKey.Handle, false,
                Win32Api.RegNotifyFlags.REG_NOTIFY_CHANGE_LAST_SET, _changedEvent.SafeWaitHandle, true);
        }

        private static bool getSystemLightThemeStatus() {
            if (_registryKey == null) return false;
            // AppsUseLightTheme wins; SystemUsesLightTheme is read only when the apps value is
            // absent. A value of 1 gives true, while 0 or a non-integer value gives false.
            object value = _registryKey.GetValue(RegistryUsesLightThemeAppsKey) ?? _registryKey.GetValue(RegistryUsesLightThemeSystemKey);
            if (value is int iv) return iv > 0;
            return false;
        }

        private const string RegistrySystemRootKey      = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string RegistryUsesLightThemeAppsKey = "AppsUseLightTheme";
        private const string RegistryUsesLightThemeSystemKey = "SystemUsesLightTheme";

        private static RegistryKey _registryKey;
        private static RegisteredWaitHandle _changedHandle;
        private static AutoResetEvent _changedEvent;
        private static bool _isSystemLightTheme;

        public static bool IsLightTheme {
            get { return _isSystemLightTheme; }
        }
    }
}
