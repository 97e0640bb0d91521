/*
 * Small tool window sized to its content and placed centred horizontally just above the bottom of
 * the work area. Once its native handle exists, it stores Handle and sets HandleCreated so code
 * waiting on the event can read it. Another window registers by sending message 1090 with its
 * handle in lParam. After that, this window posts 1090 back with wParam 1 on mouse enter and 0 on
 * mouse leave.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>
    /// Interaction logic for FloatingWindow.xaml
    /// </summary>
    public partial class FloatingWindow : Window
    {
        /// <summary>
        /// An AutoResetEvent releases one waiter and then resets itself.
        /// </summary>
        internal AutoResetEvent HandleCreated;

        internal IntPtr Handle { get; private set; }

        private IntPtr _pickerHwnd = IntPtr.Zero;
        private const Int32 WM_FLOATING_WND_MSG = 1090;

        public FloatingWindow()
        {
            HandleCreated = new AutoResetEvent(false);

            InitializeComponent();
            DataContext = RecordApplication.Recorder;

            // Measuring with infinite space yields the grid's natural size, which becomes the
            // window size. Stretch is applied only afterwards, so the grid then fills the window.
            _contentGrid.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _contentGrid.Arrange(new Rect(0, 0, _contentGrid.DesiredSize.Width, _contentGrid.DesiredSize.Height));

            this.Width = _contentGrid.ActualWidth;
            this.Height = _contentGrid.ActualHeight;

            _contentGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource hWndSource = (HwndSource)PresentationSource.FromVisual(this);
            hWndSource.AddHook(WndProcHook);

            Handle = hWndSource.Handle;

            // M22 is the vertical device-pixel-per-DIP factor; for example, it is 1.25 at 120 DPI.
            double dpiFactor = hWndSource.CompositionTarget.TransformToDevice.M22;

            double screenBottomEdge = SystemParameters.WorkArea.Bottom;
            double screenXCenter = SystemParameters.PrimaryScreenWidth / 2;

            // The gap above the work-area bottom is 96 / dpiFactor * 0.4: 38.4 at factor 1 and
            // 30.72 at factor 1.25.
            Top = screenBottomEdge - this.ActualHeight - 96.0 / dpiFactor * 0.4;
            Left = screenXCenter - this.ActualWidth / 2;

            Int32 extStyle = (Int32)Win32Api.GetWindowLong(Handle, Win32Api.SWL_Index.GWL_EXSTYLE);
            // WS_EX_TOOLWINDOW keeps the window off the taskbar and out of Alt+Tab.
            extStyle |= (Int32)Win32Api.WindowStyles.WS_EX_TOOLWINDOW;
            Win32Api.SetWindowLong(Handle, Win32Api.SWL_Index.GWL_EXSTYLE, (IntPtr)extStyle);

            HandleCreated.Set();
        }

        private IntPtr WndProcHook(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == WM_FLOATING_WND_MSG)
            {
                handled = true;
                // The sender's handle arrives in lParam and becomes the target for hover
                // notifications.
                _pickerHwnd = lParam;
            }

            // Setting handled to true stops WPF from processing message 1090 any further.
            return IntPtr.Zero;
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (_pickerHwnd != IntPtr.Zero)
                PostMessage(_pickerHwnd, WM_FLOATING_WND_MSG, (IntPtr)1, IntPtr.Zero);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_pickerHwnd != IntPtr.Zero)
                PostMessage(_pickerHwnd, WM_FLOATING_WND_MSG, (IntPtr)0, IntPtr.Zero);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "PostMessageW")]
        private static extern IntPtr PostMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);
    }
}
