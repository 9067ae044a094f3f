/*
 * Static layout and drawing helpers for owner-drawn image buttons. Align places a size in a
 * rectangle by a ContentAlignment, and TextFlags turns the same alignment into TextRenderer flags;
 * DrawContent uses both to split an area between image and text. GlyphRectangle sizes and places
 * the check square or radio circle and returns the rest of the area through its out parameter.
 * Callers draw the glyph with DrawCheckGlyph or DrawRadioGlyph and pass that rest to DrawContent.
 * No method keeps state, and the glyph methods put back the SmoothingMode they change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Drawing shared by the owner-drawn WImageCheckBox and WImageRadioButton: the image and text
    /// laid out by ImageAlign, TextAlign and TextImageRelation, and the border sides.
    /// </summary>
    internal static class WImageButtonPainter
    {
        /// <summary>
        /// Left, right or centred on x and top, bottom or middle on y, each chosen on its own from
        /// the alignment. Centring uses integer division: a 20x10 size in 0,0,100,40 with
        /// MiddleCenter lands at 40,15. A size larger than the area gets a negative offset, so when
        /// centred it spills equally over both sides.
        /// </summary>
        public static Rectangle Align(Size size, Rectangle area, ContentAlignment alignment)
        {
            int x, y;
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    x = area.Left;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = area.Right - size.Width;
                    break;
                // Centre columns and any value not listed fall here.
                default:
                    x = area.Left + (area.Width - size.Width) / 2;
                    break;
            }
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = area.Top;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = area.Bottom - size.Height;
                    break;
                default:
                    y = area.Top + (area.Height - size.Height) / 2;
                    break;
            }
            return new Rectangle(new Point(x, y), size);
        }

        /// <summary>
        /// WordBreak is always on; callers that want a single line must remove it, as WImageListBox
        /// does.
        /// </summary>
        public static TextFormatFlags TextFlags(ContentAlignment alignment, bool ellipsis, bool mnemonic)
        {
            var flags = TextFormatFlags.WordBreak;
            switch (alignment)
            {
                case ContentAlignment.TopLeft: flags |= TextFormatFlags.Top | TextFormatFlags.Left; break;
                case ContentAlignment.TopCenter: flags |= TextFormatFlags.Top | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.TopRight: flags |= TextFormatFlags.Top | TextFormatFlags.Right; break;
                case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Left; break;
                case ContentAlignment.MiddleRight: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Right; break;
                case ContentAlignment.BottomLeft: flags |= TextFormatFlags.Bottom | TextFormatFlags.Left; break;
                case ContentAlignment.BottomCenter: flags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.BottomRight: flags |= TextFormatFlags.Bottom | TextFormatFlags.Right; break;
                // MiddleCenter and any value not listed centre both ways.
                default: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter; break;
            }
            if (ellipsis)
                flags |= TextFormatFlags.EndEllipsis;
            // With NoPrefix an ampersand shows as itself instead of underlining the next letter.
            if (!mnemonic)
                flags |= TextFormatFlags.NoPrefix;
            return flags;
        }

        /// <summary>
        /// Draws image and text inside area. Beside each other (ImageBeforeText, TextBeforeImage)
        /// or above each other (ImageAboveText, TextAboveImage) the image takes its own strip plus
        /// space pixels, and the text is aligned in what is left; Overlay draws both over the whole
        /// area.
        /// </summary>
        public static void DrawContent(Graphics g, ButtonBase button, Rectangle area, Image image, Color foreColor, int space)
        {
            var text = button.Text;
            var textArea = area;
            if (image != null)
            {
                var imageArea = area;
                // With no text the image is aligned in the whole area; with no image the text gets
                // the whole area.
                if (!string.IsNullOrEmpty(text))
                {
                    // Overlay, and any other relation, has no case here, so image and text share
                    // the full area.
                    switch (button.TextImageRelation)
                    {
                        case TextImageRelation.ImageBeforeText:
                            // Example: area 0,0,100,24, a 16-pixel-wide image and space 2 give an
                            // image strip from 0 to 16 and text from 18 to 100.
                            imageArea = new Rectangle(area.Left, area.Top, image.Width, area.Height);
                            textArea = Rectangle.FromLTRB(imageArea.Right + space, area.Top, area.Right, area.Bottom);
                            break;
                        case TextImageRelation.TextBeforeImage:
                            imageArea = new Rectangle(area.Right - image.Width, area.Top, image.Width, area.Height);
                            textArea = Rectangle.FromLTRB(area.Left, area.Top, imageArea.Left - space, area.Bottom);
                            break;
                        case TextImageRelation.ImageAboveText:
                            imageArea = new Rectangle(area.Left, area.Top, area.Width, image.Height);
                            textArea = Rectangle.FromLTRB(area.Left, imageArea.Bottom + space, area.Right, area.Bottom);
                            break;
                        case TextImageRelation.TextAboveImage:
                            imageArea = new Rectangle(area.Left, area.Bottom - image.Height, area.Width, image.Height);
                            textArea = Rectangle.FromLTRB(area.Left, area.Top, area.Right, imageArea.Top - space);
                            break;
                    }
                }
                // Inside a strip exactly as wide (or as high) as the image, only the other axis of
                // ImageAlign moves it.
                g.DrawImage(image, Align(image.Size, imageArea, button.ImageAlign));
            }
            // Text is skipped when image and spacing leave no room, for example when an image
            // wider than the area gives a negative text width.
            if (!string.IsNullOrEmpty(text) && textArea.Width > 0 && textArea.Height > 0)
            {
                TextRenderer.DrawText(g, text, button.Font, textArea, foreColor,
                    TextFlags(button.TextAlign, button.AutoEllipsis, button.UseMnemonic));
            }
        }

        /// <summary>
        /// One-pixel lines on the chosen sides, inside the client area; nothing for an empty
        /// colour.
        /// </summary>
        public static void DrawBorder(Graphics g, Rectangle rect, AnchorStyles sides, Color color)
        {
            // An empty colour or no sides draws nothing and creates no pen.
            if (color.IsEmpty || sides == AnchorStyles.None)
                return;
            using (var pen = new Pen(color))
            {
                // Right and Bottom of a Rectangle are exclusive, so every line ends at Right - 1
                // or Bottom - 1 to stay inside.
                if ((sides & AnchorStyles.Left) == AnchorStyles.Left)
                    g.DrawLine(pen, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
                if ((sides & AnchorStyles.Right) == AnchorStyles.Right)
                    g.DrawLine(pen, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
                if ((sides & AnchorStyles.Top) == AnchorStyles.Top)
                    g.DrawLine(pen, rect.Left, rect.Top, rect.Right - 1, rect.Top);
                if ((sides & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                    g.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
            }
        }

        /// <summary>
        /// Square of the check box or circle of the radio button, 13 units at 96 dpi, placed by
        /// checkAlign; returns the area that remains for the content beside it.
        /// </summary>
        public static Rectangle GlyphRectangle(Rectangle area, ContentAlignment checkAlign, float scale, int space, out Rectangle remaining)
        {
            // Math.Round rounds halves to even: at scale 1.5 the side is 19.5, rounded to 20; at
            // 1.25 it is 16.25, rounded to 16.
            var side = (int)Math.Round(13 * scale);
            var glyph = Align(new Size(side, side), area, checkAlign);
            // Right-aligned glyphs leave the room to their left; every other alignment, centred
            // ones included, leaves it to the right of the glyph, space pixels away.
            switch (checkAlign)
            {
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    remaining = Rectangle.FromLTRB(area.Left, area.Top, glyph.Left - space, area.Bottom);
                    break;
                default:
                    remaining = Rectangle.FromLTRB(glyph.Right + space, area.Top, area.Right, area.Bottom);
                    break;
            }
            return glyph;
        }

        public static void DrawCheckGlyph(Graphics g, Rectangle box, CheckState state, Color border, Color back, Color check, float scale)
        {
            // The caller's smoothing mode is used for the square so its edges stay crisp;
            // anti-aliasing is switched on only for the mark, and the mode is restored at the end.
            var mode = g.SmoothingMode;
            using (var brush = new SolidBrush(back))
                g.FillRectangle(brush, box);
            using (var pen = new Pen(border))
                g.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (state == CheckState.Checked)
            {
                using (var pen = new Pen(check, 2f * scale))
                {
                    // Tick points as fractions of the box: for a 13-pixel box at 0,0 they are
                    // about 2.9,6.5 then 5.5,9.1 then 10.1,3.9.
                    g.DrawLines(pen, new[]
                    {
                        new PointF(box.Left + box.Width * 0.22f, box.Top + box.Height * 0.50f),
                        new PointF(box.Left + box.Width * 0.42f, box.Top + box.Height * 0.70f),
                        new PointF(box.Left + box.Width * 0.78f, box.Top + box.Height * 0.30f)
                    });
                }
            }
            else if (state == CheckState.Indeterminate)
            {
                // Indeterminate shows a filled inner square: a 13-pixel box shrinks by 3 on each
                // side to 7x7. Unchecked draws only the box.
                using (var brush = new SolidBrush(check))
                    g.FillRectangle(brush, Rectangle.Inflate(box, -box.Width / 4, -box.Height / 4));
            }
            g.SmoothingMode = mode;
        }

        public static void DrawRadioGlyph(Graphics g, Rectangle circle, bool isChecked, Color border, Color back, Color check)
        {
            var mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // One pixel smaller so the anti-aliased outline stays within the glyph rectangle.
            var rect = new RectangleF(circle.X, circle.Y, circle.Width - 1, circle.Height - 1);
            using (var brush = new SolidBrush(back))
                g.FillEllipse(brush, rect);
            using (var pen = new Pen(border))
                g.DrawEllipse(pen, rect);
            if (isChecked)
            {
                // Shrinks by a quarter of the width on each side, leaving a dot half the circle's
                // diameter: 12 becomes 6.
                rect.Inflate(-rect.Width * 0.25f, -rect.Height * 0.25f);
                using (var brush = new SolidBrush(check))
                    g.FillEllipse(brush, rect);
            }
            g.SmoothingMode = mode;
        }
    }
}
