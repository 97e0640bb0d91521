using System.Windows.Controls;

namespace RecordAudio
{
    /// <summary>The level meter of the recording: the peak of the last sound read, 0 to 1.</summary>
    public class AudioVisualizerControl : ProgressBar
    {
        public AudioVisualizerControl()
        {
            Maximum = 1;
            Height = 8;
        }
    }
}
