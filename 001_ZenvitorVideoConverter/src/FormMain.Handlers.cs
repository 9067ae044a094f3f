/*
 * Event handlers for a converter's main window: they paint the title, pick the player image, build
 * the main menu on each click, handle tray menu actions, decide what closing does, register
 * hotkeys and keep the record button's text, image and check marks current. The passport, feedback
 * and update-check actions dim the window by setting ShadowMaskColor to half-transparent black and
 * clear it in a finally block, so it is restored even when that action throws. The settings
 * dialog, opened from the menu or the tray, applies accepted changes in the same order: assign,
 * save, copy the output directory, save recorder settings, then raise PreferencesChanged. Closing
 * passes through FormClosing, which may cancel and hide to the tray, unless the tray Exit item set
 * _forceClose first. FormClosed then releases hotkeys and writes a created output directory back
 * to settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Zenvitor.Infrastructure.Extension;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.WControl;
using log4net;
using Zenvitor.ScreenRecorder;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : WFormPlayerBase {
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent saves cannot interleave
        /// writes to the list file. A null sequence writes nothing, while an empty one writes an
        /// empty Downloads element. Any exception is logged and swallowed, so callers never learn
        /// that saving failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SaveStatus(IEnumerable<VideoDownloader> videoDownloaders) {
            if (videoDownloaders != null) {
                try {
                    var file = Global.DownloadListFile;
                    // CloseOutput makes disposing the writer close the file it opened, and
                    // CheckCharacters false lets text holding characters invalid in XML be written
                    // instead of throwing.
                    using (var writer = XmlWriter.Create(file, new XmlWriterSettings {
                        Indent = true,
                        CloseOutput = true,
                        CheckCharacters = false
                    })) {
                        // Each downloader becomes one child element through VideoDownloader.Save;
                        // the object array binds to the params content argument of XElement.
                        new XElement("Downloads",
                                     videoDownloaders.Select(VideoDownloader.Save).Cast<object>().ToArray()).Save(writer);
                    }
                } catch (Exception e) {
                    Infrastructure.Utility.Log.W(e);
                }
            }
        }

        /// <summary>
        /// A true args.Value yields the music picture when the current conversion plays as audio
        /// and no image otherwise; false yields the player picture. A null ConversionTask or
        /// ConvertTask counts as not playing as audio.
        /// </summary>
        private void OnPlayerImageFormat(object sender, ConvertEventArgs args) {
            var playAsAudio = ConversionTask?.ConvertTask?.PlayAsAudio == true;
            args.Value = Convert.ToBoolean(args.Value) ? playAsAudio ? Images.music_pic : null
                                                       : Images.player_pic;
        }

        /// <summary>
        /// Draws the logo at (16,18), then the window title with "Zenvitor" removed. For the two
        /// Chinese languages each character is drawn on its own, 28 pixels apart, starting at
        /// (50,32). Other languages draw the whole string at (51,30), squeezed horizontally only
        /// when it is wider than 230. For example, a measured width of 300 gives an x scale of
        /// 230/300 ≈ 0.77 and leaves the height unchanged.
        /// </summary>
        private void OnTitlePaint(object sender, PaintEventArgs args) {
            var graphics = args.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.ScaleTransform(sender as Control);
            graphics.DrawImageUnscaled(Images.logo, 16, 18);
            // Replacing with null removes every occurrence of the word, and Trim drops the spaces
            // around it.
            var s = Text.Replace("Zenvitor", null).Trim();
            var name = Lang.CurrentLanguageName;
            if (name == "ChineseSimplified" || name == "ChineseTraditional")
            {
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                graphics.TranslateTransform(50, 32);
                s.ForEach((c, i) => graphics.DrawString(Convert.ToString(c), GlobalFonts.Font16BoldFixed, Brushes.White, new PointF(i*28, 0)));
            }
            else
            {
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                graphics.TranslateTransform(51, 30);
                var size = graphics.MeasureString(s, GlobalFonts.Font17BoldFixed);
                if (size.Width > 230) {
                    graphics.ScaleTransform(230/size.Width, 1);
                }
                graphics.DrawString(s, GlobalFonts.Font17BoldFixed, Brushes.White, PointF.Empty);
            }
            // Clears the scale and translation so they do not carry over into later painting on
            // the same Graphics.
            graphics.ResetTransform();
        }

        private void OnAccountClick(object sender, EventArgs args) {
            try {
                // The window stays dimmed only while the account dialog is open.
                ShadowMaskColor = Color.FromArgb(127, Color.Black);
                Passport.Instance.DisplayPassportAccount();
            } finally {
                ShadowMaskColor = Color.Empty;
            }
        }

        private void OnMessageClick(object sender, EventArgs args) {
            try {
                ShadowMaskColor = Color.FromArgb(127, Color.Black);
                Passport.Instance.DisplayPassportMessage();
            } finally {
                ShadowMaskColor = Color.Empty;
            }
        }

        /// <summary>
        /// The menu is built anew on every click, so texts, images and the register item's
        /// visibility always match the current language and license.
        /// </summary>
        private void OnMenuMouseClick(object sender, MouseEventArgs args) {
            var langItem = new ToolStripMenuItem(Lang.Get("language"));
            // The placeholder separator gives the item a submenu, so it raises DropDownOpening.
            // Opening then replaces the placeholder with one item per language, checking the
            // current one (compared ignoring case); clicking an item sets
            // Lang.CurrentLanguageName.
            langItem.DropDownItems.Add(new ToolStripSeparator());
            langItem.DropDownOpening += (o, eventArgs) => {
                ((ToolStripMenuItem) o).DropDownItems.Clear();
                ((ToolStripMenuItem) o).DropDownItems.AddRange(Lang.LangInfos.Select(info =>
                        new ToolStripMenuItem(info.DisplayName, info.Image.GetScaledImage(true),
                            (sender1, args1) => Lang.CurrentLanguageName = info.LanguageName) {
                                ImageScaling = ToolStripItemImageScaling.None,
                                Checked = string.Equals(info.LanguageName, Lang.CurrentLanguageName,
                                    StringComparison.OrdinalIgnoreCase)
                            }).ToArray<ToolStripItem>());
            };
            // Passing Components adds the strip to that container, so it is disposed with the
            // container rather than leaking one menu per click.
            var contextMenuStrip = new ContextMenuStrip(Components) { Font = GlobalFonts.Font12Fixed };
            contextMenuStrip.HandleCreated += (o, eventArgs) => {
                var menuStrip = o as ContextMenuStrip;
                if (menuStrip != null) {
                    float dpiScale;
                    float fontScale;
                    // Once the handle exists, the font size is multiplied by the DPI scale, for
                    // example 12 × 1.5 = 18.
                    menuStrip.RefreshDpi(out dpiScale, out fontScale);
                    menuStrip.Font = new Font(menuStrip.Font.FontFamily,
                        menuStrip.Font.Size * dpiScale, menuStrip.Font.Style,  menuStrip.Font.Unit, menuStrip.Font.GdiCharSet);
                }
            };
            // Images added to this strip are drawn at their own size rather than resized by the
            // strip.
            contextMenuStrip.ItemAdded += (o, eventArgs) => eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None;
            // The tutorial and forum items fall back to the support URL when their own URL is
            // null, empty or whitespace.
            contextMenuStrip.Items.AddRange(new ToolStripItem[] {
                    new ToolStripMenuItem(Lang.Get("settings") + "...",
                                          Images.menu_preference.GetScaledImage(true),
                                          (o, eventArgs) => {
                                              using (var formPreferences = new FormPreferences()) {
                                                  if (formPreferences.ShowDialog(this) == DialogResult.OK) {
                                                      // The settings are assigned before the output
                                                      // directory is copied, so ConversionParameter takes
                                                      // the newly chosen directory.
                                                      Program.AppSettings.Assign(formPreferences.Settings);
                                                      Program.AppSettings.Save();
                                                      ConversionParameter.Instance.OutputDirectory =
                                                      Program.AppSettings.ConvertOutputDir;
                                                      formPreferences.RecorderSettings.Save();
                                                      PreferencesChanged?.Invoke(this, EventArgs.Empty);
                                                  }
                                              }
                                          }),
                    langItem,
                    new ToolStripSeparator(),
                    new ToolStripMenuItem(Lang.Get("tutorial"), Images.tutorial_normal.GetScaledImage(true),
                                          (o, eventArgs) =>
                                          (!string.IsNullOrWhiteSpace(CommInfo.UrlInfo.FAQ)
                                               ? CommInfo.UrlInfo.FAQ
                                               : CommInfo.UrlInfo.Support).OpenUrl()),
                    new ToolStripMenuItem(Lang.GetComm("Forum"), Images.forum_normal.GetScaledImage(true),
                                          (o, eventArgs) =>
                                          (!string.IsNullOrWhiteSpace(CommInfo.UrlInfo.Forum) ? CommInfo.UrlInfo.Forum : CommInfo.UrlInfo.Support).OpenUrl()),

                    new ToolStripMenuItem(Lang.Get("help"), null, new ToolStripItem[] {
                        new ToolStripMenuItem(Lang.Get("tech_support"), null, (o, eventArgs) => CommInfo.UrlInfo.Support.OpenUrl()),
                        new ToolStripMenuItem(Lang.Get("feedback"), null, (o, eventArgs) => {
                            // Feedback collects log files, then submits. Every collection failure
                            // is swallowed, so SubmitFeedback still runs with whatever was
                            // gathered.
                            try {
                                ShadowMaskColor = Color.FromArgb(127, Color.Black);
                                try {
                                    try {
                                        // Only an administrator copies the Application event log
                                        // into LogsDir.
                                        using (var identity = WindowsIdentity.GetCurrent()) {
                                            if (identity != null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator)) {
                                                try {
                                                    // Copies from the System folder; a failure leaves
                                                    // the second attempt to supply the file.
                                                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Winevt\Logs\Application.evtx"), Path.Combine(Global.LogsDir, "Application.evtx"), true);
                                                } catch {
                                                }
                                                try {
                                                    // SysNative is the Windows alias through which a
                                                    // 32-bit process reaches the 64-bit System32. When
                                                    // both copies succeed, this one overwrites the
                                                    // first.
                                                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"SysNative\Winevt\Logs\Application.evtx"), Path.Combine(Global.LogsDir, "Application.evtx"), true);
                                                } catch {
                                                }
                                            }
                                        }
                                    } catch {
                                    }

                                    // Adds every file under LogsDir and LogDir recursively,
                                    // including the event log just copied.
                                    if (Directory.Exists(Global.LogsDir)) {
                                        Directory.GetFiles(Global.LogsDir, "*", SearchOption.AllDirectories).ForEach(s => Feedback.AddLogFile(s));
                                    }
                                    if (Directory.Exists(Global.LogDir)) {
                                        Directory.GetFiles(Global.LogDir, "*", SearchOption.AllDirectories).ForEach(s => Feedback.AddLogFile(s));
                                    }

                                    // These three recorder logs are added without checking that
                                    // they exist.
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_log.txt"));
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_video_log.txt"));
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_audio_log.txt"));
                                } catch {
                                }
                                Feedback.SubmitFeedback();
                            } finally {
                                ShadowMaskColor = Color.Empty;
                            }
                        } ,null),
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem(Lang.Get( "button_register") + "...", Images.menu_register.GetScaledImage(true),
                                          (o, eventArgs) => Register.Show(this), "button_register"),
                         new ToolStripMenuItem(Lang.Get("check_updates"), Images.menu_refresh.GetScaledImage(true),
                                          (o, eventArgs) => {
                                              try {
                                                  ShadowMaskColor = Color.FromArgb(127, Color.Black);
                                                  Updater.Check();
                                              } finally {
                                                  ShadowMaskColor = Color.Empty;
                                              }
                                          }),
                    new ToolStripMenuItem(Lang.Get("about"),
                                          null, (o, eventArgs) => new FormAbout().ShowDialog(this)),
                    });
            // When sender is not a Control, the menu is built but never shown.
            var control = sender as Control;
            if (control != null)
            {
                // Under a public license or account use, the register item is hidden. It is found
                // through the name "button_register" given as its last constructor argument.
                if (Register.IsPublicLicense || Zenvitor.VideoConverter.Component.ConfigFile.Register.UseAccount)
                {
                    var index = contextMenuStrip.Items.IndexOfKey("button_register");
                    contextMenuStrip.Items[index].Visible = false;
                }

                // Opens the menu from the control's lower-left corner, growing down and to the
                // right.
                contextMenuStrip.Show(control, new Point(0, control.Height), ToolStripDropDownDirection.BelowRight);
            }
        }

        private void OnMinimizeClick( object sender, EventArgs args) {
            WindowState = FormWindowState.Minimized;
        }

        private void OnMaximizeCheckedChanged( object sender, EventArgs args) {
            // The tooltip names what the next click will do: restore when the window is maximized,
            // maximize otherwise.
            ToolTip.SetToolTip((CheckBox) sender,
                               ((CheckBox) sender).Checked ? Lang.Get("main_tip_restore") : Lang.Get("main_tip_max"));
        }

        private void OnCloseClick( object sender, EventArgs args) {
            Close();
        }

        private void OnTrayShowClick( object o, EventArgs eventArgs) {
            ShowActivate();
        }

        private void OnTraySettingsClick( object o, EventArgs eventArgs) {
            // Centers on the form only when the form is visible and not minimized; otherwise, for
            // example when opened from the tray while hidden, it centers on the screen.
            using (var formPreferences = new FormPreferences{ StartPosition = Visible && WindowState != FormWindowState.Minimized
                                                                  ? FormStartPosition.CenterParent
                                                                  : FormStartPosition.CenterScreen}) {
                if (formPreferences.ShowDialog(this) == DialogResult.OK) {
                    Program.AppSettings.Assign(formPreferences.Settings);
                    Program.AppSettings.Save();
                    ConversionParameter.Instance.OutputDirectory =
                    Program.AppSettings.ConvertOutputDir;
                    formPreferences.RecorderSettings.Save();
                    PreferencesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void OnTrayAboutClick( object o, EventArgs eventArgs) {
            new FormAbout {
                StartPosition = Visible && WindowState != FormWindowState.Minimized
                                    ? FormStartPosition.CenterParent
                                    : FormStartPosition.CenterScreen
            }
            .ShowDialog(this);
        }

        private void OnTrayExitClick( object o, EventArgs eventArgs) {
            // _forceClose makes FormClosing skip the confirmation and tray hiding and set
            // AppExiting instead.
            _forceClose = true;
            Close();
        }

        private void OnNotifyIconDoubleClick( object o, EventArgs eventArgs) {
            ShowActivate();
        }

        private void FormMain_TextChanged( object o, EventArgs eventArgs) {
            // Keeps the tray icon's hover text equal to the window title.
            NotifyIcon.Text = Text;
        }

        private void FormMain_Load(object sender, EventArgs args) {
            if (Program.AppSettings.Hotkeys.Enabled) {
                // Each lambda picks one Keys property of SettingsHotkeys as a PropertyInfo, so
                // SetHotkeys can read these five values from the settings object for this window's
                // handle.
                SettingsHotkeys.SetHotkeys(Handle, new PropertyInfo[] {
                    ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingStart),
                    ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingStop),
                    ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingPause),
                    ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingMute),
                    ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingShowHideToolbar)
                }, Program.AppSettings.Hotkeys);
            }
        }

        /// <summary>
        /// When not forced and confirmation is on, Yes closes unless CloseToTray is set, in which
        /// case the window hides instead, and any other answer cancels. When confirmation is off,
        /// CloseToTray alone decides between hiding and closing.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs args) {
            if (!_forceClose) {
                if (Program.AppSettings.ConfirmOnClose) {
                    bool? dontAsk = false;
                    if (DialogResult.Yes == FormCloseSelector.Show(ref dontAsk, null)) {
                        // Only a dontAsk of exactly true turns confirmation off; false or null
                        // keeps it on.
                        Program.AppSettings.ConfirmOnClose = dontAsk != true;
                        if (Program.AppSettings.CloseToTray) {
                            args.Cancel = true;
                            Hide();
                        }
                    } else {
                        args.Cancel = true;
                    }
                } else {
                    if (Program.AppSettings.CloseToTray) {
                        args.Cancel = true;
                        this.Hide();
                    }
                }
            } else {
                AppExiting = true;
            }
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs args) {
            //Remove global hotkeys
            SettingsHotkeys.ResetHotkeys(Handle, true);
          
            try {
                // Creates the output directory if missing and stores its full path in settings. An
                // invalid path or a denied permission is swallowed, and the setting keeps its old
                // value.
                var outputDirInfo = new DirectoryInfo(ConversionParameter.Instance.OutputDirectory);
                new FileIOPermission(FileIOPermissionAccess.AllAccess, outputDirInfo.FullName).Demand();
                outputDirInfo.Create();
                Program.AppSettings.ConvertOutputDir = outputDirInfo.FullName;
            } catch {
            }

        }

        /// <summary>
        /// A null record is ignored. OnDoRecord(true) fires before recording starts and
        /// OnDoRecord(false) follows a failed start, so listeners can undo their preparations.
        /// LastRecord changes only on success.
        /// </summary>
        private void GoRecord( IRecord record) {
            if (record != null) {
                record.FileFormat = RecorderConfig.OutputVideoFileFormat;
                OnDoRecord?.Invoke(this, new DataEventArgs<bool>(true));
                if (RecordProcessor.StartRecording(record)) {
                    LastRecord = record;
                } else {
                    OnDoRecord?.Invoke(this, new DataEventArgs<bool>(false));
                }
            }
        }

        private void OnRecordButtonLanguageChanged(object sender, EventArgs args) {
            // A Tag that is not a StartButtonStatus, such as null before the first status is set,
            // is treated as Start.
            var status = _dropDownRecord.Tag as StartButtonStatus? ?? StartButtonStatus.Start;
            _dropDownRecord.Text = status == StartButtonStatus.Stop
                ? Lang.Get("RecRecordStop")
                : status == StartButtonStatus.Record ? Lang.Get("RecRecordRecord") : Lang.Get("RecRecordStart");
        }

        private void SetStartButtonStatus( StartButtonStatus st) {
            // Applies the change through InvokeIfRequired, so worker threads can call this too.
            this.InvokeIfRequired(false, new Action<UCDropDownButton, StartButtonStatus>(
                                             (button, status) => {
                                                 button.Text = status == StartButtonStatus.Stop
                                                                   ? Lang.Get("RecRecordStop")
                                                                   : status == StartButtonStatus.Record
                                                                         ? Lang.Get("RecRecordRecord")
                                                                         : Lang.Get("RecRecordStart");
                                                 // The stored status lets
                                                 // OnRecordButtonLanguageChanged rebuild the text
                                                 // after a language switch.
                                                 button.Tag = status;
                                                 button.NormalImage = status == StartButtonStatus.Stop
                                                                          ? Images.recording_record_stop
                                                                          : Images.recording_record.ScaleImage(
                                                                              new Size(16, 16));
                                             }), _dropDownRecord, st);
        }

        private void OnRecordingBusyChanged(object sender, DataEventArgs<bool> args) {
            // The record button stays disabled while recording is busy.
            _dropDownRecord.Enabled = !args.Data;
        }

        private void OnLastRecordChanged(object sender, DataEventArgs<IRecord> args) {
            // A null record unchecks every item whose Tag is an enumRecType; items with other tags
            // are left alone.
            if (args.Data == null) {
                _dropDownRecord.DropDownItems.OfType<ToolStripMenuItem>().Where(
                    menuItem => menuItem.Tag is enumRecType).ForEach(menuItem => menuItem.Checked = false);
            } else {
                // The type is read from LastRecord rather than args.Data. Only the item tagged
                // with that type gets checked.
                var lastRecType = LastRecord.RecOptions.RecordType;
                _dropDownRecord.DropDownItems.OfType<ToolStripMenuItem>().Where(
                    menuItem => menuItem.Tag is enumRecType).ForEach(menuItem => menuItem.Checked = (menuItem.Tag as enumRecType? ?? enumRecType.RecWindow) == lastRecType);
            }
        }

        private void OnAudioInputItemClick(object sender, EventArgs args) {
            if (sender is ToolStripMenuItem) {
                ToolStripMenuItem item = (ToolStripMenuItem) sender;
                
                // Works like a radio group: among the owner's menu items, only the clicked one
                // ends up checked.
                item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem => menuItem.Checked = menuItem == item);
                // The item's Tag becomes the audio input setting; a null Tag gives an empty
                // string.
                RecorderConfig.RecAudioInput = Convert.ToString(item.Tag);

                // Items tagged UsingAudioInput are enabled only while RecordEnv.UsingAudioInput is
                // nonzero. Tags that are not enumRecType count as RecWindow.
                _dropDownRecord.DropDownItems.OfType<ToolStripMenuItem>().Where(menuItem => (menuItem.Tag as enumRecType? ?? enumRecType.RecWindow) == enumRecType.UsingAudioInput).ForEach(menuItem => menuItem.Enabled = RecordEnv.UsingAudioInput != 0);
            }
        }
    }
}
