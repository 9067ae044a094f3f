/*
 * Runs the main form's recording page. It loads saved recordings into the form's list, restores
 * the last recording setup from saved configuration, and shows recorder progress in the UI.
 * RecordPageContext holds the page's controls, delegates and handlers. PageLoad subscribes the
 * recorder events, the webcam toolbar event and the form's hot key, and PageClosed removes them,
 * so the two must stay paired. When a recording stops, a placeholder entry showing "processing 0%"
 * is inserted at the top of RecordFiles. Progress events rewrite that entry's size and duration
 * text, matched by full path, and completion re-enables the record controls.
 */
namespace Zenvitor.VideoConverter
{
    using Zenvitor.CommUtilities;
    using Zenvitor.Infrastructure;
    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.Infrastructure.Utility;
    using Zenvitor.ScreenRecorder;
    using Zenvitor.Utils;
    using Zenvitor.Utils.Record;
    using Zenvitor.VideoConverter.Controls.WControl;
    using Zenvitor.VideoConverter.Model;
    using Zenvitor.VideoConverter.SubForm;
    using Zenvitor.VideoConverter.WControl;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    internal partial class FormMain : WFormPlayerBase
    {
        /// <summary>
        /// Shared logger. Every entry is written through RecordPageLogPrefix, so callers always
        /// pass the class name, an event tag and a message.
        /// </summary>
        private static ILog AnotarLogger = LogManager.GetLogger("Zenvitor.VideoConverter.FormMain");

        /// <summary>
        /// Format with three slots, filled in this file with "FormMain", an event tag such as
        /// "Event.OnRecProcessing", and the message text.
        /// </summary>
        private const string RecordPageLogPrefix = "Method: 'Control CreatePageMainFormRecord()'. {0}, {1}, {2}";

        /// <summary>
        /// A null choice collapses to false before it reaches Delete, so only an explicit true
        /// passes true.
        /// </summary>
        private static void DeleteRecordFile(VideoRecordFile file, bool? deleteFile)
        {
            file.Delete(deleteFile ?? false);
        }

        /// <summary>
        /// Builds a RecordAVFile from the path only to get a FullPath to match against. It writes
        /// the same localized "processing N%" text into both Size and Duration; for example,
        /// percent 40 gives "&lt;processing text&gt; 40%". CanOperate comes from this freshly built
        /// object and replaces the entry's value in UpdateRecordFile.
        /// </summary>
        private void UpdateRecordFileProgress(string outputFile, int percent)
        {
            // An empty or null path is logged and ignored, so no list entry changes.
            if (string.IsNullOrEmpty(outputFile))
            {
                AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.OnRecProcessing", "OnRecProcessing got empty output file path.");
                return;
            }

            RecordAVFile file = new RecordAVFile(outputFile);
            // An empty FileName is taken as an unusable path and falls through to the error log
            // below.
            if (file.FileName != "")
            {
                file.Duration = file.Size = string.Format("{0} {1}%", Lang.Get("RecRecordProcessing", false, false), percent);
                UpdateRecordFile(file);
                return;
            }

            AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.OnRecProcessing",
                string.Format("OnRecProcessing got wrong file name, full path: {0}.", outputFile));
        }

        private void UpdateRecordFile(RecordAVFile file)
        {
            // string.Equals compares ordinally and is case-sensitive, so the path must match
            // exactly. If duplicates exist, every matching entry is updated and then has Update
            // called on it.
            RecordFiles
                .Where(recordFile => string.Equals(file.FullPath, recordFile.Data.FullPath))
                .ForEach(recordFile =>
                {
                    recordFile.Data.Size = file.Size;
                    recordFile.Data.Duration = file.Duration;
                    recordFile.Data.CanOperate = file.CanOperate;
                    recordFile.Update();
                });
        }

