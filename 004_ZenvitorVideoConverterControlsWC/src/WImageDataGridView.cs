/*
 * Turns a WinForms DataGridView into a flat, transparent, read-only list with full-row selection,
 * hover highlighting and a self-drawn sort arrow in the column headers. The constructor sets the
 * look and attaches all behavior as lambdas on the grid's own events. These lambdas read the three
 * public color properties each time an event fires, so the colors can be changed after
 * construction. Hover and edit colors are written into row, header or cell styles on enter or
 * begin-edit and cleared on leave or end-edit, so each pair must stay symmetric. Key handling goes
 * through ProcessCmdKey, which offers four shortcuts to HotKeyEvent subscribers before the grid's
 * default processing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageDataGridView : DataGridView
    {
        /// <summary>
        /// Raised from ProcessCmdKey for Delete, F2, Shift+Delete and Ctrl+A, but only while no
        /// cell is in edit mode; a subscriber that sets Handled stops the grid from also processing
        /// the key.
        /// </summary>
        public event KeyEventHandler HotKeyEvent;

        // hover cell bg color
        public Color HeaderCellHoverColor { get; set; }

        // edit box bg color
        public Color CellEditingBackColor { get; set; }

        // edit box text color
        public Color CellEditingForeColor { get; set; }

        /// <summary>
        /// Returning false hides the dotted focus rectangle on the current cell.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the default colors first, because the event lambdas below read them through the
        /// grid instance when the events fire.
        /// </summary>
        public WImageDataGridView()
        {
            HeaderCellHoverColor = Color.FromArgb(211, 237, 250);
            CellEditingBackColor = Color.FromArgb(178, 217, 236);
            CellEditingForeColor = Color.FromArgb(32, 122, 204);

            base.AutoSize = false;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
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
            // The order matters: All resets every side to None, and only then is Right given a
            // partial outset, leaving a separator line at the right edge of each header. Reversing
            // the two lines would erase the separator.
            AdvancedColumnHeadersBorderStyle.All = DataGridViewAdvancedCellBorderStyle.None;
            AdvancedColumnHeadersBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.OutsetPartial;
            AllowUserToResizeRows = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            ReadOnly = true;
            RowTemplate.ReadOnly = true;

            // Register events
            Scroll += (sender, args) => ((Control) sender).Invalidate();
            // A right click selects the row under the pointer. Other rows are cleared only when
            // that row was not already selected, so right-clicking inside an existing multi-row
            // selection keeps the whole selection.
            MouseDown += (sender, args) =>
            {
                var grid = sender as DataGridView;
                if (grid != null && args.Button == MouseButtons.Right)
                {
                    DataGridView.HitTestInfo hit = grid.HitTest(args.X, args.Y);
                    // HitTest reports -1 for points outside any row, such as the header or empty
                    // space, and those clicks leave the selection unchanged.
                    if (hit.RowIndex > -1)
                    {
                        if (!grid.Rows[hit.RowIndex].Selected)
                        {
                            grid.ClearSelection();
                        }
                        grid.Rows[hit.RowIndex].Selected = true;
                    }
                }
            };
            // When the row index passes the Between check, the whole row is tinted through its
            // DefaultCellStyle. Otherwise the column's header cell is tinted instead.
            CellMouseEnter += (sender, args) =>
            {
                var grid = sender as WImageDataGridView;
                if (grid != null)
                {
                    if (args.RowIndex.Between(-1, grid.RowCount))
                    {
                        grid.Rows[args.RowIndex].DefaultCellStyle.BackColor = grid.HeaderCellHoverColor;
                    }
                    else if (args.ColumnIndex.Between(-1, grid.ColumnCount))
                    {
                        grid.Columns[args.ColumnIndex].HeaderCell.Style.BackColor = grid.HeaderCellHoverColor;
                    }
                }
            };
            // Mirrors CellMouseEnter with the same checks. Color.Empty marks the style's BackColor
            // as unset, so the row or header falls back to its inherited color.
            CellMouseLeave += (sender, args) =>
            {
                var grid = sender as DataGridView;
                if (grid != null)
                {
                    if (args.RowIndex.Between(-1, grid.RowCount))
                    {
                        grid.Rows[args.RowIndex].DefaultCellStyle.BackColor = Color.Empty;
                    }
                    else if (args.ColumnIndex.Between(-1, grid.ColumnCount))
                    {
                        grid.Columns[args.ColumnIndex].HeaderCell.Style.BackColor = Color.Empty;
                    }
                }
            };
            // Colors only the single cell being edited, through its own Style, which takes
            // precedence over the row and default styles.
            CellBeginEdit += (sender, args) =>
            {
                var grid = sender as WImageDataGridView;
                if (grid != null && args.RowIndex.Between(-1, grid.RowCount) && args.ColumnIndex.Between(-1, grid.ColumnCount))
                {
                    grid[args.ColumnIndex, args.RowIndex].Style.BackColor = grid.CellEditingBackColor;
                    grid[args.ColumnIndex, args.RowIndex].Style.ForeColor = grid.CellEditingForeColor;
                }
            };
            // Replaces the cell's style with null, which drops the edit colors set in
            // CellBeginEdit so the cell inherits again.
            CellEndEdit += (sender, args) =>
            {
                var grid = sender as WImageDataGridView;
                if (grid != null && args.RowIndex.Between(-1, grid.RowCount) && args.ColumnIndex.Between(-1, grid.ColumnCount))
                {
                    grid[args.ColumnIndex, args.RowIndex].Style = null;
                }
            };
            // Takes over painting only for column header cells (RowIndex -1) whose column shows a
            // sort direction. All other cells, and unsorted headers, are painted normally.
            CellPainting += (sender, args) =>
            {
                var grid = sender as DataGridView;
                if (grid != null && args.RowIndex.Equals(-1))
                {
                    var header = grid.Columns[args.ColumnIndex].HeaderCell;
                    if (header != null && header.SortGlyphDirection != SortOrder.None)
                    {
                        // Paints every part except ContentBackground, and then draws its own
                        // triangle on top.
                        args.Paint(args.CellBounds,
                            DataGridViewPaintParts.Background | DataGridViewPaintParts.Border |
                            DataGridViewPaintParts.ContentForeground |
                            DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus |
                            DataGridViewPaintParts.SelectionBackground);
                        // A square as tall as the cell, pinned to its right edge. For example,
                        // bounds with Right 200, Top 0 and Height 24 give the rectangle (176, 0,
                        // 24, 24), centered at x 188.
                        var rect = new Rectangle(args.CellBounds.Right - args.CellBounds.Height, args.CellBounds.Top,
                            args.CellBounds.Height, args.CellBounds.Height);
                        System.Drawing.Graphics graphics = args.Graphics;
                        graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        graphics.PixelOffsetMode = PixelOffsetMode.Half;
                        float dx, dy;
                        DpiEx.RefreshDpi(grid, out dx, out dy);
                        // Half-width of the triangle, scaled by the horizontal factor from
                        // DpiEx.RefreshDpi. At a factor of 1 it is 6 pixels.
                        float arrowHeight = 6 * dx;
                        switch (header.SortGlyphDirection)
                        {
                            // Base below center and apex above it, so the triangle points up. In
                            // the 24-pixel example the base runs from (182, 15) to (194, 15) and
                            // the apex sits at (188, 9).
                            case SortOrder.Ascending:
                            {
                                graphics.FillPolygon(SystemBrushes.ControlDarkDark, new[]
                                {
                                    new PointF(rect.Left + rect.Width * .5f - arrowHeight,
                                        rect.Top + (rect.Height + arrowHeight) * .5f),
                                    new PointF(rect.Left + rect.Width * .5f + arrowHeight,
                                        rect.Top + (rect.Height + arrowHeight) * .5f),
                                    new PointF(rect.Left + rect.Width * .5f, rect.Top + (rect.Height - arrowHeight) * .5f)
                                });
                                break;
                            }
                            // The same points with the vertical offsets swapped, so the triangle
                            // points down: base at y 9 and apex at (188, 15).
                            case SortOrder.Descending:
                            {
                                graphics.FillPolygon(SystemBrushes.ControlDarkDark, new[]
                                {
                                    new PointF(rect.Left + rect.Width * .5f - arrowHeight,
                                        rect.Top + (rect.Height - arrowHeight) * .5f),
                                    new PointF(rect.Left + rect.Width * .5f + arrowHeight,
                                        rect.Top + (rect.Height - arrowHeight) * .5f),
                                    new PointF(rect.Left + rect.Width * .5f, rect.Top + (rect.Height + arrowHeight) * .5f)
                                });
                                break;
                            }
                        }
                        // Stops the grid's own header painting from running after the custom
                        // drawing.
                        args.Handled = true;
                    }
                }
            };
        }

        /// <summary>
        /// Runs before the grid's normal key handling, so a shortcut can be intercepted before the
        /// grid acts on it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Skipped during editing, so these keys still reach the editing control, for example
            // Delete still removes text.
            if (!IsCurrentCellInEditMode)
            {
                switch (keyData)
                {
                    case Keys.Delete:
                    case Keys.F2:
                    case Keys.Delete | Keys.Shift:
                    case Keys.A | Keys.Control:
                    {
                        // The event is copied to a local first, so an unsubscribe between the null
                        // check and the call cannot cause a null invocation.
                        var handler = HotKeyEvent;
                        if (handler != null)
                        {
                            var arg = new KeyEventArgs(keyData);
                            handler(this, arg);
                            if (arg.Handled)
                            {
                                // Returning true marks the key as consumed. If no handler exists,
                                // or none sets Handled, control falls through to the base method.
                                return true;
                            }
                        }
                        break;
                    }
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
