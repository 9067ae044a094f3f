/*
 * Draws each item with its picture, label and, on the hovered item, a delete button, and lets the
 * user reorder items by dragging them within this same list. Mouse moves record the hovered item
 * and whether the pointer is over its delete button. A press and release on that button raises
 * DeleteOneImageEvent instead of reaching the base handlers. An item drag carries the item under a
 * private data format. Drag-over works out and draws the insertion line, and a drop hands the item
 * to MoveItem, which raises MovedEvent. The four private fields are the shared state between these
 * handlers, and each change is followed by Invalidate so OnDrawItem repaints from them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Handler of WDragListView.DeleteOneImageEvent; sender is the item whose delete button was
    /// clicked.
    /// </summary>
    public delegate void DeleteOneImageEventHandler(ListViewItem sender, EventArgs e);

    /// <summary>
    /// Owner-drawn list of pictures whose items the user can reorder by dragging them
    /// (AllowReorder): a line in LineColor marks where the item will land, and MovedEvent is raised
    /// after the move. The item under the mouse shows a delete button in its top-right corner that
    /// raises DeleteOneImageEvent.
    /// </summary>
    public class WDragListView : ListView
    {
        /// <summary>
        /// Only drag data stored under this format is treated as a reorder; any other drag or drop
        /// falls through to the base handlers.
        /// </summary>
        private const string ReorderFormat = "WDragListView.Item";

        private ListViewItem _hoverItem;
        private bool _deleteHover;
        private bool _deleteDown;
        /// <summary>
        /// -1 means no drag is over the list and no line is drawn; otherwise it runs from 0 to
        /// Items.Count.
        /// </summary>
        private int _insertIndex = -1;

        public event DeleteOneImageEventHandler DeleteOneImageEvent;

        public event EventHandler MovedEvent;

        public bool AllowReorder { get; set; }

        public Color LineColor { get; set; }

        public WDragListView()
        {
            AllowReorder = true;
            AllowDrop = true;
            LineColor = Color.FromArgb(28, 163, 233);
            OwnerDraw = true;
            DoubleBuffered = true;
            Font = GlobalFonts.Font12;
            ForeColor = Color.FromArgb(205, 207, 210);
        }

        /// <summary>
        /// The delete button of an item: the button image at the item's top-right corner.
        /// </summary>
        private Rectangle DeleteBounds(ListViewItem item)
        {
            var image = Images.mv_delete_one_image_normal;
            // The 16x16 fallback keeps hit testing working when the image resource is missing. For
            // example, icon bounds with Right 100 and Top 10 give a button rectangle at (82, 12)
            // sized 16x16.
            var size = image != null ? image.Size : new Size(16, 16);
            var bounds = item.GetBounds(ItemBoundsPortion.Icon);
            return new Rectangle(bounds.Right - size.Width - 2, bounds.Top + 2, size.Width, size.Height);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // Only the items are owner-drawn; the column header is left to the system.
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            var g = e.Graphics;
            var item = e.Item;
            var bounds = e.Bounds;
            var selected = item.Selected;
            using (var brush = new SolidBrush(selected ? Color.FromArgb(28, 163, 233) : BackColor))
            {
                g.FillRectangle(brush, bounds);
            }

            var iconBounds = item.GetBounds(ItemBoundsPortion.Icon);
            var imageList = SmallImageList ?? LargeImageList;
            // The range check lets an item with no picture, or with an index past the end of the
            // image list, draw just its label.
            if (imageList != null && item.ImageIndex >= 0 && item.ImageIndex < imageList.Images.Count)
            {
                g.DrawImage(imageList.Images[item.ImageIndex], WImageButtonPainter.Align(imageList.ImageSize, iconBounds, ContentAlignment.MiddleCenter));
            }
            var labelBounds = item.GetBounds(ItemBoundsPortion.Label);
            TextRenderer.DrawText(g, item.Text, Font, labelBounds, selected ? Color.White : ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

            if (item == _hoverItem)
            {
                // The pressed image takes precedence over the hover image.
                var image = _deleteDown ? Images.mv_delete_one_image_down
                    : _deleteHover ? Images.mv_delete_one_image_hover
                    : Images.mv_delete_one_image_normal;
                if (image != null)
                {
                    g.DrawImage(image, DeleteBounds(item));
                }
            }

            if (_insertIndex >= 0)
            {
                // The drop line stands before the item at the insert index, or after the last one.
                var index = item.Index;
                using (var pen = new Pen(LineColor, 2))
                {
                    // With three items, an insert index of 1 draws the line at the left edge of
                    // item 1, and an insert index of 3 draws it at the right edge of item 2.
                    if (index == _insertIndex)
                        g.DrawLine(pen, bounds.Left + 1, bounds.Top, bounds.Left + 1, bounds.Bottom);
                    else if (_insertIndex == Items.Count && index == Items.Count - 1)
                        g.DrawLine(pen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var item = GetItemAt(e.X, e.Y);
            var deleteHover = item != null && DeleteBounds(item).Contains(e.Location);
            // It repaints only when the hovered item or the over-button state changes, not on
            // every mouse move.
            if (item != _hoverItem || deleteHover != _deleteHover)
            {
                _hoverItem = item;
                _deleteHover = deleteHover;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hoverItem = null;
            // Leaving the control also drops a pending press on the delete button, so a release
            // after that is handled by the base.
            _deleteHover = _deleteDown = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            var item = GetItemAt(e.X, e.Y);
            // A left press on a delete button is consumed here: MouseDown subscribers are not
            // told, and only the pressed image is shown.
            if (e.Button == MouseButtons.Left && item != null && DeleteBounds(item).Contains(e.Location))
            {
                _deleteDown = true;
                Invalidate();
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_deleteDown)
            {
                _deleteDown = false;
                var item = GetItemAt(e.X, e.Y);
                Invalidate();
                // The delete event fires only if the release lands inside the delete button of the
                // item under the pointer. Moving off before releasing cancels the delete.
                if (item != null && DeleteBounds(item).Contains(e.Location))
                {
                    // This clears the hover so the button is not drawn on an item the handler may
                    // remove.
                    _hoverItem = null;
                    var handler = DeleteOneImageEvent;
                    if (handler != null)
                        handler(item, EventArgs.Empty);
                }
                return;
            }
            base.OnMouseUp(e);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (AllowReorder && e.Button == MouseButtons.Left && e.Item is ListViewItem)
            {
                var data = new DataObject();
                data.SetData(ReorderFormat, e.Item);
                // DoDragDrop does not return until the drag ends, which is when the drop or leave
                // handlers have already run.
                DoDragDrop(data, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Index the dragged item would take: before the item under the point, or after it when
        /// the point is in that item's right half; after the last item when over empty space.
        /// </summary>
        private int InsertIndexAt(Point clientPoint)
        {
            var item = GetItemAt(clientPoint.X, clientPoint.Y);
            if (item == null)
                return Items.Count;
            var bounds = item.Bounds;
            // For an item with Left 0 and Width 100, X = 60 gives Index + 1 and X = 50 gives
            // Index, because the test is strictly greater than the midpoint.
            return clientPoint.X > bounds.Left + bounds.Width / 2 ? item.Index + 1 : item.Index;
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if (AllowReorder && drgevent.Data.GetDataPresent(ReorderFormat))
            {
                drgevent.Effect = DragDropEffects.Move;
                var index = InsertIndexAt(PointToClient(new Point(drgevent.X, drgevent.Y)));
                // It repaints only when the insertion point moves to a different slot.
                if (index != _insertIndex)
                {
                    _insertIndex = index;
                    Invalidate();
                }
                return;
            }
            base.OnDragOver(drgevent);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            if (AllowReorder && drgevent.Data.GetDataPresent(ReorderFormat))
            {
                drgevent.Effect = DragDropEffects.Move;
                return;
            }
            base.OnDragEnter(drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            // Leaving the list during a drag removes the drop line.
            _insertIndex = -1;
            Invalidate();
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (AllowReorder && drgevent.Data.GetDataPresent(ReorderFormat))
            {
                var item = drgevent.Data.GetData(ReorderFormat) as ListViewItem;
                var index = InsertIndexAt(PointToClient(new Point(drgevent.X, drgevent.Y)));
                // This is cleared before the move so the repaint after the drop shows no line.
                _insertIndex = -1;
                // An item dragged from another list, or data that is not a ListViewItem, is
                // ignored, but the drop is still consumed.
                if (item != null && item.ListView == this)
                {
                    MoveItem(item, index);
                }
                Invalidate();
                return;
            }
            base.OnDragDrop(drgevent);
        }

        /// <summary>
        /// Moves item so that it stands before the item now at index (after all items for
        /// Items.Count) and raises MovedEvent when its place changed.
        /// </summary>
        private void MoveItem(ListViewItem item, int index)
        {
            var oldIndex = item.Index;
            // Removing the item shifts later items down by one. For an item at index 1, an insert
            // index of 4 becomes 3, while insert indexes 1 and 2 both resolve to 1 and cause no
            // move.
            if (index > oldIndex)
                index--;
            if (index == oldIndex)
                return;
            // EndUpdate runs in finally so the list resumes drawing even if the remove or insert
            // throws.
            BeginUpdate();
            try
            {
                Items.RemoveAt(oldIndex);
                Items.Insert(index, item);
                item.Selected = true;
            }
            finally
            {
                EndUpdate();
            }
            // MovedEvent is raised only after the list is redrawn, and only when the item's
            // position actually changed.
            var handler = MovedEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
