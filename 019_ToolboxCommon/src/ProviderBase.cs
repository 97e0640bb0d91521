/*
 * Gives static access to the running WPF application cast to AppType and to one lazily created
 * main window, which is forgotten when it closes. It also provides a shutdown request that is
 * queued only once, and declares a string-keyed object dictionary type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ToolboxCommon {
    public class ProviderBase<AppType, WindowType> where AppType : ToolboxApplication where WindowType : ToolMainWindow, new() {
        public static AppType App {
            // Null when there is no current application or it is not an AppType.
            get { return Application.Current as AppType; }
        }

        public static WindowType MainWindow    { get; protected set; }

        public static bool       IsShuttingDown { get; protected set; }

        public static WindowType createMainWindow() {
            if (MainWindow == null) {
                MainWindow        =  new WindowType();
                // Clearing the field on close lets the next createMainWindow build a fresh window
                // instead of returning a closed one.
                MainWindow.Closed += onMainWindowClosed;
            }
            return MainWindow;
        }

        private static void onMainWindowClosed(object sender, EventArgs e) {
            MainWindow = null;
        }

        public static void shutdown() {
            // The flag makes later calls return early, so only the first queues Shutdown.
            if (IsShuttingDown) {
                return;
            }
            Utils.execInDispatcher(() => { Application.Current?.Shutdown(); });
            IsShuttingDown = true;
        }
    }

    public class CEPDictionary : System.Collections.Generic.Dictionary<string, object> { }
}
