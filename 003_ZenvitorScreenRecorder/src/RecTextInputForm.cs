using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.ScreenRecorder.Controls;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Box where the text of a text annotation is typed. It grows with the text (up to the edit
    /// region), and its dashed frame, TextPadding wide round the text, is where it is dragged.
    /// </summary>
    public class RecTextInputForm : BaseForms.BaseForm
    {
        private readonly AutoSizeTextBox textBox;
        private Rectangle parentEditRegion = Rectangle.Empty;

        public RecTextInputForm()
        {
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            DisableUserClose = true;
            BackColor = Color.White;
            TextPadding = DpiProcessor.GetScaledValue(6, ScaleXY.X);

            textBox = new AutoSizeTextBox
            {
                BorderStyle = BorderStyle.None,
                Multiline = true,
                ScrollBars = RichTextBoxScrollBars.None,
                WordWrap = true,
                BackColor = Color.White,
                Location = new Point(TextPadding, TextPadding),
            };
            textBox.Size = textBox.MinSize;
            textBox.SizeChanged += (sender, e) => FitToText();
            Controls.Add(textBox);
            FitToText();
        }

        public string InputedText
        {
            get { return textBox.Text; }
        }

        public Font EditTextFont
        {
            get { return textBox.Font; }
            set { textBox.Font = value; }
        }

        public Color EditTextColor
        {
            get { return textBox.ForeColor; }
            set { textBox.ForeColor = value; }
        }

        /// <summary>
        /// Space between the frame and the text.
        /// </summary>
        public int TextPadding { get; private set; }

        /// <summary>
        /// How the text is laid out, for drawing it once the box is closed.
        /// </summary>
        public StringFormat StrFormat
        {
            get { return textBox.StrFormat; }
        }

        /// <summary>
        /// Screen rectangle the box must stay in; it does not grow beyond it.
        /// </summary>
        public Rectangle ParentEditRegion
        {
            get { return parentEditRegion; }
            set
            {
                parentEditRegion = value;
                LimitSize();
            }
        }

        /// <summary>
        /// Whether the screen point is on the frame, where a drag moves the box.
        /// </summary>
        public bool PointInMovingArea(Point pt)
        {
            return Visible && Bounds.Contains(pt) && !textBox.RectangleToScreen(textBox.ClientRectangle).Contains(pt);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            LimitSize();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            textBox.Focus();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                Activate();
                textBox.Focus();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Color.FromArgb(84, 170, 212)) { DashStyle = DashStyle.Dash })
            {
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }

        private void FitToText()
        {
            ClientSize = new Size(textBox.Width + TextPadding * 2, textBox.Height + TextPadding * 2);
            Invalidate();
        }

        private void LimitSize()
        {
            if (parentEditRegion.IsEmpty)
            {
                return;
            }
            textBox.MaxSize = new Size(
                Math.Max(textBox.MinSize.Width, parentEditRegion.Right - Left - TextPadding * 2),
                Math.Max(textBox.MinSize.Height, parentEditRegion.Bottom - Top - TextPadding * 2));
        }
    }
}
