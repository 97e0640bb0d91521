/*
 * Code-behind for the recording panel that drives the visible recording state. StartRecord creates
 * the stopwatch, switches the button style, shows the spot, tells the App to blink and marks the
 * taskbar busy. MakeRecordTick, driven from outside, blinks the spot and refreshes the
 * elapsed-time text. StopRecord undoes this and zeroes the time. Both MakeRecordTick and
 * StopRecord use _stopWatch, so StartRecord must run first or they throw NullReferenceException.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Diagnostics;

namespace RecordAudio
{
    public partial class RecordPanel : UserControl
    {
        BitmapImage recordBtn;
        BitmapImage recordBtnPressed;
        BitmapImage stopBtn;
        BitmapImage stopBtnPressed;
        private Stopwatch _stopWatch;
        public RecordPanel()
        {
            InitializeComponent();
            // FindResource throws if a key is not found, and the cast throws if the resource is
            // not a BitmapImage, so either failure stops construction.
            recordBtn = (BitmapImage)FindResource("StartRecButton");
            recordBtnPressed = (BitmapImage)FindResource("StartRecButtonPresed");
            stopBtn = (BitmapImage)FindResource("StopRecButton");
            stopBtnPressed = (BitmapImage)FindResource("StopRecButtonPresed");
        }

        private void CountTimerValue()
        {
            var ts = _stopWatch.Elapsed;
            // Each part is padded to two digits, so 3725 elapsed seconds shows as 01:02:05. Hours
            // is the TimeSpan hours component, from 0 to 23.
            timerDisplay.Text = $"{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
        }

        public void MakeRecordTick()
        {
            // Truncation means 3.9 s counts as 3, an odd second, which hides the spot. The spot's
            // visibility and the agent's blink flag change each whole second, whatever the tick
            // rate.
            var segments = (long)_stopWatch.Elapsed.TotalSeconds;
            spotPoint.Visibility = segments % 2 == 0 ? Visibility.Visible : Visibility.Hidden;
            ((App)Application.Current).SendBlinkToAgent(segments % 2 == 0);
            CountTimerValue();
        }

        public void StartRecord()
        {
            _recordBtn.Style = FindResource("StopButtonStyle") as Style;
            // StartNew replaces any earlier stopwatch, so each recording counts from zero.
            _stopWatch = Stopwatch.StartNew();
            spotPoint.Visibility = Visibility.Visible;
            ((App)Application.Current).SendBlinkToAgent(true);
            CountTimerValue();

            Application.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo
            {
                ProgressState = TaskbarItemProgressState.Indeterminate
            };
        }

        public void StopRecord()
        {
            _recordBtn.Style = FindResource("StartButtonStyle") as Style;
            ((App)Application.Current).SendBlinkToAgent(false);
            // Reset stops the stopwatch and zeroes it, so the following CountTimerValue shows
            // 00:00:00.
            _stopWatch.Reset();
            spotPoint.Visibility = Visibility.Hidden;
            CountTimerValue();

            Application.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo
            {
                ProgressState = TaskbarItemProgressState.None
            };

        }
    }
}
