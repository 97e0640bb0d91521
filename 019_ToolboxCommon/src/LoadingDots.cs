using System;
using System.Windows.Threading;

namespace ToolboxCommon
{
    public class LoadingDots
    {
        public event Action<string> OnTimerTicked;

        public int DotsCount { get; private set; }
        const string DOTS_STRING_STOCK = ".....";

        /// <summary>
        /// Math.Min(1, ...) caps the string at one dot, so Dots is "" when the count is 0 and "."
        /// when it is 1 to 3.
        /// </summary>
        public string Dots { get { var count = Math.Min(1, DotsCount % 4); return DOTS_STRING_STOCK.Substring( 0, count); } }

        /// <summary>
        /// A DispatcherTimer ticks on the thread that created it, so OnTimerTicked runs on that UI
        /// thread.
        /// </summary>
        DispatcherTimer _calculatingDotstimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.5) };
        
        public LoadingDots()
        {
            _calculatingDotstimer.Tick += ( s, e) =>
            {
                DotsCount = (DotsCount + 1) % 4;
                if (OnTimerTicked != null)
                    OnTimerTicked(Dots);
            };
        }
        public bool IsEnabled
        {
            get
            {
                return _calculatingDotstimer.IsEnabled;
            }
        }

        public void start()
        {
            _calculatingDotstimer.Start();
        }

        public void stop()
        {
            if (_calculatingDotstimer != null)
                _calculatingDotstimer.Stop();
        }
    }
}
