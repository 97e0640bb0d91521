/*
 * Shows a consent page in a browser window and turns the page's navigations into a final answer.
 * show closes any open window, stores the new one in Instance, sets State to LoadPage, navigates
 * to the given URL and raises PageOpened. Each navigation and new-window request goes through
 * checkUrl, which ends the page on a consent response from the license web domain or arms a timer
 * on a button request. Closing the window marks any unfinished state as Canceled, raises
 * PageClosed and then UserAction with the final state, and clears Instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Web;
using ToolboxCommon.License;
using System.Windows.Threading;
using ToolboxCommon;

namespace ToolboxCommon.LicenseViews {
    public partial class GDPRPage : Window {
        /// <summary>
        /// Style bits cleared from the native window in OnSourceInitialized, so the window can be
        /// neither maximized nor minimized.
        /// </summary>
        const int WS_MAXIMIZEBOX = 0x10000;
        const int WS_MINIMIZEBOX = 0x20000;

        static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        /// <summary>
        /// Time a button request may wait for the consent response before the page fails with
        /// CanNotAccept.
        /// </summary>
        static readonly TimeSpan WAIT_REQ_INTERVAL = TimeSpan.FromSeconds(5);

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        internal interface IServiceProvider {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object QueryService(ref Guid guidService, ref Guid riid);
        }

        /// <summary>
        /// Order matters: WindowClosed treats every value below Canceled as unfinished, so new
        /// in-progress states must go before Canceled.
        /// </summary>
        internal enum States {
            LoadPage,
            WaitResult,
            WaitButtonRequest,
            Canceled,
            Accepted,
        }

        internal enum FailReason {
            CanNotShow,
            CanNotAccept,
        }

        public static GDPRPage Instance { get; private set; }
        internal static string ConsentID { get; private set; }

        internal States State { get; private set; }

        /// <summary>
        /// State is set before navigating so the first Navigated event ends the loading phase.
        /// </summary>
        public static GDPRPage show(string gdprUrl) {
            forceClose();

            Instance = new GDPRPage();
            Instance.State = States.LoadPage;
            Instance._browser.Navigate(gdprUrl);
            Instance.Show();

            if (PageOpened != null) {
                PageOpened();
            }

            Instance.Activate();
            Instance.Focus();

            return Instance;
        }

        internal event Action<States> UserAction;
        internal event Action<FailReason> RequestFailed;

        public static event Action PageOpened;
        public static event Action PageClosed;

        public GDPRPage() {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            // The native handle only exists once the source is initialized, which is why the style
            // is changed here rather than in the constructor.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            var handle = source.Handle;
            var style = (int)Win32Api.GetWindowLong(handle, Win32Api.SWL_Index.GWL_STYLE);
            style &= ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX);
            Win32Api.SetWindowLong(handle, Win32Api.SWL_Index.GWL_STYLE, (IntPtr)style);
        }

        /// <summary>
        /// While WaitResult, every new-window request is suppressed; consent and button URLs are
        /// handled by checkUrl, and any other http, https or mailto link opens outside through
        /// Process.Start.
        /// </summary>
        void wbEvents_NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed) {
            if (State == States.WaitResult) {
                if (!checkUrl(URL) && isBrowsableUrl(URL)) {
                    System.Diagnostics.Process.Start(URL);
                }
                Processed = true;
            }
        }

        private static bool isBrowsableUrl(string URL) {
            Uri uri;
            return Uri.TryCreate(URL, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp
                    || uri.Scheme == Uri.UriSchemeHttps
                    || uri.Scheme == Uri.UriSchemeMailto);
        }

        private bool checkUrl(string URL) {
            // Lowercasing makes the prefix match case-insensitive, and also means a value such as
            // "TRUE" for success still counts as accepted.
            string url = URL.ToLower();
            string host = LicenseManager.License.GetWebDomain();
            string responseBaseUrl = string.Format("https://my.{0}/user_consent", host);
            if (url.StartsWith(responseBaseUrl)) {
                var query = url.Substring(responseBaseUrl.Length);
                var response = HttpUtility.ParseQueryString(query);

                var success = response["success"];
                if (success != null) {
                    State = success == "true" ? States.Accepted : States.Canceled;
                    Close();
                    return true;
                }
            }

            // This parses the part after the first '?' as a query, so a button key is found
            // wherever it sits among the parameters.
            var urlRequest = HttpUtility.ParseQueryString(url.Substring(url.IndexOf('?') + 1));
            // Returning true here also stops wbEvents_NewWindow from opening the URL outside.
            if (urlRequest["button"] != null) {
                prepareRequestTimer();
                return true;
            }

            return false;
        }

        private void prepareRequestTimer() {
            State = States.WaitButtonRequest;
            // A repeated button request replaces the running timer, so the five-second wait
            // restarts instead of stacking ticks.
            stopRequestTimer();
            _requestTimer = new DispatcherTimer {
                Interval = WAIT_REQ_INTERVAL,
                IsEnabled = true
            };
            // If no consent response closes the window first, the tick closes it and reports
            // CanNotAccept.
            _requestTimer.Tick += (s, e) => {
                onError(FailReason.CanNotAccept);
            };
        }

        private void onError(FailReason reason) {
            // The window is closed before RequestFailed is raised.
            Close();

            if (RequestFailed != null) {
                RequestFailed(reason);
            }
        }

        private void stopRequestTimer() {
            if (_requestTimer != null) {
                _requestTimer.Stop();
                _requestTimer = null;
            }
        }

        private DispatcherTimer _requestTimer;

        void WindowClosed(object sender, EventArgs e) {
            stopRequestTimer();

            // A window closed while still in LoadPage, WaitResult or WaitButtonRequest reports
            // Canceled; Accepted and Canceled stay as they are.
            if (State < States.Canceled) {
                State = States.Canceled;
            }

            if (PageClosed != null) {
                PageClosed();
            }

            if (UserAction != null) {
                UserAction(State);
            }

            // Cleared last so handlers of PageClosed and UserAction can still reach the closing
            // window through Instance.
            Instance = null;
        }

        public static void forceClose() {
            if (Instance != null) {
                Instance.Close();
            }
        }

        /// <summary>
        /// The first page shown ends the loading; every page is checked for the consent answer.
        /// </summary>
        private void browserNavigated(object sender, NavigationEventArgs e) {
            if (State == States.LoadPage) {
                State = States.WaitResult;
                _throbber.Visibility = Visibility.Hidden;
            }
            checkUrl(e.Uri.AbsoluteUri);
        }

        private void browserNavigating(object sender, NavigatingCancelEventArgs e) {
            var prefix = "res://ieframe.dll/";
            // Browser error pages are served from this resource prefix, so reaching one means the
            // consent page could not be shown.
            if (e.Uri.AbsoluteUri.ToLower().StartsWith(prefix)) {
                onError(FailReason.CanNotShow);
            }
        }
    }
}
