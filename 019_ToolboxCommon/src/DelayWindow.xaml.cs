/*
 * A countdown window. startDelay shows the seconds, and a one-second dispatcher timer counts them
 * down while putting the window back on top at each tick. At zero, finalize closes the window and
 * raises DelayFinished. Closing is refused while seconds remain, so finalize zeroes the count
 * before calling Close. On load the window becomes a topmost, layered tool window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for DelayWindow.xaml
    /// </summary>
    public partial class DelayWindow : Window
    {
        /// <summary>
        /// Set in DelayWindow_Loaded and used by every tick.
        /// </summary>
        private IntPtr _handle;

        public event Action DelayFinished;
        private DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
        private int _seconds;

        public DelayWindow()
        {
            _timer.Tick += timerTick;
            InitializeComponent();
            this.Loaded += DelayWindow_Loaded;
        }

        void DelayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            _handle = source.Handle;
            // Adds to the existing extended styles rather than replacing them.
            Win32Api.WindowStyles exStyles = (Win32Api.WindowStyles)(int)Win32Api.GetWindowLong(_handle, Win32Api.SWL_Index.GWL_EXSTYLE);
            exStyles |= Win32Api.WindowStyles.WS_EX_TOOLWINDOW | Win32Api.WindowStyles.WS_EX_TOPMOST | Win32Api.WindowStyles.WS_EX_LAYERED;
            Win32Api.SetWindowLong(_handle, Win32Api.SWL_Index.GWL_EXSTYLE, (IntPtr)(int)exStyles);
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is not down, and that exception is dropped.
            try { DragMove(); }
            catch  { }
        }


        public void startDelay(int seconds)
        {
            // Zero or a negative count skips the timer, and DelayFinished is raised at once.
            // startDelay(3) shows 3, then 2, 1 and 0 before finishing.
            if (seconds > 0)
            {
                _seconds = seconds;
                _valueText.Text = _seconds.ToString();
                _timer.Start();
            }
            else
                finalize();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // While the count is not zero, any close request is cancelled.
            e.Cancel = _seconds != 0;
        }

        void finalize(object sender = null, EventArgs e = null)
        {
            // Must come before Close, or OnClosing would cancel the close.
            _seconds = 0;
            _timer.Stop();
            Close();
            if (DelayFinished != null)
                DelayFinished();
        }

        public ImageSource Image
        {
            get { return _toolImage.Source; }
            set
            {
                _toolImage.Source = value;
                // An image hides the number, and clearing the image shows the number again.
                _valueText.Visibility = value == null ? Visibility.Visible : Visibility.Collapsed;
                _toolImage.Visibility = value != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        void timerTick(object sender, EventArgs e)
        {
            _seconds--;
            _valueText.Text = _seconds.ToString();

            Win32Api.RECT rect;
            Win32Api.GetWindowRect(_handle, out rect);

            // NOMOVE and NOSIZE mean only the z-order changes, so the window is raised above
            // others again.
            Win32Api.SetWindowPos(_handle, (IntPtr)(int)Win32Api.SpecialWindowHandles.HWND_TOPMOST, rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top, Win32Api.SetWindowPosFlags.SWP_NOMOVE | Win32Api.SetWindowPosFlags.SWP_NOSIZE);
            Win32Api.BringWindowToTop(_handle);

            if (_seconds == 0)
                finalize();
        }
    }
}
