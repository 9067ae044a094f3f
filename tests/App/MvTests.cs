/*
 * Renders the MV page's slideshow through the worker dialog. Each test gets a fresh MVController
 * singleton with a width of 320 and a Duration of 2, then adds pictures made by ffmpeg and
 * sometimes a tone. Save raises the controller's convert event on the UI thread, where a handler
 * shows FormWorkerMvConvert as a dialog and keeps its result. The output is checked with ffprobe
 * for size, length and stream types. MvPageTests checks, in the main window, that selecting a list
 * item changes which transition is shown but not the current picture's own.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Tests.Media;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The MV page's save: the controller's task rendered by FormWorkerMvConvert through MediaLib.
    /// </summary>
    [Collection("MediaLib")]
    public class MvTests : IDisposable
    {
        private readonly MediaFiles _files = new MediaFiles();
        private readonly MVController _controller;

        public MvTests()
        {
            // A controller of the test's own: main windows of other tests joined the shared one.
            Singleton<MVController>.Release();
            // Release then Instance gives this test a controller no earlier main window has
            // touched.
            _controller = Singleton<MVController>.Instance;
            _controller.MvFiles.Clear();
            _controller.MvMusics.Clear();
            // With the suggested size off, CustomWidth 320 sets the output width.
            _controller.UseSuggestedSize = false;
            _controller.CustomWidth = 320;
            _controller.ValidatedX();
            // Each picture lasts 2 seconds, so three pictures give 6 seconds and two give 4.
            _controller.Duration = 2;
        }

        public void Dispose()
        {
            _controller.MvFiles.Clear();
            _controller.MvMusics.Clear();
            _files.Dispose();
        }

        [Fact]
        public void Save_ThreePicturesAndMusic_GivesVideoOfTheSizeAndLengthWithSound()
        {
            _controller.AddMvFiles(Pictures());
            string tone = _files.Clip("tone.m4a", 3, video: false);
            // The music entry's duration is measured from the file itself.
            _controller.MvMusics.Add(new MvMusic { Path = tone, Duration = CommonClass.GetMediaDuration(tone) });
            string output = _files.PathOf("mv.mp4");

            Assert.Equal(DialogResult.OK, Save(output));

            Assert.Equal("320x180", Probe(output, "stream=width,height", "x"));
            // Three pictures at 2 seconds each; the 3-second tone does not set the length.
            Assert.InRange(Seconds(output), 5.8, 6.2);
            Assert.Equal("video,audio", MediaFiles.StreamTypes(output));
        }

        [Fact]
        public void Save_AfterRemovingAPicture_IsShorter()
        {
            _controller.AddMvFiles(Pictures());
            // Pictures are removed by their File, here the middle one.
            _controller.RemoveMvFile(_controller.MvFiles[1].File);
            string output = _files.PathOf("mv.mp4");

            Assert.Equal(DialogResult.OK, Save(output));

            Assert.InRange(Seconds(output), 3.8, 4.2);
        }

        [Fact]
        public void Save_WithoutPictures_SavesNothing()
        {
            string output = _files.PathOf("mv.mp4");

            // With no pictures the handler gets no task, so no dialog runs, the result stays null
            // and nothing is written.
            Assert.Null(Save(output));

            Assert.False(System.IO.File.Exists(output));
        }

        private string[] Pictures()
        {
            return new[]
            {
                Picture("a.jpg", "testsrc=size=320x240"),
                Picture("b.png", "testsrc2=size=200x300"),
                Picture("c.bmp", "smptebars=size=400x200")
            };
        }

        /// <summary>
        /// One frame of the lavfi source, stored in the format the extension picks; the three
        /// sources differ in size and shape.
        /// </summary>
        private string Picture(string name, string source)
        {
            string path = _files.PathOf(name);
            Run("ffmpeg", $"-hide_banner -nostdin -v error -y -f lavfi -i {source} -frames:v 1 \"{path}\"");
            return path;
        }

        /// <summary>
        /// The page's save: ConvertEvent's task, when there is one, rendered by the worker dialog.
        /// The dialog's result, or null for no task.
        /// </summary>
        private DialogResult? Save(string output)
        {
            DialogResult? result = null;
            EventHandler<DataEventArgs<ConversionTask>> onConvert = (sender, args) =>
            {
                if (args.Data != null)
                {
                    // The dialog is shown modally inside the handler, so Save has its result
                    // before it returns.
                    using (var frm = new FormWorkerMvConvert { ConversionTask = args.Data, OutFile = output })
                    {
                        result = frm.ShowDialog(null);
                    }
                }
            };
            _controller.ConvertEvent += onConvert;
            try
            {
                // OnConvertEvent runs on the UI thread with a 60-second limit.
                UiThread.Run(_controller.OnConvertEvent, TimeSpan.FromSeconds(60));
            }
            finally
            {
                // Unsubscribed in finally so the shared controller keeps no handler from this
                // call.
                _controller.ConvertEvent -= onConvert;
            }
            return result;
        }

        private static double Seconds(string path)
        {
            return double.Parse(Probe(path, "format=duration", ","), CultureInfo.InvariantCulture);
        }

        private static string Probe(string path, string entries, string separator)
        {
            // With csv and p=0 the section name is dropped and s sets the separator between
            // values, giving "320x180" for the size.
            return Run("ffprobe", $"-v error -select_streams v:0 -show_entries {entries} -of csv=p=0:s={separator} \"{path}\"").Trim();
        }

        /// <summary>
        /// Internal so that MvPageTests can make its pictures with it; standard output is read to
        /// the end before WaitForExit.
        /// </summary>
        internal static string Run(string exe, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>
    /// The MV page of the main window: a picture selected in its list (as the list selects the
    /// picture whose delete button is pressed) shows its transition and changes no picture's.
    /// </summary>
    [Collection("MainWindow")]
    public class MvPageTests
    {
        [Fact]
        public void SelectingAPicture_ShowsItsTransition_AndLeavesTheCurrentPicturesOwn()
        {
            ImageEffect current = ImageEffect.None, shown = ImageEffect.None;
            using (var media = new MediaFiles())
            {
                var files = new[] { media.PathOf("a.jpg"), media.PathOf("b.png") };
                files.ToList().ForEach(file => MvTests.Run("ffmpeg", $"-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=320x240 -frames:v 1 \"{file}\""));
                ProgramTests.WithMainWindow(ProgramTests.NewMainWindow, form =>
                {
                    var controller = Singleton<MVController>.Instance;
                    try
                    {
                        controller.AddMvFiles(files);
                        // Two different transitions, so the shown effect shows which picture it
                        // came from.
                        controller.MvFiles[0].File.Trans_Effect = ImageEffect.TransPeelDown;
                        controller.MvFiles[1].File.Trans_Effect = ImageEffect.TransRippleNW;
                        // Picture 0 is the current one before the list selection.
                        controller.SetCurrentMvFile(controller.MvFiles[0].File);
                        // The main window holds exactly one WDragListView; selecting its second
                        // item is what pressing that item's delete button does.
                        FindAll(form).OfType<WDragListView>().Single().Items[1].Selected = true;
                        current = controller.MvFiles[0].File.Trans_Effect;
                        shown = controller.CurrentMvEffect.Effect;
                    }
                    finally
                    {
                        // The controller is shared with the main window, so its pictures are
                        // cleared even when a step throws.
                        controller.MvFiles.Clear();
                    }
                });
            }
            Assert.Equal(ImageEffect.TransPeelDown, current);
            Assert.Equal(ImageEffect.TransRippleNW, shown);
        }

        private static System.Collections.Generic.IEnumerable<Control> FindAll(Control parent)
        {
            // Yields each control and then all its descendants, depth-first, lazily.
            return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(FindAll(control)));
        }
    }
}
