/*
 * Draws and drives a horizontal scrollbar whose thumb is a rounded gray bar over a rounded
 * channel, mapping an integer Value to a pixel offset and back. Setting Value, resizing and the
 * internal ValueChanged handler each turn moValue into moThumbLeft: they divide it by Maximum
 * minus Minimum minus LargeChange and scale the result by the free track length. OnPaint repeats
 * that math from moValue. Mouse input runs the other way: MouseDown hit-tests the thumb and
 * records the grab offset, then MouseMove calls MoveThumb to turn the offset back into moValue and
 * raises ValueChanged and Scroll.
 */
using System.ComponentModel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    [Designer(typeof(ScrollbarControlDesigner))]
    public class WHScrollbar : UserControl
    {
        protected Color moChannelColor = Color.FromArgb(78, 90, 108);
        protected int moLargeChange = 10;
        protected int moMinimum = 0;
        protected int moSmallChange = 1;
        protected int moMaximum = 100;
        /// <summary>
        /// Stored as given, with no clamping to Minimum or Maximum.
        /// </summary>
        private int moValue = 0;
        /// <summary>
        /// Horizontal distance from the thumb's left edge to the point where it was grabbed, so a
        /// drag keeps that point under the cursor.
        /// </summary>
        private int nClickPoint = 0;
        /// <summary>
        /// Subtracted twice from Width to get the track length, and added twice to the drawn thumb
        /// width.
        /// </summary>
        private int _arrow_width = 10;
        private int _thumb_height = 7;
        /// <summary>
        /// Pixel offset of the thumb within the track, used for hit-testing and dragging; OnPaint
        /// recomputes its own position from moValue instead.
        /// </summary>
        protected float moThumbLeft = 0;
        protected bool moAutoSize = false;
        /// <summary>
        /// Set by a press inside the thumb; MouseMove then turns it into moThumbDragging, and
        /// MouseUp clears both.
        /// </summary>
        private bool moThumbDown = false;
        private bool moThumbDragging = false;
        /// <summary>
        /// Stays zero until OnLoad, so OnSizeChanged does nothing before the control is loaded.
        /// </summary>
        private int _width = 0;
        /// <summary>
        /// Lets the ValueChanged handler skip recomputing when the value has not changed since its
        /// last run.
        /// </summary>
        private int lastValue = 0;
        public event EventHandler Scroll;

        public event EventHandler ValueChanged;
        private int GetThumbWidth()
        {          
            int trackWith = checked(Height - 2 * _arrow_width); 
            int thumbWith = checked((int)(((float)LargeChange / moMaximum) * trackWith));
            if (thumbWith > trackWith) 
                thumbWith = trackWith;
            
            return thumbWith;
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("LargeChange")]
        public int LargeChange
        {
            get { return moLargeChange; }
            set
            {
                // LargeChange also sets the thumb's share of the track, but this setter only
                // repaints and leaves moThumbLeft as it was.
                moLargeChange = value;
                Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("SmallChange")]
        public int SmallChange
        {
            get { return moSmallChange; }
            set
            {
                moSmallChange = value;
                Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("Minimum")]
        public int Minimum
        {
            get { return moMinimum; }
            set
            {
                moMinimum = value;
                Invalidate();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior"), Description("Maximum")]
        public int Maximum
        {
            get { return moMaximum; }
            set
            {
                moMaximum = value;
                Invalidate();
            }
        }

        /// <summary>
        /// With Width 200, LargeChange 10, Min 0 and Max 100, the track is 180, the thumb 18 and
        /// the free area 162; Value 45 gives zoom 45/90 = 0.5 and moThumbLeft 81.
        /// </summary>
        public int Value
        {
            get { return moValue; }
            set
            {
                moValue = value;
                // recalculating thumb position
                int trackWith = checked(Width - 2 * _arrow_width); 
                // Maximum must be nonzero: dividing by zero gives an infinite or NaN float, and
                // the checked cast of that to int throws OverflowException.
                int thumbWith = checked((int)(((float)LargeChange / moMaximum) * trackWith));
                if (thumbWith > trackWith) 
                    thumbWith = trackWith;

                int availableClickArea = checked(trackWith - thumbWith);
                int range = checked(moMaximum - moMinimum - LargeChange);
                float zoom = 0;
                // A zero range leaves zoom at 0, which avoids dividing by zero and pins the thumb
                // to the left.
                if (range != 0) 
                    zoom = (float)moValue / (float)range;
                       
                float pos = zoom * availableClickArea;
                moThumbLeft = checked((int)pos);                       
                Invalidate();
                // Update paints at once rather than waiting for the next WM_PAINT.
                Update();
            }
        }

        public int Arrow_height
        {
            get { return _arrow_width; }
            private set { }
        }

        public int Thumb_width
        {
            get { return _thumb_height; }
            set
            {
                if (value > 0 && value < Height - 4)
                    _thumb_height = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Skin"), Description("Channel Color")]
        public Color ChannelColor
        {
            get { return moChannelColor; }
            set { moChannelColor = value; }
        }

        private Color borderColor = Color.FromArgb(69,76,85);

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Skin"), Description("Channel Color")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
        private int _minheight = 12;
        private int _minwidth = 200;

        /// <summary>
        /// ResizeRedraw repaints on every resize, and the buffering styles draw off-screen to
        /// prevent flicker.
        /// </summary>
        public WHScrollbar()
        {
            InitializeComponent();        
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Forces the height to 12 pixels whatever size the designer set, then records the
            // width; this is what enables OnSizeChanged.
            Size = new Size(Size.Width, _minheight);
            _width = Size.Width;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (_width > 0)
            {
                // Unlike the Value setter, this divides by Maximum minus Minimum without
                // subtracting LargeChange.
                int range = checked(moMaximum - moMinimum);
                int trackWith = checked(Width - 2 * _arrow_width);
                int thumbWith = checked((int)(((float)LargeChange / (moMaximum)) * trackWith));
                if (thumbWith > trackWith) 
                    thumbWith = trackWith;

                int availableClickArea = checked(trackWith - thumbWith);
              
                float zoom = 0;
                if (range != 0) 
                    zoom = (float)moValue / (float)range;

                moThumbLeft = zoom * availableClickArea;

                _width = Width;
                Invalidate();
                Update();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);           

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

            Brush brush = new System.Drawing.SolidBrush(moChannelColor);
            Brush thumbbackground = new System.Drawing.SolidBrush(Color.FromArgb(255, 255, 255));

            float x, y;
            // Gets the vertical scale factor y, which only scales the corner radii.
            DpiEx.RefreshDpi(this, out x, out y);

            // The channel is one pixel smaller in each dimension so its border stays inside the
            // client area.
            e.Graphics.DrawRoundRectangle(new RoundRectangleArgs() { Rectangle = new RectangleF(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1), CornerRadius =new ArcRadiusF( 5.5f*y), DrawBackground = true, BackgroundBrush = brush, DrawBorder = true, BorderPen = new Pen(Color.FromArgb(69, 76, 85)) });

            int trackWidth = checked(Width - 2 * _arrow_width);
            int thumbWidth = checked((int)(((double)LargeChange / ((double)moMaximum)) * trackWidth));
            if (thumbWidth > trackWidth) 
                thumbWidth = trackWidth;

            int availableClickArea = checked(trackWidth - thumbWidth);

            int range = checked(moMaximum - moMinimum - LargeChange);
            float zoom = 0;
            if (range != 0) 
                zoom = (float)moValue / (float)range;

            float pos = zoom * availableClickArea;
            // Insets the thumb 2 pixels from the channel's left edge, matching its top inset of 2.
            pos += 2;

            // Near the right end the drawn thumb would spill past the border. With the numbers
            // above and Value 90, pos is 162 + 2 = 164, and 18 + 20 + 164 = 202 exceeds 198. So
            // pos drops to 160, putting the right edge at exactly 198.
            if (checked(thumbWidth + 2 * _arrow_width + pos) > (Width - 2))
                pos -= 4;

            // Drawn thumb width includes both arrow widths, so at 200 pixels wide it is 38 pixels
            // across and Height - 5 tall.
            e.Graphics.DrawRoundRectangle(new RoundRectangleArgs() { Rectangle =  checked(new RectangleF(pos,2,thumbWidth + 2 * _arrow_width, Height - 5)), CornerRadius = new ArcRadiusF(4f*y), DrawBackground = true, BackgroundBrush = new System.Drawing.SolidBrush(Color.FromArgb(180, 180, 180)), DrawBorder = true, BorderPen = new Pen(Color.FromArgb(180, 180, 180)) });

        }

       

      

        /// <summary>
        /// Wires the control to its own mouse events and to its own ValueChanged event, so every
        /// raise of ValueChanged also updates moThumbLeft here.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // CustomScrollbar
            // 
            MinimumSize = new Size(_minwidth, _minheight);
            Name = "CustomScrollbar";
            MouseDown += new MouseEventHandler(CustomScrollbar_MouseDown);
            MouseMove += new MouseEventHandler(CustomScrollbar_MouseMove);
            MouseUp += new MouseEventHandler(CustomScrollbar_MouseUp);
            ValueChanged += new EventHandler(CustomScrollbar_ValueChanged);
            ResumeLayout(false);

        }

        private void CustomScrollbar_ValueChanged(object sender, EventArgs e)
        {
            // MouseMove raises ValueChanged on every move, so this guard keeps moves without a
            // value change from recomputing or repainting.
            if (lastValue != Value)
            {
                lastValue = Value;

                int trackWith = checked(Width - 2 * _arrow_width);
                int thumbWith = checked((int)(((float)LargeChange / moMaximum) * trackWith));
                if (thumbWith > trackWith)
                    thumbWith = trackWith;

                int availableClickArea = checked(trackWith - thumbWith);
                          

                int range = checked(moMaximum - moMinimum - LargeChange);
                float zoom = 0;
                if (range != 0)
                    zoom = (float)moValue / (float)range;

                float pos = zoom * availableClickArea;
                // Truncates to whole pixels here, while MoveThumb keeps the exact clamped offset.
                moThumbLeft = checked((int)pos);
               
                Invalidate();
                Update();
            }
        }

        private void CustomScrollbar_MouseDown(object sender, MouseEventArgs e)

        {
            // Reads the cursor position in client coordinates rather than from the event
            // arguments.
            Point clck = PointToClient(Cursor.Position);
            int trackWidth = checked(Width - 2 * _arrow_width);
            // The hit area includes both arrow widths, like the drawn thumb, but is clamped to the
            // track length.
            int thumbWidth = checked((int)(((float)LargeChange / moMaximum) * trackWidth) + (2 * _arrow_width));
            if (thumbWidth > trackWidth)
                thumbWidth = trackWidth;
            float thumbPos = moThumbLeft;            
            RectangleF rec = new RectangleF(new PointF(thumbPos, 1),
            new Size(thumbWidth,Height));

            if (rec.Contains(clck))
            {
                // Only a press inside the thumb starts a drag; a press on the bare channel does
                // not move the thumb.
                nClickPoint = checked((int)(clck.X - thumbPos));
                moThumbDown = true;
            }
        }

        private void CustomScrollbar_MouseUp(object sender, MouseEventArgs e)
        {
            moThumbDown = false;
            moThumbDragging = false;
        }

        private void MoveThumb(int x)
        {
            int range = checked(moMaximum - moMinimum);
            int trackWith = checked(Width - 2 * _arrow_width);
            int thumbWith = checked((int)(((float)LargeChange / moMaximum) * trackWith));
            if (thumbWith > trackWith)
                thumbWith = trackWith;
            int clk = nClickPoint;
            int availableClickArea = checked(trackWith - thumbWith);

            // A drag needs the button held on the thumb, a positive range and room for the thumb
            // to move.
            if (moThumbDown && range > 0 && availableClickArea > 0)
            {
                // The cursor X minus the grab offset gives the new left edge, clamped to the range
                // 0 to availableClickArea.
                int t = checked(x - clk);
                if (t < 0) 
                    moThumbLeft = t = 0;
                else if (t > availableClickArea) 
                    moThumbLeft = t = availableClickArea;
                else 
                    moThumbLeft = checked(x - clk);

                // Float division maps the offset onto Maximum minus LargeChange, without adding
                // Minimum. Cursor at 100 with a grab offset of 10 gives 90/162 × 90 = 50.
                float pos = moThumbLeft / availableClickArea * checked(moMaximum - LargeChange);
                moValue = checked((int)pos);
                // Pumps pending window messages before the repaint is queued.
                Application.DoEvents();
                Invalidate(); 
            }            
        }      

        private void CustomScrollbar_MouseMove(object sender, MouseEventArgs e)
        {
            // A move only counts as dragging after a press inside the thumb.
            if (moThumbDown) 
                moThumbDragging = true;

            if (moThumbDragging) 
                MoveThumb(e.X);

            // Raised on every mouse move, even with no button down; the internal handler filters
            // out unchanged values.
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
            // Scroll fires only while the thumb is held.
            if (moThumbDown && Scroll != null)
                Scroll(this, new EventArgs());
        }
    }
}
