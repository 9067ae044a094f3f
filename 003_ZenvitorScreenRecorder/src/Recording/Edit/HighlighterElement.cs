/*
 * Freehand highlighter drawn as a filled, half-transparent band. PathElement supplies the stroke
 * path. Each Draw copies the path, widens the copy with a pen LINE_WIDTH_FACTOR times the
 * LineWidth field, and fills the resulting region with HighlightColor at alpha 128. It has no
 * ClickableAt override, so it never accepts clicks.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 高亮类
    /// </summary>
    public class HighlighterElement : PathElement
    {
        /// <summary>
        /// 填充刷子
        /// </summary>
        private Brush fillBrush;
        /// <summary>
        /// 画笔
        /// </summary>
        private Pen widenPen;
        /// <summary>
        /// Multiplier from LineWidth to band width; LineWidth 2 gives a band 7.2 pixels wide.
        /// </summary>
        private readonly float LINE_WIDTH_FACTOR = 3.6f;
        /// <summary>
        /// 构造
        /// </summary>
        public HighlighterElement()
        {
            this.AddField("LineWidth", EditConfig.LineWidth);
            this.AddField("HighlightColor", EditConfig.HighlightColor);
            UpdateFillBrush();
            UpdatePenWidden();
        }
        /// <summary>
        /// 重载draw()方法
        /// </summary>
        public override void Draw(System.Drawing.Graphics graphics)
        {
            // Nothing is drawn before the first point is recorded.
            if (fillBrush == null
                || widenPen == null
                || freehandPath == null
                || freehandPath.PointCount < 1)
            {
                return;
            }
            // The copy is widened because Widen changes a path in place. Widening freehandPath
            // itself would make it grow on every repaint.
            using (GraphicsPath path = new GraphicsPath(freehandPath.PathPoints, freehandPath.PathTypes))
            {
                path.Widen(widenPen);
                using (Region region = new Region(path))
                {
                    graphics.FillRegion(fillBrush, region);
                }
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
                case "LineWidth":
                    UpdatePenWidden();
                    break;
                case "HighlightColor":
                    UpdateFillBrush();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 刷新填充笔刷初值
        /// </summary>
        private void UpdateFillBrush()
        {
            Color color = Color.Yellow;
            this.GetFieldValueAs("HighlightColor", ref color);
            Brush oldBrush = fillBrush;
            // Alpha is forced to 128, about half opacity, whatever alpha the configured colour
            // had. The old brush is disposed only after the swap.
            fillBrush = new SolidBrush(Color.FromArgb(128, color));
            if (oldBrush != null)
            {
                oldBrush.Dispose();
            }
        }
        /// <summary>
        /// 刷新扩宽画笔初值
        /// </summary>
        private void UpdatePenWidden()
        {
            if (widenPen == null)
            {
                // The pen's colour plays no part; only its width feeds Widen.
                widenPen = new Pen(Color.White);
            }
            int width = 2;
            if (this.GetFieldValueAs("LineWidth", ref width))
            {
                widenPen.Width = width * LINE_WIDTH_FACTOR;
            }
        }
    }
}
