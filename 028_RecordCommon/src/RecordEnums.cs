using System;

namespace RecordCommon
{
    /// <summary>What a recording tool records, as ToolsGuids names the tools.</summary>
    public enum RecordType
    {
        Area,
        Screen,
        Window,
        Audio
    }

    public enum RecordQuality
    {
        Original
    }

    /// <summary>The sound a recording takes; the Computer bits mark the types with computer sound.</summary>
    [Flags]
    public enum AudioSourceType
    {
        NoAudio = 0,
        ComputerAudio = 1,
        DefaultMicrophone = 2,
        ComputerAndDefaultMicrophone = ComputerAudio | DefaultMicrophone,
        CustomAudioSource = 4,
        ComputerAndCustomAudioSource = ComputerAudio | CustomAudioSource,
        ComputerMask = ComputerAudio
    }

    /// <summary>How a recording ended; FilesHelper.cleanup keeps or drops the files by it.</summary>
    public enum RecordResult
    {
        Stopped,
        Cancelled,
        Failed,
        RecordInitFailed,
        SelectionFailed,
        MergeFailed,
        RecordTerminated,
        RecordSourceClosed,
        AudioError,
        StopFailed
    }
}
