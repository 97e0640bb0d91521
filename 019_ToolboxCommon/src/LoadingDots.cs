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
        /// Math.Min(DOTS_STRING_STOCK.Length, ...) caps the string at the stock length, so Dots has
        /// as many dots as the count, from "" when it is 0 up to "..." when it is 3.
        /// </summary>
        public string Dots { get { var count = Math.Min(DOTS_STRING_STOCK.Length, DotsCount % 4); return DOTS_STRING_STOCK.Substring( 0, count); } }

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
