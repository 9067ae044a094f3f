/*
 * Builds a button-style check box whose backgrounds are painted in code as a rounded, shadowed
 * rectangle in four fill colors: normal, hover, pressed and disabled. One handler redraws all four
 * bitmaps from the current client size and DPI scale factors. It runs when the window handle is
 * created and on every resize, where a font fit and a replayed mouse-up follow it. Text changes
 * only refit the font.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageCheckBoxMainConvert : WImageCheckBox
    {
        /// <summary>
        /// The DefaultValue matches what the constructor sets, so the Windows Forms designer treats
        /// MiddleRight as the default and does not write it into generated code; the override
        /// exists only to carry this attribute.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleRight)]
        public override ContentAlignment TextAlign
        {
            get { return base.TextAlign; }
            set { base.TextAlign = value; }
        }

        public WImageCheckBoxMainConvert()
        {
            Appearance = System.Windows.Forms.Appearance.Button;
            ImageAlign = ContentAlignment.MiddleCenter;
            TextAlign = ContentAlignment.MiddleRight;
            TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            // Shared by HandleCreated and the SizeChanged handler below. Each run creates four new
            // bitmaps exactly the size of ClientRectangle, so a 200 by 50 control gets four 200 by
            // 50 images, and passes scaleX and scaleY from DpiEx.RefreshDpi into every drawing
            // call.
            EventHandler resetBackgroundImage = (sender, args) =>
            {
                var cb = sender as WImageCheckBox;
                if (cb != null)
                {
                    float scaleX, scaleY;
                    DpiEx.RefreshDpi(cb, out scaleX, out scaleY);
                    var rect = cb.ClientRectangle;
                    // Drawing is skipped while the control has no area, because System.Drawing
                    // throws for a Bitmap with zero width or height; the previously stored images
                    // stay in place.
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        var normalImage = new Bitmap(rect.Width, rect.Height);
                        using (var g = Graphics.FromImage(normalImage))
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            // The four blocks differ only in BackgroundBrush. Corner radius 4.5,
                            // shadow width 6 and the shadow colors (one RGB value, alpha 0 outer
                            // and 255 inner) are repeated in each, so a change to the shape must
                            // be made in all four.
                            g.DrawRoundRectangle(new RoundRectangleArgs
                            {
                                Rectangle = rect,
                                CornerRadius = new ArcRadiusF(4.5f),
                                ScaleX = scaleX,
                                ScaleY = scaleY,
                                DrawShadow = true,
                                ShadowWidth = 6,
                                ShadowColorOuter = Color.FromArgb(0, Color.FromArgb(34, 39, 46)),
                                ShadowColorInner = Color.FromArgb(255, Color.FromArgb(34, 39, 46)),
                                DrawBackground = true,
                                BackgroundBrush = new SolidBrush(Color.FromArgb(28, 163, 233))
                            });
                        }
                        cb.BackgroundNormalImage = normalImage;
                        // The normal image also becomes the visible background at once, so a
                        // resize shows the normal look until another state image is chosen.
                        cb.BackgroundImage = cb.BackgroundNormalImage;
                        var hoverImage = new Bitmap(rect.Width, rect.Height);
                        using (var g = Graphics.FromImage(hoverImage))
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.DrawRoundRectangle(new RoundRectangleArgs
                            {
                                Rectangle = rect,
                                CornerRadius = new ArcRadiusF(4.5f),
                                ScaleX = scaleX,
                                ScaleY = scaleY,
                                DrawShadow = true,
                                ShadowWidth = 6,
                                ShadowColorOuter = Color.FromArgb(0, Color.FromArgb(34, 39, 46)),
                                ShadowColorInner = Color.FromArgb(255, Color.FromArgb(34, 39, 46)),
                                DrawBackground = true,
                                BackgroundBrush = new SolidBrush(Color.FromArgb(0, 141, 214))
                            });
                        }
                        cb.BackgroundHoverImage = hoverImage;
                        var downImage = new Bitmap(rect.Width, rect.Height);
                        using (var g = Graphics.FromImage(downImage))
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.DrawRoundRectangle(new RoundRectangleArgs
                            {
                                Rectangle = rect,
                                CornerRadius = new ArcRadiusF(4.5f),
                                ScaleX = scaleX,
                                ScaleY = scaleY,
                                DrawShadow = true,
                                ShadowWidth = 6,
                                ShadowColorOuter = Color.FromArgb(0, Color.FromArgb(34, 39, 46)),
                                ShadowColorInner = Color.FromArgb(255, Color.FromArgb(34, 39, 46)),
                                DrawBackground = true,
                                BackgroundBrush = new SolidBrush(Color.FromArgb(23, 134, 191))
                            });
                        }
                        cb.BackgroundDownImage = downImage;
                        var disableImage = new Bitmap(rect.Width, rect.Height);
                        using (var g = Graphics.FromImage(disableImage))
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.DrawRoundRectangle(new RoundRectangleArgs
                            {
                                Rectangle = rect,
                                CornerRadius = new ArcRadiusF(4.5f),
                                ScaleX = scaleX,
                                ScaleY = scaleY,
                                DrawShadow = true,
                                ShadowWidth = 6,
                                ShadowColorOuter = Color.FromArgb(0, Color.FromArgb(34, 39, 46)),
                                ShadowColorInner = Color.FromArgb(255, Color.FromArgb(34, 39, 46)),
                                DrawBackground = true,
                                BackgroundBrush = new SolidBrush(Color.FromArgb(152, 156, 161))
                            });
                        }
                        cb.BackgroundDisableImage = disableImage;
                        cb.Disabled = cb.Disabled; // force update for background image according to current Disable state
                        cb.Invalidate();
                    }
                }
            };
            // The handlers are attached after the property assignments above, so those assignments
            // never trigger them.
            HandleCreated += resetBackgroundImage;
            SizeChanged += (sender, args) =>
            {
                // Backgrounds are redrawn before the font fit and the mouse-up replay, so both run
                // with the new images already stored.
                resetBackgroundImage(sender, args);
                var cb = sender as WImageCheckBoxMainConvert;
                if (cb != null)
                {
                    // AdjustFont gets 24 and a horizontal reserve of the image width plus 32, or 0
                    // with no image; a 48-pixel-wide image gives 80.
                    cb.AdjustFont(24f, cb.Image == null ? 0 : cb.Image.Width + 32);
                    var mp = MousePosition;
                    // Replays a mouse-up built from the current Control.MouseButtons and
                    // MousePosition, with a click count of 1 and no wheel delta, so the control's
                    // mouse-up handling runs again after each resize.
                    cb.OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.Control.MouseButtons, 1, mp.X, mp.Y, 0));
                }
            };
            // Text changes repeat only the font fit, with the same arguments as the resize path,
            // and do not redraw the backgrounds.
            TextChanged += (sender, args) =>
            {
                var cb = sender as WImageCheckBox;
                if (cb != null)
                    cb.AdjustFont(24f, cb.Image == null ? 0 : cb.Image.Width + 32);
            };
        }
    }
}
