using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Radio button shown as a button whose backgrounds are rounded rectangles built from the state
    /// colours: normal, hover, down (which is also the checked look) and disabled. An empty colour
    /// falls back to the normal one, and an empty border colour draws no border. The images are
    /// rebuilt on handle creation and on every size change.
    /// </summary>
    public class WImageRadioButtonRoundCorner : WImageRadioButton
    {
        public Color NormalBorderColor { get; set; }
        public Color HoverBorderColor { get; set; }
        public Color DownBorderColor { get; set; }
        public Color DisableBorderColor { get; set; }

        /// <summary>
        /// Scaled by the current DPI each time the images are rebuilt.
        /// </summary>
        public ArcRadiusF CornerRadius { get; set; }

        public WImageRadioButtonRoundCorner()
        {
            Appearance = Appearance.Button;
            EventHandler resetBackgroundImage = (sender, args) =>
            {
                var rb = sender as WImageRadioButtonRoundCorner;
                if (rb == null)
                    return;
                float scaleX, scaleY;
                DpiEx.RefreshDpi(rb, out scaleX, out scaleY);
                var rect = rb.ClientRectangle;
                // The images leave out Padding and are centred by ImageLayout.Center.
                rect = Rectangle.FromLTRB(rect.Left + Padding.Left, rect.Top + Padding.Top, rect.Right - Padding.Right, rect.Bottom - Padding.Bottom);
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                Func<Color, Color, Image> build = (back, border) =>
                {
                    var bmp = new Bitmap(rect.Width, rect.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        // One pixel smaller, so the right and bottom border lines fall on the last
                        // pixel row and column.
                        var shape = new Rectangle(0, 0, bmp.Width - 1, bmp.Height - 1);
                        if (!back.IsEmpty)
                        {
                            using (var path = shape.CreateRoundPath(CornerRadius, scaleX, scaleY))
                            using (var brush = new SolidBrush(back))
                            {
                                g.FillPath(brush, path);
                            }
                        }
                        if (!border.IsEmpty)
                        {
                            g.DrawRoundRectangle(new RoundRectangleArgs
                            {
                                Rectangle = shape,
                                CornerRadius = CornerRadius,
                                ScaleX = scaleX,
                                ScaleY = scaleY,
                                DrawBorder = true,
                                BorderPen = new Pen(border)
                            });
                        }
                    }
                    return bmp;
                };

                rb.BackgroundNormalImage = build(NormalBackColor, NormalBorderColor);
                rb.BackgroundHoverImage = build(HoverBackColor.IsEmpty ? NormalBackColor : HoverBackColor,
                    HoverBorderColor.IsEmpty ? NormalBorderColor : HoverBorderColor);
                rb.BackgroundDownImage = build(DownBackColor.IsEmpty ? NormalBackColor : DownBackColor,
                    DownBorderColor.IsEmpty ? NormalBorderColor : DownBorderColor);
                rb.BackgroundHoverCheckedImage = build(HoverCheckedBackColor.IsEmpty ? (DownBackColor.IsEmpty ? NormalBackColor : DownBackColor) : HoverCheckedBackColor,
                    DownBorderColor.IsEmpty ? NormalBorderColor : DownBorderColor);
                rb.BackgroundDisableImage = build(DisableBackColor.IsEmpty ? NormalBackColor : DisableBackColor,
                    DisableBorderColor.IsEmpty ? NormalBorderColor : DisableBorderColor);
                rb.BackgroundDisableCheckedImage = build(DisableCheckedBackColor.IsEmpty ? (DisableBackColor.IsEmpty ? NormalBackColor : DisableBackColor) : DisableCheckedBackColor,
                    DisableBorderColor.IsEmpty ? NormalBorderColor : DisableBorderColor);
                // Applies the image of the current state.
                rb.Disabled = rb.Disabled;
            };
            HandleCreated += resetBackgroundImage;
            SizeChanged += resetBackgroundImage;
        }
    }
}
