using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using ToolboxCommon;

namespace Agent.UI
{
	/// <summary>
	/// Logika interakci pro DragWindow.xaml
	/// </summary>
	public partial class DragWindow : Window
	{
		/// <summary>
		/// Set by the constructor and cleared on close or finish, so it marks the one drag in
		/// progress.
		/// </summary>
		internal static DragWindow Instance;
		internal static bool InDrag => Instance != null;

		Point _offset;
		DragSignWindow _sign = new DragSignWindow();
		ImagedButton _toolButton;
		List<Monitor> _monitors;

		internal ToolInfo Tool { get; private set; }

		internal DragWindow(ToolInfo ti)
		{
			Instance = this;
			Tool = ti;
			InitializeComponent();
		}

		/// <summary>
		/// The offset is where the button was grabbed, in device-independent units, so the icon
		/// keeps that spot under the cursor.
		/// </summary>
		internal static DragWindow startIconDrag(ToolInfo tool, Point offset)
		{
			DragWindow dw = new DragWindow(tool) { _offset = offset };

			// DONT USE		dw.DragMove(); - it behaves VERY strange from time to time
			// in all tested apps and controls (initial testing code: ObvitorNotifier, viewitemcategoryview.cs, DragFlick)
			// even minimal / quick mouse move to stronger one after the allmost drag even "turned-on" brutally stops after 1/5 movement
			// the performance is neither fast / responsive enough.
			// It also has to be done on the Down event so very difficult to cancel for escape
			// so we use our own binding

			dw.performDrag();

			return dw;
		}
		internal static void cancelDrag()
		{
			Instance?.finalizeDrag(true);
		}

		void performDrag()
		{
			prepareMonitorsList();

			_toolButton = new ImagedButton(Tool, null, false);
			_toolButton.IsEnabled = false;
			_toolButton.UseOriginalImage = true;
			_toolButton.HorizontalAlignment = HorizontalAlignment.Left;
			_toolButton.VerticalAlignment = VerticalAlignment.Top;
			_content.Children.Add(_toolButton);

			// The window is sized to the button's desired size before Show, so it never opens
			// bigger than the icon.
			_content.UpdateLayout();
			_toolButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Width = _toolButton.DesiredSize.Width;
			Height = _toolButton.DesiredSize.Height;

			Show();
		}

		#region monitors
		internal class Monitor
		{
			internal IntPtr handle;
			internal Rect rect;
			internal DpiScale dpi;
		}

		/// <summary>
		/// Taken once per drag; monitors or scaling changed during the drag are not seen.
		/// </summary>
		void prepareMonitorsList()
		{
			_monitors = new List<Monitor>();

			// callback
			MonitorEnumProc enumer = new MonitorEnumProc((mon, dc, rect_ptr, nope) =>
			{
				Monitor m = new Monitor() { handle = mon };

				// rect in physical can be accessed directly in the context because bitab is not dpi aware
				Win32Api.RECT rc = Marshal.PtrToStructure<Win32Api.RECT>(rect_ptr);
				m.rect = new Rect(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);

				int dpiX, dpiY;
				GetDpiForMonitor(mon, /*MDT_EFFECTIVE_DPI*/ 0, out dpiX, out dpiY);
				// Effective DPI over 96 gives the scale, e.g. 144 dpi gives 1.5.
				m.dpi = new DpiScale(dpiX / 96.0, dpiY / 96.0);

				_monitors.Add(m);
				return true;
			});

			// The callback is only used during this synchronous call, so a local delegate lives
			// long enough.
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, enumer, IntPtr.Zero);
		}

		private delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr rect, IntPtr dwData);

		[DllImport("Shcore.dll", SetLastError = true)]
		static extern uint GetDpiForMonitor([In] IntPtr hmonitor, [In] int dpiType, [Out] out int dpiX, [Out] out int dpiY);
		[DllImport("user32.dll", SetLastError = true)]
		static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);
		#endregion

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			var hwndSource = PresentationSource.FromVisual(this) as HwndSource;

			ToolboxCommon.WindowTweaks.enableWindowBlur(this);

			hwndSource.AddHook(wndProcHook);

			_sign.Owner = this;

			// otherwise when the drag started by down on button (not toolbar drag), mouse capture stays there
			Mouse.Capture(null);
			ToolboxCommon.Win32Api.SetActiveWindow(hwndSource.Handle);
			ToolboxCommon.Win32Api.SetCapture(hwndSource.Handle);

			update(DragState.Starting);
		}

		IntPtr wndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
			case Win32Api.WM_MOUSEMOVE:
				// A move without the left button means the button was released somewhere the up
				// message did not reach us, so the drag ends as a normal drop.
				if ((wParam.ToInt32() & Win32Api.MK_LBUTTON) == 0)
				{
					// the left button is no longer pressed, so the drag ends here
					finalizeDrag();
				}
				else
				{
					update(DragState.Dragging);
				}
				handled = true;
				break;

			case Win32Api.WM_LBUTTONUP:
				finalizeDrag();
				handled = true;
				break;

			case Win32Api.WM_KEYDOWN:
				// Only Escape is marked handled; other keys go on to WPF.
				if (wParam.ToInt32() == Win32Api.VK_ESCAPE)
				{
					finalizeDrag(true);
					handled = true;
				}
				break;
			}

			return IntPtr.Zero;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Instance = null;
		}

		#region coords hell
		internal Point getMouseScreenPoint()
		{
			Win32Api.POINT pt;
			Win32Api.GetCursorPos(out pt);
			return new Point(pt.x, pt.y);
		}

		// position the window correctly if the toolbar is on the monitor with different DPI
		internal Point scaleDependToMonitor(Point pt)
		{
			Monitor m = getMonitorForPoint(pt);
			if (m != null)
			{
				pt.X /= m.dpi.DpiScaleX;
				pt.Y /= m.dpi.DpiScaleY;
			}
			return pt;
		}
		// get monitor where the point is
		internal Monitor getMonitorForPoint(Point pt)
		{
			foreach (Monitor m in _monitors)
			{
				if (m.rect.Contains(pt))
				{
					return m;
				}
			}
			return null;
		}
		#endregion

		void finalizeDrag(bool cancelled = false)
		{
			// Capture is released and the windows closed before the main window is told, so its
			// handling runs with the drag already gone; Instance is cleared here as well as in
			// OnClosed.
			Mouse.Capture(null);
			Win32Api.ReleaseCapture();
			_sign.Close();
			Close();
			Instance = null;

			// The physical cursor point is passed on unscaled, the same as in update.
			Point pt = getMouseScreenPoint();
			DragState state = cancelled ? DragState.Cancel : DragState.Finish;
			App.MainWnd?.processDragInfo(state, pt, Tool);
		}

		void update(DragState state)
		{
			Point pt = getMouseScreenPoint();
			Point scaledPt = scaleDependToMonitor(pt);
			Left = scaledPt.X - _offset.X;
			Top = scaledPt.Y - _offset.Y;

			// Anything but Normal shows the marker, including None when there is no main window.
			DragAction da = (DragAction)(App.MainWnd != null ? App.MainWnd.processDragInfo(state, pt, Tool) : DragAction.None);
			if (da == DragAction.Normal)
			{
				_sign.Hide();
			}
			else
			{
				_sign.Show();
				_sign.updateSign(this, da);
			}
		}
	}
}
