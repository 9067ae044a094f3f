/*
 * Records from the real record page and checks the result end to end. The constructor creates a
 * temporary folder, prepares the settings and recorder config, and runs a FormMain on its own STA
 * thread with Application.Run. Once that window is shown, the constructor adds handlers to the
 * recorder's static events. Each handler appends a name to a locked list, and some also set the
 * wait handles that the tests block on. Tests act on the window through OnUi and feed it mouse and
 * key input through its protected handlers. They then check the order of events, the stopping
 * details and the output file, measured with ffprobe. Dispose removes the handlers, closes the
 * window, reloads the recorder config and deletes the folder.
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
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The main window builds its pages for itself and for whatever static state they join (the
    /// recorder's events, the download callbacks), so it is tested with no other test running.
    /// </summary>
    [CollectionDefinition("MainWindow", DisableParallelization = true)]
    public class MainWindowCollection
    {
    }

    /// <summary>
    /// The record page of the main window, as the program builds and shows it, records the X
    /// display of the test (xvfb-run). The trial reminder that every recording start shows is
    /// closed as soon as it lets itself be closed.
    /// </summary>
    [Collection("MainWindow")]
    public sealed class RecordPageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test records into its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zenvitor-record-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The handlers add to this list while the test thread reads it, so both go through the
        /// lock in Add and Snapshot.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        private readonly ManualResetEvent _started = new ManualResetEvent(false);
        private readonly ManualResetEvent _paused = new ManualResetEvent(false);
        /// <summary>
        /// Set by either onCompleted or onError, so a failed recording also ends the wait.
        /// </summary>
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);
        private readonly Thread _ui;
        private FormMain _form;
        private string _stoppingFile;
        /// <summary>
        /// Stays -1 until onStopping reports the recorded length.
        /// </summary>
        private long _stoppingMilliseconds = -1;
        private enumRecStopType _stoppingType;

        /// <summary>
        /// The handlers are kept in fields because Dispose must remove the very same delegate
        /// instances; a new lambda with the same body would not match.
        /// </summary>
        private readonly Rec.onStartEventHandler _onStart;
        private readonly Rec.onPausedEventHandler _onPaused;
        private readonly Rec.onResumeEventHandler _onResume;
        private readonly Rec.onStoppingEventHandler _onStopping;
        private readonly Rec.onStoppedEventHandler _onStopped;
        private readonly Rec.onCompletedEventHandler _onCompleted;
        private readonly Rec.onErrorEventHandler _onError;

        public RecordPageTests()
        {
            Directory.CreateDirectory(_dir);
            if (Program.AppSettings == null)
            {
                Program.AppSettings = new Settings();
            }
            Program.AppSettings.ConfirmOnClose = false;
            Program.AppSettings.CloseToTray = false;
            // Global hotkeys are a Windows service (kernel32 atoms) that a test host does not map.
            Program.AppSettings.Hotkeys.Enabled = false;
            // Initialized before the RecorderConfig values below are set.
            RecordProcessor.Initialize(Global.AppID);
            RecorderConfig.OutputAutoSaveDir = _dir;
            RecorderConfig.RecShowCountdown = true;
            // The page restores the last recording mode at load: a region inside the screen.
            RecorderConfig.RecLastRecordType = (int)enumRecType.Region;
            // The last two numbers match the 320×240 size the first test expects from the probed
            // file.
            RecorderConfig.RecLastRecordRegion = "40,30,320,240";

            _onStart = id => { Add("start"); _started.Set(); };
            _onPaused = (id, ms) => { Add("paused"); _paused.Set(); };
            _onResume = id => Add("resume");
            _onStopping = (id, type, file, ms) =>
            {
                _stoppingFile = file;
                _stoppingMilliseconds = ms;
                _stoppingType = type;
                Add("stopping");
            };
            _onStopped = (id, type, file) => Add("stopped");
            _onCompleted = (id, type, file) => { Add("completed"); _ended.Set(); };
            // The error text goes into the event list, so a failed order assertion shows the
            // error.
            _onError = (id, code, message) => { Add("error " + code + ": " + message); _ended.Set(); };

            var shown = new ManualResetEvent(false);
            _ui = new Thread(() =>
            {
                // The window is created on this thread, so its handle and message loop belong to
                // it and OnUi marshals here.
                _form = Program.MainForm = new FormMain();
                // After the page's own handlers, which it attaches at Load.
                _form.Shown += (sender, args) =>
                {
                    // Subscribing only after Shown keeps these handlers behind the page's own.
                    Rec.onStart += _onStart;
                    Rec.onPaused += _onPaused;
                    Rec.onResume += _onResume;
                    Rec.onStopping += _onStopping;
                    Rec.onStopped += _onStopped;
                    Rec.onCompleted += _onCompleted;
                    Rec.onError += _onError;
                    shown.Set();
                };
                using (var timer = new System.Windows.Forms.Timer { Interval = 250 })
                {
                    // Every 250 ms, all open reminders are closed, for as long as the window runs.
                    timer.Tick += (sender, args) => Application.OpenForms.OfType<FormRegisterReminder>().ToList().ForEach(reminder => reminder.Close());
                    timer.Start();
                    // Application.Run blocks until the window closes, after which the timer is
                    // disposed.
                    Application.Run(_form);
                }
            });
            // WinForms needs a single-threaded apartment for its windows.
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            // If the window never shows within 60 s, the constructor fails and no test runs.
            Assert.True(shown.WaitOne(60000), "the main window did not show");
        }

        public void Dispose()
        {
            Rec.onStart -= _onStart;
            Rec.onPaused -= _onPaused;
            Rec.onResume -= _onResume;
            Rec.onStopping -= _onStopping;
            Rec.onStopped -= _onStopped;
            Rec.onCompleted -= _onCompleted;
            Rec.onError -= _onError;
            // The window is closed on its own thread; Application.Run then returns and the thread
            // ends.
            OnUi(() => _form.Close());
            // Waits at most 30 s for the thread to end.
            _ui.Join(30000);
            Program.MainForm = null;
            // The recorder settings go back to the saved ones.
            RecorderConfig.LoadConfig();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void RegionRepeatedByTheRecordButton_PausedAndResumed_IsListedWithItsSizeAndDuration_AndRenamedThere()
        {
            // Single throws unless exactly one UCDropDownButton is in split mode.
            var recordButton = FindAll(_form).OfType<UCDropDownButton>().Single(button => button.SplitMode);

            // The button repeats the restored region recording: after the trial reminder and the
            // countdown the recording starts.
            OnUi(() => Click(recordButton));
            // On a timeout the message lists the events seen so far.
            Assert.True(_started.WaitOne(30000), string.Join("; ", Snapshot()));
            Thread.Sleep(1000);
            // The first PauseOrResume pauses; the second, after 700 ms, resumes.
            OnUi(RecordProcessor.PauseOrResume);
            Assert.True(_paused.WaitOne(10000), string.Join("; ", Snapshot()));
            Thread.Sleep(700);
            OnUi(RecordProcessor.PauseOrResume);
            // About 2 s of recording in all, not counting the pause.
            Thread.Sleep(1000);
            // Clicked again while recording, the button stops.
            OnUi(() => Click(recordButton));

            Assert.True(_ended.WaitOne(60000), "no onCompleted");
            Assert.Equal(new[] { "start", "paused", "resume", "stopping", "stopped", "completed" }, Snapshot());
            // A stop from this button is reported as ByHotkey.
            Assert.Equal(enumRecStopType.ByHotkey, _stoppingType);
            Assert.Equal(_dir, Path.GetDirectoryName(_stoppingFile));
            Probe probe = Probe.Of(_stoppingFile);
            Assert.Equal(new Size(320, 240), probe.Size);
            // The file's length must be within half a second of the reported one: for 2000 ms,
            // between 1.5 and 2.5 s.
            Assert.InRange(probe.Duration, _stoppingMilliseconds / 1000.0 - 0.5, _stoppingMilliseconds / 1000.0 + 0.5);

            // The page listed the file while it was processed and completed its entry.
            string size = null, duration = null;
            bool canOperate = false, buttonEnabled = false, visible = false;
            OnUi(() =>
            {
                // The entry is found by its full path; Single throws unless exactly one matches.
                var entry = _form.RecordFiles.Single(file => file.Data.FullPath == _stoppingFile);
                canOperate = entry.Data.CanOperate;
                size = entry.Size;
                duration = entry.Duration;
                buttonEnabled = recordButton.Enabled;
                visible = _form.Visible;
            });
            Assert.True(canOperate);
            // The size text is a number followed by KB or MB.
            Assert.Matches(@"^[0-9.]+ (KB|MB)$", size);
            // The listed duration is the probed one cut to whole seconds: 2.04 s must read as
            // 00:00:02.
            Assert.Equal(TimeSpan.FromSeconds(Math.Floor(probe.Duration)), TimeSpan.Parse(duration, CultureInfo.InvariantCulture));
            Assert.True(buttonEnabled);
            Assert.True(visible);

            // F2 on the entry edits its title; the typed title renames the file.
            string renamed = Path.Combine(_dir, "my recording" + Path.GetExtension(_stoppingFile));
            string listed = null;
            OnUi(() =>
            {
                // The grid is identified as the one bound to RecordFiles.
                var grid = FindAll(_form).OfType<WImageDataGridView>().Single(view => view.DataSource == _form.RecordFiles);
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                // F2 on the selected first row opens its title cell for editing.
                Invoke(grid, "OnKeyDown", new KeyEventArgs(Keys.F2));
                grid.EditingControl.Text = "my recording";
                // EndEdit commits the typed text, and the test expects that to rename the file.
                grid.EndEdit();
                listed = _form.RecordFiles[0].FileName;
            });
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(_stoppingFile));
            // The file keeps its extension, and the list shows the new name.
            Assert.Equal(Path.GetFileName(renamed), listed);
            Assert.False(RecordProcessor.IsRecording);
        }

        [Fact]
        public void TrialRecording_WithAShorterDurationOfItsOwn_StopsAtIt()
        {
            // Without the countdown, the recording starts at once, which keeps the measured time
            // tight.
            RecorderConfig.RecShowCountdown = false;
            IRecord record = RecordFactory.CreateRecord(enumRecType.Region);
            record.RecOptions.RecordRect = new Rectangle(0, 0, 160, 120);
            record.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName();
            record.RecOptions.StopType = enumRecStopType.ForDuration;
            // StopForDuration is in milliseconds, so the recording stops itself after 1.5 s.
            record.RecOptions.StopForDuration = 1500;

            bool started = false;
            // StartRecording runs on the window's thread and reports whether the recording began.
            OnUi(() => started = RecordProcessor.StartRecording(record));

            Assert.True(started);
            Assert.True(Register.IsTrial);
            // In the trial, the watermark ends with " - " followed by the trial title.
            Assert.EndsWith(" - " + Lang.Get("trial_title", false, false), record.RecOptions.WatermarkText);
            Assert.True(_ended.WaitOne(60000), "no onCompleted");
            // No pause this time, so the list has no paused or resume entries.
            Assert.Equal(new[] { "start", "stopping", "stopped", "completed" }, Snapshot());
            Assert.Equal(enumRecStopType.ForDuration, _stoppingType);
            // The reported stop may lag the 1500 ms limit by up to 400 ms.
            Assert.InRange(_stoppingMilliseconds, 1500, 1900);
            Assert.InRange(Probe.Of(record.RecOptions.OutputFile).Duration, 1.0, 2.1);
            Assert.False(RecordProcessor.IsRecording);
        }

        private void OnUi(Action action)
        {
            // Control.Invoke blocks until the action has run on the window's thread and rethrows
            // its exception here.
            _form.Invoke(action);
        }

        /// <summary>
        /// Pre-order walk of every descendant; unlike Find in ProgramTests, it leaves out the
        /// parent itself.
        /// </summary>
        private static IEnumerable<Control> FindAll(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in FindAll(control))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// A left click on the button part (left of the arrow), as the control receives it.
        /// </summary>
        private static void Click(Control control)
        {
            // x = 4 lies near the left edge and y is mid-height, which puts the point on the
            // button part.
            var args = new MouseEventArgs(MouseButtons.Left, 1, 4, control.Height / 2, 0);
            Invoke(control, "OnMouseDown", args);
            // A down followed by an up at the same point makes the click.
            Invoke(control, "OnMouseUp", args);
        }

        /// <summary>
        /// Hands the control an input event as the window system would.
        /// </summary>
        private static void Invoke(Control control, string onEvent, EventArgs args)
        {
            // The method is chosen by the exact runtime type of args, so a MouseEventArgs picks
            // the OnMouseDown(MouseEventArgs) overload.
            control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        private void Add(string name)
        {
            lock (_events)
            {
                _events.Add(name);
            }
        }

        private string[] Snapshot()
        {
            lock (_events)
            {
                return _events.ToArray();
            }
        }

        private class Probe
        {
            public Size Size;
            public double Duration;

            public static Probe Of(string file)
            {
                // ffprobe prints key=value lines for the first video stream's width and height and
                // for the container's duration.
                var info = new ProcessStartInfo("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height -show_entries format=duration -of default=noprint_wrappers=1 \"" + file + "\"")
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
                        // A line without '=' leaves the whole line in pair[0] and matches no case.
                        string[] pair = line.Split('=');
                        switch (pair[0])
                        {
                            case "width":
                                width = int.Parse(pair[1]);
                                break;
                            case "height":
                                height = int.Parse(pair[1]);
                                break;
                            case "duration":
                                // The invariant culture reads '.' as the decimal point whatever
                                // the machine's culture.
                                probe.Duration = double.Parse(pair[1], CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                    // Output is read to its end before waiting, so a full pipe cannot hold the
                    // process.
                    process.WaitForExit();
                }
                // A width or height that was never printed stays 0.
                probe.Size = new Size(width, height);
                return probe;
            }
        }
    }
}
