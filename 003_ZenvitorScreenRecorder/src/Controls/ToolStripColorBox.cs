/*
 * Implements a tool-strip color picker that paints a fixed grid of small color swatches beside a
 * larger square showing the current color. OnMouseMove records the pointer position and the
 * hovered swatch. OnClick uses that stored position to pick a swatch, or to open a ColorDialog
 * when the large square is hit. Any change to SelectedColor repaints the square and raises
 * PropertyChanged, so bound code sees both swatch clicks and dialog picks.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Controls
{
    /// <summary>
    /// Represents a standard Windows color box that allows the user to pick a color.
    /// </summary>
    public class ToolStripColorBox : ToolStripLabel, INotifyPropertyChanged
    {
        /// <summary>
        /// The control's fixed, DPI-scaled size; the Size setter below always applies it.
        /// </summary>
        private static readonly int WIDTH = DpiProcessor.GetScaledValue(230, ScaleXY.X);
        private static readonly int HEIGHT = DpiProcessor.GetScaledValue(32, ScaleXY.Y);

        /// <summary>
        /// These pens are static, so every instance shares them: grey outlines for swatches, white
        /// for the hovered swatch and for the selected-color square.
        /// </summary>
        private static Pen notCurRectBorderPen = new Pen(Color.FromArgb(255, 170, 170, 170));
        private static Pen curRectBorderPen = Pens.White;
        private static Pen colorIndicatorBorderPen = Pens.White;

        private Color selectedColor = Color.White;
        /// <summary>
        /// Maps each swatch's bounds to its color. LoadColors fills it once, and both hit-testing
        /// and painting enumerate it.
        /// </summary>
        private Dictionary<Rectangle, Color> colorRects = new Dictionary<Rectangle, Color>();
        /// <summary>
        /// Last pointer position from OnMouseMove; OnClick relies on it because click arguments
        /// carry no location.
        /// </summary>
        private Point currentMousePos = Point.Empty;
        private Rectangle currentRect = Rectangle.Empty;
        /// <summary>
        /// The square at the left that shows SelectedColor; clicking it opens the color dialog.
        /// </summary>
        private Rectangle colorIndicatorRect = new Rectangle(DpiProcessor.GetScaledPoint(4, 4), DpiProcessor.GetScaledSize(24, 24));

        public ToolStripColorBox()
        {
            InitializeComponent();
            LoadColors();
            // Red differs from the initial White, so this assignment runs the change path: it
            // repaints the square and raises PropertyChanged.
            this.SelectedColor = Color.Red;
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set 
            { 
                // Assigning the current color does nothing, so a cancelled dialog, which hands
                // back the old color, raises no event.
                if (this.selectedColor != value)
                {
                    this.selectedColor = value;
                    OnSelectedColorChangled();
                }
            }
        }

        public override System.Drawing.Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // The assigned value is ignored; the size is always WIDTH by HEIGHT.
                base.Size = new Size(WIDTH, HEIGHT);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Takes the first swatch containing the last pointer position; the square check below
            // is separate, because unscaled the swatches start at x=36 and the square ends at
            // x=28.
            foreach (Rectangle rect in this.colorRects.Keys)
            {
                if (rect.Contains(currentMousePos))
                {
                    this.SelectedColor = colorRects[rect];
                    break;
                }
            }

            if (colorIndicatorRect.Contains(this.currentMousePos))
            {
                // Begin/EndChoosingColor bracket the modal dialog, and the SelectedColor change
                // event fires between them.
                this.BeginChoosingColor(this, EventArgs.Empty);
                this.SelectedColor = GetColorFromDialog(this.SelectedColor);
                this.EndChoosingColor(this, EventArgs.Empty);
            }

            base.OnClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            currentMousePos = e.Location;
            Rectangle oldRect = currentRect;
            bool hasRect = false;
            foreach (Rectangle rect in this.colorRects.Keys)
            {
                if (rect.Contains(this.currentMousePos))
                {
                    currentRect = rect;
                    hasRect = true;
                    break;
                }
            }

            if (!hasRect)
            {
                currentRect = Rectangle.Empty;
            }

            // Repaints only when the hovered swatch changes, not on every mouse move.
            if (currentRect != oldRect)
            {
                this.Invalidate();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Clears the hover outline once the pointer leaves.
            currentRect = Rectangle.Empty;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawColors(e.Graphics);

            int offset = 1;
            using (SolidBrush selectedBrush = new SolidBrush(this.selectedColor))
            {
                // The outline rectangle starts 1px up and left and is 1px larger, which is where a
                // 1px pen encloses the fill. For a square at (4,4) sized 24, the outline runs from
                // 3 to 28 and the fill covers 4 to 27.
                e.Graphics.DrawRectangle(colorIndicatorBorderPen, new Rectangle(colorIndicatorRect.X - offset, colorIndicatorRect.Y - offset, colorIndicatorRect.Width + offset, colorIndicatorRect.Height + offset));
                e.Graphics.FillRectangle(selectedBrush, colorIndicatorRect);
            }

            // Drawn last, so the white hover outline covers the swatch's grey outline.
            if (currentRect != Rectangle.Empty)
            {
                Rectangle curRect = new Rectangle(currentRect.Left - offset, currentRect.Top - offset, currentRect.Width + offset, currentRect.Height + offset);
                e.Graphics.DrawRectangle(curRectBorderPen, curRect);
            }
        }

        private void DrawColors(Graphics g)
        {
            if (this.colorRects != null)
            {
                int offset = 1;
                foreach (KeyValuePair<Rectangle, Color> pair in this.colorRects)
                {
                    Rectangle rect = pair.Key;
                    Color color = pair.Value;
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        g.DrawRectangle(notCurRectBorderPen, new Rectangle(rect.X - offset, rect.Y - offset, rect.Width + offset, rect.Height + offset));
                        g.FillRectangle(brush, rect);
                    }
                }
            }
        }

        private void LoadColors()
        {
            // Swatches sit in two rows, one at top and one at secondTop; each column advances by
            // the row gap. Unscaled, black is at (36,4) and white at (36,18).
            int left = DpiProcessor.GetScaledValue(36, ScaleXY.X);
            int top = DpiProcessor.GetScaledValue(4, ScaleXY.Y);
            int secondTop = DpiProcessor.GetScaledValue(18, ScaleXY.Y);
            Size controlSize = DpiProcessor.GetScaledSize(10, 10);
            this.colorRects.Add(new Rectangle(left, top, controlSize.Width, controlSize.Height), Color.Black);
            this.colorRects.Add(new Rectangle(left, secondTop, controlSize.Width, controlSize.Height), Color.White);

            // a counts the swatches placed so far, starting at 2 after black and white, and picks
            // each new swatch's slot.
            int a = this.colorRects.Count;

            int[] values = new int[] { 0, 128, 255 };
            foreach (int red in values)
            {
                foreach (int green in values)
                {
                    foreach (int blue in values)
                    {
                        // Skips only colors whose three channels are equal: (0,0,0), (128,128,128)
                        // and (255,255,255). That leaves 24 of 27 combinations, 26 swatches in
                        // all.
                        if (red != green || blue != green)
                        {
                            // Column is a/2 and the row is chosen by a's parity. Unscaled, a=5
                            // gives column 2 on the lower row: left 36+2*14=64, top 18.
                            int curLeft = left + (a % 2 == 0 ? a / 2 : (a - 1) / 2) * (secondTop - top);
                            int curTop = a % 2 == 0 ? top : secondTop;
                            this.colorRects.Add(new Rectangle(curLeft, curTop, controlSize.Width, controlSize.Height), Color.FromArgb(red, green, blue));
                            a++;
                        }
                    }
                }
            }
        }

        private Color GetColorFromDialog(Color oldColor)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = oldColor;
                // Any result other than OK returns the old color unchanged.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.Color;
                }
            }
            return oldColor;
        }

        private void OnSelectedColorChangled()
        {
            // Repaints only the selected-color square.
            this.Invalidate(this.colorIndicatorRect);

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedColor"));
            }
        }

        /// <summary>
        /// Starting each event with an empty delegate means raising it never fails when no one has
        /// subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public event EventHandler BeginChoosingColor = delegate { };
        public event EventHandler EndChoosingColor = delegate { };

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
