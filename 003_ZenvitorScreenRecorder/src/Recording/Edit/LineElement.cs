/*
 * Straight line from (Left, Top) to (Right, Bottom) whose colour and width follow the LineColor
 * and LineWidth fields. drawingPen paints the line, and widdenPen, six pixels wider, is used only
 * to make the clickable band around it wider. The line can be moved.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 直线类
    /// </summary>
    public class LineElement : EditElement
    {
        /// <summary>
        /// 矩形画笔
        /// </summary>
        private Pen drawingPen = new Pen(Color.Red, 2.0f);
        /// <summary>
        /// 扩宽笔
        /// </summary>
        private Pen widdenPen = new Pen(Color.White, 2.0f);
        /// <summary>
        /// 构造
        /// </summary>
        public LineElement()
        {
            this.AddField("LineWidth", EditConfig.LineWidth);
            this.AddField("LineColor", EditConfig.LineColor);
            UpdateDrawingPen(true, true);
            this.CanMove = true;
        }
        /// <summary>
        /// 重载draw()方法
        /// </summary>
        public override void Draw(System.Drawing.Graphics graphics)
        {
            SmoothingMode smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            if (drawingPen != null && drawingPen.Width > 0)
            {
                // The endpoints are opposite corners of the bounds, so a negative Width or Height
                // makes the line run left or up.
                graphics.DrawLine(drawingPen, Left, Top, Right, Bottom);
            }
            graphics.SmoothingMode = smoothingMode;
        }
        /// <summary>
        /// 判定对象能否点击
        /// </summary>
        public override bool ClickableAt(int x, int y)
        {
            // A point is a hit when it falls on the line stroked with widdenPen. For LineWidth 2
            // that pen is 8 wide, giving about 4 pixels either side.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(Left, Top, Left + Width, Top + Height);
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
        /// 刷新图画画笔上值
        /// </summary>
        private void UpdateDrawingPen(bool updateColor, bool updateWidth)
        {
            if (updateColor)
            {
                Color color = Color.Red;
                if (this.GetFieldValueAs("LineColor", ref color))
                {
                    drawingPen.Color = color;
                }
            }
            if (updateWidth)
            {
                int width = 2;
                if (this.GetFieldValueAs("LineWidth", ref width))
                {
                    drawingPen.Width = width;
                    // Both pens change together, so the clickable band grows with the visible
                    // line.
                    widdenPen.Width = width + 6;
                }
            }
        }
    }
}
