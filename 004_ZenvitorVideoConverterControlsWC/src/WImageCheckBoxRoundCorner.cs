/*
 * Builds a button-style check box whose six state backgrounds are drawn in code as filled rounded
 * rectangles with optional borders, inside the client area reduced by Padding. One handler, run on
 * HandleCreated and SizeChanged, paints normal, hover, pressed, disabled, hover-checked and
 * disabled-checked bitmaps and stores clones on the base class properties. A state's fill and
 * border fall back to the normal colors when left empty, and the checked variants fall back
 * further through the pressed or disabled colors. The visible background is settled by later
 * assignments overriding earlier ones: normal, then down if checked, disabled if disabled, and
 * disabled-checked if both.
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
    public class WImageCheckBoxRoundCorner : WImageCheckBox
    {
        /// <summary>
        /// Border for the normal image and the fallback for every other state's border; left as
        /// Color.Empty, it leaves states without their own border color borderless.
        /// </summary>
        public Color NormalBorderColor { get; set; }

        /// <summary>
        /// Also used for the hover-checked image, which has no border property of its own.
        /// </summary>
        public Color DownBorderColor { get; set; }

        public Color HoverBorderColor { get; set; }

        public Color DisableBorderColor { get; set; }

        /// <summary>
        /// Passed with the DPI scale factors both to CreateRoundPath for the fill and to
        /// DrawRoundRectangle for the border, so fill and outline share one corner shape.
        /// </summary>
        public ArcRadiusF CornerRadius { get; set; }

        /// <summary>
        /// Hides the base Appearance with a private setter, so code holding this type cannot switch
        /// it away from Button; a reference typed as the base class still reaches the base setter.
        /// </summary>
        public new Appearance Appearance
        {
            get { return base.Appearance; }
            private set { base.Appearance = value; }
        }

        public WImageCheckBoxRoundCorner()
        {
            Appearance = Appearance.Button;
            // Colors, padding and radius are read when the handler runs, so changes to them show
            // only after the next HandleCreated or SizeChanged.
            EventHandler resetBackgroundImage = (sender, args) =>
            {
                var cb = sender as WImageCheckBox;
                if (cb != null)
                {
                    float scaleX, scaleY;
                    DpiEx.RefreshDpi(cb, out scaleX, out scaleY);
                    var rect = cb.ClientRectangle;
                    // Shrinks the area by Padding; with a 100 by 40 client and Padding 5 on each
                    // side, FromLTRB(5, 5, 95, 35) gives a 90 by 30 bitmap. Each shape is then
                    // drawn from the bitmap's own origin.
                    rect = Rectangle.FromLTRB(rect.Left + Padding.Left, rect.Top + Padding.Top, rect.Right - Padding.Right, rect.Bottom - Padding.Bottom);
                    // If Padding leaves no area, nothing is redrawn, because a Bitmap with zero or
                    // negative size throws; the old images remain.
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                // One pixel smaller than the bitmap so a 1-pixel border on the
                                // right and bottom edges stays inside it: a 90 by 30 bitmap uses
                                // 0, 0, 89, 29.
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    using (var brush = new SolidBrush(NormalBackColor))
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                var color = NormalBorderColor;
                                // Color.IsEmpty is true only for Color.Empty, not for Transparent,
                                // so the border is skipped only when no color was set.
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            // The working bitmap is disposed at the end of its using block, so a
                            // Clone is what the control keeps.
                            cb.BackgroundNormalImage = bmp.Clone() as Image;
                            cb.BackgroundImage = cb.BackgroundNormalImage;
                        }
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    // An unset hover fill falls back to NormalBackColor, the same
                                    // rule the pressed and disabled images use.
                                    using (var brush = new SolidBrush(HoverBackColor.IsEmpty ? NormalBackColor : HoverBackColor))
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                // The border falls back the same way, and the result may still be
                                // empty, which skips the border.
                                var color = HoverBorderColor.IsEmpty ? NormalBorderColor : HoverBorderColor;
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            cb.BackgroundHoverImage = bmp.Clone() as Image;
                        }
                        // Pressed image, drawn like the others with DownBackColor and
                        // DownBorderColor falling back to the normal colors.
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    using (var brush = new SolidBrush(DownBackColor.IsEmpty ? NormalBackColor : DownBackColor))
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                var color = DownBorderColor.IsEmpty ? NormalBorderColor : DownBorderColor;
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            cb.BackgroundDownImage = bmp.Clone() as Image;
                            // A checked control shows the pressed image at once; because this
                            // comes after the normal assignment, it replaces it.
                            if (cb.Checked)
                            {
                                cb.BackgroundImage = cb.BackgroundDownImage;
                            }
                        }
                        // Disabled image, drawn with DisableBackColor and DisableBorderColor under
                        // the same fallback rule.
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    using (
                                        var brush = new SolidBrush(DisableBackColor.IsEmpty ? NormalBackColor : DisableBackColor)
                                        )
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                var color = DisableBorderColor.IsEmpty ? NormalBorderColor : DisableBorderColor;
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            cb.BackgroundDisableImage = bmp.Clone() as Image;
                            // Disabled wins over checked here: a checked, disabled control lands
                            // on this image unless the disabled-checked step below replaces it.
                            if (cb.Disabled)
                            {
                                cb.BackgroundImage = cb.BackgroundDisableImage;
                            }
                        }
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    // Three-step fallback: HoverCheckedBackColor, else
                                    // DownBackColor, else NormalBackColor.
                                    using (
                                        var brush =
                                            new SolidBrush(HoverCheckedBackColor.IsEmpty
                                                ? (DownBackColor.IsEmpty ? NormalBackColor : DownBackColor)
                                                : HoverCheckedBackColor))
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                // The border uses the pressed border color, then the normal one.
                                var color = DownBorderColor.IsEmpty ? NormalBorderColor : DownBorderColor;
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            cb.BackgroundHoverCheckedImage = bmp.Clone() as Image;
                        }
                        using (var bmp = new Bitmap(rect.Width, rect.Height))
                        {
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                var rect2 = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                                using (var path = rect2.CreateRoundPath(CornerRadius, scaleX, scaleY))
                                {
                                    // The fill falls back from DisableCheckedBackColor to
                                    // DisableBackColor to NormalBackColor; the border uses the
                                    // disabled rule.
                                    using (
                                        var brush =
                                            new SolidBrush(DisableCheckedBackColor.IsEmpty
                                                ? (DisableBackColor.IsEmpty ? NormalBackColor : DisableBackColor)
                                                : DisableCheckedBackColor))
                                    {
                                        g.FillPath(brush, path);
                                    }
                                }
                                var color = DisableBorderColor.IsEmpty ? NormalBorderColor : DisableBorderColor;
                                if (!color.IsEmpty)
                                {
                                    g.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rect2,
                                        CornerRadius = CornerRadius,
                                        ScaleX = scaleX,
                                        ScaleY = scaleY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(color)
                                    });
                                }
                            }
                            cb.BackgroundDisableCheckedImage = bmp.Clone() as Image;
                            // Last background assignment: with Disabled and Checked both true, the
                            // sequence normal, down, disabled ends here on the disabled-checked
                            // image.
                            if (cb.Disabled && Checked)
                            {
                                cb.BackgroundImage = cb.BackgroundDisableCheckedImage;
                            }
                        }
                        // Repaints so the newly chosen background appears at once.
                        cb.Invalidate();
                    }
                }
            };
            // The same handler serves both events; unlike the main convert box, no font fit or
            // mouse replay runs, and no TextChanged handler is attached here.
            HandleCreated += resetBackgroundImage;
            SizeChanged += resetBackgroundImage;
        }
    }
}
