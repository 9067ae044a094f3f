/*
 * Ellipse variant of RectangleElement. It reuses the rectangle's fields, pens and move support and
 * changes only the drawn shape and the hit test, both using the ellipse inscribed in
 * DrawingBounds.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 椭圆类
    /// </summary>
    public class EllipseElement : RectangleElement
    {
        /// <summary>
        /// 重写draw()方式
        /// </summary>
        public override void Draw(System.Drawing.Graphics graphics)
        {
            // The smoothing mode is saved and restored by hand, so only that one setting is
            // touched.
            SmoothingMode smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            if (drawingPen != null && drawingPen.Width > 0)
            {
                graphics.DrawEllipse(drawingPen, DrawingBounds);
            }
            graphics.SmoothingMode = smoothingMode;
        }
        /// <summary>
        /// 重载判定点击方法
        /// </summary>
        public override bool ClickableAt(int x, int y)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddEllipse(DrawingBounds);
                // Only the widened outline counts as a hit, with widdenPen at line width plus 8. A
                // click in the ellipse's interior does not select it.
                return path.IsOutlineVisible(x, y, widdenPen);
            }
        }
    }
}
