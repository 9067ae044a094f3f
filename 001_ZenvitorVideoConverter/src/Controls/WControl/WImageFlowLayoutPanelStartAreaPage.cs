/*
 * Drives a vertically stacking, scrollable, drop-enabled panel whose real background colour
 * switches between two colours depending on whether it has children. The handle-creation, add and
 * remove handlers all recompute base.BackColor by the same rule. The size-change and layout
 * handlers sum the stacked height of all children to size the first child's width, leaving room
 * for the vertical scrollbar when the content is taller than the panel. The layout handler also
 * updates the scroll height and re-anchors the children.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageFlowLayoutPanelStartAreaPage : WImageFlowLayoutPanel
    {
        /// <summary>
        /// Hides the inherited BackColor; this value is only a source colour, and the handlers
        /// below copy it or BackColorWhenEmpty into base.BackColor.
        /// </summary>
        public Color BackColor { get; set; }
        public Color BackColorWhenEmpty { get; set; }

        public WImageFlowLayoutPanelStartAreaPage()
        {
            BackColorWhenEmpty = Color.Empty;
            AutoScroll = true;
            AllowDrop = true;
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            HandleCreated += (sender, args) =>
            {
                // With children the panel shows BackColor; with none it shows BackColorWhenEmpty,
                // falling back to BackColor while BackColorWhenEmpty is Color.Empty.
                base.BackColor = Controls.Count > 0 ? BackColor : (!BackColorWhenEmpty.IsEmpty ? BackColorWhenEmpty : BackColor);
            };
            ControlAdded += (sender, args) =>
            {
                // Before the handle exists the colour is left alone, because the HandleCreated
                // handler applies it once.
                if (IsHandleCreated)
                {
                    base.BackColor = Controls.Count > 0 ? BackColor : (!BackColorWhenEmpty.IsEmpty ? BackColorWhenEmpty : BackColor);
                }
            };
            ControlRemoved += (sender, args) =>
            {
                if (IsHandleCreated)
                {
                    // ControlRemoved fires after removal, so removing the last child gives Count 0
                    // and switches to the empty colour.
                    base.BackColor = Controls.Count > 0 ? BackColor : (!BackColorWhenEmpty.IsEmpty ? BackColorWhenEmpty : BackColor);
                }
            };
            // Takes focus on hover only while its form is active and the focused control is not a
            // TextBox, so typing in a TextBox keeps its focus.
            MouseEnter += (sender, args) =>
            {
                var startAreaPage = sender as Control;
                if (startAreaPage != null)
                {
                    var form = startAreaPage.FindForm();
                    if (form != null)
                    {
                        var window = form as WFormBase;
                        if ((window != null && window.Active) || form.Focused)
                        {
                            var active = form.ActiveControl;
                            // Walks down nested ContainerControl.ActiveControl links to reach the
                            // innermost control that holds focus.
                            while (active is ContainerControl && ((ContainerControl) active).ActiveControl != null)
                                active = ((ContainerControl) active).ActiveControl;
                            if (!(active is TextBox))
                            {
                                startAreaPage.Focus();
                            }
                        }
                    }
                }
            };
            // Repaints the whole panel on every scroll.
            Scroll += (sender, args) =>
            {
                ((Control)sender).Refresh();
            };
            SizeChanged += (sender, args) =>
            {
                var panel = sender as FlowLayoutPanel;
                if (panel != null && panel.HasChildren)
                {
                    // Total stacked height: vertical padding plus each child's height and vertical
                    // margins.
                    var height = panel.Padding.Top + panel.Padding.Bottom + panel.Controls.OfType<Control>().Sum(
                        ctrl => ctrl.Height + ctrl.Margin.Top + ctrl.Margin.Bottom);
                    // Only the first child is resized, e.g. width 400, padding 10 on each side,
                    // content taller than the panel, a scrollbar 17 wide and margins of 3 on each
                    // side give 400 - 20 - 17 - 6 = 357.
                    panel.Controls[0].Width = panel.Width - panel.Padding.Left - panel.Padding.Right -
                                              (height > panel.Height ? SystemInformation.VerticalScrollBarWidth : 0) -
                                              panel.Controls[0].Margin.Left - panel.Controls[0].Margin.Right;
                    if (panel.HorizontalScroll.Visible)
                    {
                        panel.PerformLayout();
                    }
                }
            };
            Layout += (sender, args) =>
            {
                var panel = sender as FlowLayoutPanel;
                // Runs only when a layout names an affected control.
                if (panel != null && panel.HasChildren && args.AffectedControl != null)
                {
                    var height = panel.Padding.Top + panel.Padding.Bottom + panel.Controls.OfType<Control>().Sum(
                        ctrl => ctrl.Height + ctrl.Margin.Top + ctrl.Margin.Bottom);
                    // Keeps the scrollable height equal to the stacked height while leaving the
                    // scroll width unchanged.
                    panel.AutoScrollMinSize = new Size(panel.AutoScrollMinSize.Width, height);
                    panel.Controls[0].Width = panel.Width - panel.Padding.Left - panel.Padding.Right -
                                              (height > panel.Height ? SystemInformation.VerticalScrollBarWidth : 0) -
                                              panel.Controls[0].Margin.Left - panel.Controls[0].Margin.Right;
                    panel.Controls.OfType<Control>().ForEach((control, i) =>
                    {
                        // Same anchoring rule as the base ControlAdded handler: the first child
                        // Left|Top, every other child Left|Bottom.
                        control.Anchor = AnchorStyles.Left | (i != 0 ? AnchorStyles.Bottom : AnchorStyles.Top);
                    });
                }
            };
        }
    }
}
