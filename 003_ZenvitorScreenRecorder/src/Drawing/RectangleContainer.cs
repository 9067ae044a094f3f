/*
 * A rectangle shape for the drawing surface, whose line thickness, style, colour, fill and shadow
 * are stored as fields registered in the constructor. Draw reads those fields on each call and
 * scales the line width by ShowScale. It paints shadow, fill and outline in that order inside a
 * saved graphics state. ClickableAt uses the same fields to decide whether a point hits the shape.
 */
using Zenvitor.ScreenCaptureImage;
using Zenvitor.WinAPI;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zenvitor.ScreenRecorder.Drawing
{
    [Serializable()]
    public class RectangleContainer : DrawableContainer
    {
        public RectangleContainer(Surface parent)
            : base(parent)
        {
            // The defaults are a red solid line two units thick, no fill with a transparent fill
            // colour, and no shadow.
            AddField(GetType(), FieldType.LINE_THICKNESS, (Object)2, true);
            AddField(GetType(), FieldType.LINE_STYLE, DashStyle.Solid, true);
            AddField(GetType(), FieldType.LINE_COLOR, Color.Red, true);
            AddField(GetType(), FieldType.FILL, false, true);
            AddField(GetType(), FieldType.FILL_COLOR, Color.Transparent, true);
            AddField(GetType(), FieldType.SHADOW, false, false);
        }

        public RectangleContainer()
        {
        }

        public override void Draw(Graphics graphics, Bitmap bmp, RenderMode rm)
        {
            GraphicsState state = graphics.Save();
            SetDrawingProperties(graphics);

            // The stored thickness is scaled by ShowScale as a percentage, so 2 at ShowScale 150
            // draws a 3 px line.
            float lineThickness = GetFieldValueAsFloat(FieldType.LINE_THICKNESS) * ShowScale / 100;
            Color lineColor = GetFieldValueAsColor(FieldType.LINE_COLOR);
            Color fillColor = GetFieldValueAsColor(FieldType.FILL_COLOR);
            bool shadow = GetFieldValueAsBool(FieldType.SHADOW);

            // The outline counts as visible only with a positive width and a visible colour. The
            // shadow is drawn when either the outline or the fill colour is visible, even if FILL
            // is off.
            bool lineVisible = lineThickness > 0 && lineColor.IsVisible();
            if (shadow)
            {
                if (lineVisible || fillColor.IsVisible())
                {
                    DrawShadow(graphics, lineThickness, lineVisible);
                }
            }
            Rectangle rect = GuiRectangle.GetGuiRectangle(Left, Top, Width, Height);
            bool fill = GetFieldValueAsBool(FieldType.FILL);
            if (fill && fillColor.IsVisible())
            {
                using (Brush fillBrush = new SolidBrush(fillColor))
                {
                    graphics.FillRectangle(fillBrush, rect);
                }
            }
            // The fill is drawn with the HighQuality smoothing set in SetDrawingProperties, but
            // the outline is drawn with HighSpeed.
            graphics.SmoothingMode = SmoothingMode.HighSpeed;
            if (lineVisible)
            {
                using (Pen pen = new Pen(lineColor, lineThickness))
                {
                    pen.DashStyle = GetFieldValueAsDashStyle(FieldType.LINE_STYLE);
                    graphics.DrawRectangle(pen, rect);
                }
            }

            // Restoring the saved state undoes these mode changes on the caller's Graphics.
            graphics.Restore(state);
        }
        public override bool ClickableAt(int x, int y)
        {
            bool fill = GetFieldValueAsBool(FieldType.FILL);
            Rectangle rect = GuiRectangle.GetGuiRectangle(Left, Top, Width, Height);
            // A filled rectangle, or one with either side no longer than a gripper, is hit
            // anywhere inside. Any other rectangle is hit only near its outline.
            if (fill || Width <= Gripper.SIDE_LENGTH || Height <= Gripper.SIDE_LENGTH)
            {
                if (rect.Contains(x, y))
                {
                    return true;
                }
            }

            float lineThickness = GetFieldValueAsFloat(FieldType.LINE_THICKNESS) * ShowScale / 100;
            // Ten extra pixels give tolerance, so a 2 px line at scale 100 is tested with a 12 px
            // pen, about 6 px on either side of the edge.
            lineThickness += 10;
            using (Pen pen = new Pen(Color.White, lineThickness))
            {
                using (GraphicsPath gp = new GraphicsPath())
                {
                    gp.AddRectangle(rect);
                    return gp.IsOutlineVisible(x, y, pen);
                }
            }
        }

        private void SetDrawingProperties(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.None;
        }

        private void DrawShadow(Graphics graphics, float lineThickness, bool lineVisible)
        {
            int alpha = 100;
            int basealpha = alpha;
            int steps = 5;
            // Draws offset copies, each one pixel further down and right and fainter, with alpha
            // 100, 80, 60, 40, 20 and 0 at offsets 0 to 5. With a visible outline the loop starts
            // at offset 1 with alpha 100.
            for (int i = lineVisible ? 1 : 0; i <= steps; i++)
            {
                using (Pen shadowPen = new Pen(Color.FromArgb(basealpha, 100, 100, 100)))
                {
                    // The shadow copies the outline width, or uses a 1 px line when only the fill
                    // is shown.
                    shadowPen.Width = lineVisible ? lineThickness : 1;
                    Rectangle rect = GuiRectangle.GetGuiRectangle(Left + i, Top + i, Width, Height);
                    graphics.DrawRectangle(shadowPen, rect);

                    basealpha = basealpha - alpha / steps;
                }
            }
        }
    }
}
