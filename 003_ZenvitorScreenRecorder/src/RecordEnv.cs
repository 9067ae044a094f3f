/*
 * Static access point to the Rec engine's capability lists (presets, codecs, bitrates, frame
 * rates, formats, webcams, audio devices) and to the audio settings in use. Every array getter
 * substitutes an empty array for null. InitRecorder should run first: it initializes Rec once,
 * fills empty RecorderConfig entries with engine defaults, and notes whether playback and
 * recording devices exist. UninitRecorder releases Rec so it can be initialized again. The device
 * getters prefer a device the user chose explicitly and otherwise pick the default device of the
 * matching type.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing;

using log4net;
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    public static class RecordEnv
    {
        private static ILog log = LogManager.GetLogger(typeof(RecordEnv));

        public static string DefaultTempDir
        {
            get
            {
                return FileDirectoryProcessor.DefaultTempDirectory;
            }
        }

        public static string[] PresetRegions
        {
            // A null list from Rec becomes a new empty array on each call, while a non-null list
            // is returned as Rec's own array. The other list getters follow the same pattern.
            get { return RecVideo.VideoPresetRegions == null ? new string[0] : RecVideo.VideoPresetRegions; }
        }

        public static WebCamDevice[] WebCamDevices
        {
            get { return RecWebcam.WebCamDevices == null ? new WebCamDevice[0] : RecWebcam.WebCamDevices; }
        }

        public static string[] VideoCodecs
        {
            get { return RecVideo.VideoCodecs == null ? new string[0] : RecVideo.VideoCodecs; }
        }

        public static int[] Bitrates
        {
            get { return RecVideo.Bitrates == null ? new int[0] : RecVideo.Bitrates; }
        }

        public static float[] FrameRates
        {
            get { return RecVideo.FrameRates == null ? new float[0] : RecVideo.FrameRates; }
        }

        public static string[] VideoFileFormats
        {
            get { return RecVideo.OutputFormats == null ? new string[0] : RecVideo.OutputFormats; }
        }

        public static RecVideo.DefaultOption DefaultVedioOptions
        {
            get { return RecVideo.DefaultOptions; }
        }

        #region Audio

        public static RecAudio.AudioDevice[] AudioDevices
        {
            get { return RecAudio.AudioDevices == null ? new RecAudio.AudioDevice[0] : RecAudio.AudioDevices; }
        }

        /// <summary>
        /// Both flags are written only by InitAudioDeviceStatus, so they read false until
        /// InitRecorder has run.
        /// </summary>
        public static bool HasPlaybackDevice { get; private set; }
        public static bool HasRecordingDevice { get; private set; }

        // System sound device.
        public static RecAudio.AudioDevice UsingSystemSoundDevice
        {
            get
            {
                // An explicit choice wins. Otherwise the first non-null Playback device flagged
                // IsDefault is returned, or null if there is none. Assigning null restores the
                // default lookup.
                if (customUsingSystemSoundDevice != null)
                {
                    return customUsingSystemSoundDevice;
                }

                foreach (RecAudio.AudioDevice device in AudioDevices)
                {
                    if (device == null)
                    {
                        continue;
                    }
                    if (device.Type == enumAudioDeviceType.Playback && device.IsDefault)
                    {
                        return device;
                    }
                }

                return null;
            }

            set
            {
                customUsingSystemSoundDevice = value;
                log.InfoFormat("Custom set system sound device to {0}.", value != null ? value.ToString() : "null");
            }
        }

        /// <summary>
        /// True only after a non-null device has been assigned through the setter.
        /// </summary>
        public static bool IsUsingCustomSystemSoundDevice
        {
            get { return customUsingSystemSoundDevice != null; }
        }

        // Microphone device.
        public static RecAudio.AudioDevice UsingMicrophoneDevice
        {
            get
            {
                // Same rule as the system sound device, but matching Recording-type devices.
                if (customUsingMicrophoneDevice != null)
                {
                    return customUsingMicrophoneDevice;
                }

                foreach (RecAudio.AudioDevice device in AudioDevices)
                {
                    if (device == null)
                    {
                        continue;
                    }

                    if (device.Type == enumAudioDeviceType.Recording && device.IsDefault)
                    {
                        return device;
                    }
                }

                return null;
            }

            set
            {
                customUsingMicrophoneDevice = value;
                log.InfoFormat("Custom set microphone device to {0}.", value != null ? value.ToString() : "null");
            }
        }

        public static bool IsUsingCustomMicrophoneDevice
        {
            get { return customUsingMicrophoneDevice != null; }
        }

        // Rec input
        public static enumAudioInput UsingAudioInput
        {
            get
            {
                // Matches the configured string against enum names exactly and case-sensitively.
                // An unmatched value, such as an empty string, is overwritten in RecorderConfig
                // with the engine default, which is then returned.
                enumAudioInput[] types = System.Enum.GetValues(typeof(enumAudioInput)) as enumAudioInput[];
                foreach (enumAudioInput type in types)
                {
                    if (type.ToString() == RecorderConfig.RecAudioInput)
                    {
                        return type;
                    }
                }

                RecorderConfig.RecAudioInput = RecAudio.DefaultOptions.Input.ToString();
                return RecAudio.DefaultOptions.Input;
            }
        }

        // Audio quality
        public static enumAudioQuality UsingAudioQuality
        {
            get
            {
                // Same matching and write-back rule as UsingAudioInput, applied to
                // RecAudioQuality.
                enumAudioQuality[] qualities = System.Enum.GetValues(typeof(enumAudioQuality)) as enumAudioQuality[];
                foreach (enumAudioQuality quality in qualities)
                {
                    if (quality.ToString() == RecorderConfig.RecAudioQuality)
                    {
                        return quality;
                    }
                }

                RecorderConfig.RecAudioQuality = RecAudio.DefaultOptions.Quality.ToString();
                return RecAudio.DefaultOptions.Quality;
            }
        }

        /// <summary>
        /// Set to "MP3" by InitRecConfig during InitRecorder.
        /// </summary>
        public static string UsingAudioFormat { get; set; }

        public static string[] AudioInputs
        {
            get { return RecAudio.AudioInputs == null ? new string[0] : RecAudio.AudioInputs; }
        }

        public static string[] AudioQualities
        {
            get { return RecAudio.AudioQualitys == null ? new string[0] : RecAudio.AudioQualitys; }
        }

        public static string[] AudioFormats
        {
            get { return RecAudio.OutputFormats == null ? new string[0] : RecAudio.OutputFormats; }
        }

        public static RecAudio.DefaultOption DefaultAudioOptions
        {
            get { return RecAudio.DefaultOptions; }
        }
        #endregion

        /// <summary>
        /// Set only after Rec.Init succeeds and cleared only after Rec.Release succeeds.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Device chosen by user explicitly.
        /// It will be used if it still exist and not changed.
        /// </summary>
        private static RecAudio.AudioDevice customUsingSystemSoundDevice = null;
        private static RecAudio.AudioDevice customUsingMicrophoneDevice = null;

        public static bool DoRecord(Rec.Option recOptions)
        {
            return false;
        }

        /// <summary>
        /// Init RecordHelper
        /// </summary>
        public static void InitRecorder()
        {
            // Repeated calls after a successful init do nothing. If Rec.Init throws, the flag
            // stays false, so the next call tries again.
            if (initialized)
            {
                return;
            }

            try
            {
                // Initialize the recording instance.
                Rec.Init(true, true, true);
                initialized = true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to init Rec, {0}.", e.Message);
            }

            // These two run even when Rec.Init failed; in that case they work from whatever
            // defaults and device lists Rec exposes.
            InitRecConfig();
            InitAudioDeviceStatus();
        }

        /// <summary>
        /// Release RecorderHelper
        /// </summary>
        public static void UninitRecorder()
        {
            try
            {
                // If Release throws, the flag stays true, so a later InitRecorder call will not
                // reinitialize.
                Rec.Release();
                initialized = false;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to release Rec, {0}.", e.Message);
            }
        }

        /// <summary>
        /// Parses the first "&lt;digits&gt;x&lt;digits&gt;" in the text, so "Custom 1280x720 (HD)"
        /// gives 1280x720. Null or empty input, a missing match, an uppercase X, or numbers too
        /// large for int all return Size.Empty.
        /// </summary>
        public static Size GetPresetRegionSize(string sizeText)
        {
            if (string.IsNullOrEmpty(sizeText))
            {
                return Size.Empty;
            }

            Regex rx = new Regex(@"\d+x\d+", RegexOptions.Compiled);
            MatchCollection matches = rx.Matches(sizeText);
            if (matches.Count > 0)
            {
                string sizeMatch = matches[0].Value;
                string[] splits = sizeMatch.Split(new char[] { 'x' });
                int width, height;
                if (splits.Length > 1 && int.TryParse(splits[0], out width) && int.TryParse(splits[1], out height))
                {
                    return new Size(width, height);
                }
            }

            return Size.Empty;
        }

        /// <summary>
        /// Init RecorderConfig
        /// </summary>
        private static void InitRecConfig()
        {
            UsingAudioFormat = "MP3";

            // Only empty strings and zero values are replaced with engine defaults. Non-empty but
            // invalid audio names are corrected later by the UsingAudioInput and UsingAudioQuality
            // getters.
            if (RecorderConfig.RecAudioQuality == "")
            {
                RecorderConfig.RecAudioQuality = RecAudio.DefaultOptions.Quality.ToString();
            }

            if (RecorderConfig.RecAudioInput == "")
            {
                RecorderConfig.RecAudioInput = RecAudio.DefaultOptions.Input.ToString();
            }

            if (RecorderConfig.RecVideoCodec == "")
            {
                RecorderConfig.RecVideoCodec = RecVideo.DefaultOptions.VideoCodec;
            }
            if (RecorderConfig.RecVideoBitrate == 0)
            {
                RecorderConfig.RecVideoBitrate = RecVideo.DefaultOptions.Bitrate;
            }
            if (RecorderConfig.RecVideoFrameRate == 0)
            {
                RecorderConfig.RecVideoFrameRate = RecVideo.DefaultOptions.FrameRate;
            }
        }

        private static void InitAudioDeviceStatus()
        {
            // Resets both flags and then scans the devices, stopping early once one of each type
            // has been seen.
            HasRecordingDevice = HasPlaybackDevice = false;
            foreach (RecAudio.AudioDevice device in AudioDevices)
            {
                if (device != null)
                {
                    if (device.Type == enumAudioDeviceType.Playback)
                    {
                        HasPlaybackDevice = true;
                    }
                    else if (device.Type == enumAudioDeviceType.Recording)
                    {
                        HasRecordingDevice = true;
                    }
                }

                if (HasPlaybackDevice && HasRecordingDevice)
                {
                    break;
                }
            }
        }
    }
}
