/*
 * Builds the page for turning a series of pictures and optional music into a video, and wires it
 * to `Controller` in both directions. The page has a hosted `FormMainMV` preview area, a tabbed
 * side panel (effects, music, output size), a command row, a picture strip and a status label.
 * User actions in these controls call `Controller` setters and methods. The `Controller`'s
 * `PropertyChanged` events flow back through one handler that rebuilds or re-selects the matching
 * controls. That handler is subscribed on the form's `Load`, after which `RaiseAllPropertyChanged`
 * pushes the initial state into every control, and it is removed on `FormClosed`. `Controller`'s
 * `PlayEvent` and `ConvertEvent` drive playback in the preview area and the save-and-convert
 * dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.WControl;
using WImageTabPage = Zenvitor.VideoConverter.Controls.WControl.WImageTabPage;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        #region MV

        /// <summary>
        /// Builds the whole page and returns its root layout. Along the way it subscribes to form
        /// events (`Shown`, `Load`, `FormClosed`) and `Controller` events, so each call adds
        /// another full set of handlers.
        /// </summary>
        private Control CreatePageMainFormMV()
        {
            // `scaleOrigin` from `RefreshDpi` is the factor every design-time pixel size below is
            // multiplied by: tile size, grid row height, column widths, thumbnail size and the
            // up-down control.
            PointF scale;
            PointF scaleOrigin;
            DpiEx.RefreshDpi(this, out scale, out scaleOrigin);
            // These controls are declared here, outside the nested blocks that create them,
            // because the property-changed handler near the end of the method captures and updates
            // them.
            SubForm.FormMainMV formMainMV;
            WImageListView listViewEffects;
            WImageDataGridView dataGridViewMusics;
            WImageRadioButton rbMvSizeCustom16, rbMvSizeCustom4, rbMvSizeCustom1;
            WImageTextBox textBoxSizeCustomX, textBoxSizeCustomY;
            WUCUpDownInt numberDuration;

            // Four rows: the preview and side panel share the stretching row 0; the command
            // buttons take 50 px, the picture strip 152 px and the status label 28 px. Column 1 is
            // a fixed 472 px for the tabbed side panel, and column 0 takes the rest.
            var layoutMain = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(0, 14, 0, 0), RowCount = 4, ColumnCount = 2 };
            // The form's own mouse-down and mouse-move handlers also receive events raised on this
            // panel. The same pair is attached to most containers and labels created below.
            layoutMain.MouseDown += OnMouseDownHandler;
            layoutMain.MouseMove += OnMouseMoveHandler;
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50f));
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 152f));
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 472f));
            // Mono activates the page's data bindings only when it gets a binding context, and a
            // page added to a window that already has its handle gets none from its parents.
            layoutMain.BindingContext = BindingContext;

            {
                // The sub-form is placed in cell (0,0) like an ordinary control and is shown and
                // closed together with this form. `AllowDrop` lets files be dropped on it.
                formMainMV = new SubForm.FormMainMV
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(14, 0, 12, 0),
                    AllowDrop = true
                };

                // `args.Location` is relative to the control that raised the event. It is
                // converted to screen coordinates and then to this form's client coordinates, so
                // the form's handler sees points in its own space. For example, a control whose
                // origin maps to form point (14,14), clicked at (5,5), gives (19,19).
                formMainMV.MouseDown += (sender, args) =>
                {
                    var control = sender as Control;
                    if (control != null)
                    {
                        var pointNew = PointToClient(control.PointToScreen(args.Location));
                        OnMouseDownHandler(this, new MouseEventArgs(args.Button, args.Clicks, pointNew.X, pointNew.Y, args.Delta));
                    }
                };
                // Same conversion as the mouse-down handler, so moves over the preview area reach
                // the form's handler in form coordinates.
                formMainMV.MouseMove += (sender, args) =>
                {
                    var control = sender as Control;
                    if (control != null)
                    {
                        var pointNew = PointToClient(control.PointToScreen(args.Location));
                        OnMouseMoveHandler(this, new MouseEventArgs(args.Button, args.Clicks, pointNew.X, pointNew.Y, args.Delta));
                    }
                };
                // Reuses the add-pictures button's click. The null-conditional matters because
                // `btMvPicAdd` is only assigned further down in this method.
                formMainMV.ExtraButtonClick += (sender, args) => { btMvPicAdd?.PerformClick(); };

                // The drag effect is decided before `DragDropExt` is called, so the helper
                // receives the effect this control will accept.
                formMainMV.DragEnter += (sender, args) =>
                {
                    if (args.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        // File drops are offered only as a copy, and only when the allowed effects
                        // include Copy.
                        args.Effect = args.AllowedEffect & DragDropEffects.Copy;
                    }
                    // Any exception from the drag helper is swallowed. A helper failure therefore
                    // never stops the drag from continuing.
                    try
                    {
                        DragDropExt.DragEnter(sender as Control, args.Data, new Point(args.X, args.Y), args.Effect);
                    }
                    catch
                    {
                        // ignored
                    }
                };
                // Forwards the pointer position and current effect to the drag helper; errors are
                // swallowed as in `DragEnter`.
                formMainMV.DragOver += (sender, args) =>
                {
                    var location = new Point(args.X, args.Y);
                    try
                    {
                        DragDropExt.DragOver(location, args.Effect);
                    }
                    catch
                    {
                        // ignored
                    }
                };
                // Tells the drag helper the drag left the control; errors are swallowed.
                formMainMV.DragLeave += (sender, args) =>
                {
                    try
                    {
                        DragDropExt.DragLeave();
                    }
                    catch
                    {
                        // ignored
                    }
                };
                // The helper is told about the drop first, and its failure is swallowed. That
                // ensures the file handling after it still runs.
                formMainMV.DragDrop += (sender, args) =>
                {
                    var location = new Point(args.X, args.Y);
                    try
                    {
                        DragDropExt.Drop(args.Data, location, args.Effect);
                    }
                    catch
                    {
                        // ignored
                    }

                    // Only file-drop data is used. `File.Exists` keeps existing files and drops
                    // directories and vanished paths, and no extension check happens here. An
                    // empty result or a cast that yields null adds nothing.
                    if (args.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        var files = args.Data.GetData(DataFormats.FileDrop) as string[];
                        var imageFiles = files?.Where(File.Exists).ToArray();
                        if (imageFiles != null && imageFiles.Any())
                        {
                            Controller.AddMvFiles(imageFiles);
                        }
                    }
                };

                // The preview area fills row 0, column 0, to the left of the tabbed side panel.
                layoutMain.Controls.Add(formMainMV, 0, 0);

                formMainMV.Show();
                // The hosted sub-form is closed explicitly when the main form closes.
                FormClosed += (sender, args) => { formMainMV.Close(); };

                // Each play request from the controller hands its `Data` to the preview area's
                // `Playback`, with null as the second argument.
                Controller.PlayEvent += (sender, args) => { formMainMV.Playback(args.Data, null); };

                // Runs the save-and-convert flow for the task carried by the event. A null task
                // does nothing, and cancelling the save dialog stops before any conversion starts.
                Controller.ConvertEvent += (sender, args) =>
                {
                    var task = args.Data;
                    if (task != null)
                    {
                        // `Register.Check` runs against this form before the save dialog is
                        // offered.
                        Register.Check(this);
                        using (var saveDlg = new SaveFileDialog())
                        {
                            saveDlg.RestoreDirectory = true;
                            saveDlg.SupportMultiDottedExtensions = true;
                            saveDlg.Filter = "MP4 media file(*.mp4)|*.mp4";
                            // The proposed name is `MV_` followed by the current local time to the
                            // second, in `yyyyMMddHHmmss` form. Saves started in different seconds
                            // therefore propose different names.
                            saveDlg.FileName = $"MV_{DateTimeOffset.Now:yyyyMMddHHmmss}";
                            saveDlg.AutoUpgradeEnabled = false;

                            if (saveDlg.ShowDialog(this) == DialogResult.OK)
                            {
                                // The preview is reset before the modal conversion window opens.
                                formMainMV.Reset(false);
                                // The top convert button is disabled while the worker dialog runs.
                                // The `finally` below re-enables it even if the worker throws.
                                _btTopFrameConvert.Disabled = true;
                                try
                                {
                                    using (var frm = new FormWorkerMvConvert { ConversionTask = task, OutFile = saveDlg.FileName })
                                    {
                                        // The completion message (with count 1) and opening the
                                        // folder with the file selected happen only when the
                                        // worker dialog returns OK. Any other result closes
                                        // silently.
                                        if (frm.ShowDialog(this) == DialogResult.OK)
                                        {
                                            WMessageBox.Show(this,
                                                string.Format(Lang.Get("finished_tips"), 1),
                                                Lang.Get("finished"), MessageBoxButtons.OK);
                                            PathExt.OpenFolderAndSelectFiles(saveDlg.FileName);
                                        }
                                    }
                                }
                                finally
                                {
                                    _btTopFrameConvert.Disabled = false;
                                }
                            }
                        }
                    }
                };
            }

            {
                // Row 0 (40 px) holds the three tab buttons in auto-sized columns. The fourth,
                // stretching column pushes them to the left. Row 1 holds the framed panel spanning
                // all four columns.
                var layoutCons = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(12, 0, 14, 0), RowCount = 2, ColumnCount = 4 };
                layoutCons.MouseDown += OnMouseDownHandler;
                layoutCons.MouseMove += OnMouseMoveHandler;
                layoutCons.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
                layoutCons.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                layoutCons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                layoutCons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                layoutCons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                layoutCons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

                {
                    // The side panel goes into column 1 of the main layout's first row, beside the
                    // preview area.
                    layoutMain.Controls.Add(layoutCons, 1, 0);

                    // These three buttons replace the hidden tab headers. Each is bound to the tab
                    // control's `SelectedIndex` further down.
                    btMvEffect = new WImageRadioButtonMvTab();
                    btMveMusic = new WImageRadioButtonMvTab();
                    btMvSize = new WImageRadioButtonMvTab();
                    // `AddRange` fills the next free cells in order, so the buttons land in
                    // columns 0, 1 and 2 of row 0.
                    layoutCons.Controls.AddRange(new Control[] { btMvEffect, btMveMusic, btMvSize });

                    // This panel clips the tab control inside it, which is how the tab control's
                    // own header strip and borders are hidden.
                    var panelMiddleFrame = new WImagePanel { Dock = DockStyle.Fill };
                    panelMiddleFrame.MouseDown += OnMouseDownHandler;
                    panelMiddleFrame.MouseMove += OnMouseMoveHandler;
                    layoutCons.Controls.Add(panelMiddleFrame, 0, 1);
                    layoutCons.SetColumnSpan(panelMiddleFrame, 4);

                    var tabControlPanelBound = panelMiddleFrame.ClientRectangle;
                    // Headers are made one pixel tall and flat, and the initial bounds extend 8 px
                    // past the panel on the left, right and bottom and 40 px above it. The tab
                    // control's chrome therefore falls outside the visible panel until
                    // `tabControlLocate` computes exact bounds.
                    var tabControlPanel = new WImageTabControl
                    {
                        Appearance = TabAppearance.FlatButtons,
                        ItemSize = new Size(0, 1),
                        SizeMode = TabSizeMode.Fixed,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Bounds = Rectangle.FromLTRB(
                            tabControlPanelBound.Left - 8,
                            tabControlPanelBound.Top - 40,
                            tabControlPanelBound.Right + 8,
                            tabControlPanelBound.Bottom + 8)
                    };
                    // Places the tab control so that its `DisplayRectangle` (the page area) lines
                    // up exactly with the panel's client area. Example: panel client 300×200, tab
                    // client 0,0–316,248, display rect 4,25–312,244. The new bounds are left
                    // 0+0−4=−4, top 0+0−25=−25, right 300+316−312=304, bottom 200+248−244=204.
                    // Exceptions are logged and the previous bounds stay.
                    EventHandler tabControlLocate = (sender, args) =>
                    {
                        try
                        {
                            var panelFrameBound = panelMiddleFrame.ClientRectangle;
                            var tabControlBound = tabControlPanel.ClientRectangle;
                            var tabDisplayBond = tabControlPanel.DisplayRectangle;

                            tabControlPanel.Bounds = Rectangle.FromLTRB(
                                panelFrameBound.Left + tabControlBound.Left - tabDisplayBond.Left,
                                panelFrameBound.Top + tabControlBound.Top - tabDisplayBond.Top,
                                panelFrameBound.Right + tabControlBound.Right - tabDisplayBond.Right,
                                panelFrameBound.Bottom + tabControlBound.Bottom - tabDisplayBond.Bottom);
                        }
                        catch (Exception ex)
                        {
                            Log.E(ex);
                        }
                    };
                    // Runs once when the form is first shown and again whenever the tab control's
                    // font changes, since the font affects how much space the hidden header takes.
                    Shown += tabControlLocate;
                    tabControlPanel.FontChanged += tabControlLocate;
                    tabControlPanel.MouseDown += OnMouseDownHandler;
                    tabControlPanel.MouseMove += OnMouseMoveHandler;
                    // A page switch repaints the whole tab control.
                    tabControlPanel.SelectedIndexChanged += (sender, args) => ((Control)sender).Invalidate();
                    panelMiddleFrame.Controls.Add(tabControlPanel);
                    // Each page is created with a key. The `TabPages[...]` lookups below find the
                    // effect, music and size pages by those same keys.
                    tabControlPanel.TabPages.AddRange(new TabPage[] {
                        new WImageTabPage(KeyTabMVEffect) { BackColor = BackColor },
                        new WImageTabPage(KeyTabMVMusic) { BackColor = BackColor },
                        new WImageTabPage(KeyTabMVSize) { BackColor = BackColor } });

                    {
                        // Two-way link between the effect button's `Checked` and the tab index.
                        // `Format` checks the button when the index is 0. `Parse` turns a checked
                        // button into index 0 and an unchecked one into the current index, so a
                        // button being unchecked never moves the tab.
                        var binding = btMvEffect.AddDataBinding(control => control.Checked, tabControlPanel, control => control.SelectedIndex, false, DataSourceUpdateMode.OnPropertyChanged);
                        binding.Format += (sender, args) => args.Value = Convert.ToInt32(args.Value) == 0;
                        // Example: clicking the music button sets its value to 1 and the tab to
                        // page 1. The effect button then unchecks, and its `Parse` returns the
                        // current index 1, leaving the tab where it is.
                        binding.Parse += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? 0 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                    }
                    {
                        // Same pattern for the music button, tied to page index 1.
                        var binding = btMveMusic.AddDataBinding(control => control.Checked, tabControlPanel, control => control.SelectedIndex, false, DataSourceUpdateMode.OnPropertyChanged);
                        binding.Format += (sender, args) => args.Value = Convert.ToInt32(args.Value) == 1;
                        binding.Parse += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? 1 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                    }
                    {
                        // Same pattern for the size button, tied to page index 2.
                        var binding = btMvSize.AddDataBinding(control => control.Checked, tabControlPanel, control => control.SelectedIndex, false, DataSourceUpdateMode.OnPropertyChanged);
                        binding.Format += (sender, args) => args.Value = Convert.ToInt32(args.Value) == 2;
                        binding.Parse += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? 2 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                    }

                    // Owner-drawn tile list of transition effects. The tile size is 212×72 design
                    // pixels times `scaleOrigin`, and the image list holds 74×52 thumbnails. The
                    // `MvEffects` case of the property-changed handler fills it.
                    listViewEffects = new WImageListView
                    {
                        Dock = DockStyle.Fill,
                        View = System.Windows.Forms.View.Tile,
                        TileSize = Size.Ceiling(new SizeF(212f * scaleOrigin.X, 72f * scaleOrigin.Y)),
                        ForeColor = Color.FromArgb(51, 51, 51),
                        BackColor = Color.FromArgb(220, 221, 224),
                        LargeImageList = new ImageList(Components)
                        {
                            ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit,
                            ImageSize = new Size(74, 52)
                        },
                        MultiSelect = false,
                        HideSelection = false,
                        OwnerDraw = true
                    };

                    // Draws each tile by hand: thumbnail on the left, name to its right, and a
                    // blue frame when selected. Sizes use the list view's own DPI factors from
                    // `RefreshDpi`, not `scaleOrigin`.
                    listViewEffects.DrawItem += (sender, args) =>
                    {
                        var listView = sender as ListView;
                        if (listView != null)
                        {
                            float scaleX, scaleY;
                            DpiEx.RefreshDpi(listView, out scaleX, out scaleY);

                            var item = args.Item;
                            var bound = args.Bounds;
                            var graphics = args.Graphics;

                            graphics.SmoothingMode = SmoothingMode.AntiAlias;
                            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                            graphics.PixelOffsetMode = PixelOffsetMode.Half;

                            // `ImageIndex` is the item's position, set when the `MvEffects` case
                            // builds the items and images in the same order. The indexer therefore
                            // returns this effect's thumbnail.
                            var img = listView.LargeImageList.Images[item.ImageIndex];
                            // The image sits 10 px (scaled) from the left edge and is centred
                            // vertically. Example at scale 1: a 72 px tile and a 52 px image give
                            // a top offset of (72−52)/2 = 10.
                            var imgDes = new RectangleF(bound.Left + 10 * scaleX, bound.Top + ((bound.Height - img.Height * scaleY) / 2f), img.Width * scaleX, img.Height * scaleY);
                            graphics.DrawImage(img, imgDes);

                            // The text area starts 6 px right of the image, ends 2 px before the
                            // tile edge, and has the image's height. The centred line alignment
                            // below puts the text on the image's middle line.
                            var textDes = RectangleF.FromLTRB(imgDes.Right + 6 * scaleX, imgDes.Top, bound.Right - 2 * scaleX, imgDes.Top + imgDes.Height);
                            using (var format = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
                            {
                                graphics.DrawString(item.Text, item.Font, new SolidBrush(item.ForeColor), textDes, format);
                            }

                            // The selection frame wraps image and text with a 2 px margin.
                            var frameBond = RectangleF.FromLTRB(imgDes.Left - 2 * scaleX, imgDes.Top - 2 * scaleY, bound.Right - 2 * scaleX, textDes.Bottom + 2 * scaleY);
                            // The frame is drawn only when both the draw state and the item itself
                            // report selected.
                            if ((args.State & ListViewItemStates.Selected) == ListViewItemStates.Selected && item.Selected)
                            {
                                using (var pen = new Pen(Color.FromArgb(28, 163, 233)))
                                {
                                    graphics.DrawRectangle(pen, Rectangle.Ceiling(frameBond));
                                }
                            }
                        }
                    };

                    // Every `KeyDown` is marked handled. The only path in this method that picks
                    // an effect from this list is the mouse click below.
                    listViewEffects.KeyDown += (sender, args) => { args.Handled = true; };
                    // The item under the pointer carries its `ImageEffect` in `Tag` (set in the
                    // `MvEffects` case). Clicking empty space between tiles finds no item and
                    // changes nothing.
                    listViewEffects.MouseClick += (sender, args) =>
                    {
                        var listView = sender as ListView;
                        var currentItem = listView?.GetItemAt(args.X, args.Y);
                        if (currentItem != null)
                        {
                            Controller.SetCurrentMvEffect((ImageEffect)currentItem.Tag);
                        }
                    };

                    tabControlPanel.TabPages[KeyTabMVEffect].Controls.Add(listViewEffects);

                    {
                        // Music page: the grid fills the stretching row, and the add-music button
                        // sits in a fixed 50 px row below it.
                        var layoutPanel = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2 };
                        layoutPanel.MouseDown += OnMouseDownHandler;
                        layoutPanel.MouseMove += OnMouseMoveHandler;
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50f));

                        tabControlPanel.TabPages[KeyTabMVMusic].Controls.Add(layoutPanel);

                        // The grid is bound to `Controller.MvMusics` with column auto-generation
                        // off, so only the four columns below appear. `Tag` stores the row index
                        // hovered over the delete column, with −1 meaning none.
                        dataGridViewMusics = new WImageDataGridView
                        {
                            Dock = DockStyle.Fill,
                            BackgroundColor = Color.FromArgb(220, 221, 224),
                            ForeColor = Color.FromArgb(51, 51, 51),
                            BorderStyle = BorderStyle.None,
                            CellBorderStyle = DataGridViewCellBorderStyle.None,
                            AutoGenerateColumns = false,
                            ColumnHeadersVisible = false,
                            EnableHeadersVisualStyles = false,
                            AllowUserToResizeColumns = false,
                            MultiSelect = false,
                            RowTemplate =
                            {
                                Height = Convert.ToInt32(50f * scaleOrigin.Y)
                            },
                            ColumnHeadersDefaultCellStyle =
                            {
                                BackColor = Color.FromArgb(254, 254, 254)
                            },
                            AlternatingRowsDefaultCellStyle =
                            {
                                BackColor = Color.FromArgb(220, 221, 224)
                            },
                            RowsDefaultCellStyle =
                            {
                                BackColor = Color.FromArgb(205, 207, 210),
                                SelectionBackColor = Color.FromArgb(170, 198, 215),
                                SelectionForeColor = Color.FromArgb(51, 51, 51)
                            },
                            DataSource = Controller.MvMusics,
                            Tag = -1
                        };
                        // Column order matters: the formatting, hover and click handlers address
                        // cells by index. 0 is a 16 px spacer, 1 the `Path`, 2 the `Duration`, and
                        // 3 the delete image.
                        dataGridViewMusics.Columns.AddRange(
                            new DataGridViewTextBoxColumn
                            {
                                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                Width = Convert.ToInt32(16f * scaleOrigin.X)
                            },
                            new DataGridViewTextBoxColumn
                            {
                                DataPropertyName = "Path",
                                FillWeight = 100f
                            },
                            new DataGridViewTextBoxColumn
                            {
                                DataPropertyName = "Duration",
                                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                Width = Convert.ToInt32(68f * scaleOrigin.X)
                            },
                            new DataGridViewImageColumn
                            {
                                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                Width = Convert.ToInt32(48f * scaleOrigin.X)
                            });
                        // Turns bound values into display text and images for columns 1–3. Column
                        // 0 and header cells are left to the grid.
                        dataGridViewMusics.CellFormatting += (sender, args) =>
                        {
                            var gridView = sender as DataGridView;
                            if (gridView != null && args.RowIndex >= 0)
                            {
                                try
                                {
                                    switch (args.ColumnIndex)
                                    {
                                        // Shows only the file name. For example, a path ending in
                                        // `song.mp3` shows as `song`.
                                        case 1:
                                            args.Value = Path.GetFileNameWithoutExtension(Convert.ToString(args.Value));
                                            break;

                                        case 2:
                                            // `Duration` is multiplied by 10 to get 100 ns ticks,
                                            // so one unit here is a microsecond. Example:
                                            // 215,000,000 → 215 s → "03:35", and 3,725,000,000 →
                                            // 3725 s → "01:02:05".
                                            var ts = TimeSpan.FromTicks(Convert.ToInt64(args.Value) * 10);
                                            // Negative durations show as "--". Hours appear only
                                            // from one hour up, and `TotalHours` is truncated so
                                            // 25 hours shows as 25 rather than wrapping.
                                            args.Value = ts < TimeSpan.Zero
                                                ? "--"
                                                : (ts.TotalHours >= 1
                                                    ? $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}"
                                                    : $"{ts.Minutes:D2}:{ts.Seconds:D2}");
                                            break;

                                        // The delete icon switches to its hover image on the row
                                        // whose index matches the grid's `Tag`.
                                        case 3:
                                            args.Value = Convert.ToInt32(gridView.Tag) == args.RowIndex
                                                ? Images.mv_delete_music_hover.GetScaledImage()
                                                : Images.mv_delete_music.GetScaledImage();
                                            break;

                                        // Returning here skips setting `FormattingApplied`, so
                                        // other columns keep the grid's default formatting.
                                        default:
                                            return;
                                    }
                                    args.FormattingApplied = true;
                                }
                                catch
                                {
                                    // On a conversion error the event is marked as not formatted,
                                    // so the grid applies its own formatting to the value.
                                    args.FormattingApplied = false;
                                }
                            }
                        };
                        // Hover tracking for the delete icon. It records the row in `Tag`, shows a
                        // hand cursor, and repaints only that cell so its image swaps through
                        // `CellFormatting`.
                        dataGridViewMusics.CellMouseEnter += (sender, args) =>
                        {
                            var gridView = sender as DataGridView;
                            if (gridView != null)
                            {
                                // Only data rows in the delete column get hover treatment; any
                                // other cell just restores the default cursor.
                                if (args.RowIndex >= 0 && args.ColumnIndex == 3)
                                {
                                    gridView.Tag = args.RowIndex;
                                    gridView.Cursor = Cursors.Hand;
                                    gridView.InvalidateCell(args.ColumnIndex, args.RowIndex);
                                }
                                else
                                {
                                    gridView.ResetCursor();
                                }
                            }
                        };
                        // Leaving any cell clears the hover index and repaints the cell just left.
                        // This turns a hovered delete icon back to its normal image.
                        dataGridViewMusics.CellMouseLeave += (sender, args) =>
                        {
                            var gridView = sender as DataGridView;
                            if (gridView != null)
                            {
                                gridView.Tag = -1;
                                gridView.ResetCursor();
                                gridView.InvalidateCell(args.ColumnIndex, args.RowIndex);
                            }
                        };
                        // A click on the delete column removes that entry from the controller's
                        // list, and the bound grid drops the row through its data source. Header
                        // clicks (row −1) are ignored.
                        dataGridViewMusics.CellClick += (sender, args) =>
                        {
                            var gridView = sender as DataGridView;
                            if (gridView != null && args.RowIndex >= 0 && args.ColumnIndex == 3)
                            {
                                // The row index is used directly as the list index, which relies
                                // on the grid showing rows in the list's order.
                                Controller.MvMusics.RemoveAt(args.RowIndex);
                            }
                        };
                        // Any double-click in the grid asks the controller to play with `true`.
                        dataGridViewMusics.CellMouseDoubleClick += (sender, args) =>
                        {
                            Controller.OnPlayEvent(true);
                        };
                        // Keeps the controller's current music in step with the grid. It holds the
                        // first selected row's bound `MvMusic`, or null when nothing is selected.
                        dataGridViewMusics.SelectionChanged += (sender, args) =>
                        {
                            var gridView = sender as DataGridView;
                            if (gridView != null)
                            {
                                Controller.CurrentMvMusic = gridView.SelectedRows.OfType<DataGridViewRow>().Select(row => row.DataBoundItem as MvMusic).FirstOrDefault();
                            }
                        };
                        layoutPanel.Controls.Add(dataGridViewMusics, 0, 0);

                        // Button below the music grid that opens a multi-select audio file dialog.
                        btMvPicMusic = new WImageButtonDefault
                        {
                            CornerRadius = ArcRadiusF.Empty,
                            NormalImage = Images.mv_add_local_music,
                            Font = GlobalFonts.Font14
                        };
                        layoutPanel.Controls.Add(btMvPicMusic, 0, 1);
                        btMvPicMusic.Click += (sender, args) =>
                        {
                            // The array alternates label and pattern list; entries starting with
                            // "*." are patterns and others are labels. The same helper shape is
                            // used for the picture dialog.
                            var types = new[] {"Audio files", "*.mp3;*.wav;*.aac;*.ogg"};
                            // Collects every pattern into one sorted list without duplicates or
                            // "*.*". Here ";*.mp3;*.wav;*.aac;*.ogg" is trimmed, split and ordered
                            // into "*.aac;*.mp3;*.ogg;*.wav".
                            var allTypes = string.Join(";",
                                types.Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.") ? $"{result};{line}" : result)
                                    .Trim("; ".ToCharArray())
                                    .Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                    .Distinct()
                                    .Where(s => !"*.*".Equals(s))
                                    .OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
                            // The combined entry comes first, followed by each label with its
                            // patterns. The result is
                            // "<supported_media>(*.aac;*.mp3;*.ogg;*.wav)|*.aac;*.mp3;*.ogg;*.wav|Audio
                            // files(*.mp3;*.wav;*.aac;*.ogg)|*.mp3;*.wav;*.aac;*.ogg". The final
                            // `Trim` removes the trailing "|".
                            var filter = $"{Lang.Get("supported_media")}({allTypes})|{allTypes}|" + types.Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.") ? $"{result}({line})|{line}|" : $"{result}{line}").Trim("| ".ToCharArray());
                            using (var opd = new OpenFileDialog
                            {
                                RestoreDirectory = true,
                                Multiselect = true,
                                CheckFileExists = true,
                                SupportMultiDottedExtensions = true,
                                Filter = filter,
                                AutoUpgradeEnabled = false
                            })
                            {
                                if (opd.ShowDialog(FindForm()) == DialogResult.OK)
                                {
                                    // Each chosen file becomes an `MvMusic` whose `Duration` comes
                                    // from `CommonClass.GetMediaDuration`. Afterwards the list's
                                    // last item becomes the current music.
                                    Controller.MvMusics.AddRange(opd.FileNames.Select(s => new MvMusic
                                    {
                                        Path = s,
                                        Duration = CommonClass.GetMediaDuration(s)
                                    }));
                                    Controller.CurrentMvMusic = Controller.MvMusics.LastOrDefault();
                                }
                            }
                        };
                    }

                    {
                        // Size page rows: two 32 px rows for the suggested and custom choices, 160
                        // px for the aspect and size box, two 48 px rows for duration and the save
                        // button, and a stretching filler.
                        var layoutPanel = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(18, 12, 18, 0), BackColor = Color.FromArgb(220, 221, 224), RowCount = 6, ColumnCount = 2 };
                        layoutPanel.MouseDown += OnMouseDownHandler;
                        layoutPanel.MouseMove += OnMouseMoveHandler;
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 160f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
                        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

                        tabControlPanel.TabPages[KeyTabMVSize].Controls.Add(layoutPanel);

                        // Starts checked, matching the suggested-size mode that the
                        // property-changed handler otherwise restores from the controller.
                        rbSizeSuggested = new WImageRadioButton
                        {
                            Dock = DockStyle.Left,
                            AutoSize = true,
                            ForeColor = Color.FromArgb(51, 51, 51),
                            Font = GlobalFonts.Font12,
                            Checked = true
                        };
                        // Acts only on the button that becomes checked. Switching modes therefore
                        // writes `UseSuggestedSize` once, not once per button.
                        rbSizeSuggested.CheckedChanged += (sender, args) =>
                        {
                            if (((RadioButton)sender).Checked)
                            {
                                Controller.UseSuggestedSize = true;
                            }
                        };
                        layoutPanel.Controls.Add(rbSizeSuggested, 0, 0);
                        layoutPanel.SetColumnSpan(rbSizeSuggested, 2);

                        // Custom-size choice; when checked it sets `UseSuggestedSize` to false.
                        rbSizeCustom = new WImageRadioButton
                        {
                            Dock = DockStyle.Left,
                            AutoSize = true,
                            ForeColor = Color.FromArgb(51, 51, 51),
                            Font = GlobalFonts.Font12
                        };
                        rbSizeCustom.CheckedChanged += (sender, args) =>
                        {
                            if (((RadioButton)sender).Checked)
                            {
                                Controller.UseSuggestedSize = false;
                            }
                        };
                        layoutPanel.Controls.Add(rbSizeCustom, 0, 1);
                        layoutPanel.SetColumnSpan(rbSizeCustom, 2);

                        {
                            // Box for custom sizes: row 0 (36 px) holds the three aspect buttons,
                            // row 1 a label, and row 2 the width × height inputs. The three equal
                            // columns give each aspect button a third of the width.
                            var layout = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(24, 0, 24, 0), BackColor = Color.FromArgb(205, 207, 210), RowCount = 3, ColumnCount = 3 };
                            layout.MouseDown += OnMouseDownHandler;
                            layout.MouseMove += OnMouseMoveHandler;
                            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
                            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

                            layoutPanel.Controls.Add(layout, 0, 2);
                            layoutPanel.SetColumnSpan(layout, 2);

                            // The three aspect buttons share one parent, so as radio buttons only
                            // one of them stays checked. 16:9 starts checked. `BorderSides` draws
                            // the lines between and below them.
                            rbMvSizeCustom16 = new WImageRadioButton
                            {
                                Appearance = Appearance.Button,
                                Dock = DockStyle.Fill,
                                Font = GlobalFonts.Font14,
                                NormalForeColor = Color.FromArgb(149, 150, 151),
                                HoverForeColor = Color.White,
                                DownForeColor = Color.White,
                                CheckedForeColor = Color.White,
                                DisableCheckedForeColor = Color.FromArgb(204, 204, 204),
                                HoverBackColor = Color.FromArgb(127, 78, 89, 107),
                                DownBackColor = Color.FromArgb(78, 89, 107),
                                DisableCheckedBackColor = Color.FromArgb(127, 78, 89, 107),
                                TextAlign = ContentAlignment.MiddleCenter,
                                Text = "16 : 9",
                                BorderColor = Color.FromArgb(177, 178, 182),
                                BorderSides = AnchorStyles.Bottom | AnchorStyles.Right,
                                Checked = true
                            };
                            rbMvSizeCustom4 = new WImageRadioButton
                            {
                                Appearance = Appearance.Button,
                                Dock = DockStyle.Fill,
                                Font = GlobalFonts.Font14,
                                NormalForeColor = Color.FromArgb(149, 150, 151),
                                HoverForeColor = Color.White,
                                DownForeColor = Color.White,
                                CheckedForeColor = Color.White,
                                DisableCheckedForeColor = Color.FromArgb(204, 204, 204),
                                HoverBackColor = Color.FromArgb(127, 78, 89, 107),
                                DownBackColor = Color.FromArgb(78, 89, 107),
                                DisableCheckedBackColor = Color.FromArgb(127, 78, 89, 107),
                                TextAlign = ContentAlignment.MiddleCenter,
                                Text = "4 : 3",
                                BorderColor = Color.FromArgb(177, 178, 182),
                                BorderSides = AnchorStyles.Bottom
                            };
                            rbMvSizeCustom1 = new WImageRadioButton
                            {
                                Appearance = Appearance.Button,
                                Dock = DockStyle.Fill,
                                Font = GlobalFonts.Font14,
                                NormalForeColor = Color.FromArgb(149, 150, 151),
                                HoverForeColor = Color.White,
                                DownForeColor = Color.White,
                                CheckedForeColor = Color.White,
                                DisableCheckedForeColor = Color.FromArgb(204, 204, 204),
                                HoverBackColor = Color.FromArgb(127, 78, 89, 107),
                                DownBackColor = Color.FromArgb(78, 89, 107),
                                DisableCheckedBackColor = Color.FromArgb(127, 78, 89, 107),
                                TextAlign = ContentAlignment.MiddleCenter,
                                Text = "1 : 1",
                                BorderColor = Color.FromArgb(177, 178, 182),
                                BorderSides = AnchorStyles.Bottom | AnchorStyles.Left
                            };
                            // Fills row 0 left to right: 16:9, 4:3, 1:1.
                            layout.Controls.AddRange(new Control[] { rbMvSizeCustom16, rbMvSizeCustom4, rbMvSizeCustom1 });

                            lblSizeCustom = new WImageLabel
                            {
                                Dock = DockStyle.Left,
                                AutoSize = true,
                                Margin = new Padding(40, 24, 0, 0),
                                ForeColor = Color.FromArgb(51, 51, 51),
                                TextAlign = ContentAlignment.TopLeft,
                                Font = GlobalFonts.Font14
                            };
                            lblSizeCustom.MouseDown += OnMouseDownHandler;
                            lblSizeCustom.MouseMove += OnMouseMoveHandler;
                            layout.Controls.Add(lblSizeCustom, 0, 1);
                            layout.SetColumnSpan(lblSizeCustom, 3);

                            // The column weights 230:90:230 split the width proportionally between
                            // width box, "X" label and height box. For example, 550 px gives 230,
                            // 90 and 230 px.
                            var layoutSize = new WImageTableLayoutPanel { Dock = DockStyle.Top, Height = 28, Margin = new Padding(42, 0, 42, 0), ColumnCount = 3 };
                            layoutSize.MouseDown += OnMouseDownHandler;
                            layoutSize.MouseMove += OnMouseMoveHandler;
                            layoutSize.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 230f));
                            layoutSize.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 90f));
                            layoutSize.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 230f));
                            layout.Controls.Add(layoutSize, 0, 2);
                            layout.SetColumnSpan(layoutSize, 3);

                            // Width input, starting at "1280"; its value reaches the controller
                            // through `TextChanged`.
                            textBoxSizeCustomX = new WImageTextBox
                            {
                                Dock = DockStyle.Fill,
                                ForeColor = Color.FromArgb(51, 51, 51),
                                Font = GlobalFonts.Font17,
                                TextAlign = HorizontalAlignment.Center,
                                Text = "1280"
                            };
                            // Lets only digits 0–9 and Backspace through. Any other character,
                            // including control characters such as those from Ctrl+V, is
                            // swallowed.
                            textBoxSizeCustomX.KeyPress += (sender, args) =>
                            {
                                args.Handled = args.KeyChar != (char)Keys.Back && !args.KeyChar.BetweenOrEqual('0', '9');
                            };
                            // Only text that parses as an integer updates the controller. Empty or
                            // unparsable text leaves the previous `CustomWidth` in place.
                            textBoxSizeCustomX.TextChanged += (sender, args) =>
                            {
                                int width;
                                if (int.TryParse(((Control)sender).Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
                                {
                                    Controller.CustomWidth = width;
                                }
                            };
                            // When focus leaves the box after validation, the controller runs its
                            // own width check.
                            textBoxSizeCustomX.Validated += (sender, args) => { Controller.ValidatedX(); };
                            textBoxSizeCustomY = new WImageTextBox
                            {
                                Dock = DockStyle.Fill,
                                ForeColor = Color.FromArgb(51, 51, 51),
                                Font = GlobalFonts.Font17,
                                TextAlign = HorizontalAlignment.Center,
                                Text = "720"
                            };
                            textBoxSizeCustomY.KeyPress += (sender, args) =>
                            {
                                args.Handled = args.KeyChar != (char)Keys.Back && !args.KeyChar.BetweenOrEqual('0', '9');
                            };
                            textBoxSizeCustomY.TextChanged += (sender, args) =>
                            {
                                int height;
                                if (int.TryParse(((Control)sender).Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
                                {
                                    Controller.CustomHeight = height;
                                }
                            };
                            textBoxSizeCustomY.Validated += (sender, args) => { Controller.ValidatedY(); };
                            var lblSizeX = new WImageLabel
                            {
                                Dock = DockStyle.Fill,
                                ForeColor = Color.FromArgb(51, 51, 51),
                                TextAlign = ContentAlignment.MiddleCenter,
                                Font = GlobalFonts.Font16,
                                Text = "X"
                            };
                            lblSizeX.MouseDown += OnMouseDownHandler;
                            lblSizeX.MouseMove += OnMouseMoveHandler;
                            layoutSize.Controls.AddRange(new Control[] { textBoxSizeCustomX, lblSizeX, textBoxSizeCustomY });

                            // Maps the aspect buttons to `CustomAspectRatio` values: 16:9 is 0,
                            // 4:3 is 1 and 1:1 is 2. The `CustomAspectRatio` case below maps them
                            // back, with any other value selecting 16:9.
                            rbMvSizeCustom16.CheckedChanged += (sender, args) =>
                            {
                                if (((RadioButton)sender).Checked)
                                {
                                    Controller.CustomAspectRatio = 0;
                                }
                            };
                            rbMvSizeCustom4.CheckedChanged += (sender, args) =>
                            {
                                if (((RadioButton)sender).Checked)
                                {
                                    Controller.CustomAspectRatio = 1;
                                }
                            };
                            rbMvSizeCustom1.CheckedChanged += (sender, args) =>
                            {
                                if (((RadioButton)sender).Checked)
                                {
                                    Controller.CustomAspectRatio = 2;
                                }
                            };

                            // Label to the left of the duration input in row 3.
                            lblSizeSetDuration = new WImageLabel
                            {
                                Dock = DockStyle.Fill,
                                AutoSize = true,
                                Margin = new Padding(0, 16, 0, 0),
                                ForeColor = Color.FromArgb(51, 51, 51),
                                Font = GlobalFonts.Font12,
                                TextAlign = ContentAlignment.MiddleLeft
                            };
                            lblSizeSetDuration.MouseDown += OnMouseDownHandler;
                            lblSizeSetDuration.MouseMove += OnMouseMoveHandler;
                            layoutPanel.Controls.Add(lblSizeSetDuration, 0, 3);

                            // Integer up-down bounded to 1–10800, starting at 4. Its changes are
                            // sent to `Controller.Duration`.
                            numberDuration = new WUCUpDownInt(scaleOrigin)
                            {
                                Dock = DockStyle.Left,
                                Margin = new Padding(0, 20, 0, 6),
                                Width = 72,
                                MinValue = 1,
                                MaxValue = 10800,
                                Value = 4
                            };
                            // Once the handle exists, the width is recomputed from the control's
                            // own DPI. For example, a factor of 1.5 gives 72 × 1.5 = 108 px.
                            numberDuration.HandleCreated += (sender, args) =>
                            {
                                float scaleX, scaleY;
                                DpiEx.RefreshDpi(sender as Control, out scaleX, out scaleY);
                                ((Control)sender).Width = Convert.ToInt32(72f * scaleX);
                            };
                            numberDuration.ValueChanged += (sender, args) =>
                            {
                                Controller.Duration = args.Data;
                            };
                            layoutPanel.Controls.Add(numberDuration, 1, 3);

                            btSizeCustomSave = new WImageButtonDefault
                            {
                                Dock = DockStyle.Right,
                                Margin = new Padding(0, 16, 24, 0)
                            };
                            // In custom-size mode, both size validations run before the preview is
                            // requested.
                            btSizeCustomSave.Click += (sender, args) =>
                            {
                                if (!Controller.UseSuggestedSize)
                                {
                                    Controller.ValidatedX();
                                    Controller.ValidatedY();
                                }
                                Controller.OnPlayEvent(true);
                            };
                            layoutPanel.Controls.Add(btSizeCustomSave, 0, 4);
                            layoutPanel.SetColumnSpan(btSizeCustomSave, 2);
                        }
                    }
                }
                {
                    // Five columns: add and clear on the left, a stretching gap, then preview and
                    // save on the right.
                    var layoutCommands = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(14, 0, 14, 0), ColumnCount = 5 };
                    layoutCommands.MouseDown += OnMouseDownHandler;
                    layoutCommands.MouseMove += OnMouseMoveHandler;
                    layoutCommands.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    layoutCommands.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    layoutCommands.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                    layoutCommands.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    layoutCommands.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    layoutMain.Controls.Add(layoutCommands, 0, 1);
                    layoutMain.SetColumnSpan(layoutCommands, 2);

                    // Add-pictures button; the preview area's extra button also triggers its
                    // click.
                    btMvPicAdd = new WImageButtonDefault
                    {
                        Margin = new Padding(0, 18, 4, 4),
                        NormalImage = Images.add_normal,
                        HoverImage = Images.add_hover,
                        DownImage = Images.add_down
                    };
                    // The picture filter is built with the same label-and-pattern helper. It gives
                    // "<supported_picture>(*.bmp;…;*.exif)|*.bmp;…;*.exif" after the trailing "|"
                    // is trimmed.
                    btMvPicAdd.Click += (sender, args) =>
                    {
                        var types = new[] { Lang.Get("supported_picture"), $"*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.ico;*.tiff;*.emf;*.wmf;*.exif" };
                        var filter = types.Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.") ? $"{result}({line})|{line}|" : $"{result}{line}").Trim("| ".ToCharArray());
                        using (var opd = new OpenFileDialog
                        {
                            RestoreDirectory = true,
                            Multiselect = true,
                            CheckFileExists = true,
                            SupportMultiDottedExtensions = true,
                            Filter = filter,
                            AutoUpgradeEnabled = false
                        })
                        {
                            if (opd.ShowDialog(this) == DialogResult.OK)
                            {
                                // Only files that still exist are passed on, and nothing is added
                                // when none remain.
                                var files = opd.FileNames.Where(File.Exists).ToArray();
                                if (files.Any())
                                {
                                    Controller.AddMvFiles(files);
                                }
                            }
                        }
                    };
                    btMvPicClear = new WImageButtonDefault
                    {
                        Margin = new Padding(4, 18, 0, 4),
                        NormalImage = Images.mv_delete_images,
                        DisableImage = Images.mv_delete_images.AlphaImage(51),
                        DisableForeColor = Color.FromArgb(110, 119, 132)
                    };
                    // Empties the controller's picture list. The strip, the buttons and the
                    // preview are refreshed only through the `MvFiles` case of the
                    // property-changed handler.
                    btMvPicClear.Click += (sender, args) =>
                    {
                        Controller.MvFiles.Clear();
                    };

                    // Preview button; it is enabled and disabled together with clear and save in
                    // the `MvFiles` case.
                    btMvPreview = new WImageButtonDefault
                    {
                        Margin = new Padding(0, 4, 12, 4),
                        MinimumSize = new Size(164, 0),
                        NormalImage = Images.mv_preview,
                        HoverImage = Images.mv_preview_hover,
                        DisableImage = Images.mv_preview.AlphaImage(127),
                        DisableForeColor = Color.FromArgb(110, 119, 132),
                        Font = GlobalFonts.Font16
                    };
                    btMvPreview.Click += (sender, args) =>
                    {
                        Controller.OnPlayEvent(true);
                    };
                    // Save button; it asks the controller to start conversion.
                    btMvSave = new WImageButtonDefault
                    {
                        Margin = new Padding(0, 4, 0, 4),
                        MinimumSize = new Size(164, 0),
                        NormalImage = Images.mv_pictovideo_save,
                        DisableImage = Images.mv_pictovideo_save.AlphaImage(26),
                        NormalBackColor = Color.FromArgb(28, 163, 233),
                        DisableBackColor = Color.FromArgb(51, 28, 163, 233),
                        NormalForeColor = Color.White,
                        DisableForeColor = Color.FromArgb(80, 102, 119),
                        Font = GlobalFonts.Font18
                    };
                    btMvSave.Click += (sender, args) =>
                    {
                        Controller.OnConvertEvent();
                    };

                    layoutCommands.Controls.Add(btMvPicAdd, 0, 0);
                    layoutCommands.Controls.Add(btMvPicClear, 1, 0);
                    layoutCommands.Controls.Add(btMvPreview, 3, 0);
                    layoutCommands.Controls.Add(btMvSave, 4, 0);
                }
                {
                    // Thumbnails are 120×100 design pixels scaled by `scaleOrigin`, each side
                    // clamped to 1–256. Example: a factor of 1.25 gives 150×125, while 3.0 gives
                    // 360×300, clamped to 256×256.
                    var thumbnailSize = Size.Ceiling(new SizeF((120f * scaleOrigin.X).EnsureRange(1f, 256f), (100f * scaleOrigin.Y).EnsureRange(1f, 256f)));
                    Controller.ThumbnailSize = thumbnailSize;
                    // Picture strip in list view with drag reordering. Its image list uses the
                    // same thumbnail size the controller was just given.
                    listViewPictures = new WDragListView
                    {
                        Dock = DockStyle.Fill,
                        Margin = new Padding(14, 0, 14, 12),
                        View = System.Windows.Forms.View.List,
                        AllowDrop = true,
                        BackColor = Color.FromArgb(48, 56, 66),
                        BorderStyle = BorderStyle.FixedSingle,
                        MultiSelect = false,
                        HideSelection = false,
                        SmallImageList = new ImageList(Components)
                        {
                            ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit,
                            ImageSize = thumbnailSize
                        }
                    };
                    // Every key press in the strip is marked handled.
                    listViewPictures.KeyDown += (sender, args) => { args.Handled = true; };
                    // Selecting a picture also selects the effect whose `Effect` equals the
                    // picture's `Trans_Effect`, or null when none matches.
                    listViewPictures.ItemSelectionChanged += (sender, args) =>
                    {
                        if (args.IsSelected)
                        {
                            Controller.CurrentMvEffect = Controller.MvEffects.FirstOrDefault(effect => effect.Effect == ((ImageInfo)args.Item.Tag).Trans_Effect);
                        }
                    };
                    // The item's `Tag` is the picture's `ImageInfo`, set when the `MvFiles` case
                    // builds the items. A press on empty space changes nothing.
                    listViewPictures.MouseDown += (sender, args) =>
                    {
                        var listView = sender as ListView;
                        var currentItem = listView?.GetItemAt(args.X, args.Y);
                        if (currentItem != null)
                        {
                            Controller.SetCurrentMvFile((ImageInfo)currentItem.Tag);
                        }
                    };
                    // Raised with the list item as sender; its `ImageInfo` tag identifies which
                    // picture the controller removes.
                    listViewPictures.DeleteOneImageEvent += (sender, args) =>
                    {
                        if (sender != null)
                        {
                            Controller.RemoveMvFile((ImageInfo)sender.Tag);
                        }
                    };
                    // After a drag reorder, rebuilds `MvFiles` in the list view's new order.
                    // Example: items A, B, C dragged to C, A, B make `MvFiles` C, A, B.
                    listViewPictures.MovedEvent += (sender, args) =>
                    {
                        var listView = sender as ListView;
                        if (listView != null)
                        {
                            // Reads the new order from the list items' `ImageInfo` tags before the
                            // controller's list is touched.
                            var imageArray = listView.Items.OfType<ListViewItem>().Select(item => (ImageInfo)item.Tag).ToArray();
                            var items = Controller.MvFiles.ToArray();
                            // The current file is saved before `Clear` and restored afterwards, so
                            // the reorder keeps the same picture current.
                            var curItem = Controller.CurrentMvFile;
                            Controller.MvFiles.Clear();
                            // Each tag is matched back to its data entry by the `File` reference,
                            // so the entries themselves are reused rather than recreated.
                            Controller.MvFiles.AddRange(imageArray.Select(info => items.FirstOrDefault(data => data.File == info)));
                            Controller.CurrentMvFile = curItem;
                            // Raising `MvFiles` rebuilds the strip from the new order and requests
                            // playback through the `MvFiles` case.
                            Controller.OnPropertyChanged(nameof(Controller.MvFiles));
                        }
                    };

                    layoutMain.Controls.Add(listViewPictures, 0, 2);
                    layoutMain.SetColumnSpan(listViewPictures, 2);

                    // Status label under the strip showing the picture count; the strip is still
                    // empty at this point, so it starts at 0.
                    lblJobs = new WImageLabel
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        Padding = new Padding(16, 0, 16, 0),
                        ForeColor = Color.FromArgb(92, 97, 104),
                        TextAlign = ContentAlignment.MiddleLeft,
                        Text = $"{Lang.Get("pics")}: {listViewPictures.Items.Count}",
                        BorderColor = Color.FromArgb(57, 67, 80),
                        BorderSides = AnchorStyles.Top
                    };
                    lblJobs.MouseDown += OnMouseDownHandler;
                    lblJobs.MouseMove += OnMouseMoveHandler;
                    layoutMain.Controls.Add(lblJobs, 0, 3);
                    layoutMain.SetColumnSpan(lblJobs, 2);

                    // Single handler for all controller property changes. Each change runs inside
                    // `this.InvokeIfRequired`, and the `switch` updates only the controls tied to
                    // the named property.
                    PropertyChangedEventHandler controllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired(new Action(() =>
                    {
                        // The sender is cast to `MVController`, so this handler accepts only that
                        // controller's events.
                        var controller = (MVController)sender;
                        switch (args.PropertyName)
                        {
                            // Rebuilds the effects list: thumbnails and items are added in the
                            // same order, so each item's `ImageIndex` points at its own image and
                            // its `Tag` holds the `ImageEffect`.
                            case nameof(controller.MvEffects):
                                {
                                    var items = controller.MvEffects;
                                    listViewEffects.SuspendLayout();
                                    listViewEffects.LargeImageList.Images.Clear();
                                    listViewEffects.LargeImageList.Images.AddRange(items.Select(item => item.Thumbnail).ToArray());
                                    // Each item keeps its untranslated name next to it, so a
                                    // language change can re-translate every item's text.
                                    var listViewItems = items.Select((item, index) =>
                                    {
                                        var name = item.Name;
                                        return new {Item = new ListViewItem(Lang.Get(name)) {Name = name, ImageIndex = index, Tag = item.Effect}, Text = name};
                                    }).ToArray();
                                    Lang.CurrentLanguageChanged += (_s, _a) => listViewItems.ForEach(item => { item.Item.Text = Lang.Get(item.Text); });
                                    listViewEffects.Items.Clear();
                                    listViewEffects.Items.AddRange(listViewItems.Select(item => item.Item).ToArray());
                                }
                                listViewEffects.ResumeLayout();
                                listViewEffects.Refresh();
                                break;

                            // Highlights the controller's current effect in the list, scrolls it
                            // into view and repaints its tile so the owner-drawn frame appears. A
                            // null or unmatched effect leaves the list as it is.
                            case nameof(controller.CurrentMvEffect):
                                {
                                    var selectedItem = listViewEffects.Items.OfType<ListViewItem>().FirstOrDefault(item => (ImageEffect)item.Tag == controller.CurrentMvEffect?.Effect);
                                    if (selectedItem != null)
                                    {
                                        selectedItem.Selected = true;
                                        selectedItem.EnsureVisible();
                                        listViewEffects.Invalidate(selectedItem.Bounds);
                                    }
                                }
                                break;

                            // When the music list becomes empty, the hover state of the delete
                            // column is cleared and the cursor reset.
                            case nameof(controller.MvMusics):
                                if (controller.MvMusics.Count <= 0)
                                {
                                    var gridView = dataGridViewMusics;
                                    gridView.Tag = -1;
                                    gridView.ResetCursor();
                                }
                                break;

                            // Keeps the grid's selected row in step with the controller's list
                            // position; it acts only when `Index` is greater than 0.
                            case nameof(controller.CurrentMvMusic):
                                if (controller.MvMusics.Index > 0)
                                {
                                    dataGridViewMusics.Rows[controller.MvMusics.Index].Selected = true;
                                }
                                break;

                            // Rebuilds everything that depends on the picture list, then requests
                            // playback with `true`.
                            case nameof(controller.MvFiles):
                                {
                                    var items = controller.MvFiles;
                                    LoadTextMv();
                                    // `isEnableMv` is true when the list is empty. Example: with 0
                                    // pictures, clear, preview and save are disabled, the player
                                    // is hidden and the preview is reset; with 3 pictures the
                                    // buttons are enabled and the player shown.
                                    var isEnableMv = items.Count <= 0;
                                    btMvPicClear.Disabled = btMvPreview.Disabled = btMvSave.Disabled = isEnableMv;

                                    formMainMV.ShowPlayer(!isEnableMv);
                                    if (isEnableMv)
                                    {
                                        formMainMV.Reset(false);
                                    }

                                    // `BeginUpdate`/`EndUpdate` batch the clear-and-refill of the
                                    // strip. The `finally` guarantees `EndUpdate` even if building
                                    // the items throws.
                                    listViewPictures.BeginUpdate();
                                    try
                                    {
                                        listViewPictures.SmallImageList.Images.Clear();
                                        listViewPictures.SmallImageList.Images.AddRange(items.Select(data => data.Thumbnail).ToArray());
                                        // Images and items are built in the same order, so
                                        // `ImageIndex` equals position. Each `Tag` holds the
                                        // picture's `ImageInfo`, which the strip's selection,
                                        // click, delete and reorder handlers read back.
                                        var listViewItems = items.Select((item, index) =>
                                        {
                                            var name = item.Name;
                                            return new ListViewItem(Lang.Get(name)) {Name = name, ImageIndex = index, Tag = item.File};
                                        }).ToArray();
                                        Lang.CurrentLanguageChanged += (_s, _a) => listViewItems.ForEach(item => { item.Text = Lang.Get(item.Name); });
                                        listViewPictures.Items.Clear();
                                        listViewPictures.Items.AddRange(listViewItems);
                                    }
                                    finally
                                    {
                                        listViewPictures.EndUpdate();
                                    }

                                    Controller.OnPlayEvent(true);
                                }
                                break;

                            // Finds the strip item whose `ImageInfo` is the current file's,
                            // refreshes its name and text, selects it and scrolls to it. Playback
                            // is requested with `false` whether or not an item matched.
                            case nameof(controller.CurrentMvFile):
                                {
                                    var currentFile = controller.CurrentMvFile;
                                    var currentItem = listViewPictures.Items.OfType<ListViewItem>().FirstOrDefault(item => (ImageInfo)item.Tag == currentFile?.File);
                                    if (currentItem != null)
                                    {
                                        currentItem.Name = currentFile.Name;
                                        currentItem.Text = Lang.Get(currentItem.Name);
                                        currentItem.Selected = true;
                                        currentItem.EnsureVisible();
                                        listViewPictures.Invalidate(currentItem.Bounds);
                                    }
                                }

                                Controller.OnPlayEvent(false);
                                break;

                            // Mirrors the size mode into the page. The matching radio button is
                            // checked, the width and height boxes are enabled only in custom mode,
                            // and the aspect buttons are disabled in suggested mode.
                            case nameof(controller.UseSuggestedSize):
                                (controller.UseSuggestedSize ? rbSizeSuggested : rbSizeCustom).Checked = true;
                                textBoxSizeCustomX.Enabled = textBoxSizeCustomY.Enabled = !controller.UseSuggestedSize;
                                rbMvSizeCustom16.Disabled = rbMvSizeCustom4.Disabled = rbMvSizeCustom1.Disabled = controller.UseSuggestedSize;
                                break;

                            // A new suggested size only affects texts, so just the texts are
                            // reloaded.
                            case nameof(controller.SuggestedSize):
                                LoadTextMv();
                                break;

                            // Reverse of the aspect button handlers: 1 selects 4:3, 2 selects 1:1,
                            // and any other value selects 16:9.
                            case nameof(controller.CustomAspectRatio):
                                switch (controller.CustomAspectRatio)
                                {
                                    default:
                                        rbMvSizeCustom16.Checked = true;
                                        break;

                                    case 1:
                                        rbMvSizeCustom4.Checked = true;
                                        break;

                                    case 2:
                                        rbMvSizeCustom1.Checked = true;
                                        break;
                                }
                                break;

                            // Writes the controller's width back into its box in invariant digits;
                            // this raises the box's `TextChanged` with the same number.
                            case nameof(controller.CustomWidth):
                                textBoxSizeCustomX.Text = Convert.ToString(controller.CustomWidth, CultureInfo.InvariantCulture);
                                break;

                            case nameof(controller.CustomHeight):
                                textBoxSizeCustomY.Text = Convert.ToString(controller.CustomHeight, CultureInfo.InvariantCulture);
                                break;

                            // Pushes the controller's duration into the up-down control.
                            case nameof(controller.Duration):
                                numberDuration.Value = controller.Duration;
                                break;
                        }
                    }));
                    // The handler is attached only when the form loads. `RaiseAllPropertyChanged`
                    // then runs every case once, so the page starts out showing the controller's
                    // current state rather than the control defaults.
                    this.Load += (sender, args) =>
                    {
                        Controller.PropertyChanged += controllerOnPropertyChanged;
                        Controller.RaiseAllPropertyChanged();
                    };
                    // Detaches the handler when the form closes, so controller changes after that
                    // no longer reach the disposed controls.
                    this.FormClosed += (sender, args) => { Controller.PropertyChanged -= controllerOnPropertyChanged; };
                }
            }

            // The caller places this layout; every control above lives inside it.
            return layoutMain;
        }

        #endregion MV
    }
}
