/*
 * Shows the consent web page in a single topmost-activated window and reports the user's choice
 * back to the caller. show closes any earlier window, stores the URL in static state and opens a
 * new one. When WebView2 finishes initializing, the page is locked down, cookies are cleared and
 * the stored URL is loaded. Every completed navigation runs checkUrl: a user_consent URL carrying
 * a success flag closes the window with Accepted or Canceled, and a "button" query starts a timer
 * that reports CanNotAccept if nothing follows. Closing the window raises UserAction with the
 * final state and clears Instance.
 */
using Agent.License;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using CleanDriveCommon;

namespace Agent.License.Views
{
    public partial class GDPRPage : Window
    {
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        /// <summary>
        /// Interval of the timer that prepareRequestTimer starts once a page reports a button
        /// request.
        /// </summary>
        private static readonly TimeSpan WAIT_REQ_INTERVAL = TimeSpan.FromSeconds(5);

        private DispatcherTimer _requestTimer;

        internal event Action<States> UserAction;
        internal event Action<FailReason> RequestFailed;

        public static event Action PageOpened;

        /// <summary>
        /// Holds the current window, or null after WindowClosed, so at most one consent window is
        /// tracked at a time.
        /// </summary>
        public static GDPRPage Instance { get; private set; }
        internal States State { get; private set;  }
        internal static string ConsentID { get; private set; }
        internal static string GDPRUrl { get; private set; }

        public static GDPRPage show (string gdprUrl)
        {
            // Closes any window that is still open, so its subscribers get their UserAction before
            // a new page replaces Instance.
            GDPRPage.forceClose();

            GDPRPage.GDPRUrl = gdprUrl;

            GDPRPage.Instance = new GDPRPage();
            // Topmost is set on, and turned off again after Activate and Focus, so the window
            // comes to the front without staying above other windows.
            GDPRPage.Instance.Topmost = true;
            GDPRPage.Instance.State = States.LoadPage;
            GDPRPage.Instance.Show();
            PageOpened?.Invoke();

            GDPRPage.Instance.Activate();
            GDPRPage.Instance.Focus();

            GDPRPage.Instance.Topmost = false;

            return GDPRPage.Instance;
        }

        public void forceActivate ()
        {
            Topmost = true;
            Activate();
            Focus();
            Topmost = false;
        }

        public GDPRPage()
        {
            InitializeComponent();
            initializeBrowser();
        }

        private async void initializeBrowser ()
        {
            // The temporary folder is passed to WebView2 as its user data folder.
            string dataFolder = Path.GetTempPath();

            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, dataFolder, null);
            await _browser.EnsureCoreWebView2Async(env);
        }

        /// <summary>
        /// Uses the lowercased URL for both checks, so "success=True" also counts as accepted. The
        /// return value tells whether the URL was recognised.
        /// </summary>
        private bool checkUrl(string URL)
        {
            string lower = URL.ToLower();

            string domain = LicenseManager.License.GetWebDomain();
            string successURL = String.Format(@"https://my.{0}/user_consent", domain);
            if (lower.StartsWith(successURL))
            {
                NameValueCollection success = HttpUtility.ParseQueryString(lower.Substring(successURL.Length));
                if (success["success"] != null)
                {
                    State = success["success"] == "true" ? States.Accepted : States.Canceled;
                    Close();
                    return true;
                }
            }

            // When the URL has no '?', IndexOf returns -1 and the whole URL is parsed as the query
            // string.
            NameValueCollection queryStrings = HttpUtility.ParseQueryString(lower.Substring(lower.IndexOf('?') + 1));
            if (queryStrings["button"] != null)
            {
                prepareRequestTimer();
                return true;
            }

            return false;
        }

        private void prepareRequestTimer()
        {
            // The state changes to WaitButtonRequest before the timer starts; this is still below
            // Canceled, so closing now reports Canceled.
            State = States.WaitButtonRequest;
            stopRequestTimer();
            // IsEnabled = true starts the timer at once, and it ticks every five seconds until
            // stopRequestTimer stops it.
            _requestTimer = new DispatcherTimer() { Interval = WAIT_REQ_INTERVAL, IsEnabled = true };
            _requestTimer.Tick += (s, e) => { onError(FailReason.CanNotAccept); };
        }

