/*
 * Shows a borderless window holding a copy of a tool's button that follows the cursor during a
 * drag, plus a small sign window beside it. A static Instance marks that a drag is in progress.
 * OnSourceInitialized takes Win32 mouse capture and hooks the window procedure. Moves with the
 * left button down call update, while release ends the drag and Escape cancels it. Each update and
 * the final step pass the state and the raw cursor position to the main window's processDragInfo,
 * whose returned DragAction picks the sign. Monitor rectangles and DPI scales, gathered once per
 * drag, turn physical cursor pixels into window units.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent.UI
{
	public partial class DragWindow
	{
		[DllImport("Shcore.dll", SetLastError = true)]
		static extern uint GetDpiForMonitor(IntPtr hmonitor, int dpiType, out int dpiX, out int dpiY);

		[DllImport("user32.dll", SetLastError = true)]
		static extern Boolean EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

		#region types

		delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr rect, IntPtr dwData);
		/// <summary>
		/// Holds a monitor's rectangle in physical pixels and its scale relative to 96 DPI.
		/// </summary>
		internal class Monitor
		{
			internal IntPtr handle;
			internal Rect rect;
			internal DpiScale dpi;
		}

		#endregion // types

		/// <summary>
		/// Set in the constructor and cleared on close or finalize; InDrag tests it.
		/// </summary>
		internal static DragWindow Instance;
		private DragSignWindow _sign = new DragSignWindow();
		private Point _offset;
		private ImagedButton _toolButton;
		private List<Monitor> _monitors;

		internal DragWindow(ToolInfo ti)
		{
			Instance = this;
			Tool = ti;
			InitializeComponent();
		}

		internal static bool InDrag => Instance != null;

		internal ToolInfo Tool { get; private set; }

		/// <summary>
		/// The offset is the grab point inside the button, so the window keeps that point under the
		/// cursor.
		/// </summary>
		internal static DragWindow startIconDrag(ToolInfo tool, Point offset)
		{
			var drag = new DragWindow(tool) { _offset = offset };
			drag.performDrag();
			return drag;
		}

		internal static void cancelDrag()
		{
			Instance?.finalizeDrag(true);
		}

		private void performDrag()
		{
			prepareMonitorsList();

			_toolButton = new ImagedButton(Tool, null, false);
			_toolButton.IsEnabled = false;
			_toolButton.UseOriginalImage = true;
			_toolButton.HorizontalAlignment = HorizontalAlignment.Left;
			_toolButton.VerticalAlignment = VerticalAlignment.Top;
			_content.Children.Add(_toolButton);
			_content.UpdateLayout();		// Force set up to work properly with images

			// Measuring with unbounded space gives the button's natural size, and the window is
			// sized to match.
			_toolButton.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
			Width = _toolButton.DesiredSize.Width;
			Height = _toolButton.DesiredSize.Height;

			Show();
		}

		private void prepareMonitorsList()
		{
			_monitors = new List<Monitor>();
			// Runs once per monitor during the synchronous enumeration; returning true continues
			// it. For example, a monitor at (1920,0)-(3840,1080) with 144 DPI becomes
			// Rect(1920,0,1920,1080) with scale 1.5.
			MonitorEnumProc callback = (mon, dc, rectPtr, nope) =>
			{
				var monitor = new Monitor() { handle = mon };
				var rect = Marshal.PtrToStructure<Win32Api.RECT>(rectPtr);
				monitor.rect = new Rect(rect.left, rect.top, rect.right - rect.left,
					rect.bottom - rect.top);
				int dpix, dpiy;
				GetDpiForMonitor(mon, 0, out dpix, out dpiy);
				monitor.dpi = new DpiScale(dpix / 96d, dpiy / 96d);
				_monitors.Add(monitor);
				return true;
			};
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);
		}

		/// <summary>
		/// This window is not activate as we need, so we need use Win32 specific functions.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			WindowTweaks.enableWindowBlur(this);

			hwndSource.AddHook(wndProcHook);

			_sign.Owner = this;

			// Fix up working activation and capture with other windows on screen.
			Mouse.Capture(null);
			// With WPF capture released, the Win32 SetCapture routes mouse messages to this window
			// even outside its bounds, which wndProcHook relies on.
			Win32Api.SetActiveWindow(hwndSource.Handle);
			Win32Api.SetCapture(hwndSource.Handle);

			// Positions the window and sign before the first mouse move arrives.
			update(DragState.Starting);
		}

		private IntPtr wndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case Win32Api.WM_MOUSEMOVE:
					// wParam carries the button flags. A move without the left button counts as a
					// drop, in case the button-up message was not seen.
					if ((wParam.ToInt32() & Win32Api.MK_LBUTTON) == 0)
					{
						finalizeDrag(false);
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

		internal Point getMouseScreenPoint()
		{
			var pt = new Win32Api.POINT();
			Win32Api.GetCursorPos(ref pt);
			return new Point(pt.x, pt.y);
		}

		/// <summary>
		/// Divides physical pixels by the monitor's scale: (3000,500) on a 1.5 monitor becomes
		/// (2000,333.3). A point on no known monitor is returned unchanged.
		/// </summary>
		internal Point scaleDependToMonitor(Point pt)
		{
			var monitor = getMonitorForPoint(pt);
			if (monitor != null)
			{
				pt.X /= monitor.dpi.DpiScaleX;
				pt.Y /= monitor.dpi.DpiScaleY;
			}

			return pt;
		}

		/// <summary>
		/// Returns the first listed monitor whose rectangle contains the point, edges included, or
		/// null.
		/// </summary>
		internal Monitor getMonitorForPoint(Point pt)
		{
			foreach (var monitor in _monitors)
			{
				if (monitor.rect.Contains(pt))
				{
					return monitor;
				}
			}

			return null;
		}

		/// <summary>
		/// The window is closed and Instance cleared before the main window is told, so InDrag is
		/// already false while it processes the drop.
		/// </summary>
		private void finalizeDrag(Boolean cancelled = false)
		{
			Mouse.Capture(null);
			Win32Api.ReleaseCapture();
			_sign.Close();
			Close();
			Instance = null;

			var mousePoint = getMouseScreenPoint();
			var dragState = cancelled ? DragState.Cancelled : DragState.Ending;
			App.MainWnd?.processDragInfo(dragState, mousePoint, Tool);
		}

		/// <summary>
		/// The window is placed using the scaled point, but processDragInfo gets the unscaled
		/// cursor position; a Normal result hides the sign.
		/// </summary>
		private void update(DragState state)
		{
			var currentMousePos = getMouseScreenPoint();
			var ourMousePos = scaleDependToMonitor(currentMousePos);
			Left = ourMousePos.X - _offset.X;
			Top = ourMousePos.Y - _offset.Y;

			var result = App.MainWnd != null ? App.MainWnd.processDragInfo(state, currentMousePos, Tool) : DragAction.Normal;
			if (result == DragAction.Normal)
			{
				_sign.Hide();
			}
			else
			{
				_sign.Show();
				_sign.updateSign(this, result);
			}
		}
	}

	/// <summary>
	/// A small topmost transparent window of 24x24 units around a 22-unit bordered box that shows
	/// one glyph.
	/// </summary>
	internal class DragSignWindow : Window
	{
		const Double CONTENT_SIZE = 22;
		const Double CONTENT_OFFSET = 18;
		const Double FONT_SIZE = 16;

		private TextBlock _label;
		private Grid _content = new Grid() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

		internal DragSignWindow()
		{
			Topmost = true;
			Background = Brushes.Transparent;
			Width = CONTENT_SIZE + 2;
			Height = CONTENT_SIZE + 2;
			AllowsTransparency = true;
			WindowStyle = WindowStyle.None;
			ShowInTaskbar = false;
			Content = _content;

			var border = new Border() {
				Width = CONTENT_SIZE,
				Height = CONTENT_SIZE,
				Background = UIHelpers.brushFromString("#F4F4F5"),
				BorderBrush = UIHelpers.brushFromString("#D7D7D8"),
				BorderThickness = new Thickness(1),
			};
			_content.Children.Add(border);

			_label = new TextBlock() { Style = FindResource("Buttons.SymbolContent") as Style };
			_label.FontSize = FONT_SIZE;
			TextOptions.SetTextRenderingMode(_label, System.Windows.Media.TextRenderingMode.ClearType);
			border.Child = _label;
		}

		internal void updateSign(DragWindow owner, DragAction state)
		{
			// Computes the spot near the drag window's top-right corner. For Left 100, ActualWidth
			// 60 and Top 200, this gives (142,194). It is then multiplied back to physical pixels
			// to find the monitor, giving (213,291) at 1.5, and scaled down again.
			var pos = new Point(owner.Left + owner.ActualWidth - CONTENT_OFFSET, owner.Top - CONTENT_SIZE + CONTENT_OFFSET - 2);
			var monitor = owner.getMonitorForPoint(pos);
			if (monitor != null)
			{
				pos.X *= monitor.dpi.DpiScaleX;
				pos.Y *= monitor.dpi.DpiScaleY;
				pos = owner.scaleDependToMonitor(pos);
			}

			Left = pos.X;
			Top = pos.Y;

			// None and StopAction share a red glyph, WillAdd and WillRemove get black glyphs, and
			// any other state clears the text.
			switch (state)
			{
				case DragAction.None:
				case DragAction.StopAction:
					_label.Foreground = Brushes.Red;
					_label.Text = Char.ConvertFromUtf32('\uE25B');
					break;
				case DragAction.WillAdd:
					_label.Foreground = Brushes.Black;
					_label.Text = Char.ConvertFromUtf32('\uECC8');
					break;
				case DragAction.WillRemove:
					_label.Foreground = Brushes.Black;
					_label.Text = Char.ConvertFromUtf32('\uECC9');
					break;
				default:
					_label.Text = "";
					break;
			}
		}
	}
}
