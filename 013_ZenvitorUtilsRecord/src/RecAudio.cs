namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// The audio choices the recorder offers. The devices, their volume and mute are in
    /// stubs/Record/RecAudio.Devices.cs.
    /// </summary>
    public static partial class RecAudio
    {
        public class DefaultOption
        {
            public enumAudioInput Input { get; set; }

            public enumAudioQuality Quality { get; set; }
        }

        static RecAudio()
        {
            DefaultOptions = new DefaultOption { Input = enumAudioInput.None, Quality = enumAudioQuality.Standard };
        }

        public static DefaultOption DefaultOptions { get; private set; }

        public static readonly string[] AudioInputs =
        {
            enumAudioInput.None.ToString(), enumAudioInput.System.ToString(),
            enumAudioInput.Microphone.ToString(), enumAudioInput.Both.ToString(),
        };

        public static readonly string[] AudioQualitys =
        {
            enumAudioQuality.Low.ToString(), enumAudioQuality.Standard.ToString(), enumAudioQuality.High.ToString(),
        };

        /// <summary>
        /// Formats of an audio-only recording.
        /// </summary>
        public static readonly string[] OutputFormats = { "MP3", "WAV", "WMA", "AAC", "OGG", "FLAC" };
    }
}
