/*
 * Freehand brush stroke. PathElement records the stroke from mouse input, and this class draws it
 * with one pen whose colour and width follow the LineColor and LineWidth fields, seeded from
 * EditConfig. There is no ClickableAt override and CanMove is left false, so a finished stroke is
 * never hit by a click and cannot be moved.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 笔刷编辑对象
    /// </summary>
    public class BrushElement : PathElement
    {
        /// <summary>
        /// 画笔
        /// </summary>
        private Pen drawingPen = new Pen(Color.Red, 2.0f);
        /// <summary>
        /// 构造
        /// </summary>
        public BrushElement()
        {
            this.AddField("LineWidth", EditConfig.LineWidth);
            this.AddField("LineColor", EditConfig.LineColor);
            // Both colour and width are pulled from the fields registered just above.
            UpdateDrawingPen(true, true);
        }
        /// <summary>
        /// 重走draw方法
        /// </summary>
        public override void Draw(System.Drawing.Graphics graphics)
        {
            GraphicsState state = graphics.Save();
            SetDrawGraphicsMode(graphics);
            // A zero-width pen draws nothing. freehandPath holds straight segments while the mouse
            // is down and the smoothed curve after mouse up.
            if (drawingPen != null && drawingPen.Width > 0)
            {
                graphics.DrawPath(drawingPen, freehandPath);
            }
            // we should always restore state for graphics.
            graphics.Restore(state);
        }
        /// <summary>
        /// 重载父类OnFieldValueChanged()方法
        /// </summary>
        protected override void OnFieldValueChanged(string fieldName)
        {
            base.OnFieldValueChanged(fieldName);
            switch (fieldName)
            {
                case "LineColor":
                    //图形使用笔发生改变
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
        /// 设置画图使用参数
        /// </summary>
        private void SetDrawGraphicsMode(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        }
        /// <summary>
        /// 刷新图画笔上的值
        /// </summary>
        private void UpdateDrawingPen(bool updateColor, bool updateWidth)
        {
            // Each setting changes only when the field lookup succeeds; otherwise the pen keeps
            // its current value.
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
                }
            }
        }
    }
}
