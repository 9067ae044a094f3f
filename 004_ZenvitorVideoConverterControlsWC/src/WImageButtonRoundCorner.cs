/*
 * Draws a rounded-rectangle background for each of four button states and stores each one in the
 * base class's background properties, so the base mouse handlers swap them in. A single handler,
 * attached to HandleCreated and SizeChanged, renders the four bitmaps at the padded client size.
 * It uses the chosen fill and border colours and scales them by the ratios from DpiEx.RefreshDpi.
 * Empty hover, down and disable colours fall back to other states' colours. After storing the
 * bitmaps, the handler reapplies Disabled so that the shown background matches the current state.
 */
namespace Zenvitor.VideoConverter.Controls.WControl
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.Infrastructure.Utility;

    public class WImageButtonRoundCorner : WImageButton
    {
        /// <summary>
        /// Fill colours per state; the handler below chooses fallbacks for empty ones, and an empty
        /// border colour means no border is drawn.
        /// </summary>
        public Color NormalBackColor { get; set; }
        public Color DownBackColor { get; set; }
        public Color HoverBackColor { get; set; }
        public Color DisableBackColor { get; set; }
        public Color NormalBorderColor { get; set; }
        public Color DownBorderColor { get; set; }
        public Color HoverBorderColor { get; set; }
        public Color DisableBorderColor { get; set; }

        /// <summary>
        /// Passed, together with the DPI ratios, to CreateRoundPath and DrawRoundRectangle for
        /// every state bitmap.
        /// </summary>
        public ArcRadiusF CornerRadius { get; set; }

        public WImageButtonRoundCorner() {
            // Built once and attached to both events. The base constructor subscribed to
            // SizeChanged first, so any background the base built from piece images is replaced
            // here.
            var erfunc = new EventHandler((sender, args) =>
            {
                var btn = sender as WImageButton;
                if (btn != null)
                {
                    float ratioX, ratioY;
                    // The two ratios become the scale for the corner arcs and the borders of all
                    // four bitmaps.
                    DpiEx.RefreshDpi(btn, out ratioX, out ratioY);

                    //计算内容
                    var clientRectangle = btn.ClientRectangle;
                    // Shrinks the area by Padding on every side. For a 120x32 client with padding
                    // 2 all round, the bitmaps are 116x28, and the base's centred background
                    // layout leaves the padding bare around them.
                    clientRectangle = Rectangle.FromLTRB(
                                clientRectangle.Left + Padding.Left,
                                clientRectangle.Top + Padding.Top,
                                clientRectangle.Right - Padding.Right,
                                clientRectangle.Bottom - Padding.Bottom
                                );
                    // Padding larger than the client gives a non-positive size; then no bitmaps
                    // are rebuilt and the previous ones stay.
                    if (clientRectangle.Width > 0 && clientRectangle.Height > 0)
                    {
                        //产生normal
                        using (var bmp = new Bitmap(clientRectangle.Width, clientRectangle.Height))
                        {
                            using (var graphics = Graphics.FromImage(bmp))
                            {
                                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                                var rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
                                using (var path = rectangle.CreateRoundPath(CornerRadius, ratioX, ratioY))
                                {
                                    using (var brush = new SolidBrush(NormalBackColor))
                                    {
                                        graphics.FillPath(brush, path);
                                    }
                                }
                                var borderColor = NormalBorderColor;
                                if (!borderColor.IsEmpty)
                                {
                                    graphics.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rectangle,
                                        CornerRadius = CornerRadius,
                                        ScaleX = ratioX,
                                        ScaleY = ratioY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(borderColor)
                                    });
                                }
                            }
                            // The bitmap is disposed when its using block ends, so a clone is what
                            // gets stored and shown.
                            btn.BackgroundNormalImage = bmp.Clone() as Image;

                            btn.BackgroundImage = btn.BackgroundNormalImage;
                        }

                        //产生hover
                        using (var bmp = new Bitmap(clientRectangle.Width, clientRectangle.Height))
                        {
                            using (var graphics = Graphics.FromImage(bmp))
                            {
                                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                                var rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
                                using (var path = rectangle.CreateRoundPath(CornerRadius, ratioX, ratioY))
                                {
                                    // An empty HoverBackColor falls back to NormalBackColor, and
                                    // the border colour follows the same rule.
                                    using (var brush = new SolidBrush(HoverBackColor.IsEmpty ? NormalBackColor : HoverBackColor))
                                    {
                                        graphics.FillPath(brush, path);
                                    }
                                }
                                var borderColor = HoverBorderColor.IsEmpty ? NormalBorderColor : HoverBorderColor;
                                if (!borderColor.IsEmpty)
                                {
                                    graphics.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rectangle,
                                        CornerRadius = CornerRadius,
                                        ScaleX = ratioX,
                                        ScaleY = ratioY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(borderColor)
                                    });
                                }
                            }

                            btn.BackgroundHoverImage = bmp.Clone() as Image;
                        }

                        //产生down
                        using (var bmp = new Bitmap(clientRectangle.Width, clientRectangle.Height))
                        {
                            using (var graphics = Graphics.FromImage(bmp))
                            {
                                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                                var rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
                                using (var path = rectangle.CreateRoundPath(CornerRadius, ratioX, ratioY))
                                {
                                    // Fallback chain: DownBackColor, else HoverBackColor, else
                                    // NormalBackColor; the border colour chains the same way.
                                    using (var brush = new SolidBrush(DownBackColor.IsEmpty ? HoverBackColor.IsEmpty ? NormalBackColor : HoverBackColor : DownBackColor))
                                    {
                                        graphics.FillPath(brush, path);
                                    }
                                }
                                var borderColor = DownBorderColor.IsEmpty ? HoverBorderColor.IsEmpty ? NormalBorderColor : HoverBorderColor : DownBorderColor;
                                if (!borderColor.IsEmpty)
                                {
                                    graphics.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rectangle,
                                        CornerRadius = CornerRadius,
                                        ScaleX = ratioX,
                                        ScaleY = ratioY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(borderColor)
                                    });
                                }

                            }
                            btn.BackgroundDownImage = bmp.Clone() as Image;
                        }

                        //产生Disable
                        using (var bmp = new Bitmap(clientRectangle.Width, clientRectangle.Height))
                        {
                            using (var graphics = Graphics.FromImage(bmp))
                            {
                                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                                var rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
                                using (var path = rectangle.CreateRoundPath(CornerRadius, ratioX, ratioY))
                                {
                                    // The disabled state falls back straight to the normal colours
                                    // and skips hover and down.
                                    using (var brush = new SolidBrush(DisableBackColor.IsEmpty ? NormalBackColor : DisableBackColor))
                                    {
                                        graphics.FillPath(brush, path);
                                    }
                                }
                                var borderColor = DisableBorderColor.IsEmpty ? NormalBorderColor : DisableBorderColor;
                                if (!borderColor.IsEmpty)
                                {
                                    graphics.DrawRoundRectangle(new RoundRectangleArgs
                                    {
                                        Rectangle = rectangle,
                                        CornerRadius = CornerRadius,
                                        ScaleX = ratioX,
                                        ScaleY = ratioY,
                                        DrawBorder = true,
                                        BorderPen = new Pen(borderColor)
                                    });
                                }
                            }

                            btn.BackgroundDisableImage = bmp.Clone() as Image;
                        }
                        // Assigning Disabled to itself runs its setter, which picks the normal or
                        // disable background for the current state and also raises DisabledChanged
                        // on every rebuild. Invalidate then queues a repaint.
                        btn.Disabled = btn.Disabled;
                        btn.Invalidate();
                    }
                }
            });

            // Handle creation gives the first render. Later size changes, including those the base
            // raises for font changes, redraw all four bitmaps.
            HandleCreated += erfunc;
            SizeChanged += erfunc;
        }
    }
}
