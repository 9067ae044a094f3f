using System;
using System.Drawing;
using System.Windows.Forms;

using Zenvitor.ScreenRecorder.Drawing;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Lets the user pick the region to record: a rectangle dragged over a still of the desktop,
    /// then made exact (size, preset sizes) in the region dialog beside it.
    /// </summary>
    public static class SelectRegionHelper
    {
        /// <summary>
        /// The region chosen, in screen coordinates; Rectangle.Empty when the user cancelled
        /// (Esc, right button, the dialog's close button).
        /// </summary>
        public static Rectangle SelectScreenRegion()
        {
            using (var form = new SelectRegionForm())
            {
                return form.ShowDialog() == DialogResult.OK ? form.SelectedRegion : Rectangle.Empty;
            }
        }

        /// <summary>
        /// Covers all screens with a dimmed still of the desktop; the region being chosen shows
        /// it clear, and before the drag a cross follows the mouse.
        /// </summary>
        private class SelectRegionForm : BaseForms.BaseForm
        {
            private readonly Bitmap desktop;
            private readonly CrossLine crossLine = new CrossLine();
            private readonly ISelectRegionSettingForm settingForm;
            private Rectangle region = Rectangle.Empty;
            private Point dragStart;
            private bool dragging;

            public SelectRegionForm()
            {
                Bounds = ScreenProcessor.GetAllScreenBounds();
                StartPosition = FormStartPosition.Manual;
                ShowInTaskbar = false;
                TopMost = true;
                KeyPreview = true;
                DoubleBuffered = true;
                Cursor = Cursors.Cross;

                desktop = new Bitmap(Bounds.Width, Bounds.Height);
                using (Graphics graphics = Graphics.FromImage(desktop))
                {
                    graphics.CopyFromScreen(Bounds.Location, Point.Empty, Bounds.Size);
                }

                settingForm = new FormRecordToolbarSelectRegionSetting();
                settingForm.EvenValueOnly = true;
                settingForm.Owner = this;
                settingForm.SelectedRegionChanged += (sender, e) =>
                {
                    region = ScreenProcessor.AllScreenToClient(settingForm.SelectedRegion);
                    Invalidate();
                };
                settingForm.OkButtonClicked += (sender, e) => Finish(DialogResult.OK);
                settingForm.CloseButtonClicked += (sender, e) => Finish(DialogResult.Cancel);
            }

            /// <summary>
            /// In screen coordinates, kept on the screens.
            /// </summary>
            public Rectangle SelectedRegion
            {
                get { return Rectangle.Intersect(ScreenProcessor.ClientToAllScreen(region), Bounds); }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.DrawImageUnscaled(desktop, 0, 0);
                using (var dim = new SolidBrush(Color.FromArgb(120, 0, 0, 0)))
                {
                    e.Graphics.FillRectangle(dim, ClientRectangle);
                }
                if (region.Width > 0 && region.Height > 0)
                {
                    e.Graphics.DrawImage(desktop, region, region, GraphicsUnit.Pixel);
                    using (var pen = new Pen(Color.FromArgb(84, 170, 212), 2))
                    {
                        e.Graphics.DrawRectangle(pen, region.X - 1, region.Y - 1, region.Width + 1, region.Height + 1);
                    }
                }
                else if (!dragging)
                {
                    crossLine.Draw(e.Graphics, PointToClient(MousePosition), ClientRectangle);
                }
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                if (e.Button == MouseButtons.Right)
                {
                    Finish(DialogResult.Cancel);
                    return;
                }
                if (e.Button == MouseButtons.Left && !region.Contains(e.Location))
                {
                    // A new drag replaces the region chosen before.
                    settingForm.Visible = false;
                    dragging = true;
                    dragStart = e.Location;
                    region = Rectangle.Empty;
                    Invalidate();
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (dragging)
                {
                    int width = Math.Abs(e.X - dragStart.X) & ~1;
                    int height = Math.Abs(e.Y - dragStart.Y) & ~1;
                    region = new Rectangle(e.X < dragStart.X ? dragStart.X - width : dragStart.X,
                        e.Y < dragStart.Y ? dragStart.Y - height : dragStart.Y, width, height);
                }
                Invalidate();
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                if (!dragging || e.Button != MouseButtons.Left)
                {
                    return;
                }
                dragging = false;
                if (region.Width > 0 && region.Height > 0)
                {
                    ShowSettingForm();
                }
            }

            protected override void OnMouseDoubleClick(MouseEventArgs e)
            {
                base.OnMouseDoubleClick(e);
                if (region.Contains(e.Location))
                {
                    Finish(DialogResult.OK);
                }
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                if (e.KeyCode == Keys.Escape)
                {
                    Finish(DialogResult.Cancel);
                }
                else if (e.KeyCode == Keys.Enter && region.Width > 0 && region.Height > 0)
                {
                    Finish(DialogResult.OK);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    desktop.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// The dialog goes under the region, or above it where there is no room below.
            /// </summary>
            private void ShowSettingForm()
            {
                Rectangle screenRegion = ScreenProcessor.ClientToAllScreen(region);
                Rectangle screen = Screen.FromRectangle(screenRegion).WorkingArea;
                settingForm.SelectedRegion = screenRegion;
                settingForm.Visible = true;
                int left = Math.Max(screen.Left, Math.Min(screenRegion.Left, screen.Right - settingForm.Width));
                int top = screenRegion.Bottom + 8;
                if (top + settingForm.Height > screen.Bottom)
                {
                    top = Math.Max(screen.Top, screenRegion.Top - 8 - settingForm.Height);
                }
                settingForm.Left = left;
                settingForm.Top = top;
            }

            private void Finish(DialogResult result)
            {
                if (result == DialogResult.OK && (region.Width <= 0 || region.Height <= 0))
                {
                    result = DialogResult.Cancel;
                }
                DialogResult = result;
                settingForm.Close();
                Close();
            }
        }
    }
}
