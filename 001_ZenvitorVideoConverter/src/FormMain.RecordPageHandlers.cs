/*
 * Runs the recording page of the main form. The record button, the audio-format menu and the
 * fullscreen item start or repeat recordings, and the button stops a recording that is already
 * running. The grid of recorded files gets removal, renaming, playback, conversion, folder
 * opening, a context menu and keyboard shortcuts. Recorder callbacks are marshalled onto the UI
 * thread and switch the start button state and the blinking tray icon. form.LastRecord decides
 * what a plain click on the record button repeats. form.RecordFiles is the bound list whose
 * changes raise property notifications or refresh the buttons.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : Zenvitor.VideoConverter.WControl.WFormPlayerBase
    {
        private sealed partial class RecordPageHandlers
        {
            internal ToolStripItem CreateAudioFormatMenuItem(string s)
            {
                // The click handler is created once and cached in a field, so every audio-format
                // item built here shares the same delegate instance.
                return new ToolStripMenuItem(s, null, audioFormatClickHandler ?? (audioFormatClickHandler = OnAudioFormatMenuItemClick));
            }
            internal void OnAudioFormatMenuItemClick(object sender, EventArgs args)
            {
                var item = sender as ToolStripMenuItem;
                if (item != null)
                {
                    // Works like a radio group: among the owner's ToolStripMenuItem entries only
                    // the clicked one ends up checked. Separators and other item kinds are left
                    // alone.
                    item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem =>
                    {
                        menuItem.Checked = (menuItem == item);
                    });
                    // The chosen format is stored before RecordAudio runs, so that call sees the
                    // format just picked rather than the previous one.
                    RecordEnv.UsingAudioFormat = item.Text;
                    RecordAudio();
                }
            }
            internal void OnRecordFullscreenClick(object sender, EventArgs args)
            {
                form._dropDownRecord.DropDownMenu.Hide();
                // Passes the screen device of the last recording, or an empty string when nothing
                // has been recorded yet.
                RecordFullscreen(form.LastRecord != null ? form.LastRecord.ScreenDevice : string.Empty);
            }
            internal void OnRecordButtonMouseClick(object sender, MouseEventArgs args)
            {
                // The same button toggles: while a recording is running a click stops it, and
                // otherwise it starts or repeats one.
                if (RecordProcessor.IsRecording)
                {
                    RecordProcessor.StopRecording();
                }
                else
                {
                    // Repeats the last recording only if one exists and it is not an audio
                    // recording while audio input is configured as None. An Audio last record with
                    // RecAudioInput equal to "None" skips the switch and opens the drop-down
                    // instead.
                    if ((form.LastRecord != null) && ((form.LastRecord.RecOptions.RecordType != enumRecType.Audio) || (RecorderConfig.RecAudioInput != enumAudioInput.None.ToString())))
                    {
                        switch (form.LastRecord.RecOptions.RecordType)
                        {
                            case enumRecType.Webcam:
                                RecordWebcam();
                                return;
                            case enumRecType.Audio:
                                // Each repeat gets a fresh default output name, built with the
                                // format currently checked in the audio-format menu.
                                form.LastRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName("", RecordEnv.UsingAudioFormat);
                                DoRecord(form.LastRecord);
                                return;
                            case enumRecType.Region:
                                form.LastRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName("", "");
                                // Rectangle.Contains needs the whole saved rectangle inside the
                                // primary screen. On a 1920-pixel-wide primary screen, a rect at
                                // x=1900 with width 200 reaches 2100, so it is not contained and
                                // the user is asked for a region again.
                                if (Screen.PrimaryScreen.Bounds.Contains(form.LastRecord.RecOptions.RecordRect))
                                {
                                    RecordProcessor.PreRecording(form.LastRecord);
                                    DoRecord(form.LastRecord);
                                    return;
                                }
                                RecordRegion();
                                return;
                            case enumRecType.AroundMouse:
                                // In compatible mode a repeated around-mouse recording does
                                // nothing at all.
                                if (RecorderConfig.RecCompatibleMode)
                                {
                                    return;
                                }
                                form.LastRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName("", "");
                                RecordProcessor.PreRecording(form.LastRecord);
                                DoRecord(form.LastRecord);
                                return;
                            case enumRecType.FullScreen:
                                form.LastRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName("", "");
                                RecordProcessor.PreRecording(form.LastRecord);
                                DoRecord(form.LastRecord);
                                return;
                            // Unlisted record types get a new output name and are recorded without
                            // the PreRecording step.
                            default:
                                form.LastRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName("", "");
                                DoRecord(form.LastRecord);
                                return;
                        }
                    }
                    // Reached when there is no usable last recording: the sender's drop-down opens
                    // so the user can pick a mode. Both the tool-strip split button and the custom
                    // drop-down button are supported.
                    if (sender is ToolStripSplitButton)
                    {
                        (sender as ToolStripSplitButton).ShowDropDown();
                    }
                    else if (sender is UCDropDownButton)
                    {
                        (sender as UCDropDownButton).ShowDropDown();
                    }
                }
            }
            internal void RemoveSelectedRecordFiles()
            {
                // Passed by ref to the dialog and read afterwards as the state of its delete-file
                // check box. A null result is treated as false further down.
                bool? deleteFile = new bool?(false);
                if (WMessageBox.Show(ref deleteFile, Lang.Get("RecRecordRemoveTip", false, false), Lang.Get("confirm", false, false), Lang.Get("download_check_delete_file", false, false), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Only rows bound to a VideoRecordFile are taken, and ToArray snapshots them
                    // before the bound list is modified below.
                    VideoRecordFile[] files = dataGridView.SelectedRows.OfType<DataGridViewRow>().Where(row =>
                    {
                        return (row.DataBoundItem is VideoRecordFile);
                    }).Select(row =>
                    {
                        return (row.DataBoundItem as VideoRecordFile);
                    }).ToArray();
                    files.ForEach(item =>
                    {
                        // Files are removed from the bound list one at a time on the UI thread.
                        // Only the per-file Delete calls that follow run in parallel through
                        // PLINQ.
                        form.RecordFiles.Remove(item);
                    });
                    files.AsParallel().ForAll(file => file.Delete(deleteFile.HasValue ? deleteFile.GetValueOrDefault() : false));
                    // Saves the data of the files still in the list after the removal.
                    VidoeFileMgr.SaveFileInfo(form.RecordFiles.Select(recordFile => recordFile.Data).ToList());
                }
            }
            internal void RenameSelectedRecordFile()
            {
                // Picks the first selected row whose file exists and can be operated on, and keeps
                // that row's column-0 cell as the one to edit.
                var target = dataGridView.SelectedRows.OfType<DataGridViewRow>().Select(row =>
                {
                    return new { Cell = row.Cells[0], File = row.DataBoundItem as VideoRecordFile };
                }).FirstOrDefault(item =>
                {
                    return (item.File != null) && ((item.File.Data != null) && (item.File.Data.Exists && item.File.Data.CanOperate));
                });
                if (target != null)
                {
                    // Clears ReadOnly and checks that it took effect, giving up after at most 101
                    // tries.
                    for (int attempt = 100; attempt >= 0; attempt--)
                    {
                        target.Cell.ReadOnly = false;
                        if (!target.Cell.ReadOnly)
                        {
                            break;
                        }
                    }
                    dataGridView.CurrentCell = target.Cell;
                    // The cell is made current first, then BeginEdit(true) opens the editor with
                    // its text selected.
                    dataGridView.BeginEdit(true);
                }
            }
            internal void OnLanguageChanged(object sender, EventArgs args)
            {
                // Header updates are marshalled to the grid's thread through a delegate cached on
                // first use.
                dataGridView.InvokeIfRequired(false, updateColumnHeadersAction ?? (updateColumnHeadersAction = UpdateColumnHeaders));
            }
            /// <summary>
            /// Assumes the grid has at least three columns in the order file name, size, duration.
            /// </summary>
            internal void UpdateColumnHeaders()
            {
                dataGridView.Columns[0].HeaderText = Lang.Get("download_listheader_filename", false, false);
                dataGridView.Columns[1].HeaderText = Lang.Get("file_size", false, false);
                dataGridView.Columns[2].HeaderText = Lang.Get("duration", false, false);
            }
            internal void OnRecordGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs args)
            {
                WImageDataGridView grid = sender as WImageDataGridView;
                // The row index is checked with the Between extension before the grid's rows are
                // indexed.
                if ((grid != null) && args.RowIndex.Between(-1, grid.RowCount))
                {
                    try
                    {
                        VideoRecordFile file = grid.Rows[args.RowIndex].DataBoundItem as VideoRecordFile;
                        if (file != null)
                        {
                            switch (args.ColumnIndex)
                            {
                                case 0:
                                    DataGridViewCell cell = grid[args.ColumnIndex, args.RowIndex];
                                    cell.ToolTipText = file.Data.FullPath;
                                    // While this exact cell is in edit mode it shows the file
                                    // title instead of the formatted value, so the editor starts
                                    // from the title. The tooltip always carries the full path.
                                    args.Value = (grid.IsCurrentCellInEditMode && ((dataGridView.CurrentCell == cell))) ? file.Data.FileTitle : args.Value;
                                    break;
                                default:
                                    return;
                            }
                            // Only column 0 reaches this point; other columns return earlier and
                            // keep the grid's default formatting.
                            args.FormattingApplied = true;
                        }
                    }
                    catch
                    {
                        // Any exception while reading the row or file leaves the value for the
                        // grid's own default formatting.
                        args.FormattingApplied = false;
                    }
                }
            }
            internal void OnRecordGridMouseDown(object sender, MouseEventArgs args)
            {
                DataGridView grid = sender as DataGridView;
                if (grid != null)
                {
                    DataGridView.HitTestInfo hit = grid.HitTest(args.X, args.Y);
                    // A press outside the cell range ends any edit in progress. A left press on an
                    // empty area is also passed to the base form's mouse-down handler.
                    if (!(hit.RowIndex.Between(-1, grid.RowCount) && (hit.ColumnIndex.Between(-1, grid.ColumnCount))))
                    {
                        grid.EndEdit();
                        if ((args.Button == MouseButtons.Left) && (hit.Type == DataGridViewHitTestType.None))
                        {
                            WFormBase.OnMouseDownHandler(sender, args);
                        }
                    }
                    if (args.Button == MouseButtons.Right)
                    {
                        // On right-click a new context menu is built, with its enabled states
                        // computed from the current selection, and assigned to the grid. The
                        // form's component container owns the menu.
                        ContextMenuStrip menu = new ContextMenuStrip(form.Components){Font = GlobalFonts.Font12};
                        // The ItemAdded hook is attached before AddRange so every menu item added
                        // afterwards shows its shortcut keys.
                        menu.ItemAdded += (o, eventArgs) =>
                        {
                            if (eventArgs.Item is ToolStripMenuItem)
                            {
                                ((ToolStripMenuItem)eventArgs.Item).ShowShortcutKeys = true;
                            }
                        };
                        // Play and convert are enabled when at least one selected file passes
                        // FormPlayer.CanPlay.
                        menu.Items.AddRange(new ToolStripItem[] { new ToolStripMenuItem(Lang.Get("play", false, false), DpiEx.GetScaledImage(Resources.Images.menu_play_pop_normal, true), form._playRecordFileHandler){Enabled = dataGridView.SelectedRows.OfType<DataGridViewRow>().Select(row =>
                    {
                        return (row.DataBoundItem as VideoRecordFile);
                    }).Any(file =>
                    {
                        return FormPlayer.CanPlay(file);
                    })}, new ToolStripMenuItem(Lang.Get("convert", false, false) + "...", DpiEx.GetScaledImage(Resources.Images.menu_convert_hover, true), form._convertRecordFileHandler){Enabled = dataGridView.SelectedRows.OfType<DataGridViewRow>().Select(row =>
                    {
                        return (row.DataBoundItem as VideoRecordFile);
                    }).Any(file =>
                    {
                        return FormPlayer.CanPlay(file);
                    })}, new ToolStripSeparator(), new ToolStripMenuItem(Lang.Get("remove_selected", false, false), DpiEx.GetScaledImage(Resources.Images.menu_removeselected_pop_normal, true), removeSelectedClickHandler ?? (removeSelectedClickHandler = OnRemoveSelectedMenuClick)){Enabled = dataGridView.SelectedRows.Count > 0}, new ToolStripMenuItem(Lang.Get("clear_task", false, false), DpiEx.GetScaledImage(Resources.Images.menu_cleartasklist_pop_normal, true), form._clearRecordFilesHandler){Enabled = dataGridView.RowCount > 0}, new ToolStripSeparator(), new ToolStripMenuItem(Lang.Get("RecRecordRename", false, false), DpiEx.GetScaledImage(Resources.Images.list_edit_name, true), renameClickHandler ?? (renameClickHandler = OnRenameMenuClick)){Enabled = dataGridView.SelectedRows.OfType<DataGridViewRow>().Select(row =>
                    {
                        return (row.DataBoundItem as VideoRecordFile);
                    }).Any(file =>
                    {
                        // Rename is enabled when any selected file exists and can be operated on,
                        // matching the filter used by RenameSelectedRecordFile.
                        return (file.Data != null) && ((file.Data.Exists && file.Data.CanOperate));
                    })}, new ToolStripMenuItem(Lang.Get("menu_open_select", false, false) + "...", DpiEx.GetScaledImage(Resources.Images.menu_folder_normal, true), form._openRecordFolderHandler) });
                        grid.ContextMenuStrip = menu;
                    }
                }
            }
            internal void OnRemoveSelectedMenuClick(object o, EventArgs eventArgs)
            {
                RemoveSelectedItems();
            }
            internal void OnRenameMenuClick(object o, EventArgs eventArgs)
            {
                RenameSelectedItem();
            }
            internal void OnRecordGridKeyDown(object sender, KeyEventArgs args)
            {
                // Masking with KeyCode strips the modifiers, so Shift+Delete counts as Delete.
                // Only Delete and F2 mark the event as handled.
                switch (args.KeyData & Keys.KeyCode)
                {
                    case Keys.Delete:
                        RemoveSelectedItems();
                        break;
                    case Keys.F2:
                        RenameSelectedItem();
                        break;
                    default:
                        return;
                }
                args.Handled = true;
            }
            internal void UpdateRecordButtons()
            {
                // Remove depends only on whether something is selected. Convert and play also need
                // at least one selected file that exists and can be operated on.
                form.btRemoveSelectedRecord.Disabled = !(dataGridView.SelectedRows.Count > 0);
                bool disabled;
                if (dataGridView.SelectedRows.Count > 0)
                {
                    disabled = !dataGridView.SelectedRows.OfType<DataGridViewRow>().Select(row =>
                    {
                        // An exception while reading a row's bound item is turned into null, and
                        // that row is then ignored by the Any check.
                        try
                        {
                            return row.DataBoundItem as VideoRecordFile;
                        }
                        catch
                        {
                            return null;
                        }
                    }).Any(file =>
                    {
                        return (file != null) && ((file.Data != null) && (file.Data.Exists && file.Data.CanOperate));
                    });
                }
                else
                {
                    disabled = true;
                }
                form.btConvertRecord.Disabled = disabled;
                form.btPlayRecord.Disabled = disabled;
            }
            internal void OnRecordGridSelectionChanged(object sender, EventArgs args)
            {
                SetButtons();
            }
            internal void OnRecordFilesListChanged(object sender, ListChangedEventArgs args)
            {
                // Adds, deletions and resets raise a property-changed notification for
                // RecordFiles. An edit to a single item only refreshes the buttons.
                switch (args.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                    case ListChangedType.ItemDeleted:
                    case ListChangedType.Reset:
                        form.OnPropertyChanged<SortableBindingList<VideoRecordFile>>(() => form.RecordFiles);
                        break;
                    case ListChangedType.ItemChanged:
                        SetButtons();
                        break;
                    default:
                        break;
                }
            }
            internal void OnRemoveSelectedRecordClick(object sender, EventArgs args)
            {
                RemoveSelectedItems();
            }
            internal void OnConvertRecordClick(object sender, EventArgs args)
            {
                // Collects the paths of every selected file that exists and can be operated on, in
                // selection order.
                string[] paths = (from row in dataGridView.SelectedRows.OfType<DataGridViewRow>()
                              let file = row.DataBoundItem as VideoRecordFile
                              where (file != null) && ((file.Data != null) && (file.Data.Exists && file.Data.CanOperate))
                              select file.Data.FullPath).ToArray();
                // Nothing is sent when no path qualifies or no ConvertAddFiles handler is set. The
                // path array is passed as a single argument.
                if ((paths.Length != 0) && (form.ConvertAddFiles != null))
                {
                    form.InvokeIfRequired(form.ConvertAddFiles, new object[] {paths});
                }
            }
            internal void OnOpenRecordFolderClick(object sender, EventArgs args)
            {
                // The auto-save folder is created first, because it is the fallback target when no
                // files qualify or when an error occurs.
                Directory.CreateDirectory(RecorderConfig.OutputAutoSaveDir);
                try
                {
                    // Groups the selected files by folder, ignoring case, and drops folders that
                    // no longer exist. Each folder is then opened once with all its selected files
                    // highlighted.
                    var lookup = (from row in dataGridView.SelectedRows.OfType<DataGridViewRow>()
                                               let file = row.DataBoundItem as VideoRecordFile
                                               where (file != null) && ((file.Data != null) && (file.Data.Exists && file.Data.CanOperate))
                                               select new { Dir = Path.GetDirectoryName(file.Data.FullPath), File = file.Data.FullPath }).Where(arg =>
                                               {
                                                   return Directory.Exists(arg.Dir);
                                               }).ToLookup(arg =>
                                               {
                                                   return arg.Dir;
                                               }, arg =>
                                               {
                                                   return arg.File;
                                               }, StringComparer.OrdinalIgnoreCase);
                    if (lookup.Count > 0)
                    {
                        lookup.ForEach(group => group.Key.OpenFolderAndSelectFiles(group.ToArray()));
                    }
                    else
                    {
                        // With no qualifying selection, the auto-save folder is opened with
                        // nothing selected.
                        RecorderConfig.OutputAutoSaveDir.OpenFolderAndSelectFiles(new string[0]);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while grouping or opening is logged, and the auto-save folder is
                    // opened instead.
                    Log.W(new object[] { ex });
                    RecorderConfig.OutputAutoSaveDir.OpenFolderAndSelectFiles(new string[0]);
                }
            }
            internal void OnPlayRecordClick(object sender, EventArgs args)
            {
                // Takes the first selected file that exists and can be operated on. If there is
                // none, path is null, File.Exists returns false and the error box is shown.
                string path = (from row in dataGridView.SelectedRows.OfType<DataGridViewRow>()
                            let file = row.DataBoundItem as VideoRecordFile
                            where (file != null) && ((file.Data != null) && (file.Data.Exists && file.Data.CanOperate))
                            select file.Data.FullPath).FirstOrDefault();
                if (File.Exists(path))
                {
                    FormPlayer.Playback(form, path, false);
                }
                else
                {
                    WMessageBox.Show(Lang.Get("RecRecordFileNotFound", false, false), Lang.Get("error", false, false), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            internal void OnRefreshIconTimerElapsed(object sender, System.Timers.ElapsedEventArgs args)
            {
                // The counter uses checked arithmetic. Odd ticks show the inverse icon and even
                // ticks the form icon: tick 1 shows the inverse icon, tick 2 the normal one.
                refreshIconTick = checked(refreshIconTick + 1L);
                form.NotifyIcon.Icon = ((refreshIconTick % 2L) == 0L) ? form.Icon : Resources.Images.video_convert_inverse;
            }
            internal void OnRecordStarted(string id)
            {
                // Recorder callbacks may arrive off the UI thread. Their arguments are ignored and
                // the UI work is marshalled through a cached delegate.
                form.InvokeIfRequired(applyRecordStartedAction ?? (applyRecordStartedAction = ApplyRecordStarted));
            }
            internal void ApplyRecordStarted()
            {
                // On start the button switches to Stop, the record drop-down is re-enabled and the
                // tray icon starts blinking.
                SetStartButtonStatus(StartButtonStatus.Stop);
                form._dropDownRecord.Enabled = true;
                timerRefreshIcon.Start();
            }
            internal void OnRecordStopped(string id, enumErrorCode code, string message)
            {
                form.InvokeIfRequired(applyRecordStoppedAction ?? (applyRecordStoppedAction = ApplyRecordStopped));
            }
            internal void ApplyRecordStopped()
            {
                // After a stop the button shows Pause when a last recording exists, and Start
                // otherwise.
                SetStartButtonStatus((form.LastRecord == null) ? StartButtonStatus.Start : StartButtonStatus.Pause);
                form._dropDownRecord.Enabled = true;
                timerRefreshIcon.Stop();
                // Resetting the counter makes the next blink start at tick 1, which is the inverse
                // icon. The tray icon is then restored to the form icon.
                refreshIconTick = 0L;
                form.NotifyIcon.Icon = form.Icon;
            }
            internal void OnRecordPaused(string id, long millisecond)
            {
                form.InvokeIfRequired(applyRecordPausedAction ?? (applyRecordPausedAction = ApplyRecordPaused));
            }
            internal void ApplyRecordPaused()
            {
                // While paused the blinking stops and the tray icon stays on the inverse image.
                timerRefreshIcon.Stop();
                form.NotifyIcon.Icon = Resources.Images.video_convert_inverse;
            }
        }
    }
}
