/*
 * Integration tests of the recorder, which records the X display and reads its output back with
 * ffmpeg and ffprobe. RecorderTest is the base of each class here: its constructor subscribes to
 * Rec's static events, and its Dispose unsubscribes them, cancels any recording and deletes the
 * test's folder. While a test runs, it logs the event order in a locked list, keeps the stop time,
 * stop type and last progress percent, and sets Ended on completion or error. A test builds a
 * TestRecord, starts it with DoRecording, waits on Ended and then checks Events and the output
 * file through Probe or Detected. Sound tests share a PulseServer fixture, which points
 * PULSE_SERVER at a private pulseaudio daemon and then calls Rec.Init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.Record
{
    /// <summary>
    /// The recorder records the X display of the test (xvfb-run) with ffmpeg. A record is
    /// started the way the record classes start it: its options are filled from RecorderConfig
    /// (UpdateSelfRecOptions) and copied into Rec.Options by AbstractRecord.StartRecording.
    /// </summary>
    [Collection("Recorder")]
    public class RecTests : RecorderTest
    {
        [Fact]
        public void RegionRecordingPausedAndResumedGivesFileOfRegionAndRecordedTime()
        {
            var record = new TestRecord(enumRecType.Region, new Rectangle(40, 30, 320, 240), Path.Combine(Dir, "region.mp4"));

            // Wall time takes in the one-second pause; the upper bound below subtracts it, e.g. a
            // wall time of 3100 ms allows at most 2100 ms of recorded time.
            Stopwatch wall = Stopwatch.StartNew();
            Assert.True(record.DoRecording(), string.Join("; ", Events));
            Thread.Sleep(1000);
            Rec.Pause();
            Assert.Equal(enumRecStatus.Paused, Rec.Status);
            Thread.Sleep(1000);
            Rec.Resume();
            Thread.Sleep(1000);
            // Stop(false) is reported to onStopping as ByHotkey, as the assertion below expects.
            Rec.Stop(false);
            wall.Stop();

            Assert.True(Ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "paused", "resume", "stopping", "stopped", "completed" }, Events);
            Assert.Equal(enumRecStopType.ByHotkey, StoppingType);
            // The recorded time leaves the pause out.
            Assert.InRange(StoppingMilliseconds, 2000, wall.ElapsedMilliseconds - 1000);
            // The last percent reported through onProcessing; it stays -1 if onProcessing never
            // fired.
            Assert.Equal(100, LastPercent);
            Probe probe = Probe.Of(record.RecOptions.OutputFile);
            Assert.Equal(new Size(320, 240), probe.Size);
            // The file may be 0.3 s shorter or 0.5 s longer than the recorded time; e.g. 2050 ms
            // allows 1.75 to 2.55 s.
            Assert.InRange(probe.Duration, StoppingMilliseconds / 1000.0 - 0.3, StoppingMilliseconds / 1000.0 + 0.5);
        }

        [Fact]
        public void MovedRegionIsRecordedFromItsNewPlace()
        {
            // The region (1010,110,160,120) lies inside the blue window, which spans x 1000..1200
            // and y 100..250. Moved to (1010,410), it lies inside the red one (y 400..550).
            using (var blue = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, BackColor = Color.Blue, Bounds = new Rectangle(1000, 100, 200, 150) })
            using (var red = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, BackColor = Color.Red, Bounds = new Rectangle(1000, 400, 200, 150) })
            {
                blue.Show();
                red.Show();
                // Pump rather than Thread.Sleep, so this thread, which owns both forms, keeps
                // painting them while they are recorded.
                Pump(300);
                var record = new TestRecord(enumRecType.Region, new Rectangle(1010, 110, 160, 120), Path.Combine(Dir, "moved.mp4"));

                Assert.True(record.DoRecording(), string.Join("; ", Events));
                Pump(1000);
                Rec.MoveRegionLocation(1010, 410);
                Pump(1500);
                Rec.Stop(false);

                Assert.True(Ended.WaitOne(60000), "no onCompleted");
                Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Events);
                Assert.Equal(new Size(160, 120), Probe.Of(Path.Combine(Dir, "moved.mp4")).Size);
                Color first = Probe.ColorOf(Path.Combine(Dir, "moved.mp4"), false);
                Color last = Probe.ColorOf(Path.Combine(Dir, "moved.mp4"), true);
                // The first frame is taken from the file's start and the last 0.3 s before its
                // end; each is averaged to one pixel.
                Assert.True(first.B > 200 && first.R < 60, "first frame " + first);
                Assert.True(last.R > 200 && last.B < 60, "last frame " + last);
            }
        }

        [Fact]
        public void DurationLimitStopsTheRecordingItself()
        {
            // A .wmv output file is expected to give the wmv2 codec, as asserted below.
            var record = new TestRecord(enumRecType.Region, new Rectangle(1000, 800, 160, 120), Path.Combine(Dir, "limited.wmv"));
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            // In milliseconds; the stop must then be reported between 1500 and 2000 ms with the
            // type ForDuration.
            record.RecOptions.StopForDuration = 1500;
            record.RecOptions.WatermarkText = "Trial";

            Assert.True(record.DoRecording(), string.Join("; ", Events));

            Assert.True(Ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Events);
            Assert.Equal(enumRecStopType.ForDuration, StoppingType);
            Assert.InRange(StoppingMilliseconds, 1500, 2000);
            Probe probe = Probe.Of(Path.Combine(Dir, "limited.wmv"));
            Assert.Equal("wmv2", probe.Codec);
            Assert.InRange(probe.Duration, 0.7, 2.0);
            // The bare (black) screen gets the watermark text in its lower right corner.
            Color corner = Probe.ColorOf(Path.Combine(Dir, "limited.wmv"), true, "crop=60:24:100:96");
            Color elsewhere = Probe.ColorOf(Path.Combine(Dir, "limited.wmv"), true, "crop=60:24:0:0");
            Assert.True(elsewhere.R < 3 && corner.R > elsewhere.R + 4, string.Format("no watermark: {0} at the corner, {1} elsewhere", corner, elsewhere));
        }

        [Fact]
        public void RegionOutsideTheDisplayEndsWithError()
        {
            // This region lies far beyond the test display, so the start fails and no output file
            // is written.
            var record = new TestRecord(enumRecType.Region, new Rectangle(20000, 20000, 64, 64), Path.Combine(Dir, "outside.mp4"));

            Assert.False(record.DoRecording());

            // The error may arrive from the engine's thread just after the start returns.
            SpinWait.SpinUntil(() => Events.Length > 0, TimeSpan.FromSeconds(5));
            string[] seen = Events;
            Assert.Single(seen);
            Assert.StartsWith("error " + enumErrorCode.CaptureFailed, seen[0]);
            Assert.False(File.Exists(Path.Combine(Dir, "outside.mp4")));
        }
    }

    /// <summary>
    /// Sound comes from a PulseAudio server of the test's own: a 440 Hz sine source is the
    /// microphone, the monitor of a silent output the system sound. (The test server's sources
    /// do not keep real time, so the length of the sound is not checked.)
    /// </summary>
    [Collection("Recorder")]
    public class RecAudioTests : RecorderTest, IClassFixture<RecAudioTests.PulseServer>
    {
        /// <summary>
        /// Taking the fixture makes xunit create one PulseServer before the first test of the class
        /// and dispose it after the last.
        /// </summary>
        public RecAudioTests(PulseServer server)
        {
        }

        [Fact]
        public void AudioOnlyRecordingOfTheMicrophoneGivesMp3()
        {
            // DoRecording's UpdateSelfRecOptions reads RecorderConfig, so the input must be set
            // before the start; Dispose resets it to None.
            RecorderConfig.RecAudioInput = enumAudioInput.Microphone.ToString();
            var record = new TestRecord(enumRecType.Audio, Rectangle.Empty, Path.Combine(Dir, "voice.mp3"));
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            record.RecOptions.StopForDuration = 1500;

            Assert.True(record.DoRecording(), string.Join("; ", Events));

            Assert.True(Ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Events);
            Probe probe = Probe.Of(Path.Combine(Dir, "voice.mp3"), "a");
            Assert.Equal("mp3", probe.Codec);
            // volumedetect's mean volume in dB; the 440 Hz sine source scores far above -40, a
            // silent file far below.
            Assert.True(Detected(Path.Combine(Dir, "voice.mp3"), "-vn -af volumedetect", "mean_volume:")[0] > -40, "silent");
        }

        [Fact]
        public void AudioToolbarClosed_LeavesNoHandlerOnTheLanguageEvent()
        {
            // The event's private backing field; its delegate holds one entry per subscribed
            // handler and is null when none are left, which counts as 0.
            FieldInfo languageChanged = typeof(Lang).GetField("CurrentLanguageChanged", BindingFlags.NonPublic | BindingFlags.Static);
            Func<int> handlers = () => ((Delegate)languageChanged.GetValue(null))?.GetInvocationList().Length ?? 0;
            int before = handlers();

            using (var toolbar = new FormRecordToolbarAudio())
            {
                toolbar.Show();
                // The toolbar gets a short message loop to load and show before it is closed.
                Pump(100);
                toolbar.Close();
            }

            Assert.Equal(before, handlers());
        }

        [Fact]
        public void ScreenWithBothAudioInputsHasTheMixedSound()
        {
            RecorderConfig.RecAudioInput = enumAudioInput.Both.ToString();
            var record = new TestRecord(enumRecType.Region, new Rectangle(0, 0, 200, 100), Path.Combine(Dir, "both.mkv"));
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            record.RecOptions.StopForDuration = 1500;

            Assert.True(record.DoRecording(), string.Join("; ", Events));

            Assert.True(Ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Events);
            Assert.Equal(new Size(200, 100), Probe.Of(Path.Combine(Dir, "both.mkv")).Size);
            // With both inputs, the region's picture and the mixed sound are stored as an AAC
            // stream in the Matroska file.
            Assert.Equal("aac", Probe.Of(Path.Combine(Dir, "both.mkv"), "a").Codec);
            Assert.True(Detected(Path.Combine(Dir, "both.mkv"), "-vn -af volumedetect", "mean_volume:")[0] > -40, "silent");
        }

        [Fact]
        public void ScreenWithSoundBeginsWhenTheRecordedTimeDoes()
        {
            RecorderConfig.RecAudioInput = enumAudioInput.System.ToString();
            var record = new TestRecord(enumRecType.Region, new Rectangle(0, 0, 200, 100), Path.Combine(Dir, "voiced.mp4"));
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            record.RecOptions.StopForDuration = 4000;
            string tone = Path.Combine(Dir, "tone.wav");
            // The tone lasts 5 s, longer than the 4 s recording, so it is still playing when the
            // recording stops.
            Process.Start(new ProcessStartInfo("ffmpeg", "-v error -nostdin -f lavfi -i sine=frequency=1000:duration=5 \"" + tone + "\"") { UseShellExecute = false }).WaitForExit();
            var halfway = new ManualResetEvent(false);
            // Set once onRecording reports at least 500 ms of recorded time, so the picture and
            // the tone change well after the start.
            Rec.onRecordingEventHandler recording = (id, millisecond) => { if (millisecond >= 500) halfway.Set(); };
            Rec.onRecording += recording;

            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, BackColor = Color.Black, Bounds = new Rectangle(0, 0, 200, 100) })
            {
                form.Show();
                form.Refresh();
                Assert.True(record.DoRecording(), string.Join("; ", Events));
                Assert.True(halfway.WaitOne(5000), "not recording");
                // The recorded picture turns white as a steady tone begins to play into the output
                // whose sound is recorded; it lasts past the recording's end.
                form.BackColor = Color.White;
                form.Refresh();
                // Played into the null sink named silence, whose monitor is the recorded system
                // sound; the process is not waited for.
                Process.Start(new ProcessStartInfo("paplay", "-d silence \"" + tone + "\"") { UseShellExecute = false });
                Assert.True(Ended.WaitOne(60000), "no onCompleted");
            }
            // Rec's events are static, so the handler is removed to keep it from firing in later
            // tests.
            Rec.onRecording -= recording;
            // The sound source takes a while to open; the screen is not grabbed meanwhile.
            Assert.InRange(Probe.Of(Path.Combine(Dir, "voiced.mp4")).Duration, StoppingMilliseconds / 1000.0 - 0.3, StoppingMilliseconds / 1000.0 + 0.5);
            // Sound and picture together: the tone starts with the white picture, give or take a
            // frame and its own delay; after that it has no gap, however its sound came in.
            double white = Detected(Path.Combine(Dir, "voiced.mp4"), "-an -vf blackdetect=d=0.1", "black_end:")[0];
            // Each silence_end marks where sound begins after a stretch quieter than -40 dB
            // lasting at least 0.03 s. E.g. white at 1.20 s with sound at 1.27 s gives 0.07,
            // inside the range.
            double[] sound = Detected(Path.Combine(Dir, "voiced.mp4"), "-vn -af silencedetect=n=-40dB:d=0.03", "silence_end:");
            Assert.InRange(sound[0] - white, -0.1, 0.15);
            Assert.Single(sound);
        }

        public override void Dispose()
        {
            // Later tests of the collection would otherwise record sound from whatever this test
            // chose.
            RecorderConfig.RecAudioInput = enumAudioInput.None.ToString();
            base.Dispose();
        }

        /// <summary>
        /// The values that a filter of ffmpeg (the options) reports after the key, in order.
        /// </summary>
        private static double[] Detected(string file, string options, string key)
        {
            // Output goes to the null muxer and is discarded; the filters write their reports to
            // stderr, and -nostats keeps the progress lines out of it.
            var info = new ProcessStartInfo("ffmpeg", "-hide_banner -nostats -i \"" + file + "\" " + options + " -f null -")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Fails with the whole log when the filter reported nothing under the key.
                Assert.True(output.Contains(key), output);
                // Each piece after a key begins with its value: " -20.3 dB ..." is trimmed and cut
                // at the first space to "-20.3". The invariant culture parses the dot whatever the
                // test machine's locale.
                return output.Split(new[] { key }, StringSplitOptions.None).Skip(1)
                    .Select(rest => double.Parse(rest.Trim().Split(' ')[0], CultureInfo.InvariantCulture)).ToArray();
            }
        }

        public class PulseServer : IDisposable
        {
            /// <summary>
            /// A folder per fixture, which holds the daemon's socket and runtime files and is
            /// deleted once the daemon has exited.
            /// </summary>
            private readonly string dir = Path.Combine(Path.GetTempPath(), "recpulse_" + Guid.NewGuid().ToString("N"));
            private readonly Process daemon;

            public PulseServer()
            {
                Directory.CreateDirectory(dir);
                string socket = Path.Combine(dir, "native");
                // The daemon runs as a child in the foreground and never exits when idle; -n skips
                // the default configuration, so only the three modules named here are loaded.
                var info = new ProcessStartInfo("pulseaudio", string.Format(
                    "--daemonize=no --exit-idle-time=-1 -n --use-pid-file=no " +
                    "\"--load=module-native-protocol-unix socket={0}\" " +
                    "\"--load=module-null-sink sink_name=silence\" \"--load=module-sine-source frequency=440\"", socket))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                };
                // Runtime and home folders inside the private folder keep the daemon's state files
                // there.
                info.EnvironmentVariables["XDG_RUNTIME_DIR"] = dir;
                info.EnvironmentVariables["HOME"] = dir;
                daemon = Process.Start(info);
                // stderr is redirected and drained asynchronously, so a full pipe cannot block the
                // daemon.
                daemon.ErrorDataReceived += (sender, e) => { };
                daemon.BeginErrorReadLine();
                Stopwatch watch = Stopwatch.StartNew();
                // Waits at most 10 s for the socket to appear, then carries on whether or not it
                // did.
                while (!File.Exists(socket) && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(50);
                }
                // Set in this process, so the recorder's sound clients started from here connect
                // to this server.
                Environment.SetEnvironmentVariable("PULSE_SERVER", "unix:" + socket);
                // Rec.Init runs after PULSE_SERVER names this server; Dispose runs it again once
                // the variable is cleared.
                Rec.Init(false, true, false);
            }

            public void Dispose()
            {
                // Kill throws on a process that has already exited, hence the check.
                if (!daemon.HasExited)
                {
                    daemon.Kill();
                }
                daemon.WaitForExit();
                Environment.SetEnvironmentVariable("PULSE_SERVER", null);
                Rec.Init(false, true, false);
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// Follows the recorder's events and keeps the test's files in a folder of its own.
    /// </summary>
    public abstract class RecorderTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "rectest_" + Guid.NewGuid().ToString("N"));
        protected readonly ManualResetEvent Ended = new ManualResetEvent(false);
        /// <summary>
        /// Stays -1 until onStopping reports a stop; LastPercent likewise until onProcessing fires.
        /// </summary>
        protected long StoppingMilliseconds = -1;
        protected enumRecStopType StoppingType;
        protected int LastPercent = -1;
        private readonly List<string> events = new List<string>();

        /// <summary>
        /// Each handler is kept in a field so Dispose removes the same delegate instance it added;
        /// removing a fresh lambda would leave the old one subscribed.
        /// </summary>
        private readonly Rec.onStartEventHandler onStart;
        private readonly Rec.onPausedEventHandler onPaused;
        private readonly Rec.onResumeEventHandler onResume;
        private readonly Rec.onStoppingEventHandler onStopping;
        private readonly Rec.onStoppedEventHandler onStopped;
        private readonly Rec.onProcessingEventHandler onProcessing;
        private readonly Rec.onCompletedEventHandler onCompleted;
        private readonly Rec.onErrorEventHandler onError;

        protected RecorderTest()
        {
            Directory.CreateDirectory(Dir);
            onStart = id => Add("start");
            onPaused = (id, ms) => Add("paused");
            onResume = id => Add("resume");
            onStopping = (id, type, file, ms) => { StoppingMilliseconds = ms; StoppingType = type; Add("stopping"); };
            onStopped = (id, type, file) => Add("stopped");
            // Progress only updates LastPercent and is never added to Events, which is why no
            // expected event list contains it.
            onProcessing = (id, file, percent) => LastPercent = percent;
            onCompleted = (id, type, file) => { Add("completed"); Ended.Set(); };
            // Ended is set on error as well, so a failed recording ends the wait at once instead
            // of at its timeout.
            onError = (id, code, message) => { Add("error " + code + ": " + message); Ended.Set(); };
            Rec.onStart += onStart;
            Rec.onPaused += onPaused;
            Rec.onResume += onResume;
            Rec.onStopping += onStopping;
            Rec.onStopped += onStopped;
            Rec.onProcessing += onProcessing;
            Rec.onCompleted += onCompleted;
            Rec.onError += onError;
        }

        /// <summary>
        /// Handlers may run on the engine's thread, so a copy is taken under the same lock Add
        /// uses.
        /// </summary>
        protected string[] Events
        {
            get
            {
                lock (events)
                {
                    return events.ToArray();
                }
            }
        }

        public virtual void Dispose()
        {
            // Handlers are removed before Rec.Cancel, so nothing Cancel raises reaches this test's
            // list or Ended.
            Rec.onStart -= onStart;
            Rec.onPaused -= onPaused;
            Rec.onResume -= onResume;
            Rec.onStopping -= onStopping;
            Rec.onStopped -= onStopped;
            Rec.onProcessing -= onProcessing;
            Rec.onCompleted -= onCompleted;
            Rec.onError -= onError;
            Rec.Cancel();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Waits while the test's windows are painted.
        /// </summary>
        protected static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Add(string name)
        {
            lock (events)
            {
                events.Add(name);
            }
        }

        /// <summary>
        /// A recording as the record page starts one once its region is known, without the
        /// app's forms (frame, countdown, toolbars).
        /// </summary>
        protected class TestRecord : AbstractRecord
        {
            private readonly enumRecType recordType;

            public TestRecord(enumRecType recordType, Rectangle region, string outputFile)
            {
                this.recordType = recordType;
                RecOptions.RecordRect = region;
                RecOptions.OutputFile = outputFile;
            }

            /// <summary>
            /// Returns false without starting when CheckStatusBeforeDoRecording refuses, as when a
            /// recording is already running.
            /// </summary>
            public override bool DoRecording()
            {
                if (!CheckStatusBeforeDoRecording())
                {
                    return false;
                }
                UpdateSelfRecOptions();
                // Assigned after UpdateSelfRecOptions, so the constructor's type is the one
                // StartRecording uses.
                RecOptions.RecordType = recordType;
                return StartRecording();
            }
        }

        protected class Probe
        {
            public Size Size;
            public double Duration;
            public string Codec;

            /// <summary>
            /// The first stream of the kind ("v" video, "a" audio) and the file's duration.
            /// </summary>
            public static Probe Of(string file, string stream = "v")
            {
                // default=noprint_wrappers=1 prints plain key=value lines. Only the first stream
                // of the chosen kind ("v:0" or "a:0") and the container duration are shown.
                var info = new ProcessStartInfo("ffprobe", "-v error -select_streams " + stream + ":0 -show_entries stream=width,height,codec_name -show_entries format=duration -of default=noprint_wrappers=1 \"" + file + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                var probe = new Probe();
                int width = 0, height = 0;
                using (Process process = Process.Start(info))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        string[] pair = line.Split('=');
                        // Keys not listed are ignored; for an audio stream width and height never
                        // appear, so Size stays 0x0.
                        switch (pair[0])
                        {
                            case "width":
                                width = int.Parse(pair[1]);
                                break;
                            case "height":
                                height = int.Parse(pair[1]);
                                break;
                            case "codec_name":
                                probe.Codec = pair[1];
                                break;
                            case "duration":
                                probe.Duration = double.Parse(pair[1], CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                    process.WaitForExit();
                }
                probe.Size = new Size(width, height);
                return probe;
            }

            /// <summary>
            /// Average colour of the first or the last frame, or of a part of it (a crop filter).
            /// </summary>
            public static Color ColorOf(string file, bool lastFrame, string crop = "null")
            {
                // -sseof -0.3 starts 0.3 s before the end; crop is "null" (no cropping) by
                // default. The area scale to 1x1 averages the picture, and one rgb24 frame of
                // three bytes is written to stdout.
                var info = new ProcessStartInfo("ffmpeg", (lastFrame ? "-sseof -0.3 " : "") + "-v error -i \"" + file + "\" -vf " + crop + ",scale=1:1:flags=area -frames:v 1 -f rawvideo -pix_fmt rgb24 -")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                using (Process process = Process.Start(info))
                {
                    var rgb = new byte[3];
                    int read = process.StandardOutput.BaseStream.Read(rgb, 0, 3);
                    process.WaitForExit();
                    // Fewer than three bytes means ffmpeg wrote no frame, e.g. when the crop did
                    // not fit the picture.
                    Assert.Equal(3, read);
                    return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
                }
            }
        }
    }
}
