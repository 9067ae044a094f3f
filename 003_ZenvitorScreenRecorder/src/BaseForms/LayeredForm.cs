using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.ScreenRecorder.BaseForms
{
    /// <summary>
    /// A form that shows one picture with transparency (UpdateLayeredWindow): the form keeps the
    /// picture's non-transparent pixels (its Region) and paints them; what is transparent lets
    /// the desktop and the mouse through. Semi-transparent pixels are shown opaque. Until a
    /// picture comes the form shows nothing.
    /// </summary>
    public class LayeredForm : BaseForm
    {
        private Bitmap layer;

        public LayeredForm()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            ApplyShape(new System.Collections.Generic.List<Rectangle>());
        }

        /// <summary>
        /// Shows the picture (a copy is kept), placed at the form's top left corner.
        /// </summary>
        public void UpdateLayeredWindow(Bitmap bitmap)
        {
            Bitmap old = layer;
            layer = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format32bppArgb);
            if (old != null)
            {
                old.Dispose();
            }
            ApplyShape(WindowShape.ShapeOf(layer, pixel => (pixel >> 24) != 0));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (layer != null)
            {
                e.Graphics.DrawImageUnscaled(layer, 0, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && layer != null)
            {
                layer.Dispose();
                layer = null;
            }
            base.Dispose(disposing);
        }
    }
}
