/*
 * Base for freehand strokes built from mouse input. While dragging, each move of at least one
 * pixel adds a straight segment to freehandPath for live display, and moves at least two pixels
 * from the last sample are kept in pathPoints. On mouse up, the element's Location and Size are
 * taken from the live path, and freehandPath is rebuilt as Bézier curves through the samples.
 * HandleDrawingMouseDown must come first, since the move handler reads the last sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 路径点类
    /// </summary>
    public abstract class PathElement : EditElement
    {
        /// <summary>
        /// 根据坐标点重新计算路径
        /// </summary>
        protected bool isRecalculated;
        /// <summary>
        /// 图路径
        /// </summary>
        protected GraphicsPath freehandPath = new GraphicsPath();
        /// <summary>
        /// 路径点
        /// </summary>
        private List<Point> pathPoints = new List<Point>();
        /// <summary>
        /// 上次鼠标移动的坐标
        /// </summary>
        private Point lastMouse = Point.Empty;
        /// <summary>
        /// 矩形区域值
        /// </summary>
        private Rectangle myBounds = Rectangle.Empty;
        /// <summary>
        /// Fractions of the point count (half, a quarter, three quarters) at which duplicate points
        /// are inserted to pad the list for AddBeziers.
        /// </summary>
        private static readonly float[] POINT_OFFSET = new float[] { 0.50f, 0.25f, 0.75f };
        /// <summary>
        /// 构造
        /// </summary>
        public PathElement()
        {
        }
        /// <summary>
        /// 笔刷按下
        /// </summary>
        public override void HandleDrawingMouseDown(Point pt)
        {
            lastMouse = pt;
            pathPoints.Add(lastMouse);
        }
        /// <summary>
        /// 笔刷拖动
        /// </summary>
        public override void HandleDrawingMouseMove(Point pt)
        {
            // The list is empty without a prior mouse-down, and this index then throws.
            Point pathPoint = pathPoints[pathPoints.Count - 1];
            // Distances are truncated to whole pixels, so a move of (1,1), about 1.41, counts as 1
            // and is not sampled.
            if (Distance2D(pathPoint.X, pathPoint.Y, pt.X, pt.Y) >= 2)
            {
                pathPoints.Add(new Point(pt.X, pt.Y));
            }
            if (Distance2D(lastMouse.X, lastMouse.Y, pt.X, pt.Y) >= 1)
            {
                freehandPath.AddLine(lastMouse, new Point(pt.X, pt.Y));
                lastMouse = new Point(pt.X, pt.Y);
            }
        }
        /// <summary>
        /// 笔刷抬起
        /// </summary>
        public override void HandleDrawingMouseUp(Point pt)
        {
            // The final point is sampled but not added to the live path, so the bounds below come
            // from the drag segments only.
            if (Distance2D(lastMouse.X, lastMouse.Y, pt.X, pt.Y) >= 1)
            {
                pathPoints.Add(new Point(pt.X, pt.Y));
            }
            // Bounds are rounded from the live path before smoothing. Setting Location and Size
            // fires the change hooks.
            myBounds = Rectangle.Round(freehandPath.GetBounds());
            Location = myBounds.Location;
            Size = myBounds.Size;
            RecalculatePath();
        }
        /// <summary>
        /// 返回图路径的哈希值
        /// </summary>
        public override int GetHashCode()
        {
            // The hash follows the current path object, which RecalculatePath replaces, so it
            // changes after mouse up.
            return freehandPath.GetHashCode();
        }
        /// <summary>
        /// 根据路径点重新计算图路径
        /// </summary>
        private void RecalculatePath()
        {
            isRecalculated = true;
            if (freehandPath != null)
            {
                freehandPath.Dispose();
            }
            freehandPath = new GraphicsPath();
            if (pathPoints.Count >= 3)
            {
                int offset = 0;
                // AddBeziers needs 3n+1 points: a start point plus three per curve. With 5 points,
                // the first pass inserts a copy of point 2 at index 2, making 6. The second pass
                // inserts a copy of point 1 at index 1, making 7, which gives two curves. At most
                // two passes are ever needed.
                while ((pathPoints.Count - 1) % 3 != 0)
                {
                    pathPoints.Insert((int)(pathPoints.Count * POINT_OFFSET[offset]),
                        pathPoints[(int)(pathPoints.Count * POINT_OFFSET[offset++])]);
                }
                freehandPath.AddBeziers(pathPoints.ToArray());
            }
            else if (pathPoints.Count == 2)
            {
                // Two points give a straight segment; zero or one point leave the path empty.
                freehandPath.AddLine(pathPoints[0], pathPoints[1]);
            }
            // Recomputed from the smoothed path, but Location and Size keep the values taken
            // before smoothing.
            myBounds = Rectangle.Round(freehandPath.GetBounds());
        }
        /// <summary>
        /// 两点距离
        /// </summary>

        private static int Distance2D(int x1, int y1, int x2, int y2)
        {
            // Truncating distance: (0,0) to (3,4) gives 5, and (0,0) to (1,1) gives 1.
            int nResult = 0;
            double deltaX = Math.Pow(x2 - x1, 2.0);
            double deltaY = Math.Pow(y2 - y1, 2.0);
            double distance = deltaX + deltaY;
            nResult = (int)Math.Sqrt(distance);
            return nResult;
        }
    }
}
