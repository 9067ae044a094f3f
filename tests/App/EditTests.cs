/*
 * Drives a ConversionTask's edit controllers for trim, adjust, watermark, subtitle and effect as
 * the edit window does. It then converts with the task's own ffmpeg arguments and checks the
 * result with ffprobe or by reading a frame. Every test starts from Validated, which makes a task
 * for a clip from MediaFiles with the "MP4" profile and waits until it is Valid. Convert prepares
 * the data, sets Converting and waits for ConvertEnd. Tests that need the real window go through
 * Edit, which opens FormEdit and repeats a step on a 500 ms timer until the step reports done;
 * Field and Find reach into the form's private fields and its control tree.
 */
using System;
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
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.Tests.Media;
using Zenvitor.Tests.Record;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The edit window's jobs, done through the task's controllers as FormEdit joins them, and
    /// converted with the task's own ffmpeg arguments.
    /// </summary>
    [Collection("Program.AppSettings")]
    public sealed class EditTests : IDisposable
    {
        /// <summary>
        /// Makes the clips and file paths the tests use; Dispose releases them after each test.
        /// </summary>
        private readonly MediaFiles _files = new MediaFiles();

        public EditTests()
        {
            // Settings are made only when no earlier test has set them, so settings another class
            // put there stay in place.
            if (Program.AppSettings == null)
            {
                Program.AppSettings = new Settings();
            }
        }

        public void Dispose() => _files.Dispose();

        [Fact]
        public void TrimAndCrop_GiveTheKeptDuration_AndTheCropSize()
        {
            var task = Validated(_files.Clip("clip.mp4", 4));

            // The seek bar counts milliseconds; "add trim marker" puts a range at the play
            // position, and the start/end boxes move its edges.
            var trim = task.EditTrimController;
            // The seek range is 0 to 4000 ms of the 4-second clip; after the edge moves the kept
            // range is 1000 to 3000 ms, which is 2 seconds.
            trim.MinPlayPosition = 0;
            trim.MaxPlayPosition = 4000;
            trim.PlayPosition = 1000;
            trim.AddTrimMarker(100);
            trim.SetClipRangeLeft(1000);
            trim.SetClipRangeRight(3000);

            // The crop frame dragged on the preview, kept at the crop area's size.
            var adjust = task.EditAdjustController;
            // Crop editing is switched on around the new frame, as at the end of a drag on the
            // preview.
            adjust.IsEditingCrop = true;
            adjust.CropRect = new Rectangle(20, 10, 80, 60);
            adjust.IsEditingCrop = false;
            adjust.SelectedAspectRatioIndex = 1;

            Assert.True(Convert(task));
            var probe = Probe(task.ConvertTask.out_file);
            // The output picture has the crop's size, and the 2 kept seconds come out between 1.8
            // and 2.3 seconds.
            Assert.Equal("80x60", probe.Item1);
            Assert.InRange(probe.Item2, 1.8, 2.3);
        }

        [Fact]
        public void CutMode_WithARangeInsideAnother_CutsAllOfTheOuterRange()
        {
            var task = Validated(_files.Clip("clip.mp4", 4));
            var trim = task.EditTrimController;
            trim.MinPlayPosition = 0;
            trim.MaxPlayPosition = 4000;
            trim.PlayPosition = 500;
            trim.AddTrimMarker(100);
            trim.SetClipRangeLeft(500);
            trim.SetClipRangeRight(3500);
            // The second marker is placed at 3600, outside the first range, and its edges are then
            // moved inside it to 1000 to 2000.
            trim.PlayPosition = 3600;
            trim.AddTrimMarker(100);
            trim.SetClipRangeLeft(1000);
            trim.SetClipRangeRight(2000);
            // IsKeepTrim false removes the ranges instead of keeping them; their union is 500 to
            // 3500 ms, so 4000 − 3000 = 1000 ms is left.
            trim.IsKeepTrim = false;

            // 0–0.5 s and 3.5–4 s are left.
            Assert.True(Convert(task));
            Assert.InRange(Probe(task.ConvertTask.out_file).Item2, 0.8, 1.3);
        }

        [Fact]
        public void TextWatermarkAndSrtSubtitle_AreInTheArguments_AndTheConversionSucceeds()
        {
            var task = Validated(_files.Clip("clip.mp4", 2));
            string srt = _files.PathOf("words.srt");
            // One cue from 0 to 1.5 seconds.
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:01,500\nHello\n");

            var watermarks = task.EditWatermarkController;
            watermarks.AddWatermarkText();
            watermarks.CurrentWatermark.Text = "Zenvitor";
            // The rectangle is in fractions of the frame: 10% in from the left and top, half the
            // width and a fifth of the height.
            watermarks.CurrentWatermark.Rectangle = new RectangleF(0.1f, 0.1f, 0.5f, 0.2f);
            Assert.True(task.EditSubtitleController.InsertTopExternalSubtitle(srt));

            // PrepareData comes before GetCmdargv so the arguments include the edits; Convert
            // calls PrepareData again.
            task.PrepareData();
            string args = task.GetCmdargv();
            // The watermark shows in the filter graph as an overlay of a movie source, and the
            // subtitle as the subtitles filter naming the SRT file.
            Assert.Contains("overlay", args);
            Assert.Contains("movie=", args);
            Assert.Contains("subtitles=filename=", args);
            Assert.Contains("words.srt", args);

            Assert.True(Convert(task));
            Assert.True(new FileInfo(task.ConvertTask.out_file).Length > 0);
        }

        [Fact]
        public void AddMarker_StartsAtThePositionClickedOnTheSeekBar()
        {
            var task = Validated(_files.Clip("clip.mp4", 12));
            int shown = -1;
            long start = -1;
            Edit(task, form =>
            {
                // The bar is a private field of the form, read through reflection.
                var bar = (WImageTrackBar)Field(form, "_trackBarPlay");
                // Once the player has given the bar the clip's length (12 s).
                if (bar.MaxValue < 11900) return false;
                // A click a quarter along the seek bar, then "Add marker".
                var track = bar.SliderRectangle;
                // OnMouseDown is protected on Control, so it is invoked through reflection to give
                // the bar a left click a quarter of the way along its slider, at mid height,
                // without a real mouse.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, track.Left + track.Width / 4, track.Top + track.Height / 2, 0) });
                shown = bar.Value;
                // The button is found by its caption in the current language.
                var add = (Button)Find(form, control => control is Button && control.Text == Lang.Get("add_trim_marker"));
                add.PerformClick();
                // FirstOrDefault gives 0 when no range was added, which then fails the equality
                // check below.
                start = task.EditTrimController.ClipRanges.Select(range => range.Left).FirstOrDefault();
                return true;
            });

            // A quarter of 12000 ms is 3000; the 200 ms either side allows for the slider's ends.
            Assert.InRange(shown, 2800, 3200);
            Assert.Equal(shown, start);
        }

        [Fact]
        public void WatermarkPlacedWithTheFields_StaysThere_WhenItsTextChanges()
        {
            var task = Validated(_files.Clip("clip.mp4", 4));
            var watermarks = task.EditWatermarkController;
            RectangleF typed = RectangleF.Empty, retyped = RectangleF.Empty;
            Edit(task, form =>
            {
                // On the watermark page a text watermark, its X field typed in, then a letter
                // added to its text.
                if (watermarks.CurrentWatermark == null)
                {
                    ((TabControl)Field(form, "tabEdit")).SelectedIndex = 3;
                    // Added only on the first tick that has no watermark; later ticks wait until
                    // its item and text box exist.
                    watermarks.AddWatermarkText();
                }
                var item = Find(form, control => control is WUCItemWatermark);
                var text = item == null ? null : Find(item, control => control is TextBox);
                // The item's controls may not have been made yet, so false tries again on the next
                // tick.
                if (text == null) return false;
                text.Text = "Z";
                ((WUCUpDownLong)Field(form, "numberWatermarkTargetX")).Value = 8;
                // X typed as 8 pixels of the 160-pixel-wide clip is 8 / 160 = 0.05 of the frame.
                typed = watermarks.CurrentWatermark.Rectangle;
                // Adding a letter may change the box's size, but its location must stay.
                text.Text += "e";
                retyped = watermarks.CurrentWatermark.Rectangle;
                return true;
            });

            // The last argument is the number of decimal places compared.
            Assert.Equal(0.05f, typed.X, 3);
            Assert.Equal(typed.Location, retyped.Location);
        }

        [Fact]
        public void CropFrame_MovesWhenDraggedByItsInside_AndTheWindowStays()
        {
            var task = Validated(_files.Clip("clip.mp4", 4));
            var adjust = task.EditAdjustController;
            Point window = Point.Empty, after = Point.Empty;
            Edit(task, form =>
            {
                // The bottom right quarter framed; then the real mouse, on the X display, pressed
                // in the middle of the frame, moved up and left by a quarter of the player, and
                // released.
                var mask = ((Control)Field(form, "btAdjustCrop")).Tag as WFormCaptureMask;
                // The mask hangs on the crop button's Tag only while cropping is on. On the first
                // tick the adjust page is opened, the bottom-right quarter of the 160x120 clip is
                // framed and editing starts; false makes the next tick find the mask.
                if (mask == null)
                {
                    ((TabControl)Field(form, "tabEdit")).SelectedIndex = 1;
                    adjust.CropRect = new Rectangle(80, 60, 80, 60);
                    adjust.IsEditingCrop = true;
                    return false;
                }
                // Three quarters across and down the mask is the centre of the bottom-right frame,
                // given in screen coordinates for the fake events.
                var from = mask.PointToScreen(new Point(mask.ClientSize.Width * 3 / 4, mask.ClientSize.Height * 3 / 4));
                window = form.Location;
                // Xlib's XOpenDisplay with a null name opens the display named by DISPLAY, so the
                // test needs a running X server.
                IntPtr display = RecEditFormTests.XOpenDisplay(IntPtr.Zero);
                try
                {
                    // Screen −1 in XTestFakeMotionEvent means the current screen; the sequence is
                    // move, press button 1, move a quarter of the mask up and left, and release.
                    RecEditFormTests.Mouse(display, () => RecEditFormTests.XTestFakeMotionEvent(display, -1, from.X, from.Y, 0));
                    RecEditFormTests.Mouse(display, () => RecEditFormTests.XTestFakeButtonEvent(display, 1, true, 0));
                    RecEditFormTests.Mouse(display, () => RecEditFormTests.XTestFakeMotionEvent(display, -1, from.X - mask.ClientSize.Width / 4, from.Y - mask.ClientSize.Height / 4, 0));
                    RecEditFormTests.Mouse(display, () => RecEditFormTests.XTestFakeButtonEvent(display, 1, false, 0));
                }
                finally
                {
                    // The display is closed even when one of the event calls throws.
                    RecEditFormTests.XCloseDisplay(display);
                }
                // Comparing the window's location shows that the drag moved the frame and not the
                // form.
                after = form.Location;
                return true;
            });

            // A quarter of the player is 40 by 30 pixels of the 160x120 clip.
            Assert.Equal(window, after);
            // 80 − 40 = 40 and 60 − 30 = 30, with 2 pixels either side for rounding between mask
            // and clip pixels.
            Assert.InRange(adjust.CropRect.X, 38, 42);
            Assert.InRange(adjust.CropRect.Y, 28, 32);
            // The size is unchanged, so dragging from inside moved the frame rather than resizing
            // it.
            Assert.Equal(new Size(80, 60), adjust.CropRect.Size);
        }

        /// <summary>
        /// Opens the task's edit window and, once it shows, runs the step on each tick until the
        /// step says it is done; then OK closes the window without the "save the changes?" question.
        /// </summary>
        private static void Edit(ConversionTask task, Func<FormEdit, bool> step)
        {
            // The timer is made on the thread that calls FormEdit.Edit, so its ticks run while the
            // window is open; it is disposed after Edit returns.
            UiThread.Run(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 500 };
                timer.Tick += (sender, args) =>
                {
                    var form = FormEdit.Instance;
                    // Ticks before the form is visible do nothing.
                    if (!form.Visible) return;
                    // The timer is stopped while the step runs, so a slow step is never entered
                    // twice; it starts again only when the step returns false.
                    timer.Stop();
                    if (step(form))
                        form.DialogResult = DialogResult.OK;
                    else
                        timer.Start();
                };
                timer.Start();
                FormEdit.Edit(null, task);
                timer.Dispose();
            }, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Reads a private instance field of FormEdit by its name.
        /// </summary>
        private static object Field(FormEdit form, string name) => typeof(FormEdit).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void TextWatermark_ComesOutWhole_InABoxOfAnotherShape()
        {
            var task = Validated(_files.Clip("clip.mp4", 2));
            var watermark = task.EditWatermarkController;
            watermark.AddWatermarkText();
            watermark.CurrentWatermark.Text = "ZENTEST";
            // The whole frame's width and more height than the text needs, as when the width of
            // a long text is capped at the frame's.
            watermark.CurrentWatermark.Rectangle = new RectangleF(0, 0.2f, 1, 0.6f);

            // The text's pixels: where a white and a black text give other colours.
            Assert.True(Convert(task));
            // The frame at one second of the white-text output.
            var white = Frame(task.ConvertTask.out_file);
            // The same conversion with black text; the background is the same in both frames, so
            // only text pixels differ.
            watermark.CurrentWatermark.TextColor = Color.Black;
            Assert.True(Convert(task));
            var black = Frame(task.ConvertTask.out_file);
            // A pixel counts as ink when the white frame is brighter than the black frame by more
            // than half the brightness range.
            var ink = InkBounds(white.Width, white.Height, (x, y) => white.GetPixel(x, y).GetBrightness() - black.GetPixel(x, y).GetBrightness() > 0.5);

            // The text drawn plainly: the output's text has its shape (not a cut "ZENT").
            RectangleF whole;
            // A reference rendering of the same text and font, white on black, large enough to
            // hold it.
            using (var plain = new Bitmap(1000, 300))
            {
                using (var g = Graphics.FromImage(plain))
                {
                    g.Clear(Color.Black);
                    g.DrawString("ZENTEST", watermark.CurrentWatermark.TextFont, Brushes.White, PointF.Empty);
                }
                whole = InkBounds(plain.Width, plain.Height, (x, y) => plain.GetPixel(x, y).GetBrightness() > 0.5);
            }
            // The output's ink must have the reference's width-to-height ratio within 15%; a
            // reference of 600 by 80 gives 7.5, so 6.375 to 8.625 is allowed, and a text cut short
            // would be narrower.
            Assert.InRange(ink.Width / ink.Height, whole.Width / whole.Height * 0.85, whole.Width / whole.Height * 1.15);
            // The top of the ink lies inside the box, which spans 0.2 to 0.8 of the height, with 2
            // pixels of slack above.
            Assert.InRange(ink.Top, 0.2 * white.Height - 2, 0.8 * white.Height);
            white.Dispose();
            black.Dispose();
        }

        [Fact]
        public void EditWindow_Cancel_RestoresTheTaskSettings()
        {
            var task = Validated(_files.Clip("clip.mp4", 2));
            // Set before the transaction begins, so 20 is the value Cancel must bring back.
            task.EditEffectController.Brightness = 20;

            // What the Edit window does: it begins the transaction when it opens, and Cancel (with
            // "No" to keeping the changes) cancels it.
            task.TransactionBegin();
            task.EditEffectController.Brightness = -40;
            task.EditAdjustController.RotateRight();
            task.EditTrimController.MaxPlayPosition = 2000;
            task.EditTrimController.AddTrimMarker(100);
            // Cancel undoes every change made since TransactionBegin, across the effect, adjust
            // and trim controllers.
            task.TransactionCancel();

            Assert.Equal(20, task.EditEffectController.Brightness);
            Assert.Equal(0, task.EditAdjustController.Rotation);
            Assert.Empty(task.EditTrimController.ClipRanges);
        }

        [Fact]
        public void ExternalFileWithSeveralStreams_GivesItsSubtitleStream()
        {
            var task = Validated(_files.Clip("clip.mp4", 2));
            // A file from MediaFiles that holds a subtitle stream next to other streams.
            string mkv = _files.ClipWithSubtitle("subs.mkv");

            Assert.True(task.EditSubtitleController.InsertTopExternalSubtitle(mkv));

            var info = task.EditSubtitleController.CurrentSubtitleStreamInfo;
            Assert.True(info.IsExternal);
            Assert.Equal(AVMediaType.AVMEDIA_TYPE_SUBTITLE, info.Info.Value.codec_type);
            // The controller picks the subtitle stream, which the test expects at stream index 2
            // of the file.
            Assert.Equal(2, info.Info.Value.index);
        }

        private static Bitmap Frame(string path)
        {
            // The frame is written as a PNG next to the video, taken at one second.
            string png = path + ".png";
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y -ss 1 -i \"" + path + "\" -frames:v 1 \"" + png + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
            // Image.FromFile keeps the file open until the image is disposed, so the pixels are
            // copied into a new Bitmap that outlives it.
            using (var image = Image.FromFile(png))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// Scans every pixel and returns the smallest rectangle around the ink. Adding 1 to right
        /// and bottom makes the size count pixels: ink in columns 10 to 19 gives a width of 10.
        /// With no ink at all, the width and height come out negative.
        /// </summary>
        private static RectangleF InkBounds(int width, int height, Func<int, int, bool> ink)
        {
            int left = width, top = height, right = -1, bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (!ink(x, y)) continue;
                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
            }
            return RectangleF.FromLTRB(left, top, right + 1, bottom + 1);
        }

        /// <summary>
        /// Depth-first, a parent before its children, in the order of each Controls collection;
        /// returns the first match, or null when none matches.
        /// </summary>
        private static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control control in parent.Controls)
            {
                if (match(control)) return control;
                var found = Find(control, match);
                if (found != null) return found;
            }
            return null;
        }

        private string Dest => _files.PathOf("out");

        private ConversionTask Validated(string path)
        {
            var task = new ConversionTask(path)
            {
                DestDirectory = Dest,
                OutProfile = XmlProfiles.Instance.Profiles.First(profile => profile.Name == "MP4")
            };
            var done = new ManualResetEventSlim();
            // The callback sets the event once validation ends; the task must then be Valid within
            // 30 seconds.
            task.Validate(null, (sender, args) => done.Set());
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(TaskState.Valid, task.State);
            return task;
        }

        private static bool Convert(ConversionTask task)
        {
            bool succeeded = false;
            var ended = new ManualResetEventSlim();
            // The handler is added before the conversion starts, so a quick end is not missed;
            // args.Data tells whether it succeeded.
            task.ConvertEnd += (sender, args) =>
            {
                succeeded = args.Data;
                ended.Set();
            };
            task.PrepareData();
            // Setting Converting here starts the run; ConvertEnd signals its end within 60
            // seconds.
            task.Converting = true;
            Assert.True(ended.Wait(TimeSpan.FromSeconds(60)));
            return succeeded;
        }

        /// <summary>The first picture's "WxH" and the file's duration in seconds.</summary>
        private static Tuple<string, double> Probe(string path)
        {
            // The default writer with nw=1 prints bare key=value lines, such as "width=80",
            // "height=60" and "duration=2.000000", which the next lines split into a dictionary;
            // ffprobe writes a dot, hence the invariant culture.
            string args = "-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=nw=1 \"" + path + "\"";
            using (var p = Process.Start(new ProcessStartInfo("ffprobe", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var values = p.StandardOutput.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
                p.WaitForExit();
                return Tuple.Create(values["width"] + "x" + values["height"], double.Parse(values["duration"], CultureInfo.InvariantCulture));
            }
        }
    }
}
