/*
 * Shows a custom IPN notification as a small WebView2 page in the corner of the screen.
 * showNotification keeps the window cloaked while it sizes, shows and navigates, and the first
 * HTTP 200 completion records _completeTime and reveals the window with a DWM transition. Later
 * navigations, and popups the user starts, are taken as link clicks: they are reported to
 * IPNManager, opened in the default browser, and the window closes. Closing is refused unless it
 * goes through forceClose, which sets _canClose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Notifications;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////
	public partial class WebViewWindow
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
		internal class MONITORINFOEX
		{
			/// <summary>
			/// GetMonitorInfo requires cbSize to hold the structure's size before the call.
			/// </summary>
			internal int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));
			internal Win32Api.RECT rcMonitor;
			internal Win32Api.RECT rcWork;
			internal int dwFlags;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			internal char[] szDevice = new char[32];
		}

		[DllImport("dwmapi.dll")]
		static extern int DwmSetWindowAttribute(IntPtr hwnd, uint attr, ref int attrValue, int attrSize);
		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		static extern bool GetMonitorInfo(IntPtr hmonitor, [In, Out] MONITORINFOEX info);
		[DllImport("User32.dll")]
		static extern bool LogicalToPhysicalPointForPerMonitorDPI(IntPtr hwnd, ref Win32Api.POINT pt);
		[DllImport("dwmapi.dll", EntryPoint = "#138", CharSet = CharSet.Unicode)]
		static extern uint DwmBeginTransitionRequest(uint val);
		[DllImport("dwmapi.dll", EntryPoint = "#140", CharSet = CharSet.Unicode)]
		static extern uint DwmEndTransitionRequest(uint val);
		[DllImport("dwmapi.dll", EntryPoint = "#141", CharSet = CharSet.Unicode)]
		static extern uint DwmTransitionWindowWithRects(IntPtr hwnd, uint flags, IntPtr beginSource, IntPtr beginDestination, IntPtr endSource, IntPtr endDestination, ref Win32Api.RECT clip);
		[DllImport("user32.dll")]
		static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);


		private const uint DWMTARGET_CHARMPANEL = 42;

		private const uint DWMWA_CLOAK = 13;

		private const uint MONITOR_DEFAULTTOPRIMARY = 1;

		/// <summary>
		/// Milliseconds after a successful load during which navigations still count as the page's
		/// own.
		/// </summary>
		const double CONTENT_LOADED_TIMEOUT = 300;

		internal bool IsValid
		{
			get { return _browser.CoreWebView2 != null; }
		}


		internal IntPtr Handle
		{
			get; private set;
		}

		private DateTime? _completeTime = null;

		private bool _animated;
		private bool _canClose;

		public WebViewWindow()
		{
			this.InitializeComponent();

			var helper = new WindowInteropHelper(this);
			// EnsureHandle creates the HWND before the window is first shown, so cloaking and DWM
			// calls can use Handle from the start.
			this.Handle = helper.EnsureHandle();

			this.initializeBrowser();
		}

		private void cloakWindow(bool cloak)
		{
			int attrValue = cloak ? 1 : 0;
			DwmSetWindowAttribute(this.Handle, DWMWA_CLOAK, ref attrValue, 4);
		}

		private void onCoreInitialized(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			var core = _browser.CoreWebView2;
			// On failed initialization the control has no core, so IsValid stays false.
			if (core == null) {
				Logging.LOG($"Failed to initialize CoreWebView2: {e.InitializationException}");
				return;
			}

			core.NewWindowRequested += coreNewWindowRequested;

			// Settings
			var settings = core.Settings;
			// Cookies are dropped on each initialization, so no session carries over from earlier
			// windows.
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

		}

		private void coreNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
		{
			e.Handled = true;
			Logging.LOGEXT($"New window requested. ByUser = {e.IsUserInitiated}");

			if (e.IsUserInitiated) {
				openLinkInDefaultBrowser(e.Uri);
			}
			else {
				// Script-opened popups are handed to this same CoreWebView2 rather than getting a
				// separate window.
				e.NewWindow = sender as CoreWebView2;
			}
		}

		private void onNavStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			// A null _completeTime means the page has not loaded yet, so every navigation
			// proceeds. Example: a load completes at t; a redirect at t+100 ms proceeds, while a
			// navigation at t+1 s is opened externally and cancelled.
			if (_completeTime.HasValue) {
				if ((DateTime.UtcNow - _completeTime.Value).TotalMilliseconds > CONTENT_LOADED_TIMEOUT) {
					// It's been long enough since content is loaded, so we must be here because of link click
					Logging.LOGEXT($"Detect link click: " + e.Uri);
					this.openLinkInDefaultBrowser(e.Uri);
					e.Cancel = true;
					return;
				}
			}

			Logging.LOGEXT($"Navigation starting: byUser = {e.IsUserInitiated}, url = {e.Uri}");
		}

		private void onNavCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			// Other status codes neither reveal the window nor set _completeTime.
			if (e.HttpStatusCode == 200) {
				Logging.LOGEXT($"Navigation success. Url = {_browser.Source}");
				_completeTime = DateTime.UtcNow;
				this.animateShowWindow();
			}
			else {
				Logging.LOG($"Navigation failed. Status = {e.HttpStatusCode}, error = {e.WebErrorStatus}, url = {_browser.Source}");
			}
		}

		private async void initializeBrowser()
		{
			// The WebView2 user data folder is the temp directory, and the null first argument
			// selects the installed runtime.
			string envPath = Path.GetTempPath();
			var env = await CoreWebView2Environment.CreateAsync(null, envPath);
			await _browser.EnsureCoreWebView2Async(env);
		}

		private void openLinkInDefaultBrowser(string url)
		{
			IPNManager.sendCEP(_notification, "IPNClicked", new[] { "Source", "Body" });
			IPNManager.sendIpnReportStatus(_notification.Id, IPNManager.ReportStatuses.Body);
			// Action is the highest state, so this record cannot later be lowered.
			_notification.updateStoredState(IPNNotification.States.Action);

			Utils.openLink(url);
			this.forceClose();
		}

		private void closeBtnClick(object sender, RoutedEventArgs e)
		{
			// The box counts only when visible, so a non-repeatable (Hidden) or trial (Collapsed)
			// notification just closes and keeps its Shown state.
			if (_dontShowAgainBox.IsVisible) {
				if (_dontShowAgainBox.IsChecked.GetValueOrDefault(false)) {
					_notification.updateStoredState(IPNNotification.States.ClosedDoNotShowAgain);
				}
			}
			forceClose();
		}

		internal void forceClose()
		{
			// This must be set before Close, or OnClosing cancels the close; the browser host is
			// disposed after the window closes.
			_canClose = true;
			this.Close();
			(_browser as HwndHost)?.Dispose();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// The |= keeps a cancel set during base.OnClosing; any other close, such as Alt+F4, is
			// refused.
			e.Cancel |= !_canClose;
		}

		private IPNCustomNotification _notification;

		internal void showNotification(IPNCustomNotification notification)
		{
			_notification = notification;
			_caption.Text = notification.Title;

			cloakWindow(true);

			_browser.Width = _notification.Width;
			_browser.Height = _notification.Height;

			// In trial, Collapsed removes the box's space; Hidden keeps the layout but hides the
			// box.
			if(notification.IpnInfoValues.IsInTrial) {
				_dontShowAgainBox.Visibility = Visibility.Collapsed;
			}
			else {
				// if web notification is not repeatable - don't show checkbox
				_dontShowAgainBox.Visibility = _notification.IsRepeatable ? Visibility.Visible : Visibility.Hidden;
			}

			this.updateSizes();
			this.Show();

			this.browseToUrl(_notification.Url);
		}

		private void browseToUrl(string url)
		{
			Logging.LOGEXT("Perform browse to: " + url);
			try {
				// This is reset so the new page's own loading is not mistaken for a link click; a
				// malformed URL is only logged, and the window stays cloaked.
				_completeTime = null;
				_browser.Source = new Uri(url);
			}
			catch (Exception e) {
				Logging.LOG($"Failed to navigate: {e}");
			}
		}

		private void updateSizes()
		{
			// calc size based on content
			this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			this.Arrange(new Rect(new Point(), this.DesiredSize));
			this.UpdateLayout();

			// Example: with a work area ending at 1920 x 1040 and a 400 x 300 window, the window
			// goes to Left 1510, Top 730, a 10-unit margin from the bottom-right corner.
			if (this.ActualWidth != 0 && this.ActualHeight != 0) {
				var workArea = SystemParameters.WorkArea;
				this.Left = workArea.Right - this.ActualWidth - 10;
				this.Top = workArea.Bottom - this.ActualHeight - 10;
			}
		}


		private static Win32Api.RECT getMonitorRect()
		{
			// Takes the primary monitor's work area and passes both corners through
			// LogicalToPhysicalPointForPerMonitorDPI to form the transition's clip rectangle.
			IntPtr hmonitor = MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY);
			var info = new MONITORINFOEX();
			GetMonitorInfo(hmonitor, info);

			var ptLeftTop = new Win32Api.POINT { x = info.rcWork.left, y = info.rcWork.top };
			var ptRightBottom = new Win32Api.POINT { x = info.rcWork.right, y = info.rcWork.bottom };

			LogicalToPhysicalPointForPerMonitorDPI(IntPtr.Zero, ref ptLeftTop);
			LogicalToPhysicalPointForPerMonitorDPI(IntPtr.Zero, ref ptRightBottom);

			return new Win32Api.RECT {
				left = ptLeftTop.x,
				top = ptLeftTop.y,
				right = ptRightBottom.x,
				bottom = ptRightBottom.y,
			};
		}

		private void animateShowWindow()
		{
			// After the first animation, a further completed load only uncloaks and shows the
			// window.
			if(_animated) {
				cloakWindow(false);
				this.Show();
				return;
			}
			
			var rekt = getMonitorRect();

			// The window is sized while cloaked and uncloaked only between the begin and end
			// transition calls.
			cloakWindow(true);
			Win32Api.ShowWindow(this.Handle, Win32Api.SW_SHOWDEFAULT);
			this.updateSizes();

			DwmBeginTransitionRequest(82);
			DwmTransitionWindowWithRects(this.Handle, 0x2200002A, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref rekt);

			cloakWindow(false);
			DwmEndTransitionRequest(82);

			_animated = true;
		}

		private void showAgentBtnClick(object sender, RoutedEventArgs e)
		{
			IPNManager.sendCEP(_notification, "IPNClicked", new[] { "Source", "Button" });
			IPNManager.sendIpnReportStatus(_notification.Id, IPNManager.ReportStatuses.ActionButton);
			// The open-agent command goes out 200 ms after the click is reported, and this window
			// stays open.
			Utils.performActionAfterTimeout(200, () => {
				IPNManager.sendIpnCommand(new IpnActionsPacket { Actions = IpnActionsPacket.IpnActions.OpenAgentWindow });
			});
		}

		private void onWindowLMBDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove lets the user drag the window from whatever element raises this event.
			this.DragMove();
        }
    }
}