        /// <summary>
        /// Gathers the recording page's controls, callbacks and recorder handlers so the handlers
        /// share one state. No reference field is assigned here, so the code that builds the page
        /// must fill all of them before any handler runs.
        /// </summary>
        private sealed class RecordPageContext
        {
            public FormMain form;
            public Action RecordRegion;
            public Action<string> RecordFullscreen;
            public WImageDataGridView dataGridView;
            public Action SetButtons;
            public Action<StartButtonStatus> SetStartButtonStatus;
            /// <summary>
            /// Started in StartRefreshIconTimer, stopped in AddStoppedRecordFile, and disposed in
            /// PageClosed; it must not be restarted after PageClosed.
            /// </summary>
            public System.Timers.Timer timerRefreshIcon;
            /// <summary>
            /// Reset to zero each time a recording stops, together with stopping the icon timer.
            /// </summary>
            public long refreshIconTick;
            public UCDropDownButton dropDownAudio;
            /// <summary>
            /// Stored delegate instances are kept so PageClosed can remove the exact objects
            /// PageLoad added; removing a newly created delegate would leave the original
            /// subscribed.
            /// </summary>
            public Rec.onStartEventHandler OnRecStart;
            public Rec.onRecordingEventHandler OnRecRecording;
            public Rec.onErrorEventHandler OnRecError;
            public Rec.onPausedEventHandler OnRecPaused;
            public Rec.onResumeEventHandler OnRecResumed;
            public Rec.onStoppingEventHandler OnRecStopping;
            public Rec.onStoppedEventHandler OnRecStopped;
            public Rec.onProcessingEventHandler OnRecProcessing;
            public Rec.onCompletedEventHandler OnRecCompleted;
            public EventHandler webcamRecordFormOnRecordStarted;
            public KeyEventHandler onHotKey;
            public ToolStripMenuItem toolStripMenuItemRecord1;
            public ToolStripMenuItem toolStripMenuItemRecord2;
            public ToolStripMenuItem toolStripMenuItemRecord3;
            public ToolStripMenuItem toolStripMenuItemRecord4;
            public ToolStripMenuItem toolStripMenuItemRecord5;
            public ToolStripMenuItem toolStripMenuItemAudio1;
            public ToolStripMenuItem toolStripMenuItemAudio2;
            public ToolStripMenuItem toolStripMenuItemAudio3;
            public ToolStripMenuItem toolStripMenuItemAudio4;
            public Action LoadText;

            /// <summary>
            /// The id is ignored. The call is marshalled through InvokeIfRequired so the timer is
            /// started from the form's thread.
            /// </summary>
            internal void RecRecording(string id)
            {
                form.InvokeIfRequired(new Action(StartRefreshIconTimer), new object[0]);
            }

            internal void StartRefreshIconTimer()
            {
                timerRefreshIcon.Start();
            }

            /// <summary>
            /// Only outputFile is used; the stop type and the elapsed milliseconds are ignored. The
            /// work is marshalled onto the form's thread because it changes controls and
            /// RecordFiles.
            /// </summary>
            internal void RecStopped(string id, enumRecStopType type, string outputFile, long millisecond)
            {
                form.InvokeIfRequired(new Action(() => AddStoppedRecordFile(outputFile)), new object[0]);
            }

