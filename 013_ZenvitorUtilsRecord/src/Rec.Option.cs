using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Utils.MouseHook;

namespace Zenvitor.Utils.Record
{
    public static partial class Rec
    {
        /// <summary>
        /// Everything one recording is made with. Each record keeps its own instance and copies it
        /// into Rec.Options just before Rec.Start, which reads the values once.
        /// </summary>
        public class Option
        {
            public Option()
            {
                MouseOptions = new MouseOptions();
                RecordRect = Rectangle.Empty;
                AudioFeedbackBandsCount = 16;
                AudioFeedbackZoomPerc = 100;
                VideoFramerate = RecVideo.DefaultOptions.FrameRate;
                VideoBitrate = RecVideo.DefaultOptions.Bitrate;
                VideoCodec = RecVideo.DefaultOptions.VideoCodec;
                AudioQuality = RecAudio.DefaultOptions.Quality;
                DeleteTempFiles = true;
            }

            #region Session

            /// <summary>
            /// The file written when the recording stops; its extension chooses the format.
            /// </summary>
            public string OutputFile { get; set; }

            /// <summary>
            /// Screen rectangle to record. For AroundMouse only its size counts.
            /// </summary>
            public Rectangle RecordRect { get; set; }

            public enumRecType RecordType { get; set; }

            public IntPtr WindowHandleToRecord { get; set; }

            public WebCamDevice WebcamDevice { get; set; }

            /// <summary>
            /// Text drawn into the lower right corner of the video; empty for none.
            /// </summary>
            public string WatermarkText { get; set; }

            public enumRecStopType StopType { get; set; }

            /// <summary>
            /// With StopType ForDuration the recording stops itself after this many milliseconds
            /// of recorded (not paused) time.
            /// </summary>
            public long StopForDuration { get; set; }

            public bool IsRunning { get; set; }

            public bool HideScreenSaver { get; set; }

            public bool HideDesktop { get; set; }

            public bool HideTaskBar { get; set; }

            /// <summary>
            /// Beep when the recording starts and stops.
            /// </summary>
            public bool PlaySoundTip { get; set; }

            /// <summary>
            /// Folder for the recorded parts until they are joined into OutputFile.
            /// </summary>
            public string TempDir { get; set; }

            public bool DeleteTempFiles { get; set; }

            #endregion

            #region Video

            public string VideoCodec { get; set; }

            /// <summary>
            /// Kilobits per second.
            /// </summary>
            public int VideoBitrate { get; set; }

            public float VideoFramerate { get; set; }

            public bool EnableCompatibleMode { get; set; }

            public enumPriority Priority { get; set; }

            public MouseOptions MouseOptions { get; set; }

            #endregion

            #region Audio

            public enumAudioInput AudioInput { get; set; }

            public enumAudioQuality AudioQuality { get; set; }

            /// <summary>
            /// Output format of an audio-only recording, such as "MP3".
            /// </summary>
            public string AudioFormat { get; set; }

            public RecAudio.AudioDevice AudioSystemDevice { get; set; }

            public RecAudio.AudioDevice AudioMicrophoneDevice { get; set; }

            /// <summary>
            /// Leave out the silent parts of an audio-only recording.
            /// </summary>
            public bool AudioEnableSkipSilence { get; set; }

            public enumAudioFeedback AudioFeedbackType { get; set; }

            public PictureBox AudioFeedbackDisplayBox { get; set; }

            public Color AudioFeedbackPeaksColor { get; set; }

            public Color AudioFeedbackBandsColor { get; set; }

            public int AudioFeedbackBandsCount { get; set; }

            public int AudioFeedbackZoomPerc { get; set; }

            public bool AudioFeedbackAlwaysDrawBackgroundColor { get; set; }

            #endregion
        }
    }
}
