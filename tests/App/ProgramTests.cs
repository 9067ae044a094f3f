/*
 * Tests the program's start, drag and drop onto the task list, the saving of settings and the
 * message box by driving real WinForms windows. WithMainWindow opens a FormMain on the shared UI
 * thread through UiThread.Run. A WinForms timer then closes the trial reminder, runs the test's
 * step once the window is visible, and closes the window. Meanwhile the test thread waits for the
 * FormClosed signal. Private fields and protected handlers are reached by reflection.
 * Program.MainForm and Program.AppSettings are process-wide, which is why the class joins the
 * MainWindow collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The program's start and its settings. Lang switches one process-wide language.
    /// </summary>
    [Collection("MainWindow")]
    public class ProgramTests
    {
        /// <summary>
        /// Depth-first search that tests the root before its children and returns the first match,
        /// or null when nothing matches.
        /// </summary>
        private static Control Find(Control root, Func<Control, bool> match)
        {
            // Select is lazy, so FirstOrDefault stops descending at the first subtree that yields
            // a match.
            return match(root) ? root : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void Start_ShowsTheMainWindowWithItsFourTabs_ALanguageSwitchChangesItsCaptions_AndItClosesCleanly()
        {
            // The step runs later in a timer tick, outside UiThread.Run's try block, so its values
            // are carried out and asserted on the test thread after the window has closed.
            string[] tabNames = null;
            string caption = null, switched = null;
            WithMainWindow(() =>
            {
                // The full start leaves its window in Program.MainForm, which is what the open
                // delegate hands back.
                Program.Start();
                return Program.MainForm;
            }, form =>
            {
                // The cast throws unless the found control derives from TabControl.
                var tabs = (TabControl)Find(form, c => c is WImageTabControl);
                tabNames = tabs.TabPages.Cast<TabPage>().Select(page => page.Name).ToArray();
                // btAdd is a private field of FormMain, so it is read by reflection rather than by
                // name.
                var btAdd = (Control)typeof(FormMain).GetField("btAdd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                caption = btAdd.Text;
                // A second language pack beside the program; packs are re-read on each switch.
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "Testish.xml"),
                    "<Product LangName=\"Testish\" FullName=\"Test\" LangCode=\"tt\"><item name=\"add_files\" value=\"Add them\" /></Product>");
                try
                {
                    // Starting from English makes the Testish assignment a real change of
                    // language, whatever language was current before.
                    Lang.CurrentLanguageName = "English";
                    Lang.CurrentLanguageName = "Testish";
                    // "Add them" is the add_files value of the pack written above, so the caption
                    // must have been re-read from the file.
                    switched = btAdd.Text;
                }
                finally
                {
                    Directory.Delete(folder, true);
                    // Going back to English matters to later tests in the process, such as the
                    // message box test that looks its button up by the current language's caption.
                    Lang.CurrentLanguageName = "English";
                }
            });

            // The page Names must appear in exactly this order.
            Assert.Equal(new[] { "MainTabConvert", "MainTabDownload", "MainTabRecord", "MainTabMV" }, tabNames);
            Assert.Equal("Add Files", caption);
            Assert.Equal("Add them", switched);
        }

        [Fact]
        public void FilesDraggedOntoTheTaskList_AreTakenAsACopy()
        {
            var effect = DragDropEffects.None;
            // NewMainWindow builds the window without Program.Start.
            WithMainWindow(NewMainWindow, form =>
            {
                var list = (Control)typeof(FormMain).GetField("_panelStartAreaPage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // The test assembly's own path is a file that surely exists.
                var data = new DataObject(DataFormats.FileDrop, new[] { typeof(ProgramTests).Assembly.Location });
                // The source offers Copy or Move and starts at None, so the asserted Effect is
                // whatever the list's handlers chose.
                var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                // MethodInfo.Invoke on the virtual OnDragEnter runs the list type's override,
                // which raises DragEnter to its handlers.
                typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { args });
                effect = args.Effect;
            });

            // The program only reads the files: with a Move the source would delete them.
            Assert.Equal(DragDropEffects.Copy, effect);
        }

        /// <summary>
        /// The main window as the program makes it, without the start's other work and with the
        /// global hotkeys off.
        /// </summary>
        internal static FormMain NewMainWindow()
        {
            // A Settings object is made only when none exists yet, so one made by an earlier test
            // is reused.
            if (Program.AppSettings == null)
            {
                Program.AppSettings = new Settings();
            }
            Program.AppSettings.Hotkeys.Enabled = false;
            // The assignment both publishes the new window as Program.MainForm and returns it.
            return Program.MainForm = new FormMain();
        }

        /// <summary>
        /// Opens the main window on the UI thread (with the settings it closes by), closes the trial
        /// reminder of the start as soon as it lets itself be closed, runs the step once the window
        /// shows, then closes the window and waits until it has closed.
        /// </summary>
        internal static void WithMainWindow(Func<FormMain> open, Action<FormMain> step)
        {
            // Set from FormClosed on the UI thread; the test thread waits on it below.
            var closed = new ManualResetEventSlim();
            // Run returns once the window is shown and the timer started, so its 30 s limit covers
            // only opening, not the step.
            UiThread.Run(() =>
            {
                var form = open();
                // These are set after open so they hold on whatever Settings object open left in
                // Program.AppSettings.
                Program.AppSettings.ConfirmOnClose = false;
                Program.AppSettings.CloseToTray = false;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, args) =>
                {
                    // Each tick closes at most one reminder and returns, so the step only runs on
                    // a tick with no reminder open.
                    var reminder = Application.OpenForms.OfType<FormRegisterReminder>().FirstOrDefault();
                    if (reminder != null)
                    {
                        reminder.Close();
                        return;
                    }
                    if (!form.Visible) return;
                    // Stopped before the step so that a step which pumps messages cannot run a
                    // second time.
                    timer.Stop();
                    try
                    {
                        step(form);
                    }
                    finally
                    {
                        // The window is closed even when the step throws, so the wait below still
                        // ends.
                        form.Close();
                    }
                };
                form.FormClosed += (sender, args) =>
                {
                    timer.Dispose();
                    closed.Set();
                };
                timer.Start();
                form.Show();
            }, TimeSpan.FromSeconds(30));

            // If FormClosed never fires, this gives false after 60 s and the test fails.
            Assert.True(closed.Wait(TimeSpan.FromSeconds(60)), "the main window did not close");
            // The other tests share the process: the closed window is not theirs.
            Program.MainForm = null;
        }

        [Fact]
        public void Settings_AreSavedAndLoadedBack_WithTheirHotkeys()
        {
            var settings = new Settings();
            // The original output folder is kept so the finally block can write it back.
            var saved = settings.ConvertOutputDir;
            try
            {
                settings.ConvertOutputDir = "/tmp/converted elsewhere";
                settings.Hotkeys.RecordingStop = Keys.Control | Keys.Shift | Keys.S;
                // Save followed by Load on a fresh instance proves the values went through
                // storage, not just memory.
                settings.Save();

                var loaded = new Settings();
                loaded.Load();
                Assert.Equal("/tmp/converted elsewhere", loaded.ConvertOutputDir);
                Assert.Equal(Keys.Control | Keys.Shift | Keys.S, loaded.Hotkeys.RecordingStop);

                // A read-only working copy (the preferences dialog) writes nothing.
                var copy = new Settings { ReadOnly = true };
                // Assign copies the loaded values into the read-only copy.
                copy.Assign(loaded);
                copy.ConvertOutputDir = "/tmp/not saved";
                copy.Save();
                var again = new Settings();
                again.Load();
                // A fresh load still sees the earlier folder, which shows that the read-only Save
                // stored nothing.
                Assert.Equal("/tmp/converted elsewhere", again.ConvertOutputDir);
            }
            finally
            {
                // Reset, then the original folder, then Save: the stored settings end with Reset's
                // values, so the test hotkey is not kept.
                settings.Reset();
                settings.ConvertOutputDir = saved;
                settings.Save();
            }
        }

        [Fact]
        public void MessageBox_ReturnsTheClickedButton()
        {
            using (var owner = new Form())
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The owner is shown so that it is open before the box opens over it.
                owner.Show();
                timer.Tick += (sender, args) =>
                {
                    // The box is taken to be the last open form other than the owner.
                    var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != owner);
                    // The Yes button is found by its caption in the current language, so the
                    // language must be English or whatever Lang.Get returns at this point.
                    var yes = box == null ? null : Find(box, c => c is IButtonControl && c.Text == Lang.Get("yes"));
                    if (yes != null)
                    {
                        // Stopped before the click so the timer never clicks a second box.
                        timer.Stop();
                        ((IButtonControl)yes).PerformClick();
                    }
                };
                timer.Start();

                // Show does not return until the box is closed, and the timer's click inside it
                // decides the result.
                Assert.Equal(DialogResult.Yes, WMessageBox.Show(owner, "Convert?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            }
        }
    }
}
