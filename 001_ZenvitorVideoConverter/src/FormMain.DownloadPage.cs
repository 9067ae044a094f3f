/*
 * Builds and runs the main form's download page. Saved downloaders are read from the list file
 * into FoundVideos, which the engine callbacks, the grid and every button work on. The callbacks
 * are set up after the list exists, because status reports search it by Url. The grid holds no
 * data of its own. It asks FoundVideos for each cell, and the list's ListChanged handler starts
 * new items, saves the list on status changes and posts a refresh to the UI thread. The capture
 * proxy starts only when a usable port is configured, and it stops when the page is disposed.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Net.Video;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        /// <summary>
        /// The download page. OnCreateControl has it refresh its captions when the language changes.
        /// </summary>
        private DownloadPage PageMainFormDownload;

        /// <summary>
        /// A table layout panel with a hook for its captions, so the form can refresh the page's
        /// text without knowing the controls inside it.
        /// </summary>
        private sealed class DownloadPage : WImageTableLayoutPanel
        {
            /// <summary>
            /// Sets the captions that LoadTextDownload does not set.
            /// </summary>
            public Action LoadText;

            /// <summary>
            /// Does nothing until CreatePageMainFormDownload has assigned LoadText.
            /// </summary>
            public void UpdateControlText()
            {
                if (LoadText != null)
                {
                    LoadText();
                }
            }
        }

        /// <summary>
        /// Builds the download page: the URL box with the quality and the add buttons on top, the list
        /// of FoundVideos (loaded from Global.DownloadListFile), the list buttons and a status bar.
        /// The downloaders change from pool threads, so the list is shown in virtual mode and
        /// repainted on the UI thread after each change; a status change saves the list.
        /// </summary>
        private Control CreatePageMainFormDownload()
        {
            var loaded = new System.Collections.Generic.List<VideoDownloader>();
            try
            {
                if (File.Exists(Global.DownloadListFile))
                {
                    // Each child element of the list file's root goes through
                    // VideoDownloader.Load, and any element it returns null for is dropped. A read
                    // or parse error is logged and the page is still built.
                    loaded.AddRange(XElement.Load(Global.DownloadListFile).Elements()
                        .Select(VideoDownloader.Load).Where(downloader => downloader != null));
                }
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
            // The list must exist before the callbacks below, because DownloadStatusChanged
            // searches it.
            FoundVideos = new SortableBindingList<VideoDownloader>(loaded);

            // Passive downloads report through the engine's callbacks; the video is matched by Url,
            // the key the list keeps unique.
            _callBackFunctions = new LibDownload.CallBackFunctions
            {
                DownloadStatusChanged = (video, status) =>
                {
                    // The search runs over a copy of the list so that it never enumerates
                    // FoundVideos while another thread changes it. A report for a Url that is not
                    // in the list is ignored.
                    var downloader = FoundVideos.ToArray().FirstOrDefault(item =>
                        string.Equals(item.Url, video.Url, StringComparison.OrdinalIgnoreCase));
                    if (downloader != null)
                    {
                        downloader.SetDownloadStatus(status);
                    }
                }
            };
            // HttpRequest and VideoFound are assigned to this same callback object further down.
            LibDownload.SetCallBackFunctions(_callBackFunctions);

            var panelPage = new DownloadPage
            {
                Dock = DockStyle.Fill,
                RowCount = 4,
            };
            // Four rows: the 45 px URL bar, the list taking the rest of the height, the 45 px
            // button bar and the status bar of BottomFrameHeight.
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, BottomFrameHeight));
            panelPage.MouseDown += WFormBase.OnMouseDownHandler;
            panelPage.MouseMove += WFormBase.OnMouseMoveHandler;
            PageMainFormDownload = panelPage;

            // URL, quality, add buttons.
            var panelUrl = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 4, 10, 4),
                ColumnCount = 5,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Bottom,
            };
            // The label sizes to fit, the URL box takes the spare width, and the quality box and
            // the two add buttons size to fit. This matches the order in which the controls are
            // added below.
            panelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelUrl.MouseDown += WFormBase.OnMouseDownHandler;
            panelUrl.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelUrl, 0, 0);

            labelUrl = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(205, 207, 210),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            var textBoxUrl = new WImageTextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(4, 0, 4, 0),
            };
            var comboBoxQuality = new ComboBox
            {
                Anchor = AnchorStyles.Left,
                Width = 72,
                DropDownStyle = ComboBoxStyle.DropDownList,
                FlatStyle = FlatStyle.Flat,
                FormattingEnabled = true,
            };
            // Only changes the displayed text, for example Quality_HD shows as "HD". The items
            // themselves stay enum values.
            comboBoxQuality.Format += (sender, args) => args.Value = Convert.ToString(args.ListItem).Replace("Quality_", string.Empty);
            comboBoxQuality.Items.AddRange(Enum.GetValues(typeof(enumVideoQuality)).Cast<object>().ToArray());
            comboBoxQuality.SelectedItem = enumVideoQuality.Quality_HD;
            // Reads the box each time it is called, so every add uses whatever quality is selected
            // at that moment.
            Func<enumVideoQuality> quality = () => (enumVideoQuality)comboBoxQuality.SelectedItem;

            // The capture (a proxy the browser is pointed at, port CaptureProxyPort of the config)
            // hands over each request and each video, audio or playlist answer it passes on.
            _callBackFunctions.HttpRequest = lines =>
            {
                string url, name, originalUrl;
                // The filter gets the selected quality's position and the number of choices, not
                // the enum value itself. Only a TakeOver result adds the video actively, with the
                // name and original URL the filter found. The engine receives the result whatever
                // it is.
                var result = DownloadFilters.Test(lines, Tuple.Create(comboBoxQuality.SelectedIndex, comboBoxQuality.Items.Count),
                    out url, out name, out originalUrl);
                if (result == DownloadFilters.FilterResult.TakeOver)
                {
                    AddVideoActive(url, quality(), name, originalUrl, true);
                }
                return result;
            };
            _callBackFunctions.VideoFound = video => AddVideoPassive(video);
            int port;
            // With the CaptureProxyPort setting missing or not a whole number, no capture runs. A
            // failed start is only logged, and the rest of the page still works.
            if (int.TryParse(ConfigurationManager.AppSettings["CaptureProxyPort"], out port))
            {
                try
                {
                    LibDownload.StartCapture(port);
                    panelPage.Disposed += (sender, args) => LibDownload.StopCapture();
                }
                catch (Exception ex)
                {
                    Log.E(ex);
                }
            }

            btAddToDownload = new WImageButtonDefault { Margin = new Padding(4, 0, 0, 0) };
            // The box is cleared only when AddVideoActive accepts the link, so a rejected link
            // stays in the box to be edited.
            btAddToDownload.Click += (sender, args) =>
            {
                if (AddVideoActive(textBoxUrl.Text.Trim(), quality()))
                {
                    textBoxUrl.Clear();
                }
            };
            // Enter works like the add button. SuppressKeyPress stops the key from going on to the
            // text box.
            textBoxUrl.KeyDown += (sender, args) =>
            {
                if (args.KeyCode == Keys.Enter)
                {
                    btAddToDownload.PerformClick();
                    args.SuppressKeyPress = true;
                }
            };
            // Several links at once, one a line.
            btAddRangeToDownload = new WImageButtonDefault
            {
                Margin = new Padding(4, 0, 0, 0),
                NormalImage = Images.download_paste,
                HoverImage = Images.download_paste_hover,
            };
            // The pasted text is split on both CR and LF with empty pieces dropped, so
            // "a\r\n\r\nb" gives "a" and "b". Each piece is trimmed and added separately, and a
            // rejected line does not stop the lines after it.
            btAddRangeToDownload.Click += (sender, args) =>
            {
                using (var form = new FormTextBox { Text = Lang.Get("download_multi_add"), Watermark = Lang.Get("tip_paste_url") })
                {
                    if (form.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(form.Content))
                    {
                        form.Content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                            .ForEach(url => AddVideoActive(url.Trim(), quality()));
                    }
                }
            };
            panelUrl.Controls.AddRange(new Control[] { labelUrl, textBoxUrl, comboBoxQuality, btAddToDownload, btAddRangeToDownload });

            // The list.
            var dataGridView = new WImageDataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                BackgroundColor = Color.FromArgb(72, 84, 100),
                ForeColor = Color.FromArgb(205, 207, 210),
                ColumnHeadersHeight = 28,
            };
            dataGridView.DefaultCellStyle.BackColor = Color.FromArgb(72, 84, 100);
            dataGridView.DefaultCellStyle.ForeColor = Color.FromArgb(205, 207, 210);
            dataGridView.DefaultCellStyle.SelectionBackColor = Color.FromArgb(28, 163, 233);
            dataGridView.Columns.Add(new DataGridViewImageColumn { Width = 32, FillWeight = 8, ImageLayout = DataGridViewImageCellLayout.Zoom });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { FillWeight = 60 });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { FillWeight = 16 });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { FillWeight = 16 });
            // In virtual mode the grid asks for each cell when it paints. Rows the Between check
            // rejects get no value, since the grid's RowCount can lag behind FoundVideos until
            // refresh runs.
            dataGridView.CellValueNeeded += (sender, args) =>
            {
                var videos = FoundVideos;
                if (!args.RowIndex.Between(-1, videos.Count))
                {
                    return;
                }
                var downloader = videos[args.RowIndex];
                switch (args.ColumnIndex)
                {
                    case 0:
                        args.Value = GetDownloadStatusImage(downloader.Status);
                        break;
                    case 1:
                        args.Value = downloader.FileName;
                        break;
                    case 2:
                        // Bytes are shown as MB with up to two decimals, for example 1,500,000
                        // bytes shows as "1.43 MB". A size of zero or less shows nothing.
                        args.Value = downloader.Size > 0 ? string.Format("{0:0.##} MB", downloader.Size / 1048576.0) : string.Empty;
                        break;
                    // Done always shows 100% whatever Progress holds. NaN or the None status show
                    // nothing. Any other value is clamped to 0..1 and scaled, so 0.4567 shows
                    // "45.7%".
                    case 3:
                        // A loaded list keeps the progress of the last status change, 0 for a
                        // finished download.
                        args.Value = downloader.Status == DownloadStatus.Done
                            ? "100%"
                            : double.IsNaN(downloader.Progress) || downloader.Status == DownloadStatus.None
                                ? string.Empty
                                : string.Format("{0:0.#}%", downloader.Progress.EnsureRange(0, 1) * 100);
                        break;
                }
            };
            dataGridView.CellToolTipTextNeeded += (sender, args) =>
            {
                // Only the status icon column has a tooltip: the name of the downloader's Status.
                if (args.ColumnIndex == 0 && args.RowIndex.Between(-1, FoundVideos.Count))
                {
                    args.ToolTipText = Convert.ToString(FoundVideos[args.RowIndex].Status);
                }
            };
            panelPage.Controls.Add(dataGridView, 0, 1);
            // Maps selected grid rows to list items by index. Rows past the end of the list are
            // skipped, because the grid may still show more rows than the list holds until refresh
            // runs. selectedFiles keeps only finished downloads whose output file still exists.
            Func<VideoDownloader[]> selected = () => dataGridView.SelectedRows.OfType<DataGridViewRow>()
                .Where(row => row.Index < FoundVideos.Count).Select(row => FoundVideos[row.Index]).ToArray();
            Func<string[]> selectedFiles = () => selected()
                .Where(downloader => downloader.Status == DownloadStatus.Done && File.Exists(downloader.OutFile))
                .Select(downloader => downloader.OutFile).ToArray();

            // List buttons.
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

            btRemoveSelected = new WImageButtonDefault
            {
                Dock = DockStyle.None,
                NormalImage = Images.menu_delete_download_normal,
                HoverImage = Images.menu_delete_download_hover,
                DownImage = Images.menu_delete_download_down,
            };
            btRemoveSelected.Click += (sender, args) =>
            {
                var downloaders = selected();
                // The message box's check box fills deleteFile; a null answer counts as false.
                // Each downloader leaves the list first, then is deleted (with its file if the box
                // was checked) and disposed once the delete task ends. The saved list is then
                // rewritten.
                bool? deleteFile = false;
                if (downloaders.Length > 0 && WMessageBox.Show(ref deleteFile, Lang.Get("remove_selected") + "?", Lang.Get("confirm"),
                        Lang.Get("download_check_delete_file"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    downloaders.ForEach(downloader =>
                    {
                        FoundVideos.Remove(downloader);
                        downloader.Delete(deleteFile ?? false).ContinueWith(task => downloader.Dispose());
                    });
                    SaveStatus(FoundVideos.ToArray());
                }
            };
            var btStartDownload = new WImageButtonDefault { Dock = DockStyle.None };
            // Each selected downloader toggles on its own, so a mixed selection can start some
            // downloads and stop others.
            btStartDownload.Click += (sender, args) => selected().ForEach(downloader => downloader.ToggleStart());
            btConvert = new WImageButtonDefault { Dock = DockStyle.None };
            btConvert.Click += (sender, args) =>
            {
                var paths = selectedFiles();
                if (paths.Length != 0 && ConvertAddFiles != null)
                {
                    // ConvertAddFiles runs on the UI thread and gets the whole path array as its
                    // single argument.
                    this.InvokeIfRequired(ConvertAddFiles, new object[] { paths });
                }
            };
            btOpenDownloadDir = new WImageButtonDefault { Dock = DockStyle.None };
            btOpenDownloadDir.Click += (sender, args) =>
            {
                var dir = Program.AppSettings.DownloadOutputDir;
                try
                {
                    // The folder is created first so it can be opened even before anything has
                    // been downloaded. With finished files selected, the folder of the first file
                    // opens with those files selected. Errors are only logged as warnings.
                    Directory.CreateDirectory(dir);
                    var files = selectedFiles();
                    (files.Length > 0 ? Path.GetDirectoryName(files[0]) : dir).OpenFolderAndSelectFiles(files);
                }
                catch (Exception ex)
                {
                    Log.W(ex);
                }
            };
            btPlay = new WImageButtonDefault { Dock = DockStyle.None };
            btPlay.Click += (sender, args) =>
            {
                // With no finished file selected, path is null. File.Exists returns false for
                // null, so the not-found message appears.
                var path = selectedFiles().FirstOrDefault();
                if (File.Exists(path))
                {
                    FormPlayer.Playback(this, path, false);
                }
                else
                {
                    WMessageBox.Show(Lang.Get("RecRecordFileNotFound"), Lang.Get("error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            };
            var btLogDownload = new WImageButtonDefault { Dock = DockStyle.None };
            btLogDownload.Click += (sender, args) =>
            {
                // Shows the log of the first selected downloader only.
                var downloader = selected().FirstOrDefault();
                if (downloader != null)
                {
                    using (var form = new FormDownloadLogs(downloader.DownloadLogs))
                    {
                        form.ShowDialog(this);
                    }
                }
            };
            panelButtons.Controls.AddRange(new Control[] { btRemoveSelected, btStartDownload, btConvert, btOpenDownloadDir, btPlay, btLogDownload });

            lblStatusDownload = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16, 0, 16, 0),
                ForeColor = Color.FromArgb(92, 97, 104),
                TextAlign = ContentAlignment.MiddleLeft,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top,
            };
            panelPage.Controls.Add(lblStatusDownload, 0, 3);

            // Start is enabled when any selected item is Stopped, Failed or Downloading, and its
            // caption says Stop when any of them is Downloading. For example, a Done item selected
            // together with a Failed one gives an enabled Start. Convert and Play need at least
            // one finished file that still exists.
            Action setButtons = () =>
            {
                var downloaders = selected();
                var files = selectedFiles();
                btRemoveSelected.Disabled = downloaders.Length == 0;
                btStartDownload.Disabled = !downloaders.Any(downloader => downloader.Status == DownloadStatus.Stopped
                    || downloader.Status == DownloadStatus.Failed || downloader.Status == DownloadStatus.Downloading);
                btStartDownload.Text = downloaders.Any(downloader => downloader.Status == DownloadStatus.Downloading)
                    ? Lang.Get("stop") : Lang.Get("RecRecordStart");
                btConvert.Disabled = btPlay.Disabled = files.Length == 0;
                btLogDownload.Disabled = downloaders.Length == 0;
            };
            // Column 0, the status icon, has no header, and column 3 shows "%" in every language.
            // setButtons runs last because the Start or Stop caption comes from Lang too.
            panelPage.LoadText = () =>
            {
                dataGridView.Columns[1].HeaderText = Lang.Get("download_listheader_filename");
                dataGridView.Columns[2].HeaderText = Lang.Get("file_size");
                dataGridView.Columns[3].HeaderText = "%";
                btLogDownload.Text = Lang.Get("download_log");
                setButtons();
            };
            // RowCount is changed only when it differs from the list's count. The grid is then
            // repainted so CellValueNeeded pulls fresh values.
            Action refresh = () =>
            {
                if (dataGridView.RowCount != FoundVideos.Count)
                {
                    dataGridView.RowCount = FoundVideos.Count;
                }
                dataGridView.Invalidate();
                setButtons();
            };
            dataGridView.SelectionChanged += (sender, args) => setButtons();
            dataGridView.KeyDown += (sender, args) =>
            {
                if (args.KeyCode == Keys.Delete)
                {
                    btRemoveSelected.PerformClick();
                    args.Handled = true;
                }
            };
            // Items loaded from the list file were in FoundVideos before this handler was
            // attached, so they do not start on their own.
            FoundVideos.ListChanged += (sender, args) =>
            {
                switch (args.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        // A link added with AddVideoActive starts at once.
                        FoundVideos[args.NewIndex].Start();
                        break;
                    case ListChangedType.ItemChanged:
                        // Only a Status change rewrites the saved list; changes to other
                        // properties only repaint the grid.
                        if (args.PropertyDescriptor != null && args.PropertyDescriptor.Name == nameof(VideoDownloader.Status))
                        {
                            SaveStatus(FoundVideos.ToArray());
                        }
                        break;
                }
                // Downloads may still report after the window has closed.
                if (!IsDisposed)
                {
                    // The refresh is posted without waiting, so a pool thread that raised the
                    // change is not held up by the UI thread.
                    this.BeginInvokeIfRequired(refresh);
                }
            };

            // The first refresh sets the row count to the number of loaded items, and the captions
            // follow.
            refresh();
            panelPage.LoadText();
            LoadTextDownload();
            return panelPage;
        }

        private static Image GetDownloadStatusImage(DownloadStatus status)
        {
            switch (status)
            {
                // Initializing and Merging share the waiting icon. None, or any status not listed,
                // gets the initial icon.
                case DownloadStatus.Initializing:
                case DownloadStatus.Merging:
                    return Images.download_waiting;
                case DownloadStatus.Downloading:
                    return Images.download_downloading;
                case DownloadStatus.Done:
                    return Images.download_ok;
                case DownloadStatus.Failed:
                    return Images.download_error;
                case DownloadStatus.Stopped:
                    return Images.download_stop;
                default:
                    return Images.download_initial;
            }
        }
    }
}
