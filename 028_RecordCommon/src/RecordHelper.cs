using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>
    /// A tool's recording, started by RecordHelper on the chosen sound source into the file it names.
    /// </summary>
    public interface IRecordSession
    {
        void pause();
        void resume();
        /// <summary>Ends the recording and closes its file; returns how it ended.</summary>
        RecordResult stop();
    }

    /// <summary>
    /// The recording controller that RecordApplication drives: the delay countdown and the progress
    /// window, the tool's record session, pause and resume, stop and the clean-up of the files.
    /// It is also the DataContext of the preferences panel.
    /// </summary>
    public class RecordHelper
    {
        /// <summary>Seconds of countdown before the next recording starts.</summary>
        public static int Delay { get; set; }

        public bool IsRecordInProgress { get; private set; }
        public bool IsInPostProcess { get; private set; }
        public bool DelayCounterVisible { get; private set; }

        /// <summary>The sound sources to choose from; a sound recorder has no "no sound".</summary>
        public List<CapturEndPoint> AudioSources { get; } = new[] { AudioSourceType.NoAudio, AudioSourceType.ComputerAudio, AudioSourceType.DefaultMicrophone, AudioSourceType.ComputerAndDefaultMicrophone }
            .Where(t => t != AudioSourceType.NoAudio || RecordApplication.ToolType != RecordType.Audio)
            .Select(CapturEndPoint.fromDevType).ToList();

        /// <summary>
        /// The saved sound source, as one of AudioSources; none saved is "no sound", or for a sound
        /// recorder the default microphone.
        /// </summary>
        public CapturEndPoint AudioSource
        {
            get => RecordApplication.Prefs.getAudioSource(AudioSources) ?? AudioSources.Find(x => x.DevType == AudioSourceType.DefaultMicrophone);
            set => RecordApplication.Prefs.setAudioSource(value);
        }

        public RecordPreferences Prefs => RecordApplication.Prefs;

        private ProgressWindow _progress;
        private DispatcherTimer _ticker;
        private IRecordSession _session;
        private int _seconds;
        private bool _paused;

        public void doStartRecord()
        {
            _progress = new ProgressWindow();
            _progress.OnStopClick += doStopRecord;
            _progress.moveToSavedPosition();
            if (Delay > 0)
            {
                DelayCounterVisible = true;
                _progress.TimerFinished += startSession;
                _progress.startTimer(Delay);
                _progress.Show();
            }
            else
            {
                _progress.showStarting();
                startSession();
            }
        }

        private void startSession()
        {
            DelayCounterVisible = false;
            CapturEndPoint audio = AudioSource;
            FilesHelper.update(audio);
            try
            {
                _session = RecordApplication.Instance.startRecordSession(audio, FilesHelper.FinalFilePath);
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Record start failed", e.Message);
            }
            if (_session == null)
            {
                end(RecordResult.RecordInitFailed);
                return;
            }
            IsRecordInProgress = true;
            _paused = false;
            _seconds = 0;
            _progress.showRecordStarted();
            _progress.updateTimerValue(_seconds);
            _ticker = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            _ticker.Tick += (s, e) => { if (!_paused) _progress?.updateTimerValue(++_seconds); };
            _ticker.Start();
        }

        public void pause()
        {
            _paused = true;
            _session?.pause();
        }

        public void resume()
        {
            _paused = false;
            _session?.resume();
        }

        /// <summary>
        /// Stops the recording, or cancels the countdown before it; then the process ends if nothing
        /// keeps it.
        /// </summary>
        public void doStopRecord()
        {
            if (DelayCounterVisible)
            {
                DelayCounterVisible = false;
                _progress.TimerFinished -= startSession;
                end(RecordResult.Cancelled, false);
            }
            else if (IsRecordInProgress)
            {
                end(RecordResult.Stopped);
            }
        }

        private void end(RecordResult result, bool filesMade = true)
        {
            _ticker?.Stop();
            IsRecordInProgress = false;
            IsInPostProcess = true;
            if (_session != null)
                result = _session.stop();
            _session = null;
            if (filesMade)
                FilesHelper.cleanup(result);
            IsInPostProcess = false;
            _progress?.forceClose();
            _progress = null;
            RecordApplication.shutdownIfPossible();
        }

        /// <summary>On exit: a running recording is stopped so that its file is complete.</summary>
        public void finalize()
        {
            doStopRecord();
        }
    }
}
