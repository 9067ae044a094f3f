/*
 * Draws a selection frame with a marching-ants dashed line, animated by a WinForms timer. Each
 * tick invalidates the owner form and shifts the dash offset, so the next paint of the frame shows
 * the dashes moved. The timer is created in the constructor but runs only between Start and Stop.
 * Draw paints either a light dotted outline while moving or the full frame otherwise.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Drawing
{
    public class AnimateRectangle
    {
        private static readonly int WIDTH = 4;
        private static readonly int PEN_WIDTH = 2;

        /// <summary>
        /// Each Draw reuses these pens; dotPen's DashOffset is changed by the timer between paints.
        /// </summary>
        private Pen dotPen = new Pen(Color.FromArgb(84, 170, 212));
        private Pen borderPen = new Pen(Color.FromArgb(84, 170, 212));
        private Pen halfBorderPen = new Pen(Color.FromArgb(84, 170, 212));

        private readonly int dashLenght = 5;
        /// <summary>
        /// Current dash shift, cycling from 0 to 2*dashLenght-1 to match one dash plus one gap.
        /// </summary>
        private int dashPos = 0;
        private Timer timer = null;

        public Form OwnerForm
        {
          get;
          private set;
        }

        public AnimateRectangle(Form ownerForm)
        {
            this.SetPenStyles();
            this.OwnerForm = ownerForm;
            this.CreateTimer();
        }

        public void Start()
        {
            if (timer != null)
            {
                timer.Start();
            }
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        public void Draw(Graphics graphics, Rectangle rect, bool moving)
        {
            // A zero width or height draws nothing.
            if ((rect.Width == 0) || (rect.Height == 0))
            {
                return;
            }

            Rectangle halfRect = rect;
            halfRect.Inflate(1, 1);

            if (moving)
            {
                // While moving, only a sparse dotted outline 1px outside the rectangle is drawn.
                graphics.DrawRectangle(halfBorderPen, halfRect);
            }
            else
            {
                // Example: rect (10,10,100,50) gives halfRect (9,9,102,52), fullRect (6,6,108,58)
                // and dotRect (8,8,105,55). The band between halfRect and fullRect is filled
                // white.
                Rectangle fullRect = rect;
                fullRect.Inflate(WIDTH, WIDTH);

                using (Region region = new Region(fullRect))
                {
                    // Excluding the inner rectangle keeps the white band from covering the
                    // selected area.
                    region.Exclude(halfRect);
                    graphics.FillRegion(Brushes.White, region);
                }

                Rectangle dotRect = new Rectangle(rect.X - PEN_WIDTH, rect.Y - PEN_WIDTH, rect.Width + PEN_WIDTH * 2 + 1, rect.Height + PEN_WIDTH * 2 + 1);
                // The animated dashes run inside the white band; the solid borders then frame its
                // inner and outer edges.
                graphics.DrawRectangle(dotPen, dotRect);
                graphics.DrawRectangle(borderPen, halfRect);
                graphics.DrawRectangle(borderPen, fullRect);
            }
        }

        private void SetPenStyles()
        {
            this.dotPen.Width = PEN_WIDTH;
            // A dash and gap of equal length, so the 10-step cycle of the offset counter repeats
            // seamlessly.
            this.dotPen.DashPattern = new float[] { dashLenght, dashLenght };
            this.halfBorderPen.DashPattern = new float[] { 1, 4 };
        }

        private void CreateTimer()
        {
            this.timer = new Timer();
            this.timer.Interval = 100;
            // The timer ticks on the UI thread every 100 ms; only the invalidated paint, not this
            // handler, draws.
            this.timer.Tick += delegate
            {
                if (this.OwnerForm != null)
                {
                    // Invalidate only queues a repaint, so by the time the form paints, the offset
                    // set below is already in place.
                    this.OwnerForm.Invalidate();
                }

                this.dashPos++;
                if (this.dashPos >= this.dashLenght * 2)
                {
                    this.dashPos = 0;
                }

                // A negative, growing offset moves the dashes forward along the path.
                this.dotPen.DashOffset = -this.dashPos;
            };
        }
    }
}
