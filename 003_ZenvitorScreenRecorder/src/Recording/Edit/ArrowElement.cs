/*
 * Draws a filled arrow from the element's top-left corner (Left, Top) to its bottom-right corner
 * (Right, Bottom). Changes to location, size or line width rebuild a closed six-point outline
 * path, and a colour change rebuilds the brush and pen. Draw fills and strokes that path, and
 * ClickableAt hit-tests against its filled area. Until a non-zero size and a readable LineWidth
 * have produced a path, Draw paints nothing and ClickableAt returns false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 箭头类
    /// </summary>
    public class ArrowElement : EditElement
    {
        /// <summary>
        /// 路径
        /// </summary>
        private GraphicsPath arrowPath;
        /// <summary>
        /// 填充刷子
        /// </summary>
        private Brush fillBrush;
        /// <summary>
        /// 划线句柄
        /// </summary>
        private Pen borderPen;
        /// <summary>
        /// 构造
        /// </summary>
        public ArrowElement()
        {
            // Fields are registered before UpdateColor runs, because UpdateColor reads LineColor
            // back out of them.
            this.AddField("LineWidth", EditConfig.LineWidth);
            this.AddField("LineColor", EditConfig.LineColor);
            this.UpdateColor();
            this.CanMove = true;
        }
        public override void Draw(System.Drawing.Graphics graphics)
        {
            // The path exists only after UpdateArrowPath has run with a non-zero diagonal, so a
            // freshly created arrow paints nothing.
            if (arrowPath == null
                || fillBrush == null
                || borderPen == null)
            {
                return;
            }
            // Saving and restoring the state keeps the anti-alias and interpolation modes from
            // carrying over to elements drawn afterwards.
            GraphicsState state = graphics.Save();
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            using (Region region = new Region(arrowPath))
            {
                graphics.FillRegion(fillBrush, region);
                graphics.DrawPath(borderPen, arrowPath);
            }
            graphics.Restore(state);
        }
        /// <summary>
        /// 能否点击
        /// </summary>
        public override bool ClickableAt(int x, int y)
        {
            if (arrowPath == null)
            {
                return false;
            }
            // The hit test covers the whole filled arrow area, not just its border.
            using (Region region = new Region(arrowPath))
            {
                return region.IsVisible(x, y);
            }
        }
        /// <summary>
        /// 重载，坐标发生变化，刷新
        /// </summary>
        protected override void OnLocationChanged()
        {
            base.OnLocationChanged();
            UpdateArrowPath();
        }
        /// <summary>
        /// 重载，大小发生变化，刷新
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            UpdateArrowPath();
        }
        /// <summary>
        /// 重载，字段值发生变化，刷新
        /// </summary>
        protected override void OnFieldValueChanged(string fieldName)
        {
            base.OnFieldValueChanged(fieldName);
            switch (fieldName)
            {
                case "LineColor":
                    UpdateColor();
                    break;
                case "LineWidth":
                    UpdateArrowPath();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 刷新颜色工具上显示的颜色
        /// </summary>
        private void UpdateColor()
        {
            Color color = Color.Red;
            this.GetFieldValueAs("LineColor", ref color);
            // A new brush is made on each colour change, while the pen is recoloured in place. The
            // pen keeps the default width of 1, so LineWidth affects only the size of the head,
            // not the border stroke.
            fillBrush = new SolidBrush(color);
            if (borderPen == null)
            {
                borderPen = new Pen(color);
            }
            else
            {
                borderPen.Color = color;
            }
        }
        /// <summary>
        /// 更新箭头图画新路径
        /// </summary>
        private void UpdateArrowPath()
        {
            // len is the length of the diagonal from tail to tip, e.g. Width 30 and Height 40 give
            // len 50. A zero length returns before the division by len below and keeps any
            // previous path.
            RectangleF rect = new RectangleF(Left, Top, Width, Height);
            float len = (float)Math.Sqrt((rect.Right - rect.Left) * (rect.Right - rect.Left) + (rect.Bottom - rect.Top) * (rect.Bottom - rect.Top));
            if (len == 0)
            {
                return;
            }
            int lineWidth = 2;
            // If LineWidth can't be read, the previous path is kept unchanged.
            if (!this.GetFieldValueAs("LineWidth", ref lineWidth))
            {
                return;
            }
            // Head size is three times the line width with a minimum of 10, capped at the arrow
            // length. For example, width 2 gives 6, which is raised to 10, and width 5 gives 15.
            float wid = lineWidth * 3 > 10 ? lineWidth * 3 : 10;
            if (len < wid)
            {
                wid = len;
            }

            // pt1 is the tail and pt4 the tip. pt3 and pt5 lie wid back along the shaft and wid/2
            // to either side of it. For tail (0,0), tip (100,0) and wid 10, pt3 is (90,5) and pt5
            // is (90,-5).
            PointF pt1 = rect.Location;
            PointF pt4 = new PointF(rect.Right, rect.Bottom);
            PointF pt3 = new PointF(pt4.X - wid / len / 2 * (2 * pt4.X - 2 * pt1.X - pt1.Y + pt4.Y),
                pt4.Y - wid / len / 2 * (2 * pt4.Y - 2 * pt1.Y + pt1.X - pt4.X));
            PointF pt5 = new PointF(pt4.X - wid / len / 2 * (2 * pt4.X - 2 * pt1.X + pt1.Y - pt4.Y),
                pt4.Y - wid / len / 2 * (2 * pt4.Y - 2 * pt1.Y - pt1.X + pt4.X));
            // pt2 and pt6 sit a quarter and three quarters of the way from pt3 to pt5, (90,2.5)
            // and (90,-2.5) in that example. The shaft is therefore a wedge from the tail point to
            // a base half as wide as the head.
            PointF pt2 = new PointF(pt3.X + (pt5.X - pt3.X) / 4, pt5.Y + (pt3.Y - pt5.Y) * 3 / 4);
            PointF pt6 = new PointF(pt3.X + (pt5.X - pt3.X) * 3 / 4, pt5.Y + (pt3.Y - pt5.Y) / 4);
            GraphicsPath path = new GraphicsPath();
            path.AddLines(new PointF[] { pt1, pt2, pt3, pt4, pt5, pt6 });
            path.AddLine(pt6, pt1);

            // The new path is installed before the old one is disposed, so arrowPath never refers
            // to a disposed path.
            GraphicsPath oldPath = arrowPath;
            arrowPath = path;
            if (oldPath != null)
            {
                oldPath.Dispose();
            }
        }
    }
}
