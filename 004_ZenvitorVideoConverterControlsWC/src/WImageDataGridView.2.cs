using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Data grid that is read-only by default, with full-row selection and a transparent
    /// background. It adds hover colouring for rows and headers, edit colouring, a custom sort
    /// arrow, and hotkeys passed out through HotKeyEvent.
    /// </summary>
    public class WImageDataGridView : DataGridView
    {
        // hover cell bg color
        public Color HeaderCellHoverColor { get; set; }

        // edit box bg color
        public Color CellEditingBackColor { get; set; }

        // edit box text color
        public Color CellEditingForeColor { get; set; }

        /// <summary>
        /// No focus rectangle is drawn around the current cell.
        /// </summary>
        protected override bool ShowFocusCues { get { return false; } }

        public WImageDataGridView()
        {
            HeaderCellHoverColor = Color.FromArgb(211, 237, 250);
            CellEditingBackColor = Color.FromArgb(178, 217, 236);
            CellEditingForeColor = Color.FromArgb(32, 122, 204);
            AutoSize = false;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            // This style must be set before BackColor is set to Transparent below. WinForms
            // rejects a transparent BackColor without it.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = Color.Transparent;
            ForeColor = Color.Black;
            Cursor = Cursors.Default;
            BorderStyle = BorderStyle.None;
            CellBorderStyle = DataGridViewCellBorderStyle.None;
            EnableHeadersVisualStyles = false;
            ColumnHeadersVisible = true;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            RowHeadersVisible = false;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AdvancedColumnHeadersBorderStyle.All = DataGridViewAdvancedCellBorderStyle.None;
            // Header cells keep only a right edge, which separates the columns.
            AdvancedColumnHeadersBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.OutsetPartial;
            AllowUserToResizeRows = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            // Editing needs ReadOnly cleared. The edit colours below apply only then.
            ReadOnly = true;
            RowTemplate.ReadOnly = true;

            // With a transparent background, the whole control is repainted on scroll, not just
            // the newly exposed strip.
            Scroll += (sender, args) => ((Control) sender).Invalidate();
            MouseDown += (sender, args) =>
            {
                var dgv = sender as DataGridView;
                if (dgv != null && args.Button == MouseButtons.Right)
                {
                    var hitTest = dgv.HitTest(args.X, args.Y);
                    // Row -1 is the header. Right-clicking a row that is already selected keeps
                    // the whole selection. Otherwise the selection is replaced by that row.
                    if (hitTest.RowIndex > -1)
                    {
                        if (!dgv.Rows[hitTest.RowIndex].Selected)
                            dgv.ClearSelection();
                        dgv.Rows[hitTest.RowIndex].Selected = true;
                    }
                }
            };
            // handle mouse hover for rows and columns
            // handle row header and column header together
            CellMouseEnter += (sender, args) =>
            {
                // DataGridView will send events when cursor enter headers, this is EXPECTED
                // We catch those events here, so we can determine wether to draw hover style on them
                var dgv = sender as WImageDataGridView;
                if (dgv != null)
                {
                    // A data row gets the hover colour across the whole row. Otherwise the
                    // column's header cell is coloured.
                    if (MathExt.Between(args.RowIndex, -1, dgv.RowCount))
                        dgv.Rows[args.RowIndex].DefaultCellStyle.BackColor = dgv.HeaderCellHoverColor;
                    else if (MathExt.Between(args.ColumnIndex, -1, dgv.ColumnCount))
                        dgv.Columns[args.ColumnIndex].HeaderCell.Style.BackColor = dgv.HeaderCellHoverColor;
                }
            };
            CellMouseLeave += (sender, args) =>
            {
                var dgv = sender as DataGridView;
                if (dgv != null)
                {
                    // Color.Empty makes the row or header fall back to its inherited style.
                    if (MathExt.Between(args.RowIndex, -1, dgv.RowCount))
                        dgv.Rows[args.RowIndex].DefaultCellStyle.BackColor = Color.Empty;
                    else if (MathExt.Between(args.ColumnIndex, -1, dgv.ColumnCount))
                        dgv.Columns[args.ColumnIndex].HeaderCell.Style.BackColor = Color.Empty;
                }
            };
            // simulate edit box style
            CellBeginEdit += (sender, args) =>
            {
                var dgv = sender as WImageDataGridView;
                if (dgv != null && MathExt.Between(args.RowIndex, -1, dgv.RowCount) &&
                    MathExt.Between(args.ColumnIndex, -1, dgv.ColumnCount))
                {
                    dgv[args.ColumnIndex, args.RowIndex].Style.BackColor = dgv.CellEditingBackColor;
                    dgv[args.ColumnIndex, args.RowIndex].Style.ForeColor = dgv.CellEditingForeColor;
                }
            };
            CellEndEdit += (sender, args) =>
            {
                var dgv = sender as WImageDataGridView;
                if (dgv != null && MathExt.Between(args.RowIndex, -1, dgv.RowCount) &&
                    MathExt.Between(args.ColumnIndex, -1, dgv.ColumnCount))
                {
                    // This drops the cell's whole own style, not just the edit colours. Any other
                    // per-cell styling on this cell is lost when editing ends.
                    dgv[args.ColumnIndex, args.RowIndex].Style = null;
                }
            };
            // draw sort arrow
            CellPainting += (sender, args) =>
            {
                var dgv = sender as DataGridView;
                // Row -1 is the column header row.
                if (dgv != null && args.RowIndex == -1)
                {
                    // draw sort arrow
                    var headerCell = dgv.Columns[args.ColumnIndex].HeaderCell;
                    if (headerCell != null && headerCell.SortGlyphDirection != SortOrder.None)
                    {
                        // paint style except header content
                        args.Paint(args.CellBounds,
                            DataGridViewPaintParts.Background | DataGridViewPaintParts.Border |
                            DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon |
                            DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground);
                        // determine arrow position
                        var iconRect = new Rectangle(args.CellBounds.Right - args.CellBounds.Height, args.CellBounds.Top,
                            args.CellBounds.Height, args.CellBounds.Height);
                        // draw sorting arrow
                        var g = args.Graphics;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = PixelOffsetMode.Half;
                        float scaleX, scaleY;
                        DpiEx.RefreshDpi(dgv, out scaleX, out scaleY);
                        // Half the arrow width, and also the arrow height, scaled for DPI. For
                        // example, at a scale of 1.5 this is 9.
                        var offset = 6.0f*scaleX;
                        switch (headerCell.SortGlyphDirection)
                        {
                            case SortOrder.Ascending:
                                // The base and apex sit offset/2 below and above the vertical
                                // centre. For example, with a height of 30 and an offset of 6, the
                                // base is at y=18 and the apex at y=12.
                                g.FillPolygon(SystemBrushes.ControlDarkDark, new[]
                                {
                                    new PointF(iconRect.Left + iconRect.Width*0.5f - offset,
                                        iconRect.Top + (iconRect.Height + offset)*0.5f),
                                    new PointF(iconRect.Left + iconRect.Width*0.5f + offset,
                                        iconRect.Top + (iconRect.Height + offset)*0.5f),
                                    new PointF(iconRect.Left + iconRect.Width*0.5f,
                                        iconRect.Top + (iconRect.Height - offset)*0.5f)
                                });
                                break;
                            case SortOrder.Descending:
                                g.FillPolygon(SystemBrushes.ControlDarkDark, new[]
                                {
                                    new PointF(iconRect.Left + iconRect.Width*0.5f - offset,
                                        iconRect.Top + (iconRect.Height - offset)*0.5f),
                                    new PointF(iconRect.Left + iconRect.Width*0.5f + offset,
                                        iconRect.Top + (iconRect.Height - offset)*0.5f),
                                    new PointF(iconRect.Left + iconRect.Width*0.5f,
                                        iconRect.Top + (iconRect.Height + offset)*0.5f)
                                });
                                break;
                        }
                        // Set only for sorted columns. Unsorted headers are painted by the default
                        // code.
                        args.Handled = true;
                    }
                }
            };
        }


        /// <summary>
        /// Outside edit mode, Delete, F2, Shift+Delete and Ctrl+A go first to HotKeyEvent. When a
        /// handler sets Handled, the grid's own handling of the key is skipped. While a cell is
        /// being edited, keys go the normal way.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!IsCurrentCellInEditMode)
            {
                switch (keyData)
                {
                    case Keys.Delete:
                    case Keys.F2:
                    case Keys.Shift | Keys.Delete:
                    case Keys.Control | Keys.A:
                        // The delegate is copied to a local, so an unsubscribe between the null
                        // check and the call cannot leave it null.
                        var hotKeyHandler = HotKeyEvent;
                        if (hotKeyHandler != null)
                        {
                            var args = new KeyEventArgs(keyData);
                            hotKeyHandler(this, args);
                            if (args.Handled)
                                return true;
                        }
                        break;
                    default:
                        break;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public event KeyEventHandler HotKeyEvent;
    }
}
