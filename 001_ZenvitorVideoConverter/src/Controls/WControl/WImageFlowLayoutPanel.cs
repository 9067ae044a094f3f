/*
 * Extends FlowLayoutPanel with optional one-pixel borders, a transparent background and child
 * sizing that follows the flow direction. Each added child is stretched across the panel's inner
 * width (vertical flow) or inner height (horizontal flow) and anchored by its position. Controls
 * can be added through AddControl, which first raises ControlToAdd so a subscriber can cancel the
 * add. AddRangeControl adds a first batch one at a time with layout live, then adds any remainder
 * inside a single SuspendLayout/ResumeLayout pair.
 */
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageFlowLayoutPanel : FlowLayoutPanel
    {
        #region Attr

        public AnchorStyles BorderSides { get; set; }

        public Color BorderColor { get; set; }

        protected override bool ShowFocusCues => false;

        #endregion

        #region CTor

        public WImageFlowLayoutPanel()
        {
            BorderSides = AnchorStyles.None;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            // When the pointer enters, the parent's cursor is reset to its default, so a cursor
            // set on the parent does not stay in effect over this panel.
            MouseEnter += (o, eventArgs) =>
            {
                var ctrl = o as Control;
                if (ctrl != null && ctrl.Parent != null)
                    ctrl.Parent.ResetCursor();
            };

            // ControlAdded fires after the child is already in Controls, so IndexOf returns its
            // real position; index 0 is anchored to the leading edge and every later child to the
            // trailing edge.
            ControlAdded += (sender, args) =>
            {
                var panel = sender as FlowLayoutPanel;
                if (panel != null)
                    switch (panel.FlowDirection)
                    {
                        case FlowDirection.TopDown:
                        case FlowDirection.BottomUp:
                            // Inner width, e.g. panel width 300 with left and right padding of 8
                            // gives a child width of 284.
                            args.Control.Width = panel.Width - panel.Padding.Left - panel.Padding.Right;
                            args.Control.Anchor = AnchorStyles.Left | (panel.Controls.IndexOf(args.Control) == 0
                                ? AnchorStyles.Top
                                : AnchorStyles.Bottom);
                            break;
                        case FlowDirection.LeftToRight:
                        case FlowDirection.RightToLeft:
                            args.Control.Height = panel.Height - panel.Padding.Top - panel.Padding.Bottom;
                            args.Control.Anchor = AnchorStyles.Top | (panel.Controls.IndexOf(args.Control) == 0
                                ? AnchorStyles.Left
                                : AnchorStyles.Right);
                            break;
                    }
            };
        }

        #endregion

        #region Menthods

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.Style |= 0x6000000;
                return cp;
            }
        }

        /// <summary>
        /// Draws a line in BorderColor on each side flagged in BorderSides, using Right - 1 and
        /// Bottom - 1 so the line falls on the last visible pixel; nothing is drawn while
        /// BorderColor is empty.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Rectangle rect = ClientRectangle;
            Graphics g = e.Graphics;
            if ((BorderSides & AnchorStyles.Left) == AnchorStyles.Left)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(0, rect.Bottom - 1));
            }
            if ((BorderSides & AnchorStyles.Right) == AnchorStyles.Right)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(rect.Right - 1, 0),
                        new Point(rect.Right - 1, rect.Bottom - 1));
            }
            if ((BorderSides & AnchorStyles.Top) == AnchorStyles.Top)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(rect.Right - 1, 0));
            }
            if ((BorderSides & AnchorStyles.Bottom) == AnchorStyles.Bottom)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(0, rect.Bottom - 1),
                        new Point(rect.Right - 1, rect.Bottom - 1));
            }
        }

        /// <summary>
        /// Raised by AddControl before the control is added; a handler sets Canceled on the
        /// arguments to keep the control out.
        /// </summary>
        public event ControlToAddEventHandler ControlToAdd;

        public void AddControl(Control control, bool doEvents = true)
        {
            var args = new ControlToAddEventArgs(control);
            var handler = ControlToAdd;
            if (handler != null)
                handler(this, args);
            // The control is added only when no handler cancelled it.
            if (!args.Canceled)
                Controls.Add(control);
            // Pumps the message queue so the new control can paint before the next one is added.
            if (doEvents)
                Application.DoEvents();
        }

        public void AddRangeControl(System.Collections.Generic.IEnumerable<Control> controls, bool doEvents = true)
        {
            // The sequence is materialised once, so it is enumerated only here, and Length can be
            // compared with count below.
            var array = controls.ToArray();
            // count is one more than the number of items TakeWhileAggregate yields for a running
            // total that starts at 0, adds each control's height and vertical margins, and stays
            // below the client height less vertical padding.
            var count = 1 + array
                .TakeWhileAggregate(0,
                    (height, control) => height + control.Height + control.Margin.Top + control.Margin.Bottom,
                    height => height < ClientSize.Height - Padding.Top - Padding.Bottom)
                .Count();
            array.Take(count)
                .ForEach(control => AddControl(control, doEvents));
            // Take returns the whole array when count is larger than it, so nothing remains to
            // add.
            if (array.Length <= count)
                return;
            // Controls after the first batch are added with layout suspended, so a single layout
            // pass runs at ResumeLayout instead of one per control.
            SuspendLayout();
            try
            {
                array
                    .Skip(count)
                    .ForEach(control => AddControl(control, doEvents));
            }
            finally
            {
                ResumeLayout();
            }
        }
        #endregion
    }
}
