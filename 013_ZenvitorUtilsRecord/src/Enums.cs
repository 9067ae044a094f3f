namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// What a recording captures. The numbers are saved (RecorderConfig.RecLastRecordType) and
    /// compared by the record page: RecWindow is 1, FullScreen 2 and Audio 5. UsingAudioInput is
    /// the tag of the record item that needs an audio input, the audio-only recording.
    /// </summary>
    public enum enumRecType
    {
        Region = 0,
        RecWindow = 1,
        FullScreen = 2,
        AroundMouse = 3,
        Webcam = 4,
        Audio = 5,
        UsingAudioInput = Audio,
        SelectedScreen = 6,
    }

    /// <summary>
    /// Why a recording stopped: asked for (button, hotkey, menu) or its duration ran out.
    /// </summary>
    public enum enumRecStopType
    {
        ByHotkey,
        ForDuration,
    }

    /// <summary>
    /// State of the recorder. Stopped is reached at onStopped, while the output file may still be
    /// processing.
    /// </summary>
    public enum enumRecStatus
    {
        NotStarted,
        Recording,
        Paused,
        Stopped,
    }

    /// <summary>
    /// Result of Rec.Start and code of onError.
    /// </summary>
    public enum enumErrorCode
    {
        NoError,
        Busy,
        RecorderNotFound,
        NoDisplay,
        InvalidRegion,
        InvalidRecordType,
        NoOutputFile,
        NoAudioDevice,
        NoWebcam,
        CaptureFailed,
        ProcessFailed,
    }

    /// <summary>
    /// Sound recorded with the picture, or alone. None is 0.
    /// </summary>
    public enum enumAudioInput
    {
        None = 0,
        System,
        Microphone,
        Both,
    }

    /// <summary>
    /// Audio quality; its names are the saved setting (default "Standard").
    /// </summary>
    public enum enumAudioQuality
    {
        Low,
        Standard,
        High,
    }

    /// <summary>
    /// Playback devices give the system sound, recording devices the microphone.
    /// </summary>
    public enum enumAudioDeviceType
    {
        Playback,
        Recording,
    }

    public enum enumAudioFeedback
    {
        Disable,
        Spectrum,
    }

    /// <summary>
    /// Encoding speed against size and quality of the output file.
    /// </summary>
    public enum enumPriority
    {
        Balanced,
        Performance,
        Quality,
    }
}
