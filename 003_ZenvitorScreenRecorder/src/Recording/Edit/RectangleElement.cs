/*
 * Rectangle outline drawn over DrawingBounds, with colour and width taken from the LineColor and
 * LineWidth fields. widdenPen, eight pixels wider than the line, is used only to make the
 * clickable border wider. EllipseElement derives from this class and reuses its fields, pens and
 * move support.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 矩形类
    /// </summary>
    public class RectangleElement : EditElement
    {
        /// <summary>
        /// 矩形画笔
        /// </summary>
        protected Pen drawingPen = new Pen(Color.Red, 2f);
        /// <summary>
        /// 扩宽笔
        /// </summary>
        protected Pen widdenPen = new Pen(Color.White, 2f);

        /// <summary>
        /// 构造
        /// </summary>
        public RectangleElement()
        {
            this.AddField("LineWidth", EditConfig.LineWidth);
            this.AddField("LineColor", EditConfig.LineColor);
            UpdateDrawingPen(true, true);
            this.CanMove = true;
        }

        public override void Draw(System.Drawing.Graphics graphics)
        {
            SmoothingMode smoothingMode = graphics.SmoothingMode;
            // Only the smoothing mode is changed here, and it is put back afterwards.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            if (drawingPen != null && drawingPen.Width > 0)
            {
                graphics.DrawRectangle(drawingPen, DrawingBounds);
            }
            graphics.SmoothingMode = smoothingMode;
        }
        /// <summary>
        /// 能否点击
        /// </summary>
        public override bool ClickableAt(int x, int y)
        {
            // Only the border is clickable. With LineWidth 2, widdenPen is 10 wide, so about 5
            // pixels either side of an edge count, while clicks in the interior fall through.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddRectangle(DrawingBounds);
                return path.IsOutlineVisible(x, y, widdenPen);
            }
        }
        /// <summary>
        /// 重载OnFieldValueChanged()方法
        /// </summary>
        protected override void OnFieldValueChanged(string fieldName)
        {
            base.OnFieldValueChanged(fieldName);
            switch (fieldName)
            {
                case "LineColor":
                    UpdateDrawingPen(true, false);
                    break;
                case "LineWidth":
                    UpdateDrawingPen(false, true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 刷新绘图上笔的值
        /// </summary>
        private void UpdateDrawingPen(bool updateColor, bool updateWidth)
        {
            if (updateColor)
            {
                Color color = Color.Red;
                if (this.GetFieldValueAs("LineColor", ref color))
                {
                    // The pen changes only when the lookup succeeds; otherwise it keeps its
                    // current colour.
                    drawingPen.Color = color;
                }
            }
            if (updateWidth)
            {
                int width = 2;
                if (this.GetFieldValueAs("LineWidth", ref width))
                {
                    drawingPen.Width = width;
                    // The hit pen stays 8 wider than the drawing pen; LineElement uses 6.
                    widdenPen.Width = width + 8;
                }
            }
        }
    }
}