        private void onError(FailReason reason)
        {
            // Close runs before RequestFailed is raised, so handlers of the failure see the window
            // already closing.
            Close();
            RequestFailed?.Invoke(reason);
        }

        private void stopRequestTimer()
        {
            if (_requestTimer != null)
            {
                _requestTimer.Stop();
                _requestTimer = null;
            }
        }

        void WindowClosed(object sender, EventArgs e)
        {
            stopRequestTimer();
            // Relies on the order of States: any state before Canceled is a close with no answer
            // and is reported as Canceled, while Canceled and Accepted are kept.
            if (State < States.Canceled)
                State = States.Canceled;

            UserAction?.Invoke(State);

            Instance = null;
        }

        public static void forceClose ()
        {
            if (Instance != null)
                Instance.Close();
        }

        #region Interaction with web browser

        /// <summary>
        /// Order matters: WindowClosed compares states with "&lt;", so new in-progress states must
        /// come before Canceled.
        /// </summary>
        internal enum States
        {
            LoadPage,
            WaitResult,
            WaitButtonRequest,
            Canceled,
            Accepted
        }

        internal enum FailReason
        {
            CanNotShow,
            CanNotAccept
        }
        #endregion

        #region ComInterop
        // Exposes IServiceProvider
        [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IServiceProvider
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object QueryService(ref Guid guidService, ref Guid riid);
        }
        #endregion

        /// <summary>
        /// Receives CoreWebView2 initialization results. If initialization failed, it only logs;
        /// nothing is loaded and the window stays in LoadPage.
        /// </summary>
        private void onCoreInitialized(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            CoreWebView2 core = _browser.CoreWebView2;
            if (core == null)
            {
                Logging.PTLog($"Failed to initialize CoreWebView2: {e.InitializationException}");
                return;
            }

            core.NewWindowRequested += coreNewWindowRequested;

            // Cookies are cleared and browser features such as accelerator keys, context menus,
            // dev tools, zoom and swipe navigation are switched off before the consent URL is
            // loaded.
            CoreWebView2Settings settings = core.Settings;
            // Reset cookies
            core.CookieManager.DeleteAllCookies();
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.AreDefaultContextMenusEnabled = false;
            settings.AreDevToolsEnabled = false;
            settings.AreDefaultScriptDialogsEnabled = false;
            settings.AreHostObjectsAllowed = false;
            settings.IsPinchZoomEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.IsSwipeNavigationEnabled = false;
            settings.IsZoomControlEnabled = false;

            core?.Navigate(GDPRUrl);
        }

        private void coreNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Handled stops WebView2 from opening its own popup window.
            e.Handled = true;
            Logging.LOGEXT($"New window requested. ByUser = {e.IsUserInitiated}");
            if (e.IsUserInitiated)
            {
                // Links the user clicks open in the system browser, and openLinkInDefaultBrowser
                // then closes the consent window, which reports Canceled.
                openLinkInDefaultBrowser(e.Uri);
            }
            else
            {
                // A window opened by script reuses this same WebView2, so the target loads in
                // place of the consent page.
                e.NewWindow = sender as CoreWebView2;
                e.NewWindow.Navigate(e.Uri);
            }
        }

        private void openLinkInDefaultBrowser(string url)
        {
            Utils.openLink(url);
            GDPRPage.forceClose();
        }

        private void _browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            _throbber.Visibility = Visibility.Collapsed;
        }

        private void _browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Only the first completed navigation reveals the browser and hides the throbber;
            // later navigations go straight to checkUrl.
            if (State == States.LoadPage)
            {
                State = States.WaitResult;
                _browser.Visibility = Visibility.Visible;
                _throbber.Visibility = Visibility.Hidden;
            }

            checkUrl(_browser.Source.AbsoluteUri);
        }
    }
}
