using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.ScreenRecorder.BaseForms
{
    /// <summary>
    /// Base of the recorder's borderless forms. With DisableUserClose set the user cannot close
    /// the form (Alt+F4); DoClose closes it anyway. A TransparencyKey is honoured through the
    /// window's shape: after each paint the form keeps only the pixels that are not the key
    /// colour (and its visible child controls), so the desktop shows through the rest even where
    /// the windowing system paints the key colour.
    /// </summary>
    public class BaseForm : Form
    {
        private bool closingByCode;
        private bool shaping;
        private bool shapePending;
        private List<Rectangle> shape;

        public BaseForm()
        {
            FormBorderStyle = FormBorderStyle.None;
        }

        public bool DisableUserClose { get; set; }

        public void DoClose()
        {
            closingByCode = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DisableUserClose && !closingByCode && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Load has run here (it may set the key), and the window is not on screen yet: the first
        /// shape is set before it shows.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (TransparencyKey != Color.Empty)
            {
                UpdateKeyShape();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!shaping && !shapePending && TransparencyKey != Color.Empty && IsHandleCreated)
            {
                // After the whole paint, subclass drawing included.
                shapePending = true;
                BeginInvoke(new Action(UpdateKeyShape));
            }
        }

        /// <summary>
        /// Gives the form the shape of the rectangles (Region and the window on the display),
        /// unless it has it already.
        /// </summary>
        protected void ApplyShape(List<Rectangle> rectangles)
        {
            if (shape != null && shape.SequenceEqual(rectangles))
            {
                return;
            }
            shape = rectangles;
            var region = new Region(Rectangle.Empty);
            if (rectangles.Count > 0)
            {
                using (var path = new GraphicsPath(FillMode.Winding))
                {
                    path.AddRectangles(rectangles.ToArray());
                    region.Union(path);
                }
            }
            Region old = Region;
            Region = region;
            if (old != null)
            {
                old.Dispose();
            }
            if (IsHandleCreated)
            {
                WindowShape.Apply(Handle, shape);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (shape != null)
            {
                WindowShape.Apply(Handle, shape);
            }
        }

        private void UpdateKeyShape()
        {
            shapePending = false;
            if (IsDisposed || TransparencyKey == Color.Empty || ClientSize.Width <= 0 || ClientSize.Height <= 0)
            {
                return;
            }

            List<Rectangle> rectangles;
            using (var bitmap = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    shaping = true;
                    try
                    {
                        var args = new PaintEventArgs(graphics, ClientRectangle);
                        OnPaintBackground(args);
                        OnPaint(args);
                    }
                    finally
                    {
                        shaping = false;
                    }
                }
                int key = Color.FromArgb(255, TransparencyKey).ToArgb();
                rectangles = WindowShape.ShapeOf(bitmap, pixel => pixel != key);
            }
            rectangles.AddRange(Controls.Cast<Control>().Where(control => control.Visible).Select(control => control.Bounds));
            ApplyShape(rectangles);
        }
    }
}
