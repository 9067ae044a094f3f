using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using Newtonsoft.Json;

using Zenvitor.Net.Video;

using Zenvitor.Utils.Record;

using Zenvitor.Media.FFMpeg;

using Zenvitor.Utils;
using Zenvitor.CommUtilities;
using Zenvitor.ScreenRecorder;

using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : WFormPlayerBase
    {
        private void MvFileInteraction_OnDeleteReeievedMV(object sender, EventArgs args)
        {
            // Raise the change so views bound to RecordFiles refresh after a delete elsewhere.
            OnPropertyChanged(() => RecordFiles);
        }

        private void MvFileInteraction_OnDeleteMV(VideoRecordFile item)
        {
            RecordFiles.Remove(item);
        }

        private void dgvRecordFiles_CellDoubleClick(object sender, DataGridViewCellEventArgs args)
        {
            var dgv = sender as DataGridView;
            // Only a double click outside edit mode starts playback, so double-clicking to rename
            // a cell does not open the player.
            if (dgv != null && !dgv.IsCurrentCellInEditMode &&
                args.RowIndex.Between(-1, dgv.RowCount) && args.ColumnIndex.Between(-1, dgv.ColumnCount))
            {
                btPlayRecord.PerformClick();
            }
        }

        private void dgvRecordFilesMenuTsmPlay_Click(object o, EventArgs eventArgs)
        {
            btPlayRecord.PerformClick();
        }

        private void dgvRecordFilesMenuTsmConvert_Click(object o, EventArgs eventArgs)
        {
            btConvertRecord.PerformClick();
        }

        private void dgvRecordFilesMenuTsmClear_Click(object o, EventArgs eventArgs)
        {
            bool? isDelFile = false;
            if (
                WMessageBox.Show(ref isDelFile, Lang.Get("recording_confirm_clear"), Lang.Get("confirm"),
                    Lang.Get("download_check_delete_file"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                // Snapshot the items before clearing, so the parallel delete still has every file
                // after the list is emptied.
                var files = RecordFiles.ToArray();
                RecordFiles.Clear();
                // A null checkbox result counts as "keep files on disk"; only the list entries go.
                files.AsParallel().ForAll(file => file.Delete(isDelFile ?? false));
                // Save after clearing so the stored file info matches the now empty list.
                VidoeFileMgr.SaveFileInfo(RecordFiles.Select(recordFile => recordFile.Data).ToList());
            }
        }

        private void dgvRecordFilesMenuTsmOpenFolder_Click(object o, EventArgs eventArgs)
        {
            btOpenFolder.PerformClick();
        }

        private void RecordFiles_CellParsing(object sender, DataGridViewCellParsingEventArgs args)
        {
            var dgv = sender as DataGridView;
            if (dgv != null && args.RowIndex.Between(-1, dgv.RowCount) &&
                args.ColumnIndex.Between(-1, dgv.ColumnCount))
            {
                var file = dgv.Rows[args.RowIndex].DataBoundItem as VideoRecordFile;
                if (file != null && file.Data != null && file.Data.CanOperate)
                {
                    try
                    {
                        var name = Convert.ToString(args.Value).ReplaceInvalidFilenameChars();
                        // A name made only of invalid characters becomes empty and is ignored.
                        if (!string.IsNullOrEmpty(name))
                        {
                            // The user edits only the base name; the stored extension is added
                            // back unless it is empty.
                            var fileName = file.Data.FileExt == ""
                                ? name
                                : string.Format("{0}.{1}", name, file.Data.FileExt);

                            var dumpFileExist = false;
                            if (RecordIO.RenameFile(file.Data, fileName, ref dumpFileExist))
                                VidoeFileMgr.SaveFileInfo(RecordFiles.Select(recordFile => recordFile.Data).ToList());
                            else if (dumpFileExist)
                                MessageBox.Show(string.Format("{0}\n{1}", Lang.Get("RecRecordFileNameExist"),
                                        Path.Combine(file.Data.Directory, fileName)), Lang.Get("error"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            // Refresh even when the rename failed, so the cell goes back to the
                            // name the file really has.
                            file.Update();
                            // Marking parsing as applied stops the grid from writing the typed
                            // text back itself; the name shown comes from the file's own data.
                            args.ParsingApplied = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Zenvitor.Infrastructure.Utility.Log.W(ex);
                    }
                }
            }
        }

#if VIDEO_JOIN_MANAGER
        // Another version's handlers of a video join manager: lbRecMessage, PacmanRecProgress,
        // Common.Param, PlayFormat and VideoRecordFile(string) with RecordAvFile exist in no file
        // of this one, and nothing raises them.
        void videoJoinManager_JoinProgressChanged(string id, int percent, string videoFile, string audioFile, string outputFile)
        {
            // Progress and completion are applied through InvokeIfRequired, so controls are only
            // touched on the UI thread.
            this.InvokeIfRequired(new Action(() =>
            {
                lbRecMessage.Text = string.Format(Lang.Get("desktop_merging").TrimEnd('.') + "...{0}", outputFile);

                // Clamp to 0..100 before placing the indicator. For example, MinLeft 10, MaxLeft
                // 210 and 50 percent give Left = 10 + 200 * 0.5 = 110.
                percent = percent > 100 ? 100 : percent;
                percent = percent < 0 ? 0 : percent;
                PacmanRecProgress.Left = PacmanRecProgress.MinLeft +
                                         (int)((PacmanRecProgress.MaxLeft - PacmanRecProgress.MinLeft) *
                                               (percent / 100f));
            }));
        }

        void videoJoinManager_JoinCompleted(string id, Zenvitor.Utils.Record.MediaInfo mi)
        {
            this.InvokeIfRequired(new Action(() =>
            {
                lbRecMessage.Text = "";
                // Put the indicator at its end position to show the merge finished.
                PacmanRecProgress.Left = PacmanRecProgress.MaxLeft;

                // Skip a file that is already listed. Merges started by auto-record are marked
                // temporary.
                RecordFiles.AddIfNotExist(new VideoRecordFile(mi.FilePath) { RecordAvFile = { IsTmp = Common.Param.AutoRecord } }, (item, file) => item.Equals(file));

                if (Common.Param.AutoRecord)
                {
                    // The follow-up action depends on the option stored for the output extension.
                    // "0" and "1" both convert, "2" plays the last list entry, and any other value
                    // does nothing.
                    switch (Common.Param.ConvertOption[mi.Extension])
                    {
                        case "0":
                            btConvertRecord.PerformClick();
                            break;

                        case "1":
                            btConvertRecord.PerformClick();
                            break;

                        case "2":
                            PlayFormat(RecordFiles.Last());
                            break;
                    }
                }
            }));
        }
#endif

        private void FormMain_Activated(object sender, EventArgs e)
        {
            var lastRecord = FormRecordToolbarWebcam.Record;
            // Keep the previous LastRecord when the toolbar holds no new recording.
            if (lastRecord != null)
            {
                LastRecord = lastRecord;
            }
        }
    }
}