            internal void AddStoppedRecordFile(string outputFile)
            {
                // The record drop-down stays disabled from stop until RestoreRecordButtons runs on
                // completion, so no new recording can be picked while the file is processed.
                form._dropDownRecord.Enabled = false;
                timerRefreshIcon.Stop();
                refreshIconTick = 0L;
                // Puts the tray icon back to the form's own icon once the refresh timer has
                // stopped.
                form.NotifyIcon.Icon = form.Icon;
                try
                {
                    RecordAVFile file = new RecordAVFile(outputFile);
                    // Index 0 keeps the newest recording first. The entry starts at 0% with
                    // CanOperate false, so it cannot be operated on until later updates replace
                    // these values.
                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        file.Size = string.Format("{0} 0%", Lang.Get("RecRecordProcessing", false, false));
                        file.Duration = string.Format("{0} 0%", Lang.Get("RecRecordProcessing", false, false));
                        file.CanOperate = false;
                        form.RecordFiles.Insert(0, new VideoRecordFile(file));
                    }
                    else
                    {
                        AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.OnRecStopping",
                            string.Format("OnRecStopped got wrong file name, full path: {0}.", outputFile));
                    }
                }
                catch (Exception ex)
                {
                    AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.OnRecStopping",
                        string.Format("Error in creating new rec file, {0}.", ex.Message));
                }
            }

            /// <summary>
            /// Ignores its arguments and marshals the restore of the record controls onto the
            /// form's thread.
            /// </summary>
            internal void RecCompleted(string id, enumRecStopType type, string file)
            {
                form.InvokeIfRequired(new Action(RestoreRecordButtons), new object[0]);
            }

            internal void RestoreRecordButtons()
            {
                // The start button is enabled only when LastRecord exists; otherwise it is shown
                // as disabled.
                SetStartButtonStatus(form.LastRecord == null ? StartButtonStatus.Disabled : StartButtonStatus.Enabled);
                form._dropDownRecord.Enabled = true;
                // Simulates a click on the top-frame record button, which runs that button's click
                // handlers.
                form._btTopFrameRecord.PerformClick();
            }

            internal void HotKeyPressed(object sender, KeyEventArgs args)
            {
                // Keys are ignored while hot keys are off in settings. BeginInvoke queues the
                // handling, so the caller that raised HotKey does not wait for it.
                if (Program.AppSettings.Hotkeys.Enabled)
                {
                    form.BeginInvokeIfRequired(new Action<Keys>(HandleHotKey), new object[] { args.KeyData });
                }
            }

            /// <summary>
            /// Checks run in a fixed order and the first match wins. If two settings share a key,
            /// start beats stop, stop beats pause, and pause beats toolbar toggling. An unmatched
            /// key does nothing.
            /// </summary>
            internal void HandleHotKey(Keys key)
            {
                if (key == Program.AppSettings.Hotkeys.RecordingStart)
                {
                    RecordRegion();
                    return;
                }
                if (key == Program.AppSettings.Hotkeys.RecordingStop)
                {
                    RecordProcessor.StopRecording();
                    return;
                }
                if (key == Program.AppSettings.Hotkeys.RecordingPause)
                {
                    RecordProcessor.PauseOrResume();
                    return;
                }
                if (key == Program.AppSettings.Hotkeys.RecordingShowHideToolbar)
                {
                    RecordProcessor.ShowOrHideToolbar();
                }
            }

            internal void RefreshButtons(object sender, EventArgs args)
            {
                SetButtons();
            }

            /// <summary>
            /// The order matters: scale the grid for DPI, refresh audio items, load files and the
            /// last record, then subscribe to events. Convert.ToInt32 rounds half to even; at dpiY
            /// 1.25 the header is 45 and rows are 75.
            /// </summary>
            internal void PageLoad(object sender, EventArgs args)
            {
                float dpiX, dpiY;
                DpiEx.RefreshDpi(sender as Control, out dpiX, out dpiY);
                dataGridView.ColumnHeadersHeight = Convert.ToInt32(36f * dpiY);
                dataGridView.RowTemplate.Height = Convert.ToInt32(60f * dpiY);

                RefreshAudioInputItems();
                // The audio-only record item is enabled only when the current audio input is
                // something other than None.
                toolStripMenuItemRecord5.Enabled = RecordEnv.UsingAudioInput != enumAudioInput.None;

                RecordFiles_Load();

                LoadLastRecord();

                // Each subscription is removed one-for-one in PageClosed; running PageLoad twice
                // would subscribe every handler twice.
                Rec.onStart += OnRecStart;
                Rec.onRecording += OnRecRecording;
                Rec.onError += OnRecError;
                Rec.onPaused += OnRecPaused;
                Rec.onResume += OnRecResumed;
                Rec.onStopping += OnRecStopping;
                Rec.onStopped += OnRecStopped;
                Rec.onProcessing += OnRecProcessing;
                Rec.onCompleted += OnRecCompleted;
                FormRecordToolbarWebcam.OnRecordStarted += webcamRecordFormOnRecordStarted;
                form.HotKey += onHotKey;
            }

            private void RefreshAudioInputItems()
            {
                // Finds the None item by tag. SingleOrDefault returns null if no item is tagged
                // None and throws if more than one is.
                ToolStripMenuItem menuItemNone = dropDownAudio.DropDownItems.OfType<ToolStripMenuItem>()
                    .SingleOrDefault(menuItem => (menuItem.Tag as enumAudioInput?) == enumAudioInput.None);

                // Only items tagged with enumAudioInput are touched. Each is enabled only if its
                // devices exist and its name appears in RecordEnv.AudioInputs; for example, with
                // no recording device the Microphone and Both items are disabled.
                dropDownAudio.DropDownItems.OfType<ToolStripMenuItem>()
                    .Where(menuItem => menuItem.Tag is enumAudioInput)
                    .ForEach(menuItem =>
                    {
                        // The fallback to None cannot be reached, because the filter above already
                        // guarantees the tag is an enumAudioInput.
                        enumAudioInput input = (menuItem.Tag as enumAudioInput?) ?? enumAudioInput.None;
                        switch (input)
                        {
                            case enumAudioInput.None:
                                menuItem.Enabled = RecordEnv.AudioInputs.Contains(enumAudioInput.None.ToString());
                                break;
                            case enumAudioInput.System:
                                menuItem.Enabled = RecordEnv.HasPlaybackDevice
                                    && RecordEnv.AudioInputs.Contains(enumAudioInput.System.ToString());
                                ResetAudioInputIfDisabled(menuItem, enumAudioInput.System, menuItemNone);
                                break;
                            case enumAudioInput.Microphone:
                                menuItem.Enabled = RecordEnv.HasRecordingDevice
                                    && RecordEnv.AudioInputs.Contains(enumAudioInput.Microphone.ToString());
                                ResetAudioInputIfDisabled(menuItem, enumAudioInput.Microphone, menuItemNone);
                                break;
                            case enumAudioInput.Both:
                                menuItem.Enabled = RecordEnv.HasPlaybackDevice && RecordEnv.HasRecordingDevice
                                    && RecordEnv.AudioInputs.Contains(enumAudioInput.Both.ToString());
                                ResetAudioInputIfDisabled(menuItem, enumAudioInput.Both, menuItemNone);
                                break;
                        }
                    });
            }

            /// <summary>
            /// If the configured input's item just became disabled, the setting falls back to None
            /// and the check moves to the None item. If there is no None item, only the setting
            /// changes.
            /// </summary>
            private static void ResetAudioInputIfDisabled(ToolStripMenuItem menuItem, enumAudioInput input, ToolStripMenuItem menuItemNone)
            {
                if (!menuItem.Enabled && RecorderConfig.RecAudioInput == input.ToString())
                {
                    menuItem.Checked = false;
                    RecorderConfig.RecAudioInput = enumAudioInput.None.ToString();
                    if (menuItemNone != null)
                    {
                        menuItemNone.Checked = true;
                    }
                }
            }

            /// <summary>
            /// Appends each stored file, wrapped in VideoRecordFile, in the order LoadFileInfo
            /// returns them, after whatever RecordFiles already holds.
            /// </summary>
            private void RecordFiles_Load()
            {
                VidoeFileMgr.LoadFileInfo()
                    .Select(file => new VideoRecordFile(file))
                    .ForEach(form.RecordFiles.Add);
            }

            /// <summary>
            /// Rebuilds LastRecord from the saved type. A type value that matches no case leaves
            /// record null. Region and around-mouse sizes come from the saved string. Full screen
            /// always uses the primary screen's bounds, and audio uses the saved format.
            /// </summary>
            private void LoadLastRecord()
            {
                IRecord record = null;
                switch ((enumRecType)RecorderConfig.RecLastRecordType)
                {
                    case enumRecType.Region:
                        record = RecordFactory.CreateRecord(enumRecType.Region);
                        record.RecOptions.RecordRect = CaptureRegionProcessor.RegionFromStr(RecorderConfig.RecLastRecordRegion);
                        // A width or height of zero or less is treated as a failed parse, so the
                        // record is discarded.
                        if (record.RecOptions.RecordRect.Width <= 0 || record.RecOptions.RecordRect.Height <= 0)
                        {
                            AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                string.Format("Failed to parse last recgion, region, {0}.", RecorderConfig.RecLastRecordRegion));
                            record = null;
                        }
                        break;
                    case enumRecType.FullScreen:
                        record = RecordFactory.CreateRecord(enumRecType.FullScreen);
                        record.RecOptions.RecordRect = Screen.PrimaryScreen.Bounds;
                        break;
                    case enumRecType.AroundMouse:
                        record = RecordFactory.CreateRecord(enumRecType.AroundMouse);
                        record.RecOptions.RecordRect = CaptureRegionProcessor.RegionFromStr(RecorderConfig.RecLastRecordRegion);
                        if (record.RecOptions.RecordRect.Width <= 0 || record.RecOptions.RecordRect.Height <= 0)
                        {
                            AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                string.Format("Failed to parse last recgion, around mouse, {0}.", RecorderConfig.RecLastRecordRegion));
                            record = null;
                        }
                        break;
                    case enumRecType.Webcam:
                        record = RecordFactory.CreateRecord(enumRecType.Webcam);
                        break;
                    case enumRecType.Audio:
                        record = RecordFactory.CreateRecord(enumRecType.Audio);
                        record.RecOptions.AudioFormat = RecorderConfig.RecLastRecordAudioFormat;
                        break;
                }

                // With no usable record, LastRecord keeps its previous value and no menu item is
                // checked.
                if (record == null)
                {
                    return;
                }

                form.LastRecord = record;
                AnotarLogger.InfoFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                    string.Format("Loaded last record, {0}, {1}.", form.LastRecord.RecOptions.RecordType.ToString(), form.LastRecord.RecOptions.RecordRect.ToString()));

                // Syncs the record drop-down's checked items with the record just loaded; other
                // record types need no syncing.
                switch (form.LastRecord.RecOptions.RecordType)
                {
                    case enumRecType.AroundMouse:
                        try
                        {
                            // The size lookup compares each sub-item's Size tag, with untagged
                            // items counting as Size.Empty. For example, a saved 640x480 region
                            // checks the item tagged 640x480. With no match the code only warns
                            // and keeps the record.
                            ToolStripMenuItem aroundMouseItem = form._dropDownRecord.DropDownItems.OfType<ToolStripMenuItem>()
                                .SingleOrDefault(menuItem => (menuItem.Tag as enumRecType?) == enumRecType.AroundMouse);
                            Size size = form.LastRecord.RecOptions.RecordRect.Size;
                            bool found = false;
                            if (aroundMouseItem != null)
                            {
                                ToolStripMenuItem sizeItem = aroundMouseItem.DropDownItems.OfType<ToolStripMenuItem>()
                                    .FirstOrDefault(item => ((item.Tag as Size?) ?? Size.Empty) == size);
                                if (sizeItem != null)
                                {
                                    sizeItem.Checked = found = true;
                                }
                            }
                            if (!found)
                            {
                                AnotarLogger.WarnFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                    string.Format("Last around mouse sizenot found, {0}.", size.ToString()));
                            }
                        }
                        catch (Exception ex)
                        {
                            AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                string.Format("Error in finding around mouse menu item, {0}.", ex.Message));
                        }
                        break;
                    case enumRecType.Audio:
                        try
                        {
                            // The format must equal a sub-item's Text exactly. If found, it
                            // becomes RecordEnv.UsingAudioFormat.
                            ToolStripMenuItem audioItem = form._dropDownRecord.DropDownItems.OfType<ToolStripMenuItem>()
                                .SingleOrDefault(menuItem => (menuItem.Tag as enumRecType?) == enumRecType.Audio);
                            string format = form.LastRecord.RecOptions.AudioFormat;
                            bool found = false;
                            if (audioItem != null)
                            {
                                ToolStripMenuItem formatItem = audioItem.DropDownItems.OfType<ToolStripMenuItem>()
                                    .FirstOrDefault(item => item.Text == format);
                                if (formatItem != null)
                                {
                                    formatItem.Checked = found = true;
                                }
                            }
                            if (found)
                            {
                                RecordEnv.UsingAudioFormat = format;
                            }
                            else
                            {
                                AnotarLogger.WarnFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                    string.Format("Last audio format not found, {0}, changed to mp3.", format));
                                // When the saved format is not found, both LastRecord and the
                                // saved setting become "MP3". UsingAudioFormat is left unchanged
                                // and no format item is checked.
                                form.LastRecord.RecOptions.AudioFormat = RecorderConfig.RecLastRecordAudioFormat = "MP3";
                            }
                        }
                        catch (Exception ex)
                        {
                            AnotarLogger.ErrorFormat(RecordPageLogPrefix, "FormMain", "Event.Load.LoadLastRecord",
                                string.Format("Error in finding audio format menu item, {0}.", ex.Message));
                        }
                        break;
                }
            }

            internal void PageClosed(object sender, FormClosedEventArgs args)
            {
                // Stops a running recording before unsubscribing, so its stop events are raised
                // while the handlers are still attached.
                if (RecordProcessor.IsRecording)
                {
                    RecordProcessor.StopRecording();
                }
                Rec.onStart -= OnRecStart;
                Rec.onRecording -= OnRecRecording;
                Rec.onError -= OnRecError;
                Rec.onPaused -= OnRecPaused;
                Rec.onResume -= OnRecResumed;
                Rec.onStopping -= OnRecStopping;
                Rec.onStopped -= OnRecStopped;
                Rec.onProcessing -= OnRecProcessing;
                Rec.onCompleted -= OnRecCompleted;
                FormRecordToolbarWebcam.OnRecordStarted -= webcamRecordFormOnRecordStarted;
                form.HotKey -= onHotKey;
                // Disposing the timer after the unsubscriptions means nothing left here will start
                // it again.
                timerRefreshIcon.Dispose();
            }

            /// <summary>
            /// Each menu text comes from a localized key looked up by Lang.Get on every call, so
            /// calling this again after a language change refreshes all ten texts.
            /// </summary>
            internal void ApplyLanguageTexts()
            {
                toolStripMenuItemRecord1.Text = Lang.Get("RecCommRegion", false, false);
                toolStripMenuItemRecord2.Text = Lang.Get("RecCommRegionFullScreen", false, false);
                toolStripMenuItemRecord3.Text = Lang.Get("RecRecordAroundMouse", false, false);
                toolStripMenuItemRecord4.Text = Lang.Get("RecRecordWebCamera", false, false);
                toolStripMenuItemRecord5.Text = Lang.Get("RecRecordOnlyAudio", false, false);
                toolStripMenuItemAudio1.Text = Lang.Get("RecRecordNone", false, false);
                toolStripMenuItemAudio2.Text = Lang.Get("RecRecordSystemSound", false, false);
                toolStripMenuItemAudio3.Text = Lang.Get("RecRecordMicrophone", false, false);
                toolStripMenuItemAudio4.Text = Lang.Get("RecRecordSysSoundAndMicrophone", false, false);
                dropDownAudio.Text = Lang.Get("RecRecordAudioInput", false, false);
            }

            internal void PageCreated(object sender, EventArgs args)
            {
                // Subscribes to language changes and applies the text once now. Every later change
                // reruns LoadText through LanguageChanged.
                Lang.CurrentLanguageChanged += new Lang.CurrentLanguageChangedEventHandler(LanguageChanged);
                LoadText();
            }

            internal void LanguageChanged(object sender, EventArgs args)
            {
                LoadText();
            }

            /// <summary>
            /// Works like a radio group: only the clicked item among its siblings stays checked,
            /// then full-screen recording starts on that screen's device name. Senders that are not
            /// menu items are ignored.
            /// </summary>
            internal void ScreenItemClick(object sender, Screen screen)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                if (item != null)
                {
                    item.Owner.Items.OfType<ToolStripMenuItem>()
                        .ForEach(menuItem => menuItem.Checked = menuItem == item);
                    RecordFullscreen(screen.DeviceName);
                }
            }

            /// <summary>
            /// Rebuilds the submenu from scratch on each call, so it lists the screens returned at
            /// that moment. The sender must be a ToolStripMenuItem, or the cast throws
            /// InvalidCastException.
            /// </summary>
            internal void RefreshScreenItems(object sender, Func<ToolStripItem[]> getScreenItems)
            {
                ((ToolStripMenuItem)sender).DropDownItems.Clear();
                ((ToolStripMenuItem)sender).DropDownItems.AddRange(getScreenItems());
            }
        }
    }
}
