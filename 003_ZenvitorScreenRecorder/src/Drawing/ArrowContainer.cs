/*
 * Draws an arrow from the container's top-left corner (Left, Top) to its bottom-right corner as
 * one filled closed polygon, with a head sized from the line-thickness field. The outline is
 * cached in arrowPath, which is not serialized. GetArrowPath rebuilds it after deserialization,
 * bounds or location changes, thickness changes and cloning. Draw and ClickableAt read only this
 * cached path and draw nothing or report no hit while it is null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace Zenvitor.ScreenRecorder.Drawing
{
    [Serializable()]
    public class ArrowContainer : DrawableContainer
	{
		[NonSerialized()]
		private GraphicsPath arrowPath;//箭头

		public ArrowContainer()
        {
            Initialize();
        }

        public ArrowContainer(Surface parent)
            : base(parent)
        {
			// New arrows start red with a line thickness of 2.
			AddField(GetType(), FieldType.LINE_COLOR, Color.Red, true);
            AddField(GetType(), FieldType.LINE_THICKNESS, 2, true);
            Initialize();
        }

        /// <summary>
        /// arrowPath is marked NonSerialized and comes back null, so the path is rebuilt here;
        /// Initialize also re-attaches the field handler and grippers setting.
        /// </summary>
        [OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			arrowPath = GetArrowPath();
            Initialize();
		}

        public override void Draw(Graphics graphics, Bitmap bmp, Zenvitor.ScreenCaptureImage.RenderMode rm)
		{
			if (arrowPath == null)
				return;

			// Saving and restoring the state keeps the smoothing and interpolation settings from
			// leaking into later drawing on the same Graphics.
			GraphicsState state = graphics.Save();
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            using (Region r = new Region(arrowPath))
            {
                Color c = GetFieldValueAsColor(FieldType.LINE_COLOR);
                using (Brush b = new SolidBrush(c))
                {
                    graphics.FillRegion(b, r);
                }
                // A default 1-pixel pen in the fill color traces the outline, so the polygon's
                // edges are antialiased too.
                using (Pen pen = new Pen(c))
                {
                    graphics.DrawPath(pen, arrowPath);
                }
            }
            graphics.Restore(state);
		}

		public override void ApplyBounds(RectangleF newBounds)
		{
			base.ApplyBounds(newBounds);
			// The bounds are the arrow's endpoints, so the path must be rebuilt before Invalidate
			// triggers a repaint.
			this.arrowPath = GetArrowPath();
			parent.Invalidate();
		}

		public override void OnLocateChanged()
		{
			base.OnLocateChanged();
			arrowPath = GetArrowPath();
		}

		public override bool ClickableAt(int x, int y)
		{
            if (arrowPath == null)
                return false;
            using (Region r = new Region(arrowPath))
            {
                // The test uses the filled area, so clicks must land on the arrow shape itself,
                // not just inside its bounds.
                bool contains = r.IsVisible((float)x, (float)y);
                return contains;
            }
		}

        protected void Initialize()
        {
            FieldChanged += new FieldChangedEventHandler(ArrowContainer_FieldChanged);
            if (grippers != null)
            {
                // Disables grippers 1–3 and 5–7, leaving 0 and 4 enabled for resizing.
                int[] invisiableIndexs = { 1, 2, 3, 5, 6, 7 };
                foreach (int n in invisiableIndexs)
                {
                    grippers[n].Enabled = false;
                }
            }
        }

        private void ArrowContainer_FieldChanged(object sender, FieldChangedEventArgs e)
        {
            // Only this container's thickness changes reshape the path; color is read at draw
            // time.
            if (sender.Equals(this) && e.Field.FieldType == FieldType.LINE_THICKNESS)
            {
                arrowPath = GetArrowPath();
            }
        }

        private GraphicsPath GetArrowPath()
		{
			RectangleF newBounds = new RectangleF((float)Left, (float)Top, (float)Width, (float)Height);
			float lenght = (float)Math.Sqrt((newBounds.Right - newBounds.Left) * (newBounds.Right - newBounds.Left)
				+ (newBounds.Bottom - newBounds.Top) * (newBounds.Bottom - newBounds.Top));
			if (lenght == 0)
				return null;
			float thickness = GetFieldValueAsFloat(FieldType.LINE_THICKNESS);
            if (thickness < 0)
            {
                return null;
            }
			// Head length and base width are three times the thickness but at least 10: thickness
			// 2 gives 10, thickness 5 gives 15, and arrows shorter than that use their full
			// length.
			float width = thickness*3 > 10 ? thickness * 3 : 10;
			if( lenght < width )
			{
				width = lenght;
			}
			GraphicsPath path = new GraphicsPath();
			PointF[] points = new PointF[6];
			points[0] = newBounds.Location;
			points[3] = new PointF( newBounds.Right, newBounds.Bottom );
			// Points 2 and 4 lie width back from the tip and width/2 to either side. From (0,0) to
			// (100,0) with width 10, they are (90,5) and (90,-5).
			points[2] = new PointF( points[3].X - width/lenght/2*( 2*points[3].X - 2*points[0].X - points[0].Y + points[3].Y ),
				points[3].Y - width/lenght/2*( 2*points[3].Y - 2*points[0].Y + points[0].X - points[3].X ) );
			points[4] = new PointF( points[3].X - width/lenght/2*( 2*points[3].X - 2*points[0].X + points[0].Y - points[3].Y ),
				points[3].Y - width/lenght/2*( 2*points[3].Y - 2*points[0].Y - points[0].X + points[3].X ) );
			// Points 1 and 5 sit a quarter in from each end of the head's base, e.g. (90,2.5) and
			// (90,-2.5), giving a shaft that tapers to a point at the start.
			points[1] = new PointF( points[2].X + (points[4].X - points[2].X)/4, points[4].Y + (points[2].Y - points[4].Y)*3/4);
			points[5] = new PointF( points[2].X + (points[4].X - points[2].X)*3/4, points[4].Y + (points[2].Y - points[4].Y)/4);
			path.AddLines(points);
			// Closes the polygon back to the start point: 0→1→2→3→4→5→0.
			path.AddLine(points[5], points[0]);
			return path;
        }

        public override void CloneData(Object srcObj)
        {
            base.CloneData(srcObj as DrawableContainer);
            // Rebuilds the path from the bounds and fields just copied from the source.
            this.arrowPath = GetArrowPath();
        }

	}
}
