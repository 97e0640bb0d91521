/*
 * Drives the small recording-control window through three states: a countdown before recording, a
 * "starting" wait panel and an active recording with stop and pause. startTimer counts down once
 * per second, then calls showStarting and raises TimerFinished. The caller then uses
 * showRecordStarted and updateTimerValue to show elapsed time. The window keeps itself topmost on
 * each tick, blink and elapsed-time update. It refuses ordinary close requests until forceClose
 * runs. For screen recording only, it saves its position to RecordApplication.Prefs and can
 * restore it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.ComponentModel;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        [DllImport("RecordCore.dll", EntryPoint = "bringRecordAreaToFront")]
        private static extern void bringRecordAreaToFront();

        public event Action OnStopClick;

        private int _seconds;

        public ProgressWindow()
        {
            InitializeComponent();

            // Toggles the elapsed-time text every half second while paused, so it flashes about
            // once per second.
            _pauseBlinkTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.5) };
            _pauseBlinkTimer.Tick += pauseBlink;

            // Any close stops the pause blink and sends the blink-off signal, so the agent is not
            // left blinking after the window goes away.
            this.Closed += (s, a) => { _pauseBlinkTimer.Stop(); stopRecord(); };
            // The native handle exists only after SourceInitialized. Until then Handle stays
            // IntPtr.Zero.
            this.SourceInitialized += (s, a) => Handle = new WindowInteropHelper(this).Handle;
        }

        /// <summary>
        /// A new timer is created on each call, and timerTick stops it through its sender. Pause is
        /// disabled because nothing has been recorded yet.
        /// </summary>
        internal void startTimer(int seconds)
        {
            _seconds = seconds;
            _valueText.Text = _seconds.ToString();
            _stopButton.Visibility = Visibility.Hidden;
            _waitPanel.Visibility = Visibility.Hidden;
            _delayIndicator.Visibility = Visibility.Visible;

            var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += timerTick;
            _pauseButton.IsEnabled = false;
            timer.Start();
        }

        public event Action TimerFinished;

        void timerTick(object sender, EventArgs e)
        {
            bringToFront();
            // The displayed value counts down to 1. Starting from 3, ticks show 2 and 1, and the
            // third tick switches to the starting state instead of showing 0.
            if (--_seconds <= 0)
            {
                (sender as DispatcherTimer).Stop();
                showStarting();
                TimerFinished?.Invoke();
            }
            else
            {
                _valueText.Text = _seconds.ToString();
            }
        }

        private void bringToFront()
        {
            bringRecordAreaToFront();
            if (Handle != null)
            {
                // Topmost without moving, resizing or activating, so raising the window does not
                // steal focus from what is being recorded.
                ToolboxCommon.Win32Api.SetWindowPos(Handle, ToolboxCommon.Win32Api.HWND_TOPMOST, 0, 0, 0, 0, ToolboxCommon.Win32Api.SetWindowPosFlags.SWP_NOMOVE | ToolboxCommon.Win32Api.SetWindowPosFlags.SWP_NOSIZE | ToolboxCommon.Win32Api.SetWindowPosFlags.SWP_NOACTIVATE | ToolboxCommon.Win32Api.SetWindowPosFlags.SWP_SHOWWINDOW);
            }
        }

        public void stopRecord()
        {
            RecordApplication.sendBlinkToAgent(false);
        }

        internal void updateTimerValue(int seconds)
        {
            // Sends blink-on for even seconds and blink-off for odd ones, so the signal alternates
            // each second.
            RecordApplication.sendBlinkToAgent((seconds % 2) == 0);
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            // Formats hours, minutes and seconds as two digits each. For example, 3725 seconds
            // gives 01:02:05. Days are not shown, so 90000 seconds shows 01:00:00.
            _timerDisplay.Text = $"{t.Hours.ToString("D2")}:{t.Minutes.ToString("D2")}:{t.Seconds.ToString("D2")}";
            bringToFront();
        }

        private void stopClick(object sender, RoutedEventArgs e)
        {
            // forceClose runs first, so the close is not cancelled. The Closed handler then clears
            // the blink before listeners react to the stop.
            forceClose();
            OnStopClick?.Invoke();
        }

        private void windowLeftMouseDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void windowStateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        internal IntPtr Handle = IntPtr.Zero;
        /// <summary>
        /// Saves the position on every close attempt, even one that is then cancelled.
        /// </summary>
        private void windowClosing(object sender, CancelEventArgs e)
        {
            SaveWindowPosition();
            if (!canClose)
            {
                e.Cancel = true;
            }
        }

        private bool canClose = false;
        public void forceClose()
        {
            canClose = true;
            Close();
        }

        public void SaveWindowPosition()
        {
            if (RecordApplication.ToolType != RecordType.Screen)
                return;
            RecordApplication.Prefs.ProgressCounterPosition = new Point(Left, Top);
        }

        /// <summary>
        /// Returns false, leaving the XAML startup location in effect, for non-screen tools, an
        /// unset (0,0) position or a point outside every active monitor. For example, a point saved
        /// on a monitor that is now disconnected is not restored.
        /// </summary>
        public bool moveToSavedPosition()
        {
            if (RecordApplication.ToolType != RecordType.Screen)
            {
                return false;
            }
            var p = RecordApplication.Prefs.ProgressCounterPosition;
            if ((p.X == 0 && p.Y == 0) || !isPointVisibleOnAScreen(p))
            {
                return false;
            }
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = p.X;
            Top = p.Y;
            return true;
        }

        private bool isPointVisibleOnAScreen(Point p)
        {
            var monitors = MonitorHelper.RetrieveActiveDisplayMonitors();
            foreach (var monitor in monitors)
            {
                // The left and top edges are inclusive and the right and bottom edges exclusive.
                // With a 1920-wide monitor at x 0, x 1919 counts as visible and x 1920 does not.
                if (p.X >= monitor.xPos && p.X < monitor.xPos + monitor.width &&
                    p.Y >= monitor.yPos && p.Y < monitor.yPos + monitor.height)
                {
                    return true;
                }
            }
            return false;
        }
        private DispatcherTimer _pauseBlinkTimer;
        private void pauseButtonCheckedChanged(object sender, RoutedEventArgs e)
        {
            SaveWindowPosition();
            // A null IsChecked counts as unchecked and resumes recording.
            if (_pauseButton.IsChecked ?? false)
            {
                RecordApplication.Recorder.pause();
                _pauseBlinkTimer.Start();
            }
            else
            {
                RecordApplication.Recorder.resume();
                _pauseBlinkTimer.Stop();
                // Forces the text visible again, because the blink may have stopped while it was
                // hidden.
                _timerDisplay.Visibility = Visibility.Visible;
            }
        }

        private void pauseBlink(object sender, EventArgs e)
        {
            bringToFront();
            _timerDisplay.Visibility = _timerDisplay.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        internal void showStarting()
        {
            _stopButton.Visibility = Visibility.Hidden;
            _delayIndicator.Visibility = Visibility.Hidden;
            _pauseButton.IsEnabled = false;
            _waitPanel.Visibility = Visibility.Visible;
            this.Show();
        }

        internal void showRecordStarted()
        {
            _stopButton.Visibility = Visibility.Visible;
            _pauseButton.IsEnabled = true;
            _delayIndicator.Visibility = Visibility.Hidden;
            _waitPanel.Visibility = Visibility.Hidden;
            this.Show();
        }
    }
}
