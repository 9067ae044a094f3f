using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// One recording, made with ffmpeg: the screen of the X display (x11grab) and the audio
    /// sources (PulseAudio) are captured into parts in the temp folder, a new part after each
    /// pause and each move of the region; on stop the parts are joined into the output file in its
    /// format. The options are copied at construction, so later changes of Rec.Options do not
    /// touch a running recording.
    /// </summary>
    internal class RecSession
    {
        /// <summary>
        /// The line ffmpeg writes once its inputs are open and the capture runs.
        /// </summary>
        private const string CaptureRunningLine = "Press [q] to stop";

        private static readonly int[] AudioBitrates = { 64, 128, 192 };
        private static readonly int[] AudioSampleRates = { 22050, 44100, 48000 };

        private readonly enumRecType recordType;
        private readonly bool hasVideo;
        private readonly bool followMouse;
        private readonly bool drawMouse;
        private readonly float frameRate;
        private readonly int videoBitrate;
        private readonly string videoCodec;
        private readonly enumPriority priority;
        private readonly string watermarkText;
        private readonly List<string> audioSources = new List<string>();
        private readonly enumAudioInput audioInput;
        private readonly enumAudioQuality audioQuality;
        private readonly bool skipSilence;
        private readonly bool deleteTempFiles;
        private readonly string tempDir;
        private readonly List<string> parts = new List<string>();
        private readonly Dictionary<string, long> partLengths = new Dictionary<string, long>();
        private readonly Stopwatch recorded = new Stopwatch();
        private readonly Queue<string> captureLog = new Queue<string>();

        private Rectangle region;
        private Process capture;
        private bool captureStopping;
        private volatile int written;

        public RecSession(Rec.Option options, Screen screen)
        {
            Id = Guid.NewGuid().ToString("N");
            OutputFile = options.OutputFile;
            recordType = options.RecordType;
            StopType = options.StopType;
            StopForDuration = options.StopForDuration;
            PlaySoundTip = options.PlaySoundTip;
            frameRate = options.VideoFramerate > 0 ? options.VideoFramerate : RecVideo.DefaultOptions.FrameRate;
            videoBitrate = options.VideoBitrate > 0 ? options.VideoBitrate : RecVideo.DefaultOptions.Bitrate;
            videoCodec = options.VideoCodec;
            priority = options.Priority;
            drawMouse = options.MouseOptions == null || options.MouseOptions.Enable;
            watermarkText = options.WatermarkText;
            audioInput = options.AudioInput;
            audioQuality = options.AudioQuality;
            skipSilence = options.AudioEnableSkipSilence;
            deleteTempFiles = options.DeleteTempFiles;
            tempDir = Path.Combine(string.IsNullOrEmpty(options.TempDir) ? FileDirectoryProcessor.DefaultTempDirectory : options.TempDir, "rec_" + Id);

            region = options.RecordRect;
            switch (recordType)
            {
                case enumRecType.Region:
                    hasVideo = true;
                    break;
                case enumRecType.FullScreen:
                    hasVideo = true;
                    if (region.Width <= 0 || region.Height <= 0)
                    {
                        region = Screen.PrimaryScreen.Bounds;
                    }
                    break;
                case enumRecType.SelectedScreen:
                    hasVideo = true;
                    region = (screen ?? Screen.PrimaryScreen).Bounds;
                    break;
                case enumRecType.AroundMouse:
                    hasVideo = true;
                    followMouse = true;
                    // Starts centred on the pointer, inside its screen; ffmpeg keeps following it.
                    Point mouse = Control.MousePosition;
                    Rectangle bounds = Screen.FromPoint(mouse).Bounds;
                    int x = Math.Max(bounds.Left, Math.Min(mouse.X - region.Width / 2, bounds.Right - region.Width));
                    int y = Math.Max(bounds.Top, Math.Min(mouse.Y - region.Height / 2, bounds.Bottom - region.Height));
                    region = new Rectangle(x, y, region.Width, region.Height);
                    break;
                case enumRecType.Audio:
                    // One pixel is grabbed, not recorded: the clock the sound is taken by.
                    region = new Rectangle(0, 0, 1, 1);
                    break;
            }

            if (audioInput == enumAudioInput.System || audioInput == enumAudioInput.Both)
            {
                AddAudioSource(options.AudioSystemDevice);
            }
            if (audioInput == enumAudioInput.Microphone || audioInput == enumAudioInput.Both)
            {
                AddAudioSource(options.AudioMicrophoneDevice);
            }
        }

        public string Id { get; private set; }

        public string OutputFile { get; private set; }

        public enumRecStopType StopType { get; private set; }

        public long StopForDuration { get; private set; }

        public bool PlaySoundTip { get; private set; }

        /// <summary>
        /// Set once a stop or failure has begun; nothing else may change the session then.
        /// </summary>
        public bool Ending { get; set; }

        /// <summary>
        /// Milliseconds recorded, pauses left out.
        /// </summary>
        public long Elapsed
        {
            get { return recorded.ElapsedMilliseconds; }
        }

        /// <summary>
        /// False once ffmpeg has ended a part that was not asked to end.
        /// </summary>
        public bool CaptureAlive
        {
            get { return capture == null || captureStopping || !capture.HasExited; }
        }

        /// <summary>
        /// The last lines ffmpeg wrote while capturing, for the error message.
        /// </summary>
        public string CaptureLog
        {
            get
            {
                lock (captureLog)
                {
                    return string.Join(Environment.NewLine, captureLog.ToArray());
                }
            }
        }

        public static string FFmpegPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PATH") ?? "";
                return path.Split(Path.PathSeparator)
                    .Where(dir => dir.Length > 0)
                    .Select(dir => Path.Combine(dir, "ffmpeg"))
                    .FirstOrDefault(File.Exists);
            }
        }

        /// <summary>
        /// Checks what the recording needs and makes its temp folder.
        /// </summary>
        public enumErrorCode Prepare(out string message)
        {
            message = "";
            if (FFmpegPath == null)
            {
                message = "ffmpeg was not found on the PATH.";
                return enumErrorCode.RecorderNotFound;
            }
            if (string.IsNullOrEmpty(OutputFile))
            {
                message = "No output file.";
                return enumErrorCode.NoOutputFile;
            }
            switch (recordType)
            {
                case enumRecType.Audio:
                    if (audioSources.Count == 0)
                    {
                        message = string.Format("No audio device for the input {0}.", audioInput);
                        return enumErrorCode.NoAudioDevice;
                    }
                    break;
                case enumRecType.Webcam:
                    message = "No webcam can be recorded here.";
                    return enumErrorCode.NoWebcam;
                case enumRecType.RecWindow:
                    message = "Recording a window is not offered.";
                    return enumErrorCode.InvalidRecordType;
            }
            if (hasVideo)
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    message = "No X display (DISPLAY is not set).";
                    return enumErrorCode.NoDisplay;
                }
                if (region.Width <= 0 || region.Height <= 0)
                {
                    message = string.Format("Empty region {0}.", region);
                    return enumErrorCode.InvalidRegion;
                }
            }

            Directory.CreateDirectory(tempDir);
            if (!string.IsNullOrEmpty(watermarkText))
            {
                File.WriteAllText(WatermarkFile, watermarkText, new UTF8Encoding(false));
            }
            return enumErrorCode.NoError;
        }

        /// <summary>
        /// Starts ffmpeg on a new part and waits until it captures.
        /// </summary>
        public bool StartPart(out string message)
        {
            message = "";
            string part = Path.Combine(tempDir, string.Format("part{0:D3}.mkv", parts.Count));
            lock (captureLog)
            {
                captureLog.Clear();
            }

            // The progress lines on stdout tell StopPart how far the part is written.
            var args = new List<string> { "-hide_banner", "-nostats", "-y", "-progress", "pipe:1", "-stats_period", "0.1" };
            // The audio inputs open first (a PulseAudio source takes up to seconds): the screen grab,
            // opened last, begins with the capture. The sound is timed by the wall clock when it comes
            // (pulse's own times settle only after a second or so), as the grab is, and set on the
            // grab's clock (-isync).
            foreach (string source in audioSources)
            {
                args.AddRange(new[] { "-thread_queue_size", "512", "-analyzeduration", "0", "-probesize", "32", "-use_wallclock_as_timestamps", "1",
                    "-isync", audioSources.Count.ToString(CultureInfo.InvariantCulture), "-f", "pulse", "-i", source });
            }
            // No probing: the capture starts when ffmpeg says it does, not some frames before.
            args.AddRange(new[] { "-thread_queue_size", "512", "-analyzeduration", "0", "-probesize", "32", "-f", "x11grab", "-draw_mouse", drawMouse ? "1" : "0",
                "-framerate", frameRate.ToString(CultureInfo.InvariantCulture) });
            if (followMouse)
            {
                args.AddRange(new[] { "-follow_mouse", "centered" });
            }
            args.AddRange(new[] { "-video_size", string.Format("{0}x{1}", region.Width, region.Height),
                "-i", string.Format("{0}+{1},{2}", Environment.GetEnvironmentVariable("DISPLAY"), region.X, region.Y) });
            // Each sound is laid by its times from the grab's first frame on, so what a source
            // buffered while opening is left out. Then it goes on whole: its times jump, as sound
            // comes in bursts (a monitor is read up to 0.1 s apart, some sources send seconds at
            // once), so only a gap or overlap of over a second is filled or cut. In small frames,
            // which Process cuts the part by.
            string resample = "aresample=async=1:min_hard_comp=1:first_pts=0";
            if (audioSources.Count == 2)
            {
                args.AddRange(new[] { "-filter_complex", string.Format("[0:a]{0}[a0];[1:a]{0}[a1];[a0][a1]amix=inputs=2,asetnsamples=1024[a]", resample), "-map", "[a]" });
                if (hasVideo)
                {
                    args.AddRange(new[] { "-map", "2:v" });
                }
            }
            else if (audioSources.Count == 1)
            {
                args.AddRange(new[] { "-af", resample + ",asetnsamples=1024" });
            }
            if (hasVideo)
            {
                // Lossless and quick; any size, odd ones too. No frames held in the encoder, which
                // would hold back the sound too.
                args.AddRange(new[] { "-c:v", "libx264rgb", "-preset", "ultrafast", "-tune", "zerolatency", "-qp", "0" });
            }
            else
            {
                args.Add("-vn");
            }
            if (audioSources.Count > 0)
            {
                args.AddRange(new[] { "-c:a", "pcm_s16le" });
            }
            args.Add(part);

            var process = new Process { StartInfo = CreateStartInfo(args) };
            var running = new ManualResetEvent(false);
            bool capturing = false;
            captureStopping = false;
            written = 0;
            process.OutputDataReceived += (sender, e) =>
            {
                long microseconds;
                if (e.Data != null && e.Data.StartsWith("out_time_us=") && long.TryParse(e.Data.Substring("out_time_us=".Length), out microseconds))
                {
                    written = (int)(microseconds / 1000);
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            // ffmpeg's messages are read on a thread of their own, so the line that says the
            // capture runs is seen at once, however busy the thread pool is.
            var reader = new Thread(() =>
            {
                string line;
                while ((line = process.StandardError.ReadLine()) != null)
                {
                    lock (captureLog)
                    {
                        captureLog.Enqueue(line);
                        if (captureLog.Count > 20)
                        {
                            captureLog.Dequeue();
                        }
                    }
                    if (line.Contains(CaptureRunningLine))
                    {
                        capturing = true;
                        running.Set();
                    }
                }
                running.Set();
            });
            reader.IsBackground = true;
            reader.Start();

            bool answered = running.WaitOne(10000);
            if (!capturing || process.HasExited)
            {
                // An ffmpeg whose messages ended is ending by itself: killing it could meet it gone.
                if (!answered)
                {
                    process.Kill();
                }
                process.WaitForExit();
                message = "ffmpeg did not start capturing: " + CaptureLog;
                return false;
            }

            recorded.Start();
            capture = process;
            parts.Add(part);
            return true;
        }

        /// <summary>
        /// Ends the running part: "q" makes ffmpeg finish the file.
        /// </summary>
        public void StopPart()
        {
            recorded.Stop();
            Process process = capture;
            capture = null;
            if (process == null)
            {
                return;
            }
            captureStopping = true;
            long length = recorded.ElapsedMilliseconds - partLengths.Values.Sum();
            partLengths[parts[parts.Count - 1]] = length;
            try
            {
                if (!process.HasExited)
                {
                    // A sound source may deliver late, in blocks of up to seconds: ffmpeg goes on
                    // until the part holds its recorded time, where Process cuts it.
                    SpinWait.SpinUntil(() => written >= length || process.HasExited, 5000);
                    process.StandardInput.Write("q");
                    process.StandardInput.Flush();
                }
                if (!process.WaitForExit(10000))
                {
                    Log.W("ffmpeg did not end its part in 10 s; killed.");
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Log.E("Error in ending the recorded part.", ex);
            }
            process.Dispose();
        }

        /// <summary>
        /// Where the next part is taken from; the size stays.
        /// </summary>
        public void MoveRegion(Point location)
        {
            region.Location = location;
        }

        public bool CanMove
        {
            get { return hasVideo && !followMouse; }
        }

        /// <summary>
        /// Joins the parts into the output file in its format, reporting percent done.
        /// </summary>
        public bool Process(Action<int> progress, out string message)
        {
            message = "";
            List<string> recordedParts = parts.Where(part => File.Exists(part) && new FileInfo(part).Length > 0).ToList();
            if (recordedParts.Count == 0)
            {
                message = "Nothing was recorded. " + CaptureLog;
                return false;
            }

            string list = Path.Combine(tempDir, "parts.txt");
            File.WriteAllLines(list, recordedParts.Select(part => "file '" + part.Replace("'", "'\\''") + "'\noutpoint " +
                (partLengths[part] / 1000.0).ToString(CultureInfo.InvariantCulture)).ToArray());

            string format = Path.GetExtension(OutputFile).TrimStart('.').ToUpperInvariant();
            var args = new List<string> { "-hide_banner", "-nostats", "-y", "-f", "concat", "-safe", "0", "-i", list };
            if (hasVideo)
            {
                string codec = CodecProcessor.FormatHoldsCodec(format, videoCodec) ? videoCodec : CodecProcessor.GetPreferredCodec(format);
                string encoder = CodecProcessor.GetVideoEncoder(codec);
                // The encoders take even sizes only: an odd width or height gets one more pixel.
                string filters = "pad=ceil(iw/2)*2:ceil(ih/2)*2";
                if (!string.IsNullOrEmpty(watermarkText))
                {
                    filters += ",drawtext=textfile='" + WatermarkFile.Replace("'", "\\'") +
                        "':fontsize=max(12\\,h/24):fontcolor=white@0.8:shadowcolor=black@0.8:shadowx=1:shadowy=1:x=w-tw-10:y=h-th-10";
                }
                args.AddRange(new[] { "-vf", filters, "-c:v", encoder, "-b:v", videoBitrate + "k", "-pix_fmt", "yuv420p" });
                if (encoder == "libx264")
                {
                    args.AddRange(new[] { "-preset", priority == enumPriority.Performance ? "ultrafast" : priority == enumPriority.Quality ? "medium" : "veryfast" });
                }
            }
            else
            {
                args.Add("-vn");
                if (skipSilence)
                {
                    args.AddRange(new[] { "-af", "silenceremove=stop_periods=-1:stop_duration=1:stop_threshold=-50dB" });
                }
            }
            if (audioSources.Count > 0)
            {
                string encoder = CodecProcessor.GetAudioEncoder(format);
                int quality = (int)audioQuality;
                int sampleRate = AudioSampleRates[quality];
                if (format == "FLV" && sampleRate > 44100)
                {
                    sampleRate = 44100;
                }
                args.AddRange(new[] { "-c:a", encoder, "-ar", sampleRate.ToString(CultureInfo.InvariantCulture) });
                if (encoder != "pcm_s16le" && encoder != "flac")
                {
                    args.AddRange(new[] { "-b:a", AudioBitrates[quality] + "k" });
                }
            }
            args.AddRange(new[] { "-progress", "pipe:1", OutputFile });

            string directory = Path.GetDirectoryName(OutputFile);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            long total = Math.Max(1, Elapsed);
            var errors = new Queue<string>();
            int lastPercent = -1;
            using (var process = new Process { StartInfo = CreateStartInfo(args) })
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (errors)
                        {
                            errors.Enqueue(e.Data);
                            if (errors.Count > 20)
                            {
                                errors.Dequeue();
                            }
                        }
                    }
                };
                process.Start();
                process.BeginErrorReadLine();
                process.StandardInput.Close();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    long microseconds;
                    if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring("out_time_us=".Length), out microseconds))
                    {
                        // 100 is left for the end, when the file is complete.
                        int percent = (int)Math.Max(0, Math.Min(99, microseconds / 10 / total));
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            progress(percent);
                        }
                    }
                }
                process.WaitForExit();
                if (process.ExitCode != 0 || !File.Exists(OutputFile))
                {
                    lock (errors)
                    {
                        message = string.Format("ffmpeg failed ({0}) to write {1}: {2}", process.ExitCode, OutputFile, string.Join(Environment.NewLine, errors.ToArray()));
                    }
                    return false;
                }
            }
            progress(100);
            return true;
        }

        public void DeleteTemp()
        {
            if (!deleteTempFiles)
            {
                return;
            }
            try
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch (Exception ex)
            {
                Log.E("Failed to delete the recorder's temp folder " + tempDir, ex);
            }
        }

        private string WatermarkFile
        {
            get { return Path.Combine(tempDir, "watermark.txt"); }
        }

        private void AddAudioSource(RecAudio.AudioDevice device)
        {
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                audioSources.Add(device.Name);
            }
            else
            {
                Log.W(string.Format("No audio device for the input {0}; recorded without it.", audioInput));
            }
        }

        private static ProcessStartInfo CreateStartInfo(IEnumerable<string> args)
        {
            return new ProcessStartInfo(FFmpegPath, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
        }

        private static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
