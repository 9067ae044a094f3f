/*
 * Draws a crosshair across a rectangle at a given point. It draws a vertical and a horizontal
 * one-pixel blue line, each flanked by half-transparent white lines when it is not on the bound,
 * and centres a cross image on the point. The pens and the image are created once per instance and
 * reused on every Draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zenvitor.ScreenRecorder.Drawing
{
    public class CrossLine
    {
        Pen linePen = new Pen(Color.FromArgb(255, 84, 170, 212), 1);
        Pen lineBorderPen = new Pen(Color.FromArgb(127, 255, 255, 255), 1);
        Image CrossImg = ResMgr.Table.Cross;

        public void Draw(Graphics graphics, System.Drawing.Point currentPoint, Rectangle bounds)
        {
            //第一条线
            if (currentPoint.X > bounds.Left)
            {
                // An edge line is skipped when the point lies on the left or top bound, so no
                // flanking line is drawn past it.
                graphics.DrawLine(lineBorderPen, currentPoint.X - 1, bounds.Y, currentPoint.X - 1, bounds.Height);
            }
            graphics.DrawLine(linePen, currentPoint.X, bounds.Y, currentPoint.X, bounds.Height);
            if (currentPoint.X < bounds.Right)
            {
                graphics.DrawLine(lineBorderPen, currentPoint.X + 1, bounds.Y, currentPoint.X + 1, bounds.Height);
            }

            
            //第二条线
            if (currentPoint.Y > bounds.Top)
            {
                graphics.DrawLine(lineBorderPen, bounds.X, currentPoint.Y - 1,  bounds.Width, currentPoint.Y - 1);
            }
            graphics.DrawLine(linePen, bounds.X, currentPoint.Y,bounds.Width, currentPoint.Y);
            if (currentPoint.Y < bounds.Bottom)
            {
                graphics.DrawLine(lineBorderPen, bounds.X, currentPoint.Y + 1,  bounds.Width, currentPoint.Y + 1);
            }

            if (CrossImg != null)
            {
                // The image is centred by subtracting half its size, so a 16 px image at x 100
                // starts at x 92.
                graphics.DrawImage(CrossImg, new Rectangle(currentPoint.X - CrossImg.Width / 2,
                    currentPoint.Y - CrossImg.Height / 2, CrossImg.Width, CrossImg.Height));
            }
        }
    }
}
