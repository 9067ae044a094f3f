/*
 * Builds the recorder page of the main window and ties it to the screen recorder. A fresh
 * RecordFiles list is bound to the grid, and the mode menus, audio menus and buttons are created.
 * A RecordPageContext and a RecordPageHandlers then receive the same controls and delegates, so
 * either can drive the page. Recorder callbacks reach the page through the context. A finished
 * output passes through CompleteRecordFile, which fills in size and duration and saves the whole
 * list through VidoeFileMgr. WndProc separately turns WM_HOTKEY messages into the HotKey event.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Media.FFMpeg;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        /// <summary>
        /// The click handlers of the recorded files' context menu
        /// (RecordPageHandlers.OnRecordGridMouseDown): play, convert, clear and open folder.
        /// </summary>
        private EventHandler _playRecordFileHandler;
        private EventHandler _convertRecordFileHandler;
        private EventHandler _clearRecordFilesHandler;
        private EventHandler _openRecordFolderHandler;

        /// <summary>
        /// Raised with the keys of a global hotkey registered by SettingsHotkeys.SetHotkeys.
        /// </summary>
        internal event KeyEventHandler HotKey;

        /// <summary>
        /// Every message, hotkey messages included, still goes on to base.WndProc after HotKey has
        /// been raised.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // This is the Win32 message number posted for a registered global hotkey.
            const int WM_HOTKEY = 0x0312;
            // The handler is copied to a local so an unsubscribe between the null test and the
            // call cannot leave it null. With no subscriber, the message is only passed on.
            var handler = HotKey;
            if (m.Msg == WM_HOTKEY && handler != null)
            {
                // lParam holds the modifiers (MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4) in its low word
                // and the virtual key in its high word.
                long lParam = m.LParam.ToInt64();
                // Worked example: Ctrl+Shift+F5 arrives with 0x74 in the high word and 6 in the
                // low word. So keys starts as Keys.F5 and gains Control and Shift, but not Alt.
                Keys keys = (Keys)((lParam >> 16) & 0xFFFF);
                if ((lParam & 1) != 0) keys |= Keys.Alt;
                if ((lParam & 2) != 0) keys |= Keys.Control;
                if ((lParam & 4) != 0) keys |= Keys.Shift;
                handler(this, new KeyEventArgs(keys));
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Builds the record page: the record button, whose drop-down holds the recording modes,
        /// and the audio input on top, the recorded files (RecordFiles, kept by VidoeFileMgr) and
        /// their buttons below. The handlers are those of RecordPageContext, and of its twin
        /// RecordPageHandlers for what the context lacks (the modes, the grid, the buttons, the
        /// recording state).
        /// </summary>
        private Control CreatePageMainFormRecord()
        {
            // A new list is made each time the page is built. The grid's DataSource, the
            // ListChanged subscription and the save in CompleteRecordFile all use this same
            // instance, so assigning a different list to RecordFiles later would leave the grid
            // and handler on the old one.
            RecordFiles = new SortableBindingList<VideoRecordFile>();
            // Both helpers get a reference back to the form. Most fields set on the context below
            // are copied from the page helper, so the two share one set of controls and callbacks.
            var context = new RecordPageContext { form = this };
            var page = new RecordPageHandlers { form = this };

            var panelPage = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
            };
            // The page has three rows: a 45-pixel top bar, the grid taking all remaining height,
            // and a 45-pixel button bar.
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panelPage.MouseDown += WFormBase.OnMouseDownHandler;
            panelPage.MouseMove += WFormBase.OnMouseMoveHandler;

            // Record button and audio input.
            var panelTop = new WImageFlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 5, 0, 5),
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Bottom,
            };
            panelTop.MouseDown += WFormBase.OnMouseDownHandler;
            panelTop.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelTop, 0, 0);

            _dropDownRecord = new UCDropDownButton
            {
                // The button repeats the last recording, the arrow opens the modes.
                SplitMode = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(132, 35),
                Padding = new Padding(6, 0, 4, 0),
                Margin = new Padding(0, 0, 10, 0),
                ForeColor = Color.FromArgb(205, 207, 210),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                DropDownMenu = new ContextMenuStrip { Font = GlobalFonts.Font12 },
            };
            // The split part calls OnRecordButtonMouseClick with null event arguments, so that
            // handler must not depend on its args.
            _dropDownRecord.ButtonClick += (sender, args) => page.OnRecordButtonMouseClick(sender, null);
            var dropDownAudio = new UCDropDownButton
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(0, 35),
                Padding = new Padding(6, 0, 4, 0),
                ForeColor = Color.FromArgb(205, 207, 210),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalImage = Images.recording_audio_input,
                DropDownMenu = new ContextMenuStrip { Font = GlobalFonts.Font12 },
            };
            panelTop.Controls.AddRange(new Control[] { _dropDownRecord, dropDownAudio });

            // The recording modes, tagged by their record type.
            context.toolStripMenuItemRecord1 = new ToolStripMenuItem(null, Images.recording_record_select, page.OnRecordRegionClick) { Tag = enumRecType.Region };
            context.toolStripMenuItemRecord2 = new ToolStripMenuItem(null, Images.recording_record_display, page.OnRecordFullscreenClick) { Tag = enumRecType.FullScreen };
            context.toolStripMenuItemRecord2.DropDownItems.AddRange(page.CreateScreenMenuItems());
            // The screen submenu is filled once here. It is then rebuilt from a fresh
            // page.CreateScreenMenuItems call each time it opens, rather than keeping the
            // build-time entries.
            context.toolStripMenuItemRecord2.DropDownOpening += (sender, args) => context.RefreshScreenItems(sender, page.CreateScreenMenuItems);
            // The around-mouse and audio modes get no click handler of their own. Recording is
            // chosen from their submenus, which have one entry per RecordEnv.PresetRegions or
            // RecordEnv.AudioFormats element, built by the page helper.
            context.toolStripMenuItemRecord3 = new ToolStripMenuItem(null, Images.recording_record_mouse) { Tag = enumRecType.AroundMouse };
            context.toolStripMenuItemRecord3.DropDownItems.AddRange(RecordEnv.PresetRegions.Select(page.CreatePresetSizeMenuItem).ToArray());
            context.toolStripMenuItemRecord4 = new ToolStripMenuItem(null, Images.recording_record_camera, page.OnRecordWebcamClick) { Tag = enumRecType.Webcam };
            context.toolStripMenuItemRecord5 = new ToolStripMenuItem(null, Images.recording_record_sound) { Tag = enumRecType.Audio };
            context.toolStripMenuItemRecord5.DropDownItems.AddRange(RecordEnv.AudioFormats.Select(page.CreateAudioFormatMenuItem).ToArray());
            _dropDownRecord.DropDownMenu.Items.AddRange(new ToolStripItem[]
            {
                context.toolStripMenuItemRecord1,
                context.toolStripMenuItemRecord2,
                context.toolStripMenuItemRecord3,
                context.toolStripMenuItemRecord4,
                context.toolStripMenuItemRecord5,
            });

            // The audio inputs, tagged by their input; the saved one is checked.
            context.toolStripMenuItemAudio1 = new ToolStripMenuItem(null, Images.recording_sound_none, OnAudioInputItemClick) { Tag = enumAudioInput.None };
            context.toolStripMenuItemAudio2 = new ToolStripMenuItem(null, Images.recording_sound, OnAudioInputItemClick) { Tag = enumAudioInput.System };
            context.toolStripMenuItemAudio3 = new ToolStripMenuItem(null, Images.recording_sound, OnAudioInputItemClick) { Tag = enumAudioInput.Microphone };
            context.toolStripMenuItemAudio4 = new ToolStripMenuItem(null, Images.recording_sound, OnAudioInputItemClick) { Tag = enumAudioInput.Both };
            dropDownAudio.DropDownMenu.Items.AddRange(new ToolStripItem[]
            {
                context.toolStripMenuItemAudio1,
                context.toolStripMenuItemAudio2,
                context.toolStripMenuItemAudio3,
                context.toolStripMenuItemAudio4,
            });
            // Convert.ToString on an enum Tag yields its member name, so
            // RecorderConfig.RecAudioInput is compared as a name such as "Microphone". If it
            // matches no item, no item is checked.
            dropDownAudio.DropDownItems.OfType<ToolStripMenuItem>()
                .ForEach(item => item.Checked = Convert.ToString(item.Tag) == RecorderConfig.RecAudioInput);

            // The recorded files. Only a rename edits a cell (a name).
            var dataGridView = new WImageDataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                ReadOnly = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                BackgroundColor = Color.FromArgb(72, 84, 100),
                ForeColor = Color.FromArgb(205, 207, 210),
                ColumnHeadersHeight = 36,
            };
            // The grid and row template are editable, but EditMode is EditProgrammatically, so a
            // cell only enters editing when code starts it. Size and Duration stay read-only, so
            // only FileName can be renamed.
            dataGridView.RowTemplate.ReadOnly = false;
            dataGridView.DefaultCellStyle.BackColor = Color.FromArgb(72, 84, 100);
            dataGridView.DefaultCellStyle.SelectionBackColor = Color.FromArgb(28, 163, 233);
            // AutoGenerateColumns is off, so these three columns, bound by property name, are the
            // only ones. They get no header text here; page.UpdateColumnHeaders runs at the end of
            // this method.
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "FileName", FillWeight = 60 });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Size", FillWeight = 20, ReadOnly = true });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Duration", FillWeight = 20, ReadOnly = true });
            dataGridView.DataSource = RecordFiles;
            dataGridView.CellFormatting += page.OnRecordGridCellFormatting;
            // A rename is committed through RecordFiles_CellParsing. Mono's grid never raises
            // CellParsing: the typed name is handed on while the edit is validated.
            dataGridView.CellValidating += (sender, args) =>
            {
                // CellValidating also fires when the current cell merely moves without any edit.
                // The edit-mode test keeps those moves from being handed on as renames.
                if (dataGridView.IsCurrentCellInEditMode)
                {
                    RecordFiles_CellParsing(sender, new DataGridViewCellParsingEventArgs(args.RowIndex, args.ColumnIndex,
                        args.FormattedValue, typeof(string), dataGridView.CurrentCell.InheritedStyle));
                }
            };
            dataGridView.CellDoubleClick += dgvRecordFiles_CellDoubleClick;
            dataGridView.MouseDown += page.OnRecordGridMouseDown;
            dataGridView.KeyDown += page.OnRecordGridKeyDown;
            dataGridView.SelectionChanged += page.OnRecordGridSelectionChanged;
            panelPage.Controls.Add(dataGridView, 0, 1);
            // The handler is subscribed on the list itself, so additions, removals and item
            // changes made through RecordFiles by any code reach the page helper.
            RecordFiles.ListChanged += page.OnRecordFilesListChanged;
            _playRecordFileHandler = dgvRecordFilesMenuTsmPlay_Click;
            _convertRecordFileHandler = dgvRecordFilesMenuTsmConvert_Click;
            _clearRecordFilesHandler = dgvRecordFilesMenuTsmClear_Click;
            _openRecordFolderHandler = dgvRecordFilesMenuTsmOpenFolder_Click;

            // The buttons of the recorded files.
            var panelButtons = new WImageFlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 5, 0, 5),
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top,
            };
            panelButtons.MouseDown += WFormBase.OnMouseDownHandler;
            panelButtons.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelButtons, 0, 2);

            btRemoveSelectedRecord = new WImageButtonDefault
            {
                Dock = DockStyle.None,
                NormalImage = Images.remove_selected_normal,
                HoverImage = Images.remove_selected_hover,
                DownImage = Images.remove_selected_down,
            };
            btRemoveSelectedRecord.Click += page.OnRemoveSelectedRecordClick;
            btConvertRecord = new WImageButtonDefault
            {
                Dock = DockStyle.None,
                NormalImage = Images.menu_convert_normal,
                HoverImage = Images.menu_convert_hover,
            };
            btConvertRecord.Click += page.OnConvertRecordClick;
            btOpenFolder = new WImageButtonDefault
            {
                Dock = DockStyle.None,
                NormalImage = Images.menu_folder_normal,
                HoverImage = Images.menu_folder_hover,
                DownImage = Images.menu_folder_down,
            };
            btOpenFolder.Click += page.OnOpenRecordFolderClick;
            btPlayRecord = new WImageButtonDefault
            {
                Dock = DockStyle.None,
                NormalImage = Images.play_normal,
                HoverImage = Images.play_hover,
                DownImage = Images.play_down,
            };
            btPlayRecord.Click += page.OnPlayRecordClick;
            // The flow panel lays the buttons out left to right in this order: remove, convert,
            // open folder, play.
            panelButtons.Controls.AddRange(new Control[] { btRemoveSelectedRecord, btConvertRecord, btOpenFolder, btPlayRecord });

            // The tray icon blinks while recording.
            var timerRefreshIcon = new System.Timers.Timer(500) { SynchronizingObject = this };
            // SynchronizingObject makes Elapsed run on this form's thread, so the handler can
            // touch controls. The timer is created stopped and is only handed to the page helper
            // and the context here.
            timerRefreshIcon.Elapsed += page.OnRefreshIconTimerElapsed;

            // These page fields must be set before the context fields below, which copy the
            // delegate values as they stand at that moment. A page field assigned later would
            // leave the matching context field null.
            page.DoRecord = GoRecord;
            page.RecordRegion = page.StartRegionRecord;
            page.RecordFullscreen = page.StartFullscreenRecord;
            page.RecordAroundMouse = page.StartAroundMouseRecord;
            page.RecordAudio = page.StartAudioRecord;
            page.RecordWebcam = () =>
            {
                // While a recording runs, choosing the webcam does nothing. Otherwise the webcam
                // toolbar opens with a null argument.
                if (!RecordProcessor.IsRecording)
                {
                    FormRecordToolbarWebcam.ShowForm(null);
                }
            };
            page.RemoveSelectedItems = page.RemoveSelectedRecordFiles;
            page.RenameSelectedItem = page.RenameSelectedRecordFile;
            page.SetButtons = page.UpdateRecordButtons;
            page.SetStartButtonStatus = SetStartButtonStatus;
            page.dataGridView = dataGridView;
            page.dropDownAudio = dropDownAudio;
            page.timerRefreshIcon = timerRefreshIcon;

            context.RecordRegion = page.RecordRegion;
            context.RecordFullscreen = page.RecordFullscreen;
            context.SetButtons = page.SetButtons;
            context.SetStartButtonStatus = page.SetStartButtonStatus;
            // The context gets the very grid, audio button and timer the page helper holds, so
            // both act on the same controls.
            context.dataGridView = dataGridView;
            context.dropDownAudio = dropDownAudio;
            context.timerRefreshIcon = timerRefreshIcon;
            context.LoadText = context.ApplyLanguageTexts;
            context.onHotKey = context.HotKeyPressed;
            // A webcam recording is started by its own toolbar; it becomes the last recording.
            context.webcamRecordFormOnRecordStarted = FormMain_Activated;
            context.OnRecStart = page.OnRecordStarted;
            context.OnRecResumed = page.OnRecordStarted;
            // The recorder's elapsed milliseconds are dropped; only the recording id reaches the
            // context.
            context.OnRecRecording = (id, millisecond) => context.RecRecording(id);
            context.OnRecPaused = page.OnRecordPaused;
            // An error ends the page's recording state the same way a stop does, through
            // OnRecordStopped.
            context.OnRecError = page.OnRecordStopped;
            context.OnRecStopping = context.RecStopped;
            // Progress for an output file is applied to its grid entry through
            // this.InvokeIfRequired, keyed by the output path.
            context.OnRecProcessing = (id, outputFile, percent) =>
                this.InvokeIfRequired(() => UpdateRecordFileProgress(outputFile, percent));
            // Completion is handled in two parts. First CompleteRecordFile updates the file's grid
            // entry and the saved list, then the context's own RecCompleted runs with the same id,
            // type and output file.
            context.OnRecCompleted = (id, type, outputFile) =>
            {
                this.InvokeIfRequired(() => CompleteRecordFile(outputFile));
                context.RecCompleted(id, type, outputFile);
            };

            OnDoRecord += OnRecordingBusyChanged;
            LastRecordChanged += OnLastRecordChanged;
            Load += context.PageLoad;
            FormClosed += context.PageClosed;
            // Lang.CurrentLanguageChanged is reached through the type, so it outlives this form.
            // Both handlers are removed again when the form closes, so a closed form stops
            // receiving language changes.
            Lang.CurrentLanguageChanged += page.OnLanguageChanged;
            Lang.CurrentLanguageChanged += OnRecordButtonLanguageChanged;
            FormClosed += (sender, args) =>
            {
                Lang.CurrentLanguageChanged -= page.OnLanguageChanged;
                Lang.CurrentLanguageChanged -= OnRecordButtonLanguageChanged;
            };

            // The final set-up runs only after the grid and buttons exist, because column headers,
            // button states and texts are applied to those controls.
            SetStartButtonStatus(StartButtonStatus.Record);
            context.PageCreated(panelPage, EventArgs.Empty);
            page.UpdateColumnHeaders();
            page.UpdateRecordButtons();
            LoadTextRecord();
            return panelPage;
        }

        /// <summary>
        /// A recording's output is ready: its entry gets the file's size and duration, can be
        /// played, converted and renamed, and the list is saved.
        /// </summary>
        private void CompleteRecordFile(string outputFile)
        {
            // A new entry is built for the path and marked operable, which FormPlayer.CanPlay
            // requires. A missing file still gets an entry, only without size or duration.
            var file = new RecordAVFile(outputFile) { CanOperate = true };
            if (file.Exists)
            {
                // A negative duration means unknown and shows as empty. One microsecond is ten
                // TimeSpan ticks, so 90,000,000 becomes 900,000,000 ticks and shows as "00:01:30".
                long microseconds = CommonClass.GetMediaDuration(outputFile);
                file.Size = FormatRecordFileSize(new FileInfo(outputFile).Length);
                file.Duration = microseconds < 0 ? string.Empty : TimeSpan.FromTicks(microseconds * 10).ToString(@"hh\:mm\:ss");
            }
            // After UpdateRecordFile is given this entry, the Data of every entry in RecordFiles
            // is saved, not just this file's.
            UpdateRecordFile(file);
            VidoeFileMgr.SaveFileInfo(RecordFiles.Select(recordFile => recordFile.Data).ToList());
        }

        /// <summary>
        /// The size as the list shows and sorts it (VideoRecordFile.SizeOrDurationComparerAsc),
        /// e.g. "1.5 MB".
        /// </summary>
        private static string FormatRecordFileSize(long length)
        {
            // The value is divided by 1024 until it drops below 1024 or the unit reaches TB. For
            // example, 1,572,864 bytes becomes 1536 after one step and 1.5 after two, leaving the
            // unit two steps above B.
            double size = length;
            var unit = MathExt.FormatFileSizeUnit.B;
            while (size >= 1024 && unit < MathExt.FormatFileSizeUnit.TB)
            {
                size /= 1024;
                unit++;
            }
            // "0.##" keeps at most two decimals and drops trailing zeros, and InvariantCulture
            // always gives a dot separator. The unit is printed by its enum member name.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", size, unit);
        }
    }
}
