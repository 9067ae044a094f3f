using System;
using System.Drawing;
using System.Windows.Forms;

using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.Infrastructure.Utility;

// ReSharper disable once CheckNamespace
namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// Page button of the main window's title bar (convert, download, record, MV): icon before
    /// text, sized to its content, with hover and checked backgrounds redrawn to the client size
    /// whenever the handle is created or the control is resized. The checked one carries an accent
    /// line along its bottom edge.
    /// </summary>
    sealed class WImageRadioButtonMainTab : WImageRadioButton
    {
        public WImageRadioButtonMainTab()
        {
            Appearance = Appearance.Button;
            ForeColor = Color.FromArgb(0xCD, 0xCF, 0xD2);
            CheckedForeColor = Color.White;
            Dock = DockStyle.Fill;
            AutoSize = true;
            MinimumSize = new Size(0x40, 0);
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            TextImageSpace = 6;
            Padding = new Padding(0x0C, 0, 0x0C, 0);
            Margin = Padding.Empty;
            Font = GlobalFonts.Font14;

            EventHandler sizeChanged = (sender, args) =>
            {
                var rb = sender as WImageRadioButton;
                if (rb == null)
                    return;
                var rec = rb.ClientRectangle;
                // A Bitmap cannot be created with a zero width or height.
                if (rec.Width <= 0 || rec.Height <= 0)
                    return;
                float scaleX, scaleY;
                DpiEx.RefreshDpi(rb, out scaleX, out scaleY);

                // The hover image is the checked image at half alpha.
                Func<int, Image> build = alpha =>
                {
                    var bitmap = new Bitmap(rec.Width, rec.Height);
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                        g.DrawRoundRectangle(new RoundRectangleArgs
                        {
                            Rectangle = rec,
                            ScaleX = scaleX,
                            ScaleY = scaleY,
                            DrawBackground = true,
                            BackgroundBrush = new SolidBrush(Color.FromArgb(alpha, 0x24, 0x2A, 0x31))
                        });
                        var h = 2 * scaleY;
                        using (var pen = new Pen(Color.FromArgb(alpha, 0x1C, 0xA3, 0xE9), h))
                        {
                            g.DrawLine(pen, new PointF(0, rec.Height - scaleY), new PointF(rec.Width, rec.Height - scaleY));
                        }
                    }
                    return bitmap;
                };
                rb.BackgroundHoverImage = build(0x7F);
                rb.BackgroundDownImage = build(0xFF);
                rb.Disabled = rb.Disabled;
            };
            HandleCreated += sizeChanged;
            SizeChanged += (sender, args) =>
            {
                sizeChanged(sender, args);
                var mousePos = Control.MousePosition;
                OnMouseUp(new MouseEventArgs(Control.MouseButtons, 0x01, mousePos.X, mousePos.Y, 0));
            };
        }
    }
}
