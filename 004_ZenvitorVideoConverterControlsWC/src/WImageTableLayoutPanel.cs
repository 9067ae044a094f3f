using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Transparent table layout that draws border sides (a rounded border when CornerRadius is set
    /// and all sides are chosen), an optional rounded shape over BackBackColor, a background of
    /// three images and, with CellBorderPen, a frame around every cell. With ExStyleTransparent the
    /// mouse passes through it to the window beneath.
    /// </summary>
    public class WImageTableLayoutPanel : TableLayoutPanel
    {
        private Color _borderColor;
        private AnchorStyles _borderSides;

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        public AnchorStyles BorderSides
        {
            get { return _borderSides; }
            set
            {
                _borderSides = value;
                Invalidate();
            }
        }

        public Color BackBackColor { get; set; }

        public ArcRadiusF CornerRadius { get; set; }

        public Pen CellBorderPen { get; set; }

        /// <summary>
        /// Cursor that ResetCursor returns to; null means the default cursor.
        /// </summary>
        public Cursor CursorDefault { get; set; }

        /// <summary>
        /// Read when the handle is created.
        /// </summary>
        public bool ExStyleTransparent { get; set; }

        public Image LeftImage { get; set; }
        public Image MiddleImage { get; set; }
        public Image RightImage { get; set; }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= ExStyleTransparent ? 0x20 : 0;
                return cp;
            }
        }

        public WImageTableLayoutPanel()
        {
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;

            MouseEnter += (sender, args) =>
            {
                var control = sender as Control;
                if (control != null && control.Parent != null)
                    control.Parent.ResetCursor();
            };
        }

        public override void ResetCursor()
        {
            Cursor = CursorDefault ?? DefaultCursor;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            WImagePanelPainter.PaintBackground(this, e, BackBackColor, CornerRadius,
                LeftImage, MiddleImage, RightImage, base.OnPaintBackground);
            WImagePanelPainter.PaintBorder(this, e.Graphics, BorderSides, BorderColor, CornerRadius);
        }

        protected override void OnCellPaint(TableLayoutCellPaintEventArgs e)
        {
            base.OnCellPaint(e);
            if (CellBorderPen != null)
            {
                var bounds = e.CellBounds;
                e.Graphics.DrawRectangle(CellBorderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // WM_NCHITTEST: HTTRANSPARENT hands the mouse to the window beneath.
            if (m.Msg == 0x84 && ExStyleTransparent)
                m.Result = new IntPtr(-1);
        }
    }
}
