using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;

namespace Zenvitor.Tests.Record
{
    /// <summary>
    /// The recorder records the X display of the test (xvfb-run) with ffmpeg. A record is
    /// started the way the record classes start it: its options are filled from RecorderConfig
    /// (UpdateSelfRecOptions) and copied into Rec.Options by AbstractRecord.StartRecording.
    /// </summary>
    [Collection("Recorder")]
    public class RecTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rectest_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> events = new List<string>();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private long stoppingMilliseconds = -1;
        private enumRecStopType stoppingType;
        private int lastPercent = -1;

        private readonly Rec.onStartEventHandler onStart;
        private readonly Rec.onPausedEventHandler onPaused;
        private readonly Rec.onResumeEventHandler onResume;
        private readonly Rec.onStoppingEventHandler onStopping;
        private readonly Rec.onStoppedEventHandler onStopped;
        private readonly Rec.onProcessingEventHandler onProcessing;
        private readonly Rec.onCompletedEventHandler onCompleted;
        private readonly Rec.onErrorEventHandler onError;

        public RecTests()
        {
            Directory.CreateDirectory(dir);
            onStart = id => Add("start");
            onPaused = (id, ms) => Add("paused");
            onResume = id => Add("resume");
            onStopping = (id, type, file, ms) => { stoppingMilliseconds = ms; stoppingType = type; Add("stopping"); };
            onStopped = (id, type, file) => Add("stopped");
            onProcessing = (id, file, percent) => lastPercent = percent;
            onCompleted = (id, type, file) => { Add("completed"); ended.Set(); };
            onError = (id, code, message) => { Add("error " + code + ": " + message); ended.Set(); };
            Rec.onStart += onStart;
            Rec.onPaused += onPaused;
            Rec.onResume += onResume;
            Rec.onStopping += onStopping;
            Rec.onStopped += onStopped;
            Rec.onProcessing += onProcessing;
            Rec.onCompleted += onCompleted;
            Rec.onError += onError;
        }

        public void Dispose()
        {
            Rec.onStart -= onStart;
            Rec.onPaused -= onPaused;
            Rec.onResume -= onResume;
            Rec.onStopping -= onStopping;
            Rec.onStopped -= onStopped;
            Rec.onProcessing -= onProcessing;
            Rec.onCompleted -= onCompleted;
            Rec.onError -= onError;
            Rec.Cancel();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RegionRecordingPausedAndResumedGivesFileOfRegionAndRecordedTime()
        {
            RecorderConfig.RecDeleteTempFile = false; RecorderConfig.OutputTempDir = "/tmp/rectest/tmp";
            var record = new RegionRecord(new Rectangle(40, 30, 320, 240), Path.Combine(dir, "region.mp4"));

            Assert.True(record.DoRecording(), string.Join("; ", events));
            Thread.Sleep(1000);
            Rec.Pause();
            Assert.Equal(enumRecStatus.Paused, Rec.Status);
            Thread.Sleep(700);
            Rec.Resume();
            Thread.Sleep(1000);
            Rec.Stop(false);

            Assert.True(ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "paused", "resume", "stopping", "stopped", "completed" }, Snapshot());
            Assert.Equal(enumRecStopType.ByHotkey, stoppingType);
            Assert.InRange(stoppingMilliseconds, 1800, 2600);
            Assert.Equal(100, lastPercent);
            Assert.Equal(Path.Combine(dir, "region.mp4"), record.RecOptions.OutputFile);
            Probe probe = Probe.Of(record.RecOptions.OutputFile);
            Assert.Equal(new Size(320, 240), probe.Size);
            Assert.InRange(probe.Duration, stoppingMilliseconds / 1000.0 - 0.5, stoppingMilliseconds / 1000.0 + 0.5);
        }

        [Fact]
        public void DurationLimitStopsTheRecordingItself()
        {
            var record = new RegionRecord(new Rectangle(0, 0, 160, 120), Path.Combine(dir, "limited.wmv"));
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            record.RecOptions.StopForDuration = 1500;
            record.RecOptions.WatermarkText = "Trial";

            Assert.True(record.DoRecording(), string.Join("; ", events));

            Assert.True(ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Snapshot());
            Assert.Equal(enumRecStopType.ForDuration, stoppingType);
            Assert.InRange(stoppingMilliseconds, 1500, 1800);
            Probe probe = Probe.Of(Path.Combine(dir, "limited.wmv"));
            Assert.Equal("wmv2", probe.Codec);
            Assert.InRange(probe.Duration, 1.0, 2.1);
        }

        [Fact]
        public void RegionOutsideTheDisplayEndsWithError()
        {
            var record = new RegionRecord(new Rectangle(20000, 20000, 64, 64), Path.Combine(dir, "outside.mp4"));

            Assert.False(record.DoRecording());

            string[] seen = Snapshot();
            Assert.Single(seen);
            Assert.StartsWith("error " + enumErrorCode.CaptureFailed, seen[0]);
            Assert.False(File.Exists(Path.Combine(dir, "outside.mp4")));
        }

        private void Add(string name)
        {
            lock (events)
            {
                events.Add(name);
            }
        }

        private string[] Snapshot()
        {
            lock (events)
            {
                return events.ToArray();
            }
        }

        /// <summary>
        /// A region recording as the record page starts one once the region is known, without
        /// its on-screen frame and countdown (those are the app's forms).
        /// </summary>
        private class RegionRecord : AbstractRecord
        {
            public RegionRecord(Rectangle region, string outputFile)
            {
                RecOptions.RecordRect = region;
                RecOptions.OutputFile = outputFile;
            }

            public override bool DoRecording()
            {
                if (!CheckStatusBeforeDoRecording())
                {
                    return false;
                }
                UpdateSelfRecOptions();
                RecOptions.RecordType = enumRecType.Region;
                return StartRecording();
            }
        }

        private class Probe
        {
            public Size Size;
            public double Duration;
            public string Codec;

            public static Probe Of(string file)
            {
                var info = new ProcessStartInfo("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height,codec_name -show_entries format=duration -of default=noprint_wrappers=1 \"" + file + "\"")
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
        }
    }
}
