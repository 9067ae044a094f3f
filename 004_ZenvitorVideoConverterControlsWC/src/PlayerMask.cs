using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Message laid over the player: Text in ForeColor (white when empty), centred on a dimmed
    /// backdrop that covers the whole player. The mouse passes through it on Windows.
    /// </summary>
    public class PlayerMask : WShadowWindow
    {
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // WS_EX_TRANSPARENT
                cp.ExStyle |= 0x20;
                return cp;
            }
        }

        public PlayerMask(Control player)
            : base(player)
        {
            Thickness = 0;
            CornerRadius = ArcRadiusF.Empty;
            CornerRadiusAdjust = ArcRadiusF.Empty;
            Font = GlobalFonts.Font14;
            var parent = player.Parent;
            Bounds = parent == null ? player.Bounds : parent.RectangleToScreen(player.Bounds);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            RePaint();
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            RePaint();
        }

        protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1)
        {
            using (var brush = new SolidBrush(Color.FromArgb(160, Color.Black)))
            {
                g.FillRectangle(brush, rcInner);
            }
            var text = Text;
            if (!string.IsNullOrEmpty(text))
            {
                // An empty colour resets ForeColor to the default, which shows as white here.
                var color = ForeColor.IsEmpty || ForeColor.A == 0 || ForeColor == DefaultForeColor ? Color.White : ForeColor;
                using (var brush = new SolidBrush(color))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    g.DrawString(text, Font, brush, rcInner, format);
                }
            }
        }
    }
}
